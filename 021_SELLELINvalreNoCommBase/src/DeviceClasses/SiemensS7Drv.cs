/*
 * Driver for Siemens S7 devices reached by IP address. It offers one submodule kind and creates S7
 * device instances. It rebuilds the sorted list of UI devices from its device instances and looks
 * devices up by their Location string, which serves as the address.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.HWModel;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class SiemensS7Drv : GenericDriver
    {
        private string displayName = "Siemens S7";

        /// <summary>
        /// Guards UpdateDevices against re-entry: a call made while a rebuild is running returns at
        /// once without changes.
        /// </summary>
        private bool bDeviceUpdateInProgress = false;

        public string DisplayName
        {
            // A null or empty display name falls back to the driver's Name.
            get { return (string.IsNullOrEmpty(displayName) ? Name : displayName); }
            set { displayName = value; }
        }

        public SiemensS7Drv(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem, factory)
        {
        }

        //
        // Return derived DevInst types FOR THIS DRIVER TYPE
        //
        protected override Type GetDevInstType()
        {
            // Only a driver named exactly "SIEMENS7" gets the S7-specific instance type; any other
            // name falls back to plain DevInst.
            switch (this.Name)
            {
                case "SIEMENS7":
                    return typeof(SiemensS7DevInst);

                default:
                    return typeof(DevInst);
            }
        }

        public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
            if (this.bDeviceUpdateInProgress) return;
            this.bDeviceUpdateInProgress = true;

            // UIDevices is rebuilt from scratch on every call, so entries not backed by a current
            // DevInst disappear.
            if (UIDevices.Count > 0)
            {
                UIDevices.Clear();
            }

            DevInst devInstUI;
            Boolean inserted;
            Int32 iPos;

            foreach (DevInst devInst in this.DevInsts)
            {
                devInstUI = devInst.CreateAndUpdateDevice(this, commInterfaceInfo, false);

                inserted = false;
                // This is an insertion sort by Location using String.Compare, which compares
                // character by character and not numerically, so "IP.10" goes before "IP.2". A new
                // device goes before the first entry greater than it, so devices with equal
                // Location keep their DevInsts order.
                for (iPos = 0; iPos < UIDevices.Count; iPos++)
                {
                    if (String.Compare(devInstUI.Location, UIDevices[iPos].Location) < 0)
                    {
                        inserted = true;
                        UIDevices.Insert(iPos, devInstUI);
                        break;
                    }
                }

                if (!inserted)
                {
                    UIDevices.Add(devInstUI);
                }
            }

            this.bDeviceUpdateInProgress = false;
        }

        public override ModuleInfo[] GetSubModuleInfo()
        {
            ModuleInfo[] moduleInfo = new ModuleInfo[1];

            moduleInfo[0] = new ModuleInfo();
            moduleInfo[0].isIPNetwork = true;
            moduleInfo[0].isInRack = false;
            moduleInfo[0].networkAddressPrefix = "IP.";
            moduleInfo[0].networkAddressText = "IP Address";
            moduleInfo[0].moduleType = 0xAB;
            moduleInfo[0].moduleName = "Siemens S7 Device";

            return moduleInfo;
        }

        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            // Always builds an S7 instance, whatever the driver's Name is.
            return new SiemensS7DevInst(this, moduleInfo);
        }

        public bool IsAddressUniqueOnSubnet(DevInst refDevice, String location)
        {
            DevInst devInst;

            // Returns true when no other device instance has the same Location. An empty list, or
            // a match only with refDevice itself, both count as unique.
            for (int i = 0; i < this.devInsts.Count; i++)
            {
                devInst = this.devInsts[i];

                if (devInst.Location == location)
                {
                    // We found a device with the same IP - this is not okay 
                    if (this.devInsts[i] != refDevice) // Ignore ourselves - we are re-configuring here
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override DevInst GetUIDeviceUsingAddress(DevInst newDev)
        {
            for (int i = 0; i < this.UIDevices.Count; i++)
            {
                // Exact string match on Location: the first match wins, and null means no UI
                // device has that address.
                if (UIDevices[i].Location == newDev.Location)
                {
                    return UIDevices[i];
                }
            }

            return null;
        }
    }
}
