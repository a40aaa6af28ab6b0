/*
 * Shows the connected appliance's network settings as a computer-name editor plus one view model
 * per network adapter, and makes the control usable only for users with the ADMIN or ITADMIN
 * permission. Init checks that permission, listens for the appliance disconnecting and, if no
 * settings are held yet, requests them asynchronously. The completion callback fills the name area
 * and the adapter list, and UpdateSettings lets a caller replace the settings directly. On
 * disconnect, Unload drops the settings and clears the display, so a later Init fetches fresh
 * data. Two elements open the diagnostics dialog and the routing pane, using mouse capture to
 * detect a click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.valreNoManager.ViewModels;
using SELLELIN.valreNo.valreNoManager.Views;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.valreNoManager
{
    public partial class NetworkDetails : UserControl
    {
        /// <summary>
        /// Null means nothing has been fetched: InitSettings requests settings only while this is
        /// null, and Unload resets it.
        /// </summary>
        private NetworkSettings settings;

        public NetworkDetails()
        {
            InitializeComponent();
        }

        public void Init()
        {
            // A disabled UserControl also disables its child elements, so users without either
            // permission see the settings but cannot change them.
            IsEnabled = App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username, Permission.ADMIN.Name) ||
                        App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username, Permission.ITADMIN.Name);

            // Hook up our connection drop listener
            App.CurAppliance.Disconnected += Unload;
            
            InitSettings();
        }

        private void Unload(Object sender, EventArgs args)
        {
            // Unhook connection drop listener, clear the settings then clear the display
            App.CurAppliance.Disconnected -= Unload;
            // Resetting to null makes the next Init request the settings from the appliance again
            // instead of showing stale data.
            settings = null;

            // Clear display objects
            NameArea.Content = null;

            AdapterHeader.Visibility = Visibility.Collapsed;
            AdapterArea.ItemsSource = null;
        }

        public void UpdateSettings(NetworkSettings newSettings)
        {
            settings = newSettings;
            // SetupNetworkAdapters reads settings.AdapterSettings directly, so newSettings must
            // not be null.
            SetupNetworkAdapters();
        }

        private void InitSettings()
        {
            // Get current network settings from the appliance
            if (settings == null)
            {
                // Paired with StopBlocking at the top of GetNetworkSettingsComplete, which runs
                // first on every response, success or not.
                App.MainWindow.StartBlocking("Getting network settings from appliance...");
                GetNetworkSettingsCommand cmd = new GetNetworkSettingsCommand();
                // The control's Dispatcher goes along with the callback, because the callback
                // changes UI elements.
                App.CurAppliance.Comm.SendCommandAsync(cmd, null, GetNetworkSettingsComplete, Dispatcher);
            }
        }

        private void GetNetworkSettingsComplete(CommandResponse resp, object contextObj)
        {
            App.MainWindow.StopBlocking();
            // Any other status, or a response that is not a GetNetworkSettingsResponse, falls
            // through to the failure message below.
            if (resp.Status == CommandResponse.CommandStatus.GotNetworkSettings)
            {
                GetNetworkSettingsResponse gnsr = resp as GetNetworkSettingsResponse;
                if (gnsr != null)
                {
                    // Set up the computer name viewmodel
                    ComputerNameVM compNameVM = new ComputerNameVM(App.CurAppliance, App.MainWindow, Dispatcher);
                    compNameVM.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
                    compNameVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();

                    ComputerNameView compNameView = new ComputerNameView() { DataContext = compNameVM };
                    NameArea.Content = compNameView;

                    // Save the network settings from the appliance
                    settings = gnsr.Settings;
                    SetupNetworkAdapters();
                    // Returning here skips the failure message, which is shown only when no valid
                    // settings arrived.
                    return;
                }
            }

            App.ShowMessageBox("Failed to get network settings.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Each adapter's view model also gets a new list of the other adapters, matched by name:
        /// with adapters A, B and C, A gets [B, C] and B gets [A, C].
        /// </summary>
        private void SetupNetworkAdapters()
        {
            // Create viewmodels for each net adapter, using all adapters other than
            // the current adapter as a list of other adapters.
            var vmList = settings.AdapterSettings.Select(networkAdapterSettings => new NetAdapterSettingsVM(networkAdapterSettings, 
                new List<NetworkAdapterSettings>(settings.AdapterSettings.Where(adapterSettings => adapterSettings.Name != networkAdapterSettings.Name)),
                App.CurAppliance, App.CurAppliance, App.MainWindow, App.MainWindow, Dispatcher)).ToList();

            AdapterHeader.Visibility = Visibility.Visible;
            // Replacing ItemsSource rebuilds every adapter view, so calling UpdateSettings
            // discards any previous view models.
            AdapterArea.ItemsSource = vmList;
        }

        private void NetworkDiagnostics_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture on press and the IsMouseCaptured check on release make a press followed by a
            // release on this element act as a click.
            NetworkDiagnostics.CaptureMouse();
        }

        private void NetworkDiagnostics_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (NetworkDiagnostics.IsMouseCaptured)
            {
                // Release mouse capture
                NetworkDiagnostics.ReleaseMouseCapture();

                // Link button was successfully clicked, create a control and display the form
                NetworkDiagnosticsCtrl ndi = new NetworkDiagnosticsCtrl();
                // The dialog is sized after it is opened, at 600 by 500.
                FrameworkElement ui = (FrameworkElement)App.MainWindow.OpenDialog("Network Diagnostics", ndi, true);
                ui.Width = 600;
                ui.Height = 500;
            }
        }

        private void NetworkRouting_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NetworkRouting.CaptureMouse();
            // Marking the event handled stops it bubbling to parent elements, which the
            // diagnostics handlers above do not do.
            e.Handled = true;
        }

        private void NetworkRouting_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (NetworkRouting.IsMouseCaptured)
            {
                e.Handled = true;
                // Release mouse capture
                NetworkRouting.ReleaseMouseCapture();

                // Link button was successfully clicked
                NetworkRoutingVM VM = new NetworkRoutingVM(App.CurAppliance, Dispatcher);
                ViewPane pane = App.MainWindow.DisplayContent(VM) as ViewPane;
                pane.CanResize = true;
                pane.Width = 600;
                pane.Height = 600;
                pane.Closed += NetworkRoutesClosed;
                // Disabled while the routing pane is open, so only one pane can be opened at a
                // time; NetworkRoutesClosed re-enables it.
                NetworkRouting.IsEnabled = false;
            }
        }

        private void NetworkRoutesClosed(object sender, RoutedEventArgs e)
        {
            NetworkRouting.IsEnabled = true;
        }
    }
}
