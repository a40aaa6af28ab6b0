/*
 * Code-behind for the network adapter settings view, which shows its own busy overlay rather than
 * the main window's. When the data context changes, the view moves three subscriptions (edit
 * progress, Busy and Finished) from the old NetAdapterSettingsVM to the new one, and each of them
 * starts or stops the overlay. The view also handles context help: it picks the help topic by the
 * view model's SimpleMode and records the access as an audit log command. It also toggles between
 * simple and advanced mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.valreNoManager.ViewModels;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// Interaction logic for NetAdapterSettingsView.xaml
    /// </summary>
    public partial class NetAdapterSettingsView : UserControl
    {
        #region Constructors
        public NetAdapterSettingsView()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(NetAdapterSettingsView_Loaded);
            DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(NetAdapterSettingsView_DataContextChanged);
        }

        void NetAdapterSettingsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model first keeps a replaced view model from starting or
            // stopping this view's overlay.
            NetAdapterSettingsVM oldvm = e.OldValue as NetAdapterSettingsVM;
            if (oldvm != null)
            {
                oldvm.EditBehavior.InProgressChanged -= InProgressChanged;
                oldvm.Busy -= Busy;
                oldvm.Finished -= Finished;
            }

            NetAdapterSettingsVM newvm = e.NewValue as NetAdapterSettingsVM;
            if (newvm != null)
            {
                newvm.EditBehavior.InProgressChanged += InProgressChanged;
                newvm.Busy += Busy;
                newvm.Finished += Finished;
            }
        }

        /// <summary>
        /// The view model supplies the message shown on the overlay, and its Finished event removes
        /// it.
        /// </summary>
        void Busy(string obj)
        {
            busy.StartBlocking(obj);
        }

        void Finished()
        {
            busy.StopBlocking();
        }

        /// <summary>
        /// Blocks with a fixed message while the edit behavior reports a save in progress.
        /// </summary>
        void InProgressChanged(object obj, bool inProgress)
        {
            if (inProgress)
            {
                busy.StartBlocking("Updating network settings...");
            }
            else
            {
                busy.StopBlocking();
            }
        }

        private void NetAdapterSettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            useDHCP.Focus();
        }
        #endregion

        #region Properties
        public NetAdapterSettingsVM ViewModel
        {
            // Null when the data context is not a NetAdapterSettingsVM; ContextHelp_Executed and
            // SwitchMode_Click dereference it, so they need one set.
            get { return DataContext as NetAdapterSettingsVM; }
        }
        #endregion

        #region Event Handlers
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Simple mode opens the Ethernet Settings topic and advanced mode opens the Advanced
            // Ethernet Settings topic; in both cases an audit log entry naming the page is sent
            // through the appliance's edit handler.
            if (ViewModel.SimpleMode)
            {
                Help.ShowContextHelp(App.MainWindow, ContextIDs.Ethernet_Settings);

                // log the help page access in log file
                string logMessage = "Help Page: Ethernet Settings, accessed from Ethernet Settings page";
                LogMessageEditCommand logcmd = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.AUDIT, logMessage);
                App.CurAppliance.EditHandler.ExecuteCommand(logcmd, null, Dispatcher, null);
            }
            else
            {
                Help.ShowContextHelp(App.MainWindow, ContextIDs.Advanced_Ethernet_Settings);

                // log the help page access in log file
                string logMessage = "Help Page: Advanced Ethernet Settings, accessed from Advanced Ethernet Settings page";
                LogMessageEditCommand logcmd = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.AUDIT, logMessage);
                App.CurAppliance.EditHandler.ExecuteCommand(logcmd, null, Dispatcher, null);
            }
        }
        #endregion

        #region Misc Event Handlers
        private void SwitchMode_Click(object sender, RoutedEventArgs e)
        {
            // The tooltip names the mode the next click switches to; for example, after switching
            // into simple mode it reads "Switch to advanced mode".
            ViewModel.SimpleMode = !ViewModel.SimpleMode;
            SwitchMode.ToolTip = "Switch to " + (ViewModel.SimpleMode ? "advanced" : "simple") + " mode";
        }
        #endregion
    }
}
