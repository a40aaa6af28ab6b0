/*
 * Holds an editable copy of one network adapter's advanced settings for a WPF view.
 * RestoreSettings loads every field from the NetworkAdapterSettings given to the constructor, the
 * bound properties and Add commands change the copy, and SaveSettings writes it back. The IP, DNS
 * and gateway lists hold child view models whose rows call back through the IChildRemovable and
 * IChildArrangeable members, which share generic helpers that mark EditBehavior dirty on each
 * change. Paired flags such as UseDHCP and UseStaticIP read one field, and the static Validate
 * methods report errors from the current state.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MvvmPearls.Utilities;
using SELLELIN.Tools;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.CommBase;

#endregion

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
    {
    public partial class AdvancedNetAdapterVM : ViewModelBase, IChildRemovable<IPEntryViewModel>, IChildArrangeable<DNSAddressViewModel>, IChildRemovable<DNSAddressViewModel>, IChildRemovable<GatewayEntryViewModel>
        {
        /// <summary>
        /// Both loaded by RestoreSettings and written by the parameterless SaveSettings; WasDHCP
        /// and WasEnableDHCPForDNS read it directly, so they show its stored values rather than
        /// pending edits.
        /// </summary>
        NetworkAdapterSettings m_curSettings;

        #region Creation & Initialization

        public AdvancedNetAdapterVM(NetworkAdapterSettings settings)
            {
            m_curSettings = settings;
            EditBehavior = new DataEditBehavior(this);
            // EditIP and EditGateway must exist before InitCommands, because the commands'
            // can-execute checks read them; RestoreSettings runs last so the view model starts
            // from the stored values.
            EditIP = new IPEntryViewModel(this, new IPEntry("", ""));
            EditGateway = new GatewayEntryViewModel(this, new GatewayEntry("", 0));
            InitCommands();
            RestoreSettings();
            }

        void InitCommands()
            {
            // The edit row's own view model is moved into the list and a blank one takes its
            // place, so further typing in the edit row does not alter the added entry;
            // SimpleModeAllowed is raised because AllowSimpleMode depends on the list's size.
            AddIPEntryCmd = new RelayCommand(
                a =>
                    {
                    IPEntries.Add(EditIP);
                    EditIP = new IPEntryViewModel(this, new IPEntry("", ""));

                    EditBehavior.Dirty = true;

                    OnPropertyChanged("SimpleModeAllowed");
                    },
                param =>
                    {
                    // Disabled while the edit row has validation errors or an entry with the same
                    // IP and subnet exists; the same IP with a different subnet is accepted.
                    if (EditIP.ValidationBehavior.HasError)
                        return false;

                    if (IPEntries.Any(entry => entry.IP == EditIP.IP && entry.Subnet == EditIP.Subnet))
                        return false;

                    return true;
                    });

            // Unlike the IP and gateway commands, this wraps the DNSAddress text in a new view
            // model and leaves the text as it is, so right after adding, the duplicate check keeps
            // the command disabled until the text changes.
            AddDNSAddressCmd = new RelayCommand(
                a =>
                    {
                    DNSAddresses.Add(new DNSAddressViewModel(this, DNSAddress));

                    EditBehavior.Dirty = true;

                    // Logic for no advanced settings is set, thus the command requires this property change
                    OnPropertyChanged("SimpleModeAllowed");
                    },
                param =>
                    {
                    if (!IPValidator.IsValid(DNSAddress))
                        return false;

                    // Don't allow exact duplicate
                    if (DNSAddresses.Any(a => a.Address == DNSAddress))
                        return false;

                    return true;
                    });

            AddGatewayEntryCmd = new RelayCommand(
                a =>
                    {
                    Gateways.Add(EditGateway);
                    EditGateway = new GatewayEntryViewModel(this, new GatewayEntry("", 0));

                    EditBehavior.Dirty = true;

                    // Logic for no advanced settings is set, thus the command requires this property change
                    OnPropertyChanged("SimpleModeAllowed");
                    },
                param =>
                    {
                    if (EditGateway.ValidationBehavior.HasError)
                        return false;

                    // Gateways are unique by the Gateway value alone; an entry that differs only
                    // in the other GatewayEntry field is refused.
                    if (Gateways.Any(entry => entry.Gateway == EditGateway.Gateway))
                        return false;

                    return true;
                    });
            }

        #endregion

        #region Commands

        public ICommand AddIPEntryCmd { get; private set; }

        public ICommand AddDNSAddressCmd { get; private set; }

        public ICommand AddGatewayEntryCmd { get; private set; }

        #endregion

        #region Child Management [Designed to support many types]

        /// <summary>
        /// Example with [a, b, c] and MoveDown(b): curIndex 1, newIndex 2; removing gives [a, c]
        /// and inserting at 2 gives [a, c, b]. MoveUp(a) gives newIndex -1 and returns false with
        /// the list unchanged, as does an item not in the list.
        /// </summary>
        bool OnMove<T>(int offset, IList<T> collection, T item)
            where T : ViewModelBase
            {
            int curIndex = collection.IndexOf(item);
            if (curIndex < 0)
                return false;

            int newIndex = curIndex + offset;
            if (newIndex < 0 || newIndex > collection.Count)
                return false;

            collection.RemoveAt(curIndex);
            collection.Insert(newIndex, item);
            EditBehavior.Dirty = true;

            return true;
            }

        /// <summary>
        /// IndexOf returns -1 for an absent item, so only a present item that is not first can move
        /// up.
        /// </summary>
        bool CanMoveUp<T>(IList<T> collection, T item)
            where T : ViewModelBase
            {
            int index = collection.IndexOf(item);
            return index > 0;
            }

        /// <summary>
        /// True only for a present item that is not last; an empty list or absent item gives -1 and
        /// false.
        /// </summary>
        bool CanMoveDown<T>(IList<T> collection, T item)
            where T : ViewModelBase
            {
            int index = collection.IndexOf(item);
            return index >= 0 && index < collection.Count - 1;
            }

        /// <summary>
        /// The selection is read before removal because the item's state is lost afterwards; if the
        /// removed item was selected, the first DNS address, if any, becomes selected. Dirty is set
        /// only when something was actually removed.
        /// </summary>
        bool OnDelete<T>(IList<T> collection, T item)
            where T : ViewModelBase
            {
            bool wasSelected = item.SelectableBehavior.IsSelected;

            bool removed = collection.Remove(item);

            if (removed)
                {
                if (wasSelected)
                    {
                    var first = DNSAddresses.FirstOrDefault();
                    if (first != null)
                        first.SelectableBehavior.IsSelected = true;
                    }

                EditBehavior.Dirty = true;
                }

            return removed;
            }

        /// <summary>
        /// Removal is allowed for any item currently in the collection.
        /// </summary>
        bool CanDelete<T>(IList<T> collection, T item)
            where T : ViewModelBase
            {
            return collection.IndexOf(item) >= 0;
            }

        #endregion

        #region DHCP on Adapter

        public bool WasDHCP
            {
            get { return m_curSettings.EnableDHCP; }
            }

        public bool WasEnableDHCPForDNS
            {
            get { return m_curSettings.EnableDHCPForDNS; }
            }

        public bool UseDHCP
            {
            get { return m_useDHCP; }
            set
                {
                if (m_useDHCP != value)
                    {
                    m_useDHCP = value;

                    // Switching to static IP also turns UseDHCPForDNS off, so static DNS entry
                    // becomes active.
                    if (UseStaticIP)
                        this.UseDHCPForDNS = false;

                    // UseStaticIP is computed from the same field, so both flags change together;
                    // the one that became false is announced before the one that became true, the
                    // same order used by UseDHCPForDNS and AutoMetric.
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
                    }
                }
            }

        bool m_useDHCP;

        public bool UseStaticIP
            {
            get { return !UseDHCP; }
            set { this.UseDHCP = !value; }
            }

        #endregion

        #region IP Address List

        public IPEntryViewModel EditIP
            {
            get { return m_editIP; }
            set
                {
                m_editIP = value;
                OnPropertyChanged("EditIP");
                }
            }

        IPEntryViewModel m_editIP;

        public IList<IPEntry> OldIPEntries
            {
            get { return m_curSettings.IPEntries; }
            }

        /// <summary>
        /// Created on first read as an ObservableCollection, so bound views receive add, remove and
        /// clear notifications.
        /// </summary>
        public IList<IPEntryViewModel> IPEntries
            {
            get
                {
                if (m_ipEntries == null)
                    m_ipEntries = new ObservableCollection<IPEntryViewModel>();
                return m_ipEntries;
                }
            }

        IList<IPEntryViewModel> m_ipEntries;

        #endregion

        #region DNS Address List

        public bool UseDHCPForDNS
            {
            get { return m_useDHCPForDNS; }
            set
                {
                if (m_useDHCPForDNS != value)
                    {
                    m_useDHCPForDNS = value;

                    // IsDNSStatic is the negation of this field; as with UseDHCP, the flag that
                    // became false is announced first.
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

        bool m_useDHCPForDNS;

        /// <summary>
        /// Used to enable or disable gpDNS Server configuration
        /// The inverse of UseDHCPForDNS.
        /// </summary>
        public bool IsDNSStatic
            {
            get { return !UseDHCPForDNS; }
            set { this.UseDHCPForDNS = !value; }
            }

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

        string m_dns;
        ObservableCollection<DNSAddressViewModel> m_dnsAddresses;

        public ObservableCollection<DNSAddressViewModel> DNSAddresses
            {
            get
                {
                if (m_dnsAddresses == null)
                    m_dnsAddresses = new ObservableCollection<DNSAddressViewModel>();
                return m_dnsAddresses;
                }
            }

        public string DNSSuffix
            {
            get { return m_dnsSuffix; }
            set
                {
                if (m_dnsSuffix != value)
                    {
                    m_dnsSuffix = value;
                    OnPropertyChanged("DNSSuffix");
                    }
                }
            }

        string m_dnsSuffix;

        public bool RegisterWithDNS
            {
            get { return m_regDNS; }
            set
                {
                if (m_regDNS != value)
                    {
                    m_regDNS = value;
                    // Turning registration off also clears the suffix option, and
                    // CanUseSuffixInDNSRegistration is raised because it mirrors this flag.
                    if (!m_regDNS)
                        UseSuffixInDNSRegistration = false;

                    OnPropertyChanged("RegisterWithDNS");
                    OnPropertyChanged("CanUseSuffixInDNSRegistration");
                    }
                }
            }

        bool m_regDNS;

        public bool CanUseSuffixInDNSRegistration
            {
            get { return RegisterWithDNS; }
            }

        public bool UseSuffixInDNSRegistration
            {
            get { return m_useSuffix; }
            set
                {
                // A true value is ignored while RegisterWithDNS is false, so the suffix option can
                // never be on without registration; false is always accepted. RestoreSettings
                // relies on this by setting RegisterWithDNS first.
                if (value != false && RegisterWithDNS == false)
                    return;

                if (m_useSuffix != value)
                    {
                    m_useSuffix = value;

                    OnPropertyChanged("UseSuffixInDNSRegistration");
                    }
                }
            }

        bool m_useSuffix;

        #endregion

        #region Gateways

        public GatewayEntryViewModel EditGateway
            {
            get { return m_editGateway; }
            set
                {
                m_editGateway = value;
                OnPropertyChanged("EditGateway");
                }
            }

        GatewayEntryViewModel m_editGateway;

        public IList<GatewayEntryViewModel> Gateways
            {
            get
                {
                if (m_gateways == null)
                    m_gateways = new ObservableCollection<GatewayEntryViewModel>();

                return m_gateways;
                }
            }

        IList<GatewayEntryViewModel> m_gateways;

        GatewayEntry m_oldGateway;

        #endregion

        #region WINS

        public bool ShowWINS
            {
            get { return m_showWins; }
            set
                {
                if (m_showWins != value)
                    {
                    m_showWins = value;
                    OnPropertyChanged("ShowWINS");
                    }
                }
            }

        bool m_showWins;

        public bool IsWINSEnabled
            {
            get { return m_winsEnabled; }
            set
                {
                if (m_winsEnabled != value)
                    {
                    m_winsEnabled = value;
                    OnPropertyChanged("IsWINSEnabled");
                    }
                }
            }

        bool m_winsEnabled;

        public string PrimaryWINS
            {
            get { return m_primaryWINS; }
            set
                {
                if (m_primaryWINS != value)
                    {
                    m_primaryWINS = value;
                    OnPropertyChanged("PrimaryWINS");

                    // HasPrimaryWINS is recomputed from the new text on each change, and
                    // ValidateSecondaryWINS reads it.
                    HasPrimaryWINS = IPValidator.IsValid(PrimaryWINS);
                    }
                }
            }

        string m_primaryWINS;

        public bool HasPrimaryWINS
            {
            get { return m_hasPrimaryWINS; }
            private set
                {
                if (m_hasPrimaryWINS != value)
                    {
                    m_hasPrimaryWINS = value;
                    OnPropertyChanged("HasPrimaryWINS");
                    }
                }
            }

        bool m_hasPrimaryWINS;

        public string SecondaryWINS
            {
            get { return m_secondaryWINS; }
            set
                {
                // An empty address may arrive as "..."; treat it as an empty string.
                if (value == "...")
                    {
                    value = "";
                    }

                if (m_secondaryWINS != value)
                    {
                    m_secondaryWINS = value;
                    OnPropertyChanged("SecondaryWINS");

                    // Recomputed whenever the stored text changes; after the mapping above, "..."
                    // and "" count as the same value.
                    HasSecondaryWINS = IPValidator.IsValid(SecondaryWINS);
                    }
                }
            }

        string m_secondaryWINS;

        public bool HasSecondaryWINS
            {
            get { return m_hasSecondaryWINS; }
            private set
                {
                if (m_hasSecondaryWINS != value)
                    {
                    m_hasSecondaryWINS = value;
                    OnPropertyChanged("HasSecondaryWINS");
                    // SimpleModeAllowed is raised here because AllowSimpleMode refuses simple mode
                    // while a valid secondary server exists.
                    OnPropertyChanged("SimpleModeAllowed");
                    }
                }
            }

        bool m_hasSecondaryWINS;

        #endregion

        #region Interface Metric

        public bool AutoMetric
            {
            get { return m_autoMetric; }
            set
                {
                if (m_autoMetric != value)
                    {
                    m_autoMetric = value;
                    // ManualMetric is the negation of this field; the flag that became false is
                    // announced first.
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

        bool m_autoMetric;

        public bool ManualMetric
            {
            get { return !AutoMetric; }
            set { this.AutoMetric = !value; }
            }

        /// <summary>
        /// Kept as text and checked by ValidateInterfaceMetric; SaveSettings parses it only when
        /// AutoMetric is false.
        /// </summary>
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

        string m_interfaceMetric;

        #endregion

        #region Validation

        /// <summary>
        /// Each Validate method reads the view model it is given and returns an error message, or
        /// null when the state is acceptable.
        /// </summary>
        public static string ValidateAdvIP(ViewModelBase vmBase)
            {
            AdvancedNetAdapterVM ownerVM = vmBase as AdvancedNetAdapterVM;

            // If we're not using DHCP we need to have at least one IP Address in the list
            if (ownerVM.UseStaticIP && ownerVM.IPEntries.Any() == false)
                {
                return "You must enter at least one IP address and subnet mask for this adapter.";
                }

            return null;
            }

        public static string ValidatePrimaryWINS(ViewModelBase vmBase)
            {
            AdvancedNetAdapterVM ownerVM = vmBase as AdvancedNetAdapterVM;

            if (ownerVM.IsWINSEnabled)
                {
                string error = IPValidator.Validate(ownerVM.PrimaryWINS);
                if (error != null)
                    return "Primary WINS Server: " + error;
                }

            return null;
            }

        public static string ValidateSecondaryWINS(ViewModelBase vmBase)
            {
            AdvancedNetAdapterVM ownerVM = vmBase as AdvancedNetAdapterVM;

            // The secondary server is checked only when WINS is on, the primary is valid and the
            // secondary is not empty, so an empty secondary always passes.
            if (ownerVM.IsWINSEnabled && ownerVM.HasPrimaryWINS && !String.IsNullOrEmpty(ownerVM.SecondaryWINS))
                {
                string error = IPValidator.Validate(ownerVM.SecondaryWINS);
                if (error != null)
                    return "Secondary WINS Server: " + error;
                }

            return null;
            }

        public static string ValidateInterfaceMetric(ViewModelBase vmBase)
            {
            AdvancedNetAdapterVM ownerVM = vmBase as AdvancedNetAdapterVM;

            // Do a basic uint type check
            if (!ownerVM.AutoMetric)
                {
                uint result;
                // Examples: "abc" and "-5" fail TryParse for uint, "0" parses but fails the range
                // check, and "42" passes.
                if (!uint.TryParse(ownerVM.InterfaceMetric, out result))
                    return "Interface Metric must contain an integer value between 1 and 9999";

                if (result < 1 || result > 9999)
                    return "Interface Metric must be in the range 1 - 9999";
                }

            return null;
            }

        #endregion

        #region Editing and OK/Cancel

        /// <summary>
        /// Discards edits by reloading every field from m_curSettings; returns true.
        /// </summary>
        bool OnCancelEdit()
            {
            RestoreSettings();

            return true;
            }

        /// <summary>
        /// Commits edits into m_curSettings; returns true.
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
        /// Writes into any settings object. The three lists are cleared and refilled, so entries
        /// removed in the view are removed from settings too. With AutoMetric false, uint.Parse
        /// throws FormatException on text that is not a number, so the metric must pass
        /// ValidateInterfaceMetric first. With AutoMetric true it writes 0, which RestoreSettings
        /// reads back as automatic.
        /// </summary>
        public void SaveSettings(NetworkAdapterSettings settings)
            {
            settings.EnableDHCP = this.UseDHCP;
            settings.EnableDHCPForDNS = this.UseDHCPForDNS;
            settings.DNSDomain = DNSSuffix;
            settings.DNSRegEnabled = RegisterWithDNS;
            settings.DNSDomainRegEnabled = UseSuffixInDNSRegistration;

            if (AutoMetric)
                settings.InterfaceMetric = 0;
            else
                settings.InterfaceMetric = uint.Parse(InterfaceMetric);

            settings.IPEntries.Clear();
            settings.DNSSearchPath.Clear();
            settings.GatewayEntries.Clear();

            // We only want to push IPEntries over if we're actually using a
            // static IP Address.
            if (!this.UseDHCP)
                {
                // Under DHCP the IP list stays empty after the Clear above, whatever entries the
                // view still holds.
                this.IPEntries.ForEach(address => { settings.IPEntries.Add(address.Entry); });
                }

            // Push the addresses into the network settings object
            this.DNSAddresses.ForEach(address => { settings.DNSSearchPath.Add(address.Address); });

            // Push the gateways into the network settings object
            this.Gateways.ForEach(gateway => { settings.GatewayEntries.Add(gateway.Entry); });

            // If enabling WINS, set it; else clear it.
            if (IsWINSEnabled)
                {
                // Empty text is stored as null; with WINS off both servers are cleared regardless
                // of the text fields.
                settings.WINSPrimaryServer = String.IsNullOrEmpty(PrimaryWINS) ? null : PrimaryWINS;
                settings.WINSSecondaryServer = String.IsNullOrEmpty(SecondaryWINS) ? null : SecondaryWINS;
                }
            else
                {
                settings.WINSPrimaryServer = null;
                settings.WINSSecondaryServer = null;
                }
            }

        /// <summary>
        /// Replaces all three lists with new child view models and sets every field through its
        /// property setter, so each value that differs raises its change notification. It serves
        /// both first load and cancel.
        /// </summary>
        public void RestoreSettings()
            {
            UseDHCP = m_curSettings.EnableDHCP;
            UseDHCPForDNS = m_curSettings.EnableDHCPForDNS;

            RegisterWithDNS = m_curSettings.DNSRegEnabled;
            // This must follow RegisterWithDNS, because the UseSuffixInDNSRegistration setter
            // ignores true while registration is off.
            UseSuffixInDNSRegistration = m_curSettings.DNSDomainRegEnabled;

            IPEntries.Clear();
            m_curSettings.IPEntries.ForEach(entry => { IPEntries.Add(new IPEntryViewModel(this, entry)); });

            Gateways.Clear();
            m_curSettings.GatewayEntries.ForEach(entry => { Gateways.Add(new GatewayEntryViewModel(this, entry)); });

            DNSAddresses.Clear();
            m_curSettings.DNSSearchPath.ForEach(entry => { DNSAddresses.Add(new DNSAddressViewModel(this, entry)); });
            DNSSuffix = m_curSettings.DNSDomain;

            PrimaryWINS = m_curSettings.WINSPrimaryServer;
            // WINS counts as enabled only when a primary server is stored. The PrimaryWINS setter
            // updates HasPrimaryWINS only when the text changes, so the explicit seeding keeps it
            // correct when the text is unchanged.
            IsWINSEnabled = !string.IsNullOrEmpty(PrimaryWINS);

            // Seed this after we set WINS Primary, to make sure secondary is validated
            HasPrimaryWINS = IPValidator.IsValid(PrimaryWINS);

            SecondaryWINS = m_curSettings.WINSSecondaryServer;

            // A stored metric of 0 means automatic; any other value is shown as text, e.g. 25
            // becomes "25" with ManualMetric true.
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
            }

        #endregion

        #region IChildRemovable<IPEntryViewModel>

        /// <summary>
        /// The three IChildRemovable implementations differ only in which list they pass to
        /// CanDelete and OnDelete.
        /// </summary>
        public bool CanRemove(IPEntryViewModel child)
            {
            return CanDelete(IPEntries, child);
            }

        public bool Remove(IPEntryViewModel remove)
            {
            return OnDelete(IPEntries, remove);
            }

        #endregion

        #region IChildArrangeable<DNSAddressViewModel>

        /// <summary>
        /// DNSAddresses is the only list that can be reordered; these members pass it to the
        /// generic move helpers with offset -1 or +1.
        /// </summary>
        public bool CanMoveUp(DNSAddressViewModel item)
            {
            return CanMoveUp(DNSAddresses, item);
            }

        public bool MoveUp(DNSAddressViewModel item)
            {
            return OnMove(-1, DNSAddresses, item);
            }

        public bool CanMoveDown(DNSAddressViewModel item)
            {
            return CanMoveDown(DNSAddresses, item);
            }

        public bool MoveDown(DNSAddressViewModel item)
            {
            return OnMove(1, DNSAddresses, item);
            }

        #endregion

        #region IChildRemovable<DNSAddressViewModel>

        public bool CanRemove(DNSAddressViewModel child)
            {
            return CanDelete(DNSAddresses, child);
            }

        public bool Remove(DNSAddressViewModel child)
            {
            return OnDelete(DNSAddresses, child);
            }

        #endregion

        #region IChildRemovable<GatewayEntryViewModel>

        public bool CanRemove(GatewayEntryViewModel child)
            {
            return CanDelete(Gateways, child);
            }

        public bool Remove(GatewayEntryViewModel child)
            {
            return OnDelete(Gateways, child);
            }

        #endregion

        #region SimpleModeAllowed

        /// <summary>
        /// Under DHCP the IP entries are not saved, so their count is ignored. Simple mode is
        /// refused when MoreThan(1) holds for the static IP entries, the DNS addresses or the
        /// gateways, or when a valid secondary WINS server is set.
        /// </summary>
        public bool AllowSimpleMode()
            {
            if (!UseDHCP && IPEntries.MoreThan(1))
                return false;

            if (DNSAddresses.MoreThan(1) || Gateways.MoreThan(1) || HasSecondaryWINS)
                return false;

            return true;
            }

        #endregion
        }
    }
