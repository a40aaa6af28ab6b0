/*
 * A wizard page that lists the projects of the configuration by name, records the chosen name in
 * the trigger flow wizard's Project, and passes on to the trigger page. The Use button and a
 * double-click both go through Continue. SetWizard fills the list and stores the parent, so it has
 * to run before either handler can work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for TriggerFlow_GetProject.xaml
    /// </summary>
    public partial class TriggerFlow_GetProject : Page, IWizardPage
    {
        public const string TITLE = "Get Project";
        private TriggerFlowWizard m_parent;

        public TriggerFlow_GetProject()
        {
            InitializeComponent();

            Title = TriggerFlow_GetProject.TITLE;
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as TriggerFlowWizard;
            // Project is set on the parent later, and only a TriggerFlowWizard has it, so a
            // different wizard type stops here.
            if (m_parent == null) throw new NullReferenceException("Parent wizard is not a trigger flow wizard!");

            // The projects of the configuration, by name.
            foreach (var project in AppContainer.Config.Projects)
                Project.Items.Add(new ListBoxItem { Content = project.Name });
        }

        public string GetTitle()
        {
            return TriggerFlow_GetProject.TITLE;
        }

        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Stop();
        }

        private void Use_Click(object sender, RoutedEventArgs e)
        {
            Continue();
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Project_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Continue();
        }

        private bool Continue()
        {
            // No selection means no step forward, and Continue reports false.
            if (Project.SelectedItem != null)
            {
                // Only the bare name is kept; the trigger page prefixes a backslash, e.g. "Proj"
                // becomes "\Proj", to resolve the project.
                m_parent.Project = (Project.SelectedItem as ListBoxItem).Content.ToString();
                m_parent.Next(new TriggerFlow_GetTrigger());
                return true;
            }
            return false;
        }
    }
}
