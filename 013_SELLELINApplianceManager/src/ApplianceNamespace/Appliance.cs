/*
 * Holds the client-side state for one managed appliance: identity, mode, status, events, security,
 * plugin, configuration and the network connection. Each lifecycle step is an operation object
 * built in Init whose Do* method runs on a worker task. Connect opens a ClientConnection with
 * basic command factories and reads type, identity and mode. Load then logs in, runs UpdateManager
 * and UpdatePlugin (which rebuilds the connection with the plugin's factories), logs in again and
 * lets LoadConfig fetch configuration, security, status, licensing and limits in one composite
 * command. Heartbeat polls according to State, Disconnect and Unload tear down in reverse after
 * locking and cancelling the other operations, and Reconnect chains timer-driven Connect retries
 * into a fresh Load through Finished events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.Utilities;

using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Commands;
using SELLELIN.valreNo.CommBase.Commands.Files;
using SELLELIN.valreNo.CommBase.Security;


using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Support;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.AppliancePluginLibrary.Exceptions;

using System.Windows;
using System.Diagnostics;





using MvvmPearls;

using System.Windows.Threading;
using SELLELIN.ApplianceManager.ServiceImplementations;
using System.IO;
using UITools.Utilities;
using MvvmPearls.Threading;
using SELLELIN.ApplianceManager.Properties;
using System.IO.Compression;

namespace SELLELIN.ApplianceManager.ApplianceNamespace
{
    /// <summary>
    /// Observable model of a single appliance. Two instances compare equal when their SerialNum
    /// values match, whatever their host or state.
    /// </summary>
    public class Appliance : ObservableObject, IAppliance, IEquatable<IAppliance>, IXMLConvertable, IXMLExportable, IDisposable
    {
        /// <summary>
        /// Compared with Equals against the interface version the appliance reports in
        /// DoUpdatePlugin; a different string makes the plugin update fail before any plugin is
        /// downloaded or located.
        /// </summary>
        private const string PluginInterfaceVersion = "1";
        /// <summary>
        /// File name given to the main manager library when it is downloaded into the temporary
        /// update folder.
        /// </summary>
        private static readonly string APPMGR_FILE = "ApplianceManager.dll";
        
        /// <summary>
        /// Leaves Host null; DoConnect and DoUpdatePlugin call Host.ToString(), so Import or a
        /// StartReconnect overload that takes a host must supply one before connecting.
        /// </summary>
        public Appliance()
        {
            Init();
        }

        /// <summary>
        /// Stores the address used by every later ClientConnection, then runs the same Init as the
        /// parameterless constructor.
        /// </summary>
        public Appliance(IPAddress host)
        {
            this.Host = host;
            Init();
        }

        /// <summary>
        /// Builds every piece of mutable state and all operation objects; both constructors depend
        /// on it, so nothing here may be touched before it runs. Each operation wraps a Do* method,
        /// runs on ServicesContainer.WorkerTasks and names this appliance as Owner. Most use
        /// DuplicateProcessMode.Reject; Reconnect and UpdateLicense use ConsolidateNew.
        /// </summary>
        private void Init()
        {
            m_description = new ApplianceDescription();
            Mode = ConfigBase.Mode.Halted;
            Status = new ApplianceStatus();
            // The handler is attached before any event is added, so NeedsAttention follows the
            // collection from its first change.
            Events = new ObsEventCollection();
            Events.CollectionChanged += Events_CollectionChanged;
            Security = new ApplianceSecurity();

            // Set through the property so the derived IsDisconnected, IsConnected and IsLoaded
            // notifications are raised together with State.
            State = ApplianceState.Disconnected;

            ReconnectTimer = new ReconnectTimer();

            // DoConnect writes a ConnectResult into Connect.Data on every outcome it reports, so
            // Load can copy that detail when the nested connect fails.
            Connect = new OperationWithStatusAndData<ConnectResult>(new Operation<StatusResult>(DoConnect, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            })
            {
                Description = "Connecting to appliance..."
            };

            // AllowCancellation is false so a started disconnect always runs through its unlock
            // steps at the end; leaving it half done would keep Load, Connect and both update
            // operations locked.
            Disconnect = new OperationWithStatus(new Operation<StatusResult>(DoDisconnect, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
                AllowCancellation = false,
            })
            {
                Description = "Disconnecting from the appliance..."
            };

            // Wrapped in OperationWithProgress so DoLoad receives a progress reporter, whose
            // percentages run 0, 15, 20, 35, 55, 65 and then 85 to 100 as the steps pass.
            Load = new OperationWithStatusAndData<LoadResult>(new OperationWithProgress<StatusResult, IProgressPercentage>(DoLoad, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            })
            {
                UpdateMessage = true,
                Description = "Loading appliance configuration..."
            };

            // Not cancellable: DoUnload locks Load and only unlocks it at its end, so stopping
            // halfway would leave Load locked.
            Unload = new OperationWithStatus(new Operation<StatusResult>(DoUnload, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
                AllowCancellation = false,
            })
            {
                Description = "Unloading appliance configuration..."
            };

            // DoReconnect returns a Task instead of a StatusResult, and no Description is set
            // here; StartReconnect and InitiateReconnect set Description to the reconnect reason.
            Reconnect = new OperationWithStatusAndData<LoadResult>(new Operation<StatusResult>(this.DoReconnect, DuplicateProcessMode.ConsolidateNew)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            });

            // Started and awaited by DoLoad, and awaited again at the top of DoUpdatePlugin, so
            // the manager check always finishes before the plugin step reads anything.
            UpdateManager = new OperationWithStatus(new OperationWithProgress<StatusResult, IProgressPercentage>(DoUpdateManager, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            })
            {
                Description = "Checking for updates..."
            };

            // Replaces the connection and the command factories on success, which is why DoLoad
            // logs in a second time after it.
            UpdatePlugin = new OperationWithStatus(new OperationWithProgress<StatusResult, IProgressPercentage>(DoUpdatePlugin, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            })
            {
                Description = "Checking plugin version...",
            };

            // Run and Stop both end in DoSetMode and differ only in the mode they request.
            Run = new OperationWithStatus(new Operation<StatusResult>(DoRun, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            })
            {
                Description = "Starting appliance..."
            };

            Stop = new OperationWithStatus(new Operation<StatusResult>(DoStop, DuplicateProcessMode.Reject)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            })
            {
                Description = "Stopping appliance..."
            };

            // Re-reads licensing from the appliance; on failure DoUpdateLicensing starts Unload.
            UpdateLicense = new OperationWithStatus(new Operation<StatusResult>(DoUpdateLicensing, DuplicateProcessMode.ConsolidateNew)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
            })
            {
                Description = "Updating appliance licensing information..."
            };
        }

        /// <summary>
        /// Restores the fields that Export writes. IPAddress.Parse, the Version constructor and
        /// uint.Parse all throw when an attribute is missing or malformed, so a bad element aborts
        /// the import partway with some fields already assigned. Example: ApplianceVersion "2.1.7"
        /// becomes Version 2.1.7 and SerialNum "1042" becomes 1042.
        /// </summary>
        public void Import(IXmlElement elem)
        {
            this.Host = IPAddress.Parse(elem.GetAttribute("Host"));
            this.Name = elem.GetAttribute("Name");
            this.ApplianceType = elem.GetAttribute("ApplianceType");
            this.ApplianceVersion = new Version(elem.GetAttribute("ApplianceVersion"));
            this.SerialNum = uint.Parse(elem.GetAttribute("SerialNum"));
        }

        /// <summary>
        /// Writes the same five attributes Import reads, so an exported element can be imported
        /// again. Host and ApplianceVersion must be non-null because ToString is called on both.
        /// </summary>
        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement applianceElem = doc.CreateElement("Appliance");
            applianceElem.SetAttribute("Host", this.Host.ToString());
            applianceElem.SetAttribute("Name", this.Name);
            applianceElem.SetAttribute("ApplianceType", this.ApplianceType);
            applianceElem.SetAttribute("ApplianceVersion", this.ApplianceVersion.ToString());
            applianceElem.SetAttribute("SerialNum", this.SerialNum.ToString());
            return applianceElem;
        }

        /// <summary>
        /// Plain auto-property without change notification; read when each ClientConnection is
        /// created, so changing it only affects the next connect.
        /// </summary>
        public IPAddress Host { get; set; }

        /// <summary>
        /// The argument objects are created once per type and reused by every instance when raising
        /// the notification.
        /// </summary>
        private static PropertyChangedEventArgs _nameArgs = ObservableHelper.CreateArgs<Appliance>(x => x.Name);
        private string m_name;
        public string Name
        {
            get { return m_name; }
            set
            {
                // Notifies only on a real change, so assigning the same name again raises nothing.
                if (m_name != value)
                {
                    m_name = value;
                    RaisePropertyChanged(_nameArgs);
                }
            }
        }

        private static PropertyChangedEventArgs _applianceTypeArgs = ObservableHelper.CreateArgs<Appliance>(x => x.ApplianceType);
        private string m_applianceType;
        /// <summary>
        /// Set only by DoConnect from the appliance's reply or by Import; DoUpdatePlugin passes it
        /// to LocatePlugin to choose the plugin.
        /// </summary>
        public string ApplianceType
        {
            get { return m_applianceType; }
            private set
            {
                if (m_applianceType != value)
                {
                    m_applianceType = value;
                    RaisePropertyChanged(_applianceTypeArgs);
                }
            }
        }

        private static PropertyChangedEventArgs _appVersionArgs = ObservableHelper.CreateArgs<Appliance>(x => x.ApplianceVersion);
        private System.Version m_appVersion;
        /// <summary>
        /// Filled from the appliance-type reply during connect; the Version constructor there
        /// throws on a malformed version string.
        /// </summary>
        public System.Version ApplianceVersion
        {
            get { return m_appVersion; }
            private set
            {
                if (m_appVersion != value)
                {
                    m_appVersion = value;
                    RaisePropertyChanged(_appVersionArgs);
                }
            }
        }

        /// <summary>
        /// The lambda boxes the uint so the helper receives an object-typed expression. SerialNum
        /// is the sole input to Equals and GetHashCode.
        /// </summary>
        private static PropertyChangedEventArgs _serialNumArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.SerialNum);
        private uint m_serialNum;
        public uint SerialNum
        {
            get { return m_serialNum; }
            set
            {
                if (m_serialNum != value)
                {
                    m_serialNum = value;
                    RaisePropertyChanged(_serialNumArgs);
                }
            }
        }

        /// <summary>
        /// Created empty in Init and filled by Initialize with the device-ID reply during connect;
        /// it is never replaced, so bindings to it stay valid across reconnects.
        /// </summary>
        private ApplianceDescription m_description;
        public ApplianceDescription Description
        {
            get { return m_description; }
        }

        private static PropertyChangedEventArgs _workgroupArgs = ObservableHelper.CreateArgs<Appliance>(x => x.WorkgroupName);
        private string m_workgroup;
        public string WorkgroupName
        {
            get { return m_workgroup; }
            set
            {
                if (m_workgroup != value)
                {
                    m_workgroup = value;
                    RaisePropertyChanged(_workgroupArgs);
                }
            }
        }
        
        /// <summary>
        /// Counts heartbeat sends whose continuation has not yet run; the private Heartbeat
        /// disconnects once it reaches 30 and resets it whenever a reply arrives or a connect
        /// succeeds.
        /// </summary>
        private static PropertyChangedEventArgs _heartbeatCounter = ObservableHelper.CreateArgs<Appliance>(x => x.HeartbeatCounter);
        private int m_heartbeatCounter = 0;
        public int HeartbeatCounter
        {
            get { return m_heartbeatCounter; }
            set
            {
                if (m_heartbeatCounter != value)
                {
                    m_heartbeatCounter = value;
                    RaisePropertyChanged(_heartbeatCounter);
                }
            }
        }

        public string CurrentTimezone { get; set; }

        public bool DST { get; set; }

        /// <summary>
        /// Points a UI-capable configuration back at this appliance; a null configuration or one
        /// that does not implement IUIConfig is left alone.
        /// </summary>
        private void UpdateApplianceReference()
        {
            var uiConfig = this.UIConfig;
            
            if (uiConfig != null)
            {
                uiConfig.Appliance = this;
            }
        }

        private ConfigBase m_config;
        /// <summary>
        /// The setter raises no change notification but always refreshes the configuration's
        /// back-reference; UIConfig is derived from this field.
        /// </summary>
        public ConfigBase Config 
        {
            get { return m_config; }
            private set
            {
                this.m_config = value;
                UpdateApplianceReference();
            }
        }

        /// <summary>
        /// Null while no configuration is loaded or when the loaded configuration does not
        /// implement IUIConfig.
        /// </summary>
        public IUIConfig UIConfig
        {
            get { return this.m_config as IUIConfig; }
        }

        private static PropertyChangedEventArgs _modeArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.Mode);
        private ConfigBase.Mode m_mode;
        /// <summary>
        /// Unlike most properties here, the setter raises a notification on every assignment, so
        /// each heartbeat that reads the mode notifies bound views even when the mode is unchanged.
        /// </summary>
        public ConfigBase.Mode Mode
        {
            get { return m_mode; }
            set
            {
                m_mode = value;
                RaisePropertyChanged(_modeArgs);
            }
        }

        public ApplianceStatus Status { get; private set; }

        /// <summary>
        /// Recomputes NeedsAttention after every change, so adding the first event sets it true and
        /// Clear sets it false.
        /// </summary>
        void Events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NeedsAttention = Events.Any();
        }

        private static PropertyChangedEventArgs _needsAttentionArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.NeedsAttention);
        private bool m_needsAttention;
        public bool NeedsAttention 
        {
            get { return m_needsAttention; }
            set 
            {
                if (m_needsAttention != value)
                {
                    m_needsAttention = value;
                    RaisePropertyChanged(_needsAttentionArgs);
                }
            }
        }

        public ObsEventCollection Events { get; private set; }

        /// <summary>
        /// Replaced by LoadConfig and DoUpdateLicensing before HandleLicenseUpdate runs, because
        /// that method works on this property.
        /// </summary>
        public ILicenseManager Licensing { get; private set; }

        /// <summary>
        /// Assigned a lazy LINQ projection, so each enumeration walks the dictionary again and
        /// creates new SystemLimitValue objects.
        /// </summary>
        public IEnumerable<SystemLimitValue> SystemLimits { get; private set; }

        public SecurityDB SecurityDatabase { get; set; }
        public IApplianceSecurity Security { get; private set; }

        /// <summary>
        /// Both counts come from the device-ID reply during connect and keep their values after a
        /// disconnect.
        /// </summary>
        public uint nEthernetPorts { get; private set; }
        public uint nSerialPorts { get; private set; }

        /// <summary>
        /// The single live connection; DoConnect and DoUpdatePlugin replace it, DoDisconnect and
        /// Dispose disconnect it and set it to null, so it is null whenever no connection is open.
        /// </summary>
        private ClientConnection m_client;

        /// <summary>
        /// Exposes the connection through IComm; null while disconnected, which Heartbeat and
        /// DoSetMode rely on.
        /// </summary>
        public IComm Comm 
        {
            get
            {
                return m_client;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when no connection exists.
        /// </summary>
        public ICommClient CommClient
        {
            get 
            {
                if (m_client == null)
                { return null; }
                return m_client.CommClientInterface; 
            }
        }

        /// <summary>
        /// Raised after the Plugin property notification, only when a different plugin instance is
        /// assigned.
        /// </summary>
        public event EventHandler PluginChanged;

        private static PropertyChangedEventArgs _pluginArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.Plugin);
        private IPlugin1 m_plugin;
        /// <summary>
        /// Compares by reference, so assigning the same instance raises nothing, while assigning
        /// null after a plugin raises both notifications.
        /// </summary>
        public IPlugin1 Plugin
        {
            get { return m_plugin; }
            set
            {
                if (!Object.ReferenceEquals(this.m_plugin, value))
                {
                    this.m_plugin = value;
                    RaisePropertyChanged(_pluginArgs);
                    EventHandlerUtility.Raise(this.PluginChanged, this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Joins the user's base folder with the plugin's document folder; reading it while Plugin
        /// is null throws.
        /// </summary>
        public string ApplianceDocumentPath
        {
            get
            {
                return Path.Combine(FileDialogUtility.GetBaseUserFolder(), Plugin.DocumentFolder);
            }
        }

        /// <summary>
        /// Holds the basic admin and CommBase factories after DoConnect and the plugin's own set
        /// after DoUpdatePlugin; each ClientConnection is built from whichever set is current.
        /// </summary>
        public CommandFactorySet CommandFactories { get; private set; }

        private static PropertyChangedEventArgs _appStateArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.State);
        
        private ApplianceState m_appState;
        /// <summary>
        /// On a change, also raises the notifications for IsDisconnected, IsConnected and IsLoaded,
        /// because those are computed from this field and have no setters of their own.
        /// </summary>
        public ApplianceState State
        {
            get { return m_appState; }
            set
            {
                if (m_appState != value)
                {
                    m_appState = value;
                    RaisePropertyChanged(_appStateArgs);
                    RaisePropertyChanged(_disconnectedArgs);
                    RaisePropertyChanged(_connectedArgs);
                    RaisePropertyChanged(_loadedArgs);
                }
            }
        }

        private static PropertyChangedEventArgs _disconnectedArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.IsDisconnected);
        public bool IsDisconnected
        {
            get { return m_appState == ApplianceState.Disconnected; }
        }

        private static PropertyChangedEventArgs _connectedArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.IsConnected);
        public bool IsConnected
        {
            // True in both Connected and Loaded, so DoConnect treats a loaded appliance as already
            // connected.
            get { return m_appState == ApplianceState.Connected || m_appState == ApplianceState.Loaded; }
        }

        private static PropertyChangedEventArgs _loadedArgs = ObservableHelper.CreateArgs<Appliance>(x => (object)x.IsLoaded);
        public bool IsLoaded
        {
            get { return m_appState == ApplianceState.Loaded;  }
        }

        /// <summary>
        /// Chooses what to poll from State, after returning a failed result when no connection
        /// exists. Disconnected starts Connect and maps its success to a result; Connected polls
        /// only the mode; Loaded polls mode and module status over HTTP but only module status over
        /// a socket. Any other State value gives a failed result.
        /// </summary>
        public Task<StatusResult> Heartbeat()
        {
            if (this.Comm == null)
            {
                return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.FAILED, "No communications channel is open"));
            }

            switch (this.State)
            {
                case ApplianceState.Disconnected:
                    {
                        // The continuation reads t.Result, so a faulted connect task surfaces its
                        // exception through the returned task.
                        var task = Connect.Start();
                        return task.ContinueWith(t =>
                        {
                            return !t.Result.Successful ? new StatusResult(StatusResult.Type.FAILED, "Can't connect to appliance")
                                : new StatusResult(StatusResult.Type.SUCCESSFUL, "Connected to appliance");
                        });
                    }
                case ApplianceState.Connected:
                    {
                        // Before a load, only the mode is refreshed; module status comes later
                        // from LoadConfig.
                        var cmd = new GetModeCommand();

                        return this.Heartbeat(cmd, delegate(GetModeResponse response)
                        {
                            this.Mode = response.Mode;
                        });
                    }
                case ApplianceState.Loaded:
                    // The two commands are added in this order because HandleHTTPHeartbeatResponse
                    // reads the mode reply at index 0 and the status reply at index 1.
                    if (this.Comm.IsHTTPClient())
                    {
                        var cmd1 = new CompositeCommand();
                        cmd1.AddCommand(new GetModeCommand());
                        cmd1.AddCommand(new GetModuleStatusCommand());
                        return this.Heartbeat<CompositeCommandResponse>(cmd1, HandleHTTPHeartbeatResponse);
                    }
                    else
                    {
                        // Over a socket connection the loaded heartbeat refreshes status only;
                        // Mode then changes through DoConnect, SetModeSocket or SetModeHTTP.
                        var cmd2 = new GetModuleStatusCommand();
                        return this.Heartbeat(cmd2, delegate(GetModuleStatusResponse response)
                        {
                            this.Status.UpdateApplianceStatus(response);
                        });
                    }
            }
            return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.FAILED, "Appliance is in an undefined state"));
        }

        /// <summary>
        /// Depends on the order set in Heartbeat: index 0 is the mode reply, index 1 the
        /// module-status reply; a reply that is not a composite is ignored.
        /// </summary>
        private void HandleHTTPHeartbeatResponse(CommandResponse resp)
        {
            CompositeCommandResponse commResp = resp as CompositeCommandResponse;
            if (commResp != null)
            {
                GetModeResponse modeResponse = commResp.Responses[0] as GetModeResponse;
                this.Mode = modeResponse.Mode;

                GetModuleStatusResponse moduleResponse = commResp.Responses[1] as GetModuleStatusResponse;

                this.Status.UpdateApplianceStatus(moduleResponse);
            }
        }

        /// <summary>
        /// Sends one command and maps its reply. The counter is checked before it is incremented:
        /// after 30 sends with no continuation run, the counter is 30, so the 31st call resets it,
        /// starts Disconnect and fails without sending anything.
        /// </summary>
        private Task<StatusResult> Heartbeat<ResponseType>(Command cmd, Action<ResponseType> handleResponse)
            where ResponseType : CommandResponse
        {
            if ( HeartbeatCounter >= 30 )
            {
                HeartbeatCounter = 0;
                this.Disconnect.Start();
                return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.FAILED, "Appliance has gone down or was disconnected."));
            }

            HeartbeatCounter++;

            if (this.Comm == null)
            {
                return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.FAILED, "Appliance has gone down."));
            }
            
            // Sent without waiting; the result is mapped in the continuation below.
            Task<CommandResponse> task = this.Comm.SendCommand(cmd);

            // Because of OnlyOnRanToCompletion, a send task that faults or is cancelled never runs
            // this delegate; the returned task is then cancelled and the counter is not reset.
            return task.ContinueWith(delegate(Task<CommandResponse> t)
            {
                try
                {
                    // Any completed reply resets the counter, even one of the wrong type; a reply
                    // that is unsuccessful or of the wrong type starts Disconnect instead of
                    // calling the handler.
                    var resp = t.Result as ResponseType;
                    this.HeartbeatCounter = 0;

                    if (t.Result.WasSuccessful() && resp != null)
                    {
                        handleResponse(resp);
                        return new StatusResult(StatusResult.Type.SUCCESSFUL, "Appliance is still alive");
                    }
                    else
                    {
                        this.Disconnect.Start();
                        return new StatusResult(StatusResult.Type.FAILED, "Appliance has gone down");
                    }
                }
                catch (AggregateException ae)
                {
                    ae.Flatten();
                    // Every inner exception is marked handled, so Handle does not rethrow and the
                    // continuation always returns a failed result. An aborted request also starts
                    // Disconnect; anything else is only logged at debug level.
                    ae.Handle(delegate(Exception ex)
                    {
                        if (ex is RequestAbortedException)
                        {
                            // Disconnect should clean out all existing
                            // heartbeat connections
                            this.Disconnect.Start();
                        }
                        else
                        {
                            // Catch-all for all other exceptions likely caused
                            // from GetModuleStatusCommand
                            ServicesContainer.Log.Post(LogLevel.DEBUG, ex);
                        }
                        return true;
                    });
                    return new StatusResult(StatusResult.Type.FAILED, "Appliance has gone down");
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// DoConnect stores its ConnectResult in this operation's Data.
        /// </summary>
        public OperationWithStatusAndData<ConnectResult> Connect { get; private set; }

        /// <summary>
        /// Opens the socket and reads appliance type, identity and mode in that order, checking
        /// cancellation between stages. Each early return writes a matching ConnectResult to
        /// Connect.Data. State becomes Connected only when all three stages succeed, and the
        /// counter is reset only at the very end.
        /// </summary>
        private StatusResult DoConnect(CancellationToken cancellation)
        {
            ServicesContainer.Log.Debug("Appliance:DoConnect");
            // already connected
            if (this.IsConnected)
            {
                // IsConnected also covers Loaded, so a loaded appliance returns here without its
                // connection being rebuilt.
                this.Connect.Data = new ConnectResult(ConnectResult.Result.AlreadyConnected);
                return new StatusResult(StatusResult.Type.SUCCESSFUL, "Appliance is already connected");
            }

            // cancelled 
            if (cancellation.IsCancellationRequested)
            {
                this.Connect.Data = new ConnectResult(ConnectResult.Result.Cancelled);
                return new StatusResult(StatusResult.Type.CANCELLED, "Connect was cancelled");
            }

            // The basic factories are rebuilt on every connect and replace any plugin set, since
            // the plugin's factories only arrive with UpdatePlugin later in Load.
            ServicesContainer.Log.Debug("Appliance:DoConnect Begin Connect");

            // Build initial command factories
            this.CommandFactories = BuildInitialCommandFactorySet();

            ServicesContainer.Log.Debug("Appliance:DoConnect CommandFactories");

            // release any connection left over from an earlier attempt
            if (this.m_client != null)
            {
                // The handlers are detached before the old connection is disconnected, so events
                // from the discarded connection no longer reach ClientConnectionLost or
                // ClientCommandReceived.
                this.m_client.ConnectionLost -= this.ClientConnectionLost;
                this.m_client.CommandReceived -= this.ClientCommandReceived;
                this.m_client.Disconnect();
                this.m_client = null;
            }

            // create client connection
            this.m_client = new ClientConnection(this, this.Host.ToString(), this.CommandFactories, ClientConnection.APPLIANCE_COMMAND_PORT,
                ServicesContainer.Main.GetMainWindow().Dispatcher);

            // Both handlers are attached before Connect() so a loss or unsolicited command on the
            // new link is seen from the start.
            this.m_client.ConnectionLost += this.ClientConnectionLost;
            this.m_client.CommandReceived += this.ClientCommandReceived;

            ServicesContainer.Log.Debug("Appliance:DoConnect ClientConnection Created ");


            // A false return means the socket did not open; it is reported as OpenSocketFailed and
            // no command is sent.
            if (!this.m_client.Connect())
            {
                string message = "Failed to open TCP socket; either target is not available or target is not an appliance";
                this.Connect.Data = new ConnectResult(ConnectResult.Result.OpenSocketFailed) { Message = message };
                return new StatusResult(StatusResult.Type.FAILED, message);
            }

            // cancelled

            if (cancellation.IsCancellationRequested)
            {
                this.Connect.Data = new ConnectResult(ConnectResult.Result.Cancelled);
                return new StatusResult(StatusResult.Type.CANCELLED, "Connect was cancelled");
            }

            ServicesContainer.Log.Debug("Appliance:DoConnect Client Connected");

            try
            {
                // Retrieve appliance type
                var getAppCmd = new GetApplianceTypeCommand();
                // Blocks until the reply arrives or the token is cancelled; a cancellation wrapped
                // in an AggregateException is classified by the catch below.
                var cmdResponse = this.m_client.SendCommandAndWait(getAppCmd, cancellation);

                var appTypeResponse = cmdResponse as GetApplianceTypeResponse;
                // Both the type check and WasSuccessful must pass before the type and version are
                // taken from the reply.
                if (appTypeResponse != null && cmdResponse.WasSuccessful())
                {
                    this.ApplianceType = appTypeResponse.ApplianceType;
                    this.ApplianceVersion = new Version(appTypeResponse.ApplianceVersion);
                }
                else
                {
                    string failure = "Failed to get appliance state. " + cmdResponse.FailureReason;
                    this.Connect.Data = new ConnectResult(ConnectResult.Result.GetApplianceInfoFailed) { Message = failure };
                    return new StatusResult(StatusResult.Type.FAILED, failure);
                }



                ServicesContainer.Log.Debug("Appliance:DoConnect GetApplianceType Successful");

                // Retrieve initial settings from appliance

                {
                    // Device ID and mode travel in one composite; their replies come back at index
                    // 0 and index 1, which is how they are read below.
                    var multipleCmd = new CompositeCommand();
                    multipleCmd.AddCommand(new GetGenericDeviceIDCommand());
                    multipleCmd.AddCommand(new GetModeCommand());
                    cmdResponse = this.m_client.SendCommandAndWait(multipleCmd, cancellation);
                    var multiResponse = cmdResponse as CompositeCommandResponse;
                    if (multiResponse == null || multiResponse.WasSuccessful() == false)
                    {
                        string failure = "Failed to connect to the appliance. " + cmdResponse.FailureReason;
                        this.Connect.Data = new ConnectResult(ConnectResult.Result.GetApplianceInfoFailed) { Message = failure };
                        return new SELLELIN.Tools.DataStructures.StatusResult(SELLELIN.Tools.DataStructures.StatusResult.Type.FAILED, failure);
                    }

                    var idResponse = multiResponse.Responses[0] as GetDeviceIDResponse;

                    // Identity fields, the description and the port counts are all taken from this
                    // one reply, so they are updated together or not at all.
                    if (idResponse != null && idResponse.WasSuccessful() )
                    {
                        this.Name = idResponse.ComputerName;
                        this.SerialNum = idResponse.DeviceID.SerialNum;
                        this.WorkgroupName = idResponse.Workgroup;
                        this.m_description.Initialize(idResponse);

                        this.nEthernetPorts = idResponse.NumberOfEthernetPorts;
                        this.nSerialPorts = idResponse.NumberOfSerialPorts;
                    }
                    else
                    {
                        string failure = "Failed to get device information from the appliance. " + cmdResponse.FailureReason;
                        this.Connect.Data = new ConnectResult(ConnectResult.Result.GetApplianceInfoFailed) { Message = failure };
                        return new SELLELIN.Tools.DataStructures.StatusResult(SELLELIN.Tools.DataStructures.StatusResult.Type.FAILED, failure);
                    }

                    ServicesContainer.Log.Debug("Appliance:DoConnect GetDeviceID Successful");

                    var modeResponse = multiResponse.Responses[1] as GetModeResponse;

                    // Stores the appliance's current mode, so the UI shows Running or Halted as
                    // soon as it connects.
                    if (modeResponse != null && modeResponse.WasSuccessful() )
                    {
                        this.Mode = modeResponse.Mode;
                    }
                    else
                    {
                        string failure = "Failed to get appliance state. " + cmdResponse.FailureReason;
                        this.Connect.Data = new ConnectResult(ConnectResult.Result.GetApplianceInfoFailed) { Message = failure };
                        return new SELLELIN.Tools.DataStructures.StatusResult(SELLELIN.Tools.DataStructures.StatusResult.Type.FAILED, failure);
                    }

                    ServicesContainer.Log.Debug("Appliance:DoConnect GetMode Successful");


                    // The last cancellation check before State is moved to Connected.
                    if (cancellation.IsCancellationRequested)
                    {
                        this.Connect.Data = new ConnectResult(ConnectResult.Result.Cancelled);
                        return new StatusResult(StatusResult.Type.CANCELLED, "Connect was cancelled");
                    }
                }
                
                // update the gui
                this.State = ApplianceState.Connected;
            }
            catch (AggregateException ae)
            {
                // Flattens nested aggregates, then reports CANCELLED only when every inner
                // exception is an OperationCanceledException. Example: one
                // OperationCanceledException plus one IOException yields FAILED with both messages
                // joined by spaces.
                ServicesContainer.Log.Debug("Appliance:DoConnect AggregateException");
                ae = ae.Flatten();

                // if all were cancelled
                if (ae.InnerExceptions.All(e => e is OperationCanceledException))
                {
                    this.Connect.Data = new ConnectResult(ConnectResult.Result.Cancelled);
                    return new StatusResult(StatusResult.Type.CANCELLED, "Connect was cancelled");
                }
                // else some where serious errors 
                else
                {
                    return new SELLELIN.Tools.DataStructures.StatusResult(SELLELIN.Tools.DataStructures.StatusResult.Type.FAILED,
                        "Connect failed. " + TaskUtility.GenerateMessage(ae, " "));
                }
            }
            ServicesContainer.Log.Debug("Appliance:DoConnect Exit");
            // A successful connect starts heartbeat counting from zero.
            this.Connect.Data = new ConnectResult(ConnectResult.Result.Success);
            HeartbeatCounter = 0;
            return new SELLELIN.Tools.DataStructures.StatusResult(SELLELIN.Tools.DataStructures.StatusResult.Type.SUCCESSFUL,
                "Connect was successful");

        }

        /// <summary>
        /// Only the admin factory and the CommBase factory with a device configuration object
        /// factory are included; this is enough for Connect's commands and the first login, before
        /// a plugin supplies its own set.
        /// </summary>
        private static CommandFactorySet BuildInitialCommandFactorySet()
        {
            //only add the most basic factories so we can do basic creation with proper device factories
            var factories = new List<ICommandFactory>();

            IDeviceConfigObjectFactory deviceObjFactory = new valreNo.CommBase.DeviceClasses.DeviceConfigObjectFactory();

            factories.Add(new AdminCommandFactory());
            factories.Add(new valreNo.CommBase.Commands.CommBaseCommandFactory(deviceObjFactory));
            var factorySet = new CommandFactorySet(factories);

            return factorySet;
        }

        /// <summary>
        /// DoDisconnect cannot be cancelled once started.
        /// </summary>
        public OperationWithStatus Disconnect { get; private set; }

        /// <summary>
        /// Unloads first and waits, then locks and cancels Load, Connect, UpdateManager and
        /// UpdatePlugin and waits for them, and only then drops the connection. Plugin, event and
        /// state updates run on the UI thread; the operations are unlocked last so that later
        /// Connect or Load calls can start.
        /// </summary>
        private StatusResult DoDisconnect( CancellationToken cancellation)
        {
            ServicesContainer.Log.Debug("Appliance:DoDisconnect");
            // if the appliance is currently loaded, we are going to unload it for safekeeping. 
            // We decided that this should be an indication that the user will not return to the appliance any time soon. 

            // By design, the user would have already had another chance to save the document, had he/she decided to save it.
            // if the document is dirty, we can ask to save the file before we unload the appliance.
            if (this.IsLoaded)
            {
                // Waited synchronously so the plugin and configuration are released before the
                // operations using them are cancelled and the connection closes.
                this.Unload.Start();
                this.Unload.Operation.Wait();
                // let wait for finish, since unload will not complete tasks issued and we are about to
                // destory the associated parent ( in case the tasks were issued from the plug-in UI
                
            }

            // stop pending tasks that are using the plug-in to prevent crashes from unloaded stuff
            // lock any new additions
            Load.Operation.Lock();
            // cancell existing ones
            Load.Cancel();


            // lock any new additions
            Connect.Operation.Lock();
            // cancell existing ones
            Connect.Cancel();

            // lock any new additions
            UpdateManager.Operation.Lock();
            // cancell existing ones
            UpdateManager.Cancel();

            // Lock comes before Cancel for each operation so no new run can start between the
            // cancel and the wait below.
            UpdatePlugin.Operation.Lock();
            UpdatePlugin.Cancel();
            try
            {
                // Faults or cancellations raised while waiting are logged at debug level and do
                // not stop the disconnect.
                ProcessOperationBase.WaitForAll(Load.Operation, UpdateManager.Operation, UpdatePlugin.Operation, Connect.Operation);
            }
            catch (AggregateException ae)
            {
                ServicesContainer.Log.Debug(ae);
            }
            // with plugin cleaned and operations cancelled, we can clean the remaining bits: the appliance connection and client side safe guards

            if (m_client != null)
            {
                // The ConnectionLost and CommandReceived handlers are not detached here; only the
                // reference is dropped.
                m_client.Disconnect();
                m_client = null;
            }

            // Plugin, Events and State are bound to the UI, so they change on its thread; clearing
            // Events also sets NeedsAttention to false through the collection handler.
            Execute.OnUIThread(delegate
            {
                this.Plugin = null;
                this.Events.Clear();
                this.State = ApplianceState.Disconnected;
            });

            // unlock all for future
            Load.Operation.Unlock();
            // Unlocked only after State is Disconnected, so a Connect started right after sees the
            // appliance as disconnected.
            Connect.Operation.Unlock();
            UpdateManager.Operation.Unlock();
            UpdatePlugin.Operation.Unlock();

            ServicesContainer.Log.Debug("Appliance:DoDisconnect Exit");
            return new StatusResult(StatusResult.Type.SUCCESSFUL, "Disconnected from appliance");
        }

        /// <summary>
        /// DoLoad and LoadConfig store their LoadResult here.
        /// </summary>
        public OperationWithStatusAndData<LoadResult> Load { get; private set; }

        /// <summary>
        /// Runs the full load pipeline: connect if needed, log in, update the manager, update the
        /// plugin, log in again, load the configuration, then load plugin controls and set Loaded.
        /// Connect stays locked from the first login to the end; every early return after that
        /// point unlocks it.
        /// </summary>
        private StatusResult DoLoad(IProgress<ProgressDetailArgs> progress, CancellationToken cancellation)
        {
            ServicesContainer.Log.Debug("Appliance:DoLoad");
            // Records whether Connect has been locked, so the AggregateException handler unlocks
            // it only when this run locked it.
            bool connectLocked = false;
            try
            {
                // exist early if already loaded
                if (this.IsLoaded)
                {
                    this.Load.Data = new LoadResult(LoadResult.Result.AlreadyLoaded);
                    return new StatusResult(StatusResult.Type.SUCCESSFUL, "Appliance already loaded");
                }

                if (cancellation.IsCancellationRequested)
                {
                    this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                    return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
                }

                // if we are not connected, we should try to connect
                if ( this.IsConnected == false )
                {
                    // The nested connect reports 0%; its outcome is copied from Connect.Data into
                    // Load.Data so callers see the connect reason instead of a generic load
                    // failure.
                    progress.Report(new ProgressDetailArgs("Connecting to appliance...", 0));

                    try
                    {
                        var connectTask = Connect.Start();
                        // Wait with the token throws OperationCanceledException when the load is
                        // cancelled, handled by the first catch below.
                        connectTask.Wait(cancellation);
                        if (connectTask.IsFaulted)
                        {
                          
                            var failure = connectTask.Exception.Message;
                            this.Load.Data = new LoadResult(Connect.Data) { Message = failure };
                            return new StatusResult(StatusResult.Type.FAILED, failure);
                        }
                        // Result.Error marks a connect that completed but reported a failure; its
                        // Detail becomes the load message.
                        if (connectTask.Result.Error )
                        {
                            this.Load.Data = new LoadResult(Connect.Data) { Message = connectTask.Result.Detail };
                            return new StatusResult(StatusResult.Type.FAILED, connectTask.Result.Detail);
                        }

                        if (connectTask.IsCanceled == true)
                        {
                            return new StatusResult(StatusResult.Type.CANCELLED, "Connect canceled during load");
                        }

                    }
                    catch (OperationCanceledException)
                    {
                        return new StatusResult(StatusResult.Type.CANCELLED, "Connect canceled during load");
                    }
                    catch (Exception)
                    {
                    }
                    
                }

                // The nested connect may run a while, so cancellation is checked again before
                // logging in.
                if (cancellation.IsCancellationRequested)
                {
                    this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                    return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
                }

                if (cancellation.IsCancellationRequested)
                {
                    this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                    return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
                }

                ServicesContainer.Log.Debug("Appliance:DoLoad Connected");
            
                progress.Report(new ProgressDetailArgs("Logging in...", 15));
            
                // Locking Connect keeps a connect from replacing m_client while the load is still
                // sending commands on it.
                this.Connect.Operation.Lock();
                connectLocked = true;
            
                // The first login runs on the basic-factory connection and authorizes Security
                // with the returned permissions; LoadConfig reads those to decide whether to fetch
                // the security database.
                if (this.Login(ServicesContainer.Session, cancellation) == false)
                {
                    this.Connect.Operation.Unlock();
                    string failure = "User login failed";
                    this.Load.Data = new LoadResult(LoadResult.Result.LoginFailed) { Message = failure };
                    return new StatusResult(StatusResult.Type.FAILED, failure);
                }

                ServicesContainer.Log.Debug("Appliance:DoLoad Login Success");


                //
                // UI Manager
                //
                progress.Report(new ProgressDetailArgs("Checking for Appliance Manager update...", 20));

                // Only a CANCELLED manager result, such as a declined update prompt, stops the
                // load; a FAILED result falls through to the plugin step.
                this.UpdateManager.Start();
                // wait for the update
                this.UpdateManager.Operation.Wait();

                // to keep failure messages consistent, reuse updatemanager results
                // but wrap result into this operation's result
                if (UpdateManager.LastResult.Result == StatusResult.Type.CANCELLED)
                {
                    // 
                    // no need to go any furhter
                    //
                    this.Connect.Operation.Unlock();
                    string failure = "Load failed. " + UpdateManager.LastResult.Detail;
                    this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = failure };
                    return new StatusResult(StatusResult.Type.FAILED, UpdateManager.LastResult.Detail);
                }
                ServicesContainer.Log.Debug("Appliance:DoLoad UpdateManager Success");
                //
                // Plug-in update
                //

                // if we couldn't open plug-in do to appliance UI mismatch, we are going to forcefully continue anyways while skipping
                // plug-in association. We want to be able to update appliance UI, so we don't provide C# interface, but we
                // provide base plugin so that plugins know we are aware of them. This won't save us if significant changes has been
                // made, but we hope that minor stuff can be handled via
                progress.Report(new ProgressDetailArgs("Checking for plugin update...", 35));

                // UpdatePlugin waits for UpdateManager again on its own, then replaces the
                // connection and sets Plugin.
                this.UpdatePlugin.Start();
                this.UpdatePlugin.Operation.Wait();


                // A FAILED plugin update stops the load; a CANCELLED one falls through, and the
                // Plugin null check below decides.
                if (this.UpdatePlugin.LastResult.Result == StatusResult.Type.FAILED)
                {
                    // 
                    // no need to go any furhter
                    //
                    this.Connect.Operation.Unlock();
                    string failure = this.UpdatePlugin.LastResult.Detail;
                    this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = failure };
                    return new StatusResult(StatusResult.Type.FAILED, this.UpdatePlugin.LastResult.Detail);
                }


                // Reached when the plugin step was cancelled or no plugin was ever assigned;
                // Load.Data is not updated on this path.
                if (Plugin == null)
                {
                    this.Connect.Operation.Unlock();
                    return new StatusResult(StatusResult.Type.FAILED, "Failed to get a plugin to talk to appliance. Please contact technical support for assistance!");
                }
                // UpdatePlugin replaced m_client with a connection built from the plugin's
                // factories, so the session has to log in again on that new connection before any
                // configuration commands.
                ServicesContainer.Log.Debug("Appliance:DoLoad UpdatePlugin Success");
                //
                // Log back in using plug-in commands
                // 
                progress.Report(new ProgressDetailArgs("Logging in...", 55));
            
                // given the appliance manager client; take in base commands by plug-in
                if (this.Login(ServicesContainer.Session, cancellation) == false)
                {
                    this.Connect.Operation.Unlock();
                    string failure = "User login failed";
                    this.Load.Data = new LoadResult(LoadResult.Result.LoginFailed) { Message = failure };
                    return new StatusResult(StatusResult.Type.FAILED, failure);
                }

                ServicesContainer.Log.Debug("Appliance:DoLoad Login2 Success");

                
                if (cancellation.IsCancellationRequested)
                {
                    this.Connect.Operation.Unlock();
                    this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                    return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
                }

            
                //
                // plug-in commands should be setup; we can continue with loading configuration file
                //
                progress.Report(new ProgressDetailArgs("Loading configuration...", 65));

                // LoadConfig reports its own progress starting again at 20 and rising to 95 while
                // the configuration file downloads, so the bar moves back after the 65% report.
                StatusResult loadResult = this.LoadConfig(progress, cancellation);
                
                // Only a successful configuration load leads to plugin controls and the Loaded
                // state; otherwise its result is returned unchanged.
                if (loadResult.Successful)
                {
                    ServicesContainer.Log.Debug("Appliance:DoLoad LoadConfig Success");
                    //
                    // get UI elements
                    //
                    progress.Report(new ProgressDetailArgs("Loading plugin controls...", 85));
                    LogMessage(LogLevel.DEBUG, string.Format("Load Plugin, plugin Version {0:D}.{1:D}.{2:D}",
                        Plugin.Version.Major, Plugin.Version.Minor, Plugin.Version.Build), null);

                    // Plugin.Load runs through Execute.OnUIThread and completes before State
                    // becomes Loaded.
                    Execute.OnUIThread(delegate
                    {
                        this.Plugin.Load();
                    });


                    progress.Report(new ProgressDetailArgs("Loading plugin controls...", 100));

                    this.State = ApplianceState.Loaded;
                }

                ServicesContainer.Log.Debug("Appliance:DoLoad LoadPlugin Success");

                // Reached after both a successful and a failed LoadConfig, so Connect is unlocked
                // in either case.
                this.Connect.Operation.Unlock();

                ServicesContainer.Log.Debug("Appliance:DoLoad Exit");
                return loadResult;

            }
            catch (AggregateException ae)
            {
                // Cancelled waits and sends arrive here as AggregateExceptions; Connect is
                // unlocked only if this run locked it.
                if (connectLocked)
                {
                    this.Connect.Operation.Unlock();
                }
                ae = ae.Flatten();
                if (ae.InnerExceptions.All(e => e is OperationCanceledException))
                {
                    this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                    return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
                }
                else
                {
                    string failure = "Load failed. " + TaskUtility.GenerateMessage(ae, " ");
                    this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = failure };
                    return new StatusResult(StatusResult.Type.FAILED, failure);
                }
            }
        }

        /// <summary>
        /// Returns false when no connection exists or the reply is not a LoginResponse with
        /// LoginSuccessful. On success the granted permissions go to Security.Authorize, which
        /// later admin checks read.
        /// </summary>
        private bool Login(ISession session, CancellationToken cancellation)
        {
            if (m_client != null)
            {
                var loginCmd = new LoginCommand(session.Username, session.Password);
                CommandResponse loginResponse = m_client.SendCommandAndWait(loginCmd, cancellation);

                LoginResponse respObj = loginResponse as LoginResponse;
                if (respObj == null || respObj.Status != CommandResponse.CommandStatus.LoginSuccessful)
                {
                    return false;
                }

                Security.Authorize(respObj.Permissions);
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends every load-time query in one composite and reads the replies in the order they
        /// were added, advancing respCounter. With admin rights the indexes are 0 config, 1
        /// security DB, 2 status, 3 license info, 4 license record, 5 limits; without them the
        /// security DB is skipped and the later indexes each shift down by one.
        /// </summary>
        public StatusResult LoadConfig(IProgress<ProgressDetailArgs> progress, CancellationToken cancellation)
        {
            progress.Report(new ProgressDetailArgs("Loading configuration...", 20));

            // Decided from the permissions set by the last Login; it controls both whether the
            // security DB command is added and whether its reply is read, so the two must stay in
            // step.
            bool isAdmin = Security.Allowed(Permission.ADMIN);
            
            // query for more details, results below
            CompositeCommand cmds = new CompositeCommand();

            // Asks for the current configuration as a file; the reply expected at index 0 is a
            // FileCreatedResponse that is downloaded below.
            cmds.AddCommand(new CBEnumCommand(CBEnumCommand.Type.CurrentConfig,
                null, null, 10000));

            if (isAdmin)
            {
                cmds.AddCommand(new GetSecurityDBCommand());
            }

            cmds.AddCommand(new GetModuleStatusCommand());
            cmds.AddCommand(new GetLicenseInfoCommand());
            cmds.AddCommand(new GetLicenseRecordCommand());
            cmds.AddCommand(new GetSystemLimitsCommand());
            
            // One blocking round trip for all queries; cancellation is checked right after it
            // returns.
            CommandResponse resp = m_client.SendCommandAndWait(cmds, cancellation);
            CompositeCommandResponse compResp = resp as CompositeCommandResponse;

            // customer cancelled request
            if (cancellation.IsCancellationRequested)
            {
                this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
            }

            if (compResp != null)
            {
                int respCounter = 0;

                // Retrieve Configuration file 
                FileCreatedResponse fileResp = compResp.Responses[respCounter++] as FileCreatedResponse;
                if (fileResp != null && fileResp.Status == CommandResponse.CommandStatus.FileCreated)
                {
                    
                    // Download progress is mapped into the 20 to 95 band: file progress 0 reports
                    // 20, 50 reports 57.5 and 100 reports 95.
                    var handler = new DownloadFileHandler(Comm, DownloadType.Other);

                    // reserve 75% of progress for document
                    var xmlDoc = handler.DownloadXmlFile(fileResp.FileDetails, cancellation,
                        new ProgressPipeline<FileProgress, ProgressDetailArgs>(progress,
                        fileProg => new ProgressDetailArgs("Loading configuration...", (fileProg.CompletionPercent * .75) + 20)));


                    // customer cancelled request
                    if (cancellation.IsCancellationRequested)
                    {
                        this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                        return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
                    }
                    //
                    // convert xml doc into plug-in config
                    //
                    this.Config = this.Plugin.LoadConfig(xmlDoc.DocumentElement);
                    // Config is assigned through its setter, which also points a UI configuration
                    // back at this appliance.
                    LogMessage(LogLevel.DEBUG, string.Format("Config loaded, plugin Version {0:D}.{1:D}.{2:D}",
                        Plugin.Version.Major, Plugin.Version.Minor, Plugin.Version.Build), null);
                }
                else
                {
                    // Each failure path starts Unload, but DoUnload acts only when IsLoaded;
                    // during DoLoad the State is not yet Loaded, so there it only reports success
                    // and the failure comes from the result returned here.
                    this.Unload.Start();
                    this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = "Failed while loading appliance configuration" };

                    return new StatusResult(StatusResult.Type.FAILED, "Failed while loading appliance configuration ");
                }

                // customer cancelled request
                if (cancellation.IsCancellationRequested)
                {
                    this.Unload.Start();
                    this.Load.Data = new LoadResult(LoadResult.Result.Cancelled) { Message = "Load was cancelled" };
                    return new StatusResult(StatusResult.Type.CANCELLED, "Load was cancelled");
                }


                if (isAdmin)
                {
                    // Read only when it was requested, keeping respCounter aligned with the
                    // commands actually sent.
                    GetSecurityDBResponse securityResponse = compResp.Responses[respCounter++] as GetSecurityDBResponse;
                    if (securityResponse != null && securityResponse.WasSuccessful())
                    {
                        this.SecurityDatabase = securityResponse.SecurityDB;
                    }
                    else
                    {
                        this.Unload.Start();
                        this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = "Failed while loading security database from appliance" };
                        return new StatusResult(StatusResult.Type.FAILED, "Failed while loading security database from appliance");
                    }
                }

                {
                    // Retrieve status
                    GetModuleStatusResponse statusResponse =
                        compResp.Responses[respCounter++] as GetModuleStatusResponse;
                    // update status;
                    if (statusResponse != null && statusResponse.WasSuccessful())
                    {
                        // Fills Status before the plugin controls load, so they start with current
                        // module status.
                        this.Status.UpdateApplianceStatus(statusResponse);
                    }
                    else
                    {
                        this.Unload.Start();
                        this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = "Failed while loading status from appliance" };
                        return new StatusResult(StatusResult.Type.FAILED, "Failed while loading status from appliance");
                    }
                }

                {
                    // Both license replies are consumed together and both must succeed;
                    // LicenseManager is built before HandleLicenseUpdate because that method works
                    // on Licensing.
                    var licenseInfoResponse = compResp.Responses[respCounter++] as LicenseInfoResponse;
                    var licenseRecordResponse = compResp.Responses[respCounter++] as GetLicenseRecordResponse;
                    if (licenseInfoResponse != null && licenseInfoResponse.WasSuccessful() &&
                        licenseRecordResponse != null && licenseRecordResponse.WasSuccessful())
                    {
                        this.Licensing = new LicenseManager(licenseInfoResponse.LicenseInfo, licenseRecordResponse.LicenseRecord, this);
                        // A failed result here already started Unload inside HandleLicenseUpdate,
                        // so it is only recorded and returned.
                        var result = this.HandleLicenseUpdate(licenseInfoResponse, licenseRecordResponse);
                        if (result.Successful == false)
                        { // if cancelled, we would have called unload at this point.
                            this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = result.Detail };
                            return result;
                        }
                    }
                    else
                    {
                        this.Unload.Start();
                        this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = "Failed while loading licensing information from the appliance." };
                        return new StatusResult(StatusResult.Type.FAILED, "Failed while loading licensing information from the appliance.");
                    }
                }

                {
                    var limitsResponse = compResp.Responses[respCounter++] as GetSystemLimitsResponse;
                    if (limitsResponse != null && limitsResponse.WasSuccessful())
                    {
                        // Assigns the static SystemLimits.Instance, so the most recently loaded
                        // appliance's limits are what all users of that static see.
                        valreNo.CommBase.SystemLimits.Instance = limitsResponse.SysLimits;

                        // Stored as a deferred Select; the dictionary is read each time
                        // SystemLimits is enumerated, not here.
                        SystemLimits = limitsResponse.SysLimitsDict.Select(pair => new SystemLimitValue() { Name = pair.Key, Value = pair.Value });
                    }
                    else
                    {
                        this.Unload.Start();
                        this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = "Failed while loading system limits from appliance" };
                        return new StatusResult(StatusResult.Type.FAILED, "Failed while loading system limits from appliance");
                    }
                }
            }
            else
            {
                // A reply that is not a composite, for example a plain failure response, fails the
                // whole load.
                this.Unload.Start();
                this.Load.Data = new LoadResult(LoadResult.Result.LoadFailed) { Message = "Load failed" };
                return new StatusResult(StatusResult.Type.FAILED, "Load failed." );
            }

            // Only reached after every reply has been read and applied.
            this.Load.Data = new LoadResult(LoadResult.Result.Success);
            return new StatusResult(StatusResult.Type.SUCCESSFUL, "Configuration loaded successfully");
        }

        /// <summary>
        /// Also started by LoadConfig, DoUpdateLicensing and HandleLicenseUpdate on failure, and
        /// awaited by DoDisconnect.
        /// </summary>
        public OperationWithStatus Unload { get; private set; }

        /// <summary>
        /// Does nothing unless Loaded. Load is locked, cancelled and awaited first so no load step
        /// touches the plugin while it unloads. Then the plugin unloads, permissions are cleared,
        /// the configuration is disposed and dropped, and State falls back to Connected with the
        /// connection kept open.
        /// </summary>
        public StatusResult DoUnload(CancellationToken cancellation)
        {
            if (this.IsLoaded)
            {
                // stop pending tasks that are using the plug-in to prevent crashes from unloaded stuff
                // lock any new additions
                Load.Operation.Lock();
                // cancell existing ones
                Load.Cancel();

                // wait for cancel to take place
                Load.Operation.Wait();

                // Plugin must be non-null while Loaded, since its version is read here.
                LogMessage(LogLevel.DEBUG, string.Format("Unload plugin, Version {0:D}.{1:D}.{2:D}",
                Plugin.Version.Major, Plugin.Version.Minor, Plugin.Version.Build), null);
                
                this.Plugin.Unload();
                this.Security.Clear();
                this.Config.DisposeIfNecessary();
                this.Config = null;
                // Dropping only to Connected leaves the link open so a later Load can skip
                // connecting.
                this.State = ApplianceState.Connected;

                // unlock load as we want to allow future operations
                Load.Operation.Unlock();
            }
            return new StatusResult(StatusResult.Type.SUCCESSFUL, "Appliance unloaded");
        }

        /// <summary>
        /// Completes when DoReconnect's completion source completes, not when DoReconnect returns.
        /// </summary>
        public OperationWithStatus Reconnect { get; private set; }

        /// <summary>
        /// Created anew by each DoReconnect and completed by exactly one of Reconnect_Cancelled,
        /// ApplianceLoaded_CompleteRetry or FailReconnect.
        /// </summary>
        private TaskCompletionSource<StatusResult> m_reconnectTask;
        /// <summary>
        /// Callback given to InitiateReconnect; ClientConnectionLost runs it after starting
        /// Reconnect, and every end of a retry clears it.
        /// </summary>
        private Action m_reconnecting;

        /// <summary>
        /// Subscribes to Connect.Finished, registers the cancellation callback and starts the retry
        /// timer before disconnecting, so no connect attempt can finish unseen. The returned task
        /// stays pending until a later load, a timeout or a cancellation completes it.
        /// </summary>
        private Task<StatusResult> DoReconnect(CancellationToken cancellation)
        {
            ServicesContainer.Log.Debug("Appliance:DoReconnect");
            m_reconnectTask = new TaskCompletionSource<StatusResult>();

            // when connection has been reestablished and 
            Connect.Finished += this.ApplianceConnected_ContinueRetry;

            // if reconnectCancellation is cancelled, we will explicitly shutdown the retry system
            cancellation.Register(this.Reconnect_Cancelled);

            
            // start timer
            try
            {
                // TryReconnect is the per-attempt callback and FailReconnect the give-up callback;
                // both receive the same cancellation token.
                this.ReconnectTimer.StartReconnect(() => TryReconnect(cancellation), this.FailReconnect, cancellation);
            }
            catch (Exception)
            {
                // nothing to do
            }

            // Unload, and Disconnect
            Disconnect.Start();


            // Wait for firsrt, callback function; either Load's callback or Reconnect_Cancelled
            // actions will set the task's result; when that happens, this tasks will complete
            return m_reconnectTask.Task;
        }

        /// <summary>
        /// Runs when the Reconnect token is cancelled: cancels the pending task, stops listening
        /// for connect completions and clears the reconnect flag and callback.
        /// </summary>
        private void Reconnect_Cancelled()
        {
            m_reconnectTask.SetCanceled();
            this.Connect.Finished -= this.ApplianceConnected_ContinueRetry;
            this.ReconnectInitiated = false;
            this.m_reconnecting = null;
        }


        /// <summary>
        /// Performs one connect attempt and reports whether it succeeded; the follow-up load is
        /// started by ApplianceConnected_ContinueRetry, not here. A cancelled wait clears the
        /// reconnect flag, callback and subscription and returns false.
        /// </summary>
        private bool TryReconnect(CancellationToken cancellation)
        {
            ServicesContainer.Log.Debug("Appliance:TryReconnect");
            
            // perform connect with cancellation
            try
            {
                var connectTask = this.Connect.Start();
                connectTask.Wait(cancellation);
                return connectTask.Result.Successful;
            }
            catch (OperationCanceledException)
            {
                ServicesContainer.Log.Debug("Appliance:TryReconnect OperationCanceledException");
                // can't connect!
                ReconnectInitiated = false;
                this.Connect.Finished -= this.ApplianceConnected_ContinueRetry;                
                this.m_reconnecting = null;
                return false;
            }
        }

        /// <summary>
        /// Failed connect completions are ignored so later timer attempts can still succeed. On
        /// success the handler swaps itself for the Load handler, stops the timer and starts Load,
        /// which produces the reconnect result.
        /// </summary>
        private void ApplianceConnected_ContinueRetry(object sender, EventArgs<StatusResult> e)
        {
            if (e.Value.Successful)
            {
                ServicesContainer.Log.Debug("Appliance:ApplianceConnected_ContinueRetry Successful");
                // load again
                this.Connect.Finished -= this.ApplianceConnected_ContinueRetry;
                this.Load.Finished += this.ApplianceLoaded_CompleteRetry;

                this.ReconnectTimer.StopReconnect();

                this.Load.Start();
            }
        }

        /// <summary>
        /// Completes the reconnect with Load's result whether it succeeded or failed, then clears
        /// the reason, the flag and the callback.
        /// </summary>
        private void ApplianceLoaded_CompleteRetry(object sender, EventArgs<StatusResult> e)
        {
            ServicesContainer.Log.Debug("Appliance:ApplianceLoaded_CompleteRetry");
            // clean up load
            this.Load.Finished -= this.ApplianceLoaded_CompleteRetry;

            // complete reconnect
            this.m_reconnectTask.SetResult(e.Value);


            this.ReconnectReason = null;
            this.ReconnectInitiated = false;
            this.m_reconnecting = null;

        }

        /// <summary>
        /// Runs when the timer gives up: completes the reconnect as failed and removes both the
        /// connect and the load handlers so a late completion does not act on a finished reconnect.
        /// </summary>
        private void FailReconnect()
        {
            ServicesContainer.Log.Debug("Appliance:FailReconnect");
            StatusResult failedResult = new StatusResult(StatusResult.Type.FAILED, "Timed out while trying to reconnect to appliance.");
            this.m_reconnectTask.SetResult(failedResult);

            this.ReconnectReason = null;

            // clean up event subscriptions
            this.Connect.Finished -= this.ApplianceConnected_ContinueRetry;
            this.Load.Finished -= this.ApplianceLoaded_CompleteRetry;

            this.ReconnectInitiated = false;
            this.m_reconnecting = null;
        }

        /// <summary>
        /// Holds the delay and duration settings; StartReconnect and InitiateReconnect configure
        /// it, and DoReconnect and ApplianceConnected_ContinueRetry start and stop it.
        /// </summary>
        public ReconnectTimer ReconnectTimer { get; private set; }

        private static PropertyChangedEventArgs _reconnectReasonArgs = ObservableHelper.CreateArgs<Appliance>(x => x.ReconnectReason);
        private string m_reconnectReason;
        /// <summary>
        /// Shown as the reconnect description; cleared to null when a retry finishes by load or by
        /// timeout.
        /// </summary>
        public string ReconnectReason
        {
            get { return m_reconnectReason; }
            private set 
            {
                if (m_reconnectReason != value)
                {
                    m_reconnectReason = value;
                    this.RaisePropertyChanged(_reconnectReasonArgs);
                }
            }
        }

        /// <summary>
        /// Arms reconnection and starts it at once. The timer waits expectedDuration and retries
        /// for its default duration; ReconnectInitiated is set first so the connection loss caused
        /// by the reconnect's own Disconnect is not treated as a plain disconnect.
        /// </summary>
        public Task<StatusResult> StartReconnect(string reason, TimeSpan expectedDuration)
        {
            ReconnectInitiated = true;
            ReconnectReason = reason;
            this.Reconnect.Description = reason;
            this.ReconnectTimer.SetReconnectDelay(expectedDuration);
            this.ReconnectTimer.SetDefaultReconnectDuration();

            return this.Reconnect.Start();
        }

        /// <summary>
        /// Same as the default-duration overload but sets how long retries may continue.
        /// </summary>
        public Task<StatusResult> StartReconnect(string reason, TimeSpan expectedDuration, TimeSpan reconnectDuration)
        {
            ReconnectInitiated = true;
            ReconnectReason = reason;
            this.Reconnect.Description = reason;
            this.ReconnectTimer.SetReconnectDelay(expectedDuration);
            this.ReconnectTimer.ReconnectDuration = reconnectDuration;

            return this.Reconnect.Start();
        }
        
        /// <summary>
        /// Host changes before Reconnect starts, so every retry opens its ClientConnection to the
        /// new address.
        /// </summary>
        public Task<StatusResult> StartReconnect(IPAddress newHost, string reason, TimeSpan expectedDuration)
        {
            ReconnectInitiated = true;
            this.Host = newHost;
            ReconnectReason = reason;
            this.Reconnect.Description = reason;
            this.ReconnectTimer.SetReconnectDelay(expectedDuration);
            this.ReconnectTimer.SetDefaultReconnectDuration();

            return this.Reconnect.Start();
        }

        /// <summary>
        /// Combines a new host with an explicit retry duration.
        /// </summary>
        public Task<StatusResult> StartReconnect(IPAddress newHost, string reason, TimeSpan expectedDuration, TimeSpan reconnectDuration)
        {
            this.ReconnectInitiated = true;
            this.Host = newHost;
            this.ReconnectReason = reason;
            this.Reconnect.Description = reason;
            this.ReconnectTimer.SetReconnectDelay(expectedDuration);
            this.ReconnectTimer.ReconnectDuration = reconnectDuration;

            return this.Reconnect.Start();
        }

        /// <summary>
        /// Only arms reconnection without starting it: when the connection is next lost,
        /// ClientConnectionLost starts Reconnect and then calls reconnectCallback.
        /// </summary>
        public void InitiateReconnect(string reason, TimeSpan expectedDuration, Action reconnectCallback = null)
        {
            ServicesContainer.Log.Debug("Appliance:InitiateReconnect1");
            ReconnectInitiated = true;
            ReconnectReason = reason;
            this.Reconnect.Description = reason;
            this.ReconnectTimer.SetReconnectDelay(expectedDuration);
            this.ReconnectTimer.SetDefaultReconnectDuration();
            this.m_reconnecting = reconnectCallback;
        }
        /// <summary>
        /// Arms reconnection with an explicit retry duration; nothing starts until the connection
        /// is lost.
        /// </summary>
        public void InitiateReconnect(string reason, TimeSpan expectedDuration, TimeSpan reconnectDuration, Action reconnectCallback = null)
        {
            ServicesContainer.Log.Debug("Appliance:InitiateReconnect2");
            ReconnectInitiated = true;
            ReconnectReason = reason;
            this.Reconnect.Description = reason;
            this.ReconnectTimer.SetReconnectDelay(expectedDuration);
            this.ReconnectTimer.ReconnectDuration = reconnectDuration;
            this.m_reconnecting = reconnectCallback;
        }

        /// <summary>
        /// Clears only the flag and callback; a Reconnect already running is left untouched, and a
        /// later connection loss leads to Disconnect.
        /// </summary>
        public void CancelReconnect()
        {
            this.ReconnectInitiated = false;
            this.m_reconnecting = null;
        }

        /// <summary>
        /// Decides whether ClientConnectionLost starts Reconnect or Disconnect.
        /// </summary>
        public bool ReconnectInitiated { get; private set; }

        /// <summary>
        /// DoLoad and DoUpdatePlugin both wait on this operation.
        /// </summary>
        public OperationWithStatus UpdateManager { get; private set; }

        /// <summary>
        /// Asks the appliance which manager UI version it carries and compares it with the running
        /// one. When an update is needed and the user agrees, it downloads the components into a
        /// TEMP folder, copies the update tool into the bin folder and hands it to UpdateTool.
        /// Declining returns CANCELLED, which stops DoLoad.
        /// </summary>
        private StatusResult DoUpdateManager(IProgress<ProgressPercentageArgs> progress, CancellationToken cancellation)
        {
            ServicesContainer.Log.Debug("Appliance:DoUpdateManager");
            // check if Appliance Manager UI portion needs to be updated first
            string failureMessage;
            var deviceRunningVer = new Version(0, 0, 0);
            GetApplianceManagerInfoCommand appMgrInfoCmd = new GetApplianceManagerInfoCommand();
            CommandResponse resp = m_client.SendCommandAndWait(appMgrInfoCmd);
            var appMgrInfoResp = resp as GetApplianceManagerInfoResponse;
            // Any reply that is not the expected type with GotApplianceManagerInfo status fails
            // this step; DoLoad continues past a FAILED result.
            if (appMgrInfoResp == null ||
                (appMgrInfoResp != null && appMgrInfoResp.Status != CommandResponse.CommandStatus.GotApplianceManagerInfo))
            {
                return new StatusResult(StatusResult.Type.FAILED, "GetApplianceManagerInfoCommand failed.");
            }
            ServicesContainer.Log.Debug("Appliance:DoUpdateManager GetApplianceManagerInfo Success");
            deviceRunningVer = appMgrInfoResp.AppMgrUIVersion;
            // No update when the appliance's version is equal to or older than the running
            // manager.
            if (IsApplianceManagerUIUpdateRequired(ServicesContainer.ApplianceManagerVersion, deviceRunningVer) == false)
            {
                ServicesContainer.Log.Debug("Appliance:DoUpdateManager Update not required");
                return new StatusResult(StatusResult.Type.SUCCESSFUL, "Appliance Manager UI update is not required.");
            }
            ServicesContainer.Log.Debug("Appliance:DoUpdateManager Update required");
            bool bContinue = false;
            // The prompt runs on the UI thread and its answer comes back through the captured
            // bContinue; the default button is No.
            Execute.OnUIThread(delegate()
            {
                if (ServicesContainer.MessageBox.Show("An Appliance Manager update is required to connect to this appliance.\n" +
                "Do you want to update the Appliance Manager?\n",
                "Warning",
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    bContinue = true;
                }
            });

            if (bContinue == false)
            {
                return new StatusResult(StatusResult.Type.CANCELLED, "Required Appliance Manager UI update was declined.");
            }

            ServicesContainer.Log.Debug("Appliance:DoUpdateManager Begin update");
            // The bin folder sits under the common application data folder plus a fixed subpath,
            // with downloads staged in its TEMP subfolder.
            var specFolder = System.Environment.SpecialFolder.CommonApplicationData;
            var binfolder = System.Environment.GetFolderPath(specFolder);
            binfolder += "\\Northwind Devices\\Appliance Manager\\bin";

            string tempFolder = Path.Combine(binfolder, "TEMP");

            // The file copied into the bin folder is the one named by
            // UpdateTool.UPDATEAPPMGR_FILE, which therefore has to be among the downloaded files.
            string tempApplianceManagerPath = Path.Combine(tempFolder, UpdateTool.UPDATEAPPMGR_FILE);
            string destintationPath = Path.Combine(binfolder, UpdateTool.UPDATEAPPMGR_FILE);

            // Cancellation and progress come from the UpdateManager operation, so the download can
            // be cancelled or shown as it runs.
            bool updateSucceeded = DownloadApplianceManagerUIComponents(tempFolder, appMgrInfoResp.AppMgrUIFile,
                appMgrInfoResp.Dependencies, cancellation, progress);
            ServicesContainer.Log.Debug("Appliance:DoUpdateManager Download components success");
            if (updateSucceeded == false)
            {
                return new StatusResult(StatusResult.Type.FAILED, "Update Appliance Manager UI failed; exception encountered while downloading UI components.");
            }

            try
            {
                // Overwrites any existing copy in the bin folder.
                File.Copy(tempApplianceManagerPath, destintationPath, true);
            }
            catch (Exception)
            { }
            ServicesContainer.Log.Debug("Appliance:DoUpdateManager copy complete");
            // Always returns FAILED with the message UpdateTool sets, so DoLoad goes on to the
            // plugin step rather than stopping as it would on CANCELLED.
            UpdateTool.LaunchSelraTecExecThenCommitSuicide(destintationPath, out failureMessage);
            return new StatusResult(StatusResult.Type.FAILED, failureMessage);
        }

        /// <summary>
        /// Compares Major, then Minor, then Build, and requires an update only when the appliance's
        /// version is newer; Revision is ignored. Examples: running 2.1.5 with 2.1.7 on the
        /// appliance gives true, 3.0.0 with 2.9.9 gives false. A running version built from two
        /// parts has Build -1, so running 2.1 against 2.1.0 gives true.
        /// </summary>
        private bool IsApplianceManagerUIUpdateRequired(Version runningVer, Version onApplianceVer)
        {
            // update if major versions differ
            if (onApplianceVer.Major > runningVer.Major)
            { return true; }
            else if (onApplianceVer.Major < runningVer.Major)
            { return false; }
            // major versions must be the same at this point

            // minor version differs, we need to update
            if (onApplianceVer.Minor > runningVer.Minor)
            { return true; }
            else if (onApplianceVer.Minor < runningVer.Minor)
            { return false; }
            // minor versions are the same at this point

            // update if build version differ
            if (onApplianceVer.Build > runningVer.Build)
            { return true; }

            return false;
        }

        /// <summary>
        /// Downloads the main library and then each dependency into appMgrUITempDir, returning
        /// false on any exception. prefixLength is the number of bytes finished before the current
        /// file and totalLength is the sum of all sizes. Example: main 4000 bytes with dependencies
        /// of 1000 and 3000 gives a total of 8000, with offsets 0, 4000 and 5000.
        /// </summary>
        private bool DownloadApplianceManagerUIComponents(string appMgrUITempDir, FileDetails appMgrFile, IEnumerable<FileDetails> dependencies,
            CancellationToken cancellation, IProgress<SequentialFileProgress> progress)
        {
            DownloadFileHandler handler = new DownloadFileHandler(m_client, DownloadType.PluginFile);

            /*
             * Used for FileProgressCompounding
             */
            long prefixLength = 0;
            long totalLength = dependencies.Sum(dependency => dependency.FileSize)
                               + appMgrFile.FileSize;

            try
            {
                // CreateDirectory succeeds when the folder already exists, so repeated updates
                // reuse it.
                Directory.CreateDirectory(appMgrUITempDir);
            }
            catch (Exception ex)
            {
                LogMessage(LogLevel.WARN, "Exception occurred while trying to create UI TEMP folder.", ex);
                return false;
            }

            try
            {
                string appManagerDocPath = Path.Combine(appMgrUITempDir, APPMGR_FILE);
                // FileMode.Create truncates any file left by an earlier attempt.
                FileStream appManagerDoc = new FileStream(appManagerDocPath, FileMode.Create);
                handler.DownloadFile(appMgrFile, appManagerDoc, cancellation, new FileProgressCompounder(
                    progress,
                    prefixLength,
                    totalLength));
                appManagerDoc.Close();

                prefixLength += appMgrFile.FileSize;

                foreach (var dependency in dependencies)
                {
                    // Path.GetFileName drops any directory part of the dependency name, so every
                    // file lands directly in the temp folder.
                    string depenDocPath = Path.Combine(appMgrUITempDir, Path.GetFileName(dependency.FileName));
                    FileStream depenDoc = new FileStream(depenDocPath, FileMode.Create);
                    handler.DownloadFile(dependency, depenDoc, cancellation, new FileProgressCompounder(
                    progress,
                    prefixLength,
                    totalLength
                    ));
                    depenDoc.Close();

                    prefixLength += dependency.FileSize;
                }
            }
            catch (Exception ex)
            {
                LogMessage(LogLevel.WARN, "Exception occurred while trying to download UI components.", ex);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Writes the message at the given level, then posts the exception separately when one is
        /// supplied.
        /// </summary>
        private void LogMessage(LogLevel logLevel, string msg, Exception ex)
        {
            ServicesContainer.Log.Write(logLevel, msg);
            if (ex != null)
            {
                ServicesContainer.Log.Post(logLevel, ex);
            }
        }

        /// <summary>
        /// Sets Plugin and replaces the connection on success.
        /// </summary>
        public OperationWithStatus UpdatePlugin { get; private set; }

        /// <summary>
        /// Waits for the manager step, asks the appliance for its plugin info, lets the plugin
        /// manager update from it, then locates a plugin for ApplianceType and version. It then
        /// rebuilds the connection with that plugin's factories and assigns Plugin, checking
        /// cancellation between stages.
        /// </summary>
        private StatusResult DoUpdatePlugin(IProgress<ProgressPercentageArgs> progress, CancellationToken cancellation)
        {
            ServicesContainer.Log.Debug("Appliance:DoUpdatePlugin");
            // appliance manager update must occur prior to this step; interface are highly coupled
            this.UpdateManager.Operation.Wait();
            // The manager step is awaited first because the plugin interface depends on the
            // manager version, even when UpdatePlugin was started directly.
            if (cancellation.IsCancellationRequested)
            {
                return new StatusResult(StatusResult.Type.CANCELLED, "Update plugin was cancelled");
            }

            // request a plug-in if we haven't loaded one yet
            // get plug-in code currently available
            var parser = ServicesContainer.PluginManager;
            // Stays 0.0.0 when the plugin-info reply is missing or unsuccessful; the lookup below
            // then runs with that version.
            var deviceRunningVer = new Version(0, 0, 0);
            try
            {
                GetPluginInfoCommand pluginInfoCmd = new GetPluginInfoCommand();
                CommandResponse resp = m_client.SendCommandAndWait(pluginInfoCmd, cancellation);
                var pluginInfoResp = resp as GetPluginInfoResponse;

                if (cancellation.IsCancellationRequested)
                {
                    return new StatusResult(StatusResult.Type.CANCELLED, "Update plugin was cancelled");
                }

                if (pluginInfoResp != null && pluginInfoResp.WasSuccessful())
                {
                    // A different interface string fails before anything is downloaded, so a
                    // plugin built for another interface is never loaded.
                    ServicesContainer.Log.Debug("Appliance:DoUpdatePlugin GetPluginInfo Success");
                    // we don't want the appliance to pass us a plugin that isn't supported; we
                    // are talking to the same/similar appliance. Therefore, if the interface doesn't match,
                    // the appliance might be trying something funny.
                    if (!pluginInfoResp.InterfaceVersion.Equals(PluginInterfaceVersion))
                    {
                        return new StatusResult(StatusResult.Type.FAILED, "Update plugin failed. Plugin interface version does not match.");
                    }
                    deviceRunningVer = pluginInfoResp.PluginVersion;
                    // The plugin manager receives this appliance, the reply, the token and the
                    // progress reporter.
                    parser.UpdatePlugin(this, pluginInfoResp, cancellation, progress);
                }
                ServicesContainer.Log.Debug("Appliance:DoUpdatePlugin UpdatePlugin Complete");
            }
            catch (AggregateException ae)
            {
                // Cancelled waits are reported as CANCELLED and any other failure as FAILED with
                // the joined messages, the same split DoConnect uses.
                ServicesContainer.Log.Debug("Appliance:DoUpdatePlugin AggregateException");
                ae = ae.Flatten();
                if ( ae.InnerExceptions.All(e=>e is OperationCanceledException) )
                {
                    return new StatusResult(StatusResult.Type.CANCELLED, "Update plugin was cancelled");
                }
                else
                {
                    return new StatusResult(StatusResult.Type.FAILED, "Update plugin failed. " + TaskUtility.GenerateMessage(ae, " "));
                }
            }
            if (cancellation.IsCancellationRequested)
            {
                return new StatusResult(StatusResult.Type.CANCELLED, "Update plugin was cancelled");
            }

            // Looks up a plugin for the appliance type and the version the appliance reported.
            IPlugin1 locatedPlugin = parser.LocatePlugin(this.ApplianceType, deviceRunningVer);
            if (locatedPlugin != null)
            {
                LogMessage(LogLevel.DEBUG, string.Format("Plugin Version is {0:D}.{1:D}.{2:D}",
                            locatedPlugin.Version.Major, locatedPlugin.Version.Minor, locatedPlugin.Version.Build), null);
            }
            if (cancellation.IsCancellationRequested)
            {
                return new StatusResult(StatusResult.Type.CANCELLED, "Update plugin was cancelled");
            }

            if (locatedPlugin == null)
            {
                return new StatusResult(StatusResult.Type.FAILED, "No plugin could be found for this appliance. Please contact support.");
            }

        ServicesContainer.Log.Debug("Appliance:DoUpdatePlugin LocatePlugin success");
            /*
             * We could receive a new version of Appliance Manager client library.
             * This handles the scenario where we have to re-initialize our connection
             * to the appliance with the new library.
             */
            m_client.ConnectionLost -= ClientConnectionLost;
            // Only ConnectionLost is detached before this intentional disconnect, so closing the
            // old link does not start a disconnect or reconnect.
            m_client.Disconnect();
            m_client = null;

            // From here on every command is encoded with the plugin's factories instead of the
            // basic set.
            this.CommandFactories = locatedPlugin.CreateCommandFactorySet();

            // create client connection
            this.m_client = new ClientConnection(this, this.Host.ToString(), this.CommandFactories, ClientConnection.APPLIANCE_COMMAND_PORT,
            ServicesContainer.Main.GetMainWindow().Dispatcher);

            this.m_client.ConnectionLost += this.ClientConnectionLost;
            this.m_client.CommandReceived += this.ClientCommandReceived;
            // A failed reopen leaves no connection and State Disconnected, and Plugin is not
            // assigned.
            if (m_client.Connect() == false)
            {
                m_client = null;
                this.State = ApplianceState.Disconnected;
                return new StatusResult(StatusResult.Type.FAILED, "Failed to reconnect to appliance using plugin!");
            }

            ServicesContainer.Log.Debug("Appliance:DoUpdatePlugin Client Connected (again)");

            // The plugin is linked to this appliance before the Plugin setter raises
            // PluginChanged, so handlers see it already attached.
            locatedPlugin.Appliance = (IAppliance)this;
            Plugin = locatedPlugin;
            ServicesContainer.Log.Debug("Appliance:DoUpdatePlugin Exit");
            return new StatusResult(StatusResult.Type.SUCCESSFUL, "Plugin updated successfully");
        }

        /// <summary>
        /// Requests the Running mode through DoSetMode.
        /// </summary>
        public OperationWithStatus Run { get; private set; }

        private Task<StatusResult> DoRun(CancellationToken cancel)
        {
            return DoSetMode(cancel, ConfigBase.Mode.Running);
        }

        /// <summary>
        /// Requests the Halted mode through DoSetMode.
        /// </summary>
        public OperationWithStatus Stop { get; private set; }

        private Task<StatusResult> DoStop(CancellationToken cancel)
        {
            return DoSetMode(cancel, ConfigBase.Mode.Halted);
        }

        /// <summary>
        /// Rejects mode changes unless Loaded, then picks the socket or the HTTP sequence; both set
        /// the mode and then read it back so Mode reflects what the appliance reports.
        /// </summary>
        private Task<StatusResult> DoSetMode(CancellationToken cancel, ConfigBase.Mode mode)
        {
            if (!this.IsLoaded)
            {
                return TaskUtility.GenerateTaskWithValue(
                    new StatusResult(StatusResult.Type.FAILED, "Must be logged into the appliance to change state.")
                    );
            }
            if (!this.Comm.IsHTTPClient())
            {
                return this.SetModeSocket(cancel, mode);
            }
            else
            {
                return this.SetModeHTTP(cancel, mode);
            }
        }
        /// <summary>
        /// Sends the set command without waiting, then in the continuation reads the mode back with
        /// a blocking send. Mode comes from the reply, not from the requested mode; any failed step
        /// yields the start or stop failure text.
        /// </summary>
        private Task<StatusResult> SetModeSocket(CancellationToken cancel, ConfigBase.Mode mode)
        {
            var cmd = new SetModeCommand(mode);
            var set1 = this.Comm.Execute(cmd, false);

            return set1.ContinueWith<StatusResult>(task =>
            {
                // if success, then issue get mode
                if (task.Result.Data != null && task.Result.Data.WasSuccessful())
                {
                    var cmd2 = new GetModeCommand();
                    var set2 = this.Comm.SendAndWait(cmd2, false);
                    if (set2.Data != null && set2.Data.WasSuccessful() && set2.Data is GetModeResponse)
                    {
                        var resp = set2.Data as GetModeResponse;
                        this.Mode = resp.Mode;
                        return new DataResult<CommandResponse>(StatusResult.Type.SUCCESSFUL, (mode == ConfigBase.Mode.Running ? "Appliance state changed to running." : "Appliance state changed to stopped."));
                    }
                    else
                    {
                        return new DataResult<CommandResponse>(StatusResult.Type.FAILED, ( mode == ConfigBase.Mode.Running ? "Failed to start appliance." : "Failed to stop appliance." ));
                    }

                }

                return new DataResult<CommandResponse>(StatusResult.Type.FAILED, (mode == ConfigBase.Mode.Running ? "Failed to start appliance." : "Failed to stop appliance."));
            }, cancel);
        }

        /// <summary>
        /// The reverse of the socket path: the set command is sent and awaited on the calling
        /// thread, and only the read-back is asynchronous.
        /// </summary>
        private Task<StatusResult> SetModeHTTP(CancellationToken cancel, ConfigBase.Mode mode)
        {
            var cmd = new SetModeCommand(mode);
            var set1 = this.Comm.ExecuteAndWait(cmd, false);

            if (set1.Data != null && set1.Data.WasSuccessful())
            {
                var cmd2 = new GetModeCommand();
                var set2 = this.Comm.Send(cmd2, false);
                return set2.ContinueWith<StatusResult>(task =>
                {
                    if (task.Result.Data != null && task.Result.Data.WasSuccessful() && task.Result.Data is GetModeResponse)
                    {
                        var resp = task.Result.Data as GetModeResponse;
                        this.Mode = resp.Mode;
                        return new DataResult<CommandResponse>(StatusResult.Type.SUCCESSFUL,
                            (mode == ConfigBase.Mode.Running ? "Appliance state changed to running." : "Appliance state changed to stopped."));
                    }
                    else
                    {
                        return new DataResult<CommandResponse>(StatusResult.Type.FAILED,
                            (mode == ConfigBase.Mode.Running ? "Failed to start appliance." : "Failed to stop appliance."));
                    }

                }, cancel);
            }

            return TaskUtility.GenerateTaskWithValue(
                new StatusResult(StatusResult.Type.FAILED,
                    (mode == ConfigBase.Mode.Running ? "Failed to start appliance." : "Failed to stop appliance.")));
        }

        public OperationWithStatus UpdateLicense { get; private set; }
        /// <summary>
        /// Fetches license info and record as replies 0 and 1. Success rebuilds Licensing and
        /// returns Success. A failed reply starts Unload and returns FAILED. Any other path — send
        /// failure, non-composite reply or failed license handling — starts Unload and returns
        /// cmdResult from the send.
        /// </summary>
        private StatusResult DoUpdateLicensing(CancellationToken token)
        {
            CompositeCommand cmds = new CompositeCommand();
            cmds.AddCommand(new GetLicenseInfoCommand());
            cmds.AddCommand(new GetLicenseRecordCommand());

            var cmdResult = this.Comm.SendAndWait(cmds, token);
            var commResp = cmdResult.Data as CompositeCommandResponse;

            if (cmdResult.Successful && commResp != null && commResp.WasSuccessful())
            {
                // Create license information
                var licenseInfoResponse = commResp.Responses[0] as LicenseInfoResponse;
                var licenseRecordResponse = commResp.Responses[1] as GetLicenseRecordResponse;
                if (licenseInfoResponse != null && licenseInfoResponse.WasSuccessful() &&
                    licenseRecordResponse != null && licenseRecordResponse.WasSuccessful())
                {
                    this.Licensing = new LicenseManager(licenseInfoResponse.LicenseInfo, licenseRecordResponse.LicenseRecord, this);
                    var result = this.HandleLicenseUpdate(licenseInfoResponse, licenseRecordResponse);
                    if (result.Successful)
                    {
                        return StatusResult.Success;
                    }
                   
                }
                else
                {
                    this.Unload.Start();
                    return new StatusResult(StatusResult.Type.FAILED, "Failed to update licensing information. ");
                }
            }
            this.Unload.Start();
            return cmdResult;
        }

        /// <summary>
        /// Requires Licensing to be set for the current replies. Expiration is handled before
        /// agreements; cancelled agreements start Unload and return FAILED with the exception's
        /// message, and other exceptions propagate to the caller.
        /// </summary>
        public StatusResult HandleLicenseUpdate(LicenseInfoResponse licenseInfo, GetLicenseRecordResponse licenseRecords)
        {
            try
            {
                Licensing.HandleLicenseExpiration();
                Licensing.HandleLicenseAgreements();
                return StatusResult.Success;
            }
            catch (LicenseAgreementsCancelledException ex)
            {
                Unload.Start();
                return new StatusResult(StatusResult.Type.FAILED, ex.Message);
            }
        }
        
        /// <summary>
        /// Routes commands the appliance sends unprompted to the configuration. Without a loaded
        /// configuration an EmptyConfig is created first, so commands that arrive before a load
        /// still have a target. The command runs on the UI thread under the session's user name;
        /// exceptions raised before it is queued are logged as errors.
        /// </summary>
        private void ClientCommandReceived(object sender, UnsolicitedCommandEventArgs args)
        {
            try
            {
                if (Config == null)
                {
                    Config = new EmptyConfig(this);
                }
                Execute.OnUIThread(delegate
                {
                    Config.ExecuteCommand(ServicesContainer.Session.Username, args.Command);
                });
            }
            catch (Exception ex)
            {
                ServicesContainer.Log.Post(LogLevel.ERROR, ex);
            }
        }

        /// <summary>
        /// A lost link is treated like a user disconnect unless reconnection was armed; in that
        /// case Reconnect starts and the armed callback runs afterwards.
        /// </summary>
        private void ClientConnectionLost(object sender, EventArgs e)
        {
            ServicesContainer.Log.Debug("Appliance:ClientConnectionLost");
            // We handle this connection loss as if the user had asked to disconnect the appliance, but we do so that it
            // also tells us to reconnect to Appliance.

            if (ReconnectInitiated == true)
            {
                this.Reconnect.Start();
                var action = m_reconnecting;
                if (action != null)
                {
                    action();
                }
            }
            else
            {
                this.Disconnect.Start();
            }
            
        }
        
        #region IEquatable<IAppliance>

        /// <summary>
        /// Any IAppliance is compared by serial number; other objects fall back to the base
        /// comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IAppliance)
            {
                return this.Equals(obj as IAppliance);
            }
            return base.Equals(obj);
        }
        /// <summary>
        /// Hashing on SerialNum matches Equals; SerialNum should not change while an instance sits
        /// in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return this.SerialNum.GetHashCode();
        }
        public bool Equals(IAppliance other)
        {
            return this.SerialNum == other.SerialNum;
        }

        #endregion IEquatable<IAppliance>
        
        /// <summary>
        /// Locks and cancels the same four operations as DoDisconnect but does not wait for them
        /// and never unlocks them, so they stay locked afterwards. Unload and disconnect run inline
        /// on the calling thread rather than through the operations.
        /// </summary>
        public void Dispose()
        {
            // lock any new additions
            Load.Operation.Lock();
            // cancell existing ones
            Load.Cancel();

            // lock any new additions
            Connect.Operation.Lock();
            // cancell existing ones
            Connect.Cancel();

            // lock any new additions
            UpdateManager.Operation.Lock();
            // cancell existing ones
            UpdateManager.Cancel();

            UpdatePlugin.Operation.Lock();
            UpdatePlugin.Cancel();

            // Unloading drops State to Connected, so for a loaded appliance the connected branch
            // below also runs and it ends fully disconnected.
            if (this.IsLoaded)
            {
                this.Plugin.Unload();
                this.Security.Clear();
                this.Config.DisposeIfNecessary();
                this.Config = null;
                this.State = ApplianceState.Connected;
            }

            // Plugin, events and State change on the calling thread here, unlike DoDisconnect,
            // which changes them on the UI thread.
            if (this.IsConnected)
            {
                m_client.Disconnect();
                m_client = null;
                this.Plugin = null;
                this.Events.Clear();
                this.State = ApplianceState.Disconnected;
            }
        }
 


        /// <summary>
        /// Required event to deliver network diagnostic events.
        /// </summary>
        
        private MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<RTDiagnosticEventArgs>> _networkDiagnosticEvent = new MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<RTDiagnosticEventArgs>>();
        /// <summary>
        /// Handlers are stored in a SmartWeakEvent instead of a delegate field; add and remove
        /// forward to it.
        /// </summary>
        public event EventHandler<RTDiagnosticEventArgs> NetworkDiagnosticEvent
        {
            add { _networkDiagnosticEvent.Add(value); }
            remove { _networkDiagnosticEvent.Remove(value); }
        }

        /// <summary>
        /// Wraps the identifier, type and message in RTDiagnosticEventArgs and raises them with
        /// this appliance as sender.
        /// </summary>
        public void NetworkDiagnosticEventReceived(int ID, RTDiagnosticEventType type, string message)
        {
            _networkDiagnosticEvent.Raise(this, new RTDiagnosticEventArgs(ID, type, message));
        }

        /// <summary>
        /// Required event to deliver user created callback events.
        /// </summary>
        
        private MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<UserCreatedEventArgs>> _userCreatedEvent = new MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<UserCreatedEventArgs>>();
        /// <summary>
        /// Stored the same way as the diagnostic event; RaiseUserCreated delivers it.
        /// </summary>
        public event EventHandler<UserCreatedEventArgs> UserCreated
        {
            add { _userCreatedEvent.Add(value); }
            remove { _userCreatedEvent.Remove(value); }
        }

        /// <summary>
        /// Raises UserCreated with the new user and this appliance as sender.
        /// </summary>
        public void RaiseUserCreated(User newUser)
        {
            _userCreatedEvent.Raise(this, new UserCreatedEventArgs(newUser));
        }

        /// <summary>
        /// Required event to deliver user deleted callback events.
        /// </summary>
        
        private MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<UserDeletedEventArgs>> _userDeletedEvent = new MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<UserDeletedEventArgs>>();
        /// <summary>
        /// RaiseUserDeleted delivers it with the removed user's name.
        /// </summary>
        public event EventHandler<UserDeletedEventArgs> UserDeleted
        {
            add { _userDeletedEvent.Add(value); }
            remove { _userDeletedEvent.Remove(value); }
        }

        /// <summary>
        /// Raises UserDeleted carrying the removed user's name.
        /// </summary>
        public void RaiseUserDeleted(string removedUser)
        {
            _userDeletedEvent.Raise(this, new UserDeletedEventArgs(removedUser));
        }

        /// <summary>
        /// Required event to deliver role address callback events.
        /// </summary>
        
        private MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<RoleAddedEventArgs>> _roleAddedEvent = new MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<RoleAddedEventArgs>>();
        /// <summary>
        /// RaiseRoleAdded delivers it with the user and the role.
        /// </summary>
        public event EventHandler<RoleAddedEventArgs> RoleAdded
        {
            add { _roleAddedEvent.Add(value); }
            remove { _roleAddedEvent.Remove(value); }
        }

        /// <summary>
        /// Raises RoleAdded for the given user and role.
        /// </summary>
        public void RaiseRoleAdded(string user, string role)
        {
            _roleAddedEvent.Raise(this, new RoleAddedEventArgs(user, role));
        }

        /// <summary>
        /// Required event to deliver role removed callback events.
        /// </summary>
        
        private MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<RoleRemovedEventArgs>> _roleRemovedEvent = new MvvmPearls.WeakEvents.SmartWeakEvent<EventHandler<RoleRemovedEventArgs>>();
        /// <summary>
        /// RaiseRoleRemoved delivers it with the user and the role.
        /// </summary>
        public event EventHandler<RoleRemovedEventArgs> RoleRemoved
        {
            add { _roleRemovedEvent.Add(value); }
            remove { _roleRemovedEvent.Remove(value); }
        }

        /// <summary>
        /// Raises RoleRemoved for the given user and role.
        /// </summary>
        public void RaiseRoleRemoved(string user, string role)
        {
            _roleRemovedEvent.Raise(this, new RoleRemovedEventArgs(user, role));
        }
    }
}
