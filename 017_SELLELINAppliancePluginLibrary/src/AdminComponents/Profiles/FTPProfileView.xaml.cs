using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Help;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
    /// <summary>
    /// Interaction logic for FTPProfileDlg.xaml
    /// </summary>
    public partial class FTPProfileDlg : UserControl
    {
        public FTPProfileDlg()
        {
            InitializeComponent();
        }

        // Implement context sensitive help
        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), Help.ContextIDs.FTP_Settings);
        }

        // A PasswordBox has no bindable password: the typed one goes to the profile.
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            ((FTPProfileViewModel)box.DataContext).Model.Password = box.Password;
        }
    }
}
