/*
 * Models one device in a tree of drivers, bridges and controllers, where the ModuleFamily value
 * decides most behaviour: which children it may hold, which address kind and range children use
 * (slot, IP, node or station), which UI schema it gets, and whether it counts as a bridge or a
 * CPU. Instances come from the field-by-field constructors, from a ModuleInfo menu entry offered
 * by a parent's GetSubModuleInfo, or from an XML element; the ModuleInfo and XML paths finish in
 * CommonInit, and SetAttrs writes the XML form back. UpdateDevices drives an asynchronous chain of
 * lock, enumerate, download and unlock through dispatcher callbacks, guarded by
 * bDeviceUpdateInProgress, which merges enumerated hardware with the configured children.
 * CheckDeviceStatus runs a separate status query that only sets the hardware mismatch flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.HWModel;
using log4net;
using System.Xml;
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class CLXBPDevInst : DevInst
	{
		/// <summary>
		/// Chooses the behaviour of nearly every member below; it is persisted as a hex string in
		/// the "ModuleFamily" attribute and parsed back with NumberStyles.HexNumber.
		/// </summary>
		public EModuleFamily ModuleFamily { get; set; }
		/// <summary>
		/// VendorID and SerialNo are hex text, parsed by GetDeviceFromSerialNumberAndVendorID;
		/// these identity strings are written to XML only when non-empty and read back as "" when
		/// absent.
		/// </summary>
		public string VendorID { get; set; }
		public string DeviceType { get; set; }
		public string ProductCode { get; set; }
		public string MajorRev { get; set; }
		public string MinorRev { get; set; }
		public string SerialNo { get; set; }

		public override bool CanEnumTags
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Tags move only between CPU families that share a tag model: any two of LogixCPU,
		/// CompactLogixCPU and FlexLogixCPU, or PLC5CPU to PLC5CPU, or SLC500CPU to SLC500CPU. For
		/// example CompactLogixCPU to FlexLogixCPU gives true, while SLC500CPU to MicroLogixCPU,
		/// any MicroLogix source, or a target that is not a CLXBPDevInst gives false.
		/// </summary>
		public override bool CanTransferTagsTo(DevInst targetDev)
		{
			CLXBPDevInst targetClx = targetDev as CLXBPDevInst;
			if (targetClx != null)
			{
				switch (this.ModuleFamily)
				{
					case EModuleFamily.LogixCPU:
					case EModuleFamily.CompactLogixCPU:
					case EModuleFamily.FlexLogixCPU:
						if (targetClx.ModuleFamily == EModuleFamily.LogixCPU ||
							targetClx.ModuleFamily == EModuleFamily.CompactLogixCPU ||
							targetClx.ModuleFamily == EModuleFamily.FlexLogixCPU)
						{
							return true;
						}
						break;
					case EModuleFamily.PLC5CPU:
						if (targetClx.ModuleFamily == EModuleFamily.PLC5CPU)
						{
							return true;
						}
						break;
					case EModuleFamily.SLC500CPU:
						if (targetClx.ModuleFamily == EModuleFamily.SLC500CPU)
						{
							return true;
						}
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// True only when the direct parent is a DrvInst whose Name is exactly "CLXEIP"; the string
		/// comparison is case-sensitive, and a device nested under a bridge gives false.
		/// </summary>
		public override bool IsRootEIPModule()
		{
			if (this.parent != null && this.parent is DrvInst && this.parent.Name == "CLXEIP")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The checks run in priority order, so the first match wins: a nonConfigurableModule
		/// always shows nonConfigurable, an unconfigured device shows notConfigured even if
		/// mismatched, and a configured device that is both mismatched and enumerating shows
		/// hwMismatch.
		/// </summary>
		public override DevInst.DisplayType DisplayStatus
		{
			get
			{
				if (this.ModuleFamily == EModuleFamily.nonConfigurableModule)
				{
					return DevInst.DisplayType.nonConfigurable;
				}
				if (!this.Configured)
				{
					return DevInst.DisplayType.notConfigured;
				}
				if (this.bHWMismatch)
				{
					return DevInst.DisplayType.hwMismatch;
				}
				if (this.IsEnumerating)
				{
					return DevInst.DisplayType.enumerating;
				}
				return DevInst.DisplayType.configured;
			}
			// The setter ignores the assigned value; assigning anything only raises
			// PropertyChanged so that bindings re-read the computed getter.
			set
			{
				OnPropertyChanged("DisplayStatus");
			}
		}

		/// <summary>
		/// Only the slot DHRIO and DH485 bridges qualify, matching GetNetworkSettingsFromParent,
		/// which gives children of exactly these two parents the Channel "A".
		/// </summary>
		public override bool NetworkRequiresChannel
		{
			get
			{
				switch (this.ModuleFamily)
				{
					case EModuleFamily.LogixSlotDHRIOBridge:
					case EModuleFamily.LogixSlotDH485Bridge:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Only the four Remote bridge families qualify; UpdateDevices uses this to choose between
		/// a live enumeration and rebuilding children from the configured bridge.
		/// </summary>
		public override bool IsEnumerableNetwork
		{
			get
			{
				switch (this.ModuleFamily)
				{
					case EModuleFamily.LogixRemoteEthernetBridge:
					case EModuleFamily.LogixRemoteDHRIOBridge:
					case EModuleFamily.LogixRemoteDH485Bridge:
					case EModuleFamily.LogixRemoteControlNetBridge:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Leaves ModuleFamily at its default of 0, which is nonConfigurableModule, and does not
		/// run CommonInit, so IsBridge and IsCPU are not set here.
		/// </summary>
		public CLXBPDevInst(HWObject parent, string name) : base(parent, name)
		{
		}
		/// <summary>
		/// Copies every value as given; no parsing, no Location calculation and no CommonInit
		/// happen in this constructor.
		/// </summary>
		public CLXBPDevInst(HWObject parent, string name, int slot, string ipAddr, int node, string channel,
							EModuleFamily moduleFamily, string modName, string rspToMs, string vendorId, string deviceType, string productCode,
							string majorRev, string minorRev, string serialNo) : base(parent, name)
		{
			this.Slot = slot;
			this.IPAddr = ipAddr;
			this.Node = node;
			this.Channel = channel;
			this.ModuleFamily = moduleFamily;
			this.ModName = modName;
			this.RspToMs = rspToMs;
			this.VendorID = vendorId;
			this.DeviceType = deviceType;
			this.ProductCode = productCode;
			this.MajorRev = majorRev;
			this.MinorRev = minorRev;
			this.SerialNo = serialNo;
		}

		/// <summary>
		/// Builds an unconfigured placeholder from a menu entry of GetSubModuleInfo. The parent
		/// field is then taken from moduleInfo.parent rather than from the parent argument, and the
		/// address starts as a single-space IP, slot 0 or node 0 depending on the entry's network
		/// kind.
		/// </summary>
		public CLXBPDevInst(HWObject parent, ModuleInfo moduleInfo) : base(parent)
		{
			this.parent = moduleInfo.parent;
			this.Configured = false;
			this.ModuleFamily = (EModuleFamily)moduleInfo.moduleType;

			this.ModName = moduleInfo.moduleName;
			this.IsIPNetwork = moduleInfo.isIPNetwork;
			this.NetworkAddressPrefix = moduleInfo.networkAddressPrefix;
			this.NetworkAddressText = moduleInfo.networkAddressText;

			// A single space rather than an empty string makes IPAddr count as non-empty, so
			// ModifyNetworkAddress later treats this device as IP-addressed when Slot is -1.
			if (this.IsIPNetwork)
			{
				this.IPAddr = " ";
			}
			else
			{
				if (moduleInfo.isInRack)
				{
					this.Slot = 0;
				}
				else
				{
					this.Node = 0;
				}
			}

			// A non-empty Channel is appended with no separator, so prefix "Node.", address "5"
			// and channel "A" give "Node.5A"; without a channel, "Slot." and "3" give "Slot.3".
			// The same Location then becomes the initial Name.
			if (String.IsNullOrEmpty(this.Channel))
			{
				this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
			}
			else
			{
				this.Location = this.NetworkAddressPrefix + this.NetworkAddress + this.Channel;
			}
			this.Name = this.Location;

			this.CommonInit();
		}

		/// <summary>
		/// Devices read from a file are marked Configured and keep their loaded Name as
		/// ConfiguredName, which lets GetNetworkSettingsFromParent tell a user-chosen name from an
		/// automatic one.
		/// </summary>
		public CLXBPDevInst(XmlElement elem, ConfigObjectFactory factory) : base(elem, factory)
		{
			this.Configured = true;
			this.ConfiguredName = this.Name;

			string temp = elem.GetAttribute("ModuleFamily");
			string bridgeHomeNode = elem.GetAttribute("Home");
			this.BridgeHome = false;
			// A non-empty Home attribute wins over any ModuleFamily attribute and forces
			// nonConfigurableModule; a missing ModuleFamily does the same. Otherwise the text is
			// hex, so "81" parses to 0x81, LogixRemoteEthernetBridge; malformed text makes
			// Int32.Parse throw FormatException, and a number not in the enum is cast without
			// error.
			if (!String.IsNullOrEmpty(bridgeHomeNode))
			{
				this.BridgeHome = true;
				this.ModuleFamily = EModuleFamily.nonConfigurableModule;
			}
			else if (String.IsNullOrEmpty(temp))
			{
				this.ModuleFamily = EModuleFamily.nonConfigurableModule;
			}
			else
			{
				this.ModuleFamily = (EModuleFamily)Int32.Parse(temp, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}

			// XmlElement.GetAttribute returns an empty string for a missing attribute, so absent
			// fields become "" rather than null.
			this.ModName = elem.GetAttribute("ModName");
			this.VendorID = elem.GetAttribute("VendorID");
			this.DeviceType = elem.GetAttribute("DeviceType");
			this.ProductCode = elem.GetAttribute("ProductCode");
			this.MajorRev = elem.GetAttribute("MajorRev");
			this.MinorRev = elem.GetAttribute("MinorRev");
			this.SerialNo = elem.GetAttribute("SerialNo");
			this.ExName = elem.GetAttribute("ExName");

			if ((this.ModuleFamily == EModuleFamily.LogixCPU) ||
				(this.ModuleFamily == EModuleFamily.CompactLogixCPU) ||
				(this.ModuleFamily == EModuleFamily.FlexLogixCPU))
			{
				// go through each tag, and remove any routing information
				foreach (TagInst tag in this.TagInsts)
				{
					if (tag.RegName != null)
					{
						// Only the last comma and the last colon are compared: "a:b,c" has its
						// comma at index 3 after the colon at index 1 and is cleared to "", while
						// "a,b:c" is kept.
						int commaIndex = tag.RegName.LastIndexOf(',');
						int colonIndex = tag.RegName.LastIndexOf(':');
						if (commaIndex != -1 && colonIndex != -1 && commaIndex > colonIndex)
						{
							// it is a CLX with routing info, which is not valid
							tag.RegName = "";
						}
					}
				}
			}

			// Must run after ModuleFamily is set, because CommonInit switches on it.
			this.CommonInit();
		}

		/// <summary>
		/// Base attributes are written first; ToString("X") gives uppercase hex, so
		/// LogixRemoteDH485Bridge (0x87) is stored as "87" and parses back to the same member in
		/// the XML constructor.
		/// </summary>
		protected override void SetAttrs(XmlElement elem)
		{
			base.SetAttrs(elem);

			elem.SetAttribute("Type", "CLX");
			// save as a hex value for backwards compatibility with original files
			elem.SetAttribute("ModuleFamily", ((int)this.ModuleFamily).ToString("X"));
			elem.SetAttribute("ModName", this.ModName);
			// Empty optional fields are omitted rather than written as empty attributes; on load
			// they come back as "" either way.
			if (!String.IsNullOrEmpty(this.VendorID))
			{
				elem.SetAttribute("VendorID", this.VendorID);
			}
			if (!String.IsNullOrEmpty(this.DeviceType))
			{
				elem.SetAttribute("DeviceType", this.DeviceType);
			}
			if (!String.IsNullOrEmpty(this.ProductCode))
			{
				elem.SetAttribute("ProductCode", this.ProductCode);
			}
			if (!String.IsNullOrEmpty(this.MajorRev))
			{
				elem.SetAttribute("MajorRev", this.MajorRev);
			}
			if (!String.IsNullOrEmpty(this.MinorRev))
			{
				elem.SetAttribute("MinorRev", this.MinorRev);
			}
			if (!String.IsNullOrEmpty(this.SerialNo))
			{
				elem.SetAttribute("SerialNo", this.SerialNo);
			}
			if (!String.IsNullOrEmpty(this.ExName))
			{
				elem.SetAttribute("ExName", this.ExName);
			}
		}

		/// <summary>
		/// Sets the IsBridge/IsCPU pair that CreateAndUpdateDevice uses to choose between
		/// UpdateDevices and SetupDevice. Families not listed (nonConfigurableModule,
		/// LogixRemoteEthernetIO, LogixRemoteSerialIO) leave both flags untouched, and GetLocation
		/// runs last in every case.
		/// </summary>
		private void CommonInit()
		{
			switch (ModuleFamily)
			{
				case EModuleFamily.LogixSlotEthernetBridge:
				case EModuleFamily.LogixSlotDHRIOBridge:
				case EModuleFamily.LogixSlotDH485Bridge:
				case EModuleFamily.LogixSlotControlNetBridge:
				case EModuleFamily.LogixRemoteEthernetBridge:
				case EModuleFamily.LogixRemoteDHRIOBridge:
				case EModuleFamily.LogixRemoteDH485Bridge:
				case EModuleFamily.LogixRemoteControlNetBridge:
					this.IsBridge = true;
					this.IsCPU = false;
					break;

				case EModuleFamily.LogixCPU:
				case EModuleFamily.PLC5CPU:
				case EModuleFamily.SLC500CPU:
				case EModuleFamily.CompactLogixCPU:
				case EModuleFamily.FlexLogixCPU:
				case EModuleFamily.MicroLogixCPU:
				case EModuleFamily.MicroLogix1400CPU:
					this.IsBridge = false;
					this.IsCPU = true;
					break;
			}

			this.GetLocation();
		}

		/// <summary>
		/// Any family that is not a CPU, including nonConfigurableModule, gets "Bridge"; both
		/// MicroLogix families share "MicroLogix".
		/// </summary>
		public override string GetDefaultNamePrefix()
		{
			switch (ModuleFamily)
			{
				case EModuleFamily.LogixCPU:
					return "Logix";
				case EModuleFamily.PLC5CPU:
					return "PLC5";
				case EModuleFamily.SLC500CPU:
					return "SLC500";
				case EModuleFamily.CompactLogixCPU:
					return "CompactLogix";
				case EModuleFamily.FlexLogixCPU:
					return "FlexLogix";
				case EModuleFamily.MicroLogixCPU:
				case EModuleFamily.MicroLogix1400CPU:
					return "MicroLogix";
				default:
					return "Bridge";
			}
		}

		/// <summary>
		/// Precondition: devInst must be a CLXBPDevInst, since the result of the as-cast is used
		/// without a check. Only the family, module name and identity strings are copied on top of
		/// what the base copies.
		/// </summary>
		public override void CopySettings(DevInst devInst)
		{
			base.CopySettings(devInst);
			CLXBPDevInst slcDevice = devInst as CLXBPDevInst;
			this.ModuleFamily = slcDevice.ModuleFamily;
			this.ModName = slcDevice.ModName;
			this.VendorID = slcDevice.VendorID;
			this.DeviceType = slcDevice.DeviceType;
			this.ProductCode = slcDevice.ProductCode;
			this.MajorRev = slcDevice.MajorRev;
			this.MinorRev = slcDevice.MinorRev;
			this.SerialNo = slcDevice.SerialNo;
		}

		/// <summary>
		/// MemberwiseClone first shares every field with the source; the three collections are then
		/// replaced with new ones holding clones, so edits to the copy's lists do not reach the
		/// source. Each child is copied by its own Clone, so the whole subtree is duplicated, and
		/// only child devices are re-pointed to the new parent.
		/// </summary>
		public override object Clone()
		{
			// Use MemberwiseClone to make a shallow copy to start, then make 
			// deep copies of the lists.
			DevInst newDevinst = this.MemberwiseClone() as DevInst;
	
			newDevinst.DevInsts = new ObsConfigObjCollection<DevInst>();
			for (int i = 0; i < this.devInsts.Count; i++)
			{
				DevInst dev = this.devInsts[i].Clone() as DevInst;
				dev.parent = newDevinst;
				newDevinst.DevInsts.Add(dev);
			}

			newDevinst.TagInsts = new ObsConfigObjCollection<TagInst>();
			for (int i = 0; i < this.TagInsts.Count; i++)
			{
				TagInst tag = this.TagInsts[i].Clone() as TagInst;
				newDevinst.TagInsts.Add(tag);
			}

			newDevinst.StructDefs = new ObsConfigObjCollection<StructDef>();
			for (int i = 0; i < this.StructDefs.Count; i++)
			{
				StructDef structDef = this.StructDefs[i].Clone() as StructDef;
				newDevinst.StructDefs.Add(structDef);
			}

			return newDevinst;
		}
		
		/// <summary>
		/// Produces the live-view copy of this device under a new parent. A mismatch flag already
		/// set on the source stays set, because hwMismatch is only applied when the source flag is
		/// false.
		/// </summary>
		public override DevInst CreateAndUpdateDevice(HWObject parent, AsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
		{
			CLXBPDevInst newDev = MemberwiseClone() as CLXBPDevInst;
			
			newDev.parent = parent;
			if (!newDev.bHWMismatch)
			{
				newDev.bHWMismatch = hwMismatch;
			}

			// device updating, ensure the update in progress setting is false and reset devinsts since we are re-creating them
			newDev.bDeviceUpdateInProgress = false;
			newDev.devInsts = new ObsConfigObjCollection<DevInst>();

			// Bridges rebuild their children through UpdateDevices and CPUs go through
			// SetupDevice; a family with neither flag is returned with an empty child list.
			if (newDev.IsBridge)
			{
				newDev.UpdateDevices(commInterfaceInfo);
			}
			else if (newDev.IsCPU)
			{
				newDev.SetupDevice(commInterfaceInfo);
			}
			
			return newDev;
		}

		public override void ResolveReferences(Config config)
		{
			base.ResolveReferences(config);
		}

		/// <summary>
		/// Writes an edited NetworkAddress back into the field in use, picked in a fixed order:
		/// Slot if it is not -1, else IPAddr if non-empty, else Node if it is not -1. For example
		/// Slot 2 with NetworkAddress "5" becomes Slot 5 and Location "Slot.5". Slot and Node use
		/// int.Parse, so non-numeric text throws FormatException. GetNetworkSettingsFromParent sets
		/// the unused fields to -1 or "", which keeps this selection on the right field.
		/// </summary>
		public override bool ModifyNetworkAddress()
		{
			if (this.Slot != -1)
			{
				this.Slot = int.Parse(this.NetworkAddress, CultureInfo.InvariantCulture);
			}
			else if (!String.IsNullOrEmpty(this.IPAddr))
			{
				this.IPAddr = this.NetworkAddress;
			}
			else if (this.Node != -1)
			{
				this.Node = int.Parse(this.NetworkAddress, CultureInfo.InvariantCulture);
			}

			if (String.IsNullOrEmpty(this.Channel))
			{
				this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
			}
			else
			{
				this.Location = this.NetworkAddressPrefix + this.NetworkAddress + this.Channel;
			}

			return true;
		}

		/// <summary>
		/// The new module's parent field comes from moduleInfo.parent in the ModuleInfo
		/// constructor, not from the this argument.
		/// </summary>
		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			return new CLXBPDevInst(this, moduleInfo);
		}

		/// <summary>
		/// Returns the child types a user may add under this device, with addressing details per
		/// entry. When SystemLimits.Instance.ControlCompactLogixOnly is set, the shorter list from
		/// GetLimitedSubModuleInfo is returned instead. In every branch the array length must equal
		/// the number of entries filled in; a length too small throws IndexOutOfRangeException, and
		/// one too large leaves an entry with a default moduleType and no name.
		/// </summary>
		public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
		{
			if (SystemLimits.Instance.ControlCompactLogixOnly)
			{
				return GetLimitedSubModuleInfo(licenseActivation);
			}

			ModuleInfo[] moduleInfo;
			int totalModules = 0;
			switch (this.ModuleFamily)
			{
				case EModuleFamily.LogixSlotEthernetBridge:

					// Licensed gives 7 entries, the remote Ethernet bridge plus six CPUs;
					// unlicensed gives the six CPUs only.
					if (licenseActivation.IsControlLogixLicensed())
					{
						totalModules = 7;
					}
					else
					{
						totalModules = 6;
					}
					// The loop first creates every entry with the fields shared by all children of
					// this parent, and the family-specific type and name are written afterwards.
					moduleInfo = new ModuleInfo[totalModules];

					for (int i = 0; i < totalModules; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = true;
						moduleInfo[i].isInRack = false;
						moduleInfo[i].networkAddressPrefix = "IP.";
						moduleInfo[i].networkAddressText = "IP Address";
					}

					// listPosition starts at 1 when the licensed bridge takes index 0, so licensed
					// CPUs fill indexes 1 to 6 and unlicensed ones 0 to 5.
					int listPosition = 0;

					if (licenseActivation.IsControlLogixLicensed())
					{
						moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixRemoteEthernetBridge;
						moduleInfo[listPosition].moduleName = "Logix EtherNet/IP Bridge";
						listPosition = listPosition + 1;
					}

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.PLC5CPU;
					moduleInfo[listPosition].moduleName = "PLC-5";
					listPosition = listPosition + 1;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.SLC500CPU;
					moduleInfo[listPosition].moduleName = "SLC 500";
					listPosition = listPosition + 1;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.CompactLogixCPU;
					moduleInfo[listPosition].moduleName = "CompactLogix";
					listPosition = listPosition + 1;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.FlexLogixCPU;
					moduleInfo[listPosition].moduleName = "FlexLogix";
					listPosition = listPosition + 1;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.MicroLogixCPU;
					moduleInfo[listPosition].moduleName = "MicroLogix 1100/1500";
					listPosition = listPosition + 1;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.MicroLogix1400CPU;
					moduleInfo[listPosition].moduleName = "MicroLogix 1400";
					break;

				case EModuleFamily.LogixRemoteEthernetBridge:
				case EModuleFamily.LogixRemoteDHRIOBridge:
				case EModuleFamily.LogixRemoteDH485Bridge:
				case EModuleFamily.LogixRemoteControlNetBridge:

					// Children of a remote bridge sit in its rack and are addressed by slot.
					// Licensed gives 5 entries (slot Ethernet bridge, DHRIO, DH485, ControlNet,
					// ControlLogix CPU); unlicensed gives 3 (DHRIO, DH485, ControlNet).
					if (licenseActivation.IsControlLogixLicensed())
					{
						totalModules = 5;
					}
					else
					{
						totalModules = 3;
					}
					moduleInfo = new ModuleInfo[totalModules];

					for (int i = 0; i < totalModules; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = false;
						moduleInfo[i].isInRack = true;
						moduleInfo[i].networkAddressPrefix = "Slot.";
						moduleInfo[i].networkAddressText = "Slot Number";
					}

					listPosition = 0;

					if (licenseActivation.IsControlLogixLicensed())
					{
						moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixSlotEthernetBridge;
						moduleInfo[listPosition].moduleName = "Logix EtherNet/IP Bridge";
						listPosition = listPosition + 1;
					}

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixSlotDHRIOBridge;
					moduleInfo[listPosition].moduleName = "Logix DHRIO Bridge";
					listPosition = listPosition + 1;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixSlotDH485Bridge;
					moduleInfo[listPosition].moduleName = "Logix DH485 Bridge";
					listPosition = listPosition + 1;

					// The ControlNet entry is written without advancing listPosition; the advance
					// happens only inside the licensed block, so licensed fills indexes 0 to 4 and
					// unlicensed 0 to 2.
					moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixSlotControlNetBridge;
					moduleInfo[listPosition].moduleName = "Logix ControlNet Bridge";

					if (licenseActivation.IsControlLogixLicensed())
					{
						listPosition = listPosition + 1;
						moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixCPU;
						moduleInfo[listPosition].moduleName = "ControlLogix";
					}
					break;

				// The DHRIO list does not depend on the license and always has three
				// node-addressed entries.
				case EModuleFamily.LogixSlotDHRIOBridge:

					moduleInfo = new ModuleInfo[3];

					for (int i = 0; i < 3; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = false;
						moduleInfo[i].isInRack = false;
						moduleInfo[i].networkAddressPrefix = "Node.";
						moduleInfo[i].networkAddressText = "Node Number";
					}

					moduleInfo[0].moduleType = (int)EModuleFamily.LogixRemoteDHRIOBridge;
					moduleInfo[0].moduleName = "Logix DHRIO Bridge";

					moduleInfo[1].moduleType = (int)EModuleFamily.PLC5CPU;
					moduleInfo[1].moduleName = "PLC-5";

					moduleInfo[2].moduleType = (int)EModuleFamily.SLC500CPU;
					moduleInfo[2].moduleName = "SLC 500";
					break;

				case EModuleFamily.LogixSlotDH485Bridge:

					// Licensed gives 5 entries (remote DH485 bridge, ControlLogix, SLC 500, two
					// MicroLogix); unlicensed gives 4, with SLC 500 moving from index 2 to 1.
					if (licenseActivation.IsControlLogixLicensed())
					{
						totalModules = 5;
					}
					else
					{
						totalModules = 4;
					}
					moduleInfo = new ModuleInfo[totalModules];

					for (int i = 0; i < totalModules; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = false;
						moduleInfo[i].isInRack = false;
						moduleInfo[i].networkAddressPrefix = "Node.";
						moduleInfo[i].networkAddressText = "Node Number";
					}

					listPosition = 0;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixRemoteDH485Bridge;
					moduleInfo[listPosition].moduleName = "Logix DH485 Bridge";

					if (licenseActivation.IsControlLogixLicensed())
					{
						listPosition = listPosition + 1;
						moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixCPU;
						moduleInfo[listPosition].moduleName = "ControlLogix";
					}

					listPosition = listPosition + 1;
					moduleInfo[listPosition].moduleType = (int)EModuleFamily.SLC500CPU;
					moduleInfo[listPosition].moduleName = "SLC 500";

					listPosition = listPosition + 1;
					moduleInfo[listPosition].moduleType = (int)EModuleFamily.MicroLogixCPU;
					moduleInfo[listPosition].moduleName = "MicroLogix 1100/1500";

					listPosition = listPosition + 1;
					moduleInfo[listPosition].moduleType = (int)EModuleFamily.MicroLogix1400CPU;
					moduleInfo[listPosition].moduleName = "MicroLogix 1400";
					break;

				// The ControlNet list does not depend on the license and always has four
				// station-addressed entries.
				case EModuleFamily.LogixSlotControlNetBridge:

					moduleInfo = new ModuleInfo[4];

					for (int i = 0; i < 4; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = false;
						moduleInfo[i].isInRack = false;
						moduleInfo[i].networkAddressPrefix = "Station.";
						moduleInfo[i].networkAddressText = "Station Number";
					}

					moduleInfo[0].moduleType = (int)EModuleFamily.LogixRemoteControlNetBridge;
					moduleInfo[0].moduleName = "Logix ControlNet Bridge";

					moduleInfo[1].moduleType = (int)EModuleFamily.PLC5CPU;
					moduleInfo[1].moduleName = "PLC-5";

					moduleInfo[2].moduleType = (int)EModuleFamily.CompactLogixCPU;
					moduleInfo[2].moduleName = "CompactLogix";

					moduleInfo[3].moduleType = (int)EModuleFamily.FlexLogixCPU;
					moduleInfo[3].moduleName = "FlexLogix";
					break;

				// An empty array rather than null, so callers can iterate the result of any
				// family, CPUs included.
				default:
					moduleInfo = new ModuleInfo[0];
					break;
			}
			return moduleInfo;
		}

		/// <summary>
		/// Same layout as GetSubModuleInfo with shorter lists that keep only the CompactLogix CPU
		/// and the Logix bridges. LogixSlotDHRIOBridge has no case here, so in this mode it falls
		/// to default and offers no children, and the remote-bridge list leaves out the DHRIO
		/// bridge.
		/// </summary>
		public ModuleInfo[] GetLimitedSubModuleInfo(LicenseActivation licenseActivation)
		{
			int totalModules = 0;
			ModuleInfo[] moduleInfo;
			switch (this.ModuleFamily)
			{
				case EModuleFamily.LogixSlotEthernetBridge:

					if (licenseActivation.IsControlLogixLicensed())
					{
						// listPosition is still used below so that CompactLogix lands at index 1
						// when licensed and index 0 otherwise.
						totalModules = 2; // Logix Ethernet Bridge and CompactLogix
					}
					else
					{
						totalModules = 1; // CompactLogix
					}
					moduleInfo = new ModuleInfo[totalModules];

					for (int i = 0; i < totalModules; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = true;
						moduleInfo[i].isInRack = false;
						moduleInfo[i].networkAddressPrefix = "IP.";
						moduleInfo[i].networkAddressText = "IP Address";
					}

					int listPosition = 0;

					if (licenseActivation.IsControlLogixLicensed())
					{
						moduleInfo[0].moduleType = (int)EModuleFamily.LogixRemoteEthernetBridge;
						moduleInfo[0].moduleName = "Logix EtherNet/IP Bridge";
						listPosition = listPosition + 1;
					}

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.CompactLogixCPU;
					moduleInfo[listPosition].moduleName = "CompactLogix";
					break;

				case EModuleFamily.LogixRemoteEthernetBridge:
				case EModuleFamily.LogixRemoteDHRIOBridge:
				case EModuleFamily.LogixRemoteDH485Bridge:
				case EModuleFamily.LogixRemoteControlNetBridge:

					if (licenseActivation.IsControlLogixLicensed())
					{
						// Licensed fills indexes 0 to 3; unlicensed fills 0 and 1 with the DH485
						// and ControlNet bridges.
						totalModules = 4; // Logix Enet Bridge, DH485, ControlNet, ControlLogix
					}
					else
					{
						totalModules = 2; // DH485 and ControlNet Bridge
					}
					moduleInfo = new ModuleInfo[totalModules];

					for (int i = 0; i < totalModules; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = false;
						moduleInfo[i].isInRack = true;
						moduleInfo[i].networkAddressPrefix = "Slot.";
						moduleInfo[i].networkAddressText = "Slot Number";
					}

					listPosition = 0;

					if (licenseActivation.IsControlLogixLicensed())
					{
						moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixSlotEthernetBridge;
						moduleInfo[listPosition].moduleName = "Logix EtherNet/IP Bridge";
						listPosition = listPosition + 1;
					}

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixSlotDH485Bridge;
					moduleInfo[listPosition].moduleName = "Logix DH485 Bridge";
					listPosition = listPosition + 1;

					moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixSlotControlNetBridge;
					moduleInfo[listPosition].moduleName = "Logix ControlNet Bridge";

					if (licenseActivation.IsControlLogixLicensed())
					{
						listPosition = listPosition + 1;
						moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixCPU;
						moduleInfo[listPosition].moduleName = "ControlLogix";
					}
					break;

				case EModuleFamily.LogixSlotDH485Bridge:

					if (licenseActivation.IsControlLogixLicensed())
					{
						totalModules = 2; // DH485 Bridge and ControlLogix
					}
					else
					{
						totalModules = 1; // DH485 Bridge
					}
					moduleInfo = new ModuleInfo[totalModules];

					for (int i = 0; i < totalModules; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = false;
						moduleInfo[i].isInRack = false;
						moduleInfo[i].networkAddressPrefix = "Node.";
						moduleInfo[i].networkAddressText = "Node Number";
					}

					listPosition = 0;

					// Index 0 is always the remote DH485 bridge; ControlLogix takes index 1 only
					// when licensed, matching the length of 2 or 1 chosen above.
					moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixRemoteDH485Bridge;
					moduleInfo[listPosition].moduleName = "Logix DH485 Bridge";

					if (licenseActivation.IsControlLogixLicensed())
					{
						listPosition = listPosition + 1;
						moduleInfo[listPosition].moduleType = (int)EModuleFamily.LogixCPU;
						moduleInfo[listPosition].moduleName = "ControlLogix";
					}
					break;

				case EModuleFamily.LogixSlotControlNetBridge:

					moduleInfo = new ModuleInfo[2];

					for (int i = 0; i < 2; i++)
					{
						moduleInfo[i] = new ModuleInfo();
						moduleInfo[i].isIPNetwork = false;
						moduleInfo[i].isInRack = false;
						moduleInfo[i].networkAddressPrefix = "Station.";
						moduleInfo[i].networkAddressText = "Station Number";
					}

					moduleInfo[0].moduleType = (int)EModuleFamily.LogixRemoteControlNetBridge;
					moduleInfo[0].moduleName = "Logix ControlNet Bridge";

					moduleInfo[1].moduleType = (int)EModuleFamily.CompactLogixCPU;
					moduleInfo[1].moduleName = "CompactLogix";
					break;

				default:
					moduleInfo = new ModuleInfo[0];
					break;
			}
			return moduleInfo;
		}

		/// <summary>
		/// Recomputes this device's address after it is placed under newParent. The current address
		/// is kept when it still fits the parent's network; otherwise the next free value after the
		/// parent's highest address is used. Name and ConfiguredName follow the new Location only
		/// while the name was never changed from the old Location.
		/// </summary>
		public override void GetNetworkSettingsFromParent(HWObject newParent)
		{
			bool nameFirstTime = false;

			// pick a default name
			if (String.IsNullOrEmpty(this.ConfiguredName) || this.ConfiguredName == this.Location)
			{
				nameFirstTime = true;
			}

			CLXBPDevInst bmDevInst = newParent as CLXBPDevInst; // bm stands for bridge or module

			// A parent that is not a CLXBPDevInst is treated as a rack: the slot is one more than
			// the value returned by GetHighestNetworkAddress, so "4" gives "5", or "0" when the
			// parent has no children. Non-numeric text from that call makes Int32.Parse throw.
			if (bmDevInst == null)
			{
				// we have a rack, so set the slot # since it is in the 1756-A7
				if (newParent.DevInsts.Count == 0)
				{
					this.NetworkAddress = "0";
				}
				else
				{
					string highestNetwork = newParent.GetHighestNetworkAddress();
					this.NetworkAddress = (Int32.Parse(highestNetwork, CultureInfo.InvariantCulture) + 1).ToString();
				}
				this.NetworkAddressPrefix = "Slot.";
				this.NetworkAddressText = "Slot Number";

				// Unused address fields are set to "" and -1 so that ModifyNetworkAddress picks
				// Slot.
				this.IPAddr = "";
				this.Channel = "";
				this.Node = -1;
				this.Slot = int.Parse(this.NetworkAddress, CultureInfo.InvariantCulture);
				this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
				this.IsIPNetwork = false;
			}
			else
			{
				// The parent held when this method is called, which the method does not change;
				// comparing its family with the new parent's family decides whether a node or
				// station address can be kept.
				CLXBPDevInst previousDev = parent as CLXBPDevInst;
				Boolean modulesAreTheSame = false;

				switch (bmDevInst.ModuleFamily)
				{
					case EModuleFamily.LogixRemoteEthernetBridge:
					case EModuleFamily.LogixRemoteDHRIOBridge:
					case EModuleFamily.LogixRemoteDH485Bridge:
					case EModuleFamily.LogixRemoteControlNetBridge:
						// we have a rack, so set the slot # since it is in the 1756-A7
						if (bmDevInst.DevInsts.Count == 0)
						{
							this.NetworkAddress = "0";
						}
						else
						{
							string highestNetwork = bmDevInst.GetHighestNetworkAddress();
							this.NetworkAddress = (Int32.Parse(highestNetwork, CultureInfo.InvariantCulture) + 1).ToString();
						}

						this.NetworkAddressPrefix = "Slot.";
						this.NetworkAddressText = "Slot Number";

						this.IPAddr = "";
						this.Channel = "";
						this.Node = -1;
						this.Slot = int.Parse(this.NetworkAddress, CultureInfo.InvariantCulture);
						this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
						this.IsIPNetwork = false;
						break;

					case EModuleFamily.LogixSlotEthernetBridge:
						// the bridge is on the network, so set the IP address
						if (this.IsIPNetwork)
						{
							if (bmDevInst.IsAddressUniqueOnSubnet(this, this.NetworkAddress, ""))
							{
								// we're done--the address is fine
							}
							else
							{
								// we need a new address
								if (bmDevInst.DevInsts.Count == 0)
								{
									this.NetworkAddress = "0.0.0.0";
								}
								else
								{
									string highestAddress = bmDevInst.GetHighestNetworkAddress();
									string[] ipOctets = highestAddress.Split('.');
									ipOctets[ipOctets.Length - 1] = (Int32.Parse(ipOctets[ipOctets.Length - 1], CultureInfo.InvariantCulture) + 1).ToString();
									this.NetworkAddress = ipOctets[0];
									for (int i = 1; i < ipOctets.Length; i++)
									{
										this.NetworkAddress = this.NetworkAddress + "." + ipOctets[i];
									}
								}
								this.NetworkAddressPrefix = "IP.";
								this.NetworkAddressText = "IP Address";

								this.IPAddr = this.NetworkAddress;
								this.Channel = "";
								this.Node = -1;
								this.Slot = -1;
								this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
								this.IsIPNetwork = true;
							}
						}
						else
						{
							// the subnet has changed, so change the IP address
							if (bmDevInst.DevInsts.Count == 0)
							{
								this.NetworkAddress = "0.0.0.0";
							}
							else
							{
								string highestAddress = bmDevInst.GetHighestNetworkAddress();
								string[] ipOctets = highestAddress.Split('.');
								ipOctets[ipOctets.Length - 1] = (Int32.Parse(ipOctets[ipOctets.Length - 1], CultureInfo.InvariantCulture) + 1).ToString();
								this.NetworkAddress = ipOctets[0];
								for (int i = 1; i < ipOctets.Length; i++)
								{
									this.NetworkAddress = this.NetworkAddress + "." + ipOctets[i];
								}
							}
							this.NetworkAddressPrefix = "IP.";
							this.NetworkAddressText = "IP Address";

							this.IPAddr = this.NetworkAddress;
							this.Channel = "";
							this.Node = -1;
							this.Slot = -1;
							this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
							this.IsIPNetwork = true;
						}
						break;

					// Both slot bridges use node numbers with Channel "A", so the next free node
					// after "5" gives Location "Node.6A". The address is kept only when the
					// previous parent had the same family and the node with its channel is unique
					// on the new subnet.
					case EModuleFamily.LogixSlotDHRIOBridge:
					case EModuleFamily.LogixSlotDH485Bridge:

						if (previousDev != null)
						{
							modulesAreTheSame = (bmDevInst.ModuleFamily == previousDev.ModuleFamily);
						}

						// the network is the same, so the module is the same as before
						if (modulesAreTheSame && bmDevInst.IsAddressUniqueOnSubnet(this, this.NetworkAddress, this.Channel))
						{
							// we're done--the address is fine
						}
						else
						{
							// the network is brand new, so get a new address
							if (bmDevInst.DevInsts.Count == 0)
							{
								this.NetworkAddress = "0";
							}
							else
							{
								string highestNetwork = bmDevInst.GetHighestNetworkAddress();
								this.NetworkAddress = (Int32.Parse(highestNetwork, CultureInfo.InvariantCulture) + 1).ToString();
							}
							this.NetworkAddressPrefix = "Node.";
							this.NetworkAddressText = "Node Number";

							this.IPAddr = "";
							this.Channel = "A";
							this.Node = int.Parse(this.NetworkAddress, CultureInfo.InvariantCulture);
							this.Slot = -1;
							this.Location = this.NetworkAddressPrefix + this.NetworkAddress + this.Channel;
							this.IsIPNetwork = false;
						}
						break;

					// Station numbers are stored in Node with no channel, so "Station.4" has Node
					// 4 and Slot -1. Any other family of new parent, such as a CPU or
					// nonConfigurableModule, matches no case and leaves the address settings
					// unchanged.
					case EModuleFamily.LogixSlotControlNetBridge:

						if (previousDev != null)
						{
							modulesAreTheSame = (bmDevInst.ModuleFamily == previousDev.ModuleFamily);
						}

						// the network is the same, so the module is the same as before
						if (modulesAreTheSame && bmDevInst.IsAddressUniqueOnSubnet(this, this.NetworkAddress, ""))
						{
							// we're done--the address is fine
						}
						else
						{
							// the network is brand new, so get a new address
							if (bmDevInst.DevInsts.Count == 0)
							{
								this.NetworkAddress = "0";
							}
							else
							{
								string highestNetwork = bmDevInst.GetHighestNetworkAddress();
								this.NetworkAddress = (Int32.Parse(highestNetwork, CultureInfo.InvariantCulture) + 1).ToString();
							}
							this.NetworkAddressPrefix = "Station.";
							this.NetworkAddressText = "Station Number";

							this.IPAddr = "";
							this.Channel = "";
							this.Node = int.Parse(this.NetworkAddress, CultureInfo.InvariantCulture);
							this.Slot = -1;
							this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
							this.IsIPNetwork = false;
						}
						break;
				}
			}

			// set up the configured name, since it isn't coming from a file
			if (nameFirstTime)
			{
				this.ConfiguredName = this.Location;
				this.Name = this.Location;
			}
		}

		/// <summary>
		/// Decides whether this device may be placed under futureParent. Both must report the same
		/// DriverName (a case-sensitive String.Compare). For every bridge parent the accepted
		/// families are exactly the entries GetSubModuleInfo offers for that parent, so both tables
		/// must change together.
		/// </summary>
		public override bool CanBeChildOf( HWObject futureParent )
		{
			if ( String.Compare( DriverName, futureParent.DriverName ) != 0 )
			{
				return false;
			}

			if (futureParent is CLXBPDevInst)
			{
				switch ((futureParent as CLXBPDevInst).ModuleFamily)
				{
					case EModuleFamily.LogixSlotEthernetBridge:
						switch (this.ModuleFamily)
						{
							case EModuleFamily.PLC5CPU:
							case EModuleFamily.SLC500CPU:
							case EModuleFamily.CompactLogixCPU:
							case EModuleFamily.FlexLogixCPU:
							case EModuleFamily.MicroLogixCPU:
							case EModuleFamily.MicroLogix1400CPU:
							case EModuleFamily.LogixRemoteEthernetBridge:
								return true;
							default:
								return false;
						}

					case EModuleFamily.LogixRemoteEthernetBridge:
					case EModuleFamily.LogixRemoteDHRIOBridge:
					case EModuleFamily.LogixRemoteDH485Bridge:
					case EModuleFamily.LogixRemoteControlNetBridge:
						switch (this.ModuleFamily)
						{
							case EModuleFamily.LogixSlotEthernetBridge:
							case EModuleFamily.LogixCPU:
							case EModuleFamily.LogixSlotDHRIOBridge:
							case EModuleFamily.LogixSlotDH485Bridge:
							case EModuleFamily.LogixSlotControlNetBridge:
								return true;
							default:
								return false;
						}

					case EModuleFamily.LogixSlotDH485Bridge:
						switch (this.ModuleFamily)
						{
							case EModuleFamily.LogixCPU:
							case EModuleFamily.SLC500CPU:
							case EModuleFamily.MicroLogixCPU:
							case EModuleFamily.MicroLogix1400CPU:
							case EModuleFamily.LogixRemoteDH485Bridge:
								return true;
							default:
								return false;
						}

					case EModuleFamily.LogixSlotDHRIOBridge:
						switch (this.ModuleFamily)
						{
							case EModuleFamily.PLC5CPU:
							case EModuleFamily.SLC500CPU:
							case EModuleFamily.LogixRemoteDHRIOBridge:
								return true;
							default:
								return false;
						}

					case EModuleFamily.LogixSlotControlNetBridge:
						switch (this.ModuleFamily)
						{
							case EModuleFamily.PLC5CPU:
							case EModuleFamily.CompactLogixCPU:
							case EModuleFamily.FlexLogixCPU:
							case EModuleFamily.LogixRemoteControlNetBridge:
								return true;
							default:
								return false;
						}

					default:
						return false;
				}
			}
			else
			{
				// An EthernetIPDrv parent accepts the same set as a slot Ethernet bridge; any
				// other parent accepts the rack-level set that the remote bridges also accept.
				if (futureParent is EthernetIPDrv)
				{
					switch (this.ModuleFamily)
					{
						case EModuleFamily.PLC5CPU:
						case EModuleFamily.SLC500CPU:
						case EModuleFamily.CompactLogixCPU:
						case EModuleFamily.FlexLogixCPU:
						case EModuleFamily.MicroLogixCPU:
						case EModuleFamily.MicroLogix1400CPU:
						case EModuleFamily.LogixRemoteEthernetBridge:
							return true;
						default:
							return false;
					}
				}
				else // futureParent is type of DrvInst
				{
					switch (this.ModuleFamily)
					{
						case EModuleFamily.LogixSlotEthernetBridge:
						case EModuleFamily.LogixCPU:
						case EModuleFamily.LogixSlotDHRIOBridge:
						case EModuleFamily.LogixSlotDH485Bridge:
						case EModuleFamily.LogixSlotControlNetBridge:
							return true;
						default:
							return false;
					}
				}
			}
		}

		/// <summary>
		/// Together with GetHighestNetworkAddressValue this gives the address range for children:
		/// DHRIO 0 to 63, DH485 0 to 31, ControlNet 1 to 99, remote bridges 0 to 99. Other
		/// families, including the IP-addressed slot Ethernet bridge, get -1 here and -2 there,
		/// values outside every listed range.
		/// </summary>
		public override int GetLowestNetworkAddressValue()
		{
			switch (this.ModuleFamily)
			{
				case EModuleFamily.LogixSlotDHRIOBridge:
				case EModuleFamily.LogixSlotDH485Bridge:
				case EModuleFamily.LogixRemoteEthernetBridge:
				case EModuleFamily.LogixRemoteDHRIOBridge:
				case EModuleFamily.LogixRemoteDH485Bridge:
				case EModuleFamily.LogixRemoteControlNetBridge:
					return 0;
				case EModuleFamily.LogixSlotControlNetBridge:
					return 1;
				default:
					return -1;
			}
		}

		public override int GetHighestNetworkAddressValue()
		{
			switch (this.ModuleFamily)
			{
				case EModuleFamily.LogixSlotDHRIOBridge:
					return 63;
				case EModuleFamily.LogixSlotDH485Bridge:
					return 31;
				case EModuleFamily.LogixSlotControlNetBridge:
				case EModuleFamily.LogixRemoteEthernetBridge:
				case EModuleFamily.LogixRemoteDHRIOBridge:
				case EModuleFamily.LogixRemoteDH485Bridge:
				case EModuleFamily.LogixRemoteControlNetBridge:
					return 99;
				default:
					return -2;
			}
		}

		/// <summary>
		/// IsTimeSource and IsTimeDest accept the same two families, LogixCPU and CompactLogixCPU.
		/// </summary>
		public override bool IsTimeSource
		{
			get
			{
				switch (this.ModuleFamily)
				{
					case EModuleFamily.LogixCPU:
					case EModuleFamily.CompactLogixCPU:
						return true;
					default:
						return false;
				}
			}
		}

		public override bool IsTimeDest
		{
			get
			{
				switch (this.ModuleFamily)
				{
					case EModuleFamily.LogixCPU:
					case EModuleFamily.CompactLogixCPU:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// PLC-5 gets the PLC schema, SLC 500 and both MicroLogix families get the SLC schema, and
		/// the three Logix CPU families get the base schema. Bridges and any other family get null,
		/// so callers must handle a null result; the overload below uses the same grouping.
		/// </summary>
		public override UISchemas.UIDevSchema GetSchema(string devName)
		{
			switch (this.ModuleFamily)
			{
				case EModuleFamily.PLC5CPU:
					return new UISchemas.UIPLCDevSchema(this, devName);
				case EModuleFamily.SLC500CPU:
				case EModuleFamily.MicroLogixCPU:
				case EModuleFamily.MicroLogix1400CPU:
					return new UISchemas.UISLCDevSchema(this, devName);
				case EModuleFamily.LogixCPU:
				case EModuleFamily.CompactLogixCPU:
				case EModuleFamily.FlexLogixCPU:
					return new UISchemas.UIDevSchema(this, devName);
				default:
					return null;
			}
		}

		public override UISchemas.UIDevSchema GetSchema(string devName, Config config, XmlDocument doc)
		{
			switch (this.ModuleFamily)
			{
				case EModuleFamily.PLC5CPU:
					return new UISchemas.UIPLCDevSchema(devName, config, this, doc);
				case EModuleFamily.SLC500CPU:
				case EModuleFamily.MicroLogixCPU:
				case EModuleFamily.MicroLogix1400CPU:
					return new UISchemas.UISLCDevSchema(devName, config, this, doc);
				case EModuleFamily.LogixCPU:
				case EModuleFamily.CompactLogixCPU:
				case EModuleFamily.FlexLogixCPU:

					return new UISchemas.UIDevSchema(devName, config, this, doc);
				default:
					return null;
			}
		}

		/// <summary>
		/// Only the serial number and vendor ID are taken, and a device of another class is ignored
		/// without error.
		/// </summary>
		public override void CopyIDSettings(DevInst devInst)
		{
			CLXBPDevInst newDev = devInst as CLXBPDevInst;

			if (newDev != null)
			{
				this.SerialNo = newDev.SerialNo;
				this.VendorID = newDev.VendorID;
			}
		}

		/// <summary>
		/// Both stored strings are parsed as hex, so SerialNo "1A" matches serialNumber 26. An
		/// empty or unparseable value on either field gives null, and only this device is checked,
		/// not its children.
		/// </summary>
		public override DevInst GetDeviceFromSerialNumberAndVendorID(UInt32 serialNumber, UInt32 vendorID)
		{
			UInt32 thisSerialNo;
			UInt32 thisVendorId;
			if (UInt32.TryParse(this.SerialNo, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out thisSerialNo) &&
				UInt32.TryParse(this.VendorID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out thisVendorId))
			{
				if (thisSerialNo == serialNumber && thisVendorId == vendorID)
				{
					return this;
				}
			}

			return null;
		}

		/// <summary>
		/// Rebuilds this bridge's child list to reflect live hardware. configuredBridge, the
		/// configured counterpart found by DevicePath, supplies the expected children. When the
		/// bridge cannot be enumerated or there is no comm client, children are copied from it in
		/// ascending address order; otherwise the asynchronous chain is started.
		/// </summary>
		public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
		{
			// handle Enum command and Lock/Unlock commands
			// only update devices if an update isn't already in progress
			if (bDeviceUpdateInProgress)
			{
				return;
			}
			// Set before any work and cleared at every exit of the chain (here, the lock retry
			// limit, a failed lock, or the end of DownloadEnumComplete), so a second call made
			// during an enumeration returns at once.
			bDeviceUpdateInProgress = true;

			// lookup the corresponding actual device from the path
			this.configuredBridge = commInterfaceInfo.config.ResolvePath(this.DevicePath) as DevInst;

			if (this.DevInsts.Count > 0)
			{
				this.DevInsts.Clear();
			}

			this.EnumRackSize = 0;

			if (!this.IsEnumerableNetwork || commInterfaceInfo.commClient == null)
			{
				// just use what we've got
				List<DevInst> devs = new List<DevInst>();
				devs.AddRange(this.configuredBridge.DevInsts);
				while (devs.Count > 0)
				{
					DevInst dev = GetLowestAddressDevice(devs).CreateAndUpdateDevice(this, commInterfaceInfo, this.bHWMismatch);
					this.DevInsts.Add(dev);
				}
				// finished updating us
				bDeviceUpdateInProgress = false;
				return;
			}
			// send a lock command
			this.deviceEnumRetries = 10;
			LockCommand lockCommand = new LockCommand();
			List<SELLELIN.valreNo.EditModel.EditCommands.Lock> locks = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
			locks.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(LockType.Enumeration, this.DevicePath));
			lockCommand.Locks = locks;
			// The AsyncCommInterfaceInfo doubles as the callback context, and the callback runs
			// through the given dispatcher.
			commInterfaceInfo.commClient.SendCommandAsync(lockCommand, commInterfaceInfo, LockEnumerationCallback, commInterfaceInfo.dispatcher);
		}

		/// <summary>
		/// Handles the reply to a lock request. Success sends the device enumeration; LockFailed
		/// resends the lock until retries run out; any other status ends the update with the child
		/// list left as cleared by UpdateDevices.
		/// </summary>
		void LockEnumerationCallback(CommandResponse resp, object contextObj)
		{
			AsyncCommInterfaceInfo commInterfaceInfo = contextObj as AsyncCommInterfaceInfo;

			switch (resp.Status)
			{
				case CommandResponse.CommandStatus.Success:
					// lock succeeded, so issue enum command
					// send the Enum command
					EnumCommand command = new EnumCommand( EnumCommand.Type.Devices, this.DevicePath, null);
					commInterfaceInfo.commClient.SendCommandAsync(command, commInterfaceInfo, EnumComplete, commInterfaceInfo.dispatcher);
					break;

				case CommandResponse.CommandStatus.LockFailed:
					// try again until we reach 0
					if (--this.deviceEnumRetries == 0)
					{
						this.bDeviceUpdateInProgress = false;
						return;
					}

					// send a lock command
					LockCommand lockCommand = new LockCommand();
					List<SELLELIN.valreNo.EditModel.EditCommands.Lock> locks = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
					locks.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(LockType.Enumeration, this.DevicePath));
					lockCommand.Locks = locks;
					commInterfaceInfo.commClient.SendCommandAsync(lockCommand, commInterfaceInfo, LockEnumerationCallback, commInterfaceInfo.dispatcher);
					break;

				case CommandResponse.CommandStatus.Failure:
				case CommandResponse.CommandStatus.NotLoggedIn:
				default:
					// finished updating
					this.bDeviceUpdateInProgress = false;
					break;
			}
		}

		/// <summary>
		/// A FileCreatedResponse carrying FileCreated means the enumeration result is available and
		/// is downloaded; any other reply still reaches DownloadEnumComplete with a null document,
		/// so the unlock and the in-progress reset still happen.
		/// </summary>
		void EnumComplete(CommandResponse resp, object contextObj)
		{
			FileCreatedResponse fileCreatedResp = resp as FileCreatedResponse;
			if (fileCreatedResp != null && fileCreatedResp.Status == CommandResponse.CommandStatus.FileCreated)
			{
				// Download the file
				AsyncCommInterfaceInfo commInterfaceInfo = contextObj as AsyncCommInterfaceInfo;
				DownloadFileHandler dfh = new DownloadFileHandler(commInterfaceInfo.commClient);
				dfh.DownloadXmlFileAsync(fileCreatedResp.FileDetails, DownloadEnumComplete, commInterfaceInfo.dispatcher, contextObj);
			}
			else
			{
				// A file wasn't produced, probably because of IO errors due to enumeration timing
				// Set the HW Mismatch but still call DownloadEnumComplete to finish the enumeration
				this.SetHWMismatch(true);
				DownloadEnumComplete(null, contextObj);
			}
		}

		/// <summary>
		/// Merges the enumerated rack with the configured children. With a null document
		/// EnumRackSize stays 0, so the slot loop is skipped and every configured child goes
		/// through the pass after it.
		/// </summary>
		void DownloadEnumComplete(XmlDocument doc, object contextObj)
		{
			// unlock the enumeration
			AsyncCommInterfaceInfo commInterfaceInfo = contextObj as AsyncCommInterfaceInfo;
			UnlockCommand unlockCommand = new UnlockCommand();
			List<SELLELIN.valreNo.EditModel.EditCommands.Lock> locks = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
			locks.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(LockType.Enumeration, this.DevicePath));
			unlockCommand.Locks = locks;
			// The unlock is sent with no callback, so its result is not observed and the merge
			// goes on at once.
			commInterfaceInfo.commClient.SendCommandAsync(unlockCommand, commInterfaceInfo, null, null);

			// get devinsts for all virtual devices at our location
			GetActualDevices(commInterfaceInfo.config, doc, out this.EnumRackSize);

			// Slots are visited as decimal strings "0", "1" and so on; each is paired with the
			// configured child and the enumerated device at that address.
			for (int i = 0; i < this.EnumRackSize; i++)
			{
				string addr = i.ToString();
				CLXBPDevInst configuredDevice = this.configuredBridge.GetConfiguredDevice(addr) as CLXBPDevInst;
				CLXBPDevInst actualDevice = this.GetEnumDevice(addr) as CLXBPDevInst;
				if (configuredDevice == null)
				{
					if (actualDevice != null)
					{
						// it's an actual at this address but no configured
						// add a copy of the warning device, but without configured children
						DevInst newActual = actualDevice.Clone() as DevInst;
						newActual.parent = this;
						this.DevInsts.Add(newActual);
						// warning device, doesn't need to be Updated
					}
					// else -- it's both blank, skip ahead
				}
				else
				{
					// The hardware details are copied only when neither this bridge nor the
					// pairing is mismatched and both have the same family. They are set on the
					// device returned by GetConfiguredDevice before CreateAndUpdateDevice copies
					// it, so the copy carries them, and a bridge child then enumerates its own
					// children in turn.
					if (!this.bHWMismatch && actualDevice != null && configuredDevice.ModuleFamily == actualDevice.ModuleFamily)
					{
						// it's the right type, update the settings
						configuredDevice.bHWMismatch = false;
						configuredDevice.SerialNo = actualDevice.SerialNo;
						configuredDevice.VendorID = actualDevice.VendorID;
						configuredDevice.ModName = actualDevice.ModName;
					}
					else
					{
						// type mismatch or blank
						configuredDevice.bHWMismatch = true;
					}
					DevInst newActual = configuredDevice.CreateAndUpdateDevice(this, commInterfaceInfo, configuredDevice.bHWMismatch);
					this.DevInsts.Add(newActual);
				}
			}

			// slot writing logic - add separator if needed
			bool endOfRackNeeded = true;
			for (int i = 0; i < this.configuredBridge.DevInsts.Count; i++)
			{
				// get the int value of the network address for comparison
				int networkAddr = 0;
				// An address that does not parse leaves networkAddr at 0, so such a child is only
				// added here when the rack size is 0. Children appear in the configured bridge's
				// order, not sorted.
				Int32.TryParse(this.configuredBridge.DevInsts[i].NetworkAddress, NumberStyles.Integer,
								CultureInfo.InvariantCulture, out networkAddr);

				if (networkAddr >= this.EnumRackSize)
				{
					if (endOfRackNeeded && this.EnumRackSize > 0)
					{
						// add the separator
						endOfRackNeeded = false;
						this.DevInsts.Add(new SELLELIN.valreNo.EditModel.HWModel.EndOfRack());
					}

					// force feed case, we need to add all configured devices
					DevInst newDev = this.configuredBridge.DevInsts[i].CreateAndUpdateDevice(this, commInterfaceInfo, true);
					this.DevInsts.Add(newDev);
				}
			}

			// done updating the devices
			this.bDeviceUpdateInProgress = false;
		}

		/// <summary>
		/// Precondition: devList is not empty. It removes and returns the entry that
		/// CompareAddresses ranks lowest; on a tie the earlier entry wins, because only a strictly
		/// lower result replaces the current minimum.
		/// </summary>
		DevInst GetLowestAddressDevice( List<DevInst> devList )
		{
			int minIndex = 0;
			DevInst minDev = devList[minIndex];
			for ( int i = 1; i < devList.Count; i++ )
			{
				if ( CompareAddresses( devList[i].NetworkAddress, devList[i].Channel, minDev.NetworkAddress, minDev.Channel ) < 0 )
				{
					minDev = devList[i];
					minIndex = i;
				}
			}
			devList.RemoveAt( minIndex );
			return minDev;
		}

		/// <summary>
		/// Fills EnumDevices from the enumeration document, and rackSize is 0 when the document is
		/// null or RackSize does not parse. Each DevInst element goes through the XML constructor,
		/// which marks it Configured; that is reset to false here, and the name becomes prefix plus
		/// address, for example "Slot.2".
		/// </summary>
		void GetActualDevices(Config config, XmlDocument enumDoc, out int rackSize)
		{
			// clear the Enumerated Devices
			this.EnumDevices.Clear();
			rackSize = 0;
			if (enumDoc == null)
			{
				// Could not download the file
				return;
			}

			// get the rack size
			XmlNode enumNode = enumDoc.SelectSingleNode("EnumDevs");
			XmlElement enumElem = enumNode as XmlElement;
			String temp = enumElem.GetAttribute("RackSize");
			Int32.TryParse(temp, NumberStyles.Integer, CultureInfo.InvariantCulture, out rackSize);

			// copy over each of the EX objects, and resolve them
			foreach (XmlElement devElem in enumNode.SelectNodes("DevInst"))
			{
				CLXBPDevInst actualDev = new CLXBPDevInst(devElem, new UIConfigObjectFactory());
				actualDev.Configured = false;
				actualDev.parent = this;
				actualDev.ResolveReferences(config);
				actualDev.Name = actualDev.NetworkAddressPrefix + actualDev.NetworkAddress;
				this.EnumDevices.Add(actualDev);
			}
		}

		/// <summary>
		/// Host addresses are checked only by Util.ValidateIP.
		/// </summary>
		public override bool ValidateHostAddr(string hostAddr)
		{
			return Util.ValidateIP(hostAddr);
		}

		/// <summary>
		/// Sets isEnumerating and clears the mismatch flag before the query, so the result reflects
		/// only this query; GetDevInfoComplete later clears isEnumerating and sets the flag from
		/// the reply.
		/// </summary>
		public override void CheckDeviceStatus(SELLELIN.valreNo.EditModel.Comm.ICommClient commClient, Dispatcher dispatcher)
		{
			// get device status
			this.isEnumerating = true;
			// clear HWMismatch information, first
			this.SetHWMismatch(false);
			GetDevInfoCommand cmd = new GetDevInfoCommand(DevicePath);
			commClient.SendCommandAsync(cmd, null, GetDevInfoComplete, dispatcher);
		}

		/// <summary>
		/// A DevStatus of zero clears the mismatch; any other status, or a reply that is not a
		/// GetDevInfoResponse, sets it.
		/// </summary>
		void GetDevInfoComplete(CommandResponse resp, object contextObj)
		{
			this.isEnumerating = false;
			GetDevInfoResponse devInfoResp = resp as GetDevInfoResponse;
			if (devInfoResp != null)
			{
				// update the Hardware mismatch flag
				if (devInfoResp.DevStatus == 0u)
				{
					this.SetHWMismatch(false);
				}
				else
				{
					this.SetHWMismatch(true);
				}
			}
			else
			{
				this.SetHWMismatch(true);
			}
		}

		/// <summary>
		/// Removes children of the three ControlLogix-related families, adds their names to
		/// unlicensedDevices, and recurses into the children it keeps. Removing inside a foreach
		/// would break the enumeration, so the loop breaks after each removal and the do-while
		/// rescans until a full pass removes nothing. For children [SLC, LogixCPU, PLC5], pass one
		/// recurses into SLC and removes LogixCPU; pass two recurses into SLC and PLC5 and stops.
		/// </summary>
		public override void StripControlLogixDevices(IList<string> unlicensedDevices)
		{
			bool childAlreadyRemoved;
			do
			{
				childAlreadyRemoved = false;

				foreach ( DevInst childDevInst in devInsts )
				{
					if (childDevInst is CLXBPDevInst)
					{
						EModuleFamily modFamily = (childDevInst as CLXBPDevInst).ModuleFamily;
						if ((modFamily == EModuleFamily.LogixSlotEthernetBridge) ||
							(modFamily == EModuleFamily.LogixCPU) ||
							(modFamily == EModuleFamily.LogixRemoteEthernetBridge))
						{
							childAlreadyRemoved = true;
						}
					}

					if (childAlreadyRemoved)
					{
						// The subnet shouldn't be here since we don't have CM licensed.
						unlicensedDevices.Add(childDevInst.Name);
						this.devInsts.Remove(childDevInst);
						break;
					}
					childDevInst.StripControlLogixDevices(unlicensedDevices);
				}
			}
			while (childAlreadyRemoved);
		}

		/// <summary>
		/// Stored in XML as the hex text of these values. Each Remote bridge member equals its Slot
		/// counterpart plus 0x80, for example LogixSlotDHRIOBridge 0x6 and LogixRemoteDHRIOBridge
		/// 0x86.
		/// </summary>
		public enum EModuleFamily
		{
			nonConfigurableModule = 0x0,
			LogixSlotEthernetBridge = 0x1,
			LogixRemoteEthernetBridge = 0x81,
			LogixCPU = 0x2,
			PLC5CPU = 0x3,
			SLC500CPU = 0x4,
			LogixSlotDHRIOBridge = 0x6,
			LogixRemoteDHRIOBridge = 0x86,
			LogixSlotDH485Bridge = 0x7,
			LogixRemoteDH485Bridge = 0x87,
			LogixSlotControlNetBridge = 0x8,
			LogixRemoteControlNetBridge = 0x88,
			CompactLogixCPU = 0x9,
			FlexLogixCPU = 0xA,
			MicroLogixCPU = 0xC,
			MicroLogix1400CPU = 0xD,
			LogixRemoteEthernetIO = 0x8E,
			LogixRemoteSerialIO = 0x8F,
		}

		/// <summary>
		/// Set only by the XML constructor when a Home attribute is present; such devices are
		/// always nonConfigurableModule.
		/// </summary>
		public Boolean BridgeHome;

		/// <summary>
		/// Lock attempts left during an enumeration, set to 10 by UpdateDevices and decremented by
		/// LockEnumerationCallback on each LockFailed reply.
		/// </summary>
		int deviceEnumRetries;
	}
}
