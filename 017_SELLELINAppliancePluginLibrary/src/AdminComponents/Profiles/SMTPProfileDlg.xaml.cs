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
        /// Handler for ApplicationCommands.Help, bound in the XAML; it opens help topic 13 over the
        /// main window.
        /// </summary>
        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            const int c_HelpID = 13;
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), c_HelpID);
        }

        // A PasswordBox has no bindable password: the typed one goes to the profile.
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            ((SMTPProfileViewModel)box.DataContext).Model.SMTPPassword = box.Password;
        }
    }
}
