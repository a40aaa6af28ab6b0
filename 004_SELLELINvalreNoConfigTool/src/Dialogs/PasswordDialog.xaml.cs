/*
 * Gathers a password in a PasswordBox that gets focus on load; Password reads and writes the box's
 * text directly. The Submit button raises RequestDialogClose with true if a handler is attached,
 * and does nothing otherwise.
 */
using SELLELIN.valreNo.InterfaceControls;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.Dialogs
{
    /// <summary>
    /// Interaction logic for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : UserControl, IDialogResponse
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBox.Focus();
        }

        /// <summary>
        /// A thin pass-through to the PasswordBox; this class keeps no copy of the value.
        /// </summary>
        public string Password
        {
            get
            {
                return passwordBox.Password;
            }
            set
            {
                passwordBox.Password = value;
            }
        }

        public event DialogCloseRequest RequestDialogClose;

        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            if (RequestDialogClose != null)
            {
                RequestDialogClose(true);
            }
        }
    }
}
