/*
 * Code-behind for the SMTP settings view; the constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Utilities;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles {
  /// <summary>
  /// Interaction logic for SMTPSettingsView.xaml
  /// </summary>
  public partial class SMTPSettingsView : UserControl {
    public SMTPSettingsView() {
      InitializeComponent();
    }
  }
}
