using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for TriggerFlow_NewTrigger.xaml
    /// </summary>
    public partial class TriggerFlow_NewTrigger : Page, IWizardPage
    {
        /// <summary>
        /// Creates a trigger in an edit pane beside the wizard, then moves on to the add step or
        /// the cancel step.
        /// </summary>
        public const string TITLE = "Create New Trigger";
        private TriggerFlowWizard m_parent;
        private EditDialog m_dlg;

        public TriggerFlow_NewTrigger()
        {
            InitializeComponent();

            Title = TriggerFlow_NewTrigger.TITLE;
        }

        /// <summary>
        /// Runs on Loaded, so SetWizard must already have been called; the new trigger goes on the
        /// automation adapter of the chosen project, e.g. "\Proj\Automation".
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var pane = AppContainer.layout.OpenPLCTriggerNewPane(AppContainer.Config.ResolveAdapter(@"\" + m_parent.Project + @"\" + AutomationAdapter.PLCAdapterName));

            var display = m_parent.DisplayPane;

            //  publish the new pane on top of the existing display
            pane.HorizontalAlignment = HorizontalAlignment.Right;
            // A negative offset of the display width places the edit pane next to the wizard's
            // display pane instead of over it.
            pane.XOffset            = - display.Width;
            pane.YOffset            = 0;
            pane.Margin             = display.Margin;

            //  wire into the dialog controls
            m_dlg                   = pane.Content as EditDialog;
            m_dlg.ReadOnly          = false;
            m_dlg.ChangesApplied    += m_dlg_ChangesApplied;
            m_dlg.ChangesCanceled   += m_dlg_ChangesCanceled;
        }

        private void m_dlg_ChangesApplied(object sender, EventArgs e)
        {
            // The name is read from the edit content before the pane closes, and only then does
            // the wizard move on.
            var content = m_dlg.EditableContent as PLCTriggerEditContent;
            m_parent.Trigger = AutomationAdapter.PLCAdapterName + @"\" + content.name.Text;
            PaneManager.ClosePane(content.Host);
            m_parent.Next(new TriggerFlow_AddTrigger());
        }

        private void m_dlg_ChangesCanceled(object sender, EventArgs e)
        {
            // The edit pane is closed before the wizard switches to the cancel step.
            PaneManager.ClosePane(m_dlg.EditableContent.Host);
            m_parent.Next(new TriggerFlow_CancelChanges());
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as TriggerFlowWizard;
            if (m_parent == null) throw new NullReferenceException("Parent wizard is not a trigger flow wizard!");
        }

        public string GetTitle()
        {
            return TriggerFlow_NewTrigger.TITLE;
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The edit pane is closed along with the wizard so it is not left open.
            PaneManager.ClosePane(m_dlg.EditableContent.Host);
            m_parent.Stop();
        }
    }
}
