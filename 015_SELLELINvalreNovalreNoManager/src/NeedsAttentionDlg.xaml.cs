/*
 * Shows the current appliance's events in a pane and lets the user clear all of them or only the
 * selected ones by sending a ClearEventCommand over the appliance's Comm channel.
 * InitializeContent must run before any button is used, because it captures the appliance and
 * binds its Events collection to the list. Both clear paths block the pane with a busy indicator
 * and share one completion callback. That callback tells the paths apart by its context object:
 * null means clear-all, and a list of ids means a partial clear. The local collection changes only
 * after the appliance reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;


using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Interaction logic for NeedsAttentionDlg.xaml
    /// </summary>
    public partial class NeedsAttentionDlg : UserControl, IPaneContent
    {
        #region IPane members
        /// <summary>
        /// Pane that hosts this control; each use checks it for null before closing.
        /// </summary>
        public ViewPane Host { get; set; }
        #endregion

        // member to save the current appliance
        private Appliance m_appliance;

        public NeedsAttentionDlg()
        {
            InitializeComponent();
        }

        public void InitializeContent()
        {
            // The appliance is captured once here, so later changes to App.CurAppliance do not
            // reach this dialog's clear commands, although context help reads App.CurAppliance
            // directly.
            m_appliance = App.CurAppliance;
            EventContainer.ItemsSource = m_appliance.Events;
        }


        void ClearAll_Click( object sender, RoutedEventArgs e )
        {
            ClearAll();
        }

        private void ClearAll()
        {
            busy.StartBlocking( "Clearing all appliance events..." );
            // The null passed as context object in the next call is what OnClearEventComplete uses
            // to recognise a full clear.
            ClearEventCommand cmd = new ClearEventCommand(true, null);
            m_appliance.Comm.SendCommandAsync(cmd, null, OnClearEventComplete, this.Dispatcher);
        }

        // log a command completion and process the error
        // called on the ui thread
        void OnClearEventComplete( CommandResponse resp, object contextObj )
        {
            if( resp != null && resp.Status == CommandResponse.CommandStatus.Success)
            {
                // Only the partial path passes a List<int> as context, so a successful cast means
                // just the listed ids were cleared and only those entries are removed locally.
                List<int> selectedItemIds = contextObj as List<int>;
                if( selectedItemIds != null )
                {
                    // selected events are cleared
                    // remove them from the observable collection
                    foreach( int id in selectedItemIds )
                    {
                        m_appliance.Events.Remove(id);
                    }
                    // The selected events are gone, so the button for clearing a selection is
                    // turned off; the pane stays open for the remaining events.
                    ClearEvents.IsEnabled = false;
                    busy.StopBlocking();
                }
                else
                {
                    // all events are cleared
                    // empty the observable collection
                    m_appliance.Events.Clear();
                    // A full clear empties the list and then closes the hosting pane.
                    busy.StopBlocking();
                    //close the pane once all events are cleared
                    if (Host != null)
                        Host.Close();
                }                
            }
            else
            {                
                // A failed status or a null response leaves the collection untouched. AccessDenied
                // gets its own message and every other outcome gets the generic one; the busy
                // indicator is released in every branch.
                if (resp != null && resp.Status == CommandResponse.CommandStatus.AccessDenied)
                    App.ShowMessageBox("Clear events failed. You do not have privilege to clear events." ,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                else
                    App.ShowMessageBox("Clear events command failed.", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                busy.StopBlocking();
            }
        }

        void ClearEvents_Click( object sender, RoutedEventArgs e )
        {
            // Selecting every event is treated as clear-all, so the pane also closes. For example,
            // with 5 events and 5 selected, ClearAll runs; with 3 of 5 selected, only those three
            // ids are sent.
            if( EventContainer.SelectedItems.Count == m_appliance.Events.Count )
            {
                ClearAll();
            }
            else
            {
                List<int> deleteItems = new List<int>();

                // Collects the Id of each selected EventEntry. The same list goes out in the
                // command and comes back as the callback's context for removing those entries
                // locally.
                foreach( object o in EventContainer.SelectedItems )
                {
                    EventEntry ee = o as EventEntry;
                    deleteItems.Add( ee.Id );
                }

                busy.StartBlocking("Clearing selected appliance events...");
                ClearEventCommand cmd = new ClearEventCommand(false, deleteItems);
                m_appliance.Comm.SendCommandAsync( cmd, deleteItems,  OnClearEventComplete, this.Dispatcher );
            }
        }

        private void Close_Click( object sender, RoutedEventArgs e )
        {
            if (Host != null)
                Host.Close();
        }

        private void CopyEvent_Click( object sender, RoutedEventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            // The menu item's DataContext is the event row it was opened on; anything that is not
            // an EventEntry is ignored and nothing is copied.
            EventEntry ee = mi.DataContext as EventEntry;
            if( ee != null )
            {
                Clipboard.SetText( ee.Message );
            }
        }

        private void EventContainer_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // The clear-selected button is enabled only while at least one row is selected.
            ClearEvents.IsEnabled = (EventContainer.SelectedItem != null);
        }

        #region Context Help
        /// <summary>
        /// Affected when the user presses the F1 key and the mouse is over 
        /// the control. Creates a help file event.
        /// </summary>
        public void ContextHelp_Executed( object sender,
            System.Windows.Input.ExecutedRoutedEventArgs e )
        {
            // Opens help at the Events Requiring Attention topic. It then records the access as a
            // SYSTEM log entry through the appliance's edit handler, stamped with the current
            // config version.
            Help.ShowContextHelp(App.MainWindow, ContextIDs.Events_Requiring_Attention);            

            // Log a message to let us know that the user accessed the help
            string logMessage = "Help Page: Events Requiring Attention, accessed from Needs Attention Dialog";
            LogMessageEditCommand logCmd = new LogMessageEditCommand( 
                App.CurAppliance.Config.ConfigVersion, 
                LogType.SYSTEM, logMessage );
            App.CurAppliance.EditHandler.ExecuteCommand( logCmd,
                null, this.Dispatcher, null ); 
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus on the Clear All button when the pane appears.
            ClearAllButton.Focus();
        }
    }
}
