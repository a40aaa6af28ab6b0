using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Controls;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// EndpointsStatusContent.xaml.cs : Code Behind for EndpointsStatusContent.xaml.  This class displays a list of all defined
    ///         endpoints and their current status.
    /// </summary>
    public partial class EndpointsStatusContent : ConfigToolContent, IPaneContent
    {
        AdapterStatusBase adapterStatus;
        // private member for the Host property
        private ViewPane m_host;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public EndpointsStatusContent() : base()
        {
            DisplayScope = ProjectType.BF_ONLINE;

            InitializeComponent();

            // Initialize the AdapterStatusBase object
            adapterStatus = new AdapterStatusBase(AppContainer.onlineCommandHandler, this.Dispatcher, AppContainer.Project,
                new AdapterStatusBase.AddEndpointDelegate(AddEndpoint),
                new AdapterStatusBase.RemoveEndpointDelegate(RemoveEndpoint));
        }

        /// <summary>
        /// Accessor for the Host property
        /// </summary>
        public ViewPane Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
                if (value != null)
                {
                    // The handler is attached each time a non-null host is assigned and never
                    // detached here, so assigning the same host twice closes adapterStatus twice
                    // on one close.
                    value.Closing += new RoutedClosingEventHandler(OnHostClosing);
                }
            }
        }

        private void OnHostClosing(object sender, SELLELIN.Controls.ViewPaneLibrary.ClosingEventArgs e)
        {
            //Close down the delegates and the handlers
            adapterStatus.Close();
        }

        /// <summary>
        /// Called from adapterStatus object when a new endpoint is created to sort the endpoint in its correct order in the grid.
        /// Parameters:
        ///     endpoint = the new added endpoint
        /// </summary>
        private void AddEndpoint(Endpoint endpoint)
        {
            // The insert test is result <= 0, so the new endpoint goes before the first listed
            // item it sorts at or before; comparing against a strictly-less test would change
            // where ties land.
            const int compResult = 0;
            bool bItemAlreadyExists = false;
            bool bItemAdded = false;

            // Find where to insert the new item into the listview - This preserves the order of the endpoints by name.
            for (int i = 0; i < endpointStatusGrid.Items.Count; i++)
            {
                // Every item is assumed to be an Endpoint; anything else in Items makes
                // tmpEndpoint null and the Path read throws.
                Endpoint tmpEndpoint = endpointStatusGrid.Items[i] as Endpoint;
                // Check to see if the endpoint already exists in the list view. If so, we don't need to add it.
                if (tmpEndpoint.Path == endpoint.Path)
                {
                    bItemAlreadyExists = true;
                    break;
                }

                // Check to see if the new endpoint is smaller (alAlpha-numerically) than the next item in the list view.
                int result = SELLELIN.Tools.StringUtility.CompareNumericStrings(endpoint.Path, tmpEndpoint.Path, true);
                if (result <= compResult)
                {
                    bItemAdded = true;
                    endpointStatusGrid.Items.Insert(i, endpoint);
                    break;  // We found it's position - so break out of the for loop
                }
            }

            // Subscription happens once per newly listed endpoint, whether it was inserted in the
            // middle or appended after the loop ran off the end, including the empty-list case.
            if (!bItemAlreadyExists)
            {
                // No existing item sorted after the new one, so it belongs at the end.
                if (!bItemAdded)
                {
                    endpointStatusGrid.Items.Add(endpoint);
                }

                // Subscribe to the endpoint status event
                SubscribeToEndpointStatus(endpoint);
            }
        }

        private void RemoveEndpoint(Endpoint endpoint)
        {
            // Removes the specified item from the listview
            int i;
            for (i = 0; i < endpointStatusGrid.Items.Count; i++)
            {
                // Matches by Path rather than reference, so a different Endpoint instance with the
                // same path still removes the row.
                if (((endpointStatusGrid.Items[i] as Endpoint).Path == endpoint.Path))
                {
                    endpointStatusGrid.Items.RemoveAt(i);
                    break;
                }
            }

            // Remove event listeners
            AppContainer.onlineCommandHandler.StopUpdate(endpoint);
        }

        /// <summary>
        /// Registers to get the endpoint status update per polling interval.
        /// Parameter:
        ///     endpoint = endpoint to be subscribed.
        /// </summary>
        private void SubscribeToEndpointStatus(Endpoint endpoint)
        {
            AppContainer.onlineCommandHandler.StartEndpointUpdate(endpoint, AppContainer.pollPeriod, Dispatcher);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Always set the focus to the items. - We don't want to lose selection of endpoint when user de/reselects the page.
            endpointStatusGrid.Focus();
        }
  
        /// <summary>
        /// Determine if any endpoint is currently selected.
        /// </summary>
        /// <returns>True = At least 1 endpoint is selected, False = No endpoint is selected</returns>
        ///
        private bool IsEndpointSelected()
        {
            // Only the primary SelectedItem is checked for RUN permission; the command handlers
            // then act on every item in SelectedItems.
            if ((endpointStatusGrid != null) && (endpointStatusGrid.SelectedItem != null))
            {
                Endpoint selectedItem = endpointStatusGrid.SelectedItem as Endpoint;
                // Make sure the user has permissions
                if ((AppContainer.CurAppliance.UserPermissions == null || 
                    AppContainer.CurAppliance.UserPermissions.CheckPermission(AppContainer.CurAppliance.Username, Permission.BuildName(selectedItem.Adapter.Project, Permission.RUN)) == false))
                    return false;
                else
                    return true;
            }
            else
                return false;
        }

        /// <summary>
        /// An endpoint can be selected only when the grid is enabled, and there is at least 1 item in the list view to be selected.
        /// </summary>
        ///
        private void EndpointSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            bool bSelected = IsEndpointSelected();
            // Handled is set only when enabled, so a disabled result can still be overridden by a
            // binding further up the route.
            e.CanExecute = bSelected;
            if (bSelected)
                e.Handled = true;
        }
        
        #region Control event handlers

        /// <summary>
        /// Click Handler for Start Endpoint 
        /// </summary>
        private void StartEndpoint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // All selected endpoints go out in one CompositeCommand, so there is a single response
            // and one StopBlocking per click.
            CompositeCommand cmd = new CompositeCommand();
            foreach (Object endpoint in endpointStatusGrid.SelectedItems)
            {
                StartEndpointCommand startCmd = new StartEndpointCommand((endpoint as Endpoint).Path);
                cmd.AddCommand(startCmd);
            }

            // Blocking starts before the send; ModeCallback must run to lift it, so every path
            // that blocks must pass ModeCallback.
            AppContainer.configWindow.StartBlocking("Starting endpoints...");
            AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, ModeCallback, this.Dispatcher);
        }

        /// <summary>
        ///  Click Handler for Stop Endpoint
        /// </summary>
        private void StopEndpoint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CompositeCommand cmd = new CompositeCommand();
            foreach (Object endpoint in endpointStatusGrid.SelectedItems)
            {
                StopEndpointCommand stopCmd = new StopEndpointCommand((endpoint as Endpoint).Path);
                cmd.AddCommand(stopCmd);
            }

            AppContainer.configWindow.StartBlocking("Stopping endpoints...");
            AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, ModeCallback, this.Dispatcher);
        }

        /// <summary>
        ///  Click Handler for Reset Endpoint
        /// </summary>
        private void ResetEndpointStatistics_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Initialize the message box properties.
            if (AppContainer.ShowMessageBox("Are you sure you want to reset the statistics of the selected endpoints?", "Confirm Clear Status",
                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                List<String> endpoints = new List<String>();
                foreach (Object endpoint  in endpointStatusGrid.SelectedItems)
                {
                    endpoints.Add((endpoint as Endpoint).Path);
                }
                ClearEndpointStatusCommand cmd = new ClearEndpointStatusCommand(endpoints);
                // No callback is given, so a failed statistics reset is not reported to the user.
                AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, null, null);
            }
        }

        private void ModeCallback(CommandResponse resp, object context)
        {
            // StopBlocking runs first so the UI is released whether the command succeeded or
            // failed.
            AppContainer.configWindow.StopBlocking();

            if (resp.Status != SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Failed to update mode.", "Mode Failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        /// <summary>
        ///  Click Handler for Flush Queue
        /// </summary>
        private void FlushQueue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Initialize the message box properties.
            if (AppContainer.ShowMessageBox("Are you sure you want to flush the messages for the selected endpoints?", "Confirm Flush",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                CompositeCommand cmd = new CompositeCommand();

                foreach (Object endpoint  in endpointStatusGrid.SelectedItems)
                {
                    ClearSFQCommand clearSFCmd = new ClearSFQCommand((endpoint as Endpoint).Path);
                    cmd.AddCommand(clearSFCmd);
                }
                AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, ClearSFCallback, this.Dispatcher);
            }
        }

        private void ClearSFCallback(CommandResponse resp, object context)
        {
            if (resp.Status != SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Failed to flush messages.", "Failed to Flush", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }
        
        /// <summary>
        ///  Click Handler for Reset Failover
        /// </summary>
        private void ResetFailoverCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CompositeCommand cmd = new CompositeCommand();

            foreach (Object endpoint  in endpointStatusGrid.SelectedItems)
            {
                ResetFailoverCommand resetCmd = new ResetFailoverCommand((endpoint as Endpoint).Path);
                cmd.AddCommand(resetCmd);
            }
            // No confirmation is asked before resetting failover.
            AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, ResetCallback, this.Dispatcher);
        }

        private void ResetCallback(CommandResponse resp, object context)
        {
            if (resp.Status != SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Failed to reset endpoint failover.", "Failed to Reset", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }
        
        /// <summary>
        /// Click handler to go to content specific help page.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Endpoint_Status);
            string strText = "Help Page: " + "Endpoint Status" + ", accessed from " + "Endpoints Status Content" + " page";
            LogMessageEditCommand clientCommand = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, strText);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(clientCommand, null, this.Dispatcher, null);
        }
        /// <summary>
        ///  Open endpoint Handler for a selected endpoint
        /// </summary>
        private void OpenEndpoint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (Object endpoint in endpointStatusGrid.SelectedItems)
            {
                AppContainer.layout.OpenEndpointPane(endpoint as Endpoint, true, false);
            }
        }

        /// <summary>
        /// Double click handler for an endpoint
        /// </summary>
        private void endpointStatusGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double clicks landing on row text open a pane, so clicks on headers or empty
            // space are ignored.
            if (e.OriginalSource is TextBlock)
            {
                Endpoint entry = endpointStatusGrid.SelectedItem as Endpoint;
                if (entry != null)
                {
                    AppContainer.layout.OpenEndpointPane(entry, true, false);
                }
            }
        }

        /// <summary>
        /// Open endpoint log handler
        /// </summary>
        private void ViewEndpointLog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command can be enabled with several rows selected, so the single-log limit is
            // enforced here at execution.
            if (endpointStatusGrid.SelectedItems.Count == 1)
            {
                Endpoint entry = endpointStatusGrid.SelectedItem as Endpoint;
                if (entry != null)
                {
                    AppContainer.layout.OpenLogPane(LogType.TX_TRIGGER, entry.Path, entry.Path + " Transaction Log");
                }
            }
            else
            {
                AppContainer.ShowMessageBox("You may only open one log at a time!", "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

        }

        /// <summary>
        /// Called when to see if we can open logs for the selected endpoints
        /// </summary>
        private void ViewEndpointLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool bTemp = false;

            if (IsEndpointSelected() == true)
            {
                Endpoint entry = endpointStatusGrid.SelectedItem as Endpoint;
                // Enabled only when the primary selection has LogSettings; a null means the
                // endpoint has no log to open.
                if (entry != null && entry.LogSettings != null)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                    bTemp = true;
                }
            }

            if (!bTemp)
                e.CanExecute = false;
        }
        #endregion

        /// <summary>
        /// Select the endpoints in the list based on a list of paths.
        /// </summary>
        public void SelectEndpoints(List<object> endpoints)
        {
            endpointStatusGrid.SelectItems(endpoints);
        }

    }
}
