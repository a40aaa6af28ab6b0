/*
 * Driver for GE TCP devices on an IP network, with the GE 9070 and 9030 PLC kinds listed as an
 * enum. It picks the instance class for its devices by driver name, offers a single IP-addressed
 * sub-module kind, and creates GETcpDevInst objects for it. UpdateDevices rebuilds the UIDevices
 * list from DevInsts, using the passed comm interface to create each UI node, and keeps that list
 * sorted by network address.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.HWModel;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public enum GETcpPlcType
    {
        GE_9070 = 0,
        GE_9030
    }

    public class GETcpDrv : GenericDriver
    {
        string displayName = "GE TCP/IP";
        /// <summary>
        /// A null or empty value falls back to Name, so clearing the display name shows the
        /// driver's own name.
        /// </summary>
        public override string DisplayName 
        { 
            get 
            { 
                if (string.IsNullOrEmpty(displayName)) 
                    return Name; 
                return displayName; 
            } 
            set { displayName = value; }
        }

        public GETcpDrv(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem, factory)
        { }

        private bool bDeviceUpdateInProgress = false;

        /// <summary>
        /// Only the driver name "GETCP" gets GETcpDevInst; any other name gets the plain DevInst.
        /// </summary>
        protected override Type GetDevInstType()
        {
            switch (Name)
            {
                case "GETCP":
                    return typeof(GETcpDevInst);
                default:
                    return typeof(DevInst);
            }
        }

        public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
            // A nested call made while a rebuild is still running returns at once and leaves the
            // list as it is.
            if (bDeviceUpdateInProgress)
                return;

            bDeviceUpdateInProgress = true;

            if (UIDevices.Count > 0)
                UIDevices.Clear();

            foreach (DevInst dev in this.DevInsts)
            {
                DevInst uiNode = dev.CreateAndUpdateDevice(this, commInterfaceInfo, false);
                bool bInserted = false;
                // Each node goes before the first entry whose address compares higher. A node with
                // an address equal to an existing entry goes after it, so the list stays ascending
                // and equal addresses keep their DevInsts order.
                for (int i = 0; i < UIDevices.Count; i++)
                {
                    if (HWObject.CompareAddresses(uiNode.NetworkAddress, null, UIDevices[i].NetworkAddress, null) < 0)
                    {
                        bInserted = true;
                        UIDevices.Insert(i, uiNode);    // need to insert in ascending order
                        break;
                    }
                }
                if (!bInserted)
                {
                    UIDevices.Add(uiNode);
                }
            }

            bDeviceUpdateInProgress = false;
        }

        public override ModuleInfo[] GetSubModuleInfo()
        {
            ModuleInfo[] list = new ModuleInfo[1];
            list[0] = new ModuleInfo();
            list[0].isIPNetwork = true;
            list[0].isInRack = false;
            list[0].networkAddressPrefix = "IP.";
            list[0].networkAddressText = "IP Address";
            list[0].moduleType = DeviceType.GE_TCP;
            list[0].moduleName = "GE TCP Device";

            return list;
        }

        /// <summary>
        /// Builds a GETcpDevInst whatever module type moduleInfo names.
        /// </summary>
        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            return new GETcpDevInst(this, moduleInfo);
        }

    }
}
