/*
 * Code-behind for the computer name view; it only loads the XAML-defined layout in its
 * constructor.
 */
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace {
    /// <summary>
    /// Interaction logic for ComputerNameView.xaml
    /// </summary>
    public partial class ComputerNameView : UserControl {
        public ComputerNameView() {
            InitializeComponent();
        }
    }
}
