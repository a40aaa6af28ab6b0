using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
    /// <summary>
    /// Interaction logic for SMTPProfileDlg.xaml
    /// </summary>
    public partial class SMTPProfileDlg : UserControl
    {
        public SMTPProfileDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handler for ApplicationCommands.Help, bound in the XAML; it opens the SMTP settings help
        /// topic over the main window.
        /// </summary>
        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), Help.ContextIDs.SMTP_Settings);
        }

        // A PasswordBox has no bindable password: the typed one goes to the profile.
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            ((SMTPProfileViewModel)box.DataContext).Model.SMTPPassword = box.Password;
        }
    }
}
