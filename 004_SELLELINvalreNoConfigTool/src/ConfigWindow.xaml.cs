/*
 * The main editor window. It manages the appliance connection through four modes (Disconnected,
 * Offline, Connected, Reconnecting), and it hosts the modal dialog layer and the busy overlay,
 * both of which share PaneContainer. A successful connect runs in a fixed order: GotoConnected,
 * then the device download, then the license agreement manager, then an optional expiration
 * warning, then SelectProject, then LoadProject. A lost connection stores ReconnectParams and
 * hands them to a reconnection service; the current project name is remembered so it can be
 * reloaded once the connection returns. The project commands (create, import, duplicate, delete,
 * switch) gather edits into composite edit commands, run them through the appliance EditHandler,
 * and reload the resulting project in their callbacks. Most state is shared through the static
 * AppContainer, which the constructor points at this window.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Xml;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using SELLELIN.valreNo.ConfigTool.MenuBar;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.Tools;
using SELLELIN.HelpInterface;
using SELLELIN.valreNo.InterfaceControls.ViewModels;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool
{
    /// <summary>
    /// Interaction logic for ConfigWindow.xaml
    /// </summary>
    public partial class ConfigWindow : Window
    {
        /// <summary>
        /// Prefix of every title built by GetBaseTitle, and also one of the window names that
        /// LoadProject passes to Win32.IsWindowPresent.
        /// </summary>
        public const string configTitle = "tManager eATM Project Editor";
        ///pane location offset in mainwindow
        private const double paneLayoutOffsetX = 24;
        private const double paneLayoutOffsetY = 24;
        /// <summary>
        /// pane frame offset (x, y) in pane container
        /// </summary>
        private const double paneFrameX = 0;
        private const double paneFrameY = 6;

        /// <summary>
        /// Window settings captured by ToggleFullScreen when it enters full screen and restored
        /// when it leaves; they hold meaningful values only while m_fullscreen is true.
        /// </summary>
        private WindowStyle m_oldStyle;
        private WindowState m_oldState;
        private bool m_fullscreen;
        private Brush m_oldBackground;

        // Used to reset focus after a dialog closes.
        private IInputElement m_focused;
        private ResizeMode m_oldResize;
        
        /// <summary>
        /// When set, CurAppliance_Connected does not run the normal connect handling. If the window
        /// is connected it unloads the appliance; if it is reconnecting it ends the reconnection.
        /// </summary>
        public bool PendingLogout;

        /// <summary>
        /// The reconnection service for the current attempt. Reconnect assigns it, and the
        /// completed and aborted handlers clear it. EndReconnect calls through it without a null
        /// check, so it is only valid while an attempt is running.
        /// </summary>
        private IReconnectionControlService m_reconnectService;
        /// <summary>
        /// Holds the parameters for one pending reconnect. CurAppliance_Disconnected fills it when
        /// the connection is lost, and Reconnect consumes it and sets it back to null, so a second
        /// call to Reconnect does nothing until new parameters are stored.
        /// </summary>
        private ReconnectParams? m_pendReconnect;
        /// <summary>
        /// Target host, port and message for a reconnection attempt. The Reason text is shown in
        /// the reconnect view model.
        /// </summary>
        struct ReconnectParams
        {
            public string Address;
            public int Port;
            public string Reason;
            public TimeSpan Reconnect;

            /// <summary>
            /// The retry interval is fixed at 15 seconds here; Reconnect passes it to the
            /// reconnection service factory.
            /// </summary>
            public ReconnectParams(string addr, int port, string reason)
            {
                Address = addr;
                Port = port;
                Reason = reason;
                Reconnect = TimeSpan.FromSeconds(15);
            }

        }
        /// <summary>
        /// Name of the project that was open when reconnection began. SelectProject reloads it
        /// after the appliance comes back and then clears it. GotoDisconnected also clears it, so a
        /// full disconnect goes back to the normal project selection.
        /// </summary>
        private string m_reconnectProjectName;
        /// <summary>
        /// True only when the disconnect was a lost connection; the value is handed to the
        /// ReconnectViewModel so the reconnect area can show it.
        /// </summary>
        private bool m_autoReconnect;

        public enum Mode
        {
            Disconnected,
            Offline,
            Connected,
            Reconnecting
        }

        private enum EImageType
        {
            icon,
            gif,
            png
        }

        /// <summary>
        /// Setting the same value twice does nothing. The relay event fires only when Connected is
        /// the old or the new value. For example, Disconnected to Reconnecting raises nothing,
        /// while Connected to Reconnecting and Reconnecting to Connected both raise it.
        /// </summary>
        public Mode State
        {
            get { return m_state; }
            private set
            {
                if (m_state != value)
                {
                    // Computed before m_state is overwritten, because it needs the old value to
                    // detect a transition out of Connected.
                    bool conn = (m_state == Mode.Connected) || (value == Mode.Connected);
                    m_state = value;

                    // The delegate is copied to a local before the null test, so a handler that
                    // detaches between the test and the call cannot cause a null invocation.
                    var ccFn = m_connectionChanged;
                    if (conn && ccFn != null)
                        ccFn(this, EventArgs.Empty);
                }
            }
        }
        private Mode m_state;

        public bool IsDisconnected { get { return State == Mode.Disconnected; } }
        public bool IsOffline { get { return State == Mode.Offline; } }
        public bool IsConnected { get { return State == Mode.Connected; } }
        public bool IsReconnecting { get { return State == Mode.Reconnecting; } }
        #region ConnectionChanged : Intermediary Event
        private EventHandler<EventArgs> m_connectionChanged;
        /// <summary>
        /// Subscribers are stored through EventHandlerUtils.MakeWeak, so the window does not keep
        /// them alive. The lambda given to MakeWeak is how a wrapped handler takes itself off
        /// m_connectionChanged. State and ConnectedHost both raise this event through the backing
        /// field.
        /// </summary>
        public event EventHandler<EventArgs> ConnectionChanged
        {
            // NOTE: Event Is A Relay Support For "State" Backing Field
            add { m_connectionChanged += EventHandlerUtils.MakeWeak( value, (eh) => m_connectionChanged -= eh ); }
            remove {}
        }
        #endregion

        private string m_connectedHost;
        /// <summary>
        /// Unlike State, any change of host raises the connection event, including a change to or
        /// from null.
        /// </summary>
        public string ConnectedHost
        {
            get { return m_connectedHost; }
            private set
            {
                if (m_connectedHost != value)
                {
                    m_connectedHost = value;
                    var ccFn = m_connectionChanged;
                    if (ccFn != null)
                        ccFn(this, EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// One busy overlay is shared by every blocking operation. StartBlocking adds it to
        /// PaneContainer and StopBlocking removes it, and dlg_Closed checks its Blocking flag
        /// before hiding the container.
        /// </summary>
        private readonly BusyControl m_busy = new BusyControl { ShowBackground = false };
        /// <summary>
        /// Read by SetStyle during construction. Because it starts as true, the window opens in the
        /// taller toolbar layout unless something changes it later.
        /// </summary>
        public bool UI50Style = true;
        public bool DontDisplayClassicMessage;
        public bool LeavePanesOpen;
        public bool FatalErrorDisplay;

        /// <summary>
        /// The order matters. AppContainer.configWindow is set first because other code, such as
        /// ToggleFullScreen and the dialog helpers, reaches the window through it. The layout is
        /// created and loaded before the XAML tree, and the style and option setters run after
        /// InitializeComponent because they touch named elements such as menuCtrl and MenuRow.
        /// Directory.CreateDirectory does nothing when the folder already exists.
        /// </summary>
        public ConfigWindow()
        {
            AppContainer.configWindow = this;

            // Create user directory if it doesn't exist
            System.IO.Directory.CreateDirectory(InterfaceControls.Util.GetBaseUserFolder());

            // The layout's View is not attached to the window here; ConfigWindow_Loaded puts it
            // into ViewArea once the window is loaded.
            AppContainer.layout = new PaneManager();
            AppContainer.layout.Load(AppContainer.LAYOUT_PATH);

            InitializeComponent();
            // With the field initialisers, this pushes UI50Style = true, LeavePanesOpen = false
            // and DontDisplayClassicMessage = false into the controls. After this point the Get
            // methods read from menuCtrl, not from the fields.
            SetStyle();
            SetLeavePanesOpenOption();
            SetDontDisplay();

            // this.Content is only available after InitializeComponent, which is why the
            // drag-and-drop helper is created last.
            AppContainer.dragDropManager = new DragDropUtility(this.Content as UIElement);
        }

        /// <summary>
        /// Attaches the pane reservoir and the appliance connection handlers, then restores full
        /// screen and handles any command-line connect. The Disconnected handler is attached here,
        /// so connection events from the appliance reach this window only after it has loaded.
        /// </summary>
        private void ConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Display my pane reservoir.
            ViewArea.Child = AppContainer.layout.View;

            AppContainer.CurAppliance.Connected += CurAppliance_Connected;
            AppContainer.CurAppliance.Disconnected += CurAppliance_Disconnected;

            // Set the content to use the style defined in MainApp.xaml.
            App.SetMainContainerStyle("GradContEffect");

            string isFullscreen;
            // m_fullscreen starts false, so a saved "True" toggles into full screen and a saved
            // "False" leaves the window alone. Boolean.Parse accepts only true or false in any
            // letter case and throws on any other stored text.
            if (AppContainer.layout.LoadProperty("FullScreen", out isFullscreen) && m_fullscreen != Boolean.Parse(isFullscreen))
            {
                ToggleFullScreen();
            }

            // Process command line arguments, if any were given.
            int port;
            // A command-line connect needs at least five arguments, with args[1] parsing as an
            // integer port. With four arguments, or with args[1] set to "abc", no connection is
            // attempted. args[2] is not used here; SelectProject reads it later as the project to
            // open.
            if (null != App.args
                && 3 <= App.args.Length
                && App.args.Length >= 5
                && Int32.TryParse(App.args[1], out port))
            {
                ConnectBar.Connect(App.args[3], App.args[4], App.args[0], port);
            }
            // Title is set after any connect call, so it shows the bare versioned name until a
            // project is loaded.
            Title = GetBaseTitle();
        }


        /// <summary>
        /// Copies the public field into the menu control. From then on GetDontDisplay reads the
        /// control, so changes made through the menu are what callers see.
        /// </summary>
        private void SetDontDisplay()
        {
            menuCtrl.DontDisplayClassicMessage = DontDisplayClassicMessage;
        }

        public bool GetDontDisplay()
        {
            return (menuCtrl.DontDisplayClassicMessage);
        }

        /// <summary>
        /// Chooses one of the two layouts from UI50Style and then tells menuCtrl which style is
        /// active, so the menu and the window row height stay consistent.
        /// </summary>
        private void SetStyle()
        {

            if (UI50Style)
            {
                this.GotoUI50Style();
            }
            else
            {
                this.GotoUIClassicStyle();
            }

            menuCtrl.SetStyle(UI50Style);
        }

        /// <summary>
        /// The taller 89-unit menu row leaves room for the toolbar, which becomes visible.
        /// GotoUIClassicStyle shrinks the row to 64 and collapses the toolbar.
        /// </summary>
        public void GotoUI50Style()
        {
            UI50Style = true;
            MenuRow.Height = new GridLength(89);
            tMgr50ToolBar.Visibility = Visibility.Visible;
        }

        public void GotoUIClassicStyle()
        {
            UI50Style = false;
            MenuRow.Height = new GridLength(64);
            tMgr50ToolBar.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Copies LeavePanesOpen into the menu control; GetLeavePanesOpenOption reads it back from
        /// there.
        /// </summary>
        private void SetLeavePanesOpenOption()
        {
            menuCtrl.LeavePanesOpen = LeavePanesOpen;
        }


        public bool GetLeavePanesOpenOption()
        {
            return (menuCtrl.LeavePanesOpen);
        }

        public FrameworkElement GetViewArea()
        {
            return (this.ViewArea);
        }

        /// <summary>
        /// If the appliance is active and the user refuses to discard edits, UnloadAppliance
        /// returns false and closing is cancelled. Otherwise the full-screen flag and the layout
        /// are saved before the window closes.
        /// </summary>
        private void ConfigWindow_Closing(object sender, CancelEventArgs e)
        {
            if (AppContainer.CurAppliance.IsActive && !UnloadAppliance())
            {
                e.Cancel = true;
                return;
            }

            // bool.ToString writes "True" or "False", which is the form Boolean.Parse reads back
            // in ConfigWindow_Loaded.
            AppContainer.layout.SaveProperty("FullScreen", m_fullscreen.ToString());
            AppContainer.layout.Save();
        }

        /// <summary>
        /// Builds the title from configTitle and the executing assembly version with its last
        /// component removed. For example, a four-part version A.B.C.D becomes "v" followed by
        /// A.B.C.
        /// </summary>
        private string GetBaseTitle()
        {
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            int index = version.LastIndexOf('.');
            // Don't display the revision number.
            if (index != -1)
            {
                version = version.Substring(0, index);
            }

            return configTitle + " v" + version;
        }

        /// <summary>
        /// Handles every connection result. A pending logout takes priority over the result. A
        /// success starts the connected setup. A failure shows a message unless the window is
        /// reconnecting, in which case this handler stays silent.
        /// </summary>
        private void CurAppliance_Connected(object sender, ConnectedEventArgs args)
        {
            // Turn off whatever connect busy control is turned on.
            ConnectBar.StopConnecting();

            // If PendingLogout is set while the state is Disconnected or Offline, neither inner
            // branch runs and, because of the else-if chain, the success branch does not run
            // either.
            if (PendingLogout)
            {
                if (State == Mode.Connected)
                {
                    UnloadAppliance();
                    return;
                }
                else if (State == Mode.Reconnecting)
                {
                    EndReconnect();
                    return;
                }
            }
            else if (args.Result == ConnectionResults.CONNECT_SUCCESS)
            {
                // GotoConnected runs before the handlers below are attached. It starts the device
                // download, and the license and project-selection steps follow from its callback.
                GotoConnected(args.Address, args.Port);

                // The Starting handlers here and the Finished handlers below form pairs: each mode
                // change raises the busy overlay with a message naming the direction of the
                // change, and its completion lowers the overlay again.
                AppContainer.onlineCommandHandler.StartingSetEndpointMode += delegate(object s, EndpointState m)
                {
                    StartBlocking((m == EndpointState.Running) ? "Starting endpoint..." : "Stopping endpoint...");
                };

                AppContainer.onlineCommandHandler.StartingSetProjectMode += delegate(object s, ProjectState m)
                {
                    StartBlocking((m == ProjectState.Started) ? "Starting project..." : "Stopping project...");
                };

                AppContainer.onlineCommandHandler.StartingSetTriggerMode += delegate(object s, TriggerState m)
                {
                    StartBlocking((m == TriggerState.Running) ? "Starting trigger..." : "Stopping trigger...");
                };

                AppContainer.onlineCommandHandler.FinishedSetEndpointMode += delegate(object s)
                {
                    StopBlocking();
                };

                AppContainer.onlineCommandHandler.FinishedSetProjectMode += delegate(object s)
                {
                    StopBlocking();
                };

                AppContainer.onlineCommandHandler.FinishedSetTriggerMode += delegate(object s)
                {
                    StopBlocking();
                };

                // The toolbar buttons are enabled only after a successful connect;
                // CurAppliance_Disconnected disables them again.
                SetTransactionBarActive();
            }
            else if (this.State != Mode.Reconnecting)
            {
                // Clearing App.args makes sure a failed command-line connection does not feed its
                // project argument to a later SelectProject.
                Title = GetBaseTitle();
                App.args = null;

                // A failed login offers to retry with other credentials by passing the same
                // address to ConnectBar.LoginConnect. A version mismatch appends restart
                // instructions to the appliance's message, and any other failure shows that
                // message as it is.
                if (args.Result == ConnectionResults.LOGIN_FAILED)
                {
                    if (AppContainer.ShowMessageBox(
                            "User login failed. Would you like to attempt to login as a different user?",
                            "Login Failed",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question,
                            MessageBoxResult.Yes)
                        == MessageBoxResult.Yes)
                    {
                        ConnectBar.LoginConnect( args.Address );
                    }
                }
                else if (args.Result == ConnectionResults.VERSION_MISMATCH)
                {
                    AppContainer.ShowMessageBox(
                        args.Message + "\nShutdown all instances of the tManager Project Editor and the valreNo Manager.\nRestart the appliance.",
                        "Failed to Connect", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
                else
                {
                    AppContainer.ShowMessageBox(args.Message, "Failed to Connect", MessageBoxButton.OK,
                        MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }

            }
        }

        private void CurAppliance_Loaded(object sender, LoadedEventArgs e)
        {
            GotoOffline();
        }

        /// <summary>
        /// Runs on every disconnect. The transaction toolbar is disabled first, and then the
        /// handler decides between starting a reconnect and a full disconnect.
        /// </summary>
        private void CurAppliance_Disconnected(object sender, DisconnectedEventArgs e)
        {
            SetTransactionBarInactive();

            // Reset first so that a deliberate disconnect always reports AutoReconnect as false;
            // only the lost-connection branch sets it back to true.
            m_autoReconnect = false;

            // If the Appliance lost its connection, just disconnect everything.
            if (e.LostConnection)
            {
                m_autoReconnect = true;
                // Host and Port are read from the appliance before anything is cleared, because
                // GotoReconnecting later wipes the project state.
                m_pendReconnect = new ReconnectParams(AppContainer.CurAppliance.Host, AppContainer.CurAppliance.Port, "Appliance Connection Lost");
                // Reconnect moves State to Reconnecting, so the check below skips
                // GotoDisconnected. That is why the call has to come before the state test.
                Reconnect();
            }

            if (State != Mode.Reconnecting)
            {
                GotoDisconnected();
            }
        }

        private void CurAppliance_Unloaded(object sender, EventArgs e)
        {
            GotoDisconnected();
        }

        #region Attempt Reconnection
        /// <summary>
        /// Does nothing unless parameters are pending. It builds a service bound to this window's
        /// Dispatcher, attaches the completion and abort handlers, and starts it with a zero
        /// initial delay and retry enabled. GotoReconnecting runs only after m_reconnectService is
        /// assigned, because it passes that service to the ReconnectViewModel.
        /// </summary>
        public void Reconnect()
        {
            if (m_pendReconnect.HasValue)
            {
                const bool RetryConnect = true;

                var reconn = m_pendReconnect.Value;

                m_reconnectService = ReconnectionControl.GetReconnectionService(
                    AppContainer.CurAppliance,
                    reconn.Reconnect,
                    Dispatcher,
                    MessageBoxQueryService.NotifyService
                );

                m_reconnectService.ReconnectCompleted += ReconnectionService_ReconnectCompleted;
                m_reconnectService.ReconnectAborted += ReconnectionService_ReconnectAborted;

                m_reconnectService.BeginReconnect(reconn.Address, reconn.Port, TimeSpan.Zero, RetryConnect);

                GotoReconnecting(reconn.Reason);
                // Consuming the parameters here means a later Reconnect call without a new lost
                // connection does nothing.
                m_pendReconnect = null;
            }
        }

        /// <summary>
        /// Detaches both handlers, each guarded by the service's NotNull check, and then drops the
        /// service. State is not changed here; in this window, leaving Reconnecting happens through
        /// GotoConnected or GotoDisconnected.
        /// </summary>
        private void ReconnectionService_ReconnectCompleted(object sender, EventArgs e)
        {
            if (m_reconnectService != null)
            {
                if (m_reconnectService.ReconnectCompletedNotNull())
                    m_reconnectService.ReconnectCompleted -= ReconnectionService_ReconnectCompleted;
                if (m_reconnectService.ReconnectAbortedNotNull())
                    m_reconnectService.ReconnectAborted -= ReconnectionService_ReconnectAborted;
            }

            m_reconnectService = null;
        }

        /// <summary>
        /// A given-up reconnection detaches from the service, falls back to a full disconnect
        /// (which also hides the reconnect area and forgets the pending project name), and releases
        /// the service.
        /// </summary>
        private void ReconnectionService_ReconnectAborted(object sender, EventArgs e)
        {
            m_reconnectService.ReconnectCompleted -= ReconnectionService_ReconnectCompleted;
            m_reconnectService.ReconnectAborted -= ReconnectionService_ReconnectAborted;

            GotoDisconnected();
            m_reconnectService = null;
        }

        /// <summary>
        /// Relays a stop request to the running service. CurAppliance_Connected uses it when a
        /// logout is pending during reconnection.
        /// </summary>
        public void EndReconnect()
        {
            m_reconnectService.EndReconnect();
        }
        #endregion

        #region GotoState : Auto UI Change
        /// <summary>
        /// Enters Reconnecting and clears the same project UI that GotoDisconnected clears, with
        /// two differences: the open project's name is kept for reloading, and the reconnect area
        /// is shown instead of hidden.
        /// </summary>
        private void GotoReconnecting( string reason )
        {
            // Set first so that CurAppliance_Disconnected, which checks State right after calling
            // Reconnect, sees Reconnecting.
            State = Mode.Reconnecting;

            // Store Pending ReconnectProject
            if (AppContainer.Project != null)
                m_reconnectProjectName = AppContainer.Project.Name;
            else
                m_reconnectProjectName = "";

            // Clear/Hide Old/Stale Project Info
            StopBlocking();
            // Resets the busy overlay and the connect bar, so no blocking message or stale
            // connection display remains during the reconnect.
            ConnectBar.Disconnect();

            // The menu goes into its closed mode and the JavaVisibility flag is collapsed until
            // LicenseAgreementCompleted sets it again after the next connect.
            menuCtrl.GotoCloseMode();
            m_javaVisibility = Visibility.Collapsed;

            // Close Project Panes
            foreach (var child in PaneContainer.Children)
            {
                // Only ViewPane children are closed; the busy control and any other elements in
                // PaneContainer are left alone here.
                var pane = child as ViewPane;
                if (pane != null)
                    pane.Close();
            }

            AppContainer.ClearProject();
            Title = GetBaseTitle();
            
            // CloseProject runs after ClearProject and before the certificate manager view model
            // is reset, so no layout is saved for the project being dropped.
            AppContainer.layout.CloseProject( true ); // Make UI Forget Project So It Doesn't Save Layout
            CertManagerVM.ClearInstance();

            // Show Reconnection Area
            var content = new ReconnectViewModel(m_reconnectService) { Reason = reason, AutoReconnect = m_autoReconnect };
            // The view model receives the live reconnection service, the reason text and the
            // auto-reconnect flag, and is shown in the reconnect area.
            ReconnectControl.Content = content;
            ReconnectArea.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets State to Offline and then throws NotImplementedException, so this method never
        /// returns normally.
        /// </summary>
        private void GotoOffline()
        {
            State = Mode.Offline;
            throw new NotImplementedException("Offline edits are not supported.");
        }

        /// <summary>
        /// Returns the UI to its empty state: overlay and connect bar reset, project panes closed,
        /// project cleared, title restored, layout forgotten and reconnect area hidden.
        /// </summary>
        private void GotoDisconnected()
        {
            State = Mode.Disconnected;
            // Clear/Hide Old/Stale Project Info
            StopBlocking();
            ConnectBar.Disconnect();

            menuCtrl.GotoCloseMode();
            m_javaVisibility = Visibility.Collapsed;

            // Close Project Panes
            foreach (var child in PaneContainer.Children)
            {
                var pane = child as ViewPane;
                if (pane != null)
                    pane.Close();
            }

            AppContainer.ClearProject();
            // Unlike GotoReconnecting, this forgets the remembered project, so the next connect
            // goes through normal project selection.
            m_reconnectProjectName = "";
            Title = GetBaseTitle();
            
            AppContainer.layout.CloseProject( true ); // Make UI Forget Project So It Doesn't Save Layout
            CertManagerVM.ClearInstance();

            // Hide Reconnection Area
            ReconnectControl.Content = null;
            ReconnectArea.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Enters Connected, hides any reconnect area, wires the appliance into license activation
        /// and error reporting, and starts downloading all devices. The address and port are passed
        /// through to DownloadAllDevsCallback, which runs on this window's Dispatcher.
        /// </summary>
        private void GotoConnected(string addr, int port)
        {
            State = Mode.Connected;

            // Hide Reconnection Area
            ReconnectControl.Content = null;
            ReconnectArea.Visibility = Visibility.Collapsed;

            // perform setup associated with connecting 
            AppContainer.LicenseActivation.CurAppliance = AppContainer.CurAppliance;
            // Online command handler errors are shown in a simple message box by
            // HandleOnlineCommandHandlerError.
            AppContainer.CurAppliance.OnlineHandler.ErrorHandler += HandleOnlineCommandHandlerError;
            ConnectBar.Connect();
            ConnectBar.StartDownloading();
            AppContainer.onlineCommandHandler.CreateAllTagLists();

            // The rest of the connect sequence continues only from DownloadAllDevsCallback, so
            // project selection waits until the device download has finished.
            AppContainer.onlineCommandHandler.DownloadAllDevices(AppContainer.configWindow.Dispatcher,
                DownloadAllDevsCallback, addr, port);
        }

        /// <summary>
        /// Runs after the device download. It saves the address and port as a known connection,
        /// ends the download indicator, switches the menu to online mode, and starts the license
        /// agreement process, which calls LicenseAgreementCompleted.
        /// </summary>
        private void DownloadAllDevsCallback(string addr, int port)
        {
            ConnectBar.SaveConnection(addr, port);
            ConnectBar.StopDownloading();
            menuCtrl.GotoOnlineMode();

            // The context argument is null, so the contextObj that reaches
            // LicenseAgreementCompleted, and is passed on to SelectProject, comes from the
            // manager.
            var agreementManager = new LicenseAgreementManager(AppContainer.configWindow, (SELLELIN.valreNo.EditModel.Config)AppContainer.Config,
                AppContainer.CurAppliance.EditHandler, AppContainer.commClient, AppContainer.CurAppliance.licenseInfo,
                OpenDialog, LicenseAgreementCompleted, null);

            agreementManager.HandleLicenseAgreements();
        }

        /// <summary>
        /// Declined agreements disconnect the appliance. Accepted ones update the JavaVisibility
        /// flag and then either go straight to project selection, for an unlimited license, or show
        /// the expiration warning, whose Closed handler makes the same choice.
        /// </summary>
        private void LicenseAgreementCompleted(bool agreementsAcknowledged, object contextObj)
        {
            if (agreementsAcknowledged)
            {
                SetJavaIconVisibility();
                if (!AppContainer.CurAppliance.IsLicenseUnlimited())
                {
                    ShowLicenseExpirationWarning(contextObj);
                }
                else
                {
                    SelectProject(contextObj);
                }
            }
            else
            {
                AppContainer.CurAppliance.Disconnect();
            }
        }

        /// <summary>
        /// Configures the warning dialog for one of three cases, checked in this order: halted
        /// transactions, an expiration text of exactly "Expired", and otherwise an upcoming expiry
        /// date. Red is used for the first two and yellow for the notify style.
        /// </summary>
        private void ShowLicenseExpirationWarning(object contextObj2)
        {
            WarningDlg warningDlg = new WarningDlg(AppContainer.configWindow, AppContainer.Config,
                AppContainer.CurAppliance.EditHandler);

            // contextObj2 carries the caller's context through the dialog, so
            // LicenseExpiredDialog_Closed can pass it to SelectProject.
            warningDlg.contextObj2 = contextObj2;

            warningDlg.SetTextFont(3, 10);
            string textContact = "Contact www.vendor-support.example for assistance in obtaining a license";
            // The halted check comes first, so a license that is both halted and marked "Expired"
            // gets the halted message.
            if (AppContainer.CurAppliance.LicensedModuleTransactionsHalted)
            {
                warningDlg.contextObj = "License expired and appliance halted warning @ ";
                warningDlg.SetBackgroundColor(System.Windows.Media.Brushes.Red);
                warningDlg.SetWarningText("Your appliance license has expired.",
                                          "Your appliance transactions have halted!",
                                          textContact);
            }
            else if (AppContainer.CurAppliance.LicenseExpirationText == "Expired")
            {
                // The contextObj strings end in "@ " because LicenseExpiredDialog_Closed appends a
                // timestamp to them when the user accepts.
                warningDlg.contextObj = "License expired warning @ ";
                warningDlg.SetBackgroundColor(System.Windows.Media.Brushes.Red);
                warningDlg.SetWarningText("Your appliance license has expired.",
                                          "Your appliance transactions will halt on the next appliance restart.",
                                          textContact);
            }
            else
            {
                // For example, an expiration text of "June 3" gives the dialog the context
                // "License expires on June 3 warning @ " and a yellow notification with an empty
                // second line.
                warningDlg.SetWarningStyleToNotify();
                warningDlg.contextObj = "License expires on " + AppContainer.CurAppliance.LicenseExpirationText + " warning @ ";
                warningDlg.SetBackgroundColor(System.Windows.Media.Brushes.Yellow);
                warningDlg.SetWarningText("Your appliance license expires on " + AppContainer.CurAppliance.LicenseExpirationText + ".",
                                          "",
                                          textContact);

            }

            // OpenDialog returns the hosting pane, so the Closed handler can be attached after the
            // dialog is shown.
            ViewPane licenseExpiredDialog = AppContainer.configWindow.OpenDialog("License Expiration Warning", warningDlg);
            licenseExpiredDialog.Closed += LicenseExpiredDialog_Closed;
        }

        /// <summary>
        /// Reads the decision back from the WarningDlg inside the closed pane. Accepting sends a
        /// one-entry AcceptLicensesCommand and continues to project selection; declining
        /// disconnects. If the pane's content is not a WarningDlg, nothing happens.
        /// </summary>
        private void LicenseExpiredDialog_Closed(Object sender, RoutedEventArgs e)
        {
            WarningDlg warningDlg = (sender as ViewPane).Content as WarningDlg;
            if (warningDlg != null)
            {
                if (warningDlg.accept)
                {
                    // The single entry is the case prefix followed by DateTime.Now in the current
                    // culture's default format, giving for example "License expired warning @ "
                    // plus the local date and time.
                    AcceptLicensesCommand cmd = new AcceptLicensesCommand(new List<string>() { (warningDlg.contextObj as string) + DateTime.Now.ToString() });
                    AppContainer.CurAppliance.Comm.SendCommand(cmd);
                    SelectProject(warningDlg.contextObj2);
                }
                else
                {
                    AppContainer.CurAppliance.Disconnect();
                }
            }
        }


        /// <summary>
        /// The error type is not used; only the message text is shown.
        /// </summary>
        private void HandleOnlineCommandHandlerError(OnlineCommandHandler.ErrorType errorType, String message)
        {
            AppContainer.ShowMessageBox(message, "Error");
        }
        #endregion

        #region JavaVisibility
        /// <summary>
        /// Sets the backing field from the connected appliance's license info. The property below
        /// has no change notification, so anything reading JavaVisibility sees the new value only
        /// when it reads it again.
        /// </summary>
        public void SetJavaIconVisibility()
        {
            if (AppContainer.CurAppliance.licenseInfo.UsesJava())
            {
                m_javaVisibility = Visibility.Visible;
            }
            else
            {
                m_javaVisibility = Visibility.Collapsed;
            }
        }
        private Visibility m_javaVisibility = Visibility.Collapsed;
        public Visibility JavaVisibility
        {
            get { return m_javaVisibility; }
        }
        #endregion

        #region Busy Control

        /// <summary>
        /// True while a top-level dialog from OpenDialog is open. OpenDialog routes further dialogs
        /// to the nested path while it is set, and StopBlocking keeps PaneContainer visible while
        /// it is set.
        /// </summary>
        public bool ShowingDialog
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts the overlay message and makes sure the shared container is visible. The Contains
        /// check matters because a WPF element that already has a parent cannot be added again, so
        /// a second StartBlocking before StopBlocking only updates the message.
        /// </summary>
        public void StartBlocking(string message)
        {
            m_busy.StartBlocking(message);

            PaneContainer.Visibility = Visibility.Visible;
            if (!PaneContainer.Children.Contains(m_busy))
                PaneContainer.Children.Add(m_busy);
        }

        public void UpdateBlockingMessage(string message)
        {
            m_busy.UpdateBlockingMessage(message);
        }

        /// <summary>
        /// Stops the overlay and removes it. The container is hidden only when no dialog is open,
        /// so stopping a busy state under a dialog leaves the dialog visible.
        /// </summary>
        public void StopBlocking()
        {
            m_busy.StopBlocking();
            m_busy.HideProgressBar();

            if( !ShowingDialog )
                PaneContainer.Visibility = Visibility.Hidden;
            PaneContainer.Children.Remove(m_busy);
        }

        /// <summary>
        /// The value is reset to zero before the bar is shown, so a new operation never starts from
        /// the last operation's progress.
        /// </summary>
        public void ShowBusyProgressBar()
        {
            m_busy.SetProgressBarValue(0);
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

        public ProgressBar GetBusyProgressBar()
        {
            return m_busy.GetProgressBar();
        }

        /// <summary>
        /// Prepares the bar for a count of steps; each UpdateProgressBar call then adds one. For
        /// example, maxValue 4 followed by four updates fills the bar.
        /// </summary>
        public void InitProgressBar(double maxValue)
        {
            ProgressBar bar = m_busy.GetProgressBar();
            bar.Maximum = maxValue;
            bar.Value = 0;
        }

        public void UpdateProgressBar()
        {
            ProgressBar bar = m_busy.GetProgressBar();
            // ProgressBar coerces Value into its range, so calls beyond Maximum leave the bar
            // full.
            bar.Value++;
        }

        #endregion

        #region Set Project Management

        // Requests user for permission to close appliance and returns cancel if
        // the user cancels leaving the appliance running.
        public bool UnloadAppliance()
        {
            // Returns false without closing anything when the user cancels the discard prompt;
            // otherwise the appliance is closed and the caller may go on.
            if (!HandleCurrentEdits())
                return false;
            AppContainer.CurAppliance.Close();

            return true;
        }

        // Performs requisite logic to decide what to do with current edits. Returns false if
        // edits cannot be discarded for some reason, true otherwise.
        public bool HandleCurrentEdits()
        {
            // NOTE: Focus light leak causes disconnect button to alias command execution...
            //       NEED TO FIX COOPERATION OF BUTTONS W/ FOCUS

            // Hacky Workaround: Move Select Focus To Disconnect Which Causes Underlying Tabs To Lose Focus
            ConnectBar.disconnect.Focus();

            // If we've made edits that we haven't saved, we need to inform the user that if he
            // continues, these edits may be lost, and we need to get ok to continue
            if (AppContainer.m_edits.Any())
            {
                // The list is copied up front because the existing comment below explains that
                // cancelling removes entries from m_edits while the loop runs.
                IList<EditContent> contentToClose = new List<EditContent>(AppContainer.m_edits);

                // The loop stops at the first edit that reports changes, since one changed edit is
                // enough to require the prompt.
                bool anyChangesMade = false;
                foreach (EditContent content in contentToClose)
                {
                    if( content.AnyChangesMade() )
                    {
                        anyChangesMade = true;
                        break;
                    }
                }
 
                // Defaults to OK, so when no edit has changes all open edits are cancelled
                // silently. The prompt's default button is Cancel, so pressing Enter keeps the
                // edits.
                var res = MessageBoxResult.OK;
                if( anyChangesMade )
                {
                    res = AppContainer.ShowMessageBox("One or more edits are currently in progress. " +
                                    "Closing panes will cause changes to be discarded. " +
                                    "Would you like to continue?", "Discarding Changes",
                                    MessageBoxButton.OKCancel,
                                MessageBoxImage.Exclamation, MessageBoxResult.Cancel);
                }

                if (res == MessageBoxResult.OK)
                {
                    // This seems weird. information from edit content is actually removed from m_edits
                    // when the pane closes, so we need to keep a copy and iterate over the copy to properly cancel our changes
                    foreach (EditContent toClose in contentToClose)
                        toClose.CancelChanges();
                }
                else
                {
                    // Returning false leaves every edit open and tells callers such as
                    // UnloadAppliance and the project commands to abort.
                    return false;
                }
            }
            // Also reached when m_edits is empty, so with no open edits the method simply returns
            // true.
            return true;
        }
        #endregion

        #region valreNo Files menu

        void FullScreenCmdExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
           ToggleFullScreen();
        }

        /// <summary>
        /// Switches between full screen and the saved window settings. It works on
        /// AppContainer.configWindow, which the constructor sets to this window, so two calls in a
        /// row restore the original style, state, background and resize mode.
        /// </summary>
        public void ToggleFullScreen()
        {
                ConfigWindow mainWnd = AppContainer.configWindow;

                // Entering full screen saves the four settings first, then maximises the window,
                // removes its chrome and background and blocks resizing.
                if (m_fullscreen == false)
                {
                    m_oldStyle = mainWnd.WindowStyle;
                    m_oldState = mainWnd.WindowState;
                    m_oldBackground = mainWnd.Background;
                    m_oldResize = mainWnd.ResizeMode;

                    mainWnd.WindowState = System.Windows.WindowState.Maximized;
                    mainWnd.WindowStyle = System.Windows.WindowStyle.None;
                    mainWnd.Background = null;
                    mainWnd.ResizeMode = ResizeMode.NoResize;

                    m_fullscreen = true;
                }
                else // m_fullscreen == true
                {
                    mainWnd.Background = m_oldBackground;
                    mainWnd.WindowStyle = m_oldStyle;
                    mainWnd.WindowState = m_oldState;
                    mainWnd.ResizeMode = m_oldResize;

                    m_fullscreen = false;
                }
        }
        #endregion


        #region Help menu

        /// <summary>
        /// Opens the overview help topic whatever the connection state. A log entry naming the page
        /// is sent only while the appliance is connected.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If only one page, show it, otherwise pull up contents page so they
            // can see all their options.
            Help.ShowContextHelp(this, SELLELIN.HelpInterface.ContextIDs.ATM_Overview);

            // Log message to appliance
            if (AppContainer.CurAppliance.IsConnected)
            {
                string message = "Help Page: eATM tManager Overview, accessed from ATM Overview";
                // The command is tagged with the current ConfigVersion and executed with no
                // callback or context, so its result is not observed here.
                LogMessageEditCommand msgCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, message);
                AppContainer.CurAppliance.EditHandler.ExecuteCommand(msgCmd, null, this.Dispatcher, null);
            }
        }

        #endregion

        #region Project menu

        /// <summary>
        /// Decides which project to open after a connect. A project named on the command line wins.
        /// If there is none, the user is asked to choose. Otherwise the project that was open
        /// before a reconnect is reopened and forgotten.
        /// </summary>
        private void SelectProject(object obj)
        {
            // ComputerName becomes the description in ProjectSelectInfo, and LoadProject puts it
            // into the window title and the layout key.
            string desc = AppContainer.CurAppliance.ComputerName;

            // Process command line arguments, if any were given.
            if (App.args != null && App.args.Length >= 3)
            {
                // Only the command-line path reads args[2]. The Length check here is weaker than
                // the one in ConfigWindow_Loaded, so a three-argument command line still names a
                // project.
                LoadProject(App.args[2], new ProjectSelectInfo(desc, false, ProjectType.BF_ONLINE));
            }
            else if (string.IsNullOrEmpty(m_reconnectProjectName))
            {
                // This overload passes disconnect as true, so cancelling the selector or lacking
                // all access unloads the appliance.
                SelectProject(this, desc, false, ProjectType.BF_ONLINE);
            }
            else
            {
                LoadProject(m_reconnectProjectName, new ProjectSelectInfo(desc, false, ProjectType.BF_ONLINE));
                m_reconnectProjectName = "";
            }

            // Cleared on every path, so command-line arguments influence only the first project
            // selection.
            App.args = null;
        }

        /// <summary>
        /// Event-style entry point that always asks for a disconnect when no project can be chosen.
        /// </summary>
        public void SelectProject(object sender, String host, bool copyLayout, ProjectType layoutType)
        {
            SelectProject(host, copyLayout, layoutType, true);
        }


        /// <summary>
        /// With exactly one project it loads that project directly; LoadProject still checks the
        /// open permission. With zero or several projects it shows the selector, but only if the
        /// user can open at least one project or has the appliance EDIT permission.
        /// </summary>
        public void SelectProject(String host, bool copyLayout, ProjectType layoutType, bool disconnect)
        {
            if (AppContainer.Config.Projects.Count == 1)
            {
                var projectName = AppContainer.Config.Projects[0].Name;
                LoadProject( projectName, new ProjectSelectInfo(host, copyLayout, layoutType) );
            }
            else
            {
                // The selector gets every project name, including ones the user cannot open;
                // LoadProject rejects those later.
                List<string> projectNames = new List<string>();
                // Becomes true if any single project grants OPEN. For example, three projects
                // where only one is openable still show the selector.
                bool isActive = false;

                foreach (Project p in AppContainer.Config.Projects)
                {
                    projectNames.Add(p.Name);

                    if (AppContainer.CheckPermission(p.Name, ProjectPermission.OPEN))
                    {
                        isActive = true;
                    }
                }

                if( isActive || AppContainer.CurAppliance.UserPermissions.CheckPermission(AppContainer.CurAppliance.Username,Permission.EDIT.Name))
                {
                    ProjectSelector dialog = new ProjectSelector();
                    dialog.ChangesAccepted += ProjectSelected;
                    dialog.ChangesCanceled += NoProjectSelected;
                    dialog.SetProjects(projectNames);
                    // The Tag carries the host, layout choice and disconnect flag to
                    // ProjectSelected or NoProjectSelected.
                    dialog.Tag = new ProjectSelectInfo(host, copyLayout, layoutType) { Disconnect = disconnect };
                    OpenDialog("Select Project", dialog);
                }
                else
                {
                    AppContainer.ShowMessageBox("You do not have access to any projects on this appliance. Contact your administrator about getting privileges for viewing projects.", "No Projects Accessable",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                    // With disconnect false, as SwitchProject uses it, the message is shown but
                    // the connection and current project stay.
                    if (disconnect)
                    {
                        UnloadAppliance();
                    }
                }
            }
        }

        /// <summary>
        /// Context passed from project selection to LoadProject. description is the host text shown
        /// in the title; copyLayout chooses between copying and opening the layout; Disconnect says
        /// whether cancelling may unload the appliance.
        /// </summary>
        public class ProjectSelectInfo
        {
            public bool Disconnect { get; set; }

            public bool copyLayout;
            public string description;
            public ProjectType projectType;

            public ProjectSelectInfo(String desc, bool copyLayout, ProjectType projectType)
            {
                this.description = desc;
                this.copyLayout = copyLayout;
                this.projectType = projectType;
                // Defaults to true; SelectProject overrides it through an object initialiser when
                // called with disconnect false.
                Disconnect = true;
            }
        }

        /// <summary>
        /// Unloads only when no project is loaded and the request allowed disconnecting. Cancelling
        /// a project switch therefore keeps the current project and connection.
        /// </summary>
        private void NoProjectSelected(Object sender, RoutedEventArgs e)
        {
            ProjectSelectInfo info = (sender as ProjectSelector).Tag as ProjectSelectInfo;

            if (AppContainer.Project == null && info.Disconnect)
                UnloadAppliance();
        }

        /// <summary>
        /// The current project is cleared before the chosen one is loaded.
        /// </summary>
        private void ProjectSelected(Object sender, RoutedEventArgs e)
        {
            ProjectSelector selector = sender as ProjectSelector;
            ProjectSelectInfo info = selector.Tag as ProjectSelectInfo;

            string projectName = selector.SelectedProject;

            AppContainer.ClearProject();
            LoadProject(projectName, info);
        }

        /// <summary>
        /// Checks permission, looks up the project, loads it, queries live status when connected,
        /// activates it, refreshes license info, sets the title, opens its layout, updates the
        /// connect bar and menu, starts slow status updates, and may check for leftover locks.
        /// </summary>
        public void LoadProject(string projectName, ProjectSelectInfo info)
        {
            // This check comes before the null test, and a denial unloads the appliance as well as
            // showing the message.
            if (!AppContainer.CheckPermission(projectName, ProjectPermission.OPEN))
            {
                AppContainer.ShowMessageBox("You do not have permission to view this project.", "No Access",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                UnloadAppliance();

                return;
            }

            if (projectName == null)
                return;

            // An unknown name returns silently, without a message and without unloading.
            Project project;
            if (!(AppContainer.Config.Projects.TryGetValue(projectName, out project)))
                return;

            AppContainer.LoadProject(project);

            // Both status requests complete on this window's Dispatcher; the appliance status goes
            // to ApplianceStatusCallback.
            if (AppContainer.CurAppliance.IsConnected)
            {
                // Get current appliance state
                AppContainer.onlineCommandHandler.GetApplianceStatus(new OnlineCommandHandler.ApplianceStatusCallback(ApplianceStatusCallback), AppContainer.configWindow.Dispatcher);

                // Get project state
                AppContainer.onlineCommandHandler.GetProjectStatus(AppContainer.Project.Name, AppContainer.configWindow.Dispatcher);
            }

            // Set the project active.
            AppContainer.Config.SetActiveProject(project.Name);

            //license agreement complete callback will notify the user if a license is expiring

            // Load license info from license server
            AppContainer.LicenseActivation.GetLicenseInfoImmediate(AppContainer.CurAppliance.DeviceDetails.ProductCode);

            // Anything from the first colon onward is dropped from the description. For example,
            // "box1:2" becomes "box1" and "box1" is unchanged. The result is combined with the
            // appliance host and the project's string form into a key such as "box1 (hostname) \"
            // followed by the project.
            String desc = info.description;
            String[] split = desc.Split(':');

            if (split.Length > 1)
            {
                desc = split[0];
            }
            string projDesc = desc + " (" + AppContainer.CurAppliance.Host + ") \\" + project;

            // Set the name the configTool uses in its xml files
            InterfaceControls.Util.AppliancewName = desc;

            // The same key that names the layout is shown after the base title, separated by a
            // colon.
            Title = GetBaseTitle() + ":" + projDesc;

            // If opening or copying the layout throws a SystemException, the pages are reset and
            // the same call is tried once more. A second failure propagates.
            try
            {
                if (info.copyLayout)
                    AppContainer.layout.CopyProject(projDesc, info.projectType);
                else
                    AppContainer.layout.OpenProject(projDesc, info.projectType);
            }
            catch (System.SystemException)
            {
                // If something in the layout configuration gets messed up, handle gracefully.
                AppContainer.layout.DoResetPages();
                if (info.copyLayout)
                    AppContainer.layout.CopyProject(projDesc, info.projectType);
                else
                    AppContainer.layout.OpenProject(projDesc, info.projectType);
            }

            ConnectBar.LoadProject();
            menuCtrl.ProjectLoaded();

            // Slow updates are started for the project loaded into AppContainer above, on this
            // window's Dispatcher.
            AppContainer.onlineCommandHandler.StartSlowProjectUpdate(AppContainer.Project, this.Dispatcher);

            // no need to send this if theres only 1
            if( AppContainer.CurAppliance.IsConnected && !Win32.IsWindowPresent(Title, desc, null, new string[] { "valreNo Manager", configTitle }) )
            {
                // send a message to the config manager saying that the project has been loaded
                ListLocksCommand cmd = new ListLocksCommand(AppContainer.UserName);
                // The lock query runs only when connected and when Win32.IsWindowPresent returns
                // false for this title, the description and the two window names given. The reply
                // goes to ListLocksComplete on this Dispatcher.
                AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, new CommCallback(ListLocksComplete), this.Dispatcher);
            }
        }


        /// <summary>
        /// Stores the appliance mode reported by the status query started in LoadProject.
        /// </summary>
        private void ApplianceStatusCallback(Config.Mode state)
        {
            AppContainer.CurAppliance.Mode = state;
        }

        /// <summary>
        /// Acts only on a ListLocksResponse whose status is ListedLocks and which lists at least
        /// one lock. It tells the user and then opens the unlock pane preloaded with those locks.
        /// </summary>
        private void ListLocksComplete(CommandResponse resp, Object contextObj)
        {
            // Lock listings are only acted on when the status is ListedLocks and the locks list is not
            // empty.
            if (resp.Status == CommandResponse.CommandStatus.ListedLocks && resp is ListLocksResponse)
            {
                ListLocksResponse llresp = resp as ListLocksResponse;
                if (llresp.Locks.Count > 0)
                {
                    AppContainer.ShowMessageBox(
                        "You currently have one or more objects locked on the connected appliance.\n" +
                        "This may have resulted from an ungraceful shutdown of the Config Tool.\n" +
                        "You will now be given the opportunity to clear any or all of these locks.",
                        "Information");
                    // The unlock pane's content is used only if it is a ClearLocks; it is given
                    // the appliance channel before the locks are loaded.
                    ClearLocks unlock = AppContainer.layout.OpenUnlockObjectsPane().Content as ClearLocks;
                    if (unlock != null)
                    {
                        unlock.Comm = AppContainer.CurAppliance.Comm;

                        unlock.LoadLocks(llresp.Locks);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a flag that dlg_Closed clears, so it stays set only until the current top-level
        /// dialog closes.
        /// </summary>
        public void SetFatalErrorDisplay()
        {
            FatalErrorDisplay = true;
        }
        #endregion

        #region Dialog Management

        // The title of the dialog. The content of the dialog.
        public ViewPane OpenDialog(string title, FrameworkElement content)
        {
            // Wraps the content in a new pane and lets IPaneContent content know its host. The
            // pane is returned so callers can attach their own Closing or Closed handlers.
            ViewPane dialog = new ViewPane();
            dialog.Title = title;
            dialog.Content = content;

            var ipcContent = content as IPaneContent;
            if (ipcContent != null)
                ipcContent.Host = dialog;

            OpenDialog(dialog);

            return (dialog);
        }

        /// <summary>
        /// A top-level dialog gets a fixed, centred, non-serialised pane over a faded modal
        /// background, with close handlers and remembered keyboard focus. If a dialog is already
        /// showing, the new one goes to OpenNestedDialog instead, without its own background or
        /// focus restore.
        /// </summary>
        public void OpenDialog(ViewPane dlg)
        {
            if (ShowingDialog)
            {
                OpenNestedDialog(dlg, false);
                return;
            }

            // Set before the pane is added so that a dialog opened during this call becomes
            // nested.
            ShowingDialog = true;

            // Serialize = false keeps dialogs out of the saved layout; zero offsets with centred
            // alignment place the dialog in the middle of the container.
            dlg.Serialize = false;
            dlg.HorizontalAlignment = HorizontalAlignment.Center;
            dlg.VerticalAlignment = VerticalAlignment.Center;
            dlg.XOffset = 0;
            dlg.YOffset = 0;
            dlg.Layer = 0;
            dlg.Opacity = 1;
            dlg.CanResize = false;
            dlg.CanMove = false;
            dlg.AllowScale = false;
            dlg.AllowRollUp = false;

            dlg.Active = true;
            // Both the background and the container are made visible because StopBlocking and
            // dlg_Closed may have hidden the container.
            ModalBackground.Visibility = Visibility.Visible;
            PaneContainer.Visibility = Visibility.Visible;

            // Start a fade out animation to 60% on the background.
            Storyboard s = this.FindResource("FadeInTo60") as Storyboard;
            // FindResource throws if the storyboard resource is missing, so the resource must
            // exist in this window's resources.
            s.Begin(ModalBackground);

            PaneContainer.Children.Add(dlg);

            // dlg_Closing starts the fade-out and dlg_Closed resets the dialog state; both
            // handlers detach themselves when they run.
            dlg.Closing += dlg_Closing;
            dlg.Closed += dlg_Closed;
            // The focused element is saved before the dialog takes focus, so dlg_Closed can give
            // focus back.
            m_focused = Keyboard.FocusedElement;
            dlg.Focus();
        }

        // The title of the dialog. The content of the dialog.
        public ViewPane OpenNestedDialog(FrameworkElement content, string title, bool resize)
        {
            // Same wrapping as the top-level overload, but the pane is opened as a nested dialog
            // with the caller's resize choice.
            ViewPane dialog = new ViewPane();
            dialog.Title = title;
            dialog.Content = content;

            IPaneContent ipcContent = content as IPaneContent;
            if (ipcContent != null)
                ipcContent.Host = dialog;

            OpenNestedDialog(dialog, resize);

            return (dialog);
        }

        /// <summary>
        /// Uses the same centred, non-serialised set-up as OpenDialog but attaches no close
        /// handlers. Closing a nested dialog therefore leaves ShowingDialog and the modal
        /// background unchanged.
        /// </summary>
        public void OpenNestedDialog(ViewPane dlg, bool resize)
        {
            dlg.Serialize = false;

            dlg.HorizontalAlignment = HorizontalAlignment.Center;
            dlg.VerticalAlignment = VerticalAlignment.Center;
            dlg.XOffset = 0;
            dlg.YOffset = 0;
            dlg.Layer = 0;
            dlg.Opacity = 1;
            // Only nested dialogs may be resizable; top-level dialogs are fixed.
            dlg.CanResize = resize;
            dlg.CanMove = false;
            dlg.AllowScale = false;
            dlg.AllowRollUp = false;

            dlg.Active = true;

            PaneContainer.Children.Add(dlg);
            dlg.Focus();
        }

        /// <summary>
        /// Detaches itself and fades the modal background out while the pane closes.
        /// </summary>
        private void dlg_Closing(Object sender, RoutedEventArgs e)
        {
            (sender as ViewPane).Closing -= dlg_Closing;

            // Start a fade out animation.
            Storyboard s = this.FindResource("FadeOut") as Storyboard;
            s.Begin(ModalBackground);
        }

        /// <summary>
        /// Ends the top-level dialog. The modal background is hidden, but the container stays
        /// visible while the busy overlay is blocking. Focus returns to the element saved in
        /// OpenDialog, and the fatal-error flag is cleared.
        /// </summary>
        private void dlg_Closed(Object sender, RoutedEventArgs e)
        {
            (sender as ViewPane).Closed -= dlg_Closed;
            ShowingDialog = false;

            ModalBackground.Visibility = Visibility.Hidden;

            // Mirrors StopBlocking: whichever of the two finishes last hides the shared container.
            if(!m_busy.Blocking)
                PaneContainer.Visibility = Visibility.Hidden;

            // Need to reset focus. The focus is lost when I call the animation above.
            Keyboard.Focus(m_focused);
            // Cleared after use so the window does not keep a reference to a control that may be
            // removed later.
            m_focused = null;
            FatalErrorDisplay = false;
        }
        #endregion

        #region Create New Project Items

        /// <summary>
        /// A missing or empty parameter creates a new project and opens it. Otherwise the text
        /// before the first colon names what to create, and any further parts are arguments for
        /// that case.
        /// </summary>
        private void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string text = e.Parameter as string;
            if( string.IsNullOrEmpty( text ) )
            {
                CreateNewProject( ConnectToNewProject, false );
                return;
            }

           // For example, "MessagePath:X" splits into "MessagePath" and "X"; a parameter without a
           // colon gives a single element.
           string[] paramText = text.Split(new char[] { ':' });
           switch(paramText[0])
           {
               // Each adapter case follows the same pattern: stop if the adapter limit is reached,
               // stop if the matching license check fails, and otherwise open a new adapter pane.
               // The true argument goes to every license check.
               case "OracleAdapter":
                    if(AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsOracleLicensed(true))
                        return;
                   AppContainer.layout.OpenNewOracleAdapterPane();
                   break;
                case "MsSqlAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsMSSQLLicensed(true))
                        return;
                   AppContainer.layout.OpenNewMSSQLAdapterPane();
                   break;
                case "MySqlAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsMySQLLicensed(true))
                       return;

                   AppContainer.layout.OpenNewMySQLAdapterPane();

                   break;
               case "PostgreSqlAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsPostgreSqlLicensed(true))
                       return;

                   AppContainer.layout.OpenNewPostgreSqlAdapterPane();
                   break;
                case "iDB2Adapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsiDB2Licensed(true))
                        return;
                   AppContainer.layout.OpenNewiDB2AdapterPane();
                   break;
                case "zDB2Adapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IszDB2Licensed(true))
                        return;
                   AppContainer.layout.OpenNewzDB2AdapterPane();
                   break;
               case "DB2Adapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsDB2Licensed(true))
                        return;
                   AppContainer.layout.OpenNewDB2AdapterPane();
                   break;
               case "CouchDBAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsCouchDBLicensed(true))
                        return;
                   AppContainer.layout.OpenNewCouchDBAdapterPane();
                   break;
               case "MongoDBAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsMongoDBLicensed(true))
                        return;
                   AppContainer.layout.OpenNewMongoDBAdapterPane();
                   break;
               case "JmsAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsJMSLicensed(true))
                        return;
                   AppContainer.layout.OpenNewJMSAdapterPane();
                   break;
               case "JmsOWLAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsJMSOWLLicensed(true))
                        return;
                   AppContainer.layout.OpenNewJMSOWLAdapterPane();
                   break;
               case "JmsAMQAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsJMSAMQLicensed(true))
                        return;
                   AppContainer.layout.OpenNewJMSAMQAdapterPane();
                   break;
               case "JmsXMSAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                       return;

                   if (!AppContainer.LicenseActivation.IsJMSXMSLicensed(true))
                       return;
                   AppContainer.layout.OpenNewJMSXMSAdapterPane();
                   break;
               case "WmqAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                       return;

                   if (!AppContainer.LicenseActivation.IsWMQLicensed(true))
                       return;
                   AppContainer.layout.OpenNewWMQAdapterPane();
                   break;
               case "MqttAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                       return;

                   if (!AppContainer.LicenseActivation.IsMqttLicensed(true))
                       return;
                   AppContainer.layout.OpenNewMqttAdapterPane();
                   break;
                case "MsMqAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsMSMQLicensed(true))
                        return;
                   AppContainer.layout.OpenNewMSMQAdapterPane();
                   break;
               case "TCPAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsTCPLicensed(true))
                        return;
                   AppContainer.layout.OpenNewTCPAdapterPane();
                   break;
               case "WSAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsWSLicensed(true))
                        return;
                   AppContainer.layout.OpenNewWSAdapterPane();
                   break;
               case "WSClientAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsWSClientLicensed(true))
                        return;
                   AppContainer.layout.OpenNewWSClientAdapterPane();
                   break;
               case "RESTWSAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsRESTWSLicensed(true))
                        return;
                   AppContainer.layout.OpenNewRESTWSAdapterPane();
                   break;
               case "RESTWSClientAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsRESTWSClientLicensed(true))
                        return;
                   AppContainer.layout.OpenNewRESTWSClientAdapterPane();
                   break;
               case "RESTClientAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsRESTClientLicensed(true))
                        return;
                   AppContainer.layout.OpenNewRESTClientAdapterPane();
                   break;
               case "SmtpAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsSmtpLicensed(true))
                        return;
                   AppContainer.layout.OpenNewSmtpAdapterPane(false);
                   break;
               // This case checks the adapter limit but not a license, and opens the same pane as
               // SmtpAdapter with the flag set to true.
               case "SmtpNotificationAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                   AppContainer.layout.OpenNewSmtpAdapterPane(true);
                   break;
               case "FtpAdapter":
                   if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsFtpLicensed(true))
                        return;
                   AppContainer.layout.OpenNewFtpAdapterPane();
                   break;
               case "AccessAdapter":
                    if (AppContainer.MaxAdapterLimitReached(null, "create"))
                        return;

                    if (!AppContainer.LicenseActivation.IsAccessLicensed(true))
                        return;
                   AppContainer.layout.OpenNewAccessAdapterPane();
                   break;
               // Map and CompoundMap share the map limit and differ only in the MapType of the new
               // mapper pane.
               case "Map":
                   if (AppContainer.MaxMapLimitReached())
                       return;

                   AppContainer.layout.OpenMapperNewPane(MapType.UNIDIRECTIONAL);
                   break;
               case "CompoundMap":
                   if (AppContainer.MaxMapLimitReached())
                       return;

                   AppContainer.layout.OpenMapperNewPane(MapType.FUNCTION_MAP);
                   break;
               case "MessagePath":
                   if (AppContainer.MaxPathLimitReached())
                       return;

                   // This case needs a second part that names a MessagePathType member. Without a
                   // second part the index throws, and an unknown name makes Enum.Parse throw.
                   MessagePathType mpType = (MessagePathType)System.Enum.Parse(typeof(MessagePathType), paramText[1]);
                   AppContainer.layout.OpenNewMessagePathPane(mpType);
                   break;
               // Unrecognised parameters do nothing.
               default:
                   break;
           }
        }

        /// <summary>
        /// Enabled for any parameter except "Trigger" and "Endpoint", and only with project EDIT
        /// permission. Otherwise neither CanExecute nor Handled is set, so routing can still reach
        /// other bindings for the command.
        /// </summary>
        private void NewCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string text = e.Parameter as string;
            if (text != "Trigger" && text != "Endpoint" && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refuses when the appliance is at its project limit. Otherwise it opens the name dialog
        /// with a unique default derived from "Project" and passes the callback as context, so
        /// NewProjectNameSelected can hand the result back.
        /// </summary>
        public void CreateNewProject(System.Action<bool, Project> callback, bool fromDlg)
        {
            if( (AppContainer.CurAppliance.Config.Projects.Count) >= SystemLimits.Instance.MaxProjects )
            {
                 AppContainer.ShowMessageBox("Maximum number of projects has been reached for this appliance.\nYou cannot create a new project.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK);
                return;
            }

            OpenNameDialog("New Project", "Project name: ", StringUtility.GetUniqueName("Project", new StringUtility.CheckForNameUsed(AppContainer.CurAppliance.Config.CheckForProjectNameUsed)), callback, ProjectNameValidate, NewProjectNameSelected);
        }

        /// <summary>
        /// Builds one composite command that creates the project, an automation adapter and, if the
        /// endpoint limit allows, a PLC endpoint. It then blocks the UI and sends the command;
        /// OnProjectCreated receives the result.
        /// </summary>
        private void NewProjectNameSelected(bool OK, string name, object context)
        {
            if (!OK)
                return;

            // The context is the callback given to CreateNewProject; it may be null, which
            // OnProjectCreated allows for.
            Action<bool, Project> callback = context as Action<bool, Project>;

            Project project = new Project(name);
            // The ID is picked before edits are handled, but nothing is sent until
            // HandleCurrentEdits agrees.
            project.Id = AppContainer.Config.FindUnusedProjectID();

            // Prepare to get rid of current edits, if such edits exist, they are valid on this appliance until
            // we complete our operation so that we don't lose our current edits if our operation is cancelled
            if (!HandleCurrentEdits())
            {
                return;
            }

            // The sub-commands are added in dependency order: project, then its adapter, then the
            // endpoint that uses the adapter's Path.
            CompositeEditCommand compositeCmd = new CompositeEditCommand(AppContainer.CurAppliance.Config.ConfigVersion);

            CreateProjectCommand projectCmd = new CreateProjectCommand(AppContainer.CurAppliance.Config.ConfigVersion, project);

            compositeCmd.AddCommand(projectCmd);
            AutomationAdapter automationAdapter = new AutomationAdapter(project);

            CreateAdapterCommand adapterCmd = new CreateAdapterCommand(AppContainer.CurAppliance.Config.ConfigVersion, project.Name, automationAdapter);

            compositeCmd.AddCommand(adapterCmd);

            // Endpoints are counted across the whole configuration. At the limit the user is told,
            // but the project and adapter are still created without an endpoint.
            ConfigObjectCountVisitor countVisitor = new ConfigObjectCountVisitor();
            AppContainer.Config.accept(countVisitor);
            if (countVisitor.EndpointCount >= SystemLimits.Instance.MaxEndpoints)
            {
                AppContainer.ShowMessageBox("Maximum number of endpoints has been reached for this appliance.\nYou cannot create a new endpoint.",
                    "Error");
            }
            else
            {
                PLCEndpoint endpoint = new PLCEndpoint(automationAdapter, "Endpoint");

                // The endpoint name starts from "Endpoint" and is made unique against the new
                // adapter's endpoint names.
                string name2 = StringUtility.GetUniqueName(endpoint.Name, new StringUtility.CheckForNameUsed(automationAdapter.CheckForEndpointNameUsed));
                endpoint.Name = name2;

                CreateEndpointCommand epCmd = new CreateEndpointCommand(AppContainer.CurAppliance.Config.ConfigVersion, automationAdapter.Path, endpoint);
                compositeCmd.AddCommand(epCmd);
            }

            // The overlay stays up until OnProjectCreated calls StopBlocking.
            StartBlocking("Creating and loading project...");

            // Perform create
            AppContainer.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(compositeCmd, OnProjectCreated, this.Dispatcher, new Pair<Action<bool, Project>, Project>( callback, project));
        }
   
        /// <summary>
        /// Lowers the overlay, unpacks the Pair of callback and project, and reports success as
        /// true only for a Success status.
        /// </summary>
        private void OnProjectCreated(CommandResponse resp, Command cmd, object contextObj)
        {
            StopBlocking();

            Pair<Action<bool, Project>, Project> p = contextObj as Pair<Action<bool, Project>, Project>;

            Action<bool, Project> callback = p.First;

            // Handle success or failure
            if (callback != null)
            {
                callback(resp.Status == CommandResponse.CommandStatus.Success, p.Second);
            }
        }

        /// <summary>
        /// On success the new project is loaded with the appliance's computer name; failure is not
        /// reported here.
        /// </summary>
        private void ConnectToNewProject(bool success, Project proj)
        {
            if (success)
            {
                LoadProject(proj.Name, new ProjectSelectInfo(AppContainer.CurAppliance.ComputerName, false, ProjectType.BF_ONLINE));
            }
        }
        #endregion

        #region Import Items

        /// <summary>
        /// Import needs an active appliance and project EDIT permission; otherwise the command
        /// stays disabled through routing.
        /// </summary>
        private void ImportCmd_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.IsActive && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The schema type chooser is added as an ordinary layout pane rather than through
        /// OpenDialog, so it is not modal. Its choice arrives in AsciiSchemaNameComplete.
        /// </summary>
        private void ImportCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {   
            SchemaTypeDialog dialog = new SchemaTypeDialog(AsciiSchemaNameComplete, null);
            ViewPane dlg = new ViewPane();
            dlg.Title = "Select Schema Type";
            dlg.HorizontalAlignment = HorizontalAlignment.Center;
            dlg.VerticalAlignment = VerticalAlignment.Center;
            dlg.Content = dialog;
            dialog.Host = dlg;

            // Open up my dialog.
            AppContainer.layout.AddPaneWithoutPositioning(dlg);
        }
        #endregion

        #region Import XML Items

        private void ImportXMLCmd_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.IsActive && AppContainer.CheckPermission(ProjectPermission.EDIT))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Goes straight to the XML schema import without the type chooser.
        /// </summary>
        private void ImportXMLCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewManager.ImportXMLSchema();
        }

        /// <summary>
        /// IsActive is checked again because the appliance may have gone inactive while the chooser
        /// was open. Each schema type opens the matching import; other values do nothing.
        /// </summary>
        private void AsciiSchemaNameComplete(bool OK, SchemaType type, object contextObj)
        {
            if (!OK || !AppContainer.CurAppliance.IsActive)
            {               
                return;
            }

            switch(type) 
            { 
                case SchemaType.ASCII:
                    ViewManager.ImportAsciiSchema();
                    break;

                case SchemaType.Binary:
                    ViewManager.ImportBinarySchema();
                    break;

                case SchemaType.XML:
                    ViewManager.ImportXMLSchema();
                    break;

                case SchemaType.JSON:
                    ViewManager.ImportJSONSchema();
                    break;

                default:
                    break;               
            }

        }

        #endregion

        #region Import Project Items

        /// <summary>
        /// Refuses at the project limit. Otherwise it asks for an XML file in the user's Files
        /// folder, verifies it, reads its text and passes it to the renaming step. A cancelled or
        /// empty choice does nothing.
        /// </summary>
        private void ImportProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((AppContainer.CurAppliance.Config.Projects.Count) >= SystemLimits.Instance.MaxProjects)
            {
                 AppContainer.ShowMessageBox("Maximum number of projects has been reached for this appliance.\nYou cannot create a new project.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK);
                return;
            }

            // Ask user to select an XML to import.
            FileDlgProperties fileProps =
                new FileDlgProperties
                {
                    CheckFileExists = false,
                    InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + "Files\\"
                };
            // Create user directory for files if it doesn't exist.
            System.IO.Directory.CreateDirectory(fileProps.InitialDirectory);

            // Filter text is shown before the pipe and the pattern after it, so only .xml files
            // are listed by default.
            fileProps.Filter = "Import Files(*.xml)|*.XML";
            fileProps.DefaultExt = "*.xml";

            string filename = InterfaceControls.Util.ShowOpenFileDialog(fileProps);
            if (filename != null && filename != "")
            {
                // Verify file.
                String error;
                // The file is checked before it is read, and a failed check shows the verifier's
                // message.
                if (!EditModel.Util.VerifyXMLFile(filename, out error))
                {
                    AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, 
                        MessageBoxResult.OK);
                    return;
                }

                // The whole file is read into memory because the project name and paths are
                // rewritten as text later.
                string importText;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(filename))
                {
                    importText = sr.ReadToEnd();
                }
                // Get the new name, and put change the name in the xml.
                GetNewProjectName(importText);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Extracts the project's name from the XML and opens the name dialog with a unique variant
        /// of it. The XML text itself is the dialog context, so ImportNameSelected receives it
        /// back.
        /// </summary>
        private void GetNewProjectName(string projectXML)
        {
            // Get the name of the import file and exit if the extraction fails.
            string name = Project.GetProjectNameFromText(projectXML);
            if (string.IsNullOrEmpty(name))
            {
                AppContainer.ShowMessageBox("Selected file does not contain a project to import.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return;
            }

            OpenNameDialog("Enter new name for project being imported.", "Previous name of project was '" + name + "'", StringUtility.GetUniqueName(name, new StringUtility.CheckForNameUsed(AppContainer.CurAppliance.Config.CheckForProjectNameUsed)), projectXML, ProjectNameValidate, ImportNameSelected);
        }

        /// <summary>
        /// Opens a modal, 300 by 130, one-line name dialog through OpenDialog. The length is
        /// limited by SystemLimits.Instance.MaxNameLength. The validate delegate is given to the
        /// control, and complete receives the OK flag, the text and the context.
        /// </summary>
        public void OpenNameDialog(string title, string text, string body, object context, TextBoxControl2.ValidateDelegate validate, TextBoxControl2.DialogCompleteDelegate complete)
        {
            ViewPane dlg = new ViewPane();
            TextBoxControl2 control = new TextBoxControl2(text, context, validate, complete, SystemLimits.Instance.MaxNameLength, false);
            dlg.Content = control;
            control.Host = dlg;
            control.InterpretReturnAsOk = true; // One Line Dialog So Use ReturnKey As OK

            dlg.HorizontalAlignment = HorizontalAlignment.Center;
            dlg.VerticalAlignment = VerticalAlignment.Center;
            dlg.Serialize = false;
            dlg.Width = 300;
            dlg.Height = 130;
            dlg.Title = title;
            control.TextBody = body;
            // Open it.
            OpenDialog(dlg);
        }

        /// <summary>
        /// Like OpenNameDialog, but with a length limit argument of 0, an optional read-only mode
        /// and optional sizing. A width or height of zero or less keeps the pane's default.
        /// </summary>
        public void OpenTextDialog(string title, string text, string body, object context, TextBoxControl2.ValidateDelegate validate, TextBoxControl2.DialogCompleteDelegate complete, bool readOnly, int width, int height, bool interpretReturnAsOk = true)
        {
            ViewPane dlg = new ViewPane();
            TextBoxControl2 control = new TextBoxControl2(text, context, validate, complete, 0, readOnly);
            dlg.Content = control;
            control.Host = dlg;
            if( interpretReturnAsOk )
            {
                control.InterpretReturnAsOk = true; 
            }
            else
            {
                control.InterpretReturnAsOk = false; 
            }

            dlg.HorizontalAlignment = HorizontalAlignment.Center;
            dlg.VerticalAlignment = VerticalAlignment.Center;
            dlg.Serialize = false;
            if (width > 0)
            {
                dlg.Width = width;
            }
            if (height > 0)
            {
                control.SetHeight(height);
                // The extra 115 units leave room for the buttons and labels, so a height of 200
                // makes a 315-unit pane.
                dlg.Height = height + 115; //must add for buttons and text labels
            }
            dlg.Title = title;
            control.TextBody = body;
            // Open it.
            OpenDialog(dlg);
        }

        /// <summary>
        /// Check if the project name is in use or contains disabled characters accordingly
        /// </summary>
        /// <param name="newProjectName"></param>
        /// <returns></returns>
        private bool ProjectNameValidate( string newProjectName )
        {
            // Make sure that it's a valid name.
            string error;
            // Name syntax is checked before uniqueness, so an invalid name that also exists
            // reports only the syntax error.
            if (!Config.IsNameValid(newProjectName, out error))
            {
                AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return false;
            }

            // Make sure that it's a unique name.
            if (AppContainer.CurAppliance.Config.CheckForProjectNameUsed(newProjectName))
            {
                AppContainer.ShowMessageBox("Project already exists with this name. Please enter a unique project name.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return false;
            }

            // Returns true only when the name is valid and no project on the appliance already
            // uses it.
            return true;
        }

        /// <summary>
        /// Ignores a cancelled dialog; otherwise imports the XML carried in the context under the
        /// chosen name.
        /// </summary>
        private void ImportNameSelected(bool OK, string text, object context)
        {
            if (!OK)
                return;

            string projectXML = context as string;
            ImportProject(text, projectXML);
        }

        /// <summary>
        /// Rewrites the project's name inside the XML paths, parses it, adjusts the name, ID and
        /// startup state, checks limits and open edits, and sends the visitor's composite command.
        /// Any exception thrown inside the try block shows the same "does not contain a project"
        /// message.
        /// </summary>
        private void ImportProject(string newProjectName, string projectXML)
        {
            // Change the name to the new name.
            string xml = Project.ChangeProjectNameInPaths(projectXML, newProjectName);

            try
            {
                // Create Project.

                XmlDocument xmlRoot = new XmlDocument();
                // With no resolver, the document does not fetch external entities or DTDs while
                // loading.
                xmlRoot.XmlResolver = null;
                xmlRoot.LoadXml(xml);
                // SelectSingleNode("Project") matches only a root element named Project; any other
                // root leaves projNode null.
                XmlNode projNode = xmlRoot.SelectSingleNode("Project");
                Project importedProject = new UIConfigObjectFactory().CreateProject(projNode as XmlElement);

                // set StateBits here. Will be overridden when sent to manager
                importedProject.StartupStateBits = ProjectStatus.SetStateBit(importedProject.StartupStateBits, Project.UI_ENABLE_BIT,
                    ProjectState.Stopped);
                // The name is set after the factory has built the project, so it matches the name
                // already written into the rewritten paths.
                importedProject.Name = newProjectName;
                // A new ID is chosen only if the imported one is already taken.
                if (AppContainer.CurAppliance.Config.CheckForProjectIDUsed(importedProject.Name, importedProject.Id))
                {     
                    importedProject.Id = AppContainer.CurAppliance.Config.FindUnusedProjectID();
                }

                // check against max limits
                String error = SystemLimits.ProjectExceedsMaxLimits(AppContainer.CurAppliance.Config, importedProject, "import");

                // A non-empty error from the limit check stops the import before any edits are
                // closed.
                if(!StringUtility.IsEmpty(error))
                {
                    AppContainer.ShowMessageBox(error, "Error", MessageBoxButton.OK, MessageBoxImage.Hand,
                            MessageBoxResult.OK ); 
                    return;
                }

                // Prepare to get rid of current edits, if such edits exist, they are valid on this appliance until
                // we complete our operation so that we don't lose our current edits if our operation is cancelled
                if (!HandleCurrentEdits())
                {
                    return;
                }

                // The visitor receives the new name and collects every creation command for the
                // project into compositeCmd.
                CreateProjectCmdsVisitor visitor = new CreateProjectCmdsVisitor(AppContainer.CurAppliance.Config, newProjectName);
                importedProject.accept(visitor);

                 // The overlay is lowered in ImportProjectCompleteCallback.
                 StartBlocking("Importing and loading project...");

                // Send command
                AppContainer.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(visitor.compositeCmd, ImportProjectCompleteCallback, this.Dispatcher, importedProject);
            }
            catch (Exception)
            {
                   AppContainer.ShowMessageBox("Selected file does not contain a project to import.", 
                       "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Success loads the imported project, ObjectAlreadyExists and all other statuses show
        /// messages, and the overlay is lowered first in every case.
        /// </summary>
        private void ImportProjectCompleteCallback(CommandResponse resp, Command cmd, object contextObj)
        {
            StopBlocking();

            // Handle success or failure
            switch (resp.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    Project p = contextObj as Project;
                    LoadProject(p.Name, new ProjectSelectInfo(AppContainer.CurAppliance.ComputerName, false, ProjectType.BF_ONLINE));
                    break;
                case CommandResponse.CommandStatus.ObjectAlreadyExists:
                    AppContainer.ShowMessageBox("Project already exists!.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                        MessageBoxResult.OK);
                    break;
                default:
                    AppContainer.ShowMessageBox("Import Project failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    break;
            }
        }
        #endregion

        #region Edit Project Items


        private void EditProjectCmd_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike most commands here, this requires the appliance-level EDIT permission rather
            // than a project permission.
            if (AppContainer.CurAppliance.IsActive && AppContainer.CurAppliance.UserPermissions.CheckPermission(AppContainer.CurAppliance.Username, Permission.EDIT.Name))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }
        #endregion

        #region Duplicate Project Items

        /// <summary>
        /// Refuses at the project limit. Otherwise it proposes a unique variant of the current
        /// project's name; the context is null because the copy is taken from AppContainer.Project
        /// when the name is confirmed.
        /// </summary>
        private void DuplicateProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((AppContainer.CurAppliance.Config.Projects.Count) >= SystemLimits.Instance.MaxProjects)
            {
                 AppContainer.ShowMessageBox("Maximum number of projects has been reached for this appliance.\nYou cannot create a new project.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK);
                return;
            }

            OpenNameDialog("Duplicate Project", "Previous name of project was '" +
                AppContainer.Project.Name + "'",
                StringUtility.GetUniqueName(AppContainer.Project.Name, new StringUtility.CheckForNameUsed(AppContainer.CurAppliance.Config.CheckForProjectNameUsed)), null, ProjectNameValidate, DuplicateProjectNameSelected);
        }


        private void DuplicateProjectNameSelected(bool OK, string name, object context)
        {
            if (!OK)
                return;

            // Clone copies the open project; then the copy's name, startup state and ID are
            // replaced so it does not collide with the original.
            Project project = (AppContainer.Project.Clone()) as Project;
            project.Name = name;
            // The copy starts in the Stopped state, the same rule ImportProject applies.
            project.StartupStateBits = ProjectStatus.SetStateBit(project.StartupStateBits, Project.UI_ENABLE_BIT, ProjectState.Stopped);
            project.Id = AppContainer.Config.FindUnusedProjectID();

            // Prepare to get rid of current edits, if such edits exist, they are valid on this appliance until
            // we complete our operation so that we don't lose our current edits if our operation is cancelled
            if (!HandleCurrentEdits())
            {
                return;
            }

            // No name is given to the visitor here, unlike ImportProject, because the cloned
            // project already carries its new name.
            CreateProjectCmdsVisitor visitor = new CreateProjectCmdsVisitor(AppContainer.CurAppliance.Config);
            project.accept(visitor);


            // OnProjectDuplicated lowers the overlay and loads the copy on success.
            StartBlocking("Duplicating and loading project...");

            // Send command
            AppContainer.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(visitor.compositeCmd, OnProjectDuplicated, this.Dispatcher, project);
        }

        private void OnProjectDuplicated(CommandResponse resp, Command cmd, object contextObj)
        {
            StopBlocking();

            Project p = contextObj as Project;

            // Handle success or failure
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                LoadProject(p.Name, new ProjectSelectInfo(AppContainer.CurAppliance.ComputerName, false, ProjectType.BF_ONLINE));
            }
            else
            {
                AppContainer.ShowMessageBox("Failed to duplicate project!", "Duplicate Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }
        #endregion

        #region Export Project Items


        /// <summary>
        /// Exports the open project to a signed XML document and writes it to the file chosen in
        /// the save dialog. A cancelled dialog writes nothing.
        /// </summary>
        private void ExportProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Create export XML
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement root = AppContainer.Project.Export(xmlDoc);

            // The exported element becomes the document root before signing, so the signature
            // covers the whole document.
            xmlDoc.AppendChild(root);

            EditModel.Util.SignXMLDoc(xmlDoc);

            FileDlgProperties fileProps =
                new FileDlgProperties
                {
                    CheckFileExists = false,
                    InitialDirectory = InterfaceControls.Util.GetBaseUserFolder() + "Files\\"
                };
            // Create user directory for files if it doesn't exist.
            System.IO.Directory.CreateDirectory(fileProps.InitialDirectory);

            fileProps.Filter = "Export Files(*.xml)|*.xml";
            fileProps.DefaultExt = "*.xml";
            fileProps.Title = "Export Project";
            // The default file name is the project name with an .xml extension.
            fileProps.FileName = AppContainer.Project.Name + ".xml";

            string filename = InterfaceControls.Util.ShowSaveFileDialog(fileProps);
            // IO and access-denied errors are caught; other write exceptions propagate.
            if (filename != null)
            {
                try
                {
                    // PowerMode.NoBackup is passed to the write, and success is reported in a
                    // message box.
                    EditModel.Util.WriteXmlDocumentToFile(filename, xmlDoc, PowerMode.NoBackup);
                    AppContainer.ShowMessageBox("Project successfully exported.", "Information",
                MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
                catch (Exception f) when (f is System.IO.IOException || f is UnauthorizedAccessException)
                {
                        AppContainer.ShowMessageBox("Export project failed: " + f.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                            MessageBoxResult.OK);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Enables a command whenever the appliance is active, without any permission check.
        /// </summary>
        private void ActiveCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.IsActive)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
            
        }
        #endregion

        #region Delete Project Items

        /// <summary>
        /// Asks for confirmation, with Yes as the default, and then sends a DeleteProjectCommand
        /// for the open project behind the busy overlay.
        /// </summary>
        private void DeleteProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // See if we're sure they want to do this.
            MessageBoxResult result = AppContainer.ShowMessageBox("Are you sure you want to delete this project?", "Confirm Delete",
                MessageBoxButton.YesNo, MessageBoxImage.Question, 
                MessageBoxResult.Yes, 
                MessageBoxOptions.None);

            if (result == MessageBoxResult.Yes )
        {
                // Send command
                DeleteProjectCommand delCmd = new DeleteProjectCommand(AppContainer.Config.ConfigVersion, AppContainer.Project);

                StartBlocking("Deleting project and disconnecting...");

                AppContainer.CurAppliance.EditHandler.ExecuteCommandWithResolveReferences(delCmd, DeleteComplete, this.Dispatcher, null);
            }
        }

        /// <summary>
        /// Lowers the overlay. SFQNotEmpty gets its own explanation, any other non-success gets a
        /// generic failure, and success shows nothing here.
        /// </summary>
        private void DeleteComplete(CommandResponse resp, Command cmd, object contextObj)
        {
            StopBlocking();

            if (resp.Status == CommandResponse.CommandStatus.SFQNotEmpty )
        {
                AppContainer.ShowMessageBox("Delete could not be completed because messages are in process for one or more dependent endpoints.", "Messages in process"
                    , MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK );
            }
            else if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Failed to delete project!", "Delete Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
        }
        }
        #endregion

        #region Switch Project Items

        /// <summary>
        /// Open edits are dealt with first; refusing to discard them cancels the switch. The
        /// selector is then opened with disconnect false, so cancelling it keeps the current
        /// connection.
        /// </summary>
        private void SwitchProject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // NOTE: Not sure if this is a better location to Close Edits or inside SelectProject
            //       Maintaining This To Preserve Current Behavior

            // Edits
            if (!HandleCurrentEdits())
            {
                return;
            }

            SelectProject(AppContainer.CurAppliance.ComputerName, false, ProjectType.BF_ONLINE, false);
        }

        private void SwitchProject_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Switching makes sense only with more than one project, so the command is disabled
            // otherwise.
            if (AppContainer.CurAppliance.IsActive && AppContainer.Config.Projects.Count > 1)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }
        #endregion

        #region Edit Menu Items

        #region Find and Replace

        private void SearchReplace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppContainer.layout.OpenSearchAndReplacePane();
        }

        private void SearchReplaceCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Find and replace needs the ADMIN permission, not a project EDIT permission.
            if (AppContainer.CurAppliance.IsActive && AppContainer.CheckPermission(Permission.ADMIN))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }
        #endregion


        #endregion

        #region 50ToolBar

        /// <summary>
        /// The three toolbar buttons are enabled after a successful connect and disabled at the
        /// start of every disconnect.
        /// </summary>
        private void SetTransactionBarActive()
        {
            ControllerButton.IsEnabled = true;
            TransactionButton.IsEnabled = true;
            DBAppButton.IsEnabled = true;
        }

        private void SetTransactionBarInactive()
        {
            ControllerButton.IsEnabled = false;
            TransactionButton.IsEnabled = false;
            DBAppButton.IsEnabled = false;

        }

        /// <summary>
        /// Each toolbar button opens its manager pane through the layout.
        /// </summary>
        private void Controller_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenControllerManager();
        }

        private void Transaction_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenTransactionManager();
        }

        private void DB_App_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenDBAppManager();
        }
        #endregion
    }
}
