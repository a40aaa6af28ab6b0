using System;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase.DeviceModel {
	/// <summary>
	/// A node in the device tree; parent is null only at the root.
	/// </summary>
	public class HWObject : ConfigObject {
		#region Public Members
		public HWObject parent;

		/// <summary>
		/// Indicates if the controller has loaded a program or not.
		/// </summary>
		bool bNoProgramLoaded = false;

		/// <summary>
		/// Path through the rack without the root, e.g.  Rack0/Slot2
		/// </summary>
		public string Path {
			get {
				if (parent == null) {
					// For a driver "D" with device "X" this gives "\D\X".
					return "\\" + Name;
				} else {
					return parent.Path + "\\" + Name;
				}
			}
		}

		/// <summary>
		/// Driver name e.g.  ENET_Driver
		/// </summary>
		public string DriverName {
			get {
				// Path always starts with '\', so for "\D\X" the split gives ["", "D", "X"] and
				// the driver is "D".
				string[] pathElements = Path.Split('\\');
				if (pathElements[0].Length == 0) {	// case of an absolute path
					return pathElements[1];
				} else {
					return ""; // relative path
				}
			}
		}

		/// <summary>
		/// Indicates if the controller has a program loaded or not.
		/// </summary>
		public bool NoProgramLoaded {
			get {
				return bNoProgramLoaded;
			}
		}

		/// <summary>
		/// Inform the device object that there is no program loaded in the embedded controller.
		/// </summary>
		public void SetNoProgramLoaded(bool value) {
			bNoProgramLoaded = value;
			// The event is raised for ActualModName because that getter reads this flag.
			OnPropertyChanged("ActualModName");
		}

		/// <summary>
		/// Generated unique unconfigured display name
		/// </summary>
		string configuredName;
		public string ConfiguredName {
			get {
				return configuredName;
			}
			set {
				configuredName = value;
				OnPropertyChanged("ConfiguredName");
			}
		}

		public bool DisplayHWMismatch {
			get {
				// The parent must be non-null. This is true only when this device mismatches and
				// its parent does not, so a mismatch shows once, at the highest mismatched level.
				if (!parent.bHWMismatch && bHWMismatch)
					return true;
				return false;
			}
		}

		public bool bHWMismatch = false;

		public int EnumRackSize;

		// Model number, e.g. "1756-IR12"
		public string ModName {
			get;
			set;
		}

		/// <summary>
		/// Gets the actual module name in the network (e.g. \Rack0\Local:2) based on network address.
		/// </summary>
		public virtual string ActualModName {
			get {
				if (bNoProgramLoaded) {
					return "No program loaded in controller.";
				}

				// there should be an enum device in the same remote IO rack and same network address
				DevInst enumDevice = parent.GetEnumDevice(this.NetworkAddress);
				if (enumDevice != null) {
					return "The actual module in slot " + NetworkAddress + " is " + enumDevice.ModName;
				} else {
					// An EnumRackSize above zero on the parent marks a remote IO rack.
					if (parent.EnumRackSize > 0) // this means remote IO
						return "There is no module present in slot " + NetworkAddress;
					else // local chassis
						return "This module is not present on the network";
				}

			}
		}

		public string Location {
			get;
			set;
		}
		/// <summary>
		/// Network address e.g. "2"
		/// </summary>
		public string NetworkAddress {
			get;
			set;
		}
		/// <summary>
		/// Channel e.g. "A"
		/// </summary>
		public string Channel {
			get;
			set;
		}

		bool configured = false;
		public bool Configured {
			get {
				return configured;
			}
			set {
				configured = value;
			}
		}

		/// <summary>
		/// Indicates whether the module requires a network address/channel paid to discover the device.
		/// </summary>
		public virtual bool NetworkRequiresChannel { get { return false; } }

		/// <summary>
		/// Name to be shown in the UI.
		/// </summary>
		public virtual string DisplayName {
			get {
				string addrChan;
				// With address "2", channel "A" and ModName "M" this gives "2A: M"; if configured
				// with ConfiguredName "N", the result is "2A: M - N".
				if (string.IsNullOrEmpty(NetworkAddress)) {
					addrChan = ModName;
				} else {
					if (string.IsNullOrEmpty(Channel))
						addrChan = NetworkAddress + ": " + ModName;
					else
						addrChan = NetworkAddress + Channel + ": " + ModName;
				}

				if (Configured) {
					if (string.IsNullOrEmpty(ConfiguredName))
						return addrChan + " - " + Location;
					else
						return addrChan + " - " + ConfiguredName;
				} else {
					return addrChan;
				}
			}
			set {
				// The assigned value is ignored; this only raises the change notification so
				// bindings re-read the computed name.
				OnPropertyChanged("DisplayName");
			}
		}

		/// <summary>
		/// Returns whether the given device is an ancestor of this device.
		/// </summary>
		/// <param name="device">Device being tested as an ancestor of this device, possibly indirectly.</param>
		/// <returns>True if the given device is an ancestor; false otherwise.</returns>
		public bool IsAncestor(HWObject device) {
			// This walks up the parent chain recursively; parent links must not form a cycle.
			if (parent == null) {
				return false;
			} else {
				if (parent == device) {
					return true;
				} else {
					return parent.IsAncestor(device);
				}
			}
		}
		#endregion

		#region Device Ids

		/// <summary>
		/// Path with simply physical location (rather than configured name) for this device,
		/// under its parent's configured path: the form ResolvePhysicalPath looks up.
		/// Used in X2X.
		/// </summary>
		public string PhysicalDevicePath {
			get {
				if (parent == null) {
					// The parent part uses configured names (DevicePath); only this last segment
					// is the physical Location.
					return '\\' + Location;
				} else {
					return parent.DevicePath + '\\' + Location;
				}
			}
		}

		/// <summary>
		/// Path with configured name
		/// </summary>
		public string DevicePath {
			get {
				if (parent == null) {
					// An empty Name falls back to Location.
					if (string.IsNullOrEmpty(Name))
						return '\\' + Location;
					else
						return '\\' + Name;
				} else {
					if (string.IsNullOrEmpty(Name))
						return parent.DevicePath + '\\' + Location;
					else
						return parent.DevicePath + '\\' + Name;
				}
			}
		}

		#endregion

		#region Devices
		// the devices configured to display in the drivers
		// can be devices from two different backplanes
		protected ObsConfigObjCollection<DevInst> devInsts = new ObsConfigObjCollection<DevInst>();

		public virtual ObsConfigObjCollection<DevInst> UIDevices {
			get {
				// In the base this is the same collection as DevInsts; DrvInst keeps a separate
				// one.
				return devInsts;
			}
		}

		public ObsConfigObjCollection<DevInst> DevInsts {
			get {
				return devInsts;
			}
			set {
				// This replaces the collection itself; in the base, UIDevices returns the new one
				// too.
				devInsts = value;
			}
		}

		// the devices detected on the network
		private ObsConfigObjCollection<DevInst> m_enumDevices = new ObsConfigObjCollection<DevInst>();
		public ObsConfigObjCollection<DevInst> EnumDevices {
			get {
				return m_enumDevices;
			}
		}
		#endregion

		#region LifeCycle
		public HWObject(HWObject parent)
			: base() {
			this.parent = parent;
		}

		public HWObject(HWObject parent, string name)
			: base(name) {
			this.parent = parent;
		}
		#endregion

		public virtual void GetNetworkSettingsFromParent(HWObject parent) {

		}

		/// <summary>
		/// Returns whether the given device name is unique in the tree.
		/// </summary>
		public virtual bool IsDeviceNameUnique(string name) {
			// Searches this node and its whole subtree. A null name matches a null ConfiguredName
			// and counts as not unique.
			if (ConfiguredName == name)
				return false;
			for (int i = 0; i < devInsts.Count; ++i)
				if (!devInsts[i].IsDeviceNameUnique(name))
					return false;
			return true;
		}

		/// <summary>
		/// Returns if the given device name is unique on the same subnet.
		/// </summary>
		public virtual bool IsDeviceNameUniqueOnSubnet(DevInst refDevice, string name) {
			// Only direct children are checked, by Name rather than ConfiguredName; refDevice is
			// skipped so that it can keep its own name.
			for (int i = 0; i < devInsts.Count; ++i)
				if (devInsts[i].Name == name && devInsts[i] != refDevice)
					return false;
			return true;
		}

		/// <summary>
		/// Returns whether the given network address is unique on the same subnet.
		/// </summary>
		/// <param name="refDevice">The device that this is checking against</param>
		/// <param name="address">The network address</param>
		/// <param name="channel">The network channel</param>
		/// <returns>Whether the network address is unique on the same subnet.</returns>
		public bool IsAddressUniqueOnSubnet(DevInst refDevice, string address, string channel) {
			// Without a channel only the addresses are compared; with one, address and channel are
			// concatenated before comparing.
			if (string.IsNullOrEmpty(channel)) {
				for (int i = 0; i < devInsts.Count; ++i)
					if (devInsts[i].NetworkAddress == address && devInsts[i] != refDevice)
						return false;
			} else {
				for (int i = 0; i < devInsts.Count; ++i)
					if (devInsts[i].NetworkAddress + devInsts[i].Channel == address + channel && devInsts[i] != refDevice)
						return false;
			}
			return true;
		}

		/// <summary>
		/// Gets an enumerated module from the given network address.
		/// </summary>
		/// <param name="networkAddress">The network address of the module in the Allen Bradley I/O rack.</param>
		/// <returns>Module (with associated model name, location and network address) if found; null otherwise.</returns>
		public DevInst GetEnumDevice(string networkAddress) {
			// The first device found with a matching address wins.
			for (int i = 0; i < EnumDevices.Count; ++i) {
				if (EnumDevices[i].NetworkAddress == networkAddress)
					return EnumDevices[i];
			}
			return null;
		}

		/// <summary>
		/// Gets a configured module from the given network address.
		/// </summary>
		/// <param name="networkAddress">The network address of the module.</param>
		/// <returns>Configured module (with associated model name, location and network address) if found; null otherwise.</returns>
		public DevInst GetConfiguredDevice(string networkAddress) {
			for (int i = 0; i < DevInsts.Count; ++i) {
				if (DevInsts[i].NetworkAddress == networkAddress)
					return DevInsts[i];
			}
			return null;
		}

		public virtual DevInst GetUIDeviceUsingAddress(DevInst newDev) {
			string address = newDev.NetworkAddress;
			string channel = newDev.Channel;
			if (!string.IsNullOrEmpty(channel)) {
				for (int i = 0; i < UIDevices.Count; i++) {
					if (UIDevices[i].NetworkAddress + UIDevices[i].Channel == address + channel)
						return UIDevices[i];
				}
			} else {
				for (int i = 0; i < UIDevices.Count; i++) {
					if (UIDevices[i].NetworkAddress == address)
						return UIDevices[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Inserts a new UI device in the correct network address order.
		/// </summary>
		/// <param name="newDevInst">Device instance that is being inserted.</param>
		public virtual void InsertUIDevice(DevInst newDevInst) {
			bool inserted = false;
			// The device goes before the first entry that has an address and sorts after it;
			// entries with an empty address are skipped.
			for (int i = 0; i < UIDevices.Count; i++) {
				if (!string.IsNullOrEmpty(UIDevices[i].NetworkAddress)) {
					if (CompareAddresses(newDevInst.NetworkAddress, newDevInst.Channel, UIDevices[i].NetworkAddress, UIDevices[i].Channel) < 0) {
						inserted = true;
						UIDevices.Insert(i, newDevInst);
						break;
					}
				}
			}
			if (!inserted) {
				// Remote IO Racks have a sentinel at the end of the UI rack
				if (EnumRackSize > 0) {
					// Insert the new device
					if (int.Parse(newDevInst.NetworkAddress, CultureInfo.InvariantCulture) >= EnumRackSize) {
						bool EORFound = false;
						for (int i = 0; i < UIDevices.Count; i++) {
							if (UIDevices[i] is HWModel.EndOfRack) {
								EORFound = true;
								break;
							}
						}
						if (!EORFound)
							UIDevices.Add(new HWModel.EndOfRack());
					}
				}
				UIDevices.Add(newDevInst);
			}
		}

		/// <summary>
		/// Removes an existing module in the UI based on the given device's name.
		/// </summary>
		/// <param name="name">Name of the device in the UI.</param>
		public void RemoveUIDevice(string name) {
			// If an enumerated device shares the address of the removed one, a clone of it takes
			// over the same index; a trailing EndOfRack sentinel is then dropped.
			DevInst devInst = UIDevices[name];
			int i = UIDevices.IndexOf(devInst);
			DevInst enumDev = GetEnumDevice(devInst.NetworkAddress);
			UIDevices.RemoveAt(i);
			if (enumDev != null && i != -1) {
				// A clone is inserted so that the entry in EnumDevices itself is not moved into
				// the UI list.
				DevInst newDev = enumDev.Clone() as DevInst;
				newDev.parent = this;
				UIDevices.Insert(i, newDev);
			}
			if (UIDevices.Count > 0 && UIDevices[UIDevices.Count - 1] is HWModel.EndOfRack)
				UIDevices.RemoveAt(UIDevices.Count - 1);
		}

		/// <summary>
		/// Utility to compare two network address or location strings.
		/// </summary>
		/// <remarks>This was added because the CompareOrdinal method was not working as expected.</remarks>
		/// <param name="strAddr1">Network Address 1</param>
		/// <param name="channel1"></param>
		/// <param name="strAddr2">Network Address 2</param>
		/// <param name="channel2"></param>
		/// <returns>Zero if the strings are the same
		/// Less than zero if the first address is less than the second (alphabetically).
		/// Greater than zero if the first address is greater than the second (alphabetically).</returns>
		public static int CompareAddresses(string strAddr1, string channel1, string strAddr2, string channel2) {
			// When both parse as integers they compare numerically, so "2" sorts before "10",
			// unlike string order. Equal numbers compare their channels only when both are set,
			// and give 0 otherwise. Two null addresses return -1, not 0.
			int addr1, addr2;
			if (int.TryParse(strAddr1, NumberStyles.Integer, CultureInfo.InvariantCulture, out addr1)) {
				if (int.TryParse(strAddr2, NumberStyles.Integer, CultureInfo.InvariantCulture, out addr2)) {
					if (addr1 < addr2)
						return -1;
					if (addr1 > addr2)
						return 1;
					if (!(string.IsNullOrEmpty(channel1) || string.IsNullOrEmpty(channel2)))
						return channel1.CompareTo(channel2);
					return 0;
				} else {
					return strAddr1.CompareTo(strAddr2);
				}
			} else {
				if (strAddr1 == null && strAddr2 == null)
					return -1;
				return string.Compare(strAddr1, strAddr2);
			}
		}

		/// <summary>
		/// Creates a device from a module object (from an enumeration for example) and updates its parameters from the current configuration.
		/// This method is expected to be overridden in the parent device to return something else.
		/// </summary>
		/// <param name="parent">The parent device (for back plane and local device).</param>
		/// <param name="commInterfaceInfo">The driver extended communication interface with access to communications being instance specific.</param>
		/// <param name="hwMismatch">true if there is a hardware mismatch meaning we don't want to overwrite with the values from the chassis</param>
		/// <returns>A new device instance object (DevInst)</returns>
		public virtual DevInst CreateAndUpdateDevice(
				HWObject parent,
				IAsyncCommInterfaceInfo commInterfaceInfo,
				bool hwMismatch) {
			return null;
		}

		public virtual int GetLowestNetworkAddressValue() {
			return 0;
		}

		public virtual int GetHighestNetworkAddressValue() {
			// The default address range is 0 to 99; derived devices may override it.
			return 99;
		}

		public string GetHighestNetworkAddress() {
			// At least one device is required; an empty collection throws. Ties keep the earliest
			// device.
			DevInst devHighest = devInsts[0];
			string addrHighest = devInsts[0].NetworkAddress;
			for (int i = 1; i < devInsts.Count; i++) {
				if (HWObject.CompareAddresses(devInsts[i].NetworkAddress, devInsts[i].Channel, devHighest.NetworkAddress, devHighest.Channel) > 0) {
					devHighest = devInsts[i];
					addrHighest = devHighest.NetworkAddress;
				}
			}
			return addrHighest;
		}

		public virtual DevInst CreateSubModule(ModuleInfo moduleInfo) {
			return null;
		}

		/// <summary>
		/// Gets all module information under this driver.
		/// </summary>
		/// <returns>Module information</returns>
		public virtual ModuleInfo[] GetSubModuleInfo() {
			return new ModuleInfo[0];
		}

		public virtual ModuleInfo[] GetLogixSubModuleInfo() {
			return new ModuleInfo[0];
		}

		/// <summary>
		/// Gets whether this device supports events (CCOTs).
		/// </summary>
		/// <returns>Yes if the device supports events; No otherwise.</returns>
		public virtual bool SupportsEvents() {
			// DriverName comes from the root of Path, so this depends on the name of the driver
			// this device sits under.
			return (DriverName == "CLXBP" || DriverName == "CLXEIP");
		}

		/// <summary>
		/// Determines if this ONE device has a network address conflict with any other device(s)
		/// already under this driver IF it was added.
		/// </summary>
		/// <param name="hwObj">Device to check for network address conflict with this HAIDevice.</param>
		/// <returns>True if there is a network address conflict; false otherwise.</returns>
		public bool NetworkConflict(HWObject hwObj) {
			// Only NetworkAddress is compared; Channel is ignored, and hwObj is not skipped if it
			// is already in the list.
			foreach (DevInst devInst in DevInsts) {
				if (devInst.NetworkAddress == hwObj.NetworkAddress)
					return true;
			}
			return false;
		}
	}
}
