/*
 * Holds two classes for Siemens S7. SiemensS7DevInst is a CPU device identified by IP address,
 * rack and slot, whose tags and UDTs can be edited. SiemensS7Drv is the driver node that lists
 * those devices sorted by their Location text. Location is built from IPAddr, rack and slot, and
 * it serves as the device's identity for sorting, duplicate checks, lookup and change detection.
 * The device stores its settings as XML attributes. It derives child tags for array elements and
 * struct members through SiemensS7TagInst, which computes their addresses.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
	#region "Siemens S7" Device and associated sub-classes
	public class SiemensS7DevInst : DevInst
	{
		public int RemoteRackNumber { get { return remoteRackNumber; } set { remoteRackNumber = value; } }
		private int remoteRackNumber;
		public int Retries { get { return retries; } set { retries = value; } }
		private int retries;

		public override DevInst.DisplayType DisplayStatus
		{
			// Always reports the configured status; the setter only raises a change notification.
			get { return DevInst.DisplayType.configured; } set { OnPropertyChanged("DisplayStatus"); }
		}
		/// <summary>
		/// The network can't be enumerated, while tags and UDTs can be edited.
		/// </summary>
		public override bool IsEnumerableNetwork { get { return false; } }
		public override bool CanEditTags { get { return true; } }
		public override bool CanEditUDTs { get { return true; } }
		public SiemensS7DevInst(HWObject parent, string name) : base(parent, name)
		{ }
		/// <summary>
		/// This constructor sets the connection values but does not call CommonInit, so Location,
		/// IsCPU and IsBridge are not set here.
		/// </summary>
		public SiemensS7DevInst(HWObject parent, string name, string ipAddr, int rack, int slot, int retries, string rspToMs)
			: base(parent, name)
		{
			this.Slot = slot;
			this.IPAddr = ipAddr;
			this.RspToMs = rspToMs;
			this.Retries = retries;
			this.RemoteRackNumber = rack;
		}
		public SiemensS7DevInst(HWObject parent, ModuleInfo moduleInfo)
			: base(parent)
		{
			// The parent comes from moduleInfo rather than the parent argument. CommonInit must
			// run before Name is assigned, because Name takes the Location that CommonInit
			// computes.
			this.parent = moduleInfo.parent;
			this.Configured = true;
			this.CommonInit();
			this.Name = this.Location;
		}
		public SiemensS7DevInst(XmlElement elem, ConfigObjectFactory factory)
			: base(elem, factory)
		{
			this.Configured = true;
			this.ConfiguredName = this.Name;
			// Location is computed from the IP, rack and slot values held once the base
			// constructor has returned.
			this.CommonInit();
		}

		protected override void GetAttrs(XmlElement elem)
		{
			// A missing or non-numeric attribute leaves rack, slot or retries at 0. Parsing uses
			// the invariant culture, matching how SetAttrs writes these values.
			int.TryParse(elem.GetAttribute("RemRackNr"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out remoteRackNumber);
			int.TryParse(elem.GetAttribute("RemSlotNr"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out slot);
			int.TryParse(elem.GetAttribute("Retries"), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out retries);
			this.RspToMs = elem.GetAttribute("MsTo");
			this.IPAddr = elem.GetAttribute("IpAddr");

			// "_GlobalDevName" is preferred and "_GDevName" is used as a fallback; if both are
			// missing the name is an empty string.
			GlobalDevName = elem.GetAttribute("_GlobalDevName");
			if (GlobalDevName.Length == 0)
				GlobalDevName = elem.GetAttribute("_GDevName");
		}

		protected override void SetAttrs(XmlElement elem)
		{
			// Type is always "SiemensS7" and _CSTagNames is always "TRUE". MsTo and _GlobalDevName
			// are written only when they are non-empty, and a missing attribute reads back as an
			// empty string.
			elem.SetAttribute("Type", "SiemensS7");
			elem.SetAttribute("_CSTagNames", "TRUE");
			elem.SetAttribute("IpAddr", this.IPAddr);
			elem.SetAttribute("RemRackNr", this.RemoteRackNumber.ToString(
				System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			elem.SetAttribute("RemSlotNr", this.Slot.ToString(
				System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			elem.SetAttribute("Retries", this.Retries.ToString(
				System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			if (this.RspToMs != null && this.RspToMs.Length > 0)
				elem.SetAttribute("MsTo", this.RspToMs);
			if (this.GlobalDevName != null && this.GlobalDevName.Length > 0)
				elem.SetAttribute("_GlobalDevName", this.GlobalDevName);
		}

		private void CommonInit()
		{
			this.IsBridge = false;
			this.IsCPU = true;

			this.GetLocation();
		}

		public override string DisplayName
		{
			get { return this.Location + ": Siemens S7 - " + this.ConfiguredName; }
			set { OnPropertyChanged("DisplayName"); }
		}

		public override string GetLocation()
		{
			// Example: rack 0 and slot 2 give IPAddr + "\Rack 0\Slot 2". The value is stored in
			// Location as well as returned.
			this.Location = this.IPAddr + "\\Rack " + this.RemoteRackNumber.ToString() + "\\Slot " + this.Slot.ToString();
			return this.Location;
		}

		public override string GetDefaultNamePrefix()
		{
			return "SiemensS7";
		}

		public override void CopySettings(DevInst devInst)
		{
			base.CopySettings(devInst);
			SiemensS7DevInst s7Dev = devInst as SiemensS7DevInst;
			// Rack number and retry count are copied on top of whatever the base copies.
			this.RemoteRackNumber = s7Dev.RemoteRackNumber;
			this.Retries = s7Dev.Retries;
		}

		public override object Clone()
		{
			// Starts from a shallow copy and replaces the three child collections with clones, so
			// the copy's children are independent of this instance. Only the cloned devices are
			// reparented to the copy.
			DevInst dev = MemberwiseClone() as DevInst;

			//clone all children (DevInsts, TagInsts, & StructDefs
			//(NOTE: All tags will be given context, but these tags will be replaced in the DevInsts)
			dev.DevInsts = new ObsConfigObjCollection<DevInst>();
			for (int index = 0; index < devInsts.Count; ++index)
			{
				DevInst childDev = devInsts[index].Clone() as DevInst;
				childDev.parent = dev;
				dev.DevInsts.Add(childDev);
			}

			dev.TagInsts = new ObsConfigObjCollection<TagInst>();
			for (int index = 0; index < TagInsts.Count; ++index)
			{
				TagInst childTagInst = TagInsts[index].Clone() as TagInst;
				dev.TagInsts.Add(childTagInst);
			}

			dev.StructDefs = new ObsConfigObjCollection<StructDef>();
			for (int index = 0; index < StructDefs.Count; ++index)
			{
				StructDef sd = StructDefs[index].Clone() as StructDef;
				dev.StructDefs.Add(sd);
			}

			return dev;
		}

		public override DevInst CreateAndUpdateDevice(HWObject parent, AsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
		{
			// Only devInsts is replaced, and it is left empty. Every other reference field of the
			// shallow copy is shared with this instance, and the hardware mismatch flag can only
			// be raised.
			SiemensS7DevInst dev = this.MemberwiseClone() as SiemensS7DevInst;
			dev.parent = parent;

			if (!dev.bHWMismatch)
				dev.bHWMismatch = hwMismatch; //otherwise the hw mismatch is lost

			dev.devInsts = new ObsConfigObjCollection<DevInst>();

			return dev;
		}

		public override bool LocationChanged(DevInst newDevInst)
		{
			// Location is exact text, so any change in IP address, rack or slot counts as a move.
			return (this.Location != newDevInst.Location);
		}

		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			return new SiemensS7DevInst(this, moduleInfo);
		}

		public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
		{
			// S7 devices offer no sub-modules.
			return null;
		}

		public override bool CanBeChildOf(HWObject futureParent)
		{
			// Allowed only under a parent with the same DriverName, compared case-sensitively.
			return (String.Compare(this.DriverName, futureParent.DriverName) == 0);
		}

		public override UIDevSchema GetSchema(string devName)
		{
			return new UIDevSchema(this, devName);
		}

		public override UIDevSchema GetSchema(string devName, Config config, XmlDocument doc)
		{
			return new UIDevSchema(devName, config, this, doc);
		}

		public override DevInst GetDeviceFromSerialNumberAndVendorID(UInt32 serialNumber, UInt32 vendorID)
		{
			return null;
		}

		public override TagInst CreateNewTag(string name, BinaryDataType type)
		{
			return new DeviceClasses.SiemensS7TagInst(this, name, type);
		}

		public override TagInst CreateArrayChild(MbrTag tag, bool isParentArray, int subscript, UIDevSchema DevSchema)
		{
			SiemensS7TagInst tagInst = tag.TagInst as SiemensS7TagInst;
			if (tagInst == null)
				return null;

			// Peels off the first dimension. Example: dimensions {4,3} give a child with {3}, and
			// a one-dimensional array gives a child with null dimensions, which is a scalar.
			int[] arrayDims = tag.Type.ArrayDims;
			int[] newArrayDims = null;
			if (arrayDims.Length > 1)
			{
				newArrayDims = new int[arrayDims.Length - 1];
				Array.Copy(arrayDims, 1, newArrayDims, 0, arrayDims.Length - 1);
			}

			SiemensS7TagInst childTagInst = new SiemensS7TagInst(this, DevSchema.GetArrayName(tag.TagInst.Name, isParentArray, subscript),
								new BinaryDataType(tag.TagInst.Type.BinBaseType, tag.TagInst.Type.StructName, tag.TagInst.Type.ElementSize, tag.TagInst.Type.ArrayDims));
			// The child is built with the parent's full dimensions and trimmed only after its
			// references are resolved.
			childTagInst.ResolveReferences(null, this.StructDefs);
			childTagInst.Type.ArrayDims = newArrayDims;
			childTagInst.S7DataType = tagInst.S7DataType;
			childTagInst.CalculateS7Address(tagInst, subscript);


			return childTagInst;
		}
		/// <summary>
		/// Builds the member tag "Tag.Member". It takes the read-only flag from the parent tag and
		/// the S7 type from the member, and its address is derived from both. It returns null if
		/// either the tag or the member is not of the S7 kind.
		/// </summary>
		public override TagInst CreateStructChild(MbrTag tag, StructMbr mbr, UIDevSchema DevSchema)
		{
			SiemensS7TagInst tagInst = tag.TagInst as SiemensS7TagInst;
			SiemensS7StructMbr memberInst = mbr as SiemensS7StructMbr;
			if (tagInst == null || memberInst == null)
				return null;

			SiemensS7TagInst childTagInst = new SiemensS7TagInst(this, tag.TagInst.Name + "." + memberInst.Name,
																										memberInst.Type)
			{ IsReadonly = tag.TagInst.IsReadonly, S7DataType = memberInst.S7DataType };
			childTagInst.CalculateS7Address(tagInst, memberInst);
			return childTagInst;
		}
	}

	#endregion

	#region "Siemens S7" Bridge and associated sub-classes

	public class SiemensS7Drv : GenericDriver
	{
		public string DisplayName
		{
			// Falls back to Name when the display name is null or empty; it starts as "Siemens
			// S7".
			get { return string.IsNullOrEmpty(displayName) ? Name : displayName; }
			set { displayName = value; }
		}

		#region Props
		private string displayName = "Siemens S7";
		#endregion
		public SiemensS7Drv(XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
		{ }

		protected override Type GetDevInstType()
		{
			// Only a driver named "SIEMENS7" creates S7 devices; any other name uses the plain
			// DevInst.
			if (Name == "SIEMENS7")
				return typeof(SiemensS7DevInst);

			return typeof(DevInst);
		}

		/// <summary>
		/// Update the UIDevices to reflect the configured devices
		/// </summary>
		private bool bDeviceUpdateInProgress = false;
		public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
		{
			// Re-entrant calls return at once while a rebuild is already running.
			if (bDeviceUpdateInProgress)
				return;

			bDeviceUpdateInProgress = true;

			if (UIDevices.Count > 0)
				UIDevices.Clear();
			foreach (DevInst devInst in DevInsts)
			{
				DevInst cpu = devInst.CreateAndUpdateDevice(this, commInterfaceInfo, false);

				bool inserted = false;
				int i;
				for (i = 0; i < UIDevices.Count; ++i)
				{
					// Sorts by plain text, not by number: "Slot 10" sorts before "Slot 2" because
					// '1' comes before '2'. Equal locations keep their arrival order.
					if (string.Compare(cpu.Location, UIDevices[i].Location) < 0)
					{
						inserted = true;
						break;
					}
				}
				if (inserted)
					UIDevices.Insert(i, cpu);
				else
					UIDevices.Add(cpu);
			}
			bDeviceUpdateInProgress = false;
		}

		#region HWObject Overrides
		public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
		{
			ModuleInfo[] subModuleInfo = new ModuleInfo[1];
			subModuleInfo[0] = new ModuleInfo();
			// Devices under this driver are addressed by IP, with the "IP." prefix, and are not in
			// a rack.
			subModuleInfo[0].isIPNetwork = true;
			subModuleInfo[0].isInRack = false;
			subModuleInfo[0].networkAddressPrefix = "IP.";
			subModuleInfo[0].networkAddressText = "IP Address";
			subModuleInfo[0].moduleType = (int)ModuleType.MODBUS_DEVICE;
			subModuleInfo[0].moduleName = "Siemens S7 Device";

			return subModuleInfo;
		}

		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			return new SiemensS7DevInst(this, moduleInfo);
		}
		/// <summary>
		/// Returns false if any child other than refDevice, compared by reference, has the same
		/// Location. This lets a device be checked against its own current address without
		/// conflicting with itself.
		/// </summary>
		public bool IsAddressUniqueOnSubnet(DevInst refDevice, string location)
		{
			foreach (DevInst child in devInsts)
			{
				// Every child is compared by its Location, whatever its device type.
				if (child.Location == location &&
					  child != refDevice)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Determine if another UI Device exists with the same location as a new device.  If so, that
		/// is returned.  This is used in the Network Config tree to replace the device already there,
		/// or to move the device to a different location
		/// </summary>
		public override DevInst GetUIDeviceUsingAddress(DevInst newDev)
		{
			//search the UIDevices list for a device with the same location as the newly selected (and declared) module.
			for (int i = 0; i < UIDevices.Count; ++i)
			{
				// Exact, case-sensitive Location match; the first match in list order is returned,
				// and null if none matches.
				if (UIDevices[i].Location == newDev.Location)
				{
					return UIDevices[i];
				}
			}
			return null;
		}
		public override void InsertUIDevice(UIConfig config, DevInst newDevInst)
		{
			//Determine the proper place to put this device (sorted by location)
			bool inserted = false;
			// Uses the same string.Compare rule as UpdateDevices, so a list built there stays
			// sorted, with equal locations placed after existing ones.
			for (int i = 0; i < UIDevices.Count; ++i)
			{
				if (string.Compare(newDevInst.Location, UIDevices[i].Location) < 0)
				{
					inserted = true;
					UIDevices.Insert(i, newDevInst);
					break;
				}
			}
			if (!inserted)
			{
				UIDevices.Add(newDevInst);
			}
		}
		#endregion
	}
	#endregion
}
