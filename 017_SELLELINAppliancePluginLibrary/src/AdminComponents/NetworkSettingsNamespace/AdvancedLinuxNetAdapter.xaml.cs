/*
 * Code-behind for a XAML user control with no logic of its own; the constructor only loads the
 * markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
  /// <summary>
  /// Interaction logic for AdvancedLinuxNetAdapter.xaml
  /// </summary>
  public partial class AdvancedLinuxNetAdapter : UserControl
  {
    public AdvancedLinuxNetAdapter()
    {
      InitializeComponent();
    }
  }
}
