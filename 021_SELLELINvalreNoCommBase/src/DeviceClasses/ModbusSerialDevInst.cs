using System;
using System.ComponentModel;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.HWModel;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class ModbusSerialDevInst : SerialPort
    {
		public String	IoPort;

        private string mode;

        public string Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        public override string DisplayName
        {
            get
            {
                // The display name shows the network address and the configured name
                return NetworkAddress + ": " + ConfiguredName;
            }
            set
            {
                OnPropertyChanged("DisplayName");
            }
        }

		public ModbusSerialDevInst(HWObject parent, String name) : 
				base(parent, name)
        {
            // A new port defaults to RTU mode. Ports read from XML take Mode from the attribute
            // instead.
            mode = "RTU";
        }

		public ModbusSerialDevInst(IXmlElement elem, IDeviceConfigObjectFactory factory) : 
				base(elem, factory)
		{
			Configured = true;
			// A port loaded from XML counts as configured, and its configured name is its own
			// name.
			ConfiguredName = Name;
		}


		protected override void GetAttrs(IXmlElement elem)
		{
			base.GetAttrs(elem);
            this.mode = elem.GetAttribute("Mode");
            // The address is derived from Port, so port 3 gives "COM3" as both ModName and
            // NetworkAddress.
            ModName = "COM" + this.Port;
            NetworkAddress = ModName;
		}

		protected override void SetAttrs(IXmlElement elem)
		{
			base.SetAttrs (elem);
            elem.SetAttribute("Type", "MBMSerial");
            elem.SetAttribute("Mode", this.mode);
		}

        #region IDeviceConfigObject overrides

		/// <summary>
		/// Instantiate a device with this name and update all devices on this card.  
		/// </summary>
		/// <param name="parent">the intended parent of the new device </param>
        /// <param name="commInterfaceInfo">Allows us to access the MBMManager</param>
        /// <param name="hwMismatch">true if the hardware does not match the configuration</param>
        /// <returns>the new device</returns>
        public override DevInst CreateAndUpdateDevice(HWObject parent, IAsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
		{

            // MemberwiseClone shares reference fields with the original. The child collection is
            // replaced next so the clone does not add to the original's list.
            ModbusSerialDevInst sdi = this.MemberwiseClone() as ModbusSerialDevInst;
            sdi.parent = parent;
            sdi.bHWMismatch = hwMismatch;

            sdi.devInsts = new ObsConfigObjCollection<DevInst>();
            if (sdi.IsBridge)
                sdi.UpdateDevices(commInterfaceInfo);
            else if (sdi.IsCPU)
                sdi.EnumerateTags(commInterfaceInfo);
            
			return sdi;
		}

        /// <summary>
        /// Copies member variables
        /// </summary>
        /// <param name="devInst"></param>
        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            var serDevInst = devInst as ModbusSerialDevInst;

            if (serDevInst != null)
            {
                this.Mode = serDevInst.Mode;
            }
        }

		/// <summary>
		/// Enumerate all the devices present on a card, and update them in the list
		/// </summary>
        /// <param name="commInterfaceInfo">Allows us to access the MBMManager</param>
		public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
		{
			// The flag stops re-entry while children are rebuilt. It is not reset if an exception
			// is thrown, which blocks later updates.
			if (bDeviceUpdateInProgress)
				return;
			bDeviceUpdateInProgress = true;

			// retrieve the target device
            configuredBridge = commInterfaceInfo.GetConfig().ResolvePath(DevicePath) as DevInst;
            // Children are rebuilt from scratch from the configured bridge at DevicePath. A path
            // that does not resolve to a DevInst makes the loop throw.
            if(DevInsts.Count != 0)
                DevInsts.Clear();
            foreach (DevInst di in configuredBridge.DevInsts)
            {
                DevInst new_di = di.CreateAndUpdateDevice(this, commInterfaceInfo, false);

                bool foundInsertPoint = false;

                // This is an insertion sort by network address, so the children end up in address
                // order. Equal addresses go after the existing ones.
                for (int i = 0; i < DevInsts.Count; i++)
                {
                    if (HWObject.CompareAddresses(new_di.NetworkAddress, null, UIDevices[i].NetworkAddress, null) < 0)
                    {
                        foundInsertPoint = true;
                        DevInsts.Insert(i, new_di);
                        break;
                    }
                }

                if (!foundInsertPoint)
                    DevInsts.Add(new_di);
            }
			bDeviceUpdateInProgress = false;
		}

		/// <summary>
		/// Creates a Modbus node below this serial port.
        /// </summary>
        /// <param name="moduleInfo">the description of the node</param>
		/// <returns>the new node</returns>
		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			return new ModbusDevInst(this, moduleInfo);
		}

		/// <summary>
		/// Describes the modules that can be placed below this serial port.
		/// </summary>
		/// <returns>the module descriptions</returns>
		public override ModuleInfo[] GetSubModuleInfo()
		{
			ModuleInfo[] moduleTypes = new ModuleInfo[1];
			moduleTypes[0] = new ModuleInfo();
			moduleTypes[0].isIPNetwork = false;
			moduleTypes[0].isInRack = false;
			// New nodes get addresses prefixed "Node.", and each one is a single Modbus node type
			// outside a rack.
			moduleTypes[0].networkAddressPrefix = "Node.";
			moduleTypes[0].networkAddressText = "Node Number";
			moduleTypes[0].moduleType = (int)ModuleType.Node;
			moduleTypes[0].moduleName = "Modbus Node";
			
			return moduleTypes;
		}
        #endregion
    }
}
