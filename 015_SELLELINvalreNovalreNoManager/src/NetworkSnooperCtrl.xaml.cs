/*
 * Shows the network snoopers of the current appliance and lets the user create, delete and read
 * them. Each action sends an asynchronous command through App.CurAppliance.Comm. The reply is
 * handled in a callback that stops the busy indicator and updates shared state. The snooper list
 * and the captured entries live on App.CurAppliance: NetworkSnoopers, and NetworkSnooperData keyed
 * by listen port. Because of that, they outlast this control. InitializeContent must run to bind
 * the list, selecting a snooper makes it the target of data retrieval, and the latest retrieval
 * feeds the text that export writes to a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Comm.Snoop;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.IO;
using SELLELIN.valreNo.InterfaceControls;
using Util = SELLELIN.valreNo.InterfaceControls.Util;
using SELLELIN.HelpInterface;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.valreNoManager
{
	/// <summary>
	/// Interaction logic for NetworkSnooperCtrl.xaml
	/// </summary>
	public partial class NetworkSnooperCtrl : UserControl, IPaneContent
	{
        /// <summary>
        /// The snooper selected in the list, matched against others by ListenPort; null before any
        /// selection and after that snooper is deleted.
        /// </summary>
        private SnoopServerInfo activeSnoopInfo;
        /// <summary>
        /// Holds the header plus only the entries of the latest successful data retrieval, rebuilt
        /// each time; null or empty means there is nothing to export.
        /// </summary>
        private string ExportData;
        /// <summary>
        /// Name of the snooper whose data is in ExportData, used as the default export file name.
        /// </summary>
        private string SnooperName;
		
        ViewPane m_host = null;
		public ViewPane Host
		{
			get { return m_host; }
			// Moves the Closing subscription from the old pane to the new one so only the current
			// host calls OnPaneClosing.
			set
			{
				if (m_host != null)
					m_host.Closing -= new RoutedClosingEventHandler(OnPaneClosing);

				m_host = value;

				if (m_host != null)
					m_host.Closing += new RoutedClosingEventHandler(OnPaneClosing);
			}
		}
		public NetworkSnooperCtrl()
		{
			this.InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            CreateButton.Focus();
        }

        /// <summary>
        /// Does nothing when there is no appliance or connection, leaving the list unbound.
        /// </summary>
        public void InitializeContent()
        {
            if (App.CurAppliance != null && App.CurAppliance.Comm != null)
            {
                SnoopListServersCommand cmd = new SnoopListServersCommand();
                App.CurAppliance.Comm.SendCommandAsync(cmd, null, RetriveSnoopers, Dispatcher);
            }
        }

        private void RetriveSnoopers(CommandResponse resp, object contextObj)
        {
            // Only a successful SnoopListServersResponse is used; any other reply leaves the list
            // as it was.
            if (resp is SnoopListServersResponse && resp.Status == CommandResponse.CommandStatus.Success)
            {
                SnoopListServersResponse slsResp = (SnoopListServersResponse)resp;
                // Replaces the appliance's snooper list; the create and delete callbacks later add
                // to and remove from this same collection.
                App.CurAppliance.NetworkSnoopers = slsResp.servers;
                // Set the snoopers as the data source so the list view gets auto-updated
                SnooperList.ItemsSource = App.CurAppliance.NetworkSnoopers;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
                Host.Close();
        }

		private void OnPaneClosing(object sender, RoutedEventArgs e)
		{
		}
		
		public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens the help page and then records an audit entry through the edit handler, tagged
			// with the current config version.
			Help.ShowContextHelp(App.MainWindow, ContextIDs.Network_Snoopers);
			
			// audit trail
			string src = "Help Page: Network Snoopers, accessed from Network Snooper Ctrl page";
			
			LogMessageEditCommand editCmd = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.SYSTEM, src);
			App.CurAppliance.EditHandler.ExecuteCommand(editCmd, null, Dispatcher, null);
		}

        private void OnCreate(object sender, RoutedEventArgs e)
        {
            CreateSnooperDlg dlg = new CreateSnooperDlg();
            // Subscribes before opening so the dialog's result reaches SnooperCreated; the dialog
            // is shown as a modal child of this pane and initialized only after it is opened.
            dlg.SnooperCreated += SnooperCreated;
            ViewPane vp = App.MainWindow.OpenNestedDialog(dlg, "Create Snooper");
            Host.OpenModalChild(vp);
            dlg.InitializeContent();
        }

        void SnooperCreated(object sender, SnooperCreatedEventArgs e)
        {
            if (App.CurAppliance != null && App.CurAppliance.Comm != null)
            {
                busy.StartBlocking("Creating Network Snooper...");

                // The listen port is sent as 0; CreateSnooperCompleted fills it in from the first
                // value of the reply.
                SnoopServerInfo info = new SnoopServerInfo(e.snooperName, 0, e.destIP, e.destPort);
                SnoopStartCommand cmd = new SnoopStartCommand(info);
                // info travels as the context object so the callback can complete it and add it to
                // the list.
                App.CurAppliance.Comm.SendCommandAsync(cmd, info, CreateSnooperCompleted, Dispatcher);
            }
        }

        private void CreateSnooperCompleted(CommandResponse resp, object contextObj)
        {
            // The busy indicator stops before the status check, so it clears on failure too.
            busy.StopBlocking();
            if (resp is IntListResponse && resp.Status == CommandResponse.CommandStatus.Success)
            {
                SnoopServerInfo info = contextObj as SnoopServerInfo;
                IntListResponse ilResp = (IntListResponse)resp;

                // get the port and add to server list
                info.ListenPort = ilResp.values[0];
                App.CurAppliance.NetworkSnoopers.Add(info);
            }
            else
            {
                App.ShowMessageBox("Error creating network snooper", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a snooper is selected in the list.
            SnoopServerInfo info = SnooperList.SelectedItem as SnoopServerInfo;
            if (info != null)
            {
                // Get confirmation that the user wants to delete the selected network snooper
                MessageBoxResult result = App.ShowMessageBox("Are you sure you want to delete the selected network snooper?",
                                                             "Confirm Delete", MessageBoxButton.YesNo,
                                                             MessageBoxImage.Exclamation, MessageBoxResult.No);

                // The prompt defaults to No, so only an explicit Yes sends the stop command, which
                // names the snooper by its listen port.
                if (result == MessageBoxResult.Yes)
                {
                    busy.StartBlocking("Deleting Network Snooper...");

                    SnoopStopCommand cmd = new SnoopStopCommand(info.ListenPort);
                    App.CurAppliance.Comm.SendCommandAsync(cmd, info, SnooperDeleted, Dispatcher);
                }
            }
        }

        private void SnooperDeleted(CommandResponse resp, object contextObj)
        {
            busy.StopBlocking();
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                SnoopServerInfo info = contextObj as SnoopServerInfo;

                // remove the snooper from the server list
                for (int i = 0; i < App.CurAppliance.NetworkSnoopers.Count; i++)
                    if (App.CurAppliance.NetworkSnoopers[i].ListenPort == info.ListenPort)
                    {
                        // Only the first snooper with this port is removed; ports identify
                        // snoopers throughout this control.
                        App.CurAppliance.NetworkSnoopers.RemoveAt(i);
                        break;
                    }

                // remove all the snooper data
                App.CurAppliance.NetworkSnooperData.Remove(info.ListenPort);

                // clear active snooper (if selected)
                if (activeSnoopInfo != null && activeSnoopInfo.ListenPort == info.ListenPort)
                {
                    // With activeSnoopInfo cleared, OnGetData does nothing until another snooper
                    // is selected.
                    activeSnoopInfo = null;
                    ActiveSnooper.Text = "";
                    Console.Clear();
                }
            }
            else
            {
                App.ShowMessageBox("Error deleting network snooper", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void SnooperList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used; a change that only removes items leaves the
            // active snooper and console unchanged.
            if (e.AddedItems.Count > 0)
            {
                SnoopServerInfo info = e.AddedItems[0] as SnoopServerInfo;
                if (info != null)
                {
                    // load the snooper data into the console
                    if (activeSnoopInfo == null ||
                        activeSnoopInfo.ListenPort != info.ListenPort)
                    {
                        // Reselecting the active snooper keeps the console as it is. A different
                        // one clears it and replays every entry cached for its port, or leaves it
                        // empty if nothing was retrieved yet.
                        ActiveSnooper.Text = info.Name;
                        activeSnoopInfo = info;
                        Console.Clear();

                        SnoopData data;
                        if (App.CurAppliance.NetworkSnooperData.TryGetValue(info.ListenPort, out data))
                        {
                            foreach (SnoopEntry entry in data.SnoopEntries)
                            {
                                string entryText = entry.ToString();
                                Console.AppendText(entryText);
                            }
                        }
                    }
                }
            }
        }

        private void OnGetData(object sender, RoutedEventArgs e)
        {
            if (activeSnoopInfo == null)
                return;

            busy.StartBlocking("Getting Network Snooper data from the appliance...");

            int index;
            SnoopData data;
            // Requests start at the cached NextEntry, so only entries not yet stored are fetched;
            // a snooper with no cache starts at 0.
            if (App.CurAppliance.NetworkSnooperData.TryGetValue(activeSnoopInfo.ListenPort, out data))
                index = data.NextEntry;
            else
                index = 0;

            SnoopGetDataCommand cmd = new SnoopGetDataCommand(activeSnoopInfo.ListenPort, index);
            App.CurAppliance.Comm.SendCommandAsync(cmd, activeSnoopInfo, SnoopDataRetrieved, Dispatcher);
        }

        private void SnoopDataRetrieved(CommandResponse resp, object contextObj)
        {
            busy.StopBlocking();
            if (resp is SnoopGetDataResponse && resp.Status == CommandResponse.CommandStatus.Success)
            {
                SnoopServerInfo info = contextObj as SnoopServerInfo;
                SnoopGetDataResponse sdResp = (SnoopGetDataResponse)resp;

                // add the data to console
                SnoopData data;
                // Entries go into the per-port cache, created on the first retrieval, so
                // reselecting the snooper later can replay them.
                if (App.CurAppliance.NetworkSnooperData.TryGetValue(info.ListenPort, out data))
                    data.AddEntries(sdResp.Entries);
                else
                {
                    data = new SnoopData(sdResp.Entries);
                    App.CurAppliance.NetworkSnooperData.Add(info.ListenPort, data);
                }

                // capture data for export
                SnooperName = info.Name;
                // The export text is rebuilt from scratch here, so it holds the header and this
                // reply's entries only, not earlier batches.
                ExportData = "Network Snooper Data\r\n";
                ExportData += "Name: " + info.Name + "\r\n";
                ExportData += "Source Port: " + info.ListenPort.ToString() + "\r\n";
                ExportData += "Destination Address: " + info.DestHost + "\r\n";
                ExportData += "Destination Port: " + info.DestPort.ToString() + "\r\n\r\n";

                foreach (SnoopEntry entry in sdResp.Entries)
                {
                    string entryText = entry.ToString();
                    Console.AppendText(entryText);
                    // Line feeds become CRLF in the export, e.g. "a\nb" is written as "a\r\nb",
                    // while the console keeps the text unchanged.
                    ExportData += entryText.Replace("\n", "\r\n");
                }
            }
        }

        private void OnExportData(object sender, RoutedEventArgs e)
        {
            // ExportData stays unset until a retrieval succeeds, so export is refused before then.
            if (string.IsNullOrEmpty(ExportData))
            {
                App.ShowMessageBox("No data to export.", "Error");
                return;
            }

            FileDlgProperties fileDlgProps = new FileDlgProperties();
            fileDlgProps.CheckFileExists = false;
            // The dialog opens in the Files folder under the user's base folder and proposes
            // SnooperName.txt.
            fileDlgProps.InitialDirectory = Util.GetBaseUserFolder() + "Files\\";
            fileDlgProps.Filter = "Exported Network Snooper Files(*.txt)|*.TXT";
            fileDlgProps.DefaultExt = "*.txt";
            fileDlgProps.FileName = SnooperName + ".txt";
            fileDlgProps.Title = "Export Network Snooper Data";

            string strPath = Util.ShowSaveFileDialog(fileDlgProps);

            try
            {
                // A null or empty path writes nothing.
                if (!String.IsNullOrEmpty(strPath))
                {
                    StreamWriter writer = new StreamWriter(strPath);
                    writer.Write(ExportData);
                    writer.Close();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                App.ShowMessageBox(ex.Message, "Error");
            }
        }
	}
}
