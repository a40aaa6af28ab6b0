/*
 * Edits one network adapter's settings on a remote appliance. RestoreSettings copies an adapter
 * settings object into bindable properties, and the user edits them either in a simple form with
 * one address each or in advanced lists. Validators check the edited values, and SaveSettings
 * writes them back into a settings object. GetNewSettings applies the edits to a copy of the
 * adapter and combines it with the other adapters' settings for the configure command, which
 * OnApplyChanges sends after confirming and, if needed, halting the appliance. A one-shot timer
 * then disconnects, or reconnects to the address the appliance is expected to answer on. Refresh
 * re-fetches the settings and reloads them through the same RestoreSettings path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.valreNoManager.Services;
using SELLELIN.valreNo.valreNoManager.ManagerCommands;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    /// <summary>
    /// Implements IBusySignaller through the Busy and Finished events, which Refresh and
    /// GotNetworkSettings raise around the asynchronous settings request.
    /// </summary>
    public class NetAdapterSettingsVM : ViewModelBase, IBusySignaller
    {
        #region Constructors

        /// <summary>
        /// Order matters here. The services and m_curSettings are stored before RestoreSettings
        /// reads them. Commands are built before anything binds to them. Significant properties and
        /// validations are registered only after the first load has populated the fields.
        /// </summary>
        public NetAdapterSettingsVM(NetworkAdapterSettings settings, IEnumerable<NetworkAdapterSettings> otherAdapters, IApplianceInfoService infoService, IApplianceConnectionService connectService, IMainServices reconnectService, IDisplayContentService display, System.Windows.Threading.Dispatcher disp)
        {            
            m_info = infoService;
            m_connect = connectService;
            m_reconnect = reconnectService;
            m_dispatcher = disp;
            m_otherSettings = otherAdapters;            

            var dataEdit = new DataEditBehavior(this);
            var closable = new ClosableBehavior(this);
            var validate = new ValidationBehavior(this);

            NotifyBehavior = new NotifyBehavior(this);
            QueryBehavior = new QueryBehavior(this);
            EditBehavior = dataEdit;
            ClosableBehavior = closable;
            DisplayBehavior = new DisplayBehavior(this);
            ValidationBehavior = validate;

            // With DisposeOnClose off, closing the view leaves this instance usable, so
            // EditAdapterCmd can display the same object again later.
            closable.DisposeOnClose = false;
            DisplayBehavior.DisplayService = display;
            // The edit behavior calls back into this class: cancel restores from m_curSettings,
            // end-edit saves into it, and Apply and Cancel run the persistence handlers below.
            dataEdit.OnCancelEdit = OnCancelEdit;
            dataEdit.OnEndEdit = OnEndEdit;
            dataEdit.ExecuteApply += OnApplyChanges;
            dataEdit.ExecuteCancel += OnCancelChanges;

            // Must be assigned before DisplayName, RestoreSettings and InitCommands run, since
            // they all read the current settings.
            m_curSettings = settings;

            // DisplayName takes the settings' Name; GotNetworkSettings and GetNewSettings later
            // match and label the adapter by that name.
            DisplayName = m_curSettings.Name;
            RestoreSettings();
            InitCommands();

            // Property names are registered as strings, so they must match the property names
            // exactly; a renamed property that is not updated here stops counting as a significant
            // edit.
            dataEdit.RegisterSignificantProperty("UseDHCP");
            dataEdit.RegisterSignificantProperty("UseDHCPForDNS");
            dataEdit.RegisterSignificantProperty("SimpleIPAddress");
            dataEdit.RegisterSignificantProperty("SimpleSubnetMask");
            dataEdit.RegisterSignificantProperty("SimpleGateway");
            dataEdit.RegisterSignificantProperty("SimpleDNSAddress");
            dataEdit.RegisterSignificantProperty("DNSSuffix");
            dataEdit.RegisterSignificantProperty("IsWINSEnabled");
            dataEdit.RegisterSignificantProperty("SimpleWINS");
            dataEdit.RegisterSignificantProperty("PrimaryWINS");
            dataEdit.RegisterSignificantProperty("SecondaryWINS");            
            dataEdit.RegisterSignificantProperty("IsNetBIOSViaDHCP");
            dataEdit.RegisterSignificantProperty("IsNetBIOSEnabled");
            dataEdit.RegisterSignificantProperty("IsNetBIOSDisabled");
            dataEdit.RegisterSignificantProperty("AutoMetric");
            dataEdit.RegisterSignificantProperty("InterfaceMetric");

            // ValidateAdvIP is registered without a property name because it checks the entry list
            // as a whole rather than one field.
            validate.RegisterValidation("SimpleIPAddress", ValidateSimpleIP);
            validate.RegisterValidation(ValidateAdvIP);
            validate.RegisterValidation("SimpleSubnetMask", ValidateSimpleSubnet);
            validate.RegisterValidation("SimpleGateway", ValidateSimpleGateway);
            validate.RegisterValidation("SimpleDNSAddress", ValidateSimpleDNS);
            validate.RegisterValidation("SimpleWINS", ValidateSimpleWINS);
            validate.RegisterValidation("PrimaryWINS", ValidatePrimaryWINS);
            validate.RegisterValidation("SecondaryWINS", ValidateSecondaryWINS);
            validate.RegisterValidation("InterfaceMetric", ValidateInterfaceMetric);
            
            // Blank IP and gateway rows serve as the input rows for the Add commands. After this,
            // Dirty is cleared so the values loaded during construction do not count as a user
            // edit.
            EditIP = new IPEntryViewModel(new IPEntry("",""));
            EditGateway = new GatewayEntryViewModel(new GatewayEntry("",0));
            //ignore adapter specific settings
            dataEdit.Dirty = false;
        }

        #endregion

        #region Initialize Commands

        /// <summary>
        /// Builds every bound command. The add/remove pairs share the generic helpers below, and
        /// each Can-execute predicate decides when the button is enabled.
        /// </summary>
        private void InitCommands()
        {
            // The EditIP view model itself joins the list, and a fresh blank row replaces it, so
            // the stored entry and the input row never share an object. SimpleModeAllowed is
            // raised because a second static address rules out simple mode.
            AddIPEntryCmd = new RelayCommand((a) => {
                IPEntries.Add(EditIP);
                EditIP = new IPEntryViewModel(new IPEntry("", ""));
                EditBehavior.Dirty = true;
                OnPropertyChanged("SimpleModeAllowed");
            }, (param) => 
                { 
                    var validation = EditIP.ValidationBehavior as IValidationBehavior;
                    return !validation.HasError && !IPEntries.Any(entry => entry.IP == EditIP.IP && entry.Subnet == EditIP.Subnet);
                });

            // Removes every selected IP entry; enabled while at least one is selected.
            RemoveIPEntryCmd = new RelayCommand((param) => { OnDelete<IPEntryViewModel>(IPEntries); }, (param) => { return CanDelete<IPEntryViewModel>(IPEntries); });

            // Moves the single selected DNS server one place. List order matters because
            // SaveSettings copies DNSAddresses into DNSSearchPath in this order.
            MoveDNSAddressUpCmd = new RelayCommand((param) => { OnMove<DNSAddressViewModel>(-1, DNSAddresses); }, (param) => { return CanMoveUp<DNSAddressViewModel>(DNSAddresses); });
            MoveDNSAddressDownCmd = new RelayCommand((param) => { OnMove<DNSAddressViewModel>(1, DNSAddresses); }, (param) => { return CanMoveDown<DNSAddressViewModel>(DNSAddresses); });

            // Wraps the text in DNSAddress as a new list entry. The text box is not cleared, so
            // the Can-execute duplicate check disables the button until the text changes.
            AddDNSAddressCmd = new RelayCommand((a) => {
                DNSAddresses.Add(new DNSAddressViewModel(DNSAddress));
                EditBehavior.Dirty = true;
                OnPropertyChanged("SimpleModeAllowed");
            }, 
            (param) => 
            {
                // Requires a parseable address and no existing entry with the identical string.
                return Tools.ValidationRules.IPValidation.Validate(DNSAddress) && !(DNSAddresses.Any(a => a.Address == DNSAddress));
            });

            RemoveDNSAddressCmd = new RelayCommand((param) => { OnDelete<DNSAddressViewModel>(DNSAddresses); }, (param) => { return CanDelete<DNSAddressViewModel>(DNSAddresses); });

            // Works like AddIPEntryCmd, but duplicates are judged by the Gateway value alone.
            AddGatewayEntryCmd = new RelayCommand((a) => {
                Gateways.Add(EditGateway);
                EditGateway = new GatewayEntryViewModel(new GatewayEntry("",0));
                EditBehavior.Dirty = true;
                OnPropertyChanged("SimpleModeAllowed");
            },
            (param) =>
            {
                var validation = EditGateway.ValidationBehavior as IValidationBehavior;
                return !validation.HasError && !(Gateways.Any(entry => entry.Gateway == EditGateway.Gateway));
            });

            RemoveGatewayEntryCmd = new RelayCommand((param) => { OnDelete<GatewayEntryViewModel>(Gateways); }, (param) => { return CanDelete<GatewayEntryViewModel>(Gateways); });

            CloseCmd = new RelayCommand((param) => { ClosableBehavior.Close(); });

            // Starts an edit transaction first, so a later cancel can restore the loaded values.
            // It then shows this view model through the display service, unless it is already
            // open.
            EditAdapterCmd = new RelayCommand(param =>
                {
                    ((IEditableObject)EditBehavior).BeginEdit();
                    if (!ClosableBehavior.IsOpen && DisplayBehavior.DisplayService != null)
                    {
                        DisplayBehavior.DisplayService.DisplayContent(this);
                    }
                }, param =>
                {
                    // Without a display service there is nowhere to show the editor, so the
                    // command stays disabled.
                    return DisplayBehavior.DisplayService != null;
                });

            RefreshCmd = new RelayCommand((param) => { Refresh(); }, false);
        }

        /// <summary>
        /// Scans from the start and moves the first selected entry whose target index is in range.
        /// Example: [A,B,C] with C selected and offset -1 gives i=2, to=1, then [A,C,B]. The return
        /// stops the scan after one move; otherwise, with offset +1, the loop would reach the moved
        /// item again at i+1 and push it further.
        /// </summary>
        private void OnMove<T>(Int32 offset, IList<T> collection) where T : ViewModelBase
        {
            for (int i=0; i<collection.Count; ++i)
            {
                var to = i + offset;

                var entry = collection[i];

                // An item at an edge yields a target of -1 or Count, which is skipped here. The
                // CanMove predicates keep such a move from being offered.
                if (entry.SelectableBehavior.IsSelected && to >= 0 && to < collection.Count)
                {
                    collection.RemoveAt(i);
                    collection.Insert(to, entry);

                    EditBehavior.Dirty = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Offers a move up only when the MoreThan guard finds no multiple selection and the
        /// selected item is not already first.
        /// </summary>
        private bool CanMoveUp<T>(IList<T> collection) where T : ViewModelBase
        {
            if (collection.MoreThan(1, vm => vm.SelectableBehavior.IsSelected))
	        {
                return false;
	        }

            // Starts at index 1 because the item at index 0 cannot move up; an empty or one-item
            // list returns false.
            for (int i=1; i<collection.Count; ++i)
            {
                if (collection[i].SelectableBehavior.IsSelected)
                {
                    return true;
                }
            }

            return false;
        }

        private bool CanMoveDown<T>(IList<T> collection) where T : ViewModelBase
        {
            if (collection.MoreThan(1, vm => vm.SelectableBehavior.IsSelected))
            {
                return false;
            }

            // Stops before the last index because the last item cannot move down.
            for (int i = 0; i < collection.Count-1; ++i)
            {
                if (collection[i].SelectableBehavior.IsSelected)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Selected items are first copied into a new list, because removing from the collection
        /// while enumerating a Where over it would break the enumeration. Dirty is set even if
        /// nothing matched; CanDelete keeps the command from running with no selection.
        /// </summary>
        private void OnDelete<T>(IList<T> collection) where T : ViewModelBase
        {
            foreach (var entry in new List<T>(collection.Where(vm => vm.SelectableBehavior.IsSelected)))
            {
                collection.Remove(entry);
            }
            EditBehavior.Dirty = true;
            OnPropertyChanged("SimpleModeAllowed");
        }

        private bool CanDelete<T>(IList<T> collection) where T : ViewModelBase
        {
            return collection.Any(vm => vm.SelectableBehavior.IsSelected);
        }

        #endregion

        /// <summary>
        /// Raises Busy when a handler is attached, then sends the request asynchronously with the
        /// dispatcher, so GotNetworkSettings handles the reply.
        /// </summary>
        public void Refresh()
        {
            if (Busy != null)
            {
                Busy("Refreshing network settings...");
            }

            var getSettings = new GetNetworkSettingsCommand();
            m_info.Comm.SendCommandAsync(getSettings, null, GotNetworkSettings, m_dispatcher);
        }

        /// <summary>
        /// Finished is raised before the status is checked, so a busy indicator clears on failure
        /// as well as success.
        /// </summary>
        void GotNetworkSettings(CommandResponse resp, object context)
        {
            if (Finished != null)
            {
                Finished();
            }

            if (resp.Status == CommandResponse.CommandStatus.GotNetworkSettings)
            {
                var netSettings = resp as GetNetworkSettingsResponse;
                if (netSettings != null)
                {
                    // Picks this adapter out of the fresh list by Name. First throws
                    // InvalidOperationException if the reply has no adapter with that name. The
                    // replacement settings are then loaded into the fields.
                    m_curSettings = netSettings.Settings.AdapterSettings.First(adap => adap.Name == m_curSettings.Name);
                    RestoreSettings();

                    return;
                }
            }

            // Any other status, or a response of a different type, ends here.
            NotifyBehavior.OnNotify(false, "Refresh Failed", "Failed to refresh network settings.");
        }

        /// <summary>
        /// Each command property is assigned once in InitCommands and only read by bindings
        /// afterwards.
        /// </summary>
        public ICommand AddIPEntryCmd
        {
            get;
            private set;
        }

        public ICommand RemoveIPEntryCmd
        {
            get;
            private set;
        }

        public ICommand MoveDNSAddressUpCmd
        {
            get;
            private set;
        }

        public ICommand MoveDNSAddressDownCmd
        {
            get;
            private set;
        }

        public ICommand AddDNSAddressCmd
        {
            get;
            private set;
        }

        public ICommand RemoveDNSAddressCmd
        {
            get;
            private set;
        }

        public ICommand AddGatewayEntryCmd
        {
            get;
            private set;
        }

        public ICommand RemoveGatewayEntryCmd
        {
            get;
            private set;
        }

        public ICommand CloseCmd
        {
            get;
            private set;
        }

        public ICommand RefreshCmd
        {
            get;
            private set;
        }

        public ICommand EditAdapterCmd
        {
            get;
            private set;
        }

        /// <summary>
        /// Busy carries the progress message, and Finished has no arguments; both are raised only
        /// while handlers are attached.
        /// </summary>
        public event Action<string> Busy;
        public event Action Finished;

        public String AdapterName
        {
            get { return m_curSettings.AdapterName; }
        }

        public String MACAddress
        {
            get { return m_curSettings.MACAddress; }
        }

        /// <summary>
        /// Notifications follow the direction of the change: the option turning off is raised
        /// before the one turning on. The same pattern appears in UseDHCP, UseDHCPForDNS and
        /// AutoMetric.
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

        /// <summary>
        /// True only for the adapter whose DisplayName is exactly "Ethernet 1" while
        /// App.CurAppliance reports EthernetPort1Disabled; every other adapter returns false.
        /// </summary>
        public bool HardwareSwitchesOverride
        {
            get
            {
                //if ethernet 1 and hardware adapters disabled
                if (this.DisplayName == "Ethernet 1" && App.CurAppliance.EthernetPort1Disabled)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Pure inverse of SimpleMode with no storage of its own; setting it goes through the
        /// SimpleMode setter and its notifications.
        /// </summary>
        public bool AdvancedMode
        {
            get
            {
                return !SimpleMode;
            }
            set
            {
                SimpleMode = !value;
            }
        }

        /// <summary>
        /// Computed on each read, so every change that can affect it raises "SimpleModeAllowed"
        /// explicitly. Example: static IP with two entries returns false, while DHCP with two
        /// entries still returns true, because entries are ignored under DHCP.
        /// </summary>
        public bool SimpleModeAllowed
        {
            get
            {
                //can't have multiple static addresses
                if (!UseDHCP && IPEntries.MoreThan(1))
                {
                    return false;
                }

                //can't have multiple DNS or Gateway addresses
                if (DNSAddresses.MoreThan(1) || Gateways.MoreThan(1))
                {
                    return false;
                }

                //can't have secondary WINS
                return !HasSecondaryWINS;
            }
        }

        public bool WasDHCP
        {
            get { return m_curSettings.EnableDHCP; }
        }

        public bool WasEnableDHCPForDNS
        {
            get { return m_curSettings.EnableDHCPForDNS; }
        }

        /// <summary>
        /// Switching to static also forces UseDHCPForDNS off and moves NetBIOS from via-DHCP to
        /// enabled. UseStaticIP is read after m_useDHCP is updated, so it already reflects the new
        /// value.
        /// </summary>
        public bool UseDHCP
        {
            get
            {
                return m_useDHCP;
            }
            set
            {
                if (m_useDHCP != value)
                {
                    m_useDHCP = value;

                    if (UseStaticIP)
                    {
                        UseDHCPForDNS = false;

                        if (IsNetBIOSViaDHCP)
                        {
                            IsNetBIOSEnabled = true;    //if we're assigning static IP then WINS can't be set for DHCP... at least handle it gracefully in the UI
                        }
                    }
                    if (m_useDHCP)
                    {
                        OnPropertyChanged("UseStaticIP");
                        OnPropertyChanged("UseDHCP");
                    }
                    else
                    {
                        OnPropertyChanged("UseDHCP");
                        OnPropertyChanged("UseStaticIP");
                    }

                    // Raised on every change because SimpleModeAllowed counts static IP entries
                    // only when DHCP is off.
                    OnPropertyChanged("SimpleModeAllowed");
                }
            }
        }

        /// <summary>
        /// Inverse of UseDHCP, so the static side also gets the setter's side effects.
        /// </summary>
        public bool UseStaticIP
        {
            get
            {
                return !UseDHCP;
            }
            set
            {
                UseDHCP = !value;
            }
        }

        /// <summary>
        /// Only raises notifications. Clearing DNS data when DNS comes from DHCP happens later, in
        /// OnEndEdit.
        /// </summary>
        public bool UseDHCPForDNS
        {
            get
            {
                return m_useDHCPForDNS;
            }
            set
            {
                if (m_useDHCPForDNS != value)
                {
                    m_useDHCPForDNS = value;
                    if (m_useDHCPForDNS)
                    {
                        OnPropertyChanged("IsDNSStatic");
                        OnPropertyChanged("UseDHCPForDNS");
                    }
                    else
                    {
                        OnPropertyChanged("UseDHCPForDNS");
                        OnPropertyChanged("IsDNSStatic");
                    }
                }
            }
        }

        public bool IsDNSStatic
        {
            get
            {
                return !UseDHCPForDNS;
            }
            set
            {
                UseDHCPForDNS = !value;
            }
        }

        /// <summary>
        /// Used only in simple mode. ValidateSimpleIP checks it only while static addressing is
        /// selected.
        /// </summary>
        public string SimpleIPAddress
        {
            get
            {
                return m_simpleIP;
            }
            set
            {
                if (m_simpleIP != value)
                {
                    m_simpleIP = value;

                    OnPropertyChanged("SimpleIPAddress");
                }
            }
        }

        public string SimpleSubnetMask
        {
            get
            {
                return m_simpleSubnet;
            }
            set
            {
                if (m_simpleSubnet != value)
                {
                    m_simpleSubnet = value;

                    OnPropertyChanged("SimpleSubnetMask");
                }
            }
        }

        /// <summary>
        /// A value of "..." is stored as null. The inequality test runs before that conversion, so
        /// setting "..." over a stored null still raises a change. A null or empty gateway passes
        /// validation and is left out by SaveSettings.
        /// </summary>
        public string SimpleGateway
        {
            get
            {
                return m_simpleGateway;
            }
            set
            {                
                if (m_simpleGateway != value)
                {
                    m_simpleGateway = value;

                    //treat null as special case
                    if (m_simpleGateway == "...")
                    {
                        m_simpleGateway = null;
                    }

                    OnPropertyChanged("SimpleGateway");
                }
            }
        }

        /// <summary>
        /// Same "..." to null rule as SimpleGateway. An empty DNS address is accepted and left out
        /// when saving.
        /// </summary>
        public string SimpleDNSAddress
        {
            get
            {
                return m_simpleDNS;
            }
            set
            {
                if (m_simpleDNS != value)
                {
                    m_simpleDNS = value;

                    //treat null as special case
                    if (m_simpleDNS == "...")
                    {
                        m_simpleDNS = null;
                    }

                    OnPropertyChanged("SimpleDNSAddress");
                }
            }
        }

        /// <summary>
        /// Alias for PrimaryWINS, so simple and advanced views edit the same value. The PrimaryWINS
        /// setter raises both names.
        /// </summary>
        public string SimpleWINS
        {
            get 
            {
                return PrimaryWINS;
            }
            set
            {
                PrimaryWINS = value;
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment raises a change, including the
        /// replacement by a blank row after an add.
        /// </summary>
        public IPEntryViewModel EditIP
        {
            get
            {
                return m_editIP;
            }
            set
            {
                m_editIP = value;
                OnPropertyChanged("EditIP");
            }
        }

        /// <summary>
        /// Reads the loaded settings, not the edited list. OnApplyChanges uses it to see whether
        /// the appliance's current address belonged to this adapter before the change.
        /// </summary>
        public IList<IPEntry> OldIPEntries
        {
            get
            {
                return m_curSettings.IPEntries;
            }
        }

        /// <summary>
        /// Created lazily as an ObservableCollection so bound lists see adds and removals, although
        /// the property is typed as IList.
        /// </summary>
        public IList<IPEntryViewModel> IPEntries
        {
            get
            {
                if (m_ipEntries == null)
                {
                    m_ipEntries = new ObservableCollection<IPEntryViewModel>();
                }
                return m_ipEntries;
            }
        }

        public GatewayEntryViewModel EditGateway
        {
            get
            {
                return m_editGateway;
            }
            set
            {
                m_editGateway = value;
                OnPropertyChanged("EditGateway");
            }
        }

        public IList<GatewayEntryViewModel> Gateways
        {
            get
            {
                if (m_gateways == null)
                {
                    m_gateways = new ObservableCollection<GatewayEntryViewModel>();
                }
                return m_gateways;
            }
        }


        /// <summary>
        /// Text of the DNS server being typed for AddDNSAddressCmd. It is separate from
        /// SimpleDNSAddress, which the simple form uses.
        /// </summary>
        public string DNSAddress
        {
            get
            {
                return m_dns;
            }
            set
            {
                if (m_dns != value)
                {
                    m_dns = value;

                    OnPropertyChanged("DNSAddress");
                }
            }
        }

        public ObservableCollection<DNSAddressViewModel> DNSAddresses
        {
            get
            {
                if (m_dnsAddresses == null)
                {
                    m_dnsAddresses = new ObservableCollection<DNSAddressViewModel>();
                }
                return m_dnsAddresses;
            }
        }

        public string DNSSuffix
        {
            get
            {
                return m_dnsSuffix;
            }
            set
            {
                if (m_dnsSuffix != value)
                {
                    m_dnsSuffix = value;
                    OnPropertyChanged("DNSSuffix");
                }
            }
        }

        /// <summary>
        /// Turning registration off also clears the suffix option, and
        /// CanUseSuffixInDNSRegistration is raised because it mirrors this value.
        /// </summary>
        public bool RegisterWithDNS
        {
            get
            {
                return m_regDNS;
            }
            set
            {
                if (m_regDNS != value)
                {
                    m_regDNS = value;

                    if (!m_regDNS)
                    {
                        UseSuffixInDNSRegistration = false;
                    }

                    OnPropertyChanged("RegisterWithDNS");
                    OnPropertyChanged("CanUseSuffixInDNSRegistration");
                }
            }
        }

        public bool CanUseSuffixInDNSRegistration
        {
            get
            {
                return RegisterWithDNS;
            }
        }

        /// <summary>
        /// A request to turn the suffix on is silently ignored while registration is off, with no
        /// notification. RestoreSettings therefore sets RegisterWithDNS before this, or a saved
        /// true value would be dropped.
        /// </summary>
        public bool UseSuffixInDNSRegistration
        {
            get
            {
                return m_useSuffix;
            }
            set
            {
                //can't use suffix if we're not registering with DNS
                if (value && !RegisterWithDNS)
                {
                    return;
                }

                if (m_useSuffix != value)
                {
                    m_useSuffix = value;

                    OnPropertyChanged("UseSuffixInDNSRegistration");
                }
            }
        }

        public bool IsWINSEnabled
        {
            get
            {
                return m_winsEnabled;
            }
            set
            {
                if (m_winsEnabled != value)
                {
                    m_winsEnabled = value;

                    OnPropertyChanged("IsWINSEnabled");
                }
            }
        }

        public string PrimaryWINS
        {
            get
            {
                return m_primaryWINS;
            }
            set
            {
                if (m_primaryWINS != value)
                {
                    m_primaryWINS = value;
                    OnPropertyChanged("PrimaryWINS");
                    OnPropertyChanged("SimpleWINS");

                    //don't care about validation errors
                    HasPrimaryWINS = Tools.ValidationRules.IPValidation.Validate(PrimaryWINS);
                }
            }
        }

        /// <summary>
        /// The setter is private; only PrimaryWINS and RestoreSettings update it.
        /// ValidateSecondaryWINS checks the secondary server only while this is true.
        /// </summary>
        public bool HasPrimaryWINS
        {
            get
            {
                return m_hasPrimaryWINS;
            }
            private set
            {
                if (m_hasPrimaryWINS != value)
                {
                    m_hasPrimaryWINS = value;

                    OnPropertyChanged("HasPrimaryWINS");
                }
            }
        }

        /// <summary>
        /// "..." becomes an empty string here, not null as in the gateway and DNS setters.
        /// SaveSettings later maps empty to null.
        /// </summary>
        public string SecondaryWINS
        {
            get
            {
                return m_secondaryWINS;
            }
            set
            {
                //convert null to empty
                if (value == "...")
                {
                    value = "";
                }
                if (m_secondaryWINS != value)
                {
                    m_secondaryWINS = value;
                    OnPropertyChanged("SecondaryWINS");

                    //don't care about validation errors
                    HasSecondaryWINS = Tools.ValidationRules.IPValidation.Validate(SecondaryWINS);
                }
            }
        }

        /// <summary>
        /// Raises SimpleModeAllowed because a parseable secondary WINS server rules out simple
        /// mode.
        /// </summary>
        public bool HasSecondaryWINS
        {
            get
            {
                return m_hasSecondaryWINS;
            }
            private set
            {
                if (m_hasSecondaryWINS != value)
                {
                    m_hasSecondaryWINS = value;

                    OnPropertyChanged("HasSecondaryWINS");
                    OnPropertyChanged("SimpleModeAllowed");
                }
            }
        }


        /// <summary>
        /// Setting one of the three NetBIOS flags true clears the other two. The recursion stops
        /// because each setter acts only on a real change. Setting a flag false selects nothing
        /// else, and SaveSettings treats all three false as Disable.
        /// </summary>
        public bool IsNetBIOSViaDHCP
        {
            get
            {
                return m_isNetBIOSViaDHCP;
            }
            set
            {
                if (m_isNetBIOSViaDHCP != value)
                {
                    m_isNetBIOSViaDHCP = value;

                    if (IsNetBIOSViaDHCP)
                    {
                        //design requires these to be mutually exclusive (selecting one clears the others)
                        IsNetBIOSEnabled = false;
                        IsNetBIOSDisabled = false;
                    }

                    OnPropertyChanged("IsNetBIOSViaDHCP");
                }
            }
        }

        public bool IsNetBIOSEnabled
        {
            get
            {
                return m_isNetBIOSEnabled;
            }
            set
            {
                if (m_isNetBIOSEnabled != value)
                {
                    m_isNetBIOSEnabled = value;

                    //design requires these to be mutually exclusive (selecting one clears the others)
                    if (IsNetBIOSEnabled)
                    {
                        IsNetBIOSViaDHCP = false;
                        IsNetBIOSDisabled = false;
                    }

                    OnPropertyChanged("IsNetBIOSEnabled");
                }
            }
        }

        public bool IsNetBIOSDisabled
        {
            get
            {
                return m_isNetBIOSDisabled;
            }
            set
            {
                if (m_isNetBIOSDisabled != value)
                {
                    m_isNetBIOSDisabled = value;

                    //design requires these to be mutually exclusive (selecting one clears the others)
                    if (IsNetBIOSDisabled)
                    {
                        IsNetBIOSViaDHCP = false;
                        IsNetBIOSEnabled = false;
                    }

                    OnPropertyChanged("IsNetBIOSDisabled");
                }
            }
        }

        /// <summary>
        /// On its own this only flips notifications. A true value makes ValidateInterfaceMetric
        /// skip the text and makes SaveSettings store 0.
        /// </summary>
        public bool AutoMetric
        {
            get
            {
                return m_autoMetric;
            }
            set
            {
                if (m_autoMetric != value)
                {
                    m_autoMetric = value;

                    if (m_autoMetric)
                    {
                        OnPropertyChanged("ManualMetric");
                        OnPropertyChanged("AutoMetric");
                    }
                    else
                    {
                        OnPropertyChanged("AutoMetric");
                        OnPropertyChanged("ManualMetric");
                    }
                }
            }
        }

        public bool ManualMetric
        {
            get
            {
                return !AutoMetric;
            }
            set
            {
                AutoMetric = !value;
            }
        }

        /// <summary>
        /// Kept as a string so non-numeric input can be held and reported by
        /// ValidateInterfaceMetric instead of failing in the binding.
        /// </summary>
        public string InterfaceMetric
        {
            get
            {
                return m_interfaceMetric;
            }
            set
            {
                if (m_interfaceMetric != value)
                {
                    m_interfaceMetric = value;

                    OnPropertyChanged("InterfaceMetric");
                }
            }
        }

        #region Validation

        /// <summary>
        /// Each validator is static and takes the instance from vmBase. It returns null whenever
        /// its field is not in use, for example in advanced mode or with DHCP, so hidden fields
        /// never block saving.
        /// </summary>
        public static string ValidateSimpleIP(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.SimpleMode && vm.UseStaticIP)
            {
                string error;
                if (!SELLELIN.Tools.ValidationRules.IPValidation.Validate(vm.SimpleIPAddress, out error))
                {
                    return "IP Address: " + error;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Checks the list rather than a field: in advanced static mode, an empty IPEntries is the
        /// only error reported.
        /// </summary>
        public static string ValidateAdvIP(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.AdvancedMode && vm.UseStaticIP && !vm.IPEntries.Any())
            {
                return "You must enter at least one IP address and subnet mask for this adapter.";
            }
            return null;
        }

        public static string ValidateSimpleSubnet(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.SimpleMode && (vm.UseStaticIP))
            {
                string error;
                if (!SELLELIN.Tools.ValidationRules.IPValidation.Validate(vm.SimpleSubnetMask, out error))
                {
                    return "Subnet Mask: " + error;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Unlike the IP and subnet, an empty gateway is allowed and returns null before parsing.
        /// </summary>
        public static string ValidateSimpleGateway(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.SimpleMode && (vm.UseStaticIP))
            {
                if (string.IsNullOrEmpty(vm.SimpleGateway))
                {
                    return null;
                }

                string error;
                if (!SELLELIN.Tools.ValidationRules.IPValidation.Validate(vm.SimpleGateway, out error))
                {
                    return "Default Gateway: " + error;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Depends on the DNS choice, not on UseStaticIP, because DNS can be static while the
        /// address comes from DHCP.
        /// </summary>
        public static string ValidateSimpleDNS(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.SimpleMode && !vm.UseDHCPForDNS)
            {
                if (string.IsNullOrEmpty(vm.SimpleDNSAddress))
                {
                    return null;
                }

                string error;
                if (!SELLELIN.Tools.ValidationRules.IPValidation.Validate(vm.SimpleDNSAddress, out error))
                {
                    return "DNS Server: " + error;
                }
                return null;
            }
            return null;
        }

        public static string ValidateSimpleWINS(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.SimpleMode && (vm.IsWINSEnabled))
            {
                string error;
                if (!SELLELIN.Tools.ValidationRules.IPValidation.Validate(vm.SimpleWINS, out error))
                {
                    return "WINS Server: " + error;
                }
                return null;
            }
            return null;
        }

        public static string ValidatePrimaryWINS(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.AdvancedMode && (vm.IsWINSEnabled))
            {
                string error;
                if (!SELLELIN.Tools.ValidationRules.IPValidation.Validate(vm.PrimaryWINS, out error))
                {
                    return "Primary WINS Server: " + error;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// The secondary server is checked only when WINS is on, a valid primary exists and the
        /// secondary text is not empty.
        /// </summary>
        public static string ValidateSecondaryWINS(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;
            if (vm.AdvancedMode && (vm.IsWINSEnabled) && vm.HasPrimaryWINS && !string.IsNullOrEmpty(vm.SecondaryWINS))
            {
                string error;
                if (!SELLELIN.Tools.ValidationRules.IPValidation.Validate(vm.SecondaryWINS, out error))
                {
                    return "Secondary WINS Server: " + error;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Examples: "abc" and "-5" fail TryParse and get the first message. "0" and "10000" parse
        /// but get the range message. "25" passes. With automatic metric, the text is ignored.
        /// </summary>
        public static string ValidateInterfaceMetric(ViewModelBase vmBase)
        {
            var vm = vmBase as NetAdapterSettingsVM;

            if (!vm.AutoMetric)
            {
                uint metric;
                if (!uint.TryParse(vm.InterfaceMetric, out metric))
                {
                    return "Interface Metric must contain an integer value between 1 and 9999";
                }
                else if (metric < 1 || metric > 9999)
                {
                    return "Interface Metric must be in the range 1 - 9999";
                }
            }

            return null;
        }

        #endregion

        #region Persistence

        /// <summary>
        /// The message box defaults to No. Every abort clears IsInProgress so the editor leaves its
        /// busy state. The commands are queued into one CompositeCommand and sent asynchronously,
        /// and the reconnect timer is chosen right after sending, before the reply arrives.
        /// </summary>
        private void OnApplyChanges(object sender)
        {
            if (App.ShowMessageBox("Changing network settings requires that the software on the appliance be restarted.\nWould you like to change the network settings?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                EditBehavior.IsInProgress = false;
                return;
            }

            CompositeCommand cmd = new CompositeCommand();
            // Unless the appliance is already halted, the user must agree to stop it. The halt
            // command is then queued ahead of the configure command in the same composite.
            if (m_info.Mode != valreNo.EditModel.Config.Mode.Halted)
            {
                if (!((ICanQuery)QueryBehavior).QueryService.Query(QueryType.YesNo, "Confirm Appliance Stop", "The appliance must be stopped to make changes to a network adapter. Do you want to stop the appliance?"))
                {
                    EditBehavior.IsInProgress = false;
                    return;                
                }
                var setMode = new ManagerSetModeCommand(valreNo.EditModel.Config.Mode.Halted);
                cmd.AddCommand(setMode);
                cmd.Execute(App.CurAppliance.Username, App.CurAppliance.Config);
            }

            // GetNewSettings works on a copy, so m_curSettings is unchanged until the reply leads
            // to EndEdit.
            var configCommand = new ConfigureNetworkSettingsCommand(GetNewSettings(), null, null);
            cmd.AddCommand(configCommand);

            m_info.Comm.SendCommandAsync(cmd, null, NetworkSettingsCallback, m_dispatcher);

            // True when one of this adapter's previous addresses is among the appliance's current
            // addresses. Static-to-DHCP leaves no known new address, so the code disconnects.
            // Simple mode reconnects to the new simple IP. In advanced mode it reconnects to the
            // first entry unless MoreThan(1) reports several.
            if (OldIPEntries.Any(ipEntry => m_info.IPAddresses.Any(addr => ipEntry.IPAddress == addr.ToString())))
            {
                if (!WasDHCP && UseDHCP)
                {
                    StartDisconnect();
                }
                else if (SimpleMode)
                {
                    StartReconnect(SimpleIPAddress, SETTINGS_CHANGE_DURATION, true);
                }
                else if (!IPEntries.MoreThan(1))
                {
                    StartReconnect(IPEntries.First().IP, SETTINGS_CHANGE_DURATION, true);
                }
                else
                {
                    StartDisconnect();
                }
            }
            else
            {
                // The connection uses another adapter's address, so it reconnects to that same
                // address without the reconnect prompt.
                if (m_info.IPAddresses.Any())
                {
                    StartReconnect(m_info.IPAddresses.First().ToString(), SETTINGS_CHANGE_DURATION, false);
                }
                else
                {
                    StartDisconnect();
                }
            }
            
        }

        /// <summary>
        /// Reports whether m_info.Host is absent from the edited addresses: compared with the
        /// simple IP in simple mode, or with every entry's IP in advanced mode.
        /// </summary>
        private bool IPMissing()
        {
            if (SimpleMode)
            {
                return m_info.Host != SimpleIPAddress;
            }
            else
            {
                return IPEntries.All(entry => entry.IP != m_info.Host);
            }
        }

        /// <summary>
        /// The timer waits DISCONNECT_DELAY, two seconds, once, and then calls DoDisconnect on a
        /// thread-pool thread.
        /// </summary>
        private void StartDisconnect()
        {
            NotifyBehavior.OnNotify(true, "Disconnecting", "Changes to the network settings require the appliance to be restarted.");
            
            // This is a one-shot timer: it waits DISCONNECT_DELAY and uses a period of -1 so it
            // never repeats.
            m_timer = new Timer(DoDisconnect, null, DISCONNECT_DELAY, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Timeout Callback to Disconnect
        /// </summary>
        /// <param name="state"></param>
        void DoDisconnect(object state)
        {
            // Runs on the timer thread. The timer is disposed and cleared first, so a later
            // callback sees no pending timer. Disconnect is then marshaled to the dispatcher while
            // it is running, or called directly once it has shut down.
            m_timer.Dispose();
            m_timer = null;
            m_losingConnection = false;

            if (m_dispatcher != null && !m_dispatcher.HasShutdownFinished)
            {
                m_dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { m_connect.Disconnect(); }));
            }
            else
            {
                m_connect.Disconnect();
            }
        }

        /// <summary>
        /// The address and the wait time travel to DoReconnect as the timer state Pair. The
        /// notification appears only when prompt is true.
        /// </summary>
        private void StartReconnect(String ip, TimeSpan duration, bool prompt)
        {
            if (prompt)
            {
                NotifyBehavior.OnNotify(true, "Reconnecting", "Changes to the network settings require the appliance to restart and attempt to reconnect after applying settings.");
            }

            m_timer = new Timer(DoReconnect, new Pair<String,TimeSpan>(ip, duration), DISCONNECT_DELAY, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Timeout Callback to Disconnect and Reconnect in a separate thread
        /// </summary>
        /// <param name="state"></param>
        void DoReconnect(object state)
        {
            m_timer.Dispose();
            m_timer = null;
            m_losingConnection = false;

            // A null address makes the callback do nothing, neither reconnecting nor
            // disconnecting. Otherwise Reconnect is requested before Disconnect, in that order,
            // passing through both the 90-second duration given by the caller and
            // RECONNECT_DURATION of six minutes.
            var data = state as Pair<String, TimeSpan>;
            if (data.First != null)
            {
                if (m_dispatcher != null && !m_dispatcher.HasShutdownFinished)
                {
                    m_dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { m_reconnect.Reconnect(data.First, EditModel.ManagerObjects.Subnet.CommandPort, "Changing network settings...", data.Second, RECONNECT_DURATION); m_connect.Disconnect(); }));
                }
                else
                {
                    m_reconnect.Reconnect(data.First, EditModel.ManagerObjects.Subnet.CommandPort, "Changing network settings...", data.Second, RECONNECT_DURATION);
                    m_connect.Disconnect();
                }
            }
        }

        /// <summary>
        /// While m_losingConnection is set, the pending timer is fired at once with Change(0, -1)
        /// and the reply is ignored.
        /// </summary>
        private void NetworkSettingsCallback(CommandResponse resp, object contextObj)
        {
            if (m_losingConnection)
            {
                m_timer.Change(0, -1);
                return;
            }

            switch (resp.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    // On success the local mode is set to Halted to match the halt the composite
                    // sent, and the edit completes, which saves into m_curSettings.
                    m_info.Mode = valreNo.EditModel.Config.Mode.Halted;
                    CompleteEdit();                    
                    break;
                case CommandResponse.CommandStatus.BadMode:                    
                    NotifyBehavior.OnNotify(false, "Applying Settings", "Appliance must be halted before network settings can be changed");
                    // Failures keep the editor open with the user's values and only clear
                    // IsInProgress so the user can try again.
                    EditBehavior.IsInProgress = false;
                    break;
                default:                    
                    NotifyBehavior.OnNotify(false, "Applying Settings", string.Format("Status: {0}. Check logs for more details.", resp.Status));
                    EditBehavior.IsInProgress = false;
                    break;
            }
        }

        /// <summary>
        /// EndEdit runs the OnEndEdit callback, so closing and then ending the edit saves the
        /// values into m_curSettings.
        /// </summary>
        private void CompleteEdit()
        {
            ClosableBehavior.Close();
            ((IEditableObject)EditBehavior).EndEdit();
        }

        /// <summary>
        /// Cancel only closes; restoring the values is left to OnCancelEdit when the edit is
        /// cancelled.
        /// </summary>
        private void OnCancelChanges(object sender)
        {
            ClosableBehavior.Close();
        }

        private bool OnCancelEdit()
        {
            //restore settings
            RestoreSettings();
            return true;
        }


        /// <summary>
        /// Runs only when a flag changed from off to on. Switching to DHCP drops the static address
        /// fields, and switching DNS to DHCP drops the DNS entries. The DNS clearing matters in
        /// advanced mode, where SaveSettings copies DNSAddresses even when DNS comes from DHCP.
        /// </summary>
        private bool OnEndEdit()
        {
            if (!WasDHCP && UseDHCP)
            {
                SimpleIPAddress = null;
                SimpleSubnetMask = null;
                IPEntries.Clear();
            }

            if (!WasEnableDHCPForDNS && UseDHCPForDNS)
            {
                SimpleDNSAddress = null;
                DNSAddresses.Clear();
            }

            SaveSettings();
            return true;
        }

        /// <summary>
        /// Save the temp settings to the original settings
        /// </summary>
        private void SaveSettings()
        {
            SaveSettings(m_curSettings);
        }

        /// <summary>
        /// Writes the current fields into the given object. The IP, DNS and gateway lists are
        /// cleared first, so entries are replaced rather than appended.
        /// </summary>
        private void SaveSettings(NetworkAdapterSettings settings)
        {
            settings.EnableDHCP = UseDHCP;
            settings.EnableDHCPForDNS = UseDHCPForDNS;
            settings.DNSDomain = DNSSuffix;
            settings.DNSRegEnabled = RegisterWithDNS;
            settings.DNSDomainRegEnabled = UseSuffixInDNSRegistration;
            // 0 stands for automatic, matching RestoreSettings, which reads 0 back as AutoMetric.
            // uint.Parse throws FormatException on non-numeric text, so this relies on
            // ValidateInterfaceMetric having passed.
            if (AutoMetric)
            {
                settings.InterfaceMetric = 0;
            }
            else
            {
                settings.InterfaceMetric = uint.Parse(InterfaceMetric);
            }
            settings.IPEntries.Clear();
            settings.DNSSearchPath.Clear();
            settings.GatewayEntries.Clear();


            // Simple mode writes at most one IP entry, one DNS server and one gateway. Empty DNS
            // or gateway text adds nothing, while the IP entry is added whenever static addressing
            // is on.
            if (SimpleMode)
            {
                if (!UseDHCP)
                {
                    settings.IPEntries.Add(new IPEntry(SimpleIPAddress, SimpleSubnetMask));
                }

                if (!UseDHCPForDNS && !string.IsNullOrEmpty(SimpleDNSAddress))
                {
                    settings.DNSSearchPath.Add(SimpleDNSAddress);
                }

                if (!string.IsNullOrEmpty(SimpleGateway))
                {
                    settings.GatewayEntries.Add(new GatewayEntry(SimpleGateway, 0));
                }
            }
            else
            {
                // Advanced mode copies IP entries only for static addressing, but copies DNS
                // servers and gateways in list order whatever the DHCP choices.
                if (!UseDHCP)
                {
                    IPEntries.ForEach(address =>
                        {
                            settings.IPEntries.Add(address.Entry);
                        });
                }

                DNSAddresses.ForEach(address =>
                    {
                        settings.DNSSearchPath.Add(address.Address);
                    });

                Gateways.ForEach(gateway =>
                    {
                        settings.GatewayEntries.Add(gateway.Entry);
                    });
            }

            // Empty strings are stored as null. With WINS disabled, both servers are cleared even
            // if text remains in the fields.
            if (IsWINSEnabled)
            {
                settings.WINSPrimaryServer = string.IsNullOrEmpty(PrimaryWINS) ? null : PrimaryWINS;
                settings.WINSSecondaryServer = string.IsNullOrEmpty(SecondaryWINS) ? null : SecondaryWINS;
            }
            else
            {
                settings.WINSPrimaryServer = null;
                settings.WINSSecondaryServer = null;
            }

            // Precedence is via-DHCP, then enabled, and anything else, including all three flags
            // false, becomes Disable.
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
        /// Order matters. UseDHCP is set first because its setter can reset UseDHCPForDNS and the
        /// NetBIOS flags, which are then set from the settings. RegisterWithDNS precedes the suffix
        /// so a saved true value is not refused. Lists are cleared and rebuilt with a new view
        /// model for each entry.
        /// </summary>
        private void RestoreSettings()
        {
            UseDHCP = m_curSettings.EnableDHCP;
            UseDHCPForDNS = m_curSettings.EnableDHCPForDNS;
            RegisterWithDNS = m_curSettings.DNSRegEnabled;
            UseSuffixInDNSRegistration = m_curSettings.DNSDomainRegEnabled;

            IPEntries.Clear();
            m_curSettings.IPEntries.ForEach(entry =>
                {
                    IPEntries.Add(new IPEntryViewModel(entry));
                });

            Gateways.Clear();
            m_curSettings.GatewayEntries.ForEach(entry =>
                {
                    Gateways.Add(new GatewayEntryViewModel(entry));
                });

            DNSAddresses.Clear();
            m_curSettings.DNSSearchPath.ForEach(entry =>
                {
                    DNSAddresses.Add(new DNSAddressViewModel(entry));
                });
            DNSSuffix = m_curSettings.DNSDomain;

            PrimaryWINS = m_curSettings.WINSPrimaryServer;
            // WINS counts as enabled exactly when a primary server is stored.
            IsWINSEnabled = !string.IsNullOrEmpty(PrimaryWINS);
            // Set explicitly because the PrimaryWINS setter recomputes it only when the value
            // changes, and a refresh can reload the same text.
            HasPrimaryWINS = Tools.ValidationRules.IPValidation.Validate(PrimaryWINS);
            SecondaryWINS = m_curSettings.WINSSecondaryServer;

            // A stored 0 means automatic and shows an empty text box. For example, 25 becomes
            // manual with the text "25".
            if (m_curSettings.InterfaceMetric == 0)
            {
                AutoMetric = true;
                InterfaceMetric = "";
            }
            else
            {
                AutoMetric = false;
                InterfaceMetric = m_curSettings.InterfaceMetric.ToString();
            }

            // Setting one NetBIOS flag true clears the others through the setters. The default
            // branch covers Disable and any other stored value.
            switch (m_curSettings.NetBT)
            {
                case NetworkAdapterSettings.NetBIOSTCPSetting.EnableViaDHCP:
                    IsNetBIOSViaDHCP = true;
                    break;
                case NetworkAdapterSettings.NetBIOSTCPSetting.Enable:
                    IsNetBIOSEnabled = true;
                    break;
                default:
                    IsNetBIOSDisabled = true;
                    break;
            }

            // Runs after all lists and WINS values are loaded, since SimpleModeAllowed reads them.
            SimpleMode = SimpleModeAllowed; // if simple is allowed for our settings, default to simple for editing
            InitSimpleMode();
        }

        /// <summary>
        /// The simple fields show the first IP entry, the first DNS server and the first gateway.
        /// Missing entries set the fields to null.
        /// </summary>
        private void InitSimpleMode()
        {
            if (m_curSettings.IPEntries.Any())
            {
                SimpleIPAddress = m_curSettings.IPEntries.First().IPAddress;
                SimpleSubnetMask = m_curSettings.IPEntries.First().SubnetMask;
            }
            else
            {
                SimpleIPAddress = null;
                SimpleSubnetMask = null;
            }

            SimpleDNSAddress = m_curSettings.DNSSearchPath.FirstOrDefault();

            if (m_curSettings.GatewayEntries.Any())
            {
                SimpleGateway = m_curSettings.GatewayEntries.First().Gateway;
            }
            else
            {
                SimpleGateway = null;
            }
        }

        /// <summary>
        /// m_curSettings is copied under DisplayName and the edits are applied to the copy, leaving
        /// the loaded settings untouched until the edit ends. All adapters are sorted by Name with
        /// string ordering, so "Ethernet 10" comes before "Ethernet 2".
        /// </summary>
        public NetworkSettings GetNewSettings()
        {
            var adapterSettings = new NetworkAdapterSettings(DisplayName);
            adapterSettings.CopySettings(m_curSettings);

            SaveSettings(adapterSettings);

            var allSettings = m_otherSettings.Concat(Enumerable.Repeat(adapterSettings, 1))
                                             .OrderBy(adap => adap.Name);
            var info = new NetworkSettings();
            info.AdapterSettings.AddAll(allSettings);

            return info;
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// The settings the fields were loaded from and are saved into. Refresh replaces the
        /// object, and EndEdit overwrites it.
        /// </summary>
        NetworkAdapterSettings m_curSettings;

        /// <summary>
        /// Checked by NetworkSettingsCallback and cleared by both timer callbacks before they act.
        /// </summary>
        bool m_losingConnection;

        /// <summary>
        /// Holds the pending one-shot timer so it stays referenced until its callback disposes it.
        /// Each Start method overwrites it.
        /// </summary>
        Timer m_timer;

        /// <summary>
        /// Public readonly instance fields rather than constants: the two-second wait before
        /// disconnecting and the durations handed to Reconnect.
        /// </summary>
        public readonly TimeSpan DISCONNECT_DELAY = TimeSpan.FromSeconds(2);
        public readonly TimeSpan SETTINGS_CHANGE_DURATION = TimeSpan.FromSeconds(90);
        public readonly TimeSpan RECONNECT_DURATION = TimeSpan.FromMinutes(6);

        //from app
        IApplianceInfoService m_info;
        /// <summary>
        /// m_connect performs the disconnect, m_reconnect schedules the reconnect, and m_dispatcher
        /// is used to marshal both from the timer thread and to receive command replies.
        /// </summary>
        IApplianceConnectionService m_connect;
        IMainServices m_reconnect;
        Dispatcher m_dispatcher;

        //settings from other adapters
        IEnumerable<NetworkAdapterSettings> m_otherSettings;
        bool m_simpleMode;             // use simpler UI with one address and gateway, default to simple mode if only one address... Just to simplify things

        bool m_useDHCP;

        bool m_useDHCPForDNS;

        string m_simpleIP;
            
        string m_simpleSubnet;
        
        string m_simpleGateway;

        string m_simpleDNS;

        IPEntryViewModel m_editIP;
        /// <summary>
        /// Declared as IList but created as an ObservableCollection by the IPEntries getter; the
        /// same holds for m_gateways.
        /// </summary>
        IList<IPEntryViewModel> m_ipEntries;
        GatewayEntryViewModel m_editGateway;
        IList<GatewayEntryViewModel> m_gateways;
        
        /// <summary>
        /// Pending DNS text for AddDNSAddressCmd, separate from m_simpleDNS.
        /// </summary>
        string m_dns;

        ObservableCollection<DNSAddressViewModel> m_dnsAddresses;

        string m_dnsSuffix;
        bool m_regDNS;
        bool m_useSuffix;

        bool m_winsEnabled;

        /// <summary>
        /// The Has flags cache whether each WINS string parses as an address. Only the setters and
        /// RestoreSettings update them.
        /// </summary>
        string m_primaryWINS;
        bool m_hasPrimaryWINS;
        string m_secondaryWINS;
        bool m_hasSecondaryWINS;

        bool m_isNetBIOSViaDHCP;
        bool m_isNetBIOSEnabled;
        bool m_isNetBIOSDisabled;

        bool m_autoMetric;
        string m_interfaceMetric;
        #endregion
    }
}
