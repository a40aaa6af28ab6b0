/*
 * Edits one network adapter's settings as bindable state: DHCP or static addressing, a list of IP
 * entries, DNS addresses, gateways and an interface metric, shown in either a simple or an
 * advanced mode. The constructor keeps the NetworkAdapterSettings it is given, and RestoreSettings
 * copies that object into the properties and child view-model collections. SaveSettings writes the
 * edited state back, either to that object or to another one. Commands add entries from the edit
 * fields (EditIP, EditGateway, DNSAddress) or delete selected entries, and child view models call
 * back through the IChildRemovable and IChildArrangeable members to remove or reorder themselves.
 * Each of these list changes sets EditBehavior.Dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.Utilities;

using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.ValidationRules;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
    /// <summary>
    /// The interfaces let each child entry view model ask this parent to remove it, and let a DNS
    /// entry also ask to move up or down in the list.
    /// </summary>
    public class AdvancedLinuxNetAdapterVM : 
        ViewModelBase,
        IChildRemovable<IPEntryViewModel>,
        IChildArrangeable<DNSAddressViewModel>,
        IChildRemovable<DNSAddressViewModel>,
        IChildRemovable<GatewayEntryViewModel>
    {
        /// <summary>
        /// The order of these steps matters. m_curSettings must be set before RestoreSettings reads
        /// it, and the blank EditIP and EditGateway must exist before the add commands' can-execute
        /// checks read their ValidationBehavior.
        /// </summary>
        public AdvancedLinuxNetAdapterVM(NetworkAdapterSettings settings)
        {
            m_curSettings = settings;
            EditBehavior = new DataEditBehavior(this);
            EditIP = new IPEntryViewModel(this, new IPEntry("", ""));
            EditGateway = new GatewayEntryViewModel(this, new GatewayEntry("", 0));
            InitCommands();
            RestoreSettings();
        }

        void InitCommands()
        {
            // Add commands work in two parts: the second lambda enables the button and the first
            // one performs the add.
            AddIPEntryCmd = new RelayCommand(
                // invoked when 
                // new entry is added
                (a) =>
                {
                    // The edited view model itself goes into the list and is then replaced by a
                    // fresh blank one. After this the new list entry and the edit field are
                    // separate objects.
                    IPEntries.Add(EditIP);
                    EditIP = new IPEntryViewModel(this, new IPEntry("", ""));
                    EditBehavior.Dirty = true;
                    // EditIP Subnet mask could have been filled
                    // to make this work
                    OnPropertyChanged("SimpleModeAllowed");
                },
                // valid IP
                // and valid subnet
                // and IP-subnet combination not already taken
                (param) =>
                {
                    return !EditIP.ValidationBehavior.HasError &&
                        !IPEntries.Any((entry) => entry.IP == EditIP.IP && entry.Subnet == EditIP.Subnet);
                }
            );

            RemoveIPEntryCmd = new RelayCommand((param) =>
                {
                    // invoked when 1 or more IPEntries are selected
                    OnDelete(IPEntries);
                },
                (param) =>
                {
                    return CanDelete(IPEntries);
                }
            );

            AddDNSAddressCmd = new RelayCommand(
                // invoked when 
                // new entry is added
                (a) =>
                {
                    // This wraps the current DNSAddress text in a new child view model. The text
                    // field keeps its value after the add.
                    DNSAddresses.Add(new DNSAddressViewModel(this, DNSAddress));
                    EditBehavior.Dirty = true;
                    OnPropertyChanged("SimpleModeAllowed");
                },
                // valid IP
                // and IP not already taken
                (param) =>
                {
                    return IPValidator.IsValid(DNSAddress) &&
                        !DNSAddresses.Any((a) => a.Address == DNSAddress);
                }
            );

            AddGatewayEntryCmd = new RelayCommand(
                // invoked when 
                // new entry is added
                (a) =>
                {
                    Gateways.Add(EditGateway);
                    EditGateway = new GatewayEntryViewModel(this, new GatewayEntry("", 0));
                    EditBehavior.Dirty = true;
                    OnPropertyChanged("SimpleModeAllowed");
                },
                // valid gateway
                // and gateway not already taken
                (param) =>
                {
                    // Duplicates are found by the Gateway value only, so the same gateway with a
                    // different metric is still refused.
                    return !EditGateway.ValidationBehavior.HasError &&
                        !Gateways.Any((entry) => entry.Gateway == EditGateway.Gateway);
                }
            );
            RemoveGatewayEntryCmd = new RelayCommand((param) =>
                {
                    // invoked when 1 or more Gateways are selected
                    OnDelete(Gateways);
                },
                (param) =>
                {
                    return CanDelete(Gateways);
                }
            );
        }

        /// <summary>
        /// The selected items are copied into a separate list first, because removing items from
        /// the collection while the Where query is still enumerating it would throw. The entry is
        /// marked dirty even when nothing was selected.
        /// </summary>
        void OnDelete<T>(IList<T> collection) where T : ViewModelBase
        {
            List<T> delThese = new List<T>(collection.Where((vm) => vm.SelectableBehavior.IsSelected));

            foreach (T toDelete in delThese)
            {
                collection.Remove(toDelete);
            }

            EditBehavior.Dirty = true;

            OnPropertyChanged("SimpleModeAllowed");
        }

        bool CanDelete<T>(IList<T> collection) where T : ViewModelBase
        {
            return collection.Any((vm) => vm.SelectableBehavior.IsSelected);
        }

        /// <summary>
        /// This single-item overload is used by the child callbacks. If the removed item was
        /// selected, the first remaining item becomes selected so the list keeps a selection. Dirty
        /// is set only when the item was actually in the collection.
        /// </summary>
        bool OnDelete<T>(IList<T> collection, T item) where T : ViewModelBase
        {
            bool wasSelected = item.SelectableBehavior.IsSelected;

            bool result = collection.Remove(item);

            if (result)
            {
                // if item deleted then select another item (if any records left)
                if (wasSelected)
                {
                    T newItem = collection.FirstOrDefault();
                    if (newItem != null)
                    {
                        newItem.SelectableBehavior.IsSelected = true;
                    }
                }

                EditBehavior.Dirty = true;
            }

            return result;
        }

        /// <summary>
        /// IndexOf returns -1 when the item is absent, so this is false for an item that belongs to
        /// another list.
        /// </summary>
        bool CanDelete<T>(IList<T> collection, T item) where T : ViewModelBase
        {
            // Can Delete if item is found in collection 
            return collection.IndexOf(item) >= 0;
        }

        public ICommand AddIPEntryCmd { get; private set; }
        public ICommand RemoveIPEntryCmd { get; private set; }
        public ICommand AddDNSAddressCmd { get; private set; }
        public ICommand AddGatewayEntryCmd { get; private set; }
        public ICommand RemoveGatewayEntryCmd { get; private set; }

        NetworkAdapterSettings m_curSettings;

        // are we using simple mode or advanced?
        bool m_simpleMode;
        /// <summary>
        /// The property that turns false is raised before the one that turns true. Because of that
        /// order, two bound radio buttons never show true at the same moment.
        /// </summary>
        public bool SimpleMode
        {
            get { return m_simpleMode; }
            set
            {
                if (m_simpleMode != value)
                {
                    m_simpleMode = value;

                    // don't let two radio buttons be true or false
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
        /// AdvancedMode has no field of its own; it always mirrors SimpleMode.
        /// </summary>
        public bool AdvancedMode
        {
            get { return !SimpleMode; }
            set { SimpleMode = !value; }
        }

        public bool SimpleModeAllowed
        {
            get
            {
                // Simple mode is possible only when each MoreThan(1) check is false. Under DHCP
                // the IP-entry count is skipped, because those entries are not saved in that case.
                return (UseDHCP || IPEntries.MoreThan(1) == false) &&
                        DNSAddresses.MoreThan(1) == false &&
                        // only allow 1 gateway in simple mode
                        Gateways.MoreThan(1) == false;
            }
        }

        /// <summary>
        /// These read the stored settings, not the edited values. They change only after
        /// SaveSettings() writes into m_curSettings.
        /// </summary>
        public bool WasDHCP
        {
            get { return m_curSettings.EnableDHCP; }
        }

        public bool WasEnableDHCPForDNS
        {
            get { return m_curSettings.EnableDHCPForDNS; }
        }

        bool m_useDHCP;
        public bool UseDHCP
        {
            get { return m_useDHCP; }
            set
            {
                if (m_useDHCP != value)
                {
                    // The next check happens after the field is updated, so UseStaticIP already
                    // reflects the new value.
                    m_useDHCP = value;
                    // it doesn't make since to have one on but not other
                    if (UseStaticIP)
                    {
                        // Turning DHCP off always forces DNS to static. Turning DHCP on leaves the
                        // DNS choice unchanged.
                        UseDHCPForDNS = false;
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

                    // SimpleModeAllowed depends on UseDHCP, so bound controls must re-read it
                    // here.
                    OnPropertyChanged("SimpleModeAllowed");
                }
            }
        }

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

        string m_simpleIP;
        public string SimpleIPAddress
        {
            get { return m_simpleIP; }
            set
            {
                if (m_simpleIP != value)
                {
                    m_simpleIP = value;
                    OnPropertyChanged("SimpleIPAddress");
                }
            }
        }

        string m_simpleSubnet;
        public string SimpleSubnetMask
        {
            get { return m_simpleSubnet; }
            set
            {
                if (m_simpleSubnet != value)
                {
                    m_simpleSubnet = value;
                    OnPropertyChanged("SimpleSubnetMask");
                }
            }
        }

        string m_simpleGateway;
        public string SimpleGateway
        {
            get { return m_simpleGateway; }
            set
            {
                if (m_simpleGateway != value)
                {
                    m_simpleGateway = value;
                    // The literal "..." is stored as null. ValidateSimpleGateway then treats it as
                    // empty and accepts it.
                    if (m_simpleGateway == "...")
                        m_simpleGateway = null;

                    OnPropertyChanged("SimpleGateway");
                }
            }
        }

        IPEntryViewModel m_editIP;
        public IPEntryViewModel EditIP
        {
            get { return m_editIP; }
            set
            {
                m_editIP = value;
                OnPropertyChanged("EditIP");
            }
        }

        /// <summary>
        /// This returns the settings object's own list. SaveSettings(m_curSettings) clears and
        /// refills that same list.
        /// </summary>
        public IList<IPEntry> OldIPEntries
        {
            get
            {
                return m_curSettings.IPEntries;
            }
        }

        IList<IPEntryViewModel> m_ipEntries;
        /// <summary>
        /// The list is created on first access. The backing ObservableCollection lets bound lists
        /// see adds and removes.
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

        bool m_autoMetric;
        public bool AutoMetric
        {
            get { return m_autoMetric; }
            set
            {
                if (m_autoMetric != value)
                {
                    m_autoMetric = value;

                    // don't let two radio buttons be true or false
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
            get { return !AutoMetric; }
            set { AutoMetric = !value; }
        }

        string m_interfaceMetric;
        public string InterfaceMetric
        {
            get { return m_interfaceMetric; }
            set
            {
                if (m_interfaceMetric != value)
                {
                    m_interfaceMetric = value;
                    OnPropertyChanged("InterfaceMetric");
                }
            }
        }

        GatewayEntryViewModel m_editGateway;
        public GatewayEntryViewModel EditGateway
        {
            get { return m_editGateway; }
            set
            {
                m_editGateway = value;
                OnPropertyChanged("EditGateway");
            }
        }

        IList<GatewayEntryViewModel> m_gateways;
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

        bool m_autoGatewayMetric;
        /// <summary>
        /// Unlike AutoMetric, this flag has no paired opposite property; RestoreSettings sets it
        /// from the first gateway's metric.
        /// </summary>
        public bool AutoGatewayMetric
        {
            get { return m_autoGatewayMetric; }
            set
            {
                if (m_autoGatewayMetric != value)
                {
                    m_autoGatewayMetric = value;
                    OnPropertyChanged("AutoGatewayMetric");
                }
            }
        }

        string m_gatewayMetric;
        public string GatewayMetric
        {
            get { return m_gatewayMetric; }
            set
            {
                if (m_gatewayMetric != value)
                {
                    m_gatewayMetric = value;
                    OnPropertyChanged("GatewayMetric");
                }
            }
        }

        bool m_useDHCPForDNS;
        public bool UseDHCPForDNS
        {
            get { return m_useDHCPForDNS; }
            set
            {
                if (m_useDHCPForDNS != value)
                {
                    m_useDHCPForDNS = value;

                    // don't let two radio buttons be true or false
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
            get { return !UseDHCPForDNS; }
            set { UseDHCPForDNS = !value; }
        }

        string m_dns;
        public string DNSAddress
        {
            get { return m_dns; }
            set
            {
                if (m_dns != value)
                {
                    m_dns = value;
                    OnPropertyChanged("DNSAddress");
                }
            }
        }

        ObservableCollection<DNSAddressViewModel> m_dnsAddresses;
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

        /// <summary>
        /// The argument must be an AdvancedLinuxNetAdapterVM, because the result of the as-cast is
        /// used without a null check. Under DHCP the simple IP is not checked at all.
        /// </summary>
        public static string ValidateSimpleIP(ViewModelBase vmBase)
        {
            AdvancedLinuxNetAdapterVM vm = vmBase as AdvancedLinuxNetAdapterVM;

            // if useStatic
            if (vm.UseStaticIP)
            {
                string error = IPValidator.Validate(vm.SimpleIPAddress);

                if (error != null)
                {
                    return String.Format("IP Address: {0}", error);
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// This follows the same pattern as ValidateSimpleIP, only with the subnet mask and its own
        /// message prefix.
        /// </summary>
        public static string ValidateSimpleSubnet(ViewModelBase vmBase)
        {
            AdvancedLinuxNetAdapterVM vm = vmBase as AdvancedLinuxNetAdapterVM;

            // if useStatic
            if (vm.UseStaticIP)
            {
                string error = IPValidator.Validate(vm.SimpleSubnetMask);

                if (error != null)
                {
                    return String.Format("Subnet Mask: {0}", error);
                }
                else
                    return null;
            }
            else
                return null;
        }

        public static string ValidateSimpleGateway(ViewModelBase vmBase)
        {
            AdvancedLinuxNetAdapterVM vm = vmBase as AdvancedLinuxNetAdapterVM;

            // if useStatic
            if (vm.UseStaticIP)
            {
                // The simple gateway is optional: null or empty passes. A non-empty value must
                // still be a valid IP.
                if (String.IsNullOrEmpty(vm.SimpleGateway))
                    return null;

                string error = IPValidator.Validate(vm.SimpleGateway);

                if (error != null)
                {
                    return String.Format("Default Gateway: {0}", error);
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// The metric is checked only in manual mode. For example, "abc" fails parsing and gets the
        /// first message, "0" and "10000" parse but get the range message, and "25" passes.
        /// </summary>
        public static string ValidateInterfaceMetric(ViewModelBase vmBase)
        {
            AdvancedLinuxNetAdapterVM vm = vmBase as AdvancedLinuxNetAdapterVM;

            if (!vm.AutoMetric)
            {
                uint metric;
                if (!uint.TryParse(vm.InterfaceMetric, out metric))
                    return "Interface Metric must contain an integer value between 1 and 9999";
                if (metric < 1 || metric > 9999)
                    return "Interface Metric must be in the range 1 - 9999";
            }

            return null;
        }

        GatewayEntry m_oldGateway;

        /// <summary>
        /// Cancel throws away the edits by reloading every property and collection from
        /// m_curSettings.
        /// </summary>
        bool OnCancelEdit()
        {
            RestoreSettings();

            return true;
        }

        /// <summary>
        /// Ending the edit commits the edited state into m_curSettings.
        /// </summary>
        bool OnEndEdit()
        {
            SaveSettings();

            return true;
        }

        public void SaveSettings()
        {
            SaveSettings(m_curSettings);
        }

        /// <summary>
        /// This is the reverse of RestoreSettings. An interface metric of 0 stands for automatic,
        /// matching how RestoreSettings reads it back.
        /// </summary>
        public void SaveSettings(NetworkAdapterSettings settings)
        {
            settings.EnableDHCP = UseDHCP;
            settings.EnableDHCPForDNS = UseDHCPForDNS;
            if (AutoMetric)
            {
                settings.InterfaceMetric = 0;
            }
            else
            {
                // uint.Parse throws if InterfaceMetric does not hold a uint value.
                // ValidateInterfaceMetric must therefore have passed before saving in manual mode.
                settings.InterfaceMetric = uint.Parse(InterfaceMetric);
            }

            // All three target lists are emptied first, so afterward they hold exactly the edited
            // entries and nothing stale.
            settings.IPEntries.Clear();
            settings.DNSSearchPath.Clear();
            settings.GatewayEntries.Clear();

            // if use DHCP then we don't add IP entries
            if (UseDHCP == false)
            {
                IPEntries.ForEach((ipEntry) =>
                {
                    settings.IPEntries.Add(ipEntry.Entry);
                });
            }

            // DNS addresses are written in their current list order, so MoveUp and MoveDown change
            // the saved order.
            DNSAddresses.ForEach((address) =>
            {
                settings.DNSSearchPath.Add(address.Address);
            });

            Gateways.ForEach((gateway) =>
            {
                settings.GatewayEntries.Add(gateway.Entry);
            });
            // Both WINS servers are always cleared when saving.
            settings.WINSPrimaryServer = null;
            settings.WINSSecondaryServer = null;

        }

        /// <summary>
        /// The order matters here. Setting UseDHCP can force UseDHCPForDNS to false, so
        /// UseDHCPForDNS must be assigned afterward to restore the stored value.
        /// </summary>
        public void RestoreSettings()
        {
            UseDHCP = m_curSettings.EnableDHCP;
            UseDHCPForDNS = m_curSettings.EnableDHCPForDNS;

            // Only the first stored IP entry seeds the simple-mode fields. With no entries, both
            // fields become null.
            IPEntry ipEntry = m_curSettings.IPEntries.FirstOrDefault();
            if (ipEntry != null)
            {
                SimpleIPAddress = ipEntry.IPAddress;
                SimpleSubnetMask = ipEntry.SubnetMask;
            }
            else
            {
                SimpleIPAddress = null;
                SimpleSubnetMask = null;
            }

            // The list is cleared before refilling, so calling this again, as cancel does, does
            // not duplicate entries.
            IPEntries.Clear();
            m_curSettings.IPEntries.ForEach((entry) =>
            {
                IPEntries.Add(new IPEntryViewModel(this, entry));
            });

            // The first gateway seeds the simple gateway and its metric. A metric of 0 means
            // automatic with an empty text, while, for example, 25 gives AutoGatewayMetric false
            // and GatewayMetric "25". Without any gateway, automatic is chosen.
            m_oldGateway = m_curSettings.GatewayEntries.FirstOrDefault();
            if (m_oldGateway != null)
            {
                SimpleGateway = m_oldGateway.Gateway;

                if (m_oldGateway.Metric == 0)
                {
                    AutoGatewayMetric = true;
                    GatewayMetric = "";
                }
                else
                {
                    AutoGatewayMetric = false;
                    GatewayMetric = m_oldGateway.Metric.ToString();
                }
            }
            else
            {
                SimpleGateway = null;

                AutoGatewayMetric = true;
                GatewayMetric = "";
            }

            Gateways.Clear();
            m_curSettings.GatewayEntries.ForEach((entry) =>
                {
                    Gateways.Add(new GatewayEntryViewModel(this, entry));
                });

            DNSAddresses.Clear();
            m_curSettings.DNSSearchPath.ForEach((entry) =>
            {
                DNSAddresses.Add(new DNSAddressViewModel(this, entry));
            });

            // The interface metric follows the same rule: 0 becomes automatic with "", and 20
            // becomes manual with "20".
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

            // This runs last so the filled collections decide it. The editor opens in simple mode
            // whenever simple mode is allowed, and in advanced mode otherwise.
            SimpleMode = SimpleModeAllowed;
        }

        #region IChildRemovable<IPEntryViewModel> Members

        public bool CanRemove(IPEntryViewModel child)
        {
            return CanDelete(IPEntries,child);
        }

        public bool Remove(IPEntryViewModel remove)
        {
            return OnDelete(IPEntries,remove);
        }

        #endregion

        #region IChildRemovable<DNSAddressViewModel> Members

        /// <summary>
        /// This repeats the steps of the generic single-item OnDelete for the DNS list: remove the
        /// entry, select the first remaining entry if the removed one was selected, and mark the
        /// state dirty only on success.
        /// </summary>
        public bool Remove(DNSAddressViewModel child)
        {
            bool wasSelected = child.SelectableBehavior.IsSelected;

            bool result = DNSAddresses.Remove(child);

            if (result)
            {
                // if item deleted then select another item (if any records left)
                if (wasSelected)
                {
                    DNSAddressViewModel newItem = DNSAddresses.FirstOrDefault();
                    if (newItem != null)
                    {
                        newItem.SelectableBehavior.IsSelected = true;
                    }
                }

                EditBehavior.Dirty = true;
            }

            return result;
        }

        public bool CanRemove(DNSAddressViewModel child)
        {
            // Membership here is tested with == instead of IndexOf.
            return DNSAddresses.Any((vm) => vm == child);
        }

        #endregion

        #region IChildArrangeable<DNSAddressViewModel> Members

        public bool CanMoveUp(DNSAddressViewModel item)
        {
            // This is false for the first item and for an item not in the list, since IndexOf
            // returns -1 then.
            return DNSAddresses.IndexOf(item) > 0;
        }

        public bool MoveUp(DNSAddressViewModel item)
        {
            return OnMove(-1, item);
        }

        public bool CanMoveDown(DNSAddressViewModel item)
        {
            int index = DNSAddresses.IndexOf(item);

            // With three items, index 1 can move down but index 2 cannot, and an absent item (-1)
            // cannot either.
            return index >= 0 && index < DNSAddresses.Count - 1;
        }

        public bool MoveDown(DNSAddressViewModel item)
        {
            return OnMove(1, item);
        }

        /// <summary>
        /// The item is moved by removing it and inserting it at the new index. For example, in [A,
        /// B, C], moving C up takes index 2 to index 1: removal gives [A, B] and insertion gives
        /// [A, C, B]. A target outside the list returns false and leaves both the list and Dirty
        /// unchanged.
        /// </summary>
        bool OnMove(int offset, DNSAddressViewModel item)
        {
            int currentIndex = DNSAddresses.IndexOf(item);

            if (currentIndex < 0)
            {
                // not found
                return false;
            }

            int newIndex = currentIndex + offset;

            if (newIndex >= 0 && newIndex < DNSAddresses.Count)
            {
                DNSAddresses.RemoveAt(currentIndex);
                DNSAddresses.Insert(newIndex, item);

                EditBehavior.Dirty = true;

                // move successful
                return true;
            }

            return false;
        }

        #endregion

        #region IChildRemovable<GatewayEntryViewModel> Members

        public bool CanRemove(GatewayEntryViewModel child)
        {
            return CanDelete(Gateways, child);
        }

        public bool Remove(GatewayEntryViewModel child)
        {
            return OnDelete(Gateways, child);
        }

        #endregion

        #region INetworkComponentVM Members

        /// <summary>
        /// This is a method form of SimpleModeAllowed and returns the same result.
        /// </summary>
        public bool AllowSimpleMode()
        {
            return SimpleModeAllowed;
        }
        #endregion
    }
}
