/*
 * Acts as the driver-level container for Siemens S7 Enhanced devices. It decides which
 * device-instance type may sit under it and offers one IP-addressed sub-module for creation. It
 * also keeps a UIDevices list that mirrors DevInsts. UpdateDevices rebuilds that list from
 * per-device copies, and both it and InsertUIDevice keep the list ordered by Location. The
 * bDeviceUpdateInProgress flag turns away a second UpdateDevices call while a rebuild is running.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class SiemensS7EnhDrv : GenericDriver
    {
        public string DisplayName
        {
            get
            {
                // Falls back to the driver's Name when the label has been set to null or empty, so
                // the display name is never blank.
                if (string.IsNullOrEmpty(displayName))
                {
                    return Name;
                }
                else
                {
                    return displayName;
                }
            }
            set => displayName = value;
        }
        private string displayName = "Siemens S7 Enhanced";

        private bool bDeviceUpdateInProgress;

        /// <summary>
        /// SiemensS7EnhDevInst.UpdateDevices uses this as its lock-retry budget, and each
        /// LockFailed reply decrements it. With 10, the enumeration lock is requested at most 10
        /// times before the update gives up.
        /// </summary>
        public const int DEVICE_ENUM_RETRIES = 10;

        public SiemensS7EnhDrv(XmlElement elem, IConfigObjectFactory factory) :
                                            base(elem, factory)
        { }

        protected override Type GetDevInstType()
        {
            // this is all a little funky, but since all devices appear to be subinstanced off of the factory driver
            // we need to have a factory driver AND a SiemensS7EnhDevInst so validation will allow an S7HAWK to be inside
            // a factory driver
            if (Name == "S7HAWK")
            {
                return typeof(SiemensS7EnhDevInst);
            }
            return typeof(DevInst);
        }

        public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            // called to update the UIDevices
            if (bDeviceUpdateInProgress)
            {
                return;
            }

            bDeviceUpdateInProgress = true;

            // Old UI copies are dropped first, so the loop rebuilds the list from scratch instead
            // of appending duplicates.
            if (this.UIDevices.Count > 0)
            {
                this.UIDevices.Clear();
            }

            // copy DevInsts to UIDevices
            foreach (DevInst d in this.DevInsts)
            {
                // Each configured device yields a fresh copy parented to this driver, with no
                // hardware mismatch forced.
                DevInst newDevInst = d.CreateAndUpdateDevice(this, commInterfaceInfo, false);

                bool bInsert = false;
                for (int i = 0; i < UIDevices.Count; i++)
                {
                    if (String.Compare(newDevInst.Location, UIDevices[i].Location) < 0)
                    {
                        bInsert = true;
                        UIDevices.Insert(i, newDevInst);
                        break;
                    }
                }

                // Nothing sorted after the new device, so it goes at the end; this also covers an
                // empty list.
                if (!bInsert)
                {
                    UIDevices.Add(newDevInst);
                }
            }

            bDeviceUpdateInProgress = false;
        }

        public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
        {
            // can add a subhawk when dropped on master
            ModuleInfo[] info = new ModuleInfo[1];
            info[0] = new ModuleInfo();
            info[0].isIPNetwork = true;
            info[0].isInRack = false;
            info[0].networkAddressPrefix = "IP.";
            info[0].networkAddressText = "IP Address";
            info[0].moduleType = 171;
            info[0].moduleName = "Siemens S7 Enhanced Device";

            return info;
        }

        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            return new SiemensS7EnhDevInst(this, moduleInfo);
        }

        /// <summary>
        /// Returns false only when a child other than refDevice (compared by reference) already has
        /// this location, so a device may keep its own address. With no children the result is
        /// true.
        /// </summary>
        public bool IsAddressUniqueOnSubnet(DevInst refDevice, string location)
        {
            for (int i = 0; i < this.devInsts.Count; i++)
            {
                // Every child is compared by its Location, whatever its device type.
                DevInst devInst = devInsts[i] as DevInst;
                if (devInst.Location == location)
                {
                    if (devInsts[i] != refDevice)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Linear scan that returns the first UI device whose Location equals the new device's, or
        /// null when none matches.
        /// </summary>
        public override DevInst GetUIDeviceUsingAddress(DevInst newDev)
        {
            for (int i = 0; i < this.UIDevices.Count; i++)
            {
                if (this.UIDevices[i].Location == newDev.Location)
                {
                    return this.UIDevices[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the same ordering rule as UpdateDevices, so a device added here keeps UIDevices
        /// sorted by Location.
        /// </summary>
        public override void InsertUIDevice(UIConfig config, DevInst newDevInst)
        {
            // Insert newDevInst
            bool bInsert = false;
            for (int i = 0; i < UIDevices.Count; i++)
            {
                if (String.Compare(newDevInst.Location, UIDevices[i].Location) < 0)
                {
                    bInsert = true;
                    UIDevices.Insert(i, newDevInst);
                    break;
                }
            }

            if (!bInsert)
            {
                UIDevices.Add(newDevInst);
            }
        }
    }
}
