/*
 * Represents a GE TCP controller as a device instance: it is built either from a ModuleInfo
 * catalogue entry or from an XML element, and writes its PLC type, connection timeout, retry count
 * and password back out through SetAttrs. Clone and CreateAndUpdateDevice produce copies;
 * CreateAndUpdateDevice also refreshes the copy from the communication interface, either by
 * rebuilding child devices from the configured device found at DevicePath or by calling
 * SetupDevice for a CPU. Array element tags are derived from a parent GETcpTagInst, whose class
 * computes their register addresses.
 */
using System.Globalization;
using System.Xml;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class GETcpDevInst : DevInst
    {
        #region Variables
        private GETcpPlcType plcType;
        private int connTo;
        private int retries;
        private string password;
        #endregion

        public GETcpPlcType PlcType
        {
            get { return plcType; }
            set { plcType = value; }
        }
        public int ConnTo
        {
            get { return connTo; }
            set { connTo = value; }
        }
        public int Retries
        {
            get { return retries; }
            set { retries = value; }
        }
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        /// <summary>
        /// Reported as false for every GE TCP device.
        /// </summary>
        public override bool UsesTimeout
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The getter reports configured regardless of state; the setter ignores the assigned value
        /// and only raises a DisplayStatus change notification so bound views re-read it.
        /// </summary>
        public override DevInst.DisplayType DisplayStatus
        {
            get
            {
                return DisplayType.configured;
            }
            set { OnPropertyChanged("DisplayStatus"); }
        }

        public override bool CanEditTags { get { return true; } }

        /// <summary>
        /// Creates a newly added device from a catalogue entry as a CPU at node 0 with no separate
        /// IP port.
        /// </summary>
        public GETcpDevInst(HWObject parent, ModuleInfo moduleInfo) : base(parent)
        {
            parent = moduleInfo.parent;
            Configured = true;
            ModName = moduleInfo.moduleName;
            IsIPNetwork = moduleInfo.isIPNetwork;
            NetworkAddressPrefix = moduleInfo.networkAddressPrefix;
            NetworkAddressText = moduleInfo.networkAddressText;

            IsBridge = false;
            IsCPU = true;
            Node = 0;
            UsesIPPort = false;
            // CommonInit runs last, so ModName ends as "GE TCP Device" whatever moduleName the
            // catalogue entry carried.
            CommonInit();
        }
        #region Import
        /// <summary>
        /// Loads a device from XML. PlcType must name a GETcpPlcType member and ConnTo and Retries
        /// must be integers; a missing or malformed attribute makes Enum.Parse or int.Parse throw,
        /// so the device is not created.
        /// </summary>
        public GETcpDevInst(XmlElement elem, ConfigObjectFactory factory) : base(elem, factory)
        {
            Configured = true;
            ConfiguredName = Name;
            UsesIPPort = true;

            plcType = (GETcpPlcType)System.Enum.Parse(typeof(GETcpPlcType), elem.GetAttribute("PlcType"));
            connTo = int.Parse(elem.GetAttribute("ConnTo"));
            retries = int.Parse(elem.GetAttribute("Retries"));
            password = elem.GetAttribute("Password");

            CommonInit();
        }
        #endregion

        #region Export
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            SetAttrs(elem);
            return elem;
        }

        public override XmlElement ExportWithChildren(XmlDocument doc)
        {
            XmlElement elem = base.ExportWithChildren(doc);
            SetAttrs(elem);
            return elem;
        }
        #endregion

        /// <summary>
        /// Writes the GE TCP attributes onto an element produced by the base export; PlcType,
        /// ConnTo, Retries and Password are the ones the XML constructor reads back.
        /// </summary>
        protected override void SetAttrs(XmlElement elem)
        {
            elem.SetAttribute("Type", "GETCP");
            elem.SetAttribute("PlcType", plcType.ToString());
            elem.SetAttribute("IPAddr", IPAddr);
            elem.SetAttribute("RspToMs", RspToMs.ToString());
            elem.SetAttribute("ConnTo", connTo.ToString());
            elem.SetAttribute("Retries", retries.ToString());
            elem.SetAttribute("Password", password);

            // _GlobalDevName is written only when a global name is set, so an empty name leaves no
            // attribute rather than an empty one.
            if (!string.IsNullOrEmpty(GlobalDevName))
            {
                elem.SetAttribute("_GlobalDevName", GlobalDevName);
            }
        }

        private void CommonInit()
        {
            GetLocation();
            ModName = "GE TCP Device";
            IsCPU = true;
        }

        public override string GetDefaultNamePrefix()
        {
            return "GETCP";
        }

        /// <summary>
        /// devInst must be a GETcpDevInst; for any other type the as cast yields null and the field
        /// reads throw NullReferenceException.
        /// </summary>
        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            GETcpDevInst GETcpDevInst = devInst as GETcpDevInst;
            plcType = GETcpDevInst.plcType;
            connTo = GETcpDevInst.connTo;
            this.Retries = GETcpDevInst.Retries;
            password = GETcpDevInst.password;
        }

        /// <summary>
        /// MemberwiseClone shares collection references with the original, so each child collection
        /// is replaced by a new one holding clones of its items. Child devices are reparented to
        /// the copy; cloned tags and struct definitions are added as they come.
        /// </summary>
        public override object Clone()
        {
            DevInst devInst = MemberwiseClone() as DevInst;
            devInst.DevInsts = new ObsConfigObjCollection<DevInst>();
            for (int i = 0; i < this.devInsts.Count; i++)
            {
                DevInst d = this.devInsts[i].Clone() as DevInst;
                d.parent = devInst;
                devInst.DevInsts.Add(d);
            }
            devInst.TagInsts = new ObsConfigObjCollection<TagInst>();
            for (int i = 0; i < this.TagInsts.Count; i++)
            {
                TagInst tagInst = this.TagInsts[i].Clone() as TagInst;
                devInst.TagInsts.Add(tagInst);
            }
            devInst.StructDefs = new ObsConfigObjCollection<StructDef>();
            for (int i = 0; i < this.StructDefs.Count; i++)
            {
                StructDef structDef = this.StructDefs[i].Clone() as StructDef;
                devInst.StructDefs.Add(structDef);
            }
            return devInst;
        }

        // Create a map from each DevInst object contained within this object to UIDevice objects,
        // and then perform an update on each device.
        public override void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            // Uses the inherited in-progress flag to ignore a nested call while the children are
            // being rebuilt.
            if (bDeviceUpdateInProgress)
                return;

            bDeviceUpdateInProgress = true;

            // The children shown come from the configured device at DevicePath in the comm
            // interface's configuration, not from this object's own list, which is cleared first.
            // DevicePath must resolve to a DevInst; otherwise configuredBridge is null and the
            // loop throws.
            configuredBridge = commInterfaceInfo.config.ResolvePath(DevicePath) as DevInst;
            if (DevInsts.Count != 0)
                DevInsts.Clear();

            foreach (DevInst device in configuredBridge.DevInsts)
            {
                DevInst uiDevice = device.CreateAndUpdateDevice(this, commInterfaceInfo, false);

                // Attempt to insert the new device at its sorted position.
                // Find the first device with a higher address.
                bool bInserted = false;
                for (int n = 0; n < DevInsts.Count; n++)
                {
                    if (CompareAddresses(uiDevice.NetworkAddress, UIDevices[n].NetworkAddress) < 0)
                    {
                        bInserted = true;
                        DevInsts.Insert(n, uiDevice);
                        break;
                    }
                }

                if (!bInserted)
                    DevInsts.Add(uiDevice);
            }

            bDeviceUpdateInProgress = false;
        }

        public override DevInst CreateAndUpdateDevice(HWObject parent, AsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
        {
            GETcpDevInst device = MemberwiseClone() as GETcpDevInst;
            device.parent = parent;

            // The mismatch flag is only ever raised here: a copy already marked as mismatched
            // stays so even when hwMismatch is false.
            if (device.bHWMismatch == false)
                device.bHWMismatch = hwMismatch;

            // The copy gets its own empty child list, since MemberwiseClone left it sharing this
            // object's list, and UpdateDevices then fills that new list.
            device.devInsts = new ObsConfigObjCollection<DevInst>();
            if (device.IsBridge)
                device.UpdateDevices(commInterfaceInfo);
            else if (device.IsCPU)
                device.SetupDevice(commInterfaceInfo);

            return device;
        }

        public override void ResolveReferences(Config config)
        {
            base.ResolveReferences(config);
        }

        /// <summary>
        /// Writes the edited NetworkAddress into the first address kind in use, with -1 meaning
        /// unused for Slot and Node and empty meaning unused for IPAddr. Slot and Node go through
        /// int.Parse, which throws if the text is not an integer; every path that does not throw
        /// returns true.
        /// </summary>
        public override bool ModifyNetworkAddress()
        {
            // The order is important since a device can have multiple address type
            if (Slot != -1)
            {
                Slot = int.Parse(NetworkAddress, CultureInfo.InvariantCulture);
            }
            else if (!string.IsNullOrEmpty(IPAddr))
            {
                IPAddr = NetworkAddress;
            }
            else if (Node != -1)
            {
                Node = int.Parse(NetworkAddress, CultureInfo.InvariantCulture);
            }

            // Location is rebuilt from prefix and address, with Channel appended when set; with
            // prefix "IP." and no channel the result is "IP." followed by the address text.
            if (string.IsNullOrEmpty(Channel))
                Location = NetworkAddressPrefix + NetworkAddress;
            else
                Location = NetworkAddressPrefix + NetworkAddress + Channel;

            return true;
        }

        /// <summary>
        /// Accepts a parent only when its DriverName matches exactly under a case-sensitive
        /// comparison.
        /// </summary>
        public override bool CanBeChildOf(HWObject futureParent)
        {
            if (string.Compare(DriverName, futureParent.DriverName) != 0)
                return false;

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

        public override TagInst CreateNewTag(string name, BinaryDataType type)
        {
            return new GETcpTagInst(this, name, type);
        }

        /// <summary>
        /// Builds the tag for one element of an array tag, returning null when the array tag's
        /// TagInst is not a GETcpTagInst.
        /// </summary>
        public override TagInst CreateArrayChild(MbrTag tag, bool isParentArray, int subscript, UIDevSchema DevSchema)
        {
            GETcpTagInst parentTag = tag.TagInst as GETcpTagInst;
            if (parentTag == null)
                return null;

            int[] parentArrayDims = tag.Type.ArrayDims;
            int[] arrayDims = null;
            // The element keeps the remaining dimensions: [4,3] gives [3], and a one-dimension [4]
            // gives null, meaning a single element.
            if (parentArrayDims.Length > 1)
            {
                arrayDims = new int[parentArrayDims.Length - 1];
                System.Array.Copy(parentArrayDims, 1, arrayDims, 0, parentArrayDims.Length - 1);
            }
            GETcpTagInst tagInst = new GETcpTagInst(this, DevSchema.GetArrayName(tag.TagInst.Name, isParentArray, subscript),
                new BinaryDataType(tag.TagInst.Type.BinBaseType, tag.TagInst.Type.StructName, tag.TagInst.Type.ElementSize, tag.TagInst.Type.ArrayDims));
            // The new type first carries the parent's full dimensions; they are replaced with the
            // reduced set only after ResolveReferences against this device's StructDefs has run.
            tagInst.ResolveReferences(null, StructDefs);
            tagInst.Type.ArrayDims = arrayDims;
            // The element's register address is offset from the parent tag's address by the
            // subscript; see CalculateGEAddress.
            tagInst.CalculateGEAddress(parentTag, subscript);

            return tagInst;
        }
    }
}
