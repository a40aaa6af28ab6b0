/*
 * Code-behind for a user control whose constructor only loads the visual content defined in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.NeedsAttention {
    /// <summary>
    /// Interaction logic for NeedsAttentionView.xaml
    /// </summary>
    public partial class NeedsAttentionView : UserControl {
        public NeedsAttentionView() {
            this.InitializeComponent();
        }
    }
}
