using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Update {
    /// <summary>
    /// Interaction logic for UpdateScreen.xaml
    /// </summary>
    public partial class UpdateScreen : UserControl {
        public UpdateScreen() {
            InitializeComponent();
        }

        /// <summary>
        /// Used where a factory reset must not be offered; this cannot be undone within this class.
        /// </summary>
        public void DisableFactoryReset() {
            this.FactoryResetButton.IsEnabled = false;
        }

        /// <summary>
        /// Shows the contextual help for this page
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
            // The number 10 selects the help topic for this screen.
            ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), 10);
        }
    }
}
