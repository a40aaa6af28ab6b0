/*
 * Code-behind for a control that shows an appliance's configuration. When its embedded browser
 * loads, it points the browser at the appliance's host. When a tab is selected, it tells the newly
 * selected item that it is being displayed, if that item supports the display notification
 * interface.
 */
using SELLELIN.AppliancePluginLibrary.Plugin;
using System;
using System.Windows;
using System.Windows.Controls;


namespace SELLELIN.ApplianceManager.ApplianceNamespace.ApplianceControls
{
    /// <summary>
    /// Interaction logic for ApplianceConfigControl.xaml
    /// </summary>
    public partial class ApplianceConfigControl : System.Windows.Controls.UserControl
    {
        public ApplianceConfigControl()
        {
            InitializeComponent();
        }

        private void browser_Loaded(object sender, RoutedEventArgs e)
        {
            WebBrowser webBrowser = sender as WebBrowser;
            // A host is only available from a PluginViewModel data context, so any other data
            // context leaves the browser source unset.
            PluginViewModel viewModel = DataContext as PluginViewModel;
            if (viewModel != null)
            {
                // The host is placed unchanged after the scheme, so a host value that includes a
                // port keeps that port in the address.
                String strTestAddress = String.Format(@"http://{0}", viewModel.Model.Appliance.Host);
                webBrowser.Source = new System.Uri(strTestAddress);
            }
        }

        private void ConfigTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is notified, and a selection change that adds nothing does
            // nothing here.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                object content = e.AddedItems[0];
                IComponentDisplayNotification notify = content as IComponentDisplayNotification;
                if (notify != null)
                    notify.Notify();
            }
        }

    }
}
