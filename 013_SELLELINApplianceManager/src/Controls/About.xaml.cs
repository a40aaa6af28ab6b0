/*
 * An about panel shown as overlay content. It displays the manager's version and, when a current
 * appliance has a plugin, that plugin's module name and version. Its close button asks the hosting
 * overlay to close.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary;

namespace SELLELIN.ApplianceManager.Controls
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl, IOverlayContent
    {
        public About()
        {
            InitializeComponent();
            Version.Text = "Version " + ServicesContainer.ApplianceManagerVersion.Major.ToString() + "." + ServicesContainer.ApplianceManagerVersion.Minor.ToString() + "." + ServicesContainer.ApplianceManagerVersion.Build.ToString();
            // Both the appliance and its plugin must exist before the plugin version is read;
            // otherwise the plugin line is collapsed so it takes no space.
            if (ServicesContainer.ApplianceManager.CurrentAppliance != null && ServicesContainer.ApplianceManager.CurrentAppliance.Plugin != null)
            {
                this.PluginVersion.Visibility = System.Windows.Visibility.Visible;
                PluginVersion.Text = string.Format("{0} Plugin Version {1}.{2}.{3}", ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.SupportedModule, ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.Version.Major.ToString(), ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.Version.Minor.ToString(), ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.Version.Build.ToString());
            }
            else
            {
                this.PluginVersion.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #region IOverlayContent interface implementation

        /// <summary>
        /// Set by whatever hosts this content as an overlay; it stays null until then, and closing
        /// does nothing while it is null.
        /// </summary>
        public IOverlay Overlay { get; set; }

        #endregion IOverlayContent interface implementation

        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            if (Overlay != null)
                Overlay.Close(false);
        }
    }

}
