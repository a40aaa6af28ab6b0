/*
 * Adapts a generic device driver to EtherNet/IP networks. The driver's Name decides which
 * device-instance class it creates. UpdateDevices rebuilds the UIDevices list from the stored
 * DevInsts, ordered by network address, and a flag keeps a second call from running while one is
 * already in progress. Two methods describe the module families that can be added under this
 * network, all addressed by IP with the "IP." prefix. CreateSubModule turns any of those
 * descriptions into a CLXBPDevInst.
 */
using System;
using SELLELIN.valreNo.CommBase.HWModel;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceClasses {
	/// <summary>
	/// The driver that is used for EtherNet/IP networks
	/// </summary>
	public class EthernetIPDrv : GenericDriver {

		private string displayName = "EtherNet/IP";
		public string DisplayName {
			get {
				// If displayName is set to null or an empty string, the getter falls back to the
				// inherited Name, so assigning null restores the default label instead of blanking
				// it.
				return String.IsNullOrEmpty(displayName)?Name:displayName;
			}
			set {
				displayName = value;
			}
		}
		/// <summary>
		/// Re-entry guard: it stays true while UpdateDevices is building the list, and any call
		/// that arrives meanwhile returns without touching UIDevices.
		/// </summary>
		bool bDeviceUpdateInProgress = false;

		public EthernetIPDrv( IXmlElement elem, IDeviceConfigObjectFactory factory ) : base ( elem, factory ) {
		}

        /// <summary>
        /// This returns a device instance type that is specific to this driver 
        /// </summary>
        /// <returns></returns>
        protected override System.Type GetDevInstType() {
            // The string switch is an exact, case-sensitive match, so only a driver named "CLXEIP"
            // gets CLXBPDevInst instances; every other name gets plain DevInst.
            switch (Name) { 
                case "CLXEIP":
                    return (typeof(CLXBPDevInst));
                default:
                    return typeof(DevInst);
            }
        }

		/// <summary>Update the list of CIP network devices</summary>
		public override void UpdateDevices( IAsyncCommInterfaceInfo commInterfaceInfo ) {
			if ( bDeviceUpdateInProgress ) {
				return;
			}
			bDeviceUpdateInProgress = true ;

			// Clear list of current devices
			if ( UIDevices.Count > 0) {
				UIDevices.Clear();
			}

			// Each stored DevInst yields a fresh device from CreateAndUpdateDevice, which receives
			// this driver and the interface info, with the flag argument false.
			foreach(DevInst devInst in DevInsts) {
				DevInst newDevice = devInst.CreateAndUpdateDevice(this, commInterfaceInfo, false);

				// Insert device sorted
				bool bInserted = false;
				// Insertion sort: the new device goes before the first entry whose address
				// compares greater. For example, with existing addresses A and C, a new B is
				// inserted at index 1. Only a strictly negative comparison inserts, so devices
				// with equal addresses keep their arrival order.
				for(int i=0;i<UIDevices.Count;i++) {
					if ( SELLELIN.valreNo.CommBase.DeviceModel.HWObject.CompareAddresses( newDevice.NetworkAddress, null, UIDevices[i].NetworkAddress, null ) < 0 ) {
						bInserted = true;
						UIDevices.Insert(i, newDevice);
						break;
					}
				}
				// The list was empty, or no existing address compared greater, so the device goes
				// at the end.
				if (!bInserted) {
					UIDevices.Add(newDevice);
				}
			}
			bDeviceUpdateInProgress = false;
		}

		public override SELLELIN.valreNo.CommBase.DeviceModel.ModuleInfo[] GetSubModuleInfo() {
			// All six entries share IP addressing (not in a rack, "IP." prefix). After the loop,
			// each index gets its module family and its display name; the array order is the order
			// callers receive.
			ModuleInfo[] sModules = new ModuleInfo[6];

			for ( int i = 0; i < 6; i++) {
				sModules[i] = new ModuleInfo();
				sModules[i].isIPNetwork = true;
				sModules[i].isInRack = false;
				sModules[i].networkAddressPrefix = "IP.";
				sModules[i].networkAddressText = "IP Address";
			}
			sModules[0].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixRemoteEthernetBridge;
			sModules[0].moduleName = "Logix EtherNet/IP Bridge";
			sModules[1].moduleType = (int)CLXBPDevInst.EModuleFamily.PLC5CPU;
			sModules[1].moduleName = "PLC-5";
			sModules[2].moduleType = (int)CLXBPDevInst.EModuleFamily.SLC500CPU;
			sModules[2].moduleName = "SLC 500";
			sModules[3].moduleType = (int)CLXBPDevInst.EModuleFamily.CompactLogixCPU;
			sModules[3].moduleName = "CompactLogix";
			sModules[4].moduleType = (int)CLXBPDevInst.EModuleFamily.FlexLogixCPU;
			sModules[4].moduleName = "FlexLogix";
			sModules[5].moduleType = (int)CLXBPDevInst.EModuleFamily.MicroLogixCPU;
			sModules[5].moduleName = "MicroLogix";
			return sModules;
		}

		public override ModuleInfo[] GetLogixSubModuleInfo() {
			// This is the reduced set: only the EtherNet/IP bridge and CompactLogix, with the same
			// IP addressing settings as GetSubModuleInfo.
			ModuleInfo[] sModules = new ModuleInfo[2];

			for ( int i = 0; i < 2; i++ ) {
				sModules[i] = new ModuleInfo();
				sModules[i].isIPNetwork = true;
				sModules[i].isInRack = false;
				sModules[i].networkAddressPrefix = "IP.";
				sModules[i].networkAddressText = "IP Address";
			}
			sModules[0].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixRemoteEthernetBridge;
			sModules[0].moduleName = "Logix EtherNet/IP Bridge";
			sModules[1].moduleType = (int)CLXBPDevInst.EModuleFamily.CompactLogixCPU;
			sModules[1].moduleName = "CompactLogix";
			return sModules;
		}

        /// <summary>
        /// Every sub-module becomes a CLXBPDevInst, whatever the driver Name or
        /// moduleInfo.moduleType, even when GetDevInstType would pick DevInst.
        /// </summary>
        public override DevInst CreateSubModule ( ModuleInfo moduleInfo ) {
			return new CLXBPDevInst(this, moduleInfo);
		}
    }
}
