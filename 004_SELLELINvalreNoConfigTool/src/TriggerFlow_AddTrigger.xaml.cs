using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ViewPaneLibrary = SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for TriggerFlow_AddTrigger.xaml
    /// </summary>
    public partial class TriggerFlow_AddTrigger : Page, IWizardPage
    {
        public const string TITLE = "Add Trigger to Path";

        #region Data members
        private TriggerFlowWizard m_parent = null;
        private ViewPaneLibrary.ViewPane m_pathPane;
        #endregion

        public TriggerFlow_AddTrigger()
        {
            InitializeComponent();

            Title = TITLE;
        }

        /// <summary>
        /// Runs on Loaded, after SetWizard, so m_parent is set. The pane opens again if the page is
        /// reloaded, for example when returning to it through the journal.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            m_pathPane = AppContainer.layout.OpenMessagePathPane(m_parent.Path, true);
            ViewPaneLibrary.ViewPane parentPane = m_parent.DisplayPane;

            m_pathPane.HorizontalAlignment = HorizontalAlignment.Right; // Align to the right of the layout so all of the move panes can be aligned side by side on the same axis
            // Places the path pane one wizard-pane width to the left of the right-aligned wizard
            // pane.
            m_pathPane.XOffset = parentPane.Width * -1;
            m_pathPane.YOffset = 0;
            m_pathPane.Margin = parentPane.Margin;

            // Assumes the pane holds an EditDialog wrapping MessagePathContent; otherwise the line
            // after this throws.
            Content.MessagePathContent pathDialog = (m_pathPane.Content as Content.EditDialog).EditableContent as Content.MessagePathContent;

            // The trigger is listed by its full path, which the path editor links on Apply.
            pathDialog.TriggerList.Items.Add("\\" + m_parent.Project + "\\" + m_parent.Trigger);
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as TriggerFlowWizard;

            if (m_parent == null)
                throw new NullReferenceException("Parent wizard is not a trigger flow wizard!");
        }

        public string GetTitle()
        {
            return TITLE;
        }

        #region Event handlers
        private void Finish_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Layout.PaneManager.ClosePane(m_pathPane);

            m_parent.Finished();
        }
        #endregion
    }
}
