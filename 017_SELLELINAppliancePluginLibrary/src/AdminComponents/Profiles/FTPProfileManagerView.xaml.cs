using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
    /// <summary>
    /// Interaction logic for FTPProfileManagerView.xaml
    /// </summary>
    public partial class FTPProfileManagerView : UserControl
    {
        public FTPProfileManagerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs when ApplicationCommands.Help is executed within this control, as bound in the
        /// XAML, and opens the help topic for this screen over the main window.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(),Help.ContextIDs.FTP_Profiles);
        }

        // A PasswordBox has no bindable password: the typed one goes to the selected profile.
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            ((FTPProfileViewModel)box.DataContext).Model.Password = box.Password;
        }
    }

}
