using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    /// <summary>
    /// Siemens S7 Enhanced device under a configuration driver. Its location is its IP address, and
    /// its status comes from a configuration server query instead of network enumeration.
    /// </summary>
    public class SiemensS7EnhDevInst : DevInst
    {
        public override DisplayType DisplayStatus
        {
            // Precedence matters here: an unconfigured device shows as not configured even if a
            // mismatch flag is still set, and a mismatch hides an enumeration in progress.
            get
            {
                if (!Configured)
                {
                    return DisplayType.notConfigured;
                }
                else if (bHWMismatch)
                {
                    return DisplayType.hwMismatch;
                }
                else if (IsEnumerating)
                {
                    return DisplayType.enumerating;
                }
                return DisplayType.configured;
            }
            // The assigned value is ignored; the setter only raises change notification so
            // bindings re-read the computed status.
            set
            {
                OnPropertyChanged("DisplayStatus");
            }
        }

        private int deviceEnumRetries;

        #region Properties
        public override bool IsEnumerableNetwork => false;
        public override bool CanEnumTags => true;
        #endregion // Properties

        #region Constructors

        public SiemensS7EnhDevInst(HWObject parent, string name) :
            base(parent, name)
        {
        }

        /// <summary>
        /// Constructor used when moving a config'ed list to another config'ed system
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        public SiemensS7EnhDevInst(HWObject parent, string name, string ipAddr, int ipPort, bool tls, int ccp, string rspToMs) :
            base(parent, name)
        {

            IPAddr = ipAddr;
            IPPort = ipPort;
            EnableTls = tls;
            Ccp = ccp;
            RspToMs = rspToMs;

        }

        public SiemensS7EnhDevInst(HWObject parent, ModuleInfo moduleInfo) :
            base(parent)
        {
            // Only reassigns the local parameter; the parent passed to the base constructor is the
            // one that takes effect.
            parent = moduleInfo.parent;
            Configured = true;
            CommonInit();
            // Name is taken from Location, so IPAddr must already be set when this runs, otherwise
            // Name is whatever GetLocation produced from an unset address.
            Name = Location;
        }

        public SiemensS7EnhDevInst(XmlElement elem, ConfigObjectFactory factory) :
            base(elem, factory)
        {
            Configured = true;
            ConfiguredName = Name;
            CommonInit();
        }

        #endregion // Constructors

        #region GetSetAttrsMethods
        protected override void GetAttrs(XmlElement elem)
        {
            IPAddr = elem.GetAttribute("IpAddr");
            // A missing or malformed port parses to 0 rather than throwing; the same holds for
            // CCP, and TLS falls back to false.
            int.TryParse(elem.GetAttribute("IpPort"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int p);
            IPPort = p;
            bool.TryParse(elem.GetAttribute("TLS"), out bool encryption);
            EnableTls = encryption;
            int.TryParse(elem.GetAttribute("CCP"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int ccp);
            Ccp = ccp;
            RspToMs = elem.GetAttribute("MsTo");
            // The current attribute name wins; the shorter legacy name is read only when the
            // current one is absent or empty.
            GlobalDevName = elem.GetAttribute("_GlobalDevName");
            if (GlobalDevName.Length == 0)
            {
                GlobalDevName = elem.GetAttribute("_GDevName");
            }
        }

        protected override void SetAttrs(XmlElement elem)
        {
            elem.SetAttribute("Type", "SiemensS7Enh");
            elem.SetAttribute("IpAddr", IPAddr);
            elem.SetAttribute("IpPort", IPPort.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("TLS", EnableTls.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("CCP", Ccp.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // Empty or null timeout and global name are omitted rather than written as empty
            // attributes, so a reload reads them back as empty strings.
            if (RspToMs != null && RspToMs.Length > 0)
            {
                elem.SetAttribute("MsTo", RspToMs);
            }
            if (GlobalDevName != null && GlobalDevName.Length > 0)
            {
                elem.SetAttribute("_GlobalDevName", GlobalDevName);
            }
            // Always written as TRUE on save, whatever was read.
            elem.SetAttribute("_CSTagNames", "TRUE");
            return;
        }
        #endregion // GetSetAttrsMethods

        #region Methods
        private void CommonInit()
        {
            IsBridge = false;
            IsCPU = true;
            GetLocation();
        }

        public override string DisplayName
        {
            get
            {
                return (Location + ": Siemens S7 Enhanced - " + ConfiguredName);
            }
            set
            {
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Location mirrors IPAddr and is refreshed only when this is called, so changing IPAddr
        /// later leaves Location stale until the next call.
        /// </summary>
        public override string GetLocation()
        {
            Location = IPAddr;
            return Location;
        }

        public override string GetDefaultNamePrefix()
        {
            return "SiemensS7Enh";
        }
        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
        }

        /// <summary>
        /// MemberwiseClone shares the child collections, so each one is replaced with a new
        /// collection of cloned items before returning. Only child devices get their parent
        /// repointed to the clone.
        /// </summary>
        public override object Clone()
        {
            DevInst clone = MemberwiseClone() as DevInst;
            clone.DevInsts = new ObsConfigObjCollection<DevInst>();
            // clone all DevInsts
            for (int i = 0; i < this.devInsts.Count; i++)
            {
                DevInst dev = this.devInsts[i].Clone() as DevInst;
                dev.parent = clone;
                clone.DevInsts.Add(dev);
            }

            // clone all TagInsts
            clone.TagInsts = new ObsConfigObjCollection<TagInst>();
            for (int i = 0; i < this.TagInsts.Count; i++)
            {
                TagInst tag = this.TagInsts[i].Clone() as TagInst;
                clone.TagInsts.Add(tag);
            }

            // clone all StructDefs
            clone.StructDefs = new ObsConfigObjCollection<StructDef>();
            for (int i = 0; i < this.StructDefs.Count; i++)
            {
                StructDef structDef = this.StructDefs[i].Clone() as StructDef;
                clone.StructDefs.Add(structDef);
            }
            return clone;
        }

        /// <summary>
        /// This method is called when copying from one list to another
        /// on a device in the unique config list.  This method is never
        /// called if the device is not unique.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="commInterfaceInfo"></param>
        /// <param name="hwMismatch"></param>
        /// <returns></returns>
        public override DevInst CreateAndUpdateDevice(HWObject parent, AsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
        {
            // Shallow copy: the tag and struct collections stay shared with this instance, and
            // only the device list is replaced below.
            SiemensS7EnhDevInst clone = this.MemberwiseClone() as SiemensS7EnhDevInst;
            clone.parent = parent;

            // A mismatch already recorded on this device is kept; the argument can set the flag
            // but never clear it.
            if (!clone.bHWMismatch)
            {
                clone.bHWMismatch = hwMismatch;
            }

            // create all the sub-modules
            clone.bDeviceUpdateInProgress = false;
            clone.devInsts = new ObsConfigObjCollection<DevInst>();
            if (clone.IsBridge)
            {
                // we are a mounting interface, spin the devices mounted in us
                clone.UpdateDevices(commInterfaceInfo);
            }
            else if (clone.IsCPU)
            {
                // we are a CPU, setup our lists as 'copies'
                clone.SetupDevice(commInterfaceInfo);
            }
            return clone;
        }

        public override bool LocationChanged(DevInst newDevInst)
        {
            if (this.Location == newDevInst.Location)
                return false;
            return true;
        }

        /// <summary>
        /// Called when delivering a design where this device type does not exist
        /// It's mandatory to have an M580 device in the design zone as a parent of the SiemensS7 Enhanced device 
        /// </summary>
        /// <param name="moduleInfo"></param>
        /// <returns></returns>
        public override DevInst CreateSubModule(ModuleInfo moduleInfo) 
        {
            return new SiemensS7EnhDevInst(this, moduleInfo);
        }

        /// <summary>
        /// Device has to be configured under an NOE to create it.
        /// Returning null in this method is more ethically conform than forcing an NOE creation.
        /// </summary>
        /// <param name="licenseActivation"></param>
        /// <returns></returns>
        public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation) => null;

        /// <summary>
        /// At delivery, the created device (a SiemensS7EnhDevInst instance) is created as an M580 child.
        /// Baic driver name check to ensure EditServer does not create a weird model (M580 with SiemensS7Enh children).
        /// </summary>
        /// <param name="futureParent"></param>
        /// <returns></returns>
        public override bool CanBeChildOf(HWObject futureParent)
        {
            // Ordinal-insensitive rules are not applied; the driver names must match exactly,
            // including case, for the parent to be accepted.
            if (string.Compare(DriverName, futureParent.DriverName) != 0)
            {
                return false;
            }
            return true;
        }

        public override UIDevSchema GetSchema(string devName)
        {
            return new UIDevSchema(this, devName);
        }

        public override UIDevSchema GetSchema(string devName, Config config, XmlDocument doc)
        {
            return new UIDevSchema(devName, config, this, doc);
        }

        public override DevInst GetDeviceFromSerialNumberAndVendorID(uint serialNumber, uint vendorID) { return null; }

        public override TagInst CreateNewTag(string name, BinaryDataType type) { return new SiemensS7EnhTagInst(this, name, type); }
        public override TagInst CreateArrayChild(MbrTag tag, bool isParentArray, int subscript, UIDevSchema DevSchema)
        {
            // A child element drops the outermost dimension, e.g. dims [3,4] give a child with
            // [4], and a one-dimensional array gives a child with null dims.
            int[] parentArrayDims = tag.Type.ArrayDims;
            int[] arrayDims = null;
            if (parentArrayDims.Length > 1)
            {
                arrayDims = new int[parentArrayDims.Length - 1];
                Array.Copy(parentArrayDims, 1, arrayDims, 0, parentArrayDims.Length - 1);
            }

            // Created with the parent's full dims so ResolveReferences sees the original type; the
            // reduced dims are applied only afterwards.
            SiemensS7EnhTagInst childTag = new SiemensS7EnhTagInst(this, DevSchema.GetArrayName(tag.TagInst.Name, isParentArray, subscript), new BinaryDataType(tag.TagInst.Type.BinBaseType, tag.TagInst.Type.StructName, tag.TagInst.Type.ElementSize, tag.TagInst.Type.ArrayDims));
            childTag.ResolveReferences(null, StructDefs);
            childTag.Type.ArrayDims = arrayDims;
            childTag.S7EnhDaType = tag.TagInst.S7EnhDaType;

            return childTag;
        }
        public override TagInst CreateStructChild(MbrTag tag, StructMbr mbr, UIDevSchema DevSchema)
        {
            SiemensS7EnhTagInst tagParent = tag.TagInst as SiemensS7EnhTagInst;
            SiemensS7EnhStructMbr mbrParent = mbr as SiemensS7EnhStructMbr;
            // Returns null when either the tag or the member is not of the S7 Enhanced kind, so
            // callers must handle a missing child.
            if (tagParent == null || mbrParent == null)
                return null;

            SiemensS7EnhTagInst childTag = new SiemensS7EnhTagInst(this, tag.TagInst.Name + "." + mbrParent.Name, mbrParent.Type)
            {
                IsReadonly = tag.TagInst.IsReadonly,
                S7EnhDaType = mbrParent.S7EnhDaType
            };

            return childTag;
        }

        // This device is always configured through the EditServer and doesn't support updating settings on an embedded device.
        public override void CheckDeviceStatus(ICommClient commClient, System.Windows.Threading.Dispatcher dispatcher)
        {
            // The enumerating flag stays set until GetDevInfoComplete runs, so DisplayStatus reads
            // enumerating while the query is pending unless a mismatch is already shown.
            isEnumerating = true;
            SetHWMismatch(false); // Reset to false until enumeration retrieves the status.

            // Send command to get device architecture.
            GetDevInfoCommand cmd = new GetDevInfoCommand(DevicePath);
            commClient.SendCommandAsync(cmd, null, GetDevInfoComplete, dispatcher);

        }

        /// <summary>
        /// Sets the HW mismatch around what we know about Vijeo connections. It needs to be overridden by Siemens that reads at a 1s rate.
        /// Siemens device should use its actual status to compare with its status inside Vijeo.
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="contextObj"></param>
        private void GetDevInfoComplete(CommandResponse resp, object contextObj)
        {
            isEnumerating = false;
            GetDevInfoResponse devResp = resp as GetDevInfoResponse;
            if (devResp != null)
            {
                // Only a status of 0 counts as good; any other status, or a response of another
                // type such as an error, marks a hardware mismatch.
                if (devResp.DevStatus == 0) // status is good
                {
                    SetHWMismatch(false);
                }
                else
                {
                    SetHWMismatch(true);
                }
            }
            else
            {
                SetHWMismatch(true);
            }
        }

        public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            // Reentry guard: every exit path below must clear bDeviceUpdateInProgress, or later
            // updates are silently skipped.
            if (bDeviceUpdateInProgress)
            {
                return;
            }
            bDeviceUpdateInProgress = true;
            this.configuredBridge = commInterfaceInfo.config.ResolvePath(DevicePath) as DevInst;
            if (this.DevInsts.Count > 0)
            {
                this.DevInsts.Clear();
            }

            // IsEnumerableNetwork is always false for this type, so this branch is always taken
            // and the lock-and-enumerate path is never reached from here.
            if (!IsEnumerableNetwork || commInterfaceInfo.commClient == null)
            {
                List<DevInst> devs = new List<DevInst>();
                devs.AddRange(configuredBridge.DevInsts);
                bDeviceUpdateInProgress = false;
                return;
            }
            else
            {
                // Allows ten lock attempts in total before giving up.
                this.deviceEnumRetries = SiemensS7EnhDrv.DEVICE_ENUM_RETRIES;

                // CommInterfaceInfo contains important info, including the commclient and the serial port setup info
                // asynchronously send command to the server, and then call back 
                LockCommand lockCmd = new LockCommand();
                List<Lock> locks = new List<Lock>();
                locks.Add(new Lock(LockType.Enumeration, DevicePath));
                lockCmd.Locks = locks;
                commInterfaceInfo.commClient.SendCommandAsync(lockCmd, commInterfaceInfo, LockEnumerationCallback, commInterfaceInfo.dispatcher);
            }
        }

        // call back after the lock request returns
        private void LockEnumerationCallback(CommandResponse resp, object contextObj)
        {
            AsyncCommInterfaceInfo info = contextObj as AsyncCommInterfaceInfo;
            switch (resp.Status)
            {
                case CommandResponse.CommandStatus.Success:

                    // lock request was accepted, no other client has write privilege on this device's assembly
                    // Send command to enumerate all tags
                    EnumCommand cmd = new EnumCommand(EnumCommand.Type.Devices, DevicePath, null);
                    info.commClient.SendCommandAsync(cmd, info, EnumComplete, info.dispatcher);
                    break;
                case CommandResponse.CommandStatus.LockFailed:
                    // another client has the config!
                    // retry the lock request
                    if (--deviceEnumRetries == 0)
                    {
                        bDeviceUpdateInProgress = false;
                        return;
                    }

                    LockCommand lockCmd = new LockCommand();
                    List<Lock> locks = new List<Lock>();
                    locks.Add(new Lock(LockType.Enumeration, DevicePath));
                    lockCmd.Locks = locks;
                    info.commClient.SendCommandAsync(lockCmd, info, LockEnumerationCallback, info.dispatcher);
                    break;
                case CommandResponse.CommandStatus.NotLoggedIn:
                case CommandResponse.CommandStatus.Failure:
                default:
                    bDeviceUpdateInProgress = false;
                    break;
            }
        }
        private void EnumComplete(CommandResponse resp, object contextObj)
        {
            FileCreatedResponse fileResp = resp as FileCreatedResponse;
            // Only a file-created response leads to a download; any other status is treated as
            // failure and goes straight to the unlock step.
            if (fileResp != null && fileResp.Status == CommandResponse.CommandStatus.FileCreated)
            {
                // file created, now download it
                AsyncCommInterfaceInfo info = contextObj as AsyncCommInterfaceInfo;
                DownloadFileHandler handler = new DownloadFileHandler(info.commClient);
                handler.DownloadXmlFileAsync(fileResp.FileDetails, DownloadEnumComplete, info.dispatcher, contextObj);

            }
            else // Failure
            {
                SetHWMismatch(true);
                DownloadEnumComplete(null, contextObj);
            }
        }
        private void DownloadEnumComplete(XmlDocument doc, object contextObj)
        {
            AsyncCommInterfaceInfo info = contextObj as AsyncCommInterfaceInfo;

            // Unlock device, fire and forget this command.
            UnlockCommand unlockCmd = new UnlockCommand();
            List<Lock> locks = new List<Lock>();
            locks.Add(new Lock(LockType.Enumeration, DevicePath));
            unlockCmd.Locks = locks;
            // The enumeration lock is released whether enumeration succeeded or not; the download
            // result itself is not used.
            info.commClient.SendCommandAsync(unlockCmd, info, null, null);

            bDeviceUpdateInProgress = false;
        }
        #endregion // Methods
    }
}
