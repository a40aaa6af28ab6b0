/*
 * Builds a rack's list of UI devices in one of two ways: offline from the configured devices
 * alone, or online by locking, enumerating and downloading the rack's device list over the comm
 * client. The online path is a chain of async callbacks. UpdateDevices sends a lock,
 * LockEnumerationCallback retries the lock or sends the enumeration, EnumComplete downloads the
 * resulting XML file, and DownloadEnumComplete unlocks, parses the file through GetActualDevices
 * and merges enumerated and configured slots. bDeviceUpdateInProgress spans that whole chain, so
 * another UpdateDevices call is ignored until the chain ends. For racks named CLXBP the class also
 * supplies the device type and the list of addable sub-modules.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using SELLELIN.valreNo.EditModel.Comm;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;

namespace SELLELIN.valreNo.EditModel.HWModel
{
    public class PLCRack : DrvInst
    {
        public const int ENUM_CHUNK_SIZE = 16384;

        /// <summary>
        /// Lock attempts allowed in one online update. The counter below is reset to this and
        /// decremented on each LockFailed reply, so with 10 the update gives up after the tenth
        /// failure.
        /// </summary>
        public const int DEVICE_ENUM_RETRIES = 10;
        private int deviceEnumRetries = 0;
        /// <summary>
        /// Set at the start of UpdateDevices and cleared where the offline pass or the async chain
        /// ends. While it is set, UpdateDevices returns at once.
        /// </summary>
        private bool bDeviceUpdateInProgress = false;

        /// <summary>
        /// Falls back to Name when the stored value is null or empty, so assigning "" makes the
        /// rack show its Name instead.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(displayName))
                    return Name;
                else
                    return displayName;
            }
            set
            {
                displayName = value;
            }
        }
        private string displayName = "ControlLogix Rack";

        #region Constructors

        public PLCRack(string name) : base(name)
        {
        }

        public PLCRack(XmlElement elem, IConfigObjectFactory factory) : base(elem, factory)
        {
        }
        #endregion

        #region Access methods

        /// <summary>
        /// Racks named CLXBP use CLXBPDevInst for their devices, and every other rack name gets the
        /// plain DevInst type.
        /// </summary>
        protected override Type GetDevInstType()
        {
            if (Name == "CLXBP")
                return typeof(CLXBPDevInst);

            return typeof(DevInst);
        }

        /// <summary>
        /// Rebuilds UIDevices. Offline this finishes before returning; online it only sends the
        /// lock request, and the list is filled later by DownloadEnumComplete.
        /// </summary>
        public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            if (bDeviceUpdateInProgress)
                return;

            bDeviceUpdateInProgress = true;


            if (UIDevices.Count != 0)
            {
                UIDevices.Clear();
            }

            // Stays 0 on the offline path; online it is replaced by the RackSize read from the
            // enumeration document.
            EnumRackSize = 0;

            // Offline: walks slot addresses from 0 up until every configured device is found. The
            // loop also ends once the highest numeric address among the DevInsts is passed.
            if (commInterfaceInfo.commClient == null)
            {
                // maxAddress stays -1 when no address parses, and then the slot loop below does
                // not run at all.
                int numDevices = 0;
                int maxAddress = -1;
                for (int d = 0; d < DevInsts.Count; d++)
                {
                    int parsed;
                    // Addresses that are not integers are skipped, e.g. DevInsts at "0", "3" and
                    // "x" give maxAddress 3.
                    if (int.TryParse(DevInsts[d].NetworkAddress, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) && parsed > maxAddress)
                        maxAddress = parsed;
                }
                // Counts a hit whenever GetConfiguredDevice returns a device for the slot. E.g.
                // with devices at "0" and "3", i runs 0..3 and numDevices reaches 2 at i = 3, so
                // the loop stops there.
                for (int i = 0; numDevices < DevInsts.Count && i <= maxAddress; ++i)
                {
                    string address = i.ToString();
                    DevInst modelDevice = GetConfiguredDevice(address);
                    if (modelDevice != null)
                    {
                        ++numDevices;
                        // Offline there is no enumeration to compare against, so each device gets
                        // this rack's own bHWMismatch value.
                        DevInst uiDevice = modelDevice.CreateAndUpdateDevice(this, commInterfaceInfo, bHWMismatch);
                        UIDevices.Add(uiDevice);
                    }
                }

                bDeviceUpdateInProgress = false;
            }
            else
            {
                // Reset the retry budget for this update before the first lock request.
                deviceEnumRetries = DEVICE_ENUM_RETRIES;
                LockCommand lockCmd = new LockCommand();
                List<Lock> locks = new List<Lock>();
                // The enumeration lock is keyed on this rack's DevicePath, and
                // DownloadEnumComplete releases the same lock.
                locks.Add(new Lock(LockType.Enumeration, DevicePath));
                lockCmd.Locks = locks;

                // commInterfaceInfo travels as the context object, so each callback in the chain
                // can reach the client, dispatcher and config.
                commInterfaceInfo.commClient.SendCommandAsync(lockCmd, commInterfaceInfo, LockEnumerationCallback, commInterfaceInfo.dispatcher);
            }
        }

        /// <summary>
        /// On Success, requests a device enumeration for DevicePath. On LockFailed, resends the
        /// lock until the budget runs out. On any other status, ends the update with UIDevices left
        /// empty.
        /// </summary>
        private void LockEnumerationCallback(CommandResponse resp, object contextObj)
        {
            AsyncCommInterfaceInfo commInterfaceInfo = contextObj as AsyncCommInterfaceInfo;
            CommandResponse.CommandStatus status = resp.Status;
            switch (status)
            {
                case CommandResponse.CommandStatus.Success:
                    EnumCommand enumCmd = new EnumCommand(EnumCommand.Type.Devices, DevicePath, null);
                    commInterfaceInfo.commClient.SendCommandAsync(enumCmd, commInterfaceInfo, EnumComplete, commInterfaceInfo.dispatcher);
                    break;
                case CommandResponse.CommandStatus.LockFailed:
                    // Pre-decrement: with a budget of 10, the tenth LockFailed reaches 0 and ends
                    // the update without sending another lock.
                    if (--deviceEnumRetries == 0)
                    {
                        bDeviceUpdateInProgress = false;
                        break;
                    }

                    LockCommand lockCmd = new LockCommand();
                    List<Lock> locks = new List<Lock>();
                    locks.Add(new Lock(LockType.Enumeration, DevicePath));
                    lockCmd.Locks = locks;
                    commInterfaceInfo.commClient.SendCommandAsync(lockCmd, commInterfaceInfo, LockEnumerationCallback, commInterfaceInfo.dispatcher);
                    break;

                // Any other status clears the in-progress flag; no unlock is sent and no devices
                // are listed.
                default:
                    bDeviceUpdateInProgress = false;
                    break;
            }
        }

        /// <summary>
        /// Continues the chain only when the reply is a FileCreatedResponse with FileCreated
        /// status: the named XML file is downloaded and handed to DownloadEnumComplete.
        /// </summary>
        private void EnumComplete(CommandResponse resp, object contextObj)
        {
            FileCreatedResponse fileResponse = resp as FileCreatedResponse;
            if (fileResponse != null && fileResponse.Status == CommandResponse.CommandStatus.FileCreated)
            {
                AsyncCommInterfaceInfo commInterfaceInfo = contextObj as AsyncCommInterfaceInfo;
                DownloadFileHandler downloader = new DownloadFileHandler(commInterfaceInfo.commClient);
                downloader.DownloadXmlFileAsync(fileResponse.FileDetails, DownloadEnumComplete, commInterfaceInfo.dispatcher
                    , contextObj);
            }
            else
            {
                // A null document still runs DownloadEnumComplete, so the lock is released and the
                // flag cleared. The rack size becomes 0, and configured devices at non-negative
                // addresses are listed as mismatched with no end marker.
                DownloadEnumComplete(null, contextObj);
            }
        }

        /// <summary>
        /// Last step of the chain. It sends the unlock, fills EnumDevices and EnumRackSize from the
        /// document, then rebuilds UIDevices in two passes.
        /// </summary>
        private void DownloadEnumComplete(XmlDocument doc, object contextObj)
        {
            AsyncCommInterfaceInfo commInterfaceInfo = contextObj as AsyncCommInterfaceInfo;
            UnlockCommand unlockCmd = new UnlockCommand();
            List<Lock> locks = new List<Lock>();
            locks.Add(new Lock(LockType.Enumeration, DevicePath));
            unlockCmd.Locks = locks;
            // Null callback and dispatcher: the unlock reply is not waited for or handled.
            commInterfaceInfo.commClient.SendCommandAsync(unlockCmd, commInterfaceInfo, null, null);

            GetActualDevices(commInterfaceInfo.config, doc, out EnumRackSize);
            // For each slot below the rack size, a slot holding only an enumerated device shows a
            // clone of it attached to this rack. A slot with a configured CLXBPDevInst shows that
            // device instead.
            for (int i = 0; i < EnumRackSize; ++i)
            {
                string address = i.ToString();
                CLXBPDevInst modelDevice = GetConfiguredDevice(address) as CLXBPDevInst;
                CLXBPDevInst enumDevice = GetEnumDevice(address) as CLXBPDevInst;
                if (modelDevice == null)
                {
                    if (enumDevice != null)
                    {
                        var clone = enumDevice.Clone() as CLXBPDevInst;
                        clone.parent = this;
                        UIDevices.Add(clone);
                    }
                }
                else
                {
                    // E.g. slot 2 configured but absent from the enumeration, or holding another
                    // ModuleFamily, is flagged as mismatched. A matching family clears the flag
                    // and copies the found serial number, vendor ID and module name.
                    if (enumDevice == null || enumDevice.ModuleFamily != modelDevice.ModuleFamily)
                    {
                        modelDevice.bHWMismatch = true;
                    }
                    else
                    {
                        modelDevice.bHWMismatch = false;
                        modelDevice.SerialNo = enumDevice.SerialNo;
                        modelDevice.VendorID = enumDevice.VendorID;
                        modelDevice.ModName = enumDevice.ModName;
                    }

                    DevInst uiDevice = modelDevice.CreateAndUpdateDevice(this, commInterfaceInfo, modelDevice.bHWMismatch);
                    UIDevices.Add(uiDevice);
                }
            }

            // Second pass: configured devices at or beyond the rack size are added, always as
            // mismatched, in DevInsts order. One EndOfRack marker goes before the first of them,
            // but only when the rack size is above 0.
            bool bInsertedRackEnd = true;
            for (int i = 0; i < DevInsts.Count; i++)
            {
                int address = 0;
                // A failed parse leaves address 0, so with a rack size above 0 such a device is
                // skipped here. E.g. with size 4, a device at "6" follows the marker, while one at
                // "2" was already handled above.
                int.TryParse(DevInsts[i].NetworkAddress, NumberStyles.Integer, CultureInfo.InvariantCulture, out address);
                if (address >= EnumRackSize)
                {
                    if (bInsertedRackEnd && EnumRackSize > 0)
                    {
                        bInsertedRackEnd = false;
                        UIDevices.Add(new EndOfRack());
                    }

                    DevInst uiDevice = DevInsts[i].CreateAndUpdateDevice(this, commInterfaceInfo, true);
                    UIDevices.Add(uiDevice);
                }
            }

            bDeviceUpdateInProgress = false;
        }

        /// <summary>
        /// rackSize is 0 when the document is null or the RackSize attribute does not parse;
        /// EnumDevices is emptied before anything is read.
        /// </summary>
        private void GetActualDevices(Config config, XmlDocument enumDoc, out int rackSize)
        {
            EnumDevices.Clear();
            rackSize = 0;

            if (enumDoc == null)
                return;

            var enumDevs = enumDoc.SelectSingleNode("EnumDevs");
            XmlElement rackSizeElem = enumDevs as XmlElement;
            // Reads the RackSize attribute from the document's top-level EnumDevs node.
            int.TryParse(rackSizeElem.GetAttribute("RackSize"), NumberStyles.Integer, CultureInfo.InvariantCulture, out rackSize);

            foreach (XmlElement elem in enumDevs.SelectNodes("DevInst"))
            {
                // Each enumerated device is marked not configured, attached to this rack, resolved
                // against the config and named prefix plus address, e.g. prefix "Slot." with
                // address "3" gives "Slot.3".
                CLXBPDevInst enumDevice = new CLXBPDevInst(elem, new UIConfigObjectFactory());
                enumDevice.Configured = false;
                enumDevice.parent = this;
                enumDevice.ResolveReferences(config);
                enumDevice.Name = enumDevice.NetworkAddressPrefix + enumDevice.NetworkAddress;
                EnumDevices.Add(enumDevice);
            }
        }

        /// <summary>
        /// Only a rack named CLXBP creates sub-modules; any other name returns null.
        /// </summary>
        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            if (Name == "CLXBP")
                return new CLXBPDevInst(this, moduleInfo);
            else
                return null;
        }

        /// <summary>
        /// For a CLXBP rack, returns four slot module descriptions, or five when the license check
        /// passes. Every other rack gets an empty array.
        /// </summary>
        public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
        {
            ModuleInfo[] newModuleInfo;
            if(Name == "CLXBP")
            {
                int maxModules = 4;
                if(licenseActivation.IsControlLogixLicensed())
                    maxModules = 5;

                // All entries share the in-rack, non-IP slot addressing fields. Type and name are
                // then assigned in order below.
                newModuleInfo = new ModuleInfo[maxModules];
                for (int i = 0; i < maxModules; i++)
                {
                    newModuleInfo[i] = new ModuleInfo();
                    newModuleInfo[i].isIPNetwork = false;
                    newModuleInfo[i].isInRack = true;
                    newModuleInfo[i].networkAddressPrefix = "Slot.";
                    newModuleInfo[i].networkAddressText = "Slot Number";
                }

                // Entries 0-3 always get a type and name. Entry 4 is filled only in the licensed
                // case, which is the case that allocated it.
                int j = 0;
                newModuleInfo[j].moduleType = 1;
                newModuleInfo[j].moduleName = "Logix EtherNet/IP Bridge";
                j++;
                newModuleInfo[j].moduleType = 6;
                newModuleInfo[j].moduleName = "Logix DHRIO Bridge";
                j++;
                newModuleInfo[j].moduleType = 7;
                newModuleInfo[j].moduleName = "Logix DH485 Bridge";
                j++;
                newModuleInfo[j].moduleType = 8;
                newModuleInfo[j].moduleName = "Logix ControlNet Bridge";
                if (licenseActivation.IsControlLogixLicensed())
                {
                    j++;
                    newModuleInfo[j].moduleType = 2;
                    newModuleInfo[j].moduleName = "ControlLogix";
                }
            }
            else
            {
                newModuleInfo = new ModuleInfo[0];
            }

            return newModuleInfo;
        }
        #endregion
    }
}
