using System;
using System.ComponentModel;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// Node of the hardware tree; devInsts holds the configured children, EnumDevices holds the
	/// modules found on the network, and UIDevices is what gets displayed.
	/// </summary>
	public class HWObject : ConfigObject
	{
		public int EnumRackSize;
		public HWObject parent;
		private bool bNoProgramLoaded;	// When true, it indicates that the controller has no program loaded, so the
		// actual modules will be identified as unknown modules.
		private string configuredName;
		public bool bHWMismatch;
		private bool configured;

		public string Path
		{
			get
			{
				if (parent == null)
					return "\\" + Name;
				else
					return parent.Path + "\\" + Name;
			}
		}

		// This property will return the driver name from the device information...
		public string DriverName
		{
			get
			{
				// Path starts with a backslash, so element 0 is empty and element 1 is the
				// top-level name, e.g. "\CLXBP\Slot1" gives "CLXBP".
				string[] pathSplit = Path.Split('\\');
				if (pathSplit[0].Length == 0)
					return pathSplit[1];
				else
					return "";
			}
		}

		public bool NoProgramLoaded
		{
			get { return bNoProgramLoaded; }
		}

		public void SetNoProgramLoaded(bool value)
		{
			bNoProgramLoaded = value;
			OnPropertyChanged("ActualModName");
		}

		public string ConfiguredName
		{
			get { return configuredName; }
			set { configuredName = value; OnPropertyChanged("ConfiguredName"); }
		}

		public bool DisplayHWMismatch
		{
			// Shown only when the parent has no mismatch of its own; this throws for a node
			// without a parent.
			get { return !parent.bHWMismatch && bHWMismatch; }
		}
		public string ModName { get; set; }
		public virtual string ActualModName
		{
			get
			{ 
				if (bNoProgramLoaded)
					return "No program loaded in controller.";
				else
				{ 
					var enumDevice = parent.GetEnumDevice(NetworkAddress);
					if (enumDevice != null)
						return "The actual module in slot " + NetworkAddress + " is " + enumDevice.ModName;
					else
					{
						// A positive EnumRackSize means the parent is a rack, so the absence is
						// reported as an empty slot.
						if (parent.EnumRackSize > 0)
							return "There is no module present in slot " + NetworkAddress;
						else
							return "This module is not present on the network";
					}
				}
			}
		}

		public string Location { get; set; }
		public string NetworkAddress { get; set; }
		public string Channel { get; set; }
		public bool Configured
		{
			get { return configured; }
			set
			{
				configured = value;
			}
		}

		public virtual bool NetworkRequiresChannel
		{
			get { return false; }
		}

		// We override this in derived classes to add or adjust anything to the display name...
		public virtual string DisplayName
		{
			get
			{
				string name;
				// For example address "3", channel "A" and ModName "IO" give "3A: IO".
				if (String.IsNullOrEmpty(NetworkAddress))
					name = ModName;
				else if (String.IsNullOrEmpty(Channel))
					name = NetworkAddress + ": " + ModName;
				else
					name = NetworkAddress + Channel + ": " + ModName;

				if (Configured)
				{
					if (String.IsNullOrEmpty(ConfiguredName))
						return name + " - " + Location;
					else
						return name + " - " + ConfiguredName;
				}
				else
					return name;
			}

			// Stubbed out a setter so that the UI doesn't complain about the lack of a setter when
			// we bind the property to UI elements...
			set
			{
				// Let the UI know that the object's display name has changed...
				OnPropertyChanged("DisplayName");
			}
		}

		public bool IsAncestor(HWObject device)
		{
			if (parent == null)
				return false;

			if (parent == device)
				return true;

			return parent.IsAncestor(device);
		}

		public string PhysicalDevicePath
		{
			get
			{
				if (parent == null)
					return "\\" + Location;
				else
					return parent.DevicePath + "\\" + Location;
			}
		}

		public string DevicePath
		{
			get
			{
				if (parent == null)
				{
					if (String.IsNullOrEmpty(Name))
						return "\\" + Location;
					else
						return "\\" + Name;
				}
				else
				{
					if (String.IsNullOrEmpty(Name))
						return parent.DevicePath + "\\" + Location;
					else
						return parent.DevicePath + "\\" + Name;
				}
			}
		}

		public virtual ObsConfigObjCollection<DevInst> UIDevices
		{
			get { return devInsts; }
		}

		public ObsConfigObjCollection<DevInst> DevInsts
		{
			get { return devInsts; }
			set { devInsts = value; }
		}

		public ObsConfigObjCollection<DevInst> EnumDevices
		{
			get { return m_enumDevices; }
		}

		protected ObsConfigObjCollection<DevInst> devInsts = new ObsConfigObjCollection<DevInst>();
		private ObsConfigObjCollection<DevInst> m_enumDevices = new ObsConfigObjCollection<DevInst>();

		public HWObject(HWObject parent)
		{
			this.parent = parent;
		}

		public HWObject(HWObject parent, string name)
			: base(name)
		{
			this.parent = parent;
		}

		public virtual void GetNetworkSettingsFromParent(HWObject parent)
		{ }

		// Check if name is unique in the config...
		public virtual bool IsDeviceNameUnique(string name)
		{
			// Checks this node and then recurses through every descendant.
			if (ConfiguredName == name)
				return false;

			for (int i = 0; i < devInsts.Count; i++)
			{
				if (!devInsts[i].IsDeviceNameUnique(name))
					return false;
			}

			return true;
		}

		// Checks if the name is unique in the same subnet...
		public virtual bool IsDeviceNameUniqueOnSubnet(DevInst refDevice, string name)
		{
			for (int i = 0; i < devInsts.Count; i++)
			{
				if (devInsts[i].Name == name && devInsts[i] != refDevice)
					return false;
			}

			return true;
		}

		// Checks if the same address is used on the same subnet...
		// The refAddress should be the address of the device that we are comparing to...
		public bool IsAddressUniqueOnSubnet(DevInst refDevice, string address, string channel)
		{
			if (String.IsNullOrEmpty(channel))
			{
				for (int i = 0; i < devInsts.Count; i++)
				{
					if (devInsts[i].NetworkAddress == address && devInsts[i] != refDevice)
						return false;
				}
			}
			else
			{
				for (int i = 0; i < devInsts.Count; i++)
				{
					// Address and channel are compared as one joined string, e.g. "1"+"2" and
					// "12"+"" both give "12".
					if (devInsts[i].NetworkAddress + devInsts[i].Channel == address + channel && devInsts[i] != refDevice)
						return false;
				}
			}

			return true;
		}

		public DevInst GetEnumDevice(string networkAddress)
		{
			for (int i = 0; i < EnumDevices.Count; i++)
			{
				if (EnumDevices[i].NetworkAddress == networkAddress)
					return EnumDevices[i];
			}

			return null;
		}

		public DevInst GetConfiguredDevice(string networkAddress)
		{
			for (int i = 0; i < DevInsts.Count; i++)
			{
				if (DevInsts[i].NetworkAddress == networkAddress)
					return DevInsts[i];
			}

			return null;
		}

		// Returns a device using an address.
		public virtual DevInst GetUIDeviceUsingAddress(DevInst newDev)
		{
			if (newDev is SELLELIN.valreNo.EditModel.HWModel.SerialPort)
				return null;

			string strAddr = newDev.NetworkAddress;
			string channel = newDev.Channel;
			if (!String.IsNullOrEmpty(channel))
			{
				for (int i = 0; i < UIDevices.Count; i++)
				{
					if (UIDevices[i].NetworkAddress + UIDevices[i].Channel == strAddr + channel)
						return UIDevices[i];
				}
			}
			else
			{
				for (int i = 0; i < UIDevices.Count; i++)
				{
					if (UIDevices[i].NetworkAddress == strAddr)
						return UIDevices[i];
				}
			}

			return null;
		}

		public virtual void InsertUIDevice(UIConfig config, DevInst newDevInst)
		{
			if (newDevInst is SELLELIN.valreNo.EditModel.HWModel.SerialPort)
			{
				config.InsertSerialPort(newDevInst);
				return;
			}

			// If there is no existing element then add this to the collection:
			bool bDone = false;
			for (int i = 0; i < UIDevices.Count; i++)
			{
				// Entries without an address are skipped, so they never decide where a new device
				// goes.
				if (String.IsNullOrEmpty(UIDevices[i].NetworkAddress))
					continue;

				// UIDevices stays sorted by address; the new device goes before the first larger
				// address.
				if (CompareAddresses(newDevInst.NetworkAddress, newDevInst.Channel, UIDevices[i].NetworkAddress, UIDevices[i].Channel) < 0)
				{
					bDone = true;
					UIDevices.Insert(i, newDevInst);
					break;
				}
			}

			// Insert the end of rack marker if necessary...
			if (!bDone)
			{
				// Only an appended device at or beyond the rack size gets an end marker placed
				// before it, and only one marker ever exists. The address must parse as an integer
				// here.
				if (EnumRackSize > 0 && int.Parse(newDevInst.NetworkAddress, CultureInfo.InvariantCulture) >= EnumRackSize)
				{
					bool bHasEndOfRack = false;
					for (int i = 0; i < UIDevices.Count; i++)
					{
						if (UIDevices[i] is SELLELIN.valreNo.EditModel.HWModel.EndOfRack)
						{
							bHasEndOfRack = true;
							break;
						}
					}
					if (!bHasEndOfRack)
						UIDevices.Add(new SELLELIN.valreNo.EditModel.HWModel.EndOfRack());
				}

				UIDevices.Add(newDevInst);
			}
		}

		public void RemoveUIDevice(UIConfig config, string name)
		{
			// We may be removing a serial port. In that case the check for UIDevices.Contains will fail.
			if (UIDevices.Contains(name))
			{
				DevInst devInst = UIDevices[name];

				// The index is taken before removal so the enumerated module can take the same
				// position.
				int index = UIDevices.IndexOf(devInst);
				// Get the module from the enumerated list...
				DevInst enumDevInst = GetEnumDevice(devInst.NetworkAddress);
				UIDevices.RemoveAt(index);

				// Now add the enumerated device in its place for generic display...
				if (enumDevInst != null && index != -1)
				{
					// A clone of the enumerated module is shown so the slot still displays what is
					// physically there.
					DevInst newDevInst = enumDevInst.Clone() as DevInst;
					newDevInst.parent = this;
					UIDevices.Insert(index, newDevInst);
				}

				// Delete end of rack if we no longer have a device at the rack size...
				if (UIDevices.Count > 0 && UIDevices[UIDevices.Count - 1] is SELLELIN.valreNo.EditModel.HWModel.EndOfRack)
					UIDevices.RemoveAt(UIDevices.Count - 1);
			}
			else
				config.RemoveSerialPort(name);
		}

		// -1 = strAddr1 < strAddr2
		// 0 = strAddr1 == strAddr2
		// 1 = strAddr1 > strAddr2
		public static int CompareAddresses(string strAddr1, string strAddr2)
		{
			return CompareAddresses(strAddr1, null, strAddr2, null);
		}

		public static int CompareAddresses(string strAddr1, string channel1, string strAddr2, string channel2)
		{
			int num1;
			if (int.TryParse(strAddr1, NumberStyles.Integer, CultureInfo.InvariantCulture, out num1))
			{
				int num2;
				// A numeric address against a non-numeric one falls back to ordinal string
				// comparison.
				if (!int.TryParse(strAddr2, NumberStyles.Integer, CultureInfo.InvariantCulture, out num2))
					return String.Compare(strAddr1, strAddr2);
				if (num1 < num2)
					return -1;
				if (num1 > num2)
					return 1;

				// Channels only break ties when both are present; otherwise equal addresses
				// compare as 0.
				if (!String.IsNullOrEmpty(channel1) && !String.IsNullOrEmpty(channel2))
					return String.Compare(channel1, channel2);
				else
					return 0;
			}
			// Two null addresses compare as -1, not 0.
			if ((strAddr1 == null) && (strAddr2 == null))
				return -1;
			return String.Compare(strAddr1, strAddr2);
		}

		public virtual DevInst CreateAndUpdateDevice(HWObject parent, AsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
		{
			return null;
		}

		//return the lowest network address of the current network.
		public virtual int GetLowestNetworkAddressValue()
		{
			return 0;
		}

		//return the highest network address of the current network.
		public virtual int GetHighestNetworkAddressValue()
		{
			return 99;
		}

		public string GetHighestNetworkAddress()
		{
			// Needs at least one configured device, because an empty collection throws.
			DevInst temp = devInsts[0];
			string highestAddr = devInsts[0].NetworkAddress;
			for (int i = 1; i < devInsts.Count; i++)
			{
				if (CompareAddresses(devInsts[i].NetworkAddress, devInsts[i].Channel, temp.NetworkAddress, temp.Channel) > 0)
				{
					temp = devInsts[i];
					highestAddr = temp.NetworkAddress;
				}
			}
			return highestAddr;
		}

		public virtual DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			return null;
		}

		public virtual ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
		{
			return new ModuleInfo[0];
		}

		public virtual bool SupportsEvents()
		{
			return (DriverName == "CLXBP" || DriverName == "CLXEIP");
		}

		public bool NetworkConflict(HWObject hwObj)
		{
			foreach (DevInst di in DevInsts)
			{
				if (di.NetworkAddress == hwObj.NetworkAddress)
					return true;
			}
			return false;
		}
	}
}
