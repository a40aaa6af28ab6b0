/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML.
 */
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    using System.Windows.Controls;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.CommBase;

    public partial class AdvancedNetAdapter : UserControl
    {
        public AdvancedNetAdapter()
        {
            InitializeComponent();
        }
    }
}
