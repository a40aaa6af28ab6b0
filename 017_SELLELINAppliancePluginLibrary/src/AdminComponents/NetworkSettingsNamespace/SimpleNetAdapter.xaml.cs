/*
 * Code-behind for a WPF user control; its constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    /// <summary>
    /// Interaction logic for SimpleNetAdapter.xaml
    /// </summary>
    public partial class SimpleNetAdapter : UserControl
    {
        public SimpleNetAdapter()
        {
            InitializeComponent();
        }
    }
}
