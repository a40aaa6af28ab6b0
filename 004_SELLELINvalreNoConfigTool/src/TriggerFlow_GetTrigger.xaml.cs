using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for TriggerFlow_GetTrigger.xaml
    /// </summary>
    public partial class TriggerFlow_GetTrigger : Page, IWizardPage
    {
        /// <summary>
        /// Step that picks an existing trigger or branches to creating a new one.
        /// </summary>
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
            if (m_parent == null) throw new NullReferenceException("Parent wizard is not a trigger flow wizard!");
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

        /// <summary>
        /// Create moves to the new-trigger page without touching m_parent.Trigger, so any earlier
        /// value is still there.
        /// </summary>
        private void Create_Click(object sender, RoutedEventArgs e)
        {
            m_parent.Next(new TriggerFlow_NewTrigger());
        }

        private void Trigger_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Continue();
        }

        /// <summary>
        /// The chosen trigger name is written to the wizard before the add step opens, which
        /// presumably reads it.
        /// </summary>
        private bool Continue()
        {
            if (Trigger.SelectedItem != null)
            {
                m_parent.Trigger = (Trigger.SelectedItem as ListBoxItem).Content.ToString();
                m_parent.Next(new TriggerFlow_AddTrigger());
                return true;
            }
            return false;
        }
    }
}
