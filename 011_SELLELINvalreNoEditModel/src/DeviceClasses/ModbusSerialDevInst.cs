/*
 * Represents a serial port on a Modbus bridge. It keeps a transmission mode alongside the base
 * serial settings and fills its child node list from the configured bridge it points to. GetAttrs
 * and SetAttrs read and write the Mode attribute around the base attributes, and on reading they
 * derive the port's name and network address from the port number. CreateAndUpdateDevice makes a
 * shallow copy for a new parent and, when the port is a bridge, fills the copy through
 * UpdateDevices. UpdateDevices resolves DevicePath in the configuration and re-creates each
 * configured child in address order.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
	#region Modbus Serial Device

	public class ModbusSerialDevInst : SerialPort
	{
		public string IoPort;

		#region Props
		private string mode;
		public string Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public override string DisplayName
		{
			get { return NetworkAddress + ": " + ConfiguredName; }
			// The assigned value is ignored; the setter only raises a change notification so that
			// bound views re-read the computed name.
			set { OnPropertyChanged("DisplayName"); }
		}
		#endregion
		public ModbusSerialDevInst(HWObject parent, string name)
		  : base(parent, name)
		{
			// New ports start in RTU mode.
			mode = "RTU";
		}

		public ModbusSerialDevInst(XmlElement elem, ConfigObjectFactory factory)
			: base(elem, factory)
		{
			this.Configured = true;
			this.ConfiguredName = this.Name;
		}

		protected override void GetAttrs(XmlElement elem)
		{
			base.GetAttrs(elem);

			// GetAttribute returns an empty string when Mode is missing, so such a port ends up
			// with an empty mode.
			mode = elem.GetAttribute("Mode");

			//these aren't stored in the file, but must be set from information stored
			ModName = "COM" + Port.ToString();
			// For example, Port 3 gives ModName and NetworkAddress "COM3", so DisplayName reads
			// "COM3: " followed by the configured name.
			NetworkAddress = ModName;
		}

		protected override void SetAttrs(XmlElement elem)
		{
			base.SetAttrs(elem);

			elem.SetAttribute("Type", "MBMSerial");
			elem.SetAttribute("Mode", mode);
		}

		public override DevInst CreateAndUpdateDevice(HWObject parent, AsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
		{
			// MemberwiseClone is a shallow copy, so the copy shares every reference field with
			// this instance until devInsts is replaced below.
			ModbusSerialDevInst dev = this.MemberwiseClone() as ModbusSerialDevInst;
			dev.parent = parent;

			// The flag can only be raised here, never cleared, so a mismatch already recorded on
			// this instance survives.
			if (!dev.bHWMismatch)
				dev.bHWMismatch = hwMismatch; //otherwise the hw mismatch is lost

			dev.devInsts = new ObsConfigObjCollection<DevInst>();
			if (dev.IsBridge)
				dev.UpdateDevices(commInterfaceInfo);
			else if (dev.IsCPU)
				dev.SetupDevice(commInterfaceInfo);

			return dev;
		}

		/// <summary>
		/// Copy network configuration settings
		/// </summary>
		public override void CopySettings(DevInst devInst)
		{
			base.CopySettings(devInst);
			//the type we need
			ModbusSerialDevInst mbmDevice = devInst as ModbusSerialDevInst;
			if (mbmDevice != null)
			{
				Mode = mbmDevice.Mode;
			}
		}

		public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
		{
			// Re-entrant calls return at once while a rebuild is already running.
			if (bDeviceUpdateInProgress)
				return;

			bDeviceUpdateInProgress = true;

			configuredBridge = commInterfaceInfo.config.ResolvePath(DevicePath) as DevInst;

			if (DevInsts.Count != 0)
				DevInsts.Clear();

			foreach (DevInst childDevInst in configuredBridge.DevInsts)
			{
				DevInst child = childDevInst.CreateAndUpdateDevice(this, commInterfaceInfo, false);

				bool inserted = false;
				int i;
				// Finds the first entry whose address sorts after the new child's address, so the
				// list stays in ascending order and equal addresses keep their arrival order.
				for (i = 0; i < DevInsts.Count; ++i)
				{
					if (HWObject.CompareAddresses(child.NetworkAddress, null, UIDevices[i].NetworkAddress, null) < 0)
					{
						inserted = true;
						break;
					}
				}
				if (inserted)
					DevInsts.Insert(i, child);
				else
					DevInsts.Add(child);

			}
			bDeviceUpdateInProgress = false;
		}
		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			return new ModbusDevInst(this, moduleInfo);
		}

		public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
		{
			// Offers exactly one kind of child: a Modbus node that is not on an IP network and not
			// in a rack, addressed by number with the "Node." prefix.
			ModuleInfo[] subModuleInfo = new ModuleInfo[1];
			subModuleInfo[0] = new ModuleInfo();
			subModuleInfo[0].isIPNetwork = false;
			subModuleInfo[0].isInRack = false;
			subModuleInfo[0].networkAddressPrefix = "Node.";
			subModuleInfo[0].networkAddressText = "Node Number";
			subModuleInfo[0].moduleType = (int)ModuleType.MODBUS_DEVICE;
			subModuleInfo[0].moduleName = "Modbus Node";

			return subModuleInfo;
		}


	}

	#endregion
}
