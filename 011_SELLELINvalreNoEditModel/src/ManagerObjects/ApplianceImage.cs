/*
 * ApplianceImage keeps the client-side picture of one networked appliance: its address, port, host
 * name, device details, versions, mode and project list. It raises property-change, connect,
 * disconnect and reboot-request events. It is built either from explicit values or from an XML
 * element through Import, and Export writes IP, Port and HostName back out. Connect pings the host
 * and opens an SslNetCommClient. It then sends one composite command for mode, project status and,
 * when details are unknown, device ID, and passes the results to CompleteConnect on the given
 * dispatcher when it is still running. Disconnect and Unload close the client and clear the cached
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Xml;
using Utils = SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.EditModel.ManagerObjects
{
    /// <summary>
    /// Carries a reason and two durations from RequestReboot to RebootRequested handlers; the
    /// values are stored exactly as given, with no checks.
    /// </summary>
    public class RebootingEventArgs : EventArgs
    {
        public TimeSpan EstimatedDuration { get; private set; }
        public TimeSpan ReconnectDuration { get; private set; }
        public string Reason { get; private set; }

        public RebootingEventArgs(string reason, TimeSpan duration, TimeSpan reconnectLength)
        {
            EstimatedDuration = duration;
            ReconnectDuration = reconnectLength;
            Reason = reason;
        }
    }

    public class ApplianceImage : INotifyPropertyChanged, Utils.IXMLConvertable, Utils.IXMLExportable, IApplianceConnectionService
    {
        /// <summary>
        /// Cleared and refilled by CompleteConnect and cleared by Unload, but never replaced, so
        /// views bound through StatusData keep seeing the same instance.
        /// </summary>
        private readonly ObsProjStatusCollection _projects = new ObsProjStatusCollection();
        public delegate void ConnectedEventHandler(object sender, bool success, string msg);

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<RebootingEventArgs> RebootRequested;

        /// <summary>
        /// Starts out Disconnected and is changed only through the ConnectionState setter, so the
        /// change notifications always fire.
        /// </summary>
        private ConnectionState _mConnectionState = ConnectionState.Disconnected;
        private string _hostName;
        private IPAddress _address;
        private int _port;
        private readonly ICommandFactory _cmdFactory;
        private ICommClient _comm;
        private DeviceInfo _deviceDetails;
        private string _yfVersion;
        private string _bfVersion;
        private Config.Mode _mode;
        private bool _needsAttention;

        /// <summary>
        /// When id is non-null, Connect does not ask the appliance for its device ID, so the given
        /// host name and versions are kept.
        /// </summary>
        public ApplianceImage(ICommandFactory commandFactory, IPAddress ip, int port, DeviceInfo id, string computerName, string yfVersion, string bfVersion)
        {

            _address = ip;
            _port = port;
            _cmdFactory = commandFactory;
            _deviceDetails = id;
            _hostName = computerName;
            _yfVersion = yfVersion;
            _bfVersion = bfVersion;
        }

        /// <summary>
        /// Only IP, Port and HostName are restored and the device details stay null, so the first
        /// Connect fetches the device ID and may replace the host name.
        /// </summary>
        public ApplianceImage(ICommandFactory factory, XmlElement elem)
        {
            _cmdFactory = factory;
            Import(elem);
        }

        public void Import(XmlElement elem)
        {
            // IPAddress.Parse and int.Parse throw FormatException if an attribute is missing or
            // malformed, so a bad element fails construction.
            _address = IPAddress.Parse(elem.GetAttribute("IP"));
            // Invariant culture matches Export, so the port round-trips the same way on any
            // machine locale.
            _port = int.Parse(elem.GetAttribute("Port"), System.Globalization.CultureInfo.InvariantCulture);
            _hostName = elem.GetAttribute("HostName");
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("Appliance");
            elem.SetAttribute("IP", _address.ToString());
            elem.SetAttribute("Port", _port.ToString(System.Globalization.CultureInfo.InvariantCulture));
            elem.SetAttribute("HostName", _hostName);
            return elem;
        }

        /// <summary>
        /// Runs Connect on a background thread, so an open attempt does not keep the process alive.
        /// The dispatcher travels through Start's object argument, and the bool result is dropped,
        /// so callers learn the outcome only from the Connected event.
        /// </summary>
        public void ConnectAsync(Dispatcher disp)
        {
            System.Threading.Thread t = new System.Threading.Thread(ConnectAsyncUtil)
                { IsBackground = true, Name = "Connect To " + HostName };
            t.Start(disp);
        }

        private void ConnectAsyncUtil(object app)
        {
            this.Connect(app as Dispatcher);
        }

        /// <summary>
        /// The addr and port arguments are ignored; this connects asynchronously to the stored
        /// address and port.
        /// </summary>
        public void Connect(string addr, int port, Dispatcher disp)
        {
            ConnectAsync(disp);
        }

        public void Connect() => this.Connect(null);
        /// <summary>
        /// Blocks until finished. It returns true at once when already connected, and returns false
        /// without raising any event or setting IsConnecting when no address is stored.
        /// </summary>
        public bool Connect(Dispatcher dispatcher)
        {
            if (ConnectionState == ConnectionState.Connected) return true;

            bool newName = false;
            bool haveComm = false;
            if (_address == null) return false;
            try
            {
                IsConnecting = true;
                var pingSender = new Ping();
                // The timeout is the appliance init timeout in milliseconds, for example 5 seconds
                // becomes 5000. A failed or missing reply throws into the catch below, so a host
                // that does not answer ping can never be connected.
                PingReply reply = pingSender.Send(_address, Convert.ToInt32(Appliance.INIT_COMM_TIMEOUT.TotalMilliseconds));
                if ((reply == null) || (reply.Status != IPStatus.Success)) throw new Exception("Failed to contact host.");

                // HandleUnsolicitedCommand is registered here as the callback for commands the
                // appliance pushes without a request.
                _comm = new SslNetCommClient(_address.ToString(), _port, _cmdFactory, dispatcher,
                    HandleUnsolicitedCommand, null);

                haveComm = _comm.Connect();
                if (!haveComm)
                {
                    _comm = null;
                    throw new Exception("Failed to connect to appliance.");
                }

                // The responses are read by position below: 0 is mode, 1 is project status and 2
                // is device ID, so the AddCommand order must match these indexes.
                CompositeCommand init = new CompositeCommand();
                init.AddCommand(new GetModeCommand());
                init.AddCommand(new GetProjectStatusCommand(null, false));
                // if we don't have this info, we need to sync the device details with the appliance
                // which means getting them from the appliance
                if (_deviceDetails == null)
                    init.AddCommand(new GetDeviceIDCommand());

                CompositeCommandResponse initResponse = (_comm.SendCommand(init)) as CompositeCommandResponse;
                if (initResponse == null) throw new Exception("Failed to initialize appliance.");
                List<ProjectStatus> projectStatus = new List<ProjectStatus>();
                CommandResponse resp = initResponse.Responses[0];
                GetModeResponse mode = resp as GetModeResponse;
                // Writes the fields directly instead of going through the properties;
                // CompleteConnect then raises Mode and NeedsAttention unconditionally.
                if ((mode != null) && (resp.Status == CommandResponse.CommandStatus.GotMode))
                {
                    _mode = mode.Mode;
                    _needsAttention = mode.NeedsAttention;
                }
                resp = initResponse.Responses[1];
                GetProjectStatusResponse statResp = resp as GetProjectStatusResponse;
                if ((statResp != null) && (resp.Status == CommandResponse.CommandStatus.GotProjectStatus))
                {
                    foreach (ProjectStatusData pr in statResp.ProjectStatusList)
                    {
                        projectStatus.Add(pr.ProjectStatus);
                    }
                }

                // Repeats the condition used when building the command, so index 2 is read only
                // when the device ID command was actually added.
                if (_deviceDetails == null)
                {
                    resp = initResponse.Responses[2];
                    GetDeviceIDResponse devResp = resp as GetDeviceIDResponse;
                    if ((devResp != null) && (resp.Status == CommandResponse.CommandStatus.GotDeviceID))
                    {
                        _deviceDetails = devResp.DeviceID;
                        _hostName = devResp.ComputerName;
                        newName = true;
                        _bfVersion = devResp.BFVersion;
                        _yfVersion = devResp.YFVersion;
                    }
                }

                // Invoke is synchronous, so this thread waits until CompleteConnect has run on the
                // dispatcher thread. newName is the first delegate argument and the array supplies
                // the remaining three.
                if (dispatcher != null && !dispatcher.HasShutdownFinished)
                {
                    dispatcher.Invoke(DispatcherPriority.Normal,
                          new ConnectedComplete(CompleteConnect), newName, new object[]
                          {true, "Successfully connected.", projectStatus});
                }
                else
                {
                    CompleteConnect(newName, true, "Successfully connected.", projectStatus);
                }
                return true;
            }
            catch (Exception b)
            {
                // haveComm is true only after the client connected, so a failure after that point,
                // such as a failed init, closes it. When the client's own connect failed, _comm
                // was already cleared.
                if (haveComm && _comm != null)
                {
                    _comm.Disconnect();
                    _comm = null;
                }
                // The failure path passes a null project list, which is safe because
                // CompleteConnect enumerates it only on success.
                if (dispatcher != null && !dispatcher.HasShutdownFinished)
                {
                    dispatcher.Invoke(DispatcherPriority.Normal,
                                                new ConnectedComplete(CompleteConnect), newName, new object[]
                                                { false, b.Message, null});
                }
                else
                {
                    CompleteConnect(newName, false, b.Message, null);
                }
                return false;
            }
        }

        public delegate void ConnectedComplete(bool newName, bool success, string msg, IEnumerable<ProjectStatus> projectStatus);
        /// <summary>
        /// Clears the project list before refilling it, so a reconnect does not duplicate entries.
        /// On failure it drops only a Connected state to Disconnected. Either way, IsConnecting is
        /// reset and Connected fires with Success or UnknownFailure.
        /// </summary>
        private void CompleteConnect(bool newName, bool success, string message, IEnumerable<ProjectStatus> projectStatus)
        {
            if (newName)
            {
                OnPropertyChanged("HostName");
                OnPropertyChanged("DisplayAddress");
            }
            OnPropertyChanged("Comm");
            OnPropertyChanged("Mode");
            OnPropertyChanged("NeedsAttention");
            _projects.Clear();
            if (success)
            {
                ConnectionState = ConnectionState.Connected;
                foreach (var project in projectStatus)
                {
                    _projects.Add(project);
                }
            }
            else if (ConnectionState == ConnectionState.Connected)
            {
                ConnectionState = ConnectionState.Disconnected;
            }
            IsConnecting = false;
            // Address is non-null here because Connect returns early when no address is stored.
            Connected?.Invoke(this, new ConnectedEventArgs(success ? ConnectionResults.Success : ConnectionResults.UnknownFailure, Address.ToString(), Port, message));
        }

        /// <summary>
        /// Raises IsConnected together with ConnectionState because IsConnected is derived from it.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get => _mConnectionState; set
            {
                if (_mConnectionState != value)
                {
                    _mConnectionState = value;
                    OnPropertyChanged("ConnectionState");
                    OnPropertyChanged("IsConnected");
                }
            }
        }

        /// <summary>
        /// Set true at the start of a connect attempt and cleared only in CompleteConnect.
        /// </summary>
        public bool IsConnecting { get; private set; }
        public bool IsConnected => ConnectionState == ConnectionState.Connected;

        public DeviceInfo Details => _deviceDetails;
        public string YfVersion => _yfVersion;
        public string BfVersion => _bfVersion;
        public ICommClient Comm => _comm;
        public string HostName => _hostName;
        public IPAddress Address => _address;
        public int Port => _port;
        public Config.Mode Mode
        {
            get { return _mode; }
            set
            {
                if (value != _mode)
                {
                    _mode = value;
                    OnPropertyChanged("Mode");
                }
            }
        }
        public bool NeedsAttention
        {
            get { return _needsAttention; }
            set
            {
                if (value != _needsAttention)
                {
                    _needsAttention = value;
                    OnPropertyChanged("NeedsAttention");
                }
            }
        }

        public ObsProjStatusCollection StatusData => _projects;

        /// <summary>
        /// When the state is not Disconnected, Unload closes the client (it acts only when
        /// Connected) and the state is reset. Otherwise any leftover client is closed. Disconnected
        /// fires on every call, even when nothing changed.
        /// </summary>
        public void Disconnect()
        {
            if (ConnectionState != ConnectionState.Disconnected)
            {
                Unload();
                ConnectionState = ConnectionState.Disconnected;
            }
            else if (Comm != null)
            {
                Comm.Disconnect();
                _comm = null;
            }
            Disconnected?.Invoke(this, new DisconnectedEventArgs("Disconnected", false));
        }

        /// <summary>
        /// Clearing the details makes the next Connect request the device ID again, which may
        /// refresh the host name and versions.
        /// </summary>
        private void Unload()
        {
            if (ConnectionState == ConnectionState.Connected)
            {
                if (_comm != null)
                {
                    _comm.Disconnect();
                    _comm = null;
                    OnPropertyChanged("Comm");
                }
                _deviceDetails = null;
                OnPropertyChanged("Details");

                _projects.Clear();
            }
        }

        /// <summary>
        /// Completion callback for UpdateMode. It goes through the properties, so notifications
        /// fire only when a value really changes.
        /// </summary>
        private void ModeUpdated(CommandResponse resp, object contextObj)
        {
            GetModeResponse mode = resp as GetModeResponse;
            if ((mode != null) && (resp.Status == CommandResponse.CommandStatus.GotMode))
            {
                Mode = mode.Mode;
                NeedsAttention = mode.NeedsAttention;
            }
        }

        /// <summary>
        /// Needs an open client: Comm is dereferenced directly, so this throws
        /// NullReferenceException when not connected.
        /// </summary>
        public void UpdateMode(Dispatcher dispatcher)
        {
            Command cmd = new GetModeCommand();
            Comm.SendCommandAsync(cmd, null, ModeUpdated, dispatcher);
        }

        /// <summary>
        /// Only raises RebootRequested; it sends nothing to the appliance itself.
        /// </summary>
        public void RequestReboot(string reason, TimeSpan duration, TimeSpan reconnectLength)
        {
            RebootRequested?.Invoke(this, new RebootingEventArgs(reason, duration, reconnectLength));
        }

        private void HandleUnsolicitedCommand(CommandResponse resp, object contextObj)
        {
            UnsolicitedCommandResponse cmdResp = resp as UnsolicitedCommandResponse;
            if (cmdResp != null)
            {
                // Only browse-apps commands are acted on and others are ignored. Context is set to
                // this image before Execute, and any exception is discarded so a bad pushed
                // command does not escape into the comm client's callback.
                IBrowseAppsCommand browseCmd = cmdResp.Cmd as IBrowseAppsCommand;
                if (browseCmd != null)
                {
                    try
                    {
                        browseCmd.Context = this;
                        cmdResp.Cmd.Execute("unsolicited", null);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Reacts to a lost connection by running the normal Disconnect path, which also raises the
        /// Disconnected event.
        /// </summary>
        private void HandleConnectionLost()
        {
            Disconnect();
        }

        /// <summary>
        /// CallerMemberName would fill in the caller's name when no argument is given, but every
        /// call here passes the property name explicitly.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
