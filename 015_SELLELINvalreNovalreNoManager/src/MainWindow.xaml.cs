/*
 * Runs the manager's main window around the shared App.CurAppliance, and the appliance's
 * Connected, Disconnected and PropertyChanged events drive it. Those events move State between
 * Disconnected, Offline, Connected and Reconnecting, and each Goto* method rebuilds the panels and
 * menu headers for its mode. A reconnect is staged in m_pendReconnect and started when the
 * disconnect arrives, while m_pendLogout defers a logout until the link has dropped. Dialogs are
 * ViewPanes placed in PaneContainer over a faded ModalBackground, with the busy overlay kept above
 * them. Layout and network settings are read from FILE_PATH on load and written back on closing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.valreNoManager;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;
using SELLELIN.valreNo.valreNoManager.ManagerObjects;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.Tools;
using SELLELIN.valreNo.valreNoManager.Services;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Controls;
using Comm = SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.valreNoManager
{
	public partial class MainWindow : Window, IDisplayContentService, IMainServices
	{
		/// <summary>
		/// One of the window titles passed to Win32.IsWindowPresent in GotoConnected when looking
		/// for another open manager window.
		/// </summary>
		public const string BASE_TITLE = "valreNo Manager";

		/// <summary>
		/// The settings file read in Window_Loaded and rewritten in full in Window_Closing; a
		/// backslash is inserted between the user folder and the file name.
		/// </summary>
		public static readonly string FILE_PATH = string.Format("{0}\\{1}", InterfaceControls.Util.GetBaseUserFolder(), "Manager.xml");
		public static readonly string CONNECTIONS_PATH = string.Format("{0}\\{1}", InterfaceControls.Util.GetBaseUserFolder(), "Connections.dat");

		/// <summary>
		/// A single busy overlay reused for every blocking operation; its Blocking flag is what
		/// stops the dialog close and fade-out handlers from hiding ModalBackground while it is
		/// shown.
		/// </summary>
		BusyControl m_busy = new BusyControl();
		/// <summary>
		/// Minimum pixel width given to the browser column whenever the browser tab is expanded.
		/// </summary>
		double minBrowserSize = 200;
		/// <summary>
		/// Star weight of the browser column kept while the tab is collapsed (the live column is
		/// Auto then); the default of 2 matches the 2:8 split used when no widths are saved.
		/// </summary>
		double browserSize = 2;
		/// <summary>
		/// Passed to the AboutBox; set from the license by SetJavaIconVisibility and reset to
		/// Collapsed when going offline or disconnected.
		/// </summary>
		Visibility m_javaVisibility = Visibility.Collapsed;
		/// <summary>
		/// Pixel height of the net control row captured on collapse so the expand handler can put
		/// it back.
		/// </summary>
		double rowHeight = 0;
		/// <summary>
		/// Window style, state, background and resize mode saved on entering full screen and
		/// restored on leaving it.
		/// </summary>
		WindowStyle m_oldStyle;
		WindowState m_oldState;
		bool m_fullscreen = false;
		Brush m_oldBackground;
		ResizeMode m_oldResize;
		/// <summary>
		/// Element that had keyboard focus when a top-level dialog opened; dlg_Closed gives focus
		/// back to it.
		/// </summary>
		IInputElement m_focused;
		/// <summary>
		/// Element under the last left press; the button-up handlers act only when the release
		/// lands on the same element, and MouseLeaveButton clears it so press, drag off and release
		/// does nothing.
		/// </summary>
		object m_buttonDown;
		/// <summary>
		/// Reconnect waiting to start; null means none. CurAppliance_Disconnected starts it through
		/// Reconnect(), which clears it once the reconnect service is running.
		/// </summary>
		ReconnectParams? m_pendReconnect;
		/// <summary>
		/// Set when the user confirmed a logout that needs the connection dropped first;
		/// CurAppliance_Connected and GotoDisconnected act on it, and Logout clears it once
		/// credentials are wiped.
		/// </summary>
		bool m_pendLogout;
		/// <summary>
		/// True while a top-level dialog is open, so any further dialog is opened nested on top of
		/// it.
		/// </summary>
		bool ShowingDialog { get; set; }
		/// <summary>
		/// Host remembered by LoginConnect so LoginConnectAccepted can connect to it after the
		/// login dialog is accepted.
		/// </summary>
		string m_pendConnection;
		/// <summary>
		/// True only for a reconnect started because the connection was lost; handed to the
		/// ReconnectViewModel.
		/// </summary>
		bool m_autoReconnect = false;
		/// <summary>
		/// Lets HideConnecting undo only an indicator that ShowConnecting actually showed.
		/// </summary>
		bool m_showingConnecting = false;
		/// <summary>
		/// Non-null from Reconnect() until the service reports completion or abort; disconnect and
		/// logout paths call EndReconnect on it while State is Reconnecting.
		/// </summary>
		IReconnectionControlService m_reconnectService = null;
		Mode m_state;
		/// <summary>
		/// Backing delegate for ConnectionChanged, invoked by the State and ConnectedHost setters.
		/// </summary>
		EventHandler<EventArgs> m_connectionChanged;
		string m_connectedHost;
		
        /// <summary>
        /// These flags are set by other code; a restore or update is resumed by GotoConnected after
        /// the connection returns, and GotoDisconnected clears them all so none of them runs on a
        /// later, unrelated connect.
        /// </summary>
        public bool PreserveUIContext = false;
		public bool RestoringConfig = false;
		public string RestoreConfigFile;
		public bool RestoringAppliance = false;
		public bool RestorePreserveLicense = false;
		public string RestoreApplianceFile;
		public bool UpdatingAppliance = false;
		public string UpdateApplianceFile;

		/// <summary>
		/// Disconnected has nothing loaded, Offline has a configuration loaded from a file,
		/// Connected is live, and Reconnecting means a reconnect service is running.
		/// </summary>
		public enum Mode
		{
			Disconnected,
			Offline,
			Connected,
			Reconnecting
		}

		/// <summary>
		/// Parameters for a reconnect, stored in m_pendReconnect until Reconnect() hands them to
		/// the reconnect service.
		/// </summary>
		struct ReconnectParams
		{
			public bool LostConnection;
			public string Address;
			public int Port;
			public string Reason;
			public TimeSpan Duration;
			public TimeSpan Reconnect;

			/// <summary>
			/// Planned reconnect: the caller supplies how long to wait and the retry interval, and
			/// LostConnection stays false.
			/// </summary>
			public ReconnectParams(string addr, int port, string reason, TimeSpan duration, TimeSpan reconnect)
			{
				LostConnection = false;
				Address = addr;
				Port = port;
				Reason = reason;
				Duration = duration;
				Reconnect = reconnect;
			}

			/// <summary>
			/// Lost-connection reconnect: no initial wait and a retry every 15 seconds.
			/// </summary>
			public ReconnectParams(string addr, int port, string reason)
			{
				LostConnection = true;
				Address = addr;
				Port = port;
				Reason = reason;
				Duration = TimeSpan.Zero;
				Reconnect = TimeSpan.FromSeconds(15);
			}
		}

		/// <summary>
		/// Setting the same value does nothing. ConnectionChanged fires only when the change enters
		/// or leaves Connected, so Disconnected to Reconnecting is silent while Reconnecting to
		/// Connected notifies.
		/// </summary>
		public Mode State
		{
			get { return m_state; }
			private set
			{
				if (m_state != value)
				{
					bool notify = m_state == Mode.Connected || value == Mode.Connected;
					m_state = value;
					// The delegate is copied to a local so that a handler detaching between the
					// null check and the call cannot leave a null to invoke.
					var handler = m_connectionChanged;
					if (notify && handler != null)
					{
						handler(this, EventArgs.Empty);
					}
				}
			}
		}

		public bool IsDisconnected
		{
			get { return State == Mode.Disconnected; }
		}

		public bool IsOffline
		{
			get { return State == Mode.Offline; }
		}

		public bool IsConnected
		{
			get { return State == Mode.Connected; }
		}

		public bool IsReconnecting
		{
			get { return State == Mode.Reconnecting; }
		}

		public event EventHandler<EventArgs> ConnectionChanged
		{
			add
			{
				// Each subscriber is wrapped by EventHandlerUtils.MakeWeak, and the lambda given
				// to it takes the wrapper off m_connectionChanged; the remove accessor has an
				// empty body.
				m_connectionChanged += EventHandlerUtils.MakeWeak<EventArgs>(value, eh => m_connectionChanged -= eh);
			}
			remove
			{
			}
		}

		/// <summary>
		/// Unlike State, any change of host raises ConnectionChanged, whatever the mode.
		/// </summary>
		public string ConnectedHost
		{
			get { return m_connectedHost; }
			private set
			{
				if (m_connectedHost != value)
				{
					m_connectedHost = value;
					var handler = m_connectionChanged;
					if (handler != null)
					{
						handler(this, EventArgs.Empty);
					}
				}
			}
		}
		
		/// <summary>
		/// The user folder is created before anything reads or writes files there; the first
		/// remembered host is put into the connect box.
		/// </summary>
		public MainWindow()
		{
            Directory.CreateDirectory(InterfaceControls.Util.GetBaseUserFolder());
            InitializeComponent();
            connectBox.LoadItems();
			if (connectBox.Items.Count > 0)
			{
				ConnectBoxVm.HostText = connectBox.Items[0].ToString();
			}
		}

		/// <summary>
		/// Subscribes to the appliance events, then restores layout and network settings from the
		/// settings file. A missing file, a missing attribute or an unparsable number throws into
		/// the catch, which only initialises the network control, so any layout already applied
		/// before the failure stays in place.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			App.CurAppliance.Connected += new EventHandler<SELLELIN.valreNo.EditModel.Services.ConnectedEventArgs>(CurAppliance_Connected);
			App.CurAppliance.Disconnected += new EventHandler<SELLELIN.valreNo.EditModel.Services.DisconnectedEventArgs>(CurAppliance_Disconnected);
			App.CurAppliance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(CurAppliance_PropertyChanged);

			try
			{
				var doc = new System.Xml.XmlDocument();
				doc.Load(FILE_PATH);

				//  Load BrowserTab settings
				var tabel = doc.SelectSingleNode("Settings/BrowserTab") as System.Xml.XmlElement;
				if (tabel != null)
				{
					// bool.Parse throws on an absent attribute (GetAttribute returns an empty
					// string), which sends control to the catch below.
					BrowserTab.IsExpanded = bool.Parse(tabel.GetAttribute("IsExpanded"));

					string widths = tabel.GetAttribute("Widths");
					if (widths != null && widths != "")
					{
						// A saved value such as "2.5,7.5" splits into "2.5" and "7.5"; a value
						// with no comma gives a single element, so reading index 1 below throws
						// into the catch.
						string[] widthsStr = widths.Split(new char[] { ',' }, 2);
						
						// Expanded, the first weight is applied to the column; collapsed, it is
						// only remembered in browserSize so BrowserTab_Expanded can apply it
						// later.
						if (BrowserTab.IsExpanded)
						{
							ViewGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(double.Parse(widthsStr[0], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
						}
						else
						{
							browserSize = double.Parse(widthsStr[0], System.Globalization.CultureInfo.InvariantCulture);
						}
						ViewGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(double.Parse(widthsStr[1], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
					}
					else if (BrowserTab.IsExpanded)
					{
						// No saved widths: a default 2:8 split between browser and view.
						ViewGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(2.0, GridUnitType.Star);
						ViewGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(8.0, GridUnitType.Star);
					}
					else
					{
						// Collapsed without saved widths: the browser column sizes to content and
						// 2 is kept as the weight to use on expand.
						ViewGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(2.0, GridUnitType.Auto);
						browserSize = 2.0;
						ViewGrid.ColumnDefinitions[1].Width = new System.Windows.GridLength(8.0, GridUnitType.Star);
					}
				}

				//  Load NetControl settings
				var netel = doc.SelectSingleNode("Settings/NetControl") as System.Xml.XmlElement;
				if (netel != null)
				{
					if (ApplianceGrid.RowDefinitions.Count > 0)
					{
						string heights = netel.GetAttribute("Heights");
						if (!string.IsNullOrEmpty(heights))
						{
							var heightsStr = heights.Split(new char[] { ',' });
							// The loop stops at whichever is shorter, so extra saved values are
							// ignored and rows with no saved value keep their XAML heights.
							for (int i = 0; i < heightsStr.Length && i < ApplianceGrid.RowDefinitions.Count; ++i)
							{
								var value = double.Parse(heightsStr[i], System.Globalization.CultureInfo.InvariantCulture);
								ApplianceGrid.RowDefinitions[i].Height = new GridLength(value, GridUnitType.Star);
							}
						}
					}
				}

				//  Load Network settings
				var nel = doc.SelectSingleNode("Settings/Network") as System.Xml.XmlElement;
				if (nel != null)
				{
					// The Network element is written by netControl.Export on closing; without it
					// the network control starts fresh.
					netControl.Import(nel);
				}
				else
				{
					netControl.InitNew();
				}
			}
			catch (Exception)
			{
				LoadDefaultInit();
			}

			// Command-line arguments are host, port, user name and password; credentials are set
			// first so Connect does not stop to open the login dialog.
			if (App.args != null && App.args.Length >= 4)
			{
				FinishLogin(App.args[2], App.args[3]);
				Connect(App.args[0], Int32.Parse(App.args[1]));
			}

			Title = this.GetBaseTitle();
		}
		
		private string GetBaseTitle()
		{
			var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var index = ver.LastIndexOf('.');
            if (index != -1)
            {
                ver = ver.Substring(0, index);
            }
            return "valreNo Manager v" + ver;
		}

        void CurAppliance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The setter raises ConnectionChanged when the host really changes.
			if (e.PropertyName == "Host")
			{
				ConnectedHost = App.CurAppliance.Host;
			}
			else if (e.PropertyName == "Mode")
			{
				// Raised at connect (on the connect thread) and on every mode change, so the control is
				// set on the window's thread: it shows Run (click halts) while the appliance runs, Stop
				// (click runs) otherwise.
				Dispatcher.BeginInvoke((Action)delegate()
				{
					mode.ShowingRun = App.CurAppliance.Mode == Config.Mode.Running;
				});
			}
		}

		/// <summary>
		/// Handles the outcome of every connect attempt, first connects and reconnect retries
		/// alike. With a logout pending, a new connection is dropped at once or the reconnect is
		/// ended instead of entering Connected.
		/// </summary>
		void CurAppliance_Connected(object sender, ConnectedEventArgs args)
		{
			// Runs before any branch, so the connecting indicator is cleared whatever the result.
			HideConnecting();
			if (m_pendLogout)
			{
				if (State == Mode.Connected)
				{
					App.CurAppliance.Disconnect();
				}
				else if (State == Mode.Reconnecting)
				{
					m_reconnectService.EndReconnect();
				}
			}
			else
			{
				// Success enters Connected. Any failure while State is Reconnecting is passed over
				// silently, so the reconnect service keeps retrying without message boxes; the
				// checks below apply only to manual connects.
				if (args.Result == ConnectionResults.CONNECT_SUCCESS)
				{
					GotoConnected(args.Address, args.Port);
				}
                else if (State == Mode.Reconnecting)
                {
                    //   This is just the first failure before our perpetual reconnect loop 
                }
				else if (args.Result == ConnectionResults.LOGIN_FAILED)
				{
					// Yes reopens the login dialog and, once it is accepted, connects again to the
					// same address on the command port.
					if (App.ShowMessageBox("User login failed. Would you like to attempt to login as a different user?",
										"Login Failed",
										MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						LoginConnect(args.Address);
					}
				}
				else if (args.Result == ConnectionResults.VERSION_MISMATCH)
				{
					App.ShowMessageBox(args.Message + "\nShutdown all instances of the tManager Project Editor and the valreNo Manager.\nRestart the appliance.",
										"Failed to Connect",
										MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
				}
				else if (args.Result == ConnectionResults.DEV_LOAD_FAILED)
				{
					// The appliance answered but its configuration did not load: the link stays up
					// for the recovery actions.
					var recovery = new ApplianceRecoveryPane();
					recovery.Client = App.CurAppliance.Comm;
					// The recovery pane uses the appliance's live connection, so it is opened
					// without setting up any new connection.
					OpenDialog("Appliance Recovery", recovery, false);
				}
				else
				{
					App.ShowMessageBox(args.Message, "Failed to Connect", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
				}
			}
		}

		/// <summary>
		/// A successful load from a file puts the window into Offline mode; a failure only reports
		/// the message.
		/// </summary>
		void CurAppliance_Loaded(object sender, LoadedEventArgs e)
		{
			if (e.Success)
			{
				GotoOffline();
			}
			else
			{
				MessageBox.Show(e.Message, "Failed to load.");
			}
		}

		/// <summary>
		/// Called for every disconnect. A lost connection with no planned reconnect schedules an
		/// automatic one to the same host and port. Starting a reconnect switches State to
		/// Reconnecting, so the disconnected UI is skipped; a user-initiated disconnect with
		/// nothing pending goes straight to GotoDisconnected.
		/// </summary>
		void CurAppliance_Disconnected(object sender, DisconnectedEventArgs e)
		{
			// Cleared first so a planned reconnect is not shown as automatic.
			m_autoReconnect = false;
			if (m_pendReconnect == null && e.LostConnection)
			{
				m_autoReconnect = true;
				m_pendReconnect = new ReconnectParams(App.CurAppliance.Host, App.CurAppliance.Port, "Appliance Connection Lost");
			}

			if (m_pendReconnect != null)
			{
				Reconnect();
			}

			if (State != Mode.Reconnecting)
			{
				GotoDisconnected();
			}
		}

		/// <summary>
		/// Unloading an offline configuration returns to the disconnected view.
		/// </summary>
		void CurAppliance_Unloaded(object sender, EventArgs e)
		{
			GotoDisconnected();
		}

		/// <summary>
		/// Only records the reconnect; it starts when the next Disconnected event arrives, using
		/// the appliance's current host and port.
		/// </summary>
		public void ReconnectPending(string reason, TimeSpan duration, TimeSpan reconnectTime)
		{
			ReconnectPending(App.CurAppliance.Host, App.CurAppliance.Port, reason, duration, reconnectTime);
		}

		public void ReconnectPending(string addr, int port, string reason, TimeSpan duration, TimeSpan reconnectTime)
		{
			m_pendReconnect = new ReconnectParams(addr, port, reason, duration, reconnectTime);
		}

		/// <summary>
		/// Drops a recorded reconnect so the next disconnect goes to the disconnected view instead.
		/// </summary>
		public void CancelPendingReconnect()
		{
			m_pendReconnect = null;
		}

		/// <summary>
		/// Starts a reconnect at once to the appliance's current host and port.
		/// </summary>
		public void Reconnect(string reason, TimeSpan duration, TimeSpan reconnectTime)
		{
			Reconnect(App.CurAppliance.Host, App.CurAppliance.Port, reason, duration, reconnectTime);
		}

		public void Reconnect(string addr, int port, string reason, TimeSpan duration, TimeSpan reconnectTime)
		{
			m_pendReconnect = new ReconnectParams(addr, port, reason, duration, reconnectTime);
			Reconnect();
		}

		/// <summary>
		/// Does nothing without pending parameters. The service is created and subscribed before
		/// GotoReconnecting because the ReconnectViewModel built there wraps m_reconnectService.
		/// </summary>
		public void Reconnect()
		{
			if (m_pendReconnect != null)
			{
				var recInfo = m_pendReconnect.Value;

                m_reconnectService = ReconnectionControl.GetReconnectionService(App.CurAppliance, recInfo.Reconnect, this.Dispatcher, MessageBoxQueryService.NotifyService);
				m_reconnectService.ReconnectCompleted += ReconnectionService_ReconnectCompleted;
				m_reconnectService.ReconnectAborted += ReconnectionService_ReconnectAborted;

				m_reconnectService.BeginReconnect(recInfo.Address, recInfo.Port, recInfo.Duration, recInfo.LostConnection);

				GotoReconnecting(recInfo.Reason);

				// Cleared so that a later disconnect event does not start a second reconnect.
				m_pendReconnect = null;
			}
		}

		/// <summary>
		/// Only detaches from the service and forgets it; State is not changed here, because
		/// entering Connected is done by CurAppliance_Connected on a successful connect.
		/// </summary>
		void ReconnectionService_ReconnectCompleted(object sender, EventArgs e)
		{
			if (m_reconnectService.ReconnectCompletedNotNull())
				m_reconnectService.ReconnectCompleted -= ReconnectionService_ReconnectCompleted;

            if (m_reconnectService.ReconnectAbortedNotNull())
                m_reconnectService.ReconnectAborted -= ReconnectionService_ReconnectAborted;
				
			m_reconnectService = null;
		}
		
		/// <summary>
		/// The handlers are detached and the disconnected view shown before the service reference
		/// is dropped. Reconnecting to Disconnected does not raise ConnectionChanged.
		/// </summary>
		void ReconnectionService_ReconnectAborted(object sender, EventArgs e)
		{
			m_reconnectService.ReconnectCompleted -= ReconnectionService_ReconnectCompleted;
			m_reconnectService.ReconnectAborted -= ReconnectionService_ReconnectAborted;
				
			GotoDisconnected();
			m_reconnectService = null;
		}

		/// <summary>
		/// Closes every open pane and keeps ConnectedPanel visible so the disconnect button can end
		/// the reconnect. Mode controls are disabled and the reconnect view model is shown in
		/// RebootArea. The restore and update flags are not touched, so GotoConnected can resume
		/// them once the link is back.
		/// </summary>
		void GotoReconnecting(string reason)
		{
			State = Mode.Reconnecting;

			StopBlocking();

			newProjectItem.IsEnabled = false;
			loadItem.Visibility = Visibility.Collapsed;
			connectItem.Header = "_Disconnect";

			foreach (var child in PaneContainer.Children)
			{
				var dlg = child as ViewPane;
				if (dlg != null)
				{
					dlg.Close();
				}
			}
			StopBlocking();

			ApplianceDetails.Visibility = Visibility.Collapsed;
			ApplianceDetails.Appliance = null;
			
			ApplianceDetails.StatusDetails.StopUpdates();

			ConnectedPanel.Visibility = Visibility.Visible;
			DisconnectedPanel.Visibility = Visibility.Collapsed;

			ModeItems.IsEnabled = false;

			// create view model and pass to the view
			var vm = new ReconnectViewModel(m_reconnectService);
			vm.Reason = reason;
			vm.AutoReconnect = m_autoReconnect;
			RebootArea.Content = vm;
            RebootArea.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Offline means a configuration loaded from a file: the load item now offers going online
		/// and the connect item closes the file.
		/// </summary>
		void GotoOffline()
		{
			State = Mode.Offline;

			loadItem.Header = "Go O_nline";
			connectItem.Header = "_Close";
			newProjectItem.IsEnabled = true;

			ApplianceDetails.Appliance = App.CurAppliance;
			ApplianceDetails.Visibility = Visibility.Visible;

			ConnectedPanel.Visibility = Visibility.Collapsed;
			DisconnectedPanel.Visibility = Visibility.Visible;

			ApplianceDetails.StatusDetails.StopUpdates();

			m_javaVisibility = Visibility.Collapsed;
			RebootArea.Content = null;
			RebootArea.Visibility = Visibility.Collapsed;

			UpdateTitle();
		}

		/// <summary>
		/// Resets the window to its idle state whether the link was dropped, unloaded or a
		/// reconnect was aborted.
		/// </summary>
		void GotoDisconnected()
		{
			State = Mode.Disconnected;

			newProjectItem.IsEnabled = false;
			loadItem.Header = "_Import";
			connectItem.Header = "_Connect";

			foreach (var child in PaneContainer.Children)
			{
				var dlg = child as ViewPane;
				if (dlg != null)
				{
					dlg.Close();
				}
			}
			StopBlocking();

			ApplianceDetails.Visibility = Visibility.Collapsed;
			ApplianceDetails.Appliance = null;

			ConnectedPanel.Visibility = Visibility.Collapsed;
			DisconnectedPanel.Visibility = Visibility.Visible;

			ApplianceDetails.StatusDetails.StopUpdates();

			m_javaVisibility = Visibility.Collapsed;
			RebootArea.Content = null;
			RebootArea.Visibility = Visibility.Collapsed;

            // Without this clearing a restore or update requested for an earlier session would run
            // on the next connect.
            PreserveUIContext = false;

            RestoringConfig = false;
            RestoreConfigFile = "";

			RestoringAppliance = false;
			RestoreApplianceFile = "";
			RestorePreserveLicense = false;
	
			UpdatingAppliance = false;
			UpdateApplianceFile = "";
			
			UpdateTitle();

			// By now State is Disconnected, so Logout takes its first branch, clears the
			// credentials and resets m_pendLogout.
			if (m_pendLogout)
			{
				Logout();
			}
		}

		/// <summary>
		/// Builds the connected view: permission checks, status updates, a leftover-lock check,
		/// license agreements, and finally any restore or update left from before a reconnect.
		/// </summary>
		void GotoConnected(string addr, int port)
		{
			State = Mode.Connected;

			// The port is shown only when it differs from the command port, so "hostA" stays as is
			// and port 5000 shows as "hostA:5000".
			if (port != Subnet.CommandPort)
			{
				connectBox.Text = string.Format("{0}:{1}", addr, port);
			}
			else
			{
				connectBox.Text = addr;
			}

			connectBox.SaveSelection();

			newProjectItem.IsEnabled = true;
			loadItem.Header = "Go O_ffline";
			connectItem.Header = "_Disconnect";

			ConnectedPanel.Visibility = Visibility.Visible;
			DisconnectedPanel.Visibility = Visibility.Collapsed;

			ModeItems.IsEnabled = true;

			ApplianceDetails.Appliance = App.CurAppliance;
			ApplianceDetails.Visibility = Visibility.Visible;

			App.LicenseActivation.CurAppliance = App.CurAppliance;
			App.LicenseActivation.GetLicenseInfoImmediate(App.CurAppliance.DeviceDetails.ProductCode);

			App.CurAppliance.OnlineHandler.ErrorHandler += new OnlineCommandHandler.ErrorHandlerDelegate(HandleOnlineCommandHandlerError);

			if (ApplianceDetails.StatusButton.Visibility == Visibility.Visible)
			{
				ApplianceDetails.StatusDetails.StartUpdates();
			}

			// Permissions must be loaded before the checks below read UserPermissions.
			if (null == App.CurAppliance.UserPermissions)
			{
				App.CurAppliance.LoginCommand();
			}

			// The network control in the admin details is initialised only for a user who has
			// ITADMIN but not ADMIN.
			if (!App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username, SELLELIN.valreNo.EditModel.Security.Permission.ADMIN.Name) &&
				 App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username, SELLELIN.valreNo.EditModel.Security.Permission.ITADMIN.Name))
			{
				ApplianceDetails.AdminDetails.networkCtrl.Init();
			}

			// The run/halt control is usable only with the RUN permission.
			mode.IsEnabled = App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username, SELLELIN.valreNo.EditModel.Security.Permission.RUN.Name);
			
			UpdateTitle();

			RebootArea.Content = null;
			RebootArea.Visibility = Visibility.Collapsed;

			ApplianceDetails.FocusChild();

			// Leftover locks are queried only when Win32.IsWindowPresent finds no other window
			// with one of these titles for this computer; the reply is handled by
			// ListLocksComplete on the window's dispatcher.
			if (!Win32.IsWindowPresent(Title, App.CurAppliance.ComputerName, null, new string[] {BASE_TITLE, "tManager eATM Project Editor"}))
			{
				var listCmd = new SELLELIN.valreNo.EditModel.Comm.ListLocksCommand(App.CurAppliance.Username);
				App.CurAppliance.Comm.SendCommandAsync(listCmd, null, new CommCallback(ListLocksComplete), Dispatcher);
			}
			
			// The agreement manager opens its dialogs through OpenDialog and reports the outcome
			// to LicenseAgreementCompleted.
			LicenseAgreementManager manager = new LicenseAgreementManager
				(
					App.MainWindow,
					App.CurAppliance.Config,
					App.CurAppliance.EditHandler,
					App.CurAppliance.Comm,
					App.CurAppliance.licenseInfo,
					OpenDialog, 
					LicenseAgreementCompleted,
					null
				);
			
			manager.HandleLicenseAgreements();

            // At most one pending operation is resumed, checked in this order: configuration
            // restore, appliance restore, then update.
            if (RestoringConfig)
            {
                ApplianceDetails.AdminDetails.DoRestoreConfig(RestoreConfigFile);
            }
            else if (RestoringAppliance)
            {
                ApplianceDetails.AdminDetails.DoRestoreImpl(RestoreApplianceFile, RestorePreserveLicense);
            }
			else if (UpdatingAppliance)
			{
				ApplianceDetails.AdminDetails.DoUpdateImpl(UpdateApplianceFile);
			}
		}

		/// <summary>
		/// Errors reported by the appliance's online command handler are shown as warnings; the
		/// error type is not used.
		/// </summary>
		void HandleOnlineCommandHandlerError(OnlineCommandHandler.ErrorType errorType, string message)
		{
			App.ShowMessageBox(message, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
		}
        
		public void SetJavaIconVisibility()
        {
            if (App.CurAppliance.licenseInfo.UsesJava())
            {
                m_javaVisibility = Visibility.Visible;
            }
            else
            {
                m_javaVisibility = Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Declining the agreements disconnects. Accepting sets the icon shown in the About box
		/// and, unless the license is unlimited, shows the expiration warning.
		/// </summary>
		private void LicenseAgreementCompleted(bool agreementsAcknowledged, object contextObj)
		{
			if (agreementsAcknowledged)
			{
				SetJavaIconVisibility();
				if (!App.CurAppliance.IsLicenseUnlimited())
				{
					ShowLicenseExpirationWarning();
				}
			}
			else
			{
				App.CurAppliance.Disconnect();
			}
		}

		/// <summary>
		/// Picks one of three warnings: red when transactions have already halted, red when the
		/// expiration text is exactly "Expired", and otherwise a yellow notice with the expiry
		/// date. contextObj holds a prefix that the closed handler completes with a timestamp.
		/// </summary>
		private void ShowLicenseExpirationWarning()
		{
			WarningDlg dlg = new WarningDlg(App.MainWindow, App.CurAppliance.Config, App.CurAppliance.EditHandler);

			dlg.SetTextFont(3, 10);
			string contactText = "Contact www.appliance-vendor.example for assistance in obtaining a license";

			if (App.CurAppliance.LicensedModuleTransactionsHalted)
			{
				dlg.contextObj = "License expired and appliance halted warning @ ";
				dlg.SetBackgroundColor(Brushes.Red);
				dlg.SetWarningText("Your appliance license has expired.", "Your appliance transactions have halted!", contactText);
			}
			else if (App.CurAppliance.LicenseExpirationText == "Expired")
			{
				dlg.contextObj = "License expired warning @ ";
				dlg.SetBackgroundColor(Brushes.Red);
				dlg.SetWarningText("Your appliance license has expired.", "Your appliance transactions will halt on the next appliance restart.", contactText);
			}
			else
			{
				dlg.SetWarningStyleToNotify();
				dlg.contextObj = "License expires on " + App.CurAppliance.LicenseExpirationText + " warning @ ";
				dlg.SetBackgroundColor(Brushes.Yellow);
				dlg.SetWarningText("Your appliance license expires on " + App.CurAppliance.LicenseExpirationText + ".", "", contactText);
			}
			// Closed is hooked after the pane exists so the user's answer can be read once it
			// shuts.
			ViewPane warningPane = App.MainWindow.OpenDialog("License Expiration Warning", dlg, false);
			warningPane.Closed += LicenseExpiredDialog_Closed;
		}

		/// <summary>
		/// accept is compared with true, so both false and an unset value disconnect. Acceptance
		/// sends the prefix plus the current time, for example "License expired warning @ "
		/// followed by DateTime.Now, to the appliance.
		/// </summary>
		void LicenseExpiredDialog_Closed(object sender, RoutedEventArgs e)
		{
			var licenseExpireDlg = (sender as ViewPane).Content as WarningDlg;
			if (licenseExpireDlg != null)
			{
				if (licenseExpireDlg.accept == true)
				{
					//tell the appliance we acknowledge the license expiration
					List<string> text = new List<string>();
					text.Add((licenseExpireDlg.contextObj as string) + DateTime.Now.ToString());
					
					AcceptLicensesCommand cmd = new AcceptLicensesCommand(text);

					App.CurAppliance.Comm.SendCommand(cmd);

				}
                else
                {
                    App.CurAppliance.Disconnect();
                }
			}
		}

		private void ListLocksComplete(CommandResponse resp, object contextObj)
		{
			// Locks are offered only when the response both reports ListedLocks and carries a
			// lock list with at least one entry.
			if (resp.Status == Comm.CommandResponse.CommandStatus.ListedLocks &&
                 (resp is ListLocksResponse))
			{
				var listResp = resp as ListLocksResponse;
                if (listResp.Locks.Count > 0)
                {
                    App.ShowMessageBox("You currently have one or more objects locked on the connected appliance.\nThis may have resulted from an ungraceful shutdown of the Config Tool.\nYou will now be given the opportunity to clear any or all of these locks.",
                                        "Information", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

                    var title = "Select Locks to Clear";
                    var clearLocks = new ClearLocks();
                    // The dialog is opened first; its connection and the list of locks are
                    // supplied afterwards.
                    OpenDialog(title, clearLocks);
                    clearLocks.Comm = App.CurAppliance.Comm;
                    clearLocks.LoadLocks(listResp.Locks);
                }
			}
		}

		/// <summary>
		/// Fallback when the settings file cannot be read: only the network control is initialised.
		/// </summary>
		void LoadDefaultInit()
		{
			netControl.InitNew();
		}

		/// <summary>
		/// Writes the whole settings file on every close, then shuts down the network control's
		/// background work and closes the appliance. The save comes first so it happens before
		/// anything is torn down.
		/// </summary>
		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

			System.Xml.XmlNode declaration = doc.CreateXmlDeclaration("1.0", null, "yes");
			doc.AppendChild(declaration);

			System.Xml.XmlElement rootNode = doc.CreateElement("Settings");
			doc.AppendChild(rootNode);

			System.Xml.XmlElement browserTabNode = doc.CreateElement("BrowserTab");
			// IsExpanded is written culture-invariant so that bool.Parse can read it back. The
			// width values are also culture-invariant, and Window_Loaded parses them the same way.
			browserTabNode.SetAttribute("IsExpanded", BrowserTab.IsExpanded.ToString(System.Globalization.CultureInfo.InvariantCulture));
			string widths = null;
			// While collapsed, column 0 is Auto and its Width.Value is not a star weight, so the
			// remembered browserSize is written in its place.
			if (BrowserTab.IsExpanded)
			{
				widths = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", ViewGrid.ColumnDefinitions[0].Width.Value, ViewGrid.ColumnDefinitions[1].Width.Value);
			}
			else
			{
				widths = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", browserSize, ViewGrid.ColumnDefinitions[1].Width.Value);
			}
			browserTabNode.SetAttribute("Widths", widths);
			rootNode.AppendChild(browserTabNode);

			System.Xml.XmlElement netControlNode = doc.CreateElement("NetControl");
			string[] heights = new string[ApplianceGrid.RowDefinitions.Count];
			// One invariant-culture value per row, comma-joined, in row order, which is the order
			// Window_Loaded reads them back.
			for (int r = 0; r < ApplianceGrid.RowDefinitions.Count; ++r)
			{
				heights[r] = ApplianceGrid.RowDefinitions[r].Height.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			netControlNode.SetAttribute("Heights", string.Join(",", heights));
			rootNode.AppendChild(netControlNode);

			//  Export Network settings
			rootNode.AppendChild(netControl.Export(doc));
			doc.Save(FILE_PATH);
			
            // Shutdown Background Processes
            netControl.Shutdown();
			
            // Disconnect from Manager
            App.CurAppliance.Close();
        }

        /// <summary>
        /// Ends the process as soon as the main window has closed, whatever other windows or
        /// threads remain.
        /// </summary>
        void Window_Closed(object sender, EventArgs e)
        {
            //
            //  Exit Application
            //
			System.Environment.Exit(0);
        }

        void Exit_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

        /// <summary>
        /// Offline shows "base: file name", online shows "base: computer name (host)", and any
        /// other configuration type shows the base title alone.
        /// </summary>
        public void UpdateTitle()
        {
            string title = GetBaseTitle();

			switch (App.CurAppliance.ConfigurationType)
            {
                case ConfigType.Offline:
                    Title = string.Format("{0}: {1}", title, App.CurAppliance.FileName);
                    break;

                case ConfigType.Online:
                    Title = string.Format("{0}: {1}", title, App.CurAppliance.ComputerName);
					Title = Title + " (" + App.CurAppliance.Host + ")";
                    break;

                default:
                    Title = title;
                    break;
            }
        }

		void FullScreenCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ToggleFullScreen();
		}

		/// <summary>
		/// Entering saves the four window properties and then maximises without a frame; leaving
		/// restores exactly what was saved. The menu check mark follows m_fullscreen.
		/// </summary>
		public void ToggleFullScreen()
		{
			if (!m_fullscreen)
			{
				m_oldStyle = WindowStyle;
				m_oldState = WindowState;
				m_oldBackground = Background;
				m_oldResize = ResizeMode;

				WindowState = WindowState.Maximized;
				WindowStyle = WindowStyle.None;
				Background = null;
				ResizeMode = ResizeMode.NoResize;
				m_fullscreen = true;
			}
			else
			{
				Background = m_oldBackground;
				WindowStyle = m_oldStyle;
				WindowState = m_oldState;
				ResizeMode = m_oldResize;
				m_fullscreen = false;
			}

			fullScreenItem.IsChecked = m_fullscreen;
		}

		/// <summary>
		/// The current pixel height is kept and the row set to Auto so the collapsed control takes
		/// only its header space; the splitter is hidden since there is nothing to resize.
		/// </summary>
		private void netControl_Collapsing(object sender, RoutedEventArgs e)
		{
			rowHeight = NetControlRow.ActualHeight;
			NetControlRow.SetValue(RowDefinition.HeightProperty, new GridLength(0, GridUnitType.Auto));
			NetControlSplitter.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Restores the saved height as a pixel height, not the star heights that Window_Loaded
		/// applies.
		/// </summary>
		private void netControl_Expanding(object sender, RoutedEventArgs e)
		{
			NetControlRow.SetValue(RowDefinition.HeightProperty, new GridLength(rowHeight, GridUnitType.Pixel));
			NetControlSplitter.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Removing before adding keeps the busy control as the last, topmost child of
		/// PaneContainer without adding it twice.
		/// </summary>
		public void StartBlocking(string message)
		{
			m_busy.StartBlocking(message);

			ModalBackground.Visibility = System.Windows.Visibility.Visible;
			PaneContainer.Visibility = System.Windows.Visibility.Visible;
			(FindResource("FadeInTo60") as System.Windows.Media.Animation.Storyboard).Begin(ModalBackground);
			PaneContainer.Children.Remove(m_busy);
			PaneContainer.Children.Add(m_busy);
		}

		public void UpdateBlockingMessage(string message)
		{
			m_busy.UpdateBlockingMessage(message);
		}

		/// <summary>
		/// The modal background fades out, but fadeOutModal_Completed hides it only if blocking was
		/// not restarted in the meantime.
		/// </summary>
		public void StopBlocking()
		{
			m_busy.StopBlocking();
			m_busy.HideProgressBar();

			var sb = FindResource("FadeOut") as Storyboard;
			sb.Completed += fadeOutModal_Completed;
			sb.Begin(ModalBackground);
			PaneContainer.Children.Remove(m_busy);
		}

		public void ShowBusyProgressBar()
		{
			m_busy.SetProgressBarValue(0.0);
			m_busy.ShowProgressBar();
		}

		public void HideBusyProgressBar()
		{
			m_busy.HideProgressBar();
		}

		public void SetBusyProgressBarValue(double value)
		{
			m_busy.SetProgressBarValue(value);
		}

		/// <summary>
		/// Also leaves the background up while blocking is active.
		/// </summary>
		void fadeOutModal_Completed(object sender, EventArgs e)
		{
			if (!m_busy.Blocking)
			{
				ModalBackground.Visibility = System.Windows.Visibility.Hidden;
				PaneContainer.Visibility = System.Windows.Visibility.Hidden;
			}
        }

		/// <summary>
		/// Opens the log viewer as a resizable dialog at a fixed starting size, but only when an
		/// appliance object exists.
		/// </summary>
		public void OpenLogPane(LogType type, string Title, string path)
		{
			if (App.CurAppliance != null)
			{
				LogDialog dlg = new LogDialog();
				dlg.logViewer.InitializeContent(App.CurAppliance.Config, App.CurAppliance.EditHandler, App.CurAppliance.Comm, type, path);
				var window = App.MainWindow.OpenDialog(Title, dlg);
				window.MinWidth = 652;
				window.MinContentHeight = 580;
				window.Width = 652;
				window.Height = 610;
			}
		}

		/// <summary>
		/// Resizable by default; other callers pass false.
		/// </summary>
		public ViewPane OpenDialog(string title, FrameworkElement content)
		{
			return OpenDialog(title, content, true);
		}

		/// <summary>
		/// Content implementing IPaneContent is told which pane hosts it.
		/// </summary>
		public ViewPane OpenDialog(string title, object content, bool resize)
		{
			var dlg = new ViewPane();
			dlg.Title = title;
			dlg.Content = content;

			var pane = content as IPaneContent;
			if (pane != null)
			{
				pane.Host = dlg;
			}

			OpenDialog(dlg, resize);
			return dlg;
		}

		/// <summary>
		/// With no top-level dialog open, a visible ModalBackground means the busy overlay is up,
		/// and the method returns without adding the pane. Otherwise the pane opens centred and
		/// fixed, fades the background in, and hooks Closing and Closed. While a dialog is already
		/// showing, the pane goes on top as a nested dialog.
		/// </summary>
		public void OpenDialog(ViewPane dlg, bool resize)
		{
			if (!ShowingDialog)
			{
				if (ModalBackground.Visibility == System.Windows.Visibility.Visible)
				{
					return;
				}

				ShowingDialog = true;

				dlg.Serialize = false;
				dlg.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
				dlg.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				dlg.XOffset = 0;
				dlg.YOffset = 0;
				dlg.Layer = 0;
				dlg.Opacity = 1;

				dlg.CanResize = resize;
				dlg.CanMove = false;
				dlg.AllowRollUp = false;
				dlg.Active = true;

				dlg.MinWidth = 100;

				ModalBackground.Visibility = System.Windows.Visibility.Visible;

				PaneContainer.Visibility = System.Windows.Visibility.Visible;
				(FindResource("FadeInTo60") as System.Windows.Media.Animation.Storyboard).Begin(ModalBackground);
				PaneContainer.Children.Add(dlg);
				dlg.Closing += dlg_Closing;
				dlg.Closed += dlg_Closed;
				// Saved before focus moves to the dialog so dlg_Closed can give it back.
				m_focused = Keyboard.FocusedElement;
				dlg.Focus();
			}
			else
			{
				OpenNestedDialog(dlg, resize);
			}
		}
		
		public ViewPane OpenNestedDialog(object content, string title)
		{
			return OpenNestedDialog(content, title, false);
		}

		public ViewPane OpenNestedDialog(object content, string title, bool resize)
		{
			SELLELIN.Controls.ViewPaneLibrary.ViewPane viewPane = new SELLELIN.Controls.ViewPaneLibrary.ViewPane();
			viewPane.Title = title;
			viewPane.Content = content;

			var pane = content as IPaneContent;
			if (pane != null)
			{
				pane.Host = viewPane;
			}

			OpenNestedDialog(viewPane, resize);
			return viewPane;
		}

		/// <summary>
		/// Nested panes get the same fixed, centred setup but no background fade and no
		/// Closing/Closed hooks, so ShowingDialog and the background stay controlled by the
		/// top-level dialog.
		/// </summary>
		public void OpenNestedDialog(ViewPane dlg, bool resize)
		{
			dlg.Serialize = false;
			dlg.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			dlg.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			dlg.XOffset = 0;
			dlg.YOffset = 0;
			dlg.Layer = 0;
			dlg.Opacity = 1;

			dlg.CanResize = resize;
			dlg.CanMove = false;
			dlg.AllowRollUp = false;
			dlg.Active = true;

			PaneContainer.Children.Add(dlg);
			dlg.Focus();
		}

		/// <summary>
		/// Detaches itself so the fade-out is started once per pane.
		/// </summary>
		void dlg_Closing(object sender, RoutedEventArgs e)
		{
			(sender as ViewPane).Closing -= dlg_Closing;
			var fadeOut = FindResource("FadeOut") as Storyboard;
			fadeOut.Begin(ModalBackground);
		}

		/// <summary>
		/// Ends the top-level dialog state; the background stays visible while the busy overlay is
		/// blocking, and focus goes back to the element saved on opening.
		/// </summary>
		void dlg_Closed(object sender, RoutedEventArgs e)
		{
			(sender as ViewPane).Closed -= dlg_Closed;
		
			ShowingDialog = false;
			if (!m_busy.Blocking)
			{
				ModalBackground.Visibility = System.Windows.Visibility.Hidden;
				PaneContainer.Visibility = System.Windows.Visibility.Hidden;
			}
			Keyboard.Focus(m_focused);
		}

		/// <summary>
		/// An inactive configuration has no projects, so the editor is refused at once.
		/// </summary>
		void OnProject(object sender, MouseButtonEventArgs e)
		{
			if (App.CurAppliance.ConfigurationType != ConfigType.Inactive)
			{
				SelectProject();
			}
			else
			{
				App.ShowMessageBox("No projects are available to edit. Load a configuration first.",
									"Failed to Open Editor",
									MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
			}
		}

		/// <summary>
		/// With no projects it offers to create one and then opens the editor. A single project
		/// opens directly. Several projects show a menu under the edit button whose items carry the
		/// names.
		/// </summary>
		void SelectProject()
		{
			if (App.CurAppliance == null || App.CurAppliance.Config == null)
			{
				App.ShowMessageBox("No projects are available to edit. Load a configuration first.",
										"Failed to Open Editor",
										MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

				return;
			}

			if (!App.CurAppliance.Config.Projects.Any())
			{
				if (App.ShowMessageBox("There are no projects in this appliance. Would you like to create an empty project to edit?",
										"Create Empty Project",
										MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
				{
					CreateNewProject(EditProjectCallback);
				}
			}
			else if (App.CurAppliance.Config.Projects.Count == 1)
			{
				OpenProjectEditor(App.CurAppliance.Config.Projects[0].Name);
			}
			else
			{
				ContextMenu menu = new ContextMenu();
				foreach (var proj in App.CurAppliance.Config.Projects)
				{
					MenuItem projector = new MenuItem();
					TextBlock name = new TextBlock();
					name.Text = proj.Name;
					projector.Header = name;
					projector.Click += ProjectSelectComplete;

					menu.Items.Add(projector);
				}

				menu.PlacementTarget = EditProjectButton;
				menu.Placement = PlacementMode.Bottom;
				menu.IsOpen = true;
			}
		}

		void ProjectSelectComplete(object sender, RoutedEventArgs e)
		{
			// The project name is read back from the TextBlock put in the header by SelectProject.
			OpenProjectEditor(((sender as MenuItem).Header as TextBlock).Text);
		}

		/// <summary>
		/// contextObj is the Project that NewProjectNameSelected passed through the edit handler.
		/// </summary>
		void EditProjectCallback(CommandResponse resp, Comm.Command cmd, object contextObj)
		{
			StopBlocking();
			OpenProjectEditor((contextObj as Project).Name);
		}

		static void OpenProjectEditor(string projectName)
		{
			App.DoEditProject(App.CurAppliance, projectName);
		}
		
		void MouseLeftButtonDownOnButton(object sender, MouseButtonEventArgs e)
		{
			m_buttonDown = sender;
		}

		void MouseLeaveButton(object sender, MouseEventArgs e)
		{
			m_buttonDown = null;
		}
		
		/// <summary>
		/// A validation error in the connect box is reported instead of connecting; in that case
		/// m_buttonDown is left set.
		/// </summary>
		void connect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (m_buttonDown == connect)
			{
				if (ConnectBoxVm.ValidationBehavior.HasError)
				{
					App.ShowMessageBox(ConnectBoxVm.ValidationBehavior.Error, "Connection Error", 
					                   MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
					return;
				}
				ConnectWithBoxText();
				m_buttonDown = null;
			}
		}

		/// <summary>
		/// While reconnecting, the button ends the reconnect unless an attempt is in flight.
		/// Otherwise status updates are unsubscribed before the appliance disconnects.
		/// </summary>
		void disconnect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (m_buttonDown == disconnect)
			{
				if (State == Mode.Reconnecting)
				{
					if (m_reconnectService.Connecting)
					{
						App.ShowMessageBox("Can't disconnect during a connection attempt. Please wait for the connection attempt to complete.",
										   "Warning",
										   MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
					}
					else
					{
						m_reconnectService.EndReconnect();
					}
				}
				else
				{
					ApplianceDetails.StatusDetails.Unsubscribe();
					App.CurAppliance.Disconnect();
				}
				m_buttonDown = null;
			}
		}

		/// <summary>
		/// With no user set the login dialog opens; otherwise the button logs out.
		/// </summary>
		void LoginBtn_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (m_buttonDown == LoginBtn)
			{
				//  open login window;
				if (App.CurAppliance.Username == null)
				{
					Login();
				}
				else
				{
					//  Logout
					Logout();
				}
			}
		}

		void mode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (m_buttonDown == mode)
			{
				// Toggles between Running and Halted. The command is also the callback context so
				// SetModeFinished can apply it locally.
				ManagerSetModeCommand cmd = new ManagerSetModeCommand(App.CurAppliance.Mode == Config.Mode.Running ? Config.Mode.Halted : Config.Mode.Running);
				App.CurAppliance.Comm.SendCommandAsync(cmd, cmd, new CommCallback(SetModeFinished), Dispatcher);
				m_buttonDown = null;
			}
		}

		/// <summary>
		/// Halting requires confirmation, and the dialog's default answer is No.
		/// </summary>
		void ChangeMode_GotoStopClicked(object sender, RoutedEventArgs e)
		{
			if (App.ShowMessageBox("Halting this appliance will cause all triggers and endpoints to stop running. Are you sure you want to continue?", 
									"Confirm Halt", 
									MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				ManagerSetModeCommand cmd = new ManagerSetModeCommand(Config.Mode.Halted);
				App.CurAppliance.Comm.SendCommandAsync(cmd, cmd, new CommCallback(SetModeFinished), Dispatcher);
			}
		}

		void ChangeMode_GotoRunClicked(object sender, RoutedEventArgs e)
		{
			if (App.ShowMessageBox("Are you sure you want to change appliance to run mode?", 
									"Confirm Run", 
									MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				ManagerSetModeCommand cmd = new ManagerSetModeCommand(Config.Mode.Running);
				App.CurAppliance.Comm.SendCommandAsync(cmd, cmd, new CommCallback(SetModeFinished), Dispatcher);
			}
		}

		/// <summary>
		/// The mode change is applied to the local configuration only after the appliance reports
		/// success.
		/// </summary>
		void SetModeFinished(CommandResponse resp, object contextObj)
		{
			if (resp != null && resp.Status == Comm.CommandResponse.CommandStatus.Success)
			{

				(contextObj as Command).Execute(App.CurAppliance.Username, App.CurAppliance.Config);
			}
		}

		void detailedConnect_Click(object sender, RoutedEventArgs e)
		{
			OpenConnectionBox();
		}

		/// <summary>
		/// The menu item's meaning follows the current state: end a reconnect, disconnect, close an
		/// offline file, or open the connection dialog.
		/// </summary>
		void connectItem_Click(object sender, RoutedEventArgs e)
		{
			if (IsReconnecting)
			{
				if (m_reconnectService.Connecting)
				{
					App.ShowMessageBox("Can't disconnect during a connection attempt. Please wait for the connection attempt to complete.",
									   "Warning",
									   MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
				}
				else 
				{
					m_reconnectService.EndReconnect();
				}
			}
			else if (App.CurAppliance.IsConnected)
			{
				App.CurAppliance.Disconnect();
			}
			else if (App.CurAppliance.IsLoaded)
			{
				App.CurAppliance.Unload();
			}
			else
			{
				OpenConnectionBox();
			}
		}

		/// <summary>
		/// The dialog is prefilled with the current host text and credentials; it is refused while
		/// a connection attempt is running.
		/// </summary>
		public void OpenConnectionBox()
		{
			if (!App.CurAppliance.IsConnecting)
			{
				var cdlg = new ConnectBox();
				cdlg.ChangesAccepted += new RoutedEventHandler(ConnectBox_ChangesAccepted);
				cdlg.ConnectionString = connectBox.Text;
				cdlg.Username = App.CurAppliance.Username;
				cdlg.Password = App.CurAppliance.Password;
				App.MainWindow.OpenDialog("Connect to Appliance", cdlg, false);
			}
			else
			{
				App.ShowMessageBox("A connection is in progress... The current connection must be aborted to proceed.",
									"Connection in Progress",
									MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
			}

		}

		/// <summary>
		/// Takes the host and credentials from the dialog, then connects using the updated box
		/// text.
		/// </summary>
		void ConnectBox_ChangesAccepted(object sender, RoutedEventArgs e)
		{
			var cdlg = sender as ConnectBox;
			connectBox.Text = cdlg.HostString;
			FinishLogin(cdlg.Username, cdlg.Password);
			ConnectWithBoxText();
		}

		/// <summary>
		/// Connected goes offline and a loaded file goes online; when neither holds the click does
		/// nothing here.
		/// </summary>
		void loadItem_Click(object sender, RoutedEventArgs e)
		{
			if (App.CurAppliance.IsConnected)
			{
				App.CurAppliance.GoOffline();
			}
			else if (App.CurAppliance.IsLoaded)
			{
				App.CurAppliance.GoOnline();
			}
		}

		/// <summary>
		/// The buttons are disabled while connecting so a second attempt cannot start from them.
		/// </summary>
		void ShowConnecting()
		{
			connectingLabel.Content = "Connecting...";
			Connecting.Visibility = System.Windows.Visibility.Visible;
			ButtonPlace.IsEnabled = false;
			(connectingLabel.FindResource("AnimateLabel") as Storyboard).Begin(connectingLabel);
			
			m_showingConnecting = true;
		}

		void HideConnecting()
		{
			if (m_showingConnecting)
			{
				m_showingConnecting = false;
				Connecting.Visibility = System.Windows.Visibility.Hidden;
				ButtonPlace.IsEnabled = true;
				(connectingLabel.FindResource("AnimateLabel") as Storyboard).Stop(connectingLabel);
			}
		}

		void ShowGettingSupportInfo()
		{
			connectingLabel.Content = "Getting Support Info...";
			Connecting.Visibility = System.Windows.Visibility.Visible;
			ButtonPlace.IsEnabled = false;
			(connectingLabel.FindResource("AnimateLabel") as Storyboard).Begin(connectingLabel);
			
		}

		void HideGettingSupportInfo()
		{
			HideConnecting();
		}

		public void Login()
		{
			//  get User name and password
			Login(LoginAccepted);
		}

		public void LoginConnect(string host)
		{
			//  get User name and password
			m_pendConnection = host;
			Login(LoginConnectAccepted);
		}

		/// <summary>
		/// Delegate equality compares target and method, so plain Login labels the button "Accept"
		/// (credentials only) while LoginConnect labels it "Login" (credentials, then connect).
		/// </summary>
		private void Login(EventHandler handler)
		{
			var ldlg = new SELLELIN.valreNo.InterfaceControls.LoginDlg();
			ldlg.ChangesAccepted += handler;
			var name = (handler == new EventHandler(LoginAccepted)) ? "Accept" : "Login";
			ldlg.ChangeName(name);
			ldlg.Username = App.CurAppliance.Username;
			ldlg.Password = App.CurAppliance.Password;
			OpenDialog("Set User", ldlg, false);
		}

		/// <summary>
		/// Each accept handler detaches itself so a dialog fires it only once.
		/// </summary>
		void LoginAccepted(object sender, EventArgs e)
		{
			var cdlg = sender as SELLELIN.valreNo.InterfaceControls.LoginDlg;
			cdlg.ChangesAccepted -= LoginAccepted;
			FinishLogin(cdlg.Username, cdlg.Password);
		}

		void LoginConnectAccepted(object sender, EventArgs e)
		{
			var cdlg = sender as SELLELIN.valreNo.InterfaceControls.LoginDlg;
			cdlg.ChangesAccepted -= LoginConnectAccepted;
			FinishLogin(cdlg.Username, cdlg.Password);
			// Connects to the host remembered by LoginConnect, always on the command port.
			Connect(m_pendConnection, Subnet.CommandPort);
		}

		public void ConnectWithBoxText()
		{
			// The box text may already carry a port; the command port is passed alongside it.
			Connect(connectBox.Text, Subnet.CommandPort);
		}

		public void Connect(string username, string password, string host, int port)
		{
			FinishLogin(username, password);
			Connect(host, port);
		}

		/// <summary>
		/// Refuses while a connect is running. A reconnect to the same host and port is left alone,
		/// and one to a different target must be cancelled first. With no user set, the login
		/// dialog opens and the connect resumes after it is accepted. The indicator is hidden again
		/// if Connect throws InvalidOperationException.
		/// </summary>
		public void Connect(string host, int port)
		{
			//  Start Connecting Message
			if (App.CurAppliance.IsConnecting)
			{
				App.ShowMessageBox("Can't connect to appliance. An appliance connection is in process...", 
									"Connect Failed", 
									MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
				return;
			}

            if (App.MainWindow.IsReconnecting)
            {
                if (m_reconnectService.Address == host && m_reconnectService.Port == port)
                {
                    return;
                }

                if (App.ShowMessageBox("Would you like to cancel the current reconnection process and connect to this appliance?", 
									"Canceling Reconnect", 
									MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes) == MessageBoxResult.Yes)
				{
					m_reconnectService.EndReconnect();
				}
				else 
				{
					return;
				}
			}
			
			if (App.CurAppliance.Username == null)
			{
				LoginConnect(host);
				return;
			}

			ShowConnecting();
			try
			{
			    App.CurAppliance.Connect(host, port, Dispatcher);
			}
			catch (System.InvalidOperationException e)
			{
			    App.ShowMessageBox(e.Message, "Failed to Connect", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
			    HideConnecting();
			}
		}

		/// <summary>
		/// Stores the credentials on the appliance and marks the user as set in the toolbar; it
		/// does not connect.
		/// </summary>
		public void FinishLogin(string username, string password)
		{
			UserPic.Fill = FindResource("LockBrush") as Brush;
			UserBox.Foreground = Brushes.White;
			UserBox.Text = username;
			var cont = new ToolTip();
			cont.Content = "Set/Clear User";
			LoginBtn.ToolTip = cont;
			App.CurAppliance.SetLogin(username, password);
		}

		/// <summary>
		/// When disconnected the credentials are cleared at once, unless a connect is in progress.
		/// Otherwise, after confirmation, the logout is recorded in m_pendLogout and finished by
		/// the disconnect path; a reconnect is ended and cleared on the spot.
		/// </summary>
		public void Logout()
		{
			if (State == Mode.Disconnected)
			{
				if (App.CurAppliance.IsConnecting)
				{
					App.ShowMessageBox("You can't log out while connecting to an appliance. Wait until the connection is completed.",
										"Connecting to Appliance",
										MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
					return;
				}
				
				App.CurAppliance.SetLogin(null, null);
				UserPic.Fill = FindResource("UsersBrush") as Brush;
				UserBox.Foreground = Brushes.Gray;
				UserBox.Text = "None";
				var cont = new ToolTip();
				cont.Content = "Set/Clear User";
				LoginBtn.ToolTip = cont;

				m_pendLogout = false;
			}
			else if (!m_pendLogout)
			{
				if (App.ShowMessageBox("Logging out requires that you disconnect from the appliance. Do you want to disconnect?", "Confirm Disconnect", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
				{
					// Only the flag is set here; CurAppliance_Connected drops the connection once
					// the attempt finishes.
					if (App.CurAppliance.IsConnecting)
					{
						m_pendLogout = true;
					}
					else if (State == Mode.Connected)
					{
						m_pendLogout = true;
						App.CurAppliance.Disconnect();
					}
					else if (State == Mode.Reconnecting)
					{
						m_reconnectService.EndReconnect();
						App.CurAppliance.SetLogin(null, null);
					    UserPic.Fill = FindResource("UsersBrush") as Brush;
					    UserBox.Foreground = Brushes.Gray;
					    UserBox.Text = "None";
					    var cont = new ToolTip();
					    cont.Content = "Set/Clear User";
					    LoginBtn.ToolTip = cont;
					}
				}
			}
		}

		/// <summary>
		/// Return drops an existing online connection before connecting to the typed host, and
		/// marks the key handled so it goes no further.
		/// </summary>
		void connectBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (App.CurAppliance.ConfigurationType == ConfigType.Online)
				{
					App.CurAppliance.Disconnect();
				}
				ConnectWithBoxText();
				e.Handled = true;
			}
		}

		void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CreateNewProject(NewProjectCallback);
		}

		/// <summary>
		/// Refused at the project limit. Otherwise the name dialog opens with a unique default
		/// name, and the callback travels as its context so NewProjectNameSelected can pass it to
		/// the edit handler.
		/// </summary>
		void CreateNewProject(EditCommandCallback callback)
		{
			if (App.CurAppliance.Config.Projects.Count >= SystemLimits.Instance.MaxProjects)
			{
				App.ShowMessageBox("Maximum number of projects has been reached for this appliance.\nYou cannot create a new project.", 
									"Error", 
									MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				return;
			}

			string uniqueName = StringUtility.GetUniqueName("Project", App.CurAppliance.Config.CheckForProjectNameUsed);

			OpenNameDialog("New Project",
						   "Project name: ",
						   uniqueName,
						   callback,
						   ProjectNameValidate,
						   NewProjectNameSelected);
		}

		/// <summary>
		/// Builds one composite command that creates the project, an automation adapter and, below
		/// the endpoint limit, a PLC endpoint. At the limit only the endpoint is skipped. The new
		/// project is the callback context, which EditProjectCallback uses to open the editor.
		/// </summary>
		void NewProjectNameSelected(bool OK, string name, object context)
		{
			if (!OK)
				return;

			var newProject = new Project(name);
			newProject.Id = App.CurAppliance.Config.FindUnusedProjectID();
			var compositeCmd = new CompositeEditCommand(App.CurAppliance.Config.ConfigVersion);

			var newProjectCmd = new ManagerCreateProjectCommand(App.CurAppliance.Config.ConfigVersion, newProject);
			compositeCmd.AddCommand(newProjectCmd);

			var newAdapter = new AutomationAdapter(newProject);
			var createAdapterCmd = new CreateAdapterCommand(App.CurAppliance.Config.ConfigVersion, newProject.Name, newAdapter);
			compositeCmd.AddCommand(createAdapterCmd);

			var configCounter = new ConfigObjectCountVisitor();
			App.CurAppliance.Config.accept(configCounter);
			if (configCounter.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
			{
				App.ShowMessageBox("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.", "Error");
			}
			else
			{
				var newEndpoint = new PLCEndpoint(newAdapter, "Endpoint");
				// The endpoint name is made unique within the new adapter.
				var uniqueName = StringUtility.GetUniqueName(newEndpoint.Name, newAdapter.CheckForEndpointNameUsed);
				newEndpoint.Name = uniqueName;
				var createEndpointCmd = new CreateEndpointCommand(App.CurAppliance.Config.ConfigVersion, newAdapter.Path, newEndpoint);
				compositeCmd.AddCommand(createEndpointCmd);
			}

			StartBlocking("Creating new project...");
			App.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(compositeCmd, context as EditCommandCallback, Dispatcher, newProject);
		}

		void NewProjectCallback(CommandResponse resp, Comm.Command cmd, object contextObj)
		{
			StopBlocking();
		}

		/// <summary>
		/// New is enabled only for an active configuration and a user with EDIT permission; routing
		/// stops here.
		/// </summary>
		void NewCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = App.CurAppliance.IsActive && App.CurAppliance.UserPermissions.CheckPermission(App.CurAppliance.Username, SELLELIN.valreNo.EditModel.Security.Permission.EDIT.Name);
			e.ContinueRouting = false;
			e.Handled = true;
		}

		/// <summary>
		/// Checks the project limit, lets the user pick an XML file, verifies it, then reads it
		/// whole and moves on to naming.
		/// </summary>
		void ImportCmd_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (App.CurAppliance.Config.Projects.Count >= SystemLimits.Instance.MaxProjects)
			{
				App.ShowMessageBox("Maximum number of projects has been reached for this appliance.\nYou cannot create a new project.", 
									"Error", 
									MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				return;
			}

			var properties = new FileDlgProperties()
			{
				CheckFileExists = false,
				InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + "Files\\"
			};
			
			System.IO.Directory.CreateDirectory(properties.InitialDirectory);

			properties.Filter = "Import Files(*.xml)|*.XML";
			properties.DefaultExt = "*.xml";

			var fileName = InterfaceControls.Util.ShowOpenFileDialog(properties);
			if (!string.IsNullOrEmpty(fileName))
			{
				string errorMsg;
				if (!EditModel.Util.VerifyXMLFile(fileName, out errorMsg))
				{
					App.ShowMessageBox(errorMsg, 
										"Error", 
										MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
					return;
				}
				else
				{
					string buffer;
					// ReadWrite sharing lets the file be read while another process holds it open
					// for writing.
					using (var fsoBuffer = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
					{
						buffer = new System.IO.StreamReader(fsoBuffer).ReadToEnd();
					}
					GetNewProjectName(buffer);
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Without a project name in the text, nothing is imported. Otherwise a unique name is
		/// suggested and the XML text rides along as the dialog context.
		/// </summary>
		void GetNewProjectName(string projectXML)
		{
			var sOldProjectName = Project.GetProjectNameFromText(projectXML);
			if (string.IsNullOrEmpty(sOldProjectName))
			{
				App.ShowMessageBox("Selected file does not contain a project to import.", 
									"Error", 
									MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
			else
			{
				var sUniqueName = StringUtility.GetUniqueName(sOldProjectName,
													          App.CurAppliance.Config.CheckForProjectNameUsed);
				OpenNameDialog("Enter new name for project being imported.",
							   "Previous name of project was '" + sOldProjectName + "'",
							   sUniqueName, 
							   projectXML, 
							   ProjectNameValidate, 
							   ImportNameSelected);
			}
		}

		/// <summary>
		/// The context is handed to the control and returned to the complete delegate; Return
		/// counts as OK, and names are capped at the system's maximum length.
		/// </summary>
		public void OpenNameDialog(string title, string text, string body, object context, 
                                    TextBoxControl2.ValidateDelegate validate, 
                                    TextBoxControl2.DialogCompleteDelegate complete)
		{
			var viewPane = new ViewPane();
			var control = new TextBoxControl2(text, context, validate, complete, SystemLimits.Instance.MaxNameLength, false);
			viewPane.Content = control;
			control.Host = viewPane;
			control.InterpretReturnAsOk = true;
			viewPane.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			viewPane.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			viewPane.Serialize = false;
			viewPane.Width = 300;
			viewPane.Height = 130;
			viewPane.Title = title;
			control.TextBody = body;

			OpenDialog(viewPane, false);
		}
		
		/// <summary>
		/// The name must pass Config.IsNameValid and must not be in use; each failure shows its own
		/// message and returns false.
		/// </summary>
		public bool ProjectNameValidate(string newProjectName)
		{
			string errormsg;
			if (!Config.IsNameValid(newProjectName, out errormsg))
			{
				App.ShowMessageBox(errormsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				return false;
			}
			else
			{
				if (App.CurAppliance.Config.CheckForProjectNameUsed(newProjectName))
				{
					App.ShowMessageBox("Project already exists with this name. Please enter a unique project name.", 
										"Error", 
										MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
					return false;
				}
			}
			return true;
		}

		private void ImportNameSelected(bool bOK, string textBody, object contextObj)
		{
			if (bOK)
			{
				var newName = textBody;
				var projectXML = contextObj as string;
				ImportProject(newName, projectXML);
			}
		}

		/// <summary>
		/// Rewrites paths to the new name, parses the project, and sets its UI-enable bit to
		/// Running. A clashing ID is replaced, and the project is checked against system limits. A
		/// visitor builds the create commands, which run as one composite. Any exception shows the
		/// same "no project" message.
		/// </summary>
		private void ImportProject(string newProjectName, string projectXML)
		{
			string strNewXML = Project.ChangeProjectNameInPaths(projectXML, newProjectName);
            
			try
			{
				var xdocProject = new System.Xml.XmlDocument();
				xdocProject.LoadXml(strNewXML);
				System.Xml.XmlNode projectNode = xdocProject.SelectSingleNode("Project");

				Project project = new MgrConfigObjectFactory().CreateProject(projectNode as System.Xml.XmlElement);
				project.StartupStateBits = ProjectStatus.SetStateBit(project.StartupStateBits, Project.UI_ENABLE_BIT, SELLELIN.valreNo.EditModel.ProjectState.Running);
				project.Name = newProjectName;

				//Check for Id conflict...project Id must be unique
				if (App.CurAppliance.Config.CheckForProjectIDUsed(project.Name, project.Id))
				{
					project.Id = App.CurAppliance.Config.FindUnusedProjectID();
				}

				string sMaxReached = SystemLimits.ProjectExceedsMaxLimits(App.CurAppliance.Config, project, "import");
				if (!SELLELIN.Tools.StringUtility.IsEmpty(sMaxReached))
				{
					App.ShowMessageBox(sMaxReached, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
					return;
				}

				var createCmdsVisitor = new CreateProjectCmdsVisitor(App.CurAppliance.Config, newProjectName);
				project.accept(createCmdsVisitor);

				StartBlocking("Importing project...");
				App.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(createCmdsVisitor.compositeCmd,
				    ImportProjectCompleteCallback, Dispatcher, null);
			}
			catch (Exception)
			{
				App.ShowMessageBox("Selected file does not contain a project to import.", 
									"Error", 
									MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
			}
		}

		/// <summary>
		/// Success shows nothing; duplicates and other failures get their own messages.
		/// </summary>
		private void ImportProjectCompleteCallback(CommandResponse resp, Comm.Command cmd, object contextObj)
		{
			StopBlocking();
			switch (resp.Status)
			{
				case Comm.CommandResponse.CommandStatus.Success:
				{

					break;
				}
				case Comm.CommandResponse.CommandStatus.ObjectAlreadyExists:
				{
					App.ShowMessageBox("Project already exists!.",
										"Error",
										MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
					break;
				}
				default:
				{
					App.ShowMessageBox("Import Project failed!",
										"Error",
										MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
					break;
				}
			}
		}

        void OnHelpAbout(object sender, RoutedEventArgs e)
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // The About box shows the full four-part version, unlike the title.
            var dialog = new AboutBox("Version " + version.ToString(), m_javaVisibility);
            dialog.ResizeMode = ResizeMode.NoResize;

            dialog.ShowDialog();
        }

        /// <summary>
        /// Opens help, and while connected also logs an audit entry naming the page.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(this, SELLELIN.HelpInterface.ContextIDs.ATM_Overview);

            if (App.CurAppliance.IsConnected)
            {
                string strMessage = "Help Page: eATM tManager Overview, accessed from ATM Overview";
                var logMessageEditCommand = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.AUDIT, strMessage);
                App.CurAppliance.EditHandler.ExecuteCommand(logMessageEditCommand, null, Dispatcher, null);
            }
        }

        public void ContextNetworkBrowserHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(this, SELLELIN.HelpInterface.ContextIDs.Network_Browser);

            if (App.CurAppliance.IsConnected)
            {
                string strMessage = "Help Page: Network Browser, accessed from Network Browser page";
                var logMessageEditCommand = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.AUDIT, strMessage);
                App.CurAppliance.EditHandler.ExecuteCommand(logMessageEditCommand, null, Dispatcher, null);
            }
        }

        public void ContextApplianceDetailsHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(this, SELLELIN.HelpInterface.ContextIDs.Appliance_Status);

            if (App.CurAppliance.IsConnected)
            {
                string strMessage = "Help Page: Appliance Status, accessed from Appliance Status page";
                var logMessageEditCommand = new LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.AUDIT, strMessage);
                App.CurAppliance.EditHandler.ExecuteCommand(logMessageEditCommand, null, Dispatcher, null);
            }
        }
        
        void ViewDiagnostics_Click(object sender, RoutedEventArgs e)
        {
            var vd = new VisualDiagnostics(this);
            vd.ShowDialog();
        }
		
		void OnlineSupport_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.appliance-vendor.example/us/support.html");
		}

		void licenseAgreementItem_Click(object sender, RoutedEventArgs e)
		{
			LegalAgreementDlg legalAgreementDlg = new LegalAgreementDlg(App.MainWindow);
			legalAgreementDlg.InitializeContent(App.CurAppliance.Config, App.CurAppliance.EditHandler);
			legalAgreementDlg.DisableAgree();
			App.MainWindow.OpenDialog("License Agreement", legalAgreementDlg);
		}

		/// <summary>
		/// The loaded checks skip the work while the controls are not yet loaded. Expanding
		/// restores the remembered star weight and the minimum width.
		/// </summary>
		void BrowserTab_Expanded(object sender, RoutedEventArgs e)
		{
			if (BrowserSplitter != null && BrowserSplitter.IsLoaded)
			{
				BrowserSplitter.Visibility = System.Windows.Visibility.Visible;
			}
			if (ViewGrid != null && ViewGrid.IsLoaded)
			{
				ViewGrid.ColumnDefinitions[0].MinWidth = minBrowserSize;
				ViewGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(browserSize, System.Windows.GridUnitType.Star);
			}
		}

		/// <summary>
		/// The star weight is saved before the column turns Auto, so a later expand or save can use
		/// it.
		/// </summary>
		void BrowserTab_Collapsed(object sender, RoutedEventArgs e)
		{
			if (BrowserSplitter != null && BrowserSplitter.IsLoaded)
			{
				BrowserSplitter.Visibility = System.Windows.Visibility.Collapsed;
			}
			if (ViewGrid != null && ViewGrid.IsLoaded)
			{
				ViewGrid.ColumnDefinitions[0].MinWidth = 0;
				browserSize = ViewGrid.ColumnDefinitions[0].Width.Value;
				ViewGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(browserSize, System.Windows.GridUnitType.Auto);
			}
		}
		
		public void UpdateNetworkSettings(NetworkSettings newNetworkSettings)
		{
			ApplianceDetails.AdminDetails.UpdateNetworkSettings(newNetworkSettings);
		}

		/// <summary>
		/// All overloads end in the four-argument version with nulls for what they omit.
		/// </summary>
		public object DisplayContent(ViewModelBase content)
		{
			return DisplayContent(content, null, null);
		}

		public object DisplayContent(ViewModelBase content, DisplayArgs args)
		{
			return DisplayContent(content, null, args);
		}

		public object DisplayContent(ViewModelBase content, Action<ViewModelBase, object> callback)
		{
			return DisplayContent(content, callback, null);
		}

		/// <summary>
		/// Opens the view model as a nested pane when a modal background is already up, otherwise
		/// as a top-level dialog. It then wires the behaviours the model has, and closing the pane
		/// undoes that wiring. Returns the pane.
		/// </summary>
		public object DisplayContent(ViewModelBase content, Action<ViewModelBase, object> callback, DisplayArgs args)
		{
			ViewPane pane;
			if (ModalBackground.Visibility == Visibility.Visible)
			{
				pane = OpenNestedDialog(content, content.DisplayName, false);
			}
			else
			{
				pane = OpenDialog(content.DisplayName, content, false);
			}

			// A close request from the view model closes its pane.
			EventHandler closableHandler = (sender, e) =>
			{
				pane.Close();
			};
			EventHandler displayableHandler = (sender, e) =>
			{
				var displayer = content.DisplayBehavior;
				if (displayer.HasDisplayedChildren)
				{
					// When the view model reports a displayed child, the first one opens as a
					// modal child of this pane.
					pane.OpenModalChild(displayer.GetChild(0) as ViewPane);
				}
			};

			// Runs once the pane has closed: the caller's callback first, then cleanup. Content
			// with a closable behaviour is disposed only if DisposeOnClose is set; content without
			// one is always disposed.
			RoutedEventHandler closedHandler = (sender, e) =>
			{
				if (callback != null)
				{
					callback(content, pane);
				}

				if (content.HasClosableBehavior)
				{
					content.ClosableBehavior.RequestClose -= closableHandler;
					content.ClosableBehavior.IsOpen = false;
					if (content.ClosableBehavior.DisposeOnClose)
					{
						content.Dispose();
					}
				}
				else
				{
					content.Dispose();
				}
				
				if (content.HasNotifyBehavior)
				{
					content.NotifyBehavior.Notify -= MessageBoxQueryService.NotifyService;
				}
				if (content.HasDisplayBehavior)
				{
					content.DisplayBehavior.HasDisplayedChildrenChanged -= displayableHandler;
				}
			};

			if (content.HasNotifyBehavior)
			{
				content.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
			}
			if (content.HasQueryBehavior)
			{
				content.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
			}
			if (content.HasClosableBehavior)
			{
				content.ClosableBehavior.IsOpen = true;
				content.ClosableBehavior.RequestClose += closableHandler;
			}
			if (content.HasDisplayBehavior)
			{
				content.DisplayBehavior.DisplayService = this;
				content.DisplayBehavior.HasDisplayedChildrenChanged += displayableHandler;
			}

			if (args != null)
			{
				if (!string.IsNullOrEmpty(args.Template))
				{
					// A template name that finds no resource leaves ContentTemplate null.
					pane.ContentTemplate = TryFindResource(args.Template) as DataTemplate;
				}
				// Width and height from the arguments apply only when AutoSize is off.
				if (!args.AutoSize)
				{
					pane.Width = args.Width;
					pane.Height = args.Height;
				}
			}

			pane.Closed += closedHandler;
			return pane;
		}
	}
}
