/*
 * A wizard page that lists the message paths of the open project, stores the one the user picks in
 * the trigger flow wizard's Path, and then moves the wizard on to the project page. SetWizard
 * fills the list and stores the parent wizard. It has to run before any click handler, because
 * each handler goes through that stored parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for TriggerFlow_GetPath.xaml
    /// </summary>
    public partial class TriggerFlow_GetPath : Page, IWizardPage
    {
        public const string TITLE = "Select Path";
        private TriggerFlowWizard m_parent;

        public TriggerFlow_GetPath()
        {
            InitializeComponent();

            Title = TriggerFlow_GetPath.TITLE;
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as TriggerFlowWizard;
            // The page writes Path, which only a TriggerFlowWizard has, so any other wizard is
            // rejected here rather than failing later on a null parent.
            if (m_parent == null) throw new NullReferenceException("TriggerFlow_GetPath: Parent wizard parameter was NULL!");

            // The message paths of the open project, by the path the message path pane opens.
            foreach (var path in AppContainer.Project.MessagePaths)
                Paths.Items.Add(new ListBoxItem { Content = path.Path });
        }

        public string GetTitle()
        {
            return TriggerFlow_GetPath.TITLE;
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Stop();
        }

        private void Next_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Continue();
        }

        private void Paths_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Continue();
        }

        private bool Continue()
        {
            // With nothing selected, the Next button and a double-click do nothing and the page
            // stays open; only a selection moves the wizard on.
            if (Paths.SelectedItem != null)
            {
                // Each item was added in SetWizard as a ListBoxItem holding the path string, so
                // the cast and ToString give that path back.
                m_parent.Path = (Paths.SelectedItem as ListBoxItem).Content.ToString();
                m_parent.Next(new TriggerFlow_GetProject());
                return true;
            }
            return false;
        }
    }
}
