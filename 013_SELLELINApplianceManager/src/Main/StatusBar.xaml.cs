/*
 * Status bar control that shows a data object supplied by the host and offers a help drop-down
 * menu. Navigate swaps the widget area's data context. The help button opens a context menu
 * resource and, each time, shows or hides its plugin entry depending on the currently selected
 * appliance. The menu's click handlers open the application help, the plugin's own help, an online
 * support page, an About overlay through the modal overlay service, or the license agreements.
 */
namespace SELLELIN.ApplianceManager.Main
{
    using SELLELIN.AppliancePluginLibrary.Appliance;
    using SELLELIN.AppliancePluginLibrary.Navigation;
    using SELLELIN.AppliancePluginLibrary;
    using SELLELIN.Controls;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls;
    using System.Diagnostics;

    /// <summary>
    /// Interaction logic for StatusBar.xaml
    /// </summary>
    public partial class StatusBar : UserControl, IStatusBar
    {
        public StatusBar()
        {
            InitializeComponent();
        }

        public void Navigate(IStatusBarData data)
        {
            // Replacing the DataContext rebinds everything inside the widget area to the new data
            // object.
            this.widgetArea.DataContext = data;
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;            
            ContextMenu contextMenu = FindResource("HelpMenu") as ContextMenu;

            // Only the item named "PluginHelp" is adjusted, and the loop stops at the first match.
            foreach (MenuItem mi in contextMenu.Items)
            {
                if (mi.Name == "PluginHelp")
                {
                    // Checked on every opening so the entry reflects the appliance current at that
                    // moment. For a plugin whose SupportedModule is "Camera", the header becomes
                    // "Camera Help".
                    if (ServicesContainer.ApplianceManager.CurrentAppliance != null && 
                        ServicesContainer.ApplianceManager.CurrentAppliance.Plugin != null && 
                        ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.Help != null)
                    {
                        mi.Visibility = Visibility.Visible;
                        mi.Header = ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.SupportedModule + " Help";
                    }
                    else
                    {
                        mi.Visibility = Visibility.Collapsed;
                    }

                    break;
                }
            }

            // Anchoring the menu to the clicked button with Bottom placement makes it drop down
            // directly beneath the button.
            contextMenu.PlacementTarget = button;
            contextMenu.Placement = PlacementMode.Bottom;
            contextMenu.IsOpen = true;
        }

        private void Help_Clicked(object sender, RoutedEventArgs e)
        {
            ServicesContainer.Help.ShowHelpTOC(ServicesContainer.Main.GetMainWindow());
        }

        private void PluginHelp_Clicked(object sender, RoutedEventArgs e)
        {
            if (ServicesContainer.ApplianceManager.CurrentAppliance != null && ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.Help != null)
            {
                // The plugin's help contents are shown with the main window as their owner.
                ServicesContainer.ApplianceManager.CurrentAppliance.Plugin.Help.ShowHelpTOC(ServicesContainer.Main.GetMainWindow());
            }
        }

        private void OnlineSupport_Clicked(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.appliance-vendor.example/support");
        }

        private void About_Clicked(object sender, RoutedEventArgs e)
        {
            Controls.About aboutControl = new Controls.About();

            SELLELIN.AppliancePluginLibrary.Overlays.OverlayDetails od = new SELLELIN.AppliancePluginLibrary.Overlays.OverlayDetails(aboutControl);
            SELLELIN.AppliancePluginLibrary.Overlays.IOverlay dialog = ServicesContainer.ModalOverlays.Create(od);
            // Clicking outside the About overlay dismisses it. This is set before Show so it
            // applies from the start.
            dialog.CloseOnClickAway = true;
            ServicesContainer.ModalOverlays.Show(dialog);
        }

        private void ViewLicense_Click(object sender, RoutedEventArgs e)
        {
            LicenseManager.ShowLicenseAgreements();
        }
    }
}
