/*
 * Dead-end wizard page titled as an incomplete trigger. Its only exits stop the hosting wizard or
 * go back one page in the wizard's frame journal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for TriggerFlow_CancelChanges.xaml
    /// </summary>
    public partial class TriggerFlow_CancelChanges : Page, IWizardPage
    {
        public const string TITLE = "Trigger Incomplete!";

        #region Data members
        private TaskWizard m_parent;
        #endregion

        public TriggerFlow_CancelChanges()
        {
            InitializeComponent();

            Title = TITLE;
        }

        /// <summary>
        /// Any TaskWizard is accepted because only Stop and Navigator are used. Next calls this
        /// before navigating, so the click handlers find m_parent set.
        /// </summary>
        public void SetWizard(TaskWizard parent)
        {
            m_parent = parent;
        }

        public string GetTitle()
        {
            return TITLE;
        }

        #region Event handlers
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Stop();
        }

        private void Back_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_parent.Navigator.GoBack();
        }
        #endregion
    }
}
