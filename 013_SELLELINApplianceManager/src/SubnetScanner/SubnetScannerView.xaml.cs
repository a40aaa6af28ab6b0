using System.Windows.Controls;

namespace SELLELIN.ApplianceManager.SubnetScanner
{
  /// <summary>
  /// The subnet scanner dialog; its DataContext is the SubnetScannerViewModel.
  /// </summary>
  public partial class SubnetScannerView : UserControl
  {
    public SubnetScannerView()
    {
      InitializeComponent();
    }
  }
}
