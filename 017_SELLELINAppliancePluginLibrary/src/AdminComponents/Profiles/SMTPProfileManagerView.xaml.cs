#region

using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles {
  /// <summary>
  /// Interaction logic for SMTPProfileManagerView.xaml
  /// </summary>
  public partial class SMTPProfileManagerView : UserControl {
    #region Constructor

    public SMTPProfileManagerView() {
      InitializeComponent();
    }

    #endregion

    //----------------------------------------------------------------------
    public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
      // Opens help topic 14 over the main window, not this control, so the help window is owned by
      // the application shell.
      ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 14);
    }

    // A PasswordBox has no bindable password: the typed one goes to the selected profile.
    private void Password_PasswordChanged(object sender, System.Windows.RoutedEventArgs e) {
      var box = (PasswordBox)sender;
      ((SMTPProfileViewModel)box.DataContext).Model.SMTPPassword = box.Password;
    }
  }
}
