/*
 * Describes an EtherNet/IP driver node in the hardware model: it picks the device-instance class
 * for imported children, rebuilds its UIDevices list from its configured DevInsts in address
 * order, and supplies the catalogue of sub-modules that may be added under it. The catalogue
 * depends on the license and on SystemLimits, and every entry is marked as an IP network device
 * outside a rack with the "IP." address prefix. Any sub-module created from a catalogue entry
 * becomes a CLXBPDevInst, whatever module type the entry names.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class EthernetIPDrv : GenericDriver
    {
        private string displayName = "EtherNet/IP";

        /// <summary>
        /// Returns the stored display name, or the driver's Name when the stored value has been set
        /// to null or an empty string.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return string.IsNullOrEmpty(displayName) ? Name : displayName;
            }
            set
            {
                displayName = value;
            }
        }

        /// <summary>
        /// Set for the duration of UpdateDevices so that a nested call made while the list is being
        /// rebuilt returns without touching UIDevices.
        /// </summary>
        private bool bDeviceUpdateInProgress = false;

        public EthernetIPDrv(XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
        {

        }

        /// <summary>
        /// Chooses the class for child device instances by this driver's Name: only a driver named
        /// CLXEIP gets CLXBPDevInst children, and any other name gets plain DevInst.
        /// </summary>
        protected override Type GetDevInstType()
        {
            if (Name == "CLXEIP")
                return typeof(CLXBPDevInst);
            return typeof(DevInst);
        }

        // Create a map from each DevInst object contained within this object to UIDevice objects,
        // and then perform an update on each device.
        public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            if (bDeviceUpdateInProgress)
                return;

            bDeviceUpdateInProgress = true;

            // UIDevices is rebuilt from scratch on every call, so entries from an earlier update
            // are dropped before the configured DevInsts are walked again.
            if (UIDevices.Count > 0)
                UIDevices.Clear();

            foreach (DevInst device in DevInsts)
            {
                DevInst uiDevice = device.CreateAndUpdateDevice(this, commInterfaceInfo, false);

                // Attempt to insert the new device at its sorted position.
                // Find the first device with a higher address.
                bool bInserted = false;
                // Insertion sort on CompareAddresses: with entries at addresses ordered A, C and a
                // new device B between them, the loop stops at C's index and B lands there. An
                // equal address does not compare below, so equal addresses keep their DevInsts
                // order.
                for (int n = 0; n < UIDevices.Count; n++)
                {
                    if (CompareAddresses(uiDevice.NetworkAddress, UIDevices[n].NetworkAddress) < 0)
                    {
                        bInserted = true;
                        UIDevices.Insert(n, uiDevice);
                        break;
                    }
                }

                if (!bInserted)
                    UIDevices.Add(uiDevice);
            }

            bDeviceUpdateInProgress = false;
        }

        public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
        {
            // When SystemLimits restricts the product to CompactLogix control, the shorter list
            // from GetLimitedSubModuleInfo replaces the full one.
            if (SystemLimits.Instance.ControlCompactLogixOnly)
            {
                return GetLimitedSubModuleInfo(licenseActivation);
            }

            // The array size must match the entries filled below: 6 fixed controller families,
            // plus 1 when ControlLogix is licensed. Unlicensed, nIndex runs 0 to 5; licensed, the
            // bridge takes slot 0 and the rest shift to 1 to 6.
            int nNumSubModuleInfo = licenseActivation.IsControlLogixLicensed() ? 7 : 6;

            ModuleInfo[] moduleInfoArray = new ModuleInfo[nNumSubModuleInfo];
            for (int n = 0; n < nNumSubModuleInfo; n++)
            {
                moduleInfoArray[n] = new ModuleInfo();
                moduleInfoArray[n].isIPNetwork = true;
                moduleInfoArray[n].isInRack = false;
                moduleInfoArray[n].networkAddressPrefix = "IP.";
                moduleInfoArray[n].networkAddressText = "IP Address";
            }

            int nIndex = 0;

            if (licenseActivation.IsControlLogixLicensed())
            {
                moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.EIP_CLP_BRIDGE;
                moduleInfoArray[nIndex].moduleName = "Logix EtherNet/IP Bridge";
                nIndex++;
            }

            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.PLC5;
            moduleInfoArray[nIndex].moduleName = "PLC-5";
            nIndex++;
            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.SLC500;
            moduleInfoArray[nIndex].moduleName = "SLC 500";
            nIndex++;
            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.CommPkCLP;
            moduleInfoArray[nIndex].moduleName = "CompactLogix";
            nIndex++;
            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.FLEXLOGIX;
            moduleInfoArray[nIndex].moduleName = "FlexLogix";
            nIndex++;
            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.MICROLOGIX;
            moduleInfoArray[nIndex].moduleName = "MicroLogix 1100/1500";
            nIndex++;
            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.MICROLOGIX_1400;
            moduleInfoArray[nIndex].moduleName = "MicroLogix 1400";

            return moduleInfoArray;
        }

        /// <summary>
        /// Builds the restricted catalogue: the Logix bridge in slot 0 when ControlLogix is
        /// licensed, followed by CompactLogix, giving 2 entries or 1.
        /// </summary>
        public ModuleInfo[] GetLimitedSubModuleInfo(LicenseActivation licenseActivation)
        {
            int nNumSubModuleInfo = licenseActivation.IsControlLogixLicensed() ? 2 : 1;

            ModuleInfo[] moduleInfoArray = new ModuleInfo[nNumSubModuleInfo];
            for (int n = 0; n < nNumSubModuleInfo; n++)
            {
                moduleInfoArray[n] = new ModuleInfo();
                moduleInfoArray[n].isIPNetwork = true;
                moduleInfoArray[n].isInRack = false;
                moduleInfoArray[n].networkAddressPrefix = "IP.";
                moduleInfoArray[n].networkAddressText = "IP Address";
            }

            int nIndex = 0;

            if (licenseActivation.IsControlLogixLicensed())
            {
                moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.EIP_CLP_BRIDGE;
                moduleInfoArray[nIndex].moduleName = "Logix EtherNet/IP Bridge";
                nIndex++;
            }

            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.CommPkCLP;
            moduleInfoArray[nIndex].moduleName = "CompactLogix";

            return moduleInfoArray;
        }

        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            // Every sub-module is created as a CLXBPDevInst; moduleInfo is passed through for that
            // class to read.
            return new CLXBPDevInst(this, moduleInfo);
        }
    }
}
