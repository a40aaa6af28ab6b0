/*
 * Backs the editor for one network adapter of an appliance. The constructor picks a Windows or
 * Linux profile from the platform type and builds three child editors (simple, advanced, advanced
 * Linux) over the same adapter settings; on save only one of them is written back, chosen by
 * SimpleMode and CurrentProfile. The edit behavior fans begin, cancel and end out to all three
 * children, and its apply hook starts a save that sends the edited adapter with every other
 * adapter. A refresh reloads the adapter by name and restores the editors. SettingsProfileSelector
 * turns the profile into a view index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using MvvmPearls;
using MvvmPearls.Controls;
using MvvmPearls.Threading;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    public class NetAdapterSettingsVM : ViewModelBase, IOverlayContent
    {
        #region Events

        public event Action<string> Busy;
        public event Action Finished;
        public readonly TimeSpan DISCONNECT_DELAY;
        public readonly TimeSpan SETTINGS_CHANGE_DURATION;
        public readonly TimeSpan RECONNECT_DURATION;
        private object m_lock = new object();

        /// <summary>
        /// settings is the adapter being edited and stays in m_curSettings until a refresh replaces
        /// it; otherSettings are the remaining adapters, sent unchanged alongside the edited one on
        /// every save.
        /// </summary>
        public NetAdapterSettingsVM(NetworkAdapterSettings settings, IEnumerable<NetworkAdapterSettings> otherSettings, IAppliance appliance, System.Windows.Threading.Dispatcher dispatcher)
        {
            DISCONNECT_DELAY = TimeSpan.FromSeconds(5);
            SETTINGS_CHANGE_DURATION = TimeSpan.FromSeconds(30);
            RECONNECT_DURATION = TimeSpan.FromMinutes(2);

            m_curSettings = settings;
            m_otherSettings = otherSettings;
            m_appliance = appliance;
            m_dispatcher = dispatcher;
            DisplayName = settings.Name;

            // Linux appliances are edited with the Linux advanced editor and have no NetBIOS.
            bool linux = appliance.Description != null && appliance.Description.DeviceInfo != null
                && appliance.Description.DeviceInfo.PlatformType == "Linux";
            CurrentProfile = linux ? SettingsProfile.Linux : SettingsProfile.Windows;
            ShowNetBIOS = !linux;

            ClosableBehavior = new ClosableBehavior(this);
            NotifyBehavior = new NotifyBehavior(this);
            QueryBehavior = new QueryBehavior(this);
            // Begin, cancel and end reach the child editors through these hooks; apply starts the
            // save operation and cancel only closes the view.
            var edit = new DataEditBehavior(this)
            {
                OnBeginEdit = OnBeginEdit,
                OnCancelEdit = OnCancelEdit,
                OnEndEdit = OnEndEdit
            };
            edit.ExecuteApply += OnApplyChanges;
            edit.ExecuteCancel += OnCancelChanges;
            EditBehavior = edit;

            // All three children are built from the same settings object; on Linux the simple
            // editor also hides its DNS-suffix and WINS fields, in step with the hidden NetBIOS
            // section.
            m_simpleAdapter = new SimpleNetAdapterVM(settings) { ShowDNSSuffix = !linux, ShowWINS = !linux };
            m_advNetAdapter = new AdvancedNetAdapterVM(settings);
            m_advLinuxNetAdapter = new AdvancedLinuxNetAdapterVM(settings);
            // Any child turning dirty marks this editor dirty, so edits made in whichever child is
            // shown count for the whole adapter.
            m_simpleAdapter.EditBehavior.DirtyChanged += SimpleAdapter_DirtyChanged;
            m_advNetAdapter.EditBehavior.DirtyChanged += AdvancedAdapter_DirtyChanged;
            m_advLinuxNetAdapter.EditBehavior.DirtyChanged += AdvancedLinuxAdapter_DirtyChanged;

            InitCommands();
            // Needs the child editors created above: it loads m_curSettings into them, sets one
            // NetBIOS flag and chooses the starting mode.
            RestoreSettings();
        }

        /// <summary>
        /// Only the change to dirty is forwarded; a child becoming clean again does not clear this
        /// editor's flag.
        /// </summary>
        private void SimpleAdapter_DirtyChanged(object owner, bool dirty)
        {
            if (dirty)
                EditBehavior.Dirty = true;
        }

        private void AdvancedAdapter_DirtyChanged(object owner, bool dirty)
        {
            if (dirty)
                EditBehavior.Dirty = true;
        }

        private void AdvancedLinuxAdapter_DirtyChanged(object owner, bool dirty)
        {
            if (dirty)
                EditBehavior.Dirty = true;
        }

        private void close_RequestClose(object sender, EventArgs e)
        {
            if (Overlay != null)
                Overlay.Close(false);
        }

        #endregion

        #region Commands

        private void InitCommands()
        {
            CloseCmd = new RelayCommand((param) => ClosableBehavior.Close());
            // The edit begins before the view opens; if the view is not open yet, it is looked up
            // or opened by FindOrOpen keyed on AdapterName, with this instance as its view model.
            EditAdapterCmd = new RelayCommand((param) =>
            {
                EditBehavior.BeginEdit();
				if (false == ClosableBehavior.IsOpen)
				{
					OverlayDetails details = new OverlayDetails(new NetAdapterSettingsView())
					{
						ViewModel = this,
						Identifier = AdapterName
					};
					IOverlay overlay = ServicesContainer.ScreenOverlays.FindOrOpen<NetAdapterSettingsView>(details);
					overlay.AllowResize = false;
				}
            });
            RefreshCmd = new RelayCommand((param) => Refresh(), false);

            // The refresh operation sends a GetNetworkSettingsCommand and hands the reply to
            // UpdateNetworkSettings, whose StatusResult is returned to the operation.
            m_refresh = new CommandOperation(
                this,
                m_appliance.Comm,
                () =>
                {
                    return new GetNetworkSettingsCommand();
                },
                resp =>
                {
                    return UpdateNetworkSettings(resp);
                }) { Description = "Refreshing network settings" };

            m_refresh.OperationDescription = new CommandOperationDescription()
            {
                CancelledMessage = "Cancelled network settings refresh",
                ErrorMessage = "Failed to refresh network settings. ",
                SuccessMessage = "Network settings refreshed. "
            };

            // GetSaveCommand is passed itself rather than a built command, so the command is built
            // from the editors whenever the operation asks for it; the reply is judged in
            // HandleSaveResponse.
            m_save = new CommandOperation(this, m_appliance.Comm,
                GetSaveCommand,
                resp => HandleSaveResponse(resp))
            {
                Description = "Saving changes to network settings"
            };

            m_save.OperationDescription = new CommandOperationDescription()
            {
                CancelledMessage = "Network settings cancelled",
                ErrorMessage = "Failed to save network settings. ",
                SuccessMessage = "Network settings saved. ",
                RestartReason = "Saving network settings...",
                RestartRequest = "Appliance restart is required to update network settings. Do you want to continue?",
                RestartRequestCaption = "Requires restart",
                StopApplianceMessage = "Appliance must be stopped to change network settings"
            };

            // Save is registered under 1 and refresh under 2 in the aggregate exposed as
            // AllOperations.
            m_aggregateOperation = new AggregateOperation();
            m_aggregateOperation.AddOperation(1, m_save);
            m_aggregateOperation.AddOperation(2, m_refresh);
        }

        #endregion

        /// <summary>
        /// Busy is raised with a progress message before the refresh starts; UpdateNetworkSettings
        /// raises Finished when the reply is handled, whether it succeeded or not.
        /// </summary>
        public void Refresh()
        {
            if (Busy != null)
                Busy("Refreshing network settings...");
            m_refresh.Start();
        }

        private void GotNetworkSettings(CommandResponse resp, object context)
        {
            StatusResult statusResult = UpdateNetworkSettings(resp);

            if (statusResult.Error)
            {
                NotifyBehavior.OnNotify(false, "Refresh Failed", statusResult.Detail);
            }
        }

        /// <summary>
        /// RestoreSettings, which raises property-change notifications, runs inside the UI-thread
        /// callback. The adapter is looked up again by Name in the reply, e.g. an adapter named
        /// "eth0" is replaced by the "eth0" entry of the returned list; First throws if no adapter
        /// of that name comes back. Any other response type or status gives an error result and
        /// leaves the editors unchanged.
        /// </summary>
        private StatusResult UpdateNetworkSettings(CommandResponse resp)
        {
            StatusResult statusResult = null;

            Execute.OnUIThread(() =>
            {
                if (Finished != null)
                    Finished();

                if (resp is GetNetworkSettingsResponse && resp.Status == CommandResponse.CommandStatus.GotNetworkSettings)
                {
                    m_curSettings = ((GetNetworkSettingsResponse)resp).Settings.AdapterSettings.First(adap => adap.Name == m_curSettings.Name);
                    RestoreSettings();
                    statusResult = new StatusResult(StatusResult.Type.Info, "Network settings loaded.");
                }
                else
                {
                    statusResult = new StatusResult(StatusResult.Type.Error, "Failed to refresh network settings.");
                }
            });

            return statusResult;
        }

        #region Command Operations

        /// <summary>
        /// Builds a fresh adapter from the current settings plus the active editor's values and
        /// NetBIOS choice, merges it with the other adapters and wraps the whole set in one
        /// configure command; m_curSettings is not changed here.
        /// </summary>
        public Command GetSaveCommand()
        {
            NetworkAdapterSettings newAdapterSettings = GetNewAdapterSettings();
            NetworkSettings newSettings = GetNewSettings(newAdapterSettings);
            ConfigureNetworkSettingsCommand cmd = new ConfigureNetworkSettingsCommand(newSettings, null, null);
            return cmd;
        }

        /// <summary>
        /// A null response returns an error without touching IsInProgress. Otherwise progress is
        /// cleared first; on success the view is closed and the edit ended on the UI thread (the
        /// OnEndEdit hook writes the editors into m_curSettings). On failure FailureReason is
        /// appended to the message and the edit is not ended.
        /// </summary>
        public StatusResult HandleSaveResponse(CommandResponse resp)
        {
            if (resp == null)
            {
                return new StatusResult(StatusResult.Type.Error, "Appliance is not connected!");
            }

            EditBehavior.IsInProgress = false;

            if (resp.WasSuccessful())
            {
                Execute.OnUIThread(() =>
                    {
                        CompleteEdit();
                    });

                return new StatusResult(StatusResult.Type.Info, "Network settings saved. ");
            }
            else
            {
                return new StatusResult(StatusResult.Type.Error, "Failed to save network settings! " + resp.FailureReason);
            }
        }

        #endregion

        #region Public Properties

        #region Commands

        public ICommand CloseCmd { get; private set; }
        public ICommand RefreshCmd { get; private set; }
        public ICommand EditAdapterCmd { get; private set; }

        #endregion

        #region Operations

        public IOperation AllOperations { get { return m_aggregateOperation; } }
        public IOperation RefreshOperation { get { return m_refresh; } }
        public IOperation SaveOperation { get { return m_save; } }

        #endregion

        #region Settings

        /// <summary>
        /// Also serves as the overlay identifier in EditAdapterCmd.
        /// </summary>
        public string AdapterName { get { return m_curSettings.AdapterName; } }
        public string MACAddress { get { return m_curSettings.MACAddress; } }

        /// <summary>
        /// SettingsProfileSelector maps Linux to view 0 and Windows to view 1.
        /// </summary>
        public enum SettingsProfile
        {
            Windows, Linux
        }

        private SettingsProfile m_curProfile;

        /// <summary>
        /// Chooses which advanced editor SaveSettings and SimpleModeAllowed consult; the
        /// constructor sets it from the appliance's platform type.
        /// </summary>
        public SettingsProfile CurrentProfile
        {
            get { return m_curProfile; }
            set
            {
                if (m_curProfile != value)
                {
                    m_curProfile = value;
                    OnPropertyChanged("CurrentProfile");
                }
            }
        }

        private SimpleNetAdapterVM m_simpleAdapter;
        private AdvancedNetAdapterVM m_advNetAdapter;
        private AdvancedLinuxNetAdapterVM m_advLinuxNetAdapter;

        public SimpleNetAdapterVM SimpleNetAdapter { get { return m_simpleAdapter; } }
        public AdvancedNetAdapterVM AdvancedNetAdapter { get { return m_advNetAdapter; } }
        public AdvancedLinuxNetAdapterVM AdvancedLinuxNetAdapter { get { return m_advLinuxNetAdapter; } }

        private bool m_simpleMode;

        /// <summary>
        /// AdvancedMode is derived from this field, so both notifications are raised on every
        /// change.
        /// </summary>
        public bool SimpleMode
        {
            get
            {
                return m_simpleMode;
            }
            set
            {
                if (m_simpleMode != value)
                {
                    m_simpleMode = value;
                    if (m_simpleMode)
                    {
                        OnPropertyChanged("AdvancedMode");
                        OnPropertyChanged("SimpleMode");
                    }
                    else
                    {
                        OnPropertyChanged("SimpleMode");
                        OnPropertyChanged("AdvancedMode");
                    }
                }
            }
        }

        public bool AdvancedMode
        {
            get { return ! SimpleMode; }
            set { SimpleMode = ! value; }
        }

        /// <summary>
        /// True while already in simple mode. In advanced mode the answer comes from
        /// AllowSimpleMode of the advanced editor for CurrentProfile, e.g. Linux in advanced mode
        /// asks m_advLinuxNetAdapter; a profile value not listed falls back to true.
        /// </summary>
        public bool SimpleModeAllowed
        {
            get
            {
                if (SimpleMode)
                {
                    return true;
                }
                else
                {
                    switch (CurrentProfile)
                    {
                        case SettingsProfile.Windows: return m_advNetAdapter.AllowSimpleMode();
                        case SettingsProfile.Linux: return m_advLinuxNetAdapter.AllowSimpleMode();
                    }
                    return true;
                }
            }
        }

        private bool m_showNetBIOS;

        public bool ShowNetBIOS
        {
            get { return m_showNetBIOS; }
            set
            {
                if (m_showNetBIOS != value)
                {
                    m_showNetBIOS = value;
                    OnPropertyChanged("ShowNetBIOS");
                }
            }
        }

        /// <summary>
        /// The three NetBIOS flags behave like radio buttons: turning one on clears the other two,
        /// so at most one is true. Turning one off sets nothing else, so all three may be false at
        /// once.
        /// </summary>
        private bool m_isNetBIOSViaDHCP;

        public bool IsNetBIOSViaDHCP
        {
            get { return m_isNetBIOSViaDHCP; }
            set
            {
                if (m_isNetBIOSViaDHCP != value)
                {
                    m_isNetBIOSViaDHCP = value;
                    if (IsNetBIOSViaDHCP)
                    {
                        IsNetBIOSEnabled = false;
                        IsNetBIOSDisabled = false;
                    }
                    OnPropertyChanged("IsNetBIOSViaDHCP");
                }
            }
        }

        private bool m_isNetBIOSEnabled;

        public bool IsNetBIOSEnabled
        {
            get { return m_isNetBIOSEnabled; }
            set
            {
                if (m_isNetBIOSEnabled != value)
                {
                    m_isNetBIOSEnabled = value;
                    if (IsNetBIOSEnabled)
                    {
                        IsNetBIOSViaDHCP = false;
                        IsNetBIOSDisabled = false;
                    }
                    OnPropertyChanged("IsNetBIOSEnabled");
                }
            }
        }

        private bool m_isNetBIOSDisabled;

        public bool IsNetBIOSDisabled
        {
            get { return m_isNetBIOSDisabled; }
            set
            {
                if (m_isNetBIOSDisabled != value)
                {
                    m_isNetBIOSDisabled = value;
                    if (IsNetBIOSDisabled)
                    {
                        IsNetBIOSViaDHCP = false;
                        IsNetBIOSEnabled = false;
                    }
                    OnPropertyChanged("IsNetBIOSDisabled");
                }
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Only simple mode is validated here: with errors the simple editor's message is shown and
        /// nothing is saved, while advanced mode goes straight to the save operation.
        /// </summary>
        private void OnApplyChanges(Object sender)
        {
            if (SimpleMode && this.SimpleNetAdapter.ValidationBehavior.HasError)
            {
                ServicesContainer.MessageBox.Show(this.SimpleNetAdapter.Error, "Error");
            }
            else
            {
                m_save.Start();
            }
        }

        private bool IPMissing(NetworkAdapterSettings settings)
        {
            bool missing = settings.IPEntries.Any((entry) => entry.IPAddress == m_appliance.Host.ToString());
            return missing;
        }

        private void NetworkSettingsCallback(CommandResponse resp, object contextObj)
        {
            if (resp == null)
            {
                return;
            }
            switch (resp.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    {
                        lock (m_lock)
                            if (m_losingConnection) // we never lost connection, call change to disconnect right away
                        {
                            m_timer.Change(0, Timeout.Infinite);
                            m_timer.Dispose();
                            m_timer = null;
                            m_losingConnection = false;
                        }

                        CompleteEdit();
                        break;
                    }
                case CommandResponse.CommandStatus.BadMode:
                    {
                        lock (m_lock)
                            if (m_losingConnection)
                        {
                            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                            m_timer.Dispose();
                            m_timer = null;
                            m_losingConnection = false;
                        }

                        NotifyBehavior.OnNotify(false, "Applying Settings",
                            "Appliance must be halted before network settings can be changed");

                        EditBehavior.IsInProgress = false;
                        break;
                    }
                default:
                    {
                        lock (m_lock)
                            if (m_losingConnection)
                        {
                            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                            m_timer.Dispose();
                            m_timer = null;
                            m_losingConnection = false;
                        }

                        NotifyBehavior.OnNotify(false, "Applying Settings",
                            string.Format("Status: {0}. Check logs for more details.", resp.Status));

                        EditBehavior.IsInProgress = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Closes the view first, then ends the edit so the edited values are committed.
        /// </summary>
        private void CompleteEdit()
        {
            ClosableBehavior.Close();
            EditBehavior.EndEdit();
        }

        /// <summary>
        /// Cancel only closes the view; values are reverted by the OnCancelEdit hook when the edit
        /// behavior cancels.
        /// </summary>
        private void OnCancelChanges(Object sender)
        {
            ClosableBehavior.Close();
        }

        /// <summary>
        /// All three children begin editing whichever mode is shown, so each of them is inside an
        /// edit that can later be cancelled or ended.
        /// </summary>
        private bool OnBeginEdit()
        {
            m_simpleAdapter.EditBehavior.BeginEdit();
            m_advNetAdapter.EditBehavior.BeginEdit();
            m_advLinuxNetAdapter.EditBehavior.BeginEdit();
            return true;
        }

        /// <summary>
        /// After the children cancel, RestoreSettings reloads the NetBIOS flags and the mode from
        /// m_curSettings, undoing changes made through this view model's own properties.
        /// </summary>
        private bool OnCancelEdit()
        {
            m_simpleAdapter.EditBehavior.CancelEdit();
            m_advNetAdapter.EditBehavior.CancelEdit();
            m_advLinuxNetAdapter.EditBehavior.CancelEdit();
            RestoreSettings();
            return true;
        }

        /// <summary>
        /// Children end first, then the active editor and the NetBIOS choice are written into
        /// m_curSettings.
        /// </summary>
        private bool OnEndEdit()
        {
            m_simpleAdapter.EditBehavior.EndEdit();
            m_advNetAdapter.EditBehavior.EndEdit();
            m_advLinuxNetAdapter.EditBehavior.EndEdit();

            SaveSettings();
            return true;
        }

        private void SaveSettings()
        {
            SaveSettings(m_curSettings);
        }

        /// <summary>
        /// Only one editor writes into settings: the simple one in simple mode, otherwise the
        /// advanced editor for CurrentProfile, e.g. advanced mode on Linux uses
        /// m_advLinuxNetAdapter. The NetBIOS value is written in every mode, also on Linux where
        /// that section is hidden.
        /// </summary>
        private void SaveSettings(NetworkAdapterSettings settings)
        {
            if (SimpleMode)
            {
                m_simpleAdapter.SaveSettings(settings);
            }
            else
            {
                switch (CurrentProfile)
                {
                    case SettingsProfile.Windows: m_advNetAdapter.SaveSettings(settings); break;
                    case SettingsProfile.Linux: m_advLinuxNetAdapter.SaveSettings(settings); break;
                }
            }

            // If all three NetBIOS flags are false, this writes Disable.
            if (IsNetBIOSViaDHCP)
            {
                settings.NetBT = NetworkAdapterSettings.NetBIOSTCPSetting.EnableViaDHCP;
            }
            else if (IsNetBIOSEnabled)
            {
                settings.NetBT = NetworkAdapterSettings.NetBIOSTCPSetting.Enable;
            }
            else
            {
                settings.NetBT = NetworkAdapterSettings.NetBIOSTCPSetting.Disable;
            }
        }

        /// <summary>
        /// Every child reloads, then exactly one NetBIOS flag is set true, which clears the other
        /// two.
        /// </summary>
        private void RestoreSettings()
        {
            m_simpleAdapter.RestoreSettings();
            m_advNetAdapter.RestoreSettings();
            m_advLinuxNetAdapter.RestoreSettings();

            // Any NetBT value other than EnableViaDHCP or Enable is shown as disabled.
            switch (m_curSettings.NetBT)
            {
                case NetworkAdapterSettings.NetBIOSTCPSetting.EnableViaDHCP:
                    {
                        IsNetBIOSViaDHCP = true;
                        break;
                    }
                case NetworkAdapterSettings.NetBIOSTCPSetting.Enable:
                    {
                        IsNetBIOSEnabled = true;
                        break;
                    }
                default:
                    {
                        IsNetBIOSDisabled = true;
                        break;
                    }
            }

            // Stays simple if already simple; from advanced it switches to simple only when the
            // active advanced editor allows it. At construction m_simpleMode starts false, so the
            // first call asks the advanced editor.
            SimpleMode = SimpleModeAllowed;
        }

        /// <summary>
        /// The copy is named with DisplayName, taken from settings.Name at construction;
        /// SaveSettings then applies the edits to the copy, so a save that fails leaves
        /// m_curSettings as it was.
        /// </summary>
        public NetworkAdapterSettings GetNewAdapterSettings()
        {
            NetworkAdapterSettings newAdapterSettings = new NetworkAdapterSettings(DisplayName);
            newAdapterSettings.CopySettings(m_curSettings);
            SaveSettings(newAdapterSettings);
            return newAdapterSettings;
        }

        /// <summary>
        /// The result is sorted by Name: other adapters "B" and "C" plus the edited "A" give A, B,
        /// C.
        /// </summary>
        public NetworkSettings GetNewSettings(NetworkAdapterSettings newAdapterSettings)
        {
            var allAdapters = m_otherSettings.Concat(newAdapterSettings.MakeEnum()).OrderBy(adap => adap.Name);

            var newSettings = new NetworkSettings();
            newSettings.AdapterSettings.AddAll(allAdapters);
            return newSettings;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Assigned from outside through IOverlayContent.
        /// </summary>
        public IOverlay Overlay { get; set; }

        private NetworkAdapterSettings m_curSettings;
        private bool m_losingConnection;
        private Timer m_timer;
        private IAppliance m_appliance;
        private System.Windows.Threading.Dispatcher m_dispatcher;
        private IEnumerable<NetworkAdapterSettings> m_otherSettings;

        //operation
        private AggregateOperation m_aggregateOperation;
        private CommandOperation m_refresh;
        private CommandOperation m_save;
        #endregion
    }

    /// <summary>
    /// Returns the view index for a SettingsProfile trigger: Linux 0, Windows 1; any other trigger,
    /// including null, gives -1. param and culture are not used.
    /// </summary>
    public class SettingsProfileSelector : IViewSelector
    {
        public int SelectView(object trigger, object param, System.Globalization.CultureInfo culture)
        {
			if (trigger is NetAdapterSettingsVM.SettingsProfile)
			{
				var settingsProfile = (NetAdapterSettingsVM.SettingsProfile) trigger;
				switch (settingsProfile)
				{
					case NetAdapterSettingsVM.SettingsProfile.Linux: return 0;
					case NetAdapterSettingsVM.SettingsProfile.Windows: return 1;
				}
			}
			return -1;
        }
    }
}
