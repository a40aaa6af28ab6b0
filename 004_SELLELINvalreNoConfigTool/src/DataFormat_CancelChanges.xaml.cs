/*
 * Wizard page for a canceled data-flow map edit with two exits: stop the hosting wizard, or step
 * back one page through the wizard's frame journal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for DataFormat_CancelChanges.xaml
    /// </summary>
    public partial class DataFormat_CancelChanges : Page, IWizardPage
    {
        public const string TITLE = "Data Flow Incomplete!";

        #region Data members
        private TaskWizard m_parent;
        #endregion

        public DataFormat_CancelChanges()
        {
            InitializeComponent();

            Title = TITLE;
        }

        /// <summary>
        /// Any TaskWizard is accepted because the handlers use only Stop and Navigator. The
        /// wizard's Next calls this before navigating, so m_parent is set before any click arrives.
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
