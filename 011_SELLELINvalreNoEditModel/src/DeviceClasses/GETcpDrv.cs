/*
 * Defines the GE TCP/IP driver node: it chooses GETcpDevInst for children when named GETCP,
 * rebuilds its UIDevices list from its configured DevInsts sorted by CompareAddresses, and offers
 * a single catalogue entry from which new GETcpDevInst children are created.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.HWModel;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class GETcpDrv : GenericDriver
    {
        private string displayName = "GE TCP/IP";

        /// <summary>
        /// Falls back to Name when the stored display name is set to null or empty.
        /// </summary>
        public override string DisplayName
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
        /// Guards UpdateDevices against a nested call while UIDevices is being rebuilt.
        /// </summary>
        private bool bDeviceUpdateInProgress = false;

        public GETcpDrv(System.Xml.XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
        {

        }

        protected override Type GetDevInstType()
        {
            if (Name == "GETCP")
                return typeof(GETcpDevInst);
            return typeof(DevInst);
        }

        // Create a map from each DevInst object contained within this object to UIDevice objects,
        // and then perform an update on each device.
        public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            if (bDeviceUpdateInProgress)
                return;

            bDeviceUpdateInProgress = true;

            // UIDevices is cleared and refilled on every call, so it mirrors DevInsts only as of
            // the latest update.
            if (UIDevices.Count > 0)
                UIDevices.Clear();

            foreach (DevInst device in DevInsts)
            {
                DevInst uiDevice = device.CreateAndUpdateDevice(this, commInterfaceInfo, false);

                // Attempt to insert the new device at its sorted position.
                // Find the first device with a higher address.
                bool bInserted = false;
                // Inserts before the first entry with a higher address; equal addresses keep
                // DevInsts order because an equal entry does not compare below.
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

        /// <summary>
        /// The catalogue does not depend on the license: it always holds exactly one GETCP entry
        /// addressed by IP with the "IP." prefix.
        /// </summary>
        public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
        {
            ModuleInfo[] moduleInfoArray = new ModuleInfo[1];
            moduleInfoArray[0] = new ModuleInfo();
            moduleInfoArray[0].isIPNetwork = true;
            moduleInfoArray[0].isInRack = false;
            moduleInfoArray[0].networkAddressPrefix = "IP.";
            moduleInfoArray[0].networkAddressText = "IP Address";

            int nIndex = 0;

            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.GETCP;
            moduleInfoArray[nIndex].moduleName = "GE TCP Device";

            return moduleInfoArray;
        }

        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            // Every sub-module created under this driver is a GETcpDevInst, whatever moduleInfo
            // describes.
            return new GETcpDevInst(this, moduleInfo);
        }
    }
}
