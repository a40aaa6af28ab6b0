/*
 * Modbus TCP/IP driver that rebuilds its UI device list from its configured device instances.
 * UpdateDevices walks DevInsts: serial instances are refreshed and handed to the comm interface
 * info as serial ports. Every other instance is refreshed and placed in UIDevices in ascending
 * network address order. GetSubModuleInfo advertises one IP-addressed bridge module, which
 * CreateSubModule turns into a ModbusDevInst. The instance type used for devices is chosen from
 * the driver's Name.
 */
using System;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.HWModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class ModbusTcpDrv : GenericDriver
    {
        /// <summary>
        /// This is the default label. If it is set to null or empty, the DisplayName getter falls
        /// back to Name.
        /// </summary>
        private string displayName = "Modbus TCP/IP";
        private bool bDeviceUpdateInProgress = false;

        public override string DisplayName
        {
            get
            {
                if (String.IsNullOrEmpty(this.displayName))
                {
                    return this.Name;
                }
                else
                {
                    return displayName;
                }
            }
            set
            {
                this.displayName = value;
            }
        }

        public ModbusTcpDrv(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem, factory)
        {
        }

        protected override Type GetDevInstType()
        {
            // Only the name "MBM" maps to ModbusDevInst. Any other name, null included, falls to
            // the default DevInst.
            switch (this.Name)
            {
                case "MBM":
                    return typeof(ModbusDevInst);
                default:
                    return typeof(DevInst);
            }
        }

        public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
            // A call made while an update is running returns at once and changes nothing.
            if (bDeviceUpdateInProgress)
            {
                return;
            }
            
            bDeviceUpdateInProgress = true;

            // The list is cleared first so each call rebuilds it from scratch instead of appending
            // a second copy of every device.
            if (UIDevices.Count > 0)
            {
                UIDevices.Clear();
            }
            foreach (DevInst d in this.DevInsts)
            {
                if (d is ModbusSerialDevInst)
                {
                    // for serial port, it's already added. We just update them here.
                    DevInst dev = ((ModbusSerialDevInst)d).CreateAndUpdateDevice(this, commInterfaceInfo, false);
                    commInterfaceInfo.InsertSerialPort(dev);
                }
                else
                {
                    DevInst dev = d.CreateAndUpdateDevice(this, commInterfaceInfo, false);
                    
                   
                    bool inserted = false;
                    // This is an insertion sort. The new device goes before the first entry whose
                    // address compares greater than its own. With entries at addresses A and C, a
                    // new B lands at index 1. A device that ties with or follows every entry is
                    // appended, so equal addresses keep their arrival order.
                    for (int i = 0; i < UIDevices.Count; ++i)
                    {
                        if (HWObject.CompareAddresses(dev.NetworkAddress, null, UIDevices[i].NetworkAddress, null) < 0)
                        {
                            // insert the address
                            inserted = true;
                            UIDevices.Insert(i, dev);
                            break;
                        }
                    }
                    if (!inserted)
                    {
                        UIDevices.Add(dev);
                    }
                }
            }

            bDeviceUpdateInProgress = false;
        }

        public override ModuleInfo[] GetSubModuleInfo()
        {
            // Exactly one module kind is offered: an IP-addressed bridge outside any rack, whose
            // addresses carry the "IP." prefix.
            ModuleInfo[] infoArray = new ModuleInfo[1];
            infoArray[0] = new ModuleInfo();
            infoArray[0].isIPNetwork = true;
            infoArray[0].isInRack = false;
            infoArray[0].networkAddressPrefix = "IP.";
            infoArray[0].networkAddressText = "IP Address";
            infoArray[0].moduleType = (int)ModuleType.Bridge;
            infoArray[0].moduleName = "Modbus Bridge";
            return infoArray;
        }

        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            return new ModbusDevInst(this, moduleInfo);
        }

        public override SerialPort CreateSerialModule()
        {
            // The serial module is created with an empty string as its second argument.
            return new ModbusSerialDevInst(this, "");
        }
    }
}
