using System.Windows.Controls;


namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
  /// <summary>
  /// Interaction logic for MACEditView.xaml
  /// </summary>
  public partial class MACEditView : UserControl
  {
    /// <summary>
    /// The view is empty; only the generated layout is loaded.
    /// </summary>
    public MACEditView()
    {
      InitializeComponent();
    }
  }
}
