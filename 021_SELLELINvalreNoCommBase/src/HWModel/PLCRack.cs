/*
 * Builds UIDevices, the rack's display list, by matching configured modules (DevInsts) with
 * modules read from hardware (EnumDevices) slot by slot. Without a comm client, UpdateDevices
 * builds the list synchronously from the configuration alone. With a comm client, it sends a
 * CBEnumCommand, and CBEnumComplete fills EnumDevices and calls SetupDevices. A second chain runs
 * lock, EnumCommand, XML file download, GetActualDevices and then SetupDevices, but UpdateDevices
 * does not start it. bDeviceUpdateInProgress blocks a second update until the current path
 * finishes.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.DeviceModel;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SELLELIN.valreNo.CommBase.HWModel
{
	public class PLCRack : DrvInst
	{
		public const int ENUM_CHUNK_SIZE = 16384;
		public const int DEVICE_ENUM_RETRIES = 10;

        private string displayName = "ControlLogix Rack";
        /// <summary>
        /// Setting null or an empty string makes the getter fall back to Name.
        /// </summary>
        public string DisplayName {
            get {
                if (string.IsNullOrEmpty(this.displayName)) {
                    return this.Name;
                }
                return this.displayName;
            }
            set {
                this.displayName = value;
            }
        }

        public PLCRack(string name)
			: base(name)
		{
		}

		public PLCRack(IXmlElement elem, IDeviceConfigObjectFactory factory)
			: base(elem, factory)
		{
		}


		/// <summary>
		/// Only a rack named "CLXBP" uses the CLXBP module class; any other name uses the plain
		/// DevInst type.
		/// </summary>
		protected override Type GetDevInstType()
		{
			switch (Name)
			{
				case "CLXBP":
					return typeof(CLXBPDevInst);
				default:
					return typeof(DevInst);
			}
		}

		public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
		{
			// A call made while an update is still running is dropped rather than queued.
			if (bDeviceUpdateInProgress) return;
			bDeviceUpdateInProgress = true;

			// The display list and rack size are reset first, so each update rebuilds them from
			// scratch.
			if (UIDevices.Count > 0)
			{
				UIDevices.Clear();
			}
			EnumRackSize = 0;

			// there is no comm support so can't enumerate
			// build the display list from the configuration list instead
			if (!commInterfaceInfo.HasCommClient())
			{
				// Without a comm client, walks slot numbers upward until every configured module
				// has been placed, so gaps in slot numbering are skipped. The walk stops after the
				// highest configured slot number, so a module whose address never matches a slot
				// string is not placed.
				int propEnumTotal = 0;
				int devToMap = 0;
				// Starting at -1 means that when no configured address parses as an integer, the
				// walk below never runs. For example, addresses "0", "3" and "x" give maxSlot 3.
				int maxSlot = -1;
				foreach (var configured in DevInsts)
				{
					int slot;
					if (int.TryParse(configured.NetworkAddress, NumberStyles.Integer, CultureInfo.InvariantCulture, out slot) && slot > maxSlot)
					{
						maxSlot = slot;
					}
				}
				// With configured slots "0" and "3", slots 0 to 3 are visited and two modules are
				// placed. The count then reaches DevInsts.Count, so the loop exits.
				while (propEnumTotal < DevInsts.Count && devToMap <= maxSlot)
				{
					string physSlot = devToMap.ToString();
					DevInst nextConfigured = GetConfiguredDevice(physSlot);
					if (nextConfigured != null)
					{
						propEnumTotal++;
						// No hardware was read here, so the rack's own bHWMismatch value is passed
						// instead of a per-module comparison.
						DevInst nextDisplay = nextConfigured.CreateAndUpdateDevice(this, commInterfaceInfo, bHWMismatch);
						UIDevices.Add(nextDisplay);
					}

                    devToMap++;
				}
                bDeviceUpdateInProgress = false;
            }
            else
            {
                // get enumeration, devices are set up when the command completes
                CBEnumCommand enumCommand = new CBEnumCommand(CBEnumCommand.Type.Devices, "Enum" + Name, DevicePath, 10000);
                // The callbacks cast their context object to IAsyncCommInterfaceInfo.
                commInterfaceInfo.SendCommandAsync(enumCommand, CBEnumComplete);
            }
		}


		/// <summary>
		/// Pre-decremented on each LockFailed response; reaching exactly zero ends the retry chain
		/// and clears the in-progress flag.
		/// </summary>
		private int deviceEnumRetries;
		private bool bDeviceUpdateInProgress;
		/// <summary>
		/// On Success it sends an EnumCommand for DevicePath and continues in EnumComplete.
		/// LockFailed requests the ENUMERATION lock again, and every other status ends the update.
		/// </summary>
		private void LockEnumerationCallback(CommandResponse resp, object contextObj)
		{
			IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;
			switch (resp.Status)
			{
				case CommandResponse.CommandStatus.Success:
					EnumCommand eCmd = new EnumCommand(EnumCommand.Type.Devices, DevicePath, null);
					commInterfaceInfo.SendCommandAsync(eCmd, EnumComplete);
					break;
				case CommandResponse.CommandStatus.LockFailed:
					if (--deviceEnumRetries == 0)
					{
                        bDeviceUpdateInProgress = false;
                        break;
					}
					LockCommand lockCmd = new LockCommand();
					List<Lock> locks = new List<Lock>();
					locks.Add(new Lock(LockType.ENUMERATION, DevicePath));
					lockCmd.Locks = locks;
					commInterfaceInfo.SendCommandAsync(lockCmd, LockEnumerationCallback);
					break;
				case CommandResponse.CommandStatus.Failure:
				case CommandResponse.CommandStatus.NotLoggedIn:
				default:
                    bDeviceUpdateInProgress = false;
                    break;
			}
		}

		/// <summary>
		/// Any response other than a FileCreatedResponse with FileCreated status passes a null
		/// document on. That leaves EnumDevices empty and the rack size 0, so SetupDevices then
		/// shows every configured module as mismatched.
		/// </summary>
		private void EnumComplete(CommandResponse resp, object contextObj)
		{
			FileCreatedResponse fileCreated = resp as FileCreatedResponse;
			if (fileCreated != null && fileCreated.Status == CommandResponse.CommandStatus.FileCreated)
			{
				IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;
				commInterfaceInfo.DownloadXmlFileAsync(fileCreated.FileDetails, DownloadEnumComplete);
			}
			else
			{
				DownloadEnumComplete(null, contextObj);
			}
		}

		private void DownloadEnumComplete(IXmlDocument doc, object contextObj)
		{
			IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;
			// The rack size read from the document is written straight into EnumRackSize through
			// the out parameter before the devices are set up.
			GetActualDevices(commInterfaceInfo.GetConfig(), doc, out EnumRackSize);
			SetupDevices(commInterfaceInfo);
		}

		private void CBEnumComplete(CommandResponse resp, object contextObj)
		{
			// Cleared first, so a failed or non-CBEnumResponse reply still reaches SetupDevices
			// with no enumerated modules and a rack size of 0.
			EnumDevices.Clear();
			EnumRackSize = 0;
			IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;
			CBEnumResponse enumResp = resp as CBEnumResponse;

			if (enumResp != null && enumResp.Status == CommandResponse.CommandStatus.Success)
			{
				var config = commInterfaceInfo.GetConfig();
				EnumRackSize = enumResp.RackSize;
				foreach (CBModuleInfo info in enumResp.modules)
				{
					CLXBPDevInst device = new CLXBPDevInst(info, info.name);
                    device.Configured = false;
					device.parent = this;
					device.ResolveReferences(config);
					// The display name is the prefix joined to the address; for example, prefix
					// "Slot." with address "3" gives "Slot.3".
					device.Name = device.NetworkAddressPrefix + device.NetworkAddress;
					EnumDevices.Add(device);
				}
			}
			SetupDevices(commInterfaceInfo);
		}
		
		/// <summary>
		/// Runs in two passes. The first covers each slot below EnumRackSize; the second appends
		/// configured modules in slots at or beyond it. It clears bDeviceUpdateInProgress at the
		/// end, so it finishes both asynchronous paths.
		/// </summary>
		private void SetupDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
		{
            for (int logicalSlti = 0; logicalSlti < EnumRackSize; logicalSlti++)
            {
                string physSlot = logicalSlti.ToString();
                DevInst nextConfigured = GetConfiguredDevice(physSlot);

                DevInst nextEnum = GetEnumDevice(physSlot);
                CLXBPDevInst enumeratedNotDisplayed = nextEnum as CLXBPDevInst;

                CLXBPDevInst configuredDevice = nextConfigured as CLXBPDevInst;
                // A configured module that is not a CLXBPDevInst counts as absent here, so the
                // slot shows the enumerated module instead.
                if (configuredDevice == null)
                {
                    if (enumeratedNotDisplayed != null)
                    {
                        // A copy is shown rather than the enumerated object itself, with this rack
                        // as its parent.
                        CLXBPDevInst dupl = enumeratedNotDisplayed.Clone() as CLXBPDevInst;
                        dupl.parent = this;
                        UIDevices.Add(dupl);
                    }
                }
                else
                {
                    // The hardware only confirms a configured module when a module is found in the
                    // same slot with the same family. Only then are serial number, vendor ID and
                    // module name copied from the hardware.
                    if (enumeratedNotDisplayed == null || enumeratedNotDisplayed.ModuleFamily != configuredDevice.ModuleFamily)
                    {
                        configuredDevice.bHWMismatch = true;
                    }
                    else
                    {
                        configuredDevice.bHWMismatch = false;
                        configuredDevice.SerialNo = enumeratedNotDisplayed.SerialNo;
                        configuredDevice.VendorID = enumeratedNotDisplayed.VendorID;
                        configuredDevice.ModName = enumeratedNotDisplayed.ModName;
                    }
                    DevInst disp = configuredDevice.CreateAndUpdateDevice(this, commInterfaceInfo, configuredDevice.bHWMismatch);
                    UIDevices.Add(disp);
                }
            }

            // For a rack size of 4 with configured slots 1 and 6, slot 1 is handled above. Slot 6
            // comes after a single EndOfRack marker and is flagged as mismatched.
            bool appendEndOfRack = true;
            for (int configuredDetect = 0; configuredDetect < DevInsts.Count; configuredDetect++)
            {
                int slotNumDetect = 0;
                // A non-numeric address fails to parse and counts as slot 0. It is then appended
                // here only when the rack size is 0.
                int.TryParse(DevInsts[configuredDetect].NetworkAddress, NumberStyles.Integer, CultureInfo.InvariantCulture, out slotNumDetect);
                if (slotNumDetect >= EnumRackSize)
                {
                    // The marker is added once, and only when hardware reported a nonzero rack
                    // size.
                    if (appendEndOfRack && EnumRackSize > 0)
                    {
                        appendEndOfRack = false;
                        UIDevices.Add(new EndOfRack());
                    }
                    DevInst configuredBeyond = DevInsts[configuredDetect].CreateAndUpdateDevice(this, commInterfaceInfo, true);
                    UIDevices.Add(configuredBeyond);
                }
            }

            bDeviceUpdateInProgress = false;
		}

		/// <summary>
		/// A null document leaves EnumDevices empty and rackSize 0. A RackSize attribute that fails
		/// to parse also gives 0.
		/// </summary>
		private void GetActualDevices(ConfigBase config, IXmlDocument enumDoc, out int rackSize)
		{
			EnumDevices.Clear();
			rackSize = 0;
			if (enumDoc == null)
			{
				return;
			}
			IXmlNode node = enumDoc.SelectSingleNode("EnumDevs");
			string szRackSize = ((IXmlElement)node).GetAttribute("RackSize");
			int.TryParse(szRackSize, NumberStyles.Integer, CultureInfo.InvariantCulture, out rackSize);
			var enumDevs = node.SelectNodes("DevInst");

            foreach (IXmlElement enumDev in enumDevs)
			{
				// Each DevInst element becomes an unconfigured module owned by this rack, named
				// from its prefix and address like the modules in CBEnumComplete.
				DevInst device = new CLXBPDevInst(enumDev, new DeviceConfigObjectFactory());
				device.Configured = false;
				device.parent = this;
				device.ResolveReferences(config);
				device.Name = device.NetworkAddressPrefix + device.NetworkAddress;
				EnumDevices.Add(device);
			}
		}
		/// <summary>
		/// Only a "CLXBP" rack can create sub-modules; other racks return null.
		/// </summary>
		public override DevInst CreateSubModule(ModuleInfo moduleInfo)
		{
			if (Name == "CLXBP")
			{
				return new CLXBPDevInst(this, moduleInfo);
			}
			return null;
		}

		/// <summary>
		/// A "CLXBP" rack offers five in-rack, non-IP module kinds, each addressed by slot number
		/// with the "Slot." prefix. Other racks get an empty array.
		/// </summary>
		public override ModuleInfo[] GetSubModuleInfo()
		{
			const int nSubModules = 5;
			ModuleInfo[] subModuleInfo;
			if (Name == "CLXBP")
			{
				subModuleInfo = new ModuleInfo[nSubModules];
				for (int i = 0; i < nSubModules; i++)
				{
					subModuleInfo[i] = new ModuleInfo();
					subModuleInfo[i].isIPNetwork = false;
					subModuleInfo[i].isInRack = true;
					subModuleInfo[i].networkAddressPrefix = "Slot.";
					subModuleInfo[i].networkAddressText = "Slot Number";
				}
				subModuleInfo[0].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixSlotEthernetBridge;
				subModuleInfo[0].moduleName = "Logix EtherNet/IP Bridge";
				subModuleInfo[1].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixSlotDHRIOBridge;
				subModuleInfo[1].moduleName = "Logix DHRIO Bridge";
				subModuleInfo[2].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixSlotDH485Bridge;
				subModuleInfo[2].moduleName = "Logix DH485 Bridge";
				subModuleInfo[3].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixSlotControlNetBridge;
				subModuleInfo[3].moduleName = "Logix ControlNet Bridge";
				subModuleInfo[4].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixCPU;
				subModuleInfo[4].moduleName = "ControlLogix";
			}
			else
			{
				subModuleInfo = new ModuleInfo[0];
			}
			return subModuleInfo;
		}
		/// <summary>
		/// Gives a two-entry subset of GetSubModuleInfo, the EtherNet/IP bridge and the CPU, with
		/// the same slot addressing; non-"CLXBP" racks get an empty array.
		/// </summary>
		public override ModuleInfo[] GetLogixSubModuleInfo()
		{
			const int nSubModules = 2;
			ModuleInfo[] subModuleInfo;
			if (Name == "CLXBP")
			{
				subModuleInfo = new ModuleInfo[nSubModules];
				for (int i = 0; i < nSubModules; i++)
				{
					subModuleInfo[i] = new ModuleInfo();
					subModuleInfo[i].isIPNetwork = false;
					subModuleInfo[i].isInRack = true;
					subModuleInfo[i].networkAddressPrefix = "Slot.";
					subModuleInfo[i].networkAddressText = "Slot Number";
				}
				subModuleInfo[0].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixSlotEthernetBridge;
				subModuleInfo[0].moduleName = "Logix EtherNet/IP Bridge";
				subModuleInfo[1].moduleType = (int)CLXBPDevInst.EModuleFamily.LogixCPU;
				subModuleInfo[1].moduleName = "ControlLogix";
			}
			else
			{
				subModuleInfo = new ModuleInfo[0];
			}
			return subModuleInfo;
		}
	}
}
