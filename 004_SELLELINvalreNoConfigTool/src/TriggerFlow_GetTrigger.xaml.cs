/*
 * A wizard page that offers the triggers of the project chosen on the previous page. SetWizard
 * reads the project name from the parent wizard's Project, so that page must have set it before
 * this one is attached. Picking an entry stores it in Trigger and moves on to the add-trigger
 * page. Create first checks the licensed trigger count and, if there is room, moves on to the
 * new-trigger page instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for TriggerFlow_GetTrigger.xaml
    /// </summary>
    public partial class TriggerFlow_GetTrigger : Page, IWizardPage
    {
        public const string TITLE = "Get Trigger";
        private TriggerFlowWizard m_parent;

        public TriggerFlow_GetTrigger()
        {
            InitializeComponent();

            Title = TriggerFlow_GetTrigger.TITLE;
        }

        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent as TriggerFlowWizard;
            // Project and Trigger are properties of TriggerFlowWizard alone, so any other parent
            // is refused.
            if (m_parent == null) throw new NullReferenceException("Parent wizard is not a trigger flow wizard!");

            // The triggers of the chosen project as "adapter\trigger", so that "\project\" in front
            // gives the trigger path.
            foreach (var adapter in AppContainer.Config.ResolveProject("\\" + m_parent.Project).Adapters)
                foreach (var trigger in adapter.Triggers)
                    Trigger.Items.Add(new ListBoxItem { Content = adapter.Name + "\\" + trigger.Name });
        }

        public string GetTitle()
        {
            return TriggerFlow_GetTrigger.TITLE;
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
            // The trigger limit of the licence, checked as the navigation pane's New Trigger does.
            ConfigObjectCountVisitor counter = new ConfigObjectCountVisitor();
            // The visitor is run over the whole configuration, not only over the chosen project.
            AppContainer.Config.accept(counter);
            // Because the test is >=, a limit of 10 with 10 triggers already present refuses the
            // new one, while 9 existing triggers let it through.
            if (counter.TriggerCount >= AppContainer.LicenseActivation.MaxTriggers)
            {
                AppContainer.ShowMessageBox("Maximum number of triggers has been reached for this appliance.\nYou cannot create a new trigger.", "Error");
                // After the message the user stays on this page and can still pick an existing
                // trigger.
                return;
            }

            m_parent.Next(new TriggerFlow_NewTrigger());
        }

        private void Trigger_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Continue();
        }

        private bool Continue()
        {
            if (Trigger.SelectedItem != null)
            {
                // The stored value is the displayed "adapter\trigger" text, e.g. "A\T", which
                // later steps can prefix with the project to form a full path.
                m_parent.Trigger = (Trigger.SelectedItem as ListBoxItem).Content.ToString();
                m_parent.Next(new TriggerFlow_AddTrigger());
                return true;
            }
            return false;
        }
    }
}
