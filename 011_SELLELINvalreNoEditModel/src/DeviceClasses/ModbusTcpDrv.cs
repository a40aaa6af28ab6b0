/*
 * Represents the Modbus TCP/IP driver node. It uses ModbusDevInst as the device type when its Name
 * is "MBM", offers one kind of child (an IP-addressed Modbus bridge) and creates serial ports with
 * an empty name. UpdateDevices rebuilds UIDevices from the configured DevInsts. It copies each
 * device through CreateAndUpdateDevice, hands serial ports to the configuration's
 * InsertSerialPort, and places all other devices into UIDevices in ascending network-address
 * order.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
	#region Modbus/TCP Bridge

	public class ModbusTcpDrv : GenericDriver
	{
		public override string DisplayName
		{
			// Falls back to Name when the display name has been set to null or empty; it starts as
			// "Modbus TCP/IP".
			get { return string.IsNullOrEmpty(displayName) ? Name : displayName; }
			set { displayName = value; }
		}

		#region Props
		private string displayName = "Modbus TCP/IP";
		#endregion
 
		public ModbusTcpDrv(XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
		{ }
	
		protected override Type GetDevInstType()
		{
			if (Name == "MBM")
				return typeof(ModbusDevInst);
			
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
				// Serial ports are not added to UIDevices here; the configuration decides where
				// they go.
				if (devInst is ModbusSerialDevInst)
				{
					DevInst cpu = devInst.CreateAndUpdateDevice(this, commInterfaceInfo, false);

					//determine standard insertion point
					commInterfaceInfo.config.InsertSerialPort(cpu);
				}
				else
				{
					DevInst child = devInst.CreateAndUpdateDevice(this, commInterfaceInfo, false);

					bool inserted = false;
					int i;
					// Finds the first entry whose address sorts after the child's address, so
					// UIDevices stays ascending and equal addresses keep their arrival order.
					for (i = 0; i < UIDevices.Count; ++i)
					{
						if (HWObject.CompareAddresses(child.NetworkAddress, null, UIDevices[i].NetworkAddress, null) < 0)
						{
							inserted = true;
							break;
						}
					}
					if (inserted)
						UIDevices.Insert(i, child);
					else
						UIDevices.Add(child);
				}
			}
			bDeviceUpdateInProgress = false;
		}

		public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
		{
			ModuleInfo[] subModuleInfo = new ModuleInfo[1];
			subModuleInfo[0] = new ModuleInfo();
			// Bridges are addressed by IP, with the "IP." prefix, and are not in a rack.
			subModuleInfo[0].isIPNetwork = true;
			subModuleInfo[0].isInRack = false;
			subModuleInfo[0].networkAddressPrefix = "IP.";
			subModuleInfo[0].networkAddressText = "IP Address";
			subModuleInfo[0].moduleType = (int)ModuleType.MODBUS_BRIDGE;
			subModuleInfo[0].moduleName = "Modbus Bridge";

			return subModuleInfo;
		}

		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			return new ModbusDevInst(this, moduleInfo);
		}

		/// <summary>
		/// Create a serial port device (string contains serial address)
		/// </summary>
		public override SerialPort CreateSerialModule()
		{
			return new ModbusSerialDevInst(this, "");
		}

		#region HWObject Overrides
		#endregion
	}
	#endregion
}
