using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using log4net.Core;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Exceptions;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.EditModel.ManagerObjects
{
    /// <summary>
    /// Encapsulates Appliance object
    /// </summary>
    public class Appliance : INotifyPropertyChanged, IApplianceInfoService, IApplianceConnectionService
    {
        /// <summary>
        /// Handles connecting
        /// </summary>
        private struct ConnectParams
        {
            /// <summary>
            /// Thread that the UI is executing on
            /// </summary>
            public readonly Dispatcher dispatcher;

            /// <summary>
            /// Address
            /// </summary>
            public readonly string address;

            /// <summary>
            /// Port number
            /// </summary>
            public readonly int port;

            /// <summary>
            /// No of retries
            /// </summary>
            public int retries;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="disp">Dispatcher thread</param>
            /// <param name="addr">Address</param>
            /// <param name="port">Port</param>
            /// <param name="numRetries">No of retries</param>
            public ConnectParams(Dispatcher disp, string addr, int port, int numRetries)
            {
                // retries is left mutable because the struct is copied per recursive attempt in
                // ConnectAppliance.
                dispatcher = disp;
                address = addr;
                this.port = port;
                this.retries = numRetries;
            }
        }

        /// <summary>
        /// INIT Timeout for comm
        /// </summary>
        public static readonly TimeSpan INIT_COMM_TIMEOUT = TimeSpan.FromSeconds(1.0);

        /// <summary>
        /// Appliance snoopers
        /// </summary>
        public ObservableCollection<SnoopServerInfo> NetworkSnoopers;

        /// <summary>
        /// Network snoopers
        /// </summary>
        public Dictionary<int, SnoopData> NetworkSnooperData = new Dictionary<int, SnoopData>();

        /// <summary>
        /// Timer used to send heartbeats
        /// </summary>
        private Timer m_heartbeatTimer;

        /// <summary>
        /// A count of the number of heartbeat messages that were sent to the appliance
        /// without receiving a response
        /// </summary>
        private int m_heartbeatCounter;

        /// <summary>
        /// Flag marked true if the heartbeat was timed out and should be temporarily disabled
        /// </summary>
        private bool m_heartbeatDisabled;

        /// <summary>
        /// Client used to send heartbeat messages during an online connection
        /// </summary>
        private Comm.HeartbeatClient HeartbeatClient;

        /// <summary>
        /// Flag tracking whether connection was lost as this will impact how disconnect works
        /// </summary>
        private bool m_lostConnection;

        /// <summary>
        /// Device (appliance) hostname
        /// </summary>
        private string m_computerName;

        /// <summary>
        /// Device's (appliance's) domain
        /// </summary>
        private string m_workgroupName;

        /// <summary>
        /// No of seconds to wait between polls
        /// </summary>
        public static readonly TimeSpan pollPeriod = TimeSpan.FromSeconds(3.0);

        /// <summary>
        /// The power mode of the appliance (used to drive power features about the license count in the UI)
        /// </summary>
        public PowerMode PowerMode;

        /// <summary>
        /// License information in the appliance.
        /// </summary>
        public LicenseInfo licenseInfo;

        /// <summary>The current moduleStatus of the appliance is immutable, which means that if the license expires while connected, all license base modules will 
        /// be stopped due to the expiration. Once stopped they cannot be started again until a license is installed. If the license that was once expired while 
        /// connected is made valid after it expired, it will not become effective. Only the appliance can manage the expired</summary>
        public bool LicensedModuleTransactionsHalted;
        /// <summary>
        /// Local copy of the license options. Will be available after LOGIN command and after license load/unload on appliance.
        /// Use to enable/disable "Purchase More" button
        /// </summary>
        public ObservableCollection<LicenseOption> licenseOptions = new ObservableCollection<LicenseOption>();
        /// <summary>
        /// local string to store the computed license expiration which is displayed in the UI
        /// </summary>
        private string licenseExpirationText = "";
        public string LicenseExpirationText
        {
            get => licenseExpirationText;
            set
            {
                this.licenseExpirationText = value;
                OnPropertyChanged("LicenseExpirationText");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="objFact">Factory used to create config objects</param>
        /// <param name="cmdFact">Command Factory</param>
        public Appliance(ConfigObjectFactory objFact, CommandFactory cmdFact)
        {
            objFactory = objFact;
            cmdFactory = cmdFact;
            Events = new ObsEventCollection();
            this.IsLoaded = false;
            this.ConfigurationType = ConfigType.Inactive;
        }

        /// <summary>
        /// Notification of changes to "observable" properties
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Connected event handler
        /// </summary>
        public event EventHandler<ConnectedEventArgs> Connected;

        /// <summary>
        /// DisConnected event handler
        /// </summary>
        public event EventHandler<DisconnectedEventArgs> Disconnected;

        #region Security Events

        /// <summary>
        /// New user event handler
        /// </summary>
        public event EventHandler<NewUserEventArgs> UserCreated;

        /// <summary>
        /// Delete user event handler
        /// </summary>
        public event EventHandler<DeleteUserEventArgs> UserDeleted;

        /// <summary>
        /// Add role event handler
        /// </summary>
        public event EventHandler<RoleEventArgs> RoleAdded;

        /// <summary>
        /// Remove role event handler
        /// </summary>
        public event EventHandler<RoleEventArgs> RoleRemoved;

        /// <summary>
        /// Notify create user event
        /// </summary>
        public void CreateUser(User user)
        {
            // Dictionary.Add throws ArgumentException on a duplicate name, and the event is not
            // raised in that case. SecurityDatabase is null unless the user had ADMIN at load or
            // after a disconnect.
            SecurityDatabase.Users.Add(user.Name, user);
            this.UserCreated?.Invoke(this, new NewUserEventArgs(user));
        }

        /// <summary>
        /// Notify delete user event
        /// </summary>
        public void DeleteUser(string name)
        {
            // Deleting the logged-in user ends the session instead. The user is not removed from
            // SecurityDatabase and UserDeleted is not raised.
            if (Username == name) // Terminate session
            {
                Disconnect();
                return;
            }

            if (SecurityDatabase.Users.Remove(name))
            {
                UserDeleted?.Invoke(this, new DeleteUserEventArgs(name));
            }
        }

        /// <summary>
        /// Notify add role event
        /// </summary>
        public void AddRole(string user, string role)
        {
            // An unknown user is ignored silently, and no event is raised.
            if (SecurityDatabase.Users.TryGetValue(user, out User u))
            {
                u.Roles.Add(role);
                RoleAdded?.Invoke(this, new RoleEventArgs(user, role));
            }
        }

        /// <summary>
        /// Notify remove role event
        /// </summary>
        public void RemoveRole(string user, string role)
        {
            if (SecurityDatabase.Users.TryGetValue(user, out User u))
            {
                // RoleRemoved fires only if the role was actually present.
                if (u.Roles.Remove(role))
                {
                    RoleRemoved?.Invoke(this, new RoleEventArgs(user, role));
                }
            }
        }

        #endregion

        #region Endpoint Events

        // Endpoint events in BF are sent via a special command. These events are
        // interpreted until needed by subscribers of this event.
        public event EndpointEventHandler EndpointEvent;
        public event EventHandler<DebugMapEventArgs> DebugMapEvent;

        #endregion

        /// <summary>
        /// Whether this Appliance is active (i.e. loaded or connected)
        /// </summary>
        public bool IsActive => this.IsLoaded || this.IsConnected;

        /// <summary>
        /// Whether this Appliance is currently loading a file.
        /// </summary>
        public bool IsLoading {get; private set;}

        /// <summary>
        /// Whether this Appliance has a configuration loaded.
        /// </summary>
        public bool IsLoaded {get; private set;}

        /// <summary>
        /// Whether this Appliance is currently attempting to connect.
        /// </summary>
        public bool IsConnecting {get; private set;}

        /// <summary>
        /// Whether this Appliance is online.
        /// </summary>
        public bool IsConnected {get; private set;}

        /// <summary>
        /// Whether this Appliance is disconnecting.
        /// </summary>
        public bool IsDisconnecting { get; private set; }

        /// <summary>
        /// The type of configuration this Appliance has loaded: Offline, Online, or Inactive.
        /// </summary>
        public ConfigType ConfigurationType {get; private set;}

        // Configuration Properties:

        /// <summary>
        /// The EditCommandHandler used to edit configuration.
        /// </summary>
        public EditCommandHandler EditHandler {get; private set;}

        /// <summary>
        /// The configuration data for the loaded configuration.
        /// </summary>
        public UIConfig Config {get; private set;}

        /// <summary>
        /// Queries if the appliance version is less than the provided values
        /// </summary>
        /// <param name="major">Major Version</param>
        /// <param name="minor">Minor Version</param>
        /// <param name="revision">Revision Number</param>
        /// <returns>True if the version is less than, false if equal or greater</returns>
        public bool VersionLessThan(int major, int minor, int revision) =>
            MajorVersion <= major &&
            (MajorVersion != major || MinorVersion <= minor) &&
            (MajorVersion != major || MinorVersion != minor || RevisionNumber < revision);

        /// <summary>
        /// BF Version string (ie "3.1.2 (3.1.2.4)")
        /// </summary>
        public string VersionStr1 {get; private set;}

        #region Properties from VersionStr1

        /// <summary>
        /// The major version of the appliance
        /// </summary>
        public int MajorVersion
        {
            get
            {
                string[] arr = VersionStr1.Split('.');
                if (arr.Length >= 1 && int.TryParse(arr[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int num))
                {
                    return num;
                }

                return 0;
            }
        }

        /// <summary>
        /// The minor version of the appliance
        /// </summary>
        public int MinorVersion
        {
            get
            {
                string[] arr = VersionStr1.Split('.');
                if (arr.Length >= 2 && int.TryParse(arr[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int num))
                {
                    return num;
                }

                return 0;
            }
        }

        /// <summary>
        /// The revision of the appliance
        /// </summary>
        public int RevisionNumber
        {
            get
            {
                string[] arr = VersionStr1.Split('.');
                if (arr.Length >= 3 && int.TryParse(new string(arr[ 2 ].TakeWhile(char.IsDigit).ToArray()), NumberStyles.Integer, CultureInfo.InvariantCulture, out int num ))
                {
                    return num;
                }

                return 0;
            }
        }

        #endregion

        /// <summary>
        /// Filename of loaded configuration (if there is one loaded)
        /// </summary>
        public string FileName {get; private set;}

        /// <summary>
        /// Communications client for online configuration
        /// </summary>
        public ICommClient Comm {get; private set;}

        /// <summary>
        /// Command manager for online configuration
        /// </summary>
        public OnlineCommandHandler OnlineHandler {get; private set;}

        /// <summary>
        /// Security DB
        /// </summary>
        public SecurityDB SecurityDatabase {get; private set;}

        /// <summary>
        /// Device (appliance) hostname
        /// </summary>
        public string ComputerName
        {
        	get => m_computerName;
        	set
        	{
                if (m_computerName != value)
                    {
                        m_computerName = value;
                        OnPropertyChanged("ComputerName");
                    }
        	}
        }

        /// <summary>
        /// Device's (appliance's) domain this device is connected to
        /// </summary>
        public string WorkgroupName
        {
            get =>m_workgroupName;
            set
            {
                if (m_workgroupName != value)
                    {
                        m_workgroupName = value;
                        OnPropertyChanged("WorkgroupName");
                    }
            }
        }



        /// <summary>
        /// Device events
        /// </summary>
        public ObsEventCollection Events {get; }

        /// <summary>
        /// Device (Appliance) database details
        /// </summary>
        public DeviceInfo DeviceDetails {get; private set;}

        /// <summary>
        /// True if a special build, so ethernet port 1 should be disabled by default
        /// </summary>
        public bool EthernetPort1Disabled { get; private set; }

        /// <summary>
        /// YF Version (3.1.2.4)
        /// </summary>
        public string VersionStr2 {get; private set;}

        /// <summary>
        /// Current mode of this configuration.
        /// </summary>
        public Config.Mode Mode { get => mode; set { if (value != mode) { mode = value; OnPropertyChanged(); } } }
        private Config.Mode mode;

        /// <summary>
        /// Device's Address on the current Network
        /// </summary>
        public IPAddress[] IPAddresses {get; private set;}

        /// <summary>
        /// Device's address
        /// </summary>
        public string Host {get; private set;}

        /// <summary>
        /// Device's port
        /// </summary>
        public int Port {get; private set;}

        /// <summary>
        /// Get the Device's address:port
        /// </summary>
        /// <returns>Device address:port</returns>
        public string GetConnectStr() => $"{Host}:{Port}";

        /// <summary>
        /// Username used for this device.
        /// </summary>
        public string Username {get; private set;}

        /// <summary>
        /// Password supplied on the command line for this device.
        /// </summary>
        public string Password {get; private set;}

        /// <summary>
        /// The permissions for the currently connected user.
        /// </summary>
        public UIPermissionChecker UserPermissions {get; private set;}

        /// <summary>
        /// Time on the appliance.
        /// </summary>
        public DateTime CurrentTime { get => curTime; set {curTime = value; OnPropertyChanged();} }

        private readonly IConfigObjectFactory objFactory;
        private readonly ICommandFactory cmdFactory;
        private List<EventEntry> newEvents;

        private DateTime curTime;

        private int _remainingTriggers;
        public int RemainingTriggers { get => _remainingTriggers; set { if (value != _remainingTriggers) { _remainingTriggers = value; OnPropertyChanged(); } } }

        private int m_remainingMessagePaths;
        public int RemainingMessagePaths { get => m_remainingMessagePaths; set { if (value != m_remainingMessagePaths) { m_remainingMessagePaths = value; OnPropertyChanged(); } } }

        /// <summary>
        /// Connect to an Appliance at a specified IP address and port.
        /// </summary>
        /// <param name="addr">IP address of the Appliance.</param>
        /// <param name="port">Port to connect on.</param>
        /// <param name="disp">Dispatcher of calling thread. All property change events will be invoked on this thread.</param>
        public void Connect(IPAddress addr, int port, Dispatcher disp) => Connect(addr.ToString(), port, disp);

        /// <summary>
        /// Connect to an Appliance at a specified IP address and port.
        /// </summary>
        /// <param name="addr">IP address of the Appliance.</param>
        /// <param name="port">Port to connect on.</param>
        /// <param name="disp">Dispatcher of calling thread. All property change events will be invoked on this thread.</param>
        public void Connect( string addr, int port, Dispatcher disp)
        {
            if (string.IsNullOrEmpty(addr))
            {
                throw new InvalidOperationException("You must enter a valid IP Address.");
            }

            if (this.IsLoading)
            {
                throw new InvalidOperationException("An offline configuration is already being loaded...");
            }

            if (this.IsConnecting)
            {
                throw new InvalidOperationException("An appliance connection is in process...");
            }

            // Disconnect from the current appliance, if connected
            if (this.IsConnected)
            {
                Disconnect();
            }
            // Restore connection:
            else if ( this.IsLoaded )
            {
                // Is this thing on?
                GoOnline();
                return;
            }

            // Every path after this flag is set must clear it. DNS failure clears it here, and the
            // thread's completion handlers clear it on the dispatcher.
            IsConnecting = true;
            OnPropertyChanged("IsConnecting");

            // Create the command manager and factory:
            SslNetCommClient tmp = new SslNetCommClient(addr, port, cmdFactory, disp, HandleUnsolicitedCommand, null);
            // Comm is replaced before DNS resolution. If resolution fails, the new, unconnected
            // client stays assigned.
            this.Comm = tmp;

            // Check IP address -- will throw exception on invalid IP
            try
            {
                // This only checks that the name resolves. The comm client connects with the
                // original addr string, not these addresses.
                IPAddresses = Dns.GetHostAddresses(addr);
            }
            catch (SocketException )
            {
                IsConnecting = false;
                OnPropertyChanged("IsConnecting");
                throw new InvalidOperationException("Host name unknown or invalid IP address.");
            }
            Host = addr;
            Port = port;

            // Try to connect in another thread:
            Thread t1 = new Thread(ConnectAppliance){IsBackground = true};
            t1.Name = "ConnectAppliance-" + t1.ManagedThreadId;
            t1.Start(new ConnectParams( disp, addr, port, 3 ));
        }

        /// <summary>
        /// Connect to the appliance (in a thread)
        /// </summary>
        /// <param name="param">Should be a ConnectParams</param>
        private void ConnectAppliance(object param)
        {
            // Retrieve our parameters
            ConnectParams p = (ConnectParams)param;
            Dispatcher disp = p.dispatcher;
            string addr = p.address;
            int port = p.port;

            try
            {
                // Attempt to connect to appliance
                if (!Comm.Connect())
                {
                    throw new SocketFailureException(addr, "Your appliance is not ready (or the target device is not an ATM).");
                }

                // Validate device version...
                CommandResponse resp = Comm.SendCommand(new GetDeviceIDCommand());
                if (resp is GetDeviceIDResponse idResp && resp.Status == CommandResponse.CommandStatus.GotDeviceID)
                {
                    DeviceDetails = idResp.DeviceID;
                    this.EthernetPort1Disabled = idResp.Ethernet1PortShouldBeDisabled();
                    m_computerName = idResp.ComputerName;
                    m_workgroupName = idResp.Workgroup;

                    VersionStr1 = idResp.BFVersion;
                    VersionStr2 = idResp.YFVersion;

                    // Fewer than three version parts is a plain Exception, so it aborts the
                    // connect as CONNECT_FAILED. int.Parse below throws FormatException on
                    // non-numeric parts, with the same outcome.
                    string[] verArr = VersionStr1.Split('.');
                    if (verArr.Length < 3)
                    {
                        throw new Exception("Appliance version error.");
                    }
                    int major = int.Parse(verArr[ 0 ], CultureInfo.InvariantCulture);
                    int minor = int.Parse(verArr[ 1 ], CultureInfo.InvariantCulture);

                    Version tmp = Assembly.GetExecutingAssembly().GetName().Version;
                    // Only major and minor must equal the UI assembly version. The revision may
                    // differ.
                    if (tmp.Major != major || tmp.Minor != minor)
                    {
                        throw new VersionMismatchException(m_computerName, "Cannot connect to appliance.\nAppliance version is " + major + "." + minor + ", UI version is " + tmp.Major + "." + tmp.Minor + ".\nTo connect to the appliance the UI version must match the appliance version.");
                    }

                    // These are static counts, so they are shared by every Appliance in the
                    // process, and the last device connected wins.
                    SerialPorts.nPorts = idResp.NumberOfSerialPorts;
                    EthernetPort.nPorts = idResp.NumberOfEthernetPorts;
                }
                else
                {
                    throw new DeviceLoadException("GetDeviceID attempt failed.");
                }

                // Validate login credentials
                LoginCommand();

                // Obtain details about appliance:
                LoadOnlineConfig(disp);

                // *************************************
                // Heartbeat init

                // The appliance heartbeat check was released with a bug which causes it to trigger an unexpected disconnect, however the fix for it
                // was released to QA.  Both the 4.0.11 and 4.1.0 releases will include the heartbeat check with the fix.  Any previous 4.0.11 release
                // candidates did not have the fix; therefore we must check the supplied appliance version
                string[] verPieces = VersionStr1.Split('.');
                if (verPieces.Length >= 3)
                {
                    // TryParse failures leave the value at 0, which keeps the heartbeat off rather
                    // than throwing.
                    int.TryParse(verPieces[ 0 ], out int majorVer);
                    int.TryParse(verPieces[ 1 ], out int minorVer);
                    int.TryParse(new string(verPieces[ 2 ].TakeWhile(char.IsDigit).ToArray()), out int buildNum);

                    // The heartbeat is only started for versions after 4.0.10. For example, 4.0.11
                    // and 4.1.0 qualify, while 4.0.10 and 3.9.x do not. If HeartbeatClient.Connect
                    // fails, no timer is started and the session continues without a heartbeat.
                    if(majorVer > 4 || (majorVer == 4 && (minorVer > 0 || buildNum > 10)))
                    {
                        // This runs after LoadOnlineConfig, because the port and timeout come from
                        // the SystemLimits loaded there.
                        HeartbeatClient = new HeartbeatClient(addr, SystemLimits.Instance.UIHeartbeatPort, disp, HeartbeatConnectionLost );
                        if (HeartbeatClient.Connect())
                        {
                            TimeSpan period = TimeSpan.FromSeconds(SystemLimits.Instance.UIHeartbeatTimeout);

                            m_heartbeatDisabled = false;
                            m_heartbeatCounter = 0;
                            // The first tick comes one full period after start, then once per
                            // period. The callback runs on a thread-pool thread, not the
                            // dispatcher.
                            m_heartbeatTimer = new Timer( OnHeartbeat, null, period, period );
                        }
                    }
                }

                // Finish the connection in the Dispatcher thread:
                disp.BeginInvoke(DispatcherPriority.Normal, new FinishConnectHandler(CompleteConnect), addr, port, ConnectionResults.CONNECT_SUCCESS, "Connection successful.", disp);

            }
            catch (PingFailureException e)
            {
                // This code is facing spurious ICMP failures. Until we get a reliable ping, let's retry...
                if (p.retries > 0)
                {
                    // p is a struct copy local to this call, so decrementing and recursing gives
                    // at most 3 retries on the same Comm. Each retry repeats the whole sequence
                    // from Comm.Connect onward.
                    p.retries--;
                    ConnectAppliance(p);
                    return;
                }

                // Unreachable host => abort the connect.
                disp.BeginInvoke(DispatcherPriority.Normal, new FinishConnectHandler(AbortConnect), addr, port, ConnectionResults.PING_FAILED, e.Message, disp);
            }
            catch (SocketFailureException e)
            {
                // Unreachable host => abort the connect.
                disp.BeginInvoke(DispatcherPriority.Normal, new FinishConnectHandler(AbortConnect), addr, port, ConnectionResults.SOCKET_FAILED, e.Message, disp);
            }
            catch (DeviceLoadException e)
            {
                // Bad device info => support the connection, though.
                disp.BeginInvoke(DispatcherPriority.Normal, new FinishConnectHandler(SupportConnect), addr, port, ConnectionResults.DEV_LOAD_FAILED, e.Message, disp);
            }
            catch (VersionMismatchException e)
            {
                // Version mismatch => abort the connect.
                disp.BeginInvoke(DispatcherPriority.Normal, new FinishConnectHandler(AbortConnect), addr, port, ConnectionResults.VERSION_MISMATCH, e.Message, disp);
            }
            catch (LoginFailureException e)
            {
                // Invalid authentication => abort the connect
                disp.BeginInvoke(DispatcherPriority.Normal, new FinishConnectHandler(AbortConnect), addr, port, ConnectionResults.LOGIN_FAILED, e.Message, disp);
            }
            catch (Exception e)
            {
                // Unknown exception => abort the connect
                disp.BeginInvoke(DispatcherPriority.Normal, new FinishConnectHandler(AbortConnect), addr, port, ConnectionResults.CONNECT_FAILED, e.Message, disp);
            }
        }

        /// <summary>
        /// Append the login command to the second portion of the command
        /// Done once per connection
        /// </summary>
        public void LoginCommand()
        {
            // Validate credentials
            // Used to use the TokenAuthenticationCommand however this alternate command was
            // devised for the ATM UI as it was the only place that was using it.  This
            // will eventually be migrated to the same command as the alternate command
            // contained more pertinent response codes than the previous command
            LoginCommand cmd = new LoginCommand(this.Username, this.Password);
            CommandResponse resp = Comm.SendCommand(cmd);

            if (!(resp is LoginResponse response) || response.Status != CommandResponse.CommandStatus.LoginSuccessful)
            {
                throw new LoginFailureException("Login attempt failed.");
            }

            // A successful login with an empty permission list is still rejected, and the connect
            // aborts.
            if (response.Permissions == null || response.Permissions.Count <= 0)
            {
                throw new LoginFailureException("The specified user does not have any privileges.");
            }

            this.UserPermissions = new UIPermissionChecker(Username, response.Permissions);
        }

        /// <summary>
        /// Batch all of the commands to the Appliance for the online config
        /// </summary>
        /// <param name="disp">Dispatcher</param>
        public void LoadOnlineConfig(Dispatcher disp)
        {
            // The security DB is requested only for admins. It also decides whether the response
            // count is strictly checked below.
            bool doSecDB = this.UserPermissions.CheckPermission(Username, Permission.ADMIN.Name);

            // Build our composite command
            CompositeCommand cmd = new CompositeCommand();

            // Get module run mode
            GetModeCommand modeCmd = new GetModeCommand();
            cmd.AddCommand(modeCmd);

            // Stash the complete config data on this machine
            EnumCommand lspData = new EnumCommand(EnumCommand.Type.CurrentConfig, null, null);
            cmd.AddCommand(lspData);

            // and list of project statuses
            GetProjectStatusCommand sspData = new GetProjectStatusCommand(null, true);
            cmd.AddCommand(sspData);

            // And the list of current events on the switch.
            ListEventsCommand pltCmd = new ListEventsCommand();
            cmd.AddCommand(pltCmd);

            // Get system limits.
            GetSystemLimitsCommand sysbounds = new GetSystemLimitsCommand();
            cmd.AddCommand(sysbounds);

            // Get license record
            GetLicenseRecordCommand getLicenseCmd = new GetLicenseRecordCommand();
            cmd.AddCommand(getLicenseCmd);

            // Get security db
            if (doSecDB)
            {
                GetSecurityDBCommand secDBCmd = new GetSecurityDBCommand();
                cmd.AddCommand(secDBCmd);
            }

            // Get the power mode (if applicable)
            if (!VersionLessThan(1, 0, 18))
            {
                GetPowerModeCommand powerModeCmd = new GetPowerModeCommand();
                cmd.AddCommand(powerModeCmd);
            }

            // Execute cmd
            var resp = Comm.SendCommand(cmd);
            // When the security DB was not requested the count is not checked, so a short reply
            // can still throw ArgumentOutOfRangeException on a later index. That exception is not
            // a DeviceLoadException, so ConnectAppliance handles it as a generic CONNECT_FAILED
            // abort.
            if (resp is CompositeCommandResponse comp && (!doSecDB || comp.Responses.Count == cmd.Count))
            {
                // Each expected response advances ii only when its type matches. A missing mode,
                // config, status or events response leaves ii in place, so the next check reads
                // the same slot. The order of these blocks must match the order the commands were
                // added above.
                int ii = 0;  // Composite response iterator

                // Check first response, mode
                resp = comp.Responses[ii];
                if (resp is GetModeResponse modeResp)
                {
                    if (resp.Status == CommandResponse.CommandStatus.GotMode)
                    {
                        this.Mode = modeResp.Mode;
                    }
                    ii++;
                }

                // Second response, Config xml document
                resp = comp.Responses[ ii ];
                if (resp is FileCreatedResponse fileCreatedResp)
                {
                    // Download the file... Parse it... 
                    if (resp.Status == CommandResponse.CommandStatus.FileCreated)
                    {
                        DownloadFileHandler downloader = new DownloadFileHandler(this.Comm);
                        var doc = downloader.DownloadXmlFile(fileCreatedResp.FileDetails);
                        this.Config = new UIConfig(doc.DocumentElement, objFactory);
                    }
                    ii++;
                }

                // Next, project status info.
                resp = comp.Responses[ ii ];
                if (resp is GetProjectStatusResponse projStatusResp)
                {
                    if (resp.Status == CommandResponse.CommandStatus.GotProjectStatus)
                    {
                        // Update all the projects states
                        foreach (ProjectStatusData status in  projStatusResp.ProjectStatusList )
                        {
                            // Config is null here if the config response was missing or did not
                            // report FileCreated.
                            OnlineCommandHandler.UpdateProject(disp, this.Config, status );
                        }
                    }
                    ii++;
                }

                // Next, list of events.
                resp = comp.Responses[ ii ];
                if (resp is ListEventsResponse evResp)
                {
                    if (resp.Status == CommandResponse.CommandStatus.ListedEvents)
                    {
                        newEvents = new List<EventEntry>();
                        if (evResp.NeedsAttention)
                        {
                            // An empty event list that needs attention is shown as a single
                            // placeholder entry with id -1.
                            if (IEnumerableUtility.Any(evResp.Events, b => true))
                            {
                                foreach (EventEntry entry in evResp.Events)
                                {
                                    newEvents.Add(entry);
                                }
                            }
                            else
                            {
                                // newEvents is only held until CompleteConnect copies it into
                                // Events on the dispatcher. Both failure handlers discard it.
                                newEvents.Add(new EventEntry(-1, EventEntry.NoEntryMessage, Level.Info));
                            }
                        }
                    }
                    ii++;
                }

                // Next, system limits
                resp = comp.Responses[ ii ];
                if (resp is GetSystemLimitsResponse sysLimitsResp)
                {
                    if (resp.Status == CommandResponse.CommandStatus.GotSystemLimits)
                    {
                        SystemLimits.Instance = sysLimitsResp.SystemLimits;
                    }
                    ii++;
                }
                else
                {
                    SystemLimits.Instance = new SystemLimits();
                }

                // Next, license record
                resp = comp.Responses[ ii ];
                if(resp is GetLicenseRecordResponse licenseResp)
                {
                    if(resp.Status == CommandResponse.CommandStatus.GotLicenseRecord)
                    {
                        LicenseRecord.Instance = licenseResp.LicenseRecord;
                    }
                    ii++;
                }
                else
                {
                    throw new DeviceLoadException("Appliance license record could not be read.");
                }

                // Next, security db if available
                if (doSecDB)
                {
                    resp = comp.Responses[ ii ];
                    if (resp is GetSecurityDBResponse secDBResp)
                    {
                        if (resp.Status == CommandResponse.CommandStatus.GotSecurityDB)
                        {
                            this.SecurityDatabase = secDBResp.SecurityDB;
                        }
                        ii++;
                    }
                }

                // Next, Power mode
                if (!VersionLessThan(1, 0, 18))
                {
                    // ii is advanced here whatever the response type, unlike the earlier blocks.
                    resp = comp.Responses[ii++];
                    if ((resp is GetPowerModeResponse powerModeResp) && (resp.Status == CommandResponse.CommandStatus.GotPowerMode))
                    {
                        // Only display the power mode in the UI
                        PowerMode = powerModeResp.PowerMode;
                    }
                }
            }
            else
            {
                throw new DeviceLoadException("Load appliance unknown command failure.");
            }

            /*
             * Create the EditHandler:
             */
            EditHandler = new EditCommandHandler(this, Config, Comm, cmdFactory);
            // Both handlers are created even if Config was not loaded.
            OnlineHandler = new OnlineCommandHandler(this.Config, Comm, "guest");
        }

        /// <summary>
        /// Unload the online related config data
        /// </summary>
        public void UnloadConfig()
        {
            this.Config = null;

            EditHandler = null;

            OnlineHandler = null;
        }

        /// <summary>
        /// Complete connection.
        /// </summary>
        private delegate void FinishConnectHandler(string address, int port, ConnectionResults result, string message, Dispatcher dispatcher);

        private void CompleteConnect(string address, int port, ConnectionResults result, string message, Dispatcher dispatcher)
        {
            /*
             * Complete the connection process.
             * If it got this far it was successful!
             */
            IsConnecting = false;
            OnPropertyChanged("IsConnecting");

            if (newEvents != null)
            {
                foreach (EventEntry ent in newEvents)
                {
                    Events.Add(ent);
                }
            }

            newEvents = null;

            // Change our state
            this.ConfigurationType = ConfigType.Online;
            IsConnected = true;

            // Invoke all the necessary property changed events.
            OnPropertyChanged("Comm");
            OnPropertyChanged("Host");
            OnPropertyChanged("Port");
            OnPropertyChanged("ComputerName");
            OnPropertyChanged("WorkgroupName");

            OnPropertyChanged("NetworkSettings");
            OnPropertyChanged("SecurityDatabase");
            OnPropertyChanged("ConfigurationType");
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("IsActive");
            OnPropertyChanged("Mode");
            OnPropertyChanged("EditHandler");
            OnPropertyChanged("OnlineHandler");
            OnPropertyChanged("DeviceDetails");
            OnPropertyChanged("VersionStr1");
            OnPropertyChanged("VersionStr2");
            OnPropertyChanged("Config");

            // get license info
            GetLicenseInfo(dispatcher);

            // Invoke the Connected event.
            Connected?.Invoke(this, new ConnectedEventArgs(result, address, port, message));
        }

        /// <summary>
        /// Clear any license info
        /// </summary>
        public void ClearLicenseInfo()
        {
            /*
             * Simply clear the license options list...
             */
            licenseOptions.Clear();
        }
        /// <summary>
        /// Get License Info from Online Appliance.  If any kind of error is encountered, the local licenseOptions object is cleared.
        /// </summary>
        public void GetLicenseInfo(Dispatcher dispatcher)
        {
            // Build our composite command
            CompositeCommand cmd = new CompositeCommand();

            // Get the module status
            GetModuleStatusCommand moduleStatusCommand = new GetModuleStatusCommand();
            cmd.AddCommand(moduleStatusCommand);

            // Get the license info
            GetLicenseInfoCommand getLicenseInfoCommand = new GetLicenseInfoCommand();
            cmd.AddCommand(getLicenseInfoCommand);

            // Execute cmd
            var resp = Comm.SendCommand(cmd);

            // clear out the old data
            licenseOptions.Clear();

            // Both composite responses must be present with the expected status and type; any
            // other reply falls to the else branch, which marks licensed transactions halted and
            // shows "Expired". licenseOptions has already been cleared, so a failed query leaves
            // it empty.
            if (resp is CompositeCommandResponse compResp && compResp.Responses.Count >= 2 && compResp.Responses[0].Status == CommandResponse.CommandStatus.GotModuleStatus && compResp.Responses[1].Status == CommandResponse.CommandStatus.GotLicenseInfo
                && compResp.Responses[ 0 ] is GetModuleStatusResponse moduleStatusResponse && compResp.Responses[ 1 ] is LicenseInfoResponse licenseInfoResponse)
            {
                licenseInfo = licenseInfoResponse.LicenseInfo;
                foreach (KeyValuePair<string, string> option in licenseInfoResponse.LicenseInfo.Options)
                {
                    licenseOptions.Add(new LicenseOption(option.Key, option.Value));
                }

                // Store the 'is valid flag'
                if (false == licenseInfoResponse.LicenseInfo.IsValid)
                {
                    this.LicensedModuleTransactionsHalted = true;
                    LicenseExpirationText = "Expired";
                }
                else
                {
                    this.LicensedModuleTransactionsHalted = false;

                    //Unlimited - max date time
                    if (licenseInfoResponse.LicenseInfo.ExpirationTime == DateTime.MaxValue)
                    {
                        LicenseExpirationText = "Unlimited";
                    }
                    else if (licenseInfoResponse.LicenseInfo.ExpirationTime < moduleStatusResponse.CurrentTime)
                    {
                        LicenseExpirationText = "Expired";
                    }
                    else
                    {
                        LicenseExpirationText = licenseInfoResponse.LicenseInfo.ExpirationTime.ToShortDateString();
                    }
                }
            }
            else
            {
                this.LicensedModuleTransactionsHalted = true;
                this.LicenseExpirationText = "Expired";
            }
        }

        /// <summary>
        /// Check if the license is set to unlimited (max date time)
        /// </summary>
        /// <returns></returns>
        public bool IsLicenseUnlimited()
        {
            // This depends on the exact display strings set in GetLicenseInfo, so changing those
            // strings changes the result here.
            return LicenseExpirationText == "Unlimited";
        }

        /// <summary>
        /// Returns a text string about the license expiration for display to the user.
        /// </summary>
        /// <returns></returns>
        public string GetLicenseExpirationWarningText()
        {
            return LicenseExpirationText == "Expired" 
                ?
                $"License expired!"
                            :
                $"License expires on {LicenseExpirationText}.";
        }

        /// <summary>
        /// Finish the connection attempt despite the failure.
        /// </summary>
        /// <param name="address">Appliance address</param>
        /// <param name="port">Appliance port</param>
        /// <param name="result">Result of the connection attempt</param>
        /// <param name="message">Reason for failure</param>
        /// <param name="dispatcher">Dispatcher</param>
        private void SupportConnect(string address, int port, ConnectionResults result, string message, Dispatcher dispatcher)
        {
            IsConnecting = false;
            OnPropertyChanged("IsConnecting");
            newEvents = null;

            /*
            *  Allow user to still connect--and let them address the issues.
            */
            Connected?.Invoke(this, new ConnectedEventArgs(result, address, port, message));
        }

        /// <summary>
        /// Abort the connection and clean up.
        /// </summary>
        /// <param name="address">Appliance address</param>
        /// <param name="port">Appliance port</param>
        /// <param name="result">Result of the connection attempt</param>
        /// <param name="message">Reason for abort</param>
        /// <param name="dispatcher">Dispatcher</param>
        private void AbortConnect(string address, int port, ConnectionResults result, string message, Dispatcher dispatcher)
        {
            IsConnecting = false;
            OnPropertyChanged("IsConnecting");
            newEvents = null;
            // Disconnect does nothing unless IsConnected is true. A failed connect therefore
            // leaves Comm in place, and Close in the Inactive state is what disconnects it.
            Disconnect();
            Connected?.Invoke(this, new ConnectedEventArgs(result, address, port, message));
        }

        /// <summary>
        /// Go back to being disconnected
        /// </summary>
        public void Disconnect()
        {
            // The lost-connection flag is read and cleared before the IsConnected check, so it is
            // consumed even when there is nothing to disconnect. It is passed to Disconnected so
            // subscribers can tell a dropped link from a user disconnect.
            bool lostConnection = m_lostConnection;
            m_lostConnection = false;

            if (IsConnected)
            {
                var prevID = ComputerName;
                this.IsDisconnecting = true;

                // Subscribers are notified before DoDisconnect clears the state, so they can still
                // read Host, Config and the rest. IsDisconnecting is true during the call, which
                // lets SetLogin run from a handler.
                Disconnected?.Invoke( this, new DisconnectedEventArgs("Disconnected from " + prevID, lostConnection));

                DoDisconnect();

                OnPropertyChanged("Config");
                OnPropertyChanged("EditHandler");
                OnPropertyChanged("VersionStr1");
                OnPropertyChanged("IsLoaded");
                OnPropertyChanged("IsActive");
                OnPropertyChanged("ConfigurationDesc");
                OnPropertyChanged("ConfigurationType");
                OnPropertyChanged("Host");
                OnPropertyChanged("Port");
                OnPropertyChanged("Comm");
                OnPropertyChanged("OnlineHandler");
                OnPropertyChanged("SecurityDatabase");
                OnPropertyChanged("ComputerName");
                OnPropertyChanged("WorkgroupName");
                OnPropertyChanged("NetworkSettings");
                OnPropertyChanged("DeviceDetails");
                OnPropertyChanged("VersionStr2");
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("IsActive");
                OnPropertyChanged("Username");
                OnPropertyChanged("Password");
                OnPropertyChanged("UserPermissions");
            }
        }

        /// <summary>
        /// Comm is torn down before the heartbeat, and all cached device data is nulled.
        /// NetworkSnooperData is replaced rather than cleared, so references held elsewhere keep
        /// the old entries. Username and Password are kept, so a reconnect can reuse them.
        /// </summary>
        private void DoDisconnect()
        {
            this.IsDisconnecting = true;

            this.Comm?.Disconnect();
            this.Comm = null;

            this.OnlineHandler?.Disconnect();
            this.OnlineHandler = null;

            StopHeartbeat();
            HeartbeatClient?.Disconnect();
            HeartbeatClient = null;

            this.Config = null;
            EditHandler = null;
            VersionStr1 = null;
            IsLoaded = false;
            FileName = null;
            ConfigurationType = ConfigType.Inactive;
            SecurityDatabase = null;
            m_computerName = null;
            m_workgroupName = null;
            DeviceDetails = null;
            VersionStr2 = null;

            Events.Clear();
            IsConnected = false;
            Host = null;
            Port = 0;
            // UserPermissions is nulled here, so the checks in LoadOnlineConfig need a fresh
            // LoginCommand first.
            UserPermissions = null;
            NetworkSnoopers = null;
            NetworkSnooperData = new Dictionary<int, SnoopData>();

            this.IsDisconnecting = false;
        }

        #region Offline Mutators:
        /// <summary>
        /// (Offline) Create a new local Appliance
        /// </summary>
        /// <param name="file">Filename</param>
        public void Create(string file)
        {
            throw new NotImplementedException("Offline edits are not currently supported.");
        }

        /// <summary>
        /// (Offline) Load an Appliance from a local file
        /// </summary>
        /// <param name="file">Filename</param>
        public void Load(string file)
        {
            throw new NotImplementedException("Offline edits are not currently supported.");
        }

        /// <summary>
        /// (Offline) Put the Appliance online...
        /// </summary>
        public void GoOnline()
        {
            throw new NotImplementedException("Offline edits are not currently supported.");
        }

        /// <summary>
        /// (Offline) Put the Appliance into offline edit mode
        /// </summary>
        public void GoOffline()
        {
            throw new NotImplementedException("Offline edits are not currently supported.");
        }

        /// <summary>
        /// (Offline) Unload the Appliance and destroy it.
        /// </summary>
        public void Unload()
        {
            throw new NotImplementedException("Offline edits are not currently supported.");
        }
        #endregion
        #region Network Mutators:
        /// <summary>
        /// (Online) Set the login used to connect to this device.
        /// </summary>
        /// <param name="username">Login Username</param>
        /// <param name="password">Login Password</param>
        public void SetLogin(string username, string password)
        {
            // Changing the login is allowed while disconnected, or from inside a Disconnected
            // handler while IsDisconnecting is true.
            if (this.IsConnected && !this.IsDisconnecting)
            {
                throw new NotSupportedException("Changing login while connected is currently not supported!");
            }

            Username = username;
            Password = password;
            OnPropertyChanged("Username");
            OnPropertyChanged("Password");
        }
        #endregion

        /// <summary>
        /// Process an unsolicited command
        /// </summary>
        /// <param name="resp">Response from the appliance</param>
        /// <param name="contextObj">Context</param>
        private void HandleUnsolicitedCommand(CommandResponse resp, object contextObj)
        {
            if (resp is UnsolicitedCommandResponse ucr)
            {
                try
                {
                    (ucr.Cmd as CompositeEditCommand)?.executeStops(Config, Mode);

                    Config?.ExecuteCommand("unsolicited", ucr.Cmd);
                }
                catch (Exception )
                {
                    // Keep it rolling
                }
            }
        }

        /// <summary>
        /// This function will be called by the OnlineCommandHandler when ever an
        /// endpoint event is received from the appliance.
        /// </summary>
        /// <param name="details"></param>
        public void FireEndpointEvent(BFEndpointStatusEvent details)
        {
            EndpointEvent?.Invoke(this, details);
        }

        public void FireDebugMapEvent(DebugMapResultsEvent eventObj)
        {
            DebugMapEvent?.Invoke(this, new DebugMapEventArgs(eventObj.MapPath, eventObj.Data));
        }

        private void HandleConnectionLost()
        {
            // The flag must be set before Disconnect, which reads and clears it to tell
            // subscribers the link dropped.
            m_lostConnection = true;

            // Disconnect first which is incredibly important, but next leave a message for the UI that has nothing to do with disconnecting
            Disconnect();
        }

        #region Heartbeat Methods

        /// <summary>
        /// Method to invoke if the supplied heartbeat connection was lost
        /// </summary>
        private void HeartbeatConnectionLost()
        {
            m_lostConnection = true;

            // Just disconnect as we need to show a special message about disconnecting that is based on the lost connection state
            Disconnect();
        }

        /// <summary>
        /// Method to stop the heartbeat process if it is running
        /// </summary>
        public void StopHeartbeat()
        {
            if (m_heartbeatTimer != null)
            {
                // The timer is stopped before it is disposed. A tick already running on the pool
                // can still complete after this point.
                m_heartbeatTimer.Change(-1, -1);
                m_heartbeatTimer.Dispose();
                m_heartbeatTimer = null;
            }
        }

        /// <summary>
        /// Method invoked when the heartbeat timer ticks
        /// </summary>
        /// <param name="state">Unused</param>
        private void OnHeartbeat(object state)
        {
            // If the client was never created, do not continue
            if (HeartbeatClient == null || m_heartbeatDisabled)
            {
                return;
            }

            if (IsConnected)
            {
                // If we haven't received a reply to one, attempting to send another
                // is futile, which is why the count is one...
                if (m_heartbeatCounter >= 1)
                {
                    m_heartbeatDisabled = true;
                    HeartbeatClient.HeartbeatTimeout();
                }
                else
                {
                    m_heartbeatCounter++;
                    HeartbeatClient.SendHeartbeatAsync(HandleHeartbeatResponse);
                }
            }
        }

        /// <summary>
        /// Handles the asynchrous reply to a heartbeat message
        /// </summary>
        private void HandleHeartbeatResponse()
        {
            m_heartbeatCounter = 0;
        }

        #endregion

        /// <summary>
        /// Fires property changed event
        /// </summary>
        /// <param name="property"></param>
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Close the connection
        /// </summary>
        public void Close()
        {
            switch(ConfigurationType)
            {
                case ConfigType.Online:
                    Disconnect();
                    break;
                case ConfigType.Offline:
                    Unload();
                    break;
                case ConfigType.Inactive:
                default:
                    // Inactive covers a connect that never completed. Comm may still hold a client
                    // that was created by Connect and must be closed here.
                    if (Comm != null)
                    {
                        Comm.Disconnect();
                        Comm = null;
                    }
                    break;
            }
        }
    }
}
