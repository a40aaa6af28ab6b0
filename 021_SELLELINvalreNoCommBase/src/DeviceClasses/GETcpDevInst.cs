/*
 * Models a GE TCP controller device in the device tree: it is built either from module discovery
 * data or from a saved XML element, writes its connection settings back as XML attributes, and can
 * copy, clone and rebuild itself against a configuration. UpdateDevices and CreateAndUpdateDevice
 * work as a pair. The first rebuilds the child list from the configured device at the same path,
 * calling the second on each configured child. The second clones that child and either recurses
 * into its own children or enumerates its tags. Array tags are expanded one dimension at a time
 * through CreateArrayChild.
 */
namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    #region Using section
    using SELLELIN.Tools;
    using SELLELIN.valreNo.CommBase.DeviceModel;
    using System;
    using System.Globalization;
    using System.Xml.Serialization;
    #endregion Using section

    public class GETcpDevInst : DevInst
    {
        #region fields
        private GETcpPlcType plcType;
        private int connTo;
        private int retries;
        private string password;
        #endregion fields

        #region Properties
        public override bool UsesTimeout => false;

        public GETcpPlcType PlcType
        {
            get => this.plcType;
            set => this.plcType = value;
        }

        public int ConnTo
        {
            get => this.connTo;
            set => this.connTo = value;
        }

        public int Retries
        {
            get => this.retries;
            set => this.retries = value;
        }

        public string Password
        {
            get => this.password;
            set => this.password = value;
        }

        /// <summary>
        /// The getter always reports configured; the setter discards the value and only raises a
        /// change notification.
        /// </summary>
        public override DeviceModel.DevInst.DisplayType DisplayStatus
        {
            get => DeviceModel.DevInst.DisplayType.configured;
            set => this.OnPropertyChanged("DisplayStatus");
        }

        public override bool CanEditTags => true;
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Built from discovery data: the device is marked as a configured CPU at node 0 that is
        /// not a bridge and uses no IP port.
        /// </summary>
        public GETcpDevInst(HWObject parent, ModuleInfo moduleInfo)
            : base(parent)
        {
            parent = moduleInfo.parent;
            this.Configured = true;
            this.ModName = moduleInfo.moduleName;
            this.IsIPNetwork = moduleInfo.isIPNetwork;
            this.NetworkAddressPrefix = moduleInfo.networkAddressPrefix;
            this.NetworkAddressText = moduleInfo.networkAddressText;

            this.IsBridge = false;
            this.IsCPU = true;
            this.Node = 0;
            this.UsesIPPort = false;

            // CommonInit runs last and overwrites the ModName taken from moduleInfo with the fixed
            // device name.
            this.CommonInit();
        }

        public GETcpDevInst(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem, factory)
        {
            this.Configured = true;
            this.ConfiguredName = this.Name;
            // Unlike the discovery constructor, a device loaded from XML uses an IP port.
            this.UsesIPPort = true;
            // Enum.Parse throws on an unknown or missing PlcType name and int.Parse throws unless
            // ConnTo and Retries hold integers, so these attributes must be present in the
            // element.
            this.plcType = (GETcpPlcType)Enum.Parse(typeof(GETcpPlcType), elem.GetAttribute("PlcType"));
            this.connTo = int.Parse(elem.GetAttribute("ConnTo"));
            this.retries = int.Parse(elem.GetAttribute("Retries"));
            this.password = elem.GetAttribute("Password");

            this.CommonInit();
        }

        /// <summary>
        /// Both export paths add the same device attributes on top of what the base produced.
        /// </summary>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            this.SetAttrs(elem);
            return elem;
        }

        public override IXmlElement ExportWithChildren(IXmlDocument doc)
        {
            IXmlElement elem = base.ExportWithChildren(doc);
            this.SetAttrs(elem);
            return elem;
        }

        /// <summary>
        /// Writes the attributes the XML constructor reads back, plus IPAddr and RspToMs;
        /// _GlobalDevName is written only when non-empty.
        /// </summary>
        protected override void SetAttrs(IXmlElement elem)
        {
            elem.SetAttribute("Type", "GETCP");
            elem.SetAttribute("PlcType", this.plcType.ToString());
            elem.SetAttribute("IPAddr", this.IPAddr);
            elem.SetAttribute("RspToMs", this.RspToMs.ToString());
            elem.SetAttribute("ConnTo", this.connTo.ToString());
            elem.SetAttribute("Retries", this.retries.ToString());
            elem.SetAttribute("Password", this.password);

            if (!string.IsNullOrEmpty(this.GlobalDevName))
            {
                elem.SetAttribute("_GlobalDevName", this.GlobalDevName);
            }
        }

        private void CommonInit()
        {
            this.GetLocation();

            this.ModName = "GE TCP Device";
            this.IsCPU = true;
        }

        public override string GetDefaultNamePrefix()
        {
            return "GETCP";
        }

        /// <summary>
        /// devInst must be a GETcpDevInst, since the as-cast result is dereferenced right away.
        /// </summary>
        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            var other = devInst as GETcpDevInst;
            this.plcType = other.plcType;
            this.connTo = other.connTo;
            this.Retries = other.Retries;
            this.password = other.password;
        }

        /// <summary>
        /// MemberwiseClone alone would leave the three child collections shared with the original,
        /// so each is replaced with a new collection of cloned items; cloned child devices are
        /// re-parented to the copy, while tags and struct definitions are added without changing a
        /// parent.
        /// </summary>
        public override object Clone()
        {
            DevInst other = this.MemberwiseClone() as DevInst;
            other.DevInsts = new ObsConfigObjCollection<DevInst>();
            for (int i = 0; i < devInsts.Count; ++i)
            {
                var child = this.devInsts[i].Clone() as DevInst;
                child.parent = other;
                other.DevInsts.Add(child);
            }

            other.TagInsts = new ObsConfigObjCollection<TagInst>();
            for (int i = 0; i < TagInsts.Count; ++i)
            {
                TagInst other2 = this.TagInsts[i].Clone() as TagInst;
                other.TagInsts.Add(other2);
            }

            other.StructDefs = new ObsConfigObjCollection<StructDef>();
            for (int i = 0; i < this.StructDefs.Count; i++)
            {
                StructDef other2 = this.StructDefs[i].Clone() as StructDef;
                other.StructDefs.Add(other2);
            }

            return other;
        }

        public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
            // The flag stops a re-entrant call from rebuilding the list while a rebuild is already
            // running.
            if (bDeviceUpdateInProgress)
            {
                return;
            }
            bDeviceUpdateInProgress = true;

            // The configured counterpart is looked up by this device's path in the interface's
            // config and supplies the children to rebuild from; existing children are discarded
            // first.
            configuredBridge = commInterfaceInfo.GetConfig().ResolvePath(this.DevicePath) as DevInst;
            if (DevInsts.Count != 0)
            {
                DevInsts.Clear();
            }

            // Keeps DevInsts ordered by address: each new device goes before the first existing
            // child against which CompareAddresses returns a negative value, else at the end; with
            // children A and B comparing 1 and -1 against it, it lands at index 1, between them.
            foreach (DevInst devInst in (configuredBridge).DevInsts)
            {
                var createdDevice = devInst.CreateAndUpdateDevice(this, commInterfaceInfo, false);
                bool bFound = false;
                for (int i = 0; i < DevInsts.Count; i++)
                {
                    if (HWObject.CompareAddresses(createdDevice.NetworkAddress, null, DevInsts[i].NetworkAddress, null) < 0)
                    {
                        bFound = true;
                        DevInsts.Insert(i, createdDevice);
                        break;
                    }
                }
                if (!bFound)
                {
                    DevInsts.Add(createdDevice);
                }
            }

            bDeviceUpdateInProgress = false;
        }

        public override DevInst CreateAndUpdateDevice(HWObject parent, IAsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
        {
            // The copy gets its own empty child list so filling it leaves the original's children
            // alone; IsBridge is tested before IsCPU, so a device flagged as both rebuilds
            // children instead of enumerating tags.
            var dev = this.MemberwiseClone() as GETcpDevInst;
            dev.parent = parent;
            dev.bHWMismatch = hwMismatch;
            dev.devInsts = new ObsConfigObjCollection<DevInst>();
            if (dev.IsBridge)
            {
                dev.UpdateDevices(commInterfaceInfo);
            }
            else if (dev.IsCPU)
            {
                dev.EnumerateTags(commInterfaceInfo);
            }
            return dev;
        }

        public override void ResolveReferences(ConfigBase config)
        {
            base.ResolveReferences(config);
        }

        /// <summary>
        /// The address goes into the first field in use, in the order Slot, IPAddr, Node; Slot and
        /// Node parse it with the invariant culture and throw on non-numeric text.
        /// </summary>
        public override bool ModifyNetworkAddress()
        {
            var parentDev = parent as DevInst;
            if (this.Slot != -1)
            {
                //MODULE
                this.Slot = int.Parse(NetworkAddress, CultureInfo.InvariantCulture);
            }
            else if (!string.IsNullOrEmpty(this.IPAddr))
            {
                this.IPAddr = NetworkAddress;
            }
            else if (this.Node != -1)
            {
                this.Node = int.Parse(NetworkAddress, CultureInfo.InvariantCulture);
            }
            // Location is rebuilt from prefix, address and channel: prefix "N", address "5" and
            // channel "A" give "N5A", or "N5" when the channel is empty.
            if (string.IsNullOrEmpty(this.Channel))
            {
                this.Location = this.NetworkAddressPrefix + NetworkAddress;
            }
            else
            {
                this.Location = this.NetworkAddressPrefix + NetworkAddress + Channel;
            }

            // Reports true on every path that does not throw.
            return true;
        }

        public override bool CanBeChildOf(HWObject futureParent)
        {
            // String.Compare here is culture-sensitive and case-sensitive; only matching driver
            // names allow this device under the future parent.
            if (String.Compare(this.DriverName, futureParent.DriverName) != 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override TagInst CreateNewTag(string name, BinaryDataType type)
        {
            return new GETcpTagInst(this, name, type);
        }

        /// <summary>
        /// Returns null when tagInst is not a GETcpTagInst.
        /// </summary>
        public override TagInst CreateArrayChild(DataType tagType, TagInst tagInst, string arrayName, string arrayRegName, ObsConfigObjCollection<StructDef> structDefs, int subscript)
        {
            GETcpTagInst geTcpTagInst = tagInst as GETcpTagInst;
            if (geTcpTagInst == null)
            {
                return null;
            }
            // The child keeps all but the first dimension of tagType: {4, 8} becomes {8}, and a
            // single dimension {4} leaves null so the child has no array dimensions.
            int[] origDims = tagType.ArrayDims;
            int[] newDims = null;
            if (origDims.Length > 1)
            {
                newDims = new int[origDims.Length - 1];
                Array.Copy(origDims, 1, newDims, 0, origDims.Length - 1);
            }
            // The child's type starts as a copy of tagInst's type and is resolved against this
            // device's struct definitions. Its dimensions are then replaced before its address is
            // computed from the parent tag and subscript.
            var childTag = new GETcpTagInst(this, arrayName, new BinaryDataType(tagInst.Type.BinBaseType, tagInst.Type.StructName, tagInst.Type.ElementSize, tagInst.Type.ArrayDims));
            childTag.ResolveReferences(null, this.StructDefs);
            childTag.Type.ArrayDims = newDims;
            childTag.CalculateGEAddress(geTcpTagInst, subscript);
            return childTag;
        }
        #endregion Public methods
    }
}
