using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.valreNoManager.ViewModels;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// This view displays the network routing configuration.
    /// </summary>
    public partial class NetworkRoutingView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NetworkRoutingView()
        {
            InitializeComponent();

            // Focus on close button on window open.
            Loaded += NetworkRoutingView_Loaded;
            DataContextChanged += NetworkRoutingView_DataContextChanged;
        }

        private void NetworkRoutingView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhook the previous model so its busy and finished events stop reaching this view.
            NetworkRoutingVM prevNetRoutingVm = e.OldValue as NetworkRoutingVM;
            if (prevNetRoutingVm != null)
            {
                prevNetRoutingVm.Busy -= NetworkRouting_Busy;
                prevNetRoutingVm.Finished -= NetworkRouting_Finished;
            }

            // Register for new model.
            NetworkRoutingVM curNetRoutingVm = e.NewValue as NetworkRoutingVM;
            // Busy and Finished are expected in pairs; each Busy raises the overlay and only
            // Finished lowers it.
            if (curNetRoutingVm != null)
            {
                curNetRoutingVm.Busy += NetworkRouting_Busy;
                curNetRoutingVm.Finished += NetworkRouting_Finished;
            }
        }

        private void NetworkRoutingView_Loaded(object sender, RoutedEventArgs e)
        {
            // Set focus to close button.
            CloseButton.Focus();
        }

        private void NetworkRouting_Busy(string message)
        {
            busy.StartBlocking(message);
        }

        private void NetworkRouting_Finished()
        {
            busy.StopBlocking();
        }
        
        /// <summary>
        /// Called when F1 is pressed.
        /// This will open the help file to the correct location.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If this window has a help page, launch it immediately here
            Help.ShowContextHelp(App.MainWindow, ContextIDs.Network_Routing);

            // Log that the help page was accessed.
            string sMessage = "Help Page: Network Routing, accessed from Network Routing page";
            // Record the help access in the appliance log against the current configuration
            // version.
            LogMessageEditCommand cmd = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.SYSTEM, sMessage);
            // No completion callback is passed, so the result of the log command is not checked.
            App.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }
    }
}
