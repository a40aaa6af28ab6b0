/*
 * Code-behind for the network adapter settings view. It keeps its event subscriptions in step with
 * whichever NetAdapterSettingsVM is the DataContext. It picks the help topic from the view model's
 * SimpleMode flag, and toggles that flag from the mode switch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    /// <summary>
    /// Interaction logic for NetAdapterSettingsView.xaml
    /// </summary>
    public partial class NetAdapterSettingsView : UserControl
    {
        public NetAdapterSettingsView()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(NetAdapterSettingsView_Loaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(NetAdapterSettingsView_DataContextChanged);
        }

        private void NetAdapterSettingsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are detached from the previous view model before they are attached to the
            // new one, so a replaced view model no longer calls into this view or keeps it
            // referenced through its events.
            var old = e.OldValue as NetAdapterSettingsVM;
            if (old != null)
            {
                old.EditBehavior.InProgressChanged -= InProgressChanged;
                old.Busy -= Busy;
                old.Finished -= Finished;
            }

            // A null or non-matching new DataContext leaves the view with no subscriptions at all.
            var vm = e.NewValue as NetAdapterSettingsVM;
            if (vm != null)
            {
                vm.EditBehavior.InProgressChanged += InProgressChanged;
                vm.Busy += Busy;
                vm.Finished += Finished;
            }
        }

        private void Busy(string message)
        {
        }

        private void Finished()
        {
        }

        private void InProgressChanged(object obj, bool inProgress)
        {
        }

        void NetAdapterSettingsView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public NetAdapterSettingsVM ViewModel 
        { 
            get { return DataContext as NetAdapterSettingsVM; } 
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Simple mode opens the basic Ethernet help topic and any other mode opens the
            // advanced topic, in both cases over the main window.
            if (ViewModel.SimpleMode)
            {
                ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), Help.ContextIDs.Ethernet_Settings);
            }
            else
            {
                ServicesContainer.Help.ShowContextHelp(ServicesContainer.Main.GetMainWindow(), Help.ContextIDs.Advanced_Ethernet_Settings);
            }
        }

        /// <summary>
        /// Handles the Click event of the SwitchMode control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SwitchMode_Click(object sender, RoutedEventArgs e)
        {
            // The help topic chosen by ContextHelp_Executed follows whatever value this toggle
            // leaves.
            ViewModel.SimpleMode = !ViewModel.SimpleMode;
        }
    }
}
