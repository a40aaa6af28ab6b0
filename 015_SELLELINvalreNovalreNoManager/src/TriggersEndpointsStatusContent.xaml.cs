/*
 * Shows two status grids, one for triggers and one for endpoints, and lets the user start, stop,
 * reset, flush and view logs for the selected rows. The constructor builds an AdapterStatusBase
 * and gives it four callbacks, AddTrigger, RemoveTrigger, AddEndpoint and RemoveEndpoint, which
 * keep each grid sorted by path. Each add also starts status polling through the appliance's
 * online handler, and each remove stops it. Command availability comes from CanExecute handlers
 * that need a selection and RUN permission on the project of every selected row. Actions are sent
 * asynchronously, batched per selected row, and failures are reported through callbacks marshalled
 * with this control's Dispatcher.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Controls.ViewPaneLibrary;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.valreNoManager
{
    public partial class TriggersEndpointsStatusContent : UserControl, IPaneContent
    {
        /// <summary>
        /// Receives the four add and remove callbacks in the constructor and is closed when the
        /// hosting pane closes.
        /// </summary>
        private AdapterStatusBase adapterStatus;

        private ViewPane m_host = null;
        public ViewPane Host
        {
            get { return m_host; }
            // A non-null host gets its Closing event hooked so that closing the pane closes
            // adapterStatus; a null value only clears the reference.
            set
            {
                m_host = value;
                if (m_host != null)
                    m_host.Closing += new RoutedClosingEventHandler(this.OnHostClosing);
            }
        }

        void OnHostClosing(object sender, ClosingEventArgs e)
        {
            adapterStatus.Close();
        }

        public TriggersEndpointsStatusContent()
        {
            InitializeComponent();
            // InitializeComponent runs first so the grids exist before AdapterStatusBase can call
            // back into the add and remove methods.
            adapterStatus = new AdapterStatusBase(App.CurAppliance.OnlineHandler, this.Dispatcher, (Config)App.CurAppliance.Config,
                this.AddTrigger, RemoveTrigger, AddEndpoint, RemoveEndpoint);
        }

        /// <summary>
        /// Adds a trigger to the list box.
        /// </summary>
        /// <param name="trigger">The trigger to add.</param>
        private void AddTrigger(Trigger trigger)
        {
            // Triggers whose project the user may not OPEN are ignored completely: they are
            // neither listed nor polled.
            if (!App.CurAppliance.UserPermissions.CheckPermission(SELLELIN.valreNo.EditModel.Security.Permission.BuildName(trigger.Adapter.Project, SELLELIN.valreNo.EditModel.Security.Permission.OPEN)))
            {
                return;
            }
            bool found = false;

            bool inserted = false;
            // Walks the grid in order and stops at the first row with the same path or the first
            // row the new path sorts at or before. For example, with rows P1 and P3 where the
            // numeric comparison ranks a new P2 after P1 and before P3, P2 is inserted at index 1.
            // The equality test comes before the comparison, so an already listed path is caught
            // instead of being inserted in front of itself.
            for (int i = 0; i < this.triggerStatusGrid.Items.Count; i++)
            {
                Trigger trig = this.triggerStatusGrid.Items[i] as Trigger;

                if (trig.Path == trigger.Path)
                {
                    found = true;
                    break;
                }

                if (StringUtility.CompareNumericStrings(trigger.Path, trig.Path, true) <= 0)
                {
                    inserted = true;
                    this.triggerStatusGrid.Items.Insert(i, trigger);
                    break;
                }
            }

            // When no row matched, a trigger not inserted during the loop belongs at the end,
            // either because the grid is empty or because it sorts after every row. Polling starts
            // only here, so a repeated add never starts a second poll.
            if (!found)
            {
                if (!inserted)
                {
                    this.triggerStatusGrid.Items.Add(trigger);
                }

                //subscribe to the trigger stats
                this.SubscribeToTriggerStatus(trigger);
            }
        }

        /// <summary>
        /// Matches on Path rather than on object identity, so a different Trigger instance with the
        /// same path removes the listed row. Only the first match is removed.
        /// </summary>
        private void RemoveTrigger(Trigger trigger)
        {
            for (int i = 0; i < this.triggerStatusGrid.Items.Count; i++)
            {
                Trigger trig = this.triggerStatusGrid.Items[i] as Trigger;

                if (trig.Path == trigger.Path)
                {
                    this.triggerStatusGrid.Items.RemoveAt(i);
                    break;
                }
            }
            // Polling stops even when the trigger was not listed.
            App.CurAppliance.OnlineHandler.StopUpdate(trigger);
        }


        private void SubscribeToTriggerStatus(Trigger trigger)
        {
            // Polls at App.POLL_PERIOD and passes this control's Dispatcher to the online handler.
            // StopUpdate in RemoveTrigger ends it.
            App.CurAppliance.OnlineHandler.StartTriggerUpdate(trigger, App.POLL_PERIOD, this.Dispatcher);
        }

        /// <summary>
        /// Adds an endpoint to the list box
        /// </summary>
        /// <param name="endpoint">The Endpoint to add</param>
        private void AddEndpoint(Endpoint endpoint)
        {
            // Mirrors AddTrigger: endpoints whose project lacks OPEN permission are neither listed
            // nor polled.
            if (!App.CurAppliance.UserPermissions.CheckPermission(SELLELIN.valreNo.EditModel.Security.Permission.BuildName(endpoint.Adapter.Project, SELLELIN.valreNo.EditModel.Security.Permission.OPEN)))
            {
                return;
            }
            bool found = false;

            bool inserted = false;
            // Same sorted insert and duplicate check as for triggers, keyed on Endpoint.Path.
            for (int i = 0; i < this.endpointStatusGrid.Items.Count; i++)
            {
                Endpoint tx = this.endpointStatusGrid.Items[i] as Endpoint;

                if (tx.Path == endpoint.Path)
                {
                    found = true;
                    break;
                }

                if (StringUtility.CompareNumericStrings(endpoint.Path, tx.Path, true) <= 0)
                {
                    inserted = true;
                    this.endpointStatusGrid.Items.Insert(i, endpoint);
                    break;
                }
            }

            if (!found)
            {
                if (!inserted)
                {
                    this.endpointStatusGrid.Items.Add(endpoint);
                }

                //subscribe to the endpoint stats
                this.SubscribeToEndpointStatus(endpoint);
            }
        }

        private void RemoveEndpoint(Endpoint endpoint)
        {
            for (int i = 0; i < this.endpointStatusGrid.Items.Count; i++)
            {
                Endpoint tx = this.endpointStatusGrid.Items[i] as Endpoint;

                if (tx.Path == endpoint.Path)
                {
                    this.endpointStatusGrid.Items.RemoveAt(i);
                    break;
                }
            }
            // As for triggers, polling is stopped even if no listed row matched the path.
            App.CurAppliance.OnlineHandler.StopUpdate(endpoint);
        }

        private void SubscribeToEndpointStatus(Endpoint endpoint)
        {
            App.CurAppliance.OnlineHandler.StartEndpointUpdate(endpoint, App.POLL_PERIOD, this.Dispatcher);
        }

        /// <summary>
        /// Opens the Context Help.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // After opening the help page, an AUDIT log entry tagged with the current config
            // version is sent through the edit handler, so each help access is recorded.
            Help.ShowContextHelp(App.MainWindow, ContextIDs.Appliance_Trigger_and_Endpoint_Status);

            // Logging
            string LogEntry = "Help Page: Appliance Trigger and Endpoint Status, accessed from Trigger and Endpoint Status page";

            // Instantiate parameter for adding Help log
            LogMessageEditCommand LogMessageParams = new LogMessageEditCommand(((Config)App.CurAppliance.Config).ConfigVersion,
                                                                               LogType.AUDIT,
                                                                               LogEntry);

            // Save log to current document
            App.CurAppliance.EditHandler.ExecuteCommand(LogMessageParams, null, this.Dispatcher, null);
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the trigger grid keyboard focus when the control loads.
            this.triggerStatusGrid.Focus();
        }

        /// <summary>
        /// Handled is set only when the command is enabled. When it is false, routing continues and
        /// another handler up the tree can still decide.
        /// </summary>
        private void EndpointSelected(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsEndpointSelected();
            if (e.CanExecute == true)
            {
                e.Handled = true;
            }
        }

        private bool IsEndpointSelected()
        {
            // Needs at least one selected row, and every selected endpoint's project must grant
            // RUN. For example, with two rows selected where one project lacks RUN, the result is
            // false. Null UserPermissions also gives false.
            if (endpointStatusGrid != null && endpointStatusGrid.SelectedItem != null)
            {
                foreach (Endpoint endpoint in endpointStatusGrid.SelectedItems)
                {
                    if (App.CurAppliance.UserPermissions == null ||
                        !App.CurAppliance.UserPermissions.CheckPermission(Permission.BuildName(endpoint.Adapter.Project, SELLELIN.valreNo.EditModel.Security.Permission.RUN)))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        private void StartEndpoint_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Builds one StartEndpointCommand per selected endpoint and sends them as a single
            // composite. ModeCallback reports a failed response.
            CompositeCommand comp_cmd = new CompositeCommand();

            foreach (Endpoint endp in endpointStatusGrid.SelectedItems)
            {
                StartEndpointCommand cmd = new StartEndpointCommand(endp.Path);
                comp_cmd.AddCommand(cmd);
            }

            App.CurAppliance.Comm.SendCommandAsync(comp_cmd, null, this.ModeCallback, this.Dispatcher);
        }

        private void StopEndpoint_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Same batching as start, using StopEndpointCommand, with failures reported by
            // ModeCallback.
            CompositeCommand comp_cmd = new CompositeCommand();

            foreach (Endpoint endp in endpointStatusGrid.SelectedItems)
            {
                StopEndpointCommand cmd = new StopEndpointCommand(endp.Path);
                comp_cmd.AddCommand(cmd);
            }

            App.CurAppliance.Comm.SendCommandAsync(comp_cmd, null, this.ModeCallback, this.Dispatcher);
        }

        private void ResetEndpointStatistics_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The confirmation defaults to Yes. Nothing is sent unless the user answers Yes.
            if (App.ShowMessageBox("Are you sure you want to reset the statistics of the selected endpoints?",
                                   "Confirm Clear Status",
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Question,
                                   MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // Endpoint statistics are cleared with one command that carries the list of paths,
                // unlike triggers, which get one command each.
                List<string> transportPaths = new List<string>();
                foreach (Endpoint tx in this.endpointStatusGrid.SelectedItems)
                {
                    transportPaths.Add(tx.Path);
                }

                ClearEndpointStatusCommand cmd = new ClearEndpointStatusCommand(transportPaths);
                // No callback is passed, so a failed clear is not shown to the user.
                App.CurAppliance.Comm.SendCommandAsync(cmd, null, null, null);
            }
        }

        private void TriggerSelected(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Same rule as EndpointSelected: Handled is set only when enabled.
            e.CanExecute = this.IsTriggerSelected();
            if (e.CanExecute == true)
            {
                e.Handled = true;
            }
        }

        private bool IsTriggerSelected()
        {
            // Same rule as IsEndpointSelected: a non-empty selection in which every trigger's
            // project grants RUN; null permissions disable.
            if (triggerStatusGrid != null && triggerStatusGrid.SelectedItem != null)
            {
                foreach (Trigger trigger in triggerStatusGrid.SelectedItems)
                {
                    if (App.CurAppliance.UserPermissions == null ||
                        !App.CurAppliance.UserPermissions.CheckPermission(Permission.BuildName(trigger.Adapter.Project, SELLELIN.valreNo.EditModel.Security.Permission.RUN)))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        private void StartTrigger_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            CompositeCommand comp_cmd = new CompositeCommand();

            foreach (Trigger trigg in triggerStatusGrid.SelectedItems)
            {
                // Starting a trigger means setting its mode to TriggerState.Running.
                // StopTrigger_Executed sets Stopped the same way.
                SetTriggerModeCommand cmd = new SetTriggerModeCommand(TriggerState.Running, trigg.Path);
                comp_cmd.AddCommand(cmd);
            }

            App.CurAppliance.Comm.SendCommandAsync(comp_cmd, null, this.ModeCallback, this.Dispatcher);
        }

        private void StopTrigger_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            CompositeCommand comp_cmd = new CompositeCommand();

            foreach (Trigger trigg in triggerStatusGrid.SelectedItems)
            {
                // One mode change per selected trigger, sent as a single composite.
                SetTriggerModeCommand cmd = new SetTriggerModeCommand(TriggerState.Stopped, trigg.Path);
                comp_cmd.AddCommand(cmd);
            }

            App.CurAppliance.Comm.SendCommandAsync(comp_cmd, null, this.ModeCallback, this.Dispatcher);
        }

        private void ResetTriggerStatistics_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (App.ShowMessageBox("Are you sure you want to reset the statistics of the selected triggers?",
                                   "Confirm Clear Status",
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Question,
                                   MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // One ClearTriggerStatsCommand per selected trigger. It is sent without a
                // callback, so failures go unreported.
                CompositeCommand comp_cmd = new CompositeCommand();
                foreach (Trigger trigger in this.triggerStatusGrid.SelectedItems)
                {
                    ClearTriggerStatsCommand cmd = new ClearTriggerStatsCommand(trigger.Path);
                    comp_cmd.AddCommand(cmd);
                }

                App.CurAppliance.Comm.SendCommandAsync(comp_cmd, null, null, null);
            }
        }

        private void ModeCallback(CommandResponse resp, object context)
        {
            // Shared by start and stop for both triggers and endpoints. A non-success status shows
            // a generic warning, and success does nothing.
            if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Failed to update mode.",
                    "Mode Failed",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        private void FlushQueue_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Unlike the reset prompts, this dialog's default result is No.
            if (App.ShowMessageBox("Are you sure you want to flush the messages for the selected endpoints?",
                                   "Confirm Flush",
                                   MessageBoxButton.YesNo,
                                   MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                CompositeCommand comp_cmd = new CompositeCommand();

                foreach (Endpoint endp in endpointStatusGrid.SelectedItems)
                {
                    ManagerCommands.ManagerClearSFQCommand cmd = new ManagerCommands.ManagerClearSFQCommand(endp.Path);
                    comp_cmd.AddCommand(cmd);
                }

                // The composite is also passed as the context argument so that ClearSFCallback can
                // reach the same commands.
                App.CurAppliance.Comm.SendCommandAsync(comp_cmd, comp_cmd, this.ClearSFCallback, this.Dispatcher);
            }
        }

        private void ClearSFCallback(CommandResponse resp, object context)
        {
            if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Failed to flush messages.",
                    "Failed to Flush",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
            else
            {
                // On success, the composite that came back as context is executed with the current
                // user name and config.
                CompositeCommand cc = context as CompositeCommand;
                cc.Execute(App.CurAppliance.Username, (Config)App.CurAppliance.Config);
            }
        }

        private void ResetFailoverCmd_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Sends one ResetFailoverCommand per selected endpoint without asking for
            // confirmation. ResetCallback handles the response.
            CompositeCommand comp_cmd = new CompositeCommand();
            foreach (Endpoint endp in endpointStatusGrid.SelectedItems)
            {
                ResetFailoverCommand cmd = new ResetFailoverCommand(endp.Path);
                comp_cmd.AddCommand(cmd);
            }

            App.CurAppliance.Comm.SendCommandAsync(comp_cmd, null, this.ResetCallback, this.Dispatcher);
        }

        private void ResetCallback(CommandResponse resp, object context)
        {
            // Only failure is reported; success is silent.
            if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                App.ShowMessageBox("Failed to reset endpoint failover.",
                    "Failed to Reset",
                    MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// View the Endpoint's log.
        /// </summary>
        private void ViewEndpointLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens a log only when exactly one endpoint is selected. Several selected rows can
            // reach here because the CanExecute handler checks only SelectedItem's log settings,
            // and that case shows the warning instead.
            if (this.endpointStatusGrid.SelectedItems.Count == 1)
            {
                Endpoint endpoint = endpointStatusGrid.SelectedItem as Endpoint;
                if (endpoint != null)
                {
                    // The pane title is the endpoint path followed by " Transaction Log", and the
                    // path itself identifies which log to show.
                    App.MainWindow.OpenLogPane(LogType.TX_ENDPOINT,
                        endpoint.Path + " Transaction Log", endpoint.Path);
                }
            }
            else
            {
                App.ShowMessageBox("You may only open one log at a time!",
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// View the Trigger log.
        /// </summary>
        private void ViewTriggerLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirrors the endpoint case: exactly one selected trigger opens its TX_TRIGGER log,
            // and any other count shows the warning.
            if (this.triggerStatusGrid.SelectedItems.Count == 1)
            {
                Trigger trigger = triggerStatusGrid.SelectedItem as Trigger;
                if (trigger != null)
                {
                    App.MainWindow.OpenLogPane(LogType.TX_TRIGGER,
                        trigger.Path + " Transaction Log", trigger.Path);
                }
            }
            else
            {
                App.ShowMessageBox("You may only open one log at a time!",
                    "Warning", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
        }

        private void ViewTriggerLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when the selection passes the RUN check and the primary SelectedItem
            // has LogSettings. Other selected triggers' log settings are not checked. Otherwise
            // CanExecute is false and left unhandled.
            if (this.IsTriggerSelected())
            {
                Trigger trigger = this.triggerStatusGrid.SelectedItem as Trigger;
                if (trigger != null && trigger.LogSettings != null)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                    return;
                }
            }

            e.CanExecute = false;
        }

        private void ViewEndpointLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same rule for endpoints: RUN on every selected row, and LogSettings present on
            // SelectedItem.
            if (this.IsEndpointSelected())
            {
                Endpoint endpoint = this.endpointStatusGrid.SelectedItem as Endpoint;
                if (endpoint != null && endpoint.LogSettings != null)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                    return;
                }
            }

            e.CanExecute = false;
        }
    }
}
