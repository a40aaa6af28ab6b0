/*
 * Represents a Modbus device that is either a master port (bridge) or a node (CPU), chosen by
 * whether IoPort is set. With IoPort it carries only an IP address and port; without it, it
 * carries node number, timing, retry and register-handling settings. The same split drives XML
 * import, SetAttrs export and CanBeChildOf. Masters rebuild their children from the configured
 * device at DevicePath, the catalogue offers a single Modbus Node entry, and
 * GetRegAddrTypeChangeTagEdits queues re-addressing edits for 32-bit array element tags.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.DeviceClasses
{
    public class ModbusDevInst : DevInst
    {
        #region Variables
        /// <summary>
        /// Non-empty marks this device as a master port; empty or null marks it as a node, which
        /// decides IsBridge and IsCPU on import and the attribute set written by SetAttrs.
        /// </summary>
        public string IoPort;

        private string messageIdle;
        private int retries;
        private string regAddrType;
        private string maxDataBytes;
        private string maxDataByteReadGap;
        private string singleRegWrites;
        private string combineDifferentDataTypes;
        #endregion

        /// <summary>
        /// Alias for the inherited Node number.
        /// </summary>
        public int NodeAddr
        {
            get { return Node; }
            set { Node = value; }
        }
        public override bool UsesTimeout
        {
            get
            {
                return false;
            }
        }

        public string MessageIdle
        {
            get { return messageIdle; }
            set { messageIdle = value; }
        }
        public int Retries
        {
            get { return retries; }
            set { retries = value; }
        }
        public string RegAddrType
        {
            get { return regAddrType; }
            set { regAddrType = value; }
        }
        public string MaxDataBytes
        {
            get { return maxDataBytes; }
            set { maxDataBytes = value; }
        }
        public string MaxDataByteReadGap
        {
            get { return maxDataByteReadGap; }
            set { maxDataByteReadGap = value; }
        }
        public string SingleRegWrites
        {
            get { return singleRegWrites; }
            set { singleRegWrites = value; }
        }
        public string CombineDifferentDataTypes
        {
            get { return combineDifferentDataTypes; }
            set { combineDifferentDataTypes = value; }
        }

        /// <summary>
        /// Shows hwMismatch whenever the mismatch flag is set and configured otherwise; the setter
        /// ignores its value and only raises a change notification.
        /// </summary>
        public override DevInst.DisplayType DisplayStatus
        {
            get
            {
                if (bHWMismatch)
                    return DisplayType.hwMismatch;
                else
                    return DisplayType.configured;
            }
            set { OnPropertyChanged("DisplayStatus"); }
        }

        public override bool CanEditTags { get { return true; } }

        /// <summary>
        /// Both name-based constructors enable the IP port with 502 as its number; the second also
        /// fills address, node and response timeout.
        /// </summary>
        public ModbusDevInst(HWObject parent, string name) : base(parent, name)
        {
            UsesIPPort = true;
            IPPort = 502;
        }

        public ModbusDevInst(HWObject parent, string name, string ipAddr, int node, string rspToMs) : base(parent, name)
        {
            IPAddr = ipAddr;
            Node = node;
            RspToMs = rspToMs;
            UsesIPPort = true;
            IPPort = 502;
        }

        public ModbusDevInst(HWObject parent, ModuleInfo moduleInfo) : base(parent)
        {
            parent = moduleInfo.parent;
            Configured = true;
            ModName = moduleInfo.moduleName;
            IsIPNetwork = moduleInfo.isIPNetwork;
            NetworkAddressPrefix = moduleInfo.networkAddressPrefix;
            NetworkAddressText = moduleInfo.networkAddressText;

            // A module type other than MBM or NODE matches neither case, so IoPort stays null and
            // IsBridge and IsCPU are not set here.
            switch (moduleInfo.moduleType)
            {
                case (short)Config.EnumHWType.MBM:
                    IoPort = "TCP";
                    IsBridge = true;
                    IsCPU = false;
                    // A single space, not empty: string.IsNullOrEmpty treats it as set, so
                    // SetAttrs writes IpAddr " :502" until a real address is entered, and
                    // ModifyNetworkAddress takes the IPAddr branch when Slot is -1.
                    IPAddr = " ";
                    break;
                case (short)Config.EnumHWType.NODE:
                    IsBridge = false;
                    IsCPU = true;
                    Node = 0;
                    break;
            }
            UsesIPPort = true;
            IPPort = 502;
            CommonInit();
        }
        #region Import

        /// <summary>
        /// Loads a device from XML; an absent IoPort attribute yields an empty string and so
        /// selects the node branch.
        /// </summary>
        public ModbusDevInst(XmlElement elem, ConfigObjectFactory factory) : base(elem, factory)
        {
            Configured = true;
            ConfiguredName = Name;
            UsesIPPort = true;

            IoPort = elem.GetAttribute("IoPort");

            if (string.IsNullOrEmpty(IoPort))
            {
                // Node is passed as an out argument, so a missing or non-integer NodeAddr sets it
                // to 0 rather than throwing; Retries behaves the same.
                Int32.TryParse(elem.GetAttribute("NodeAddr"), NumberStyles.Integer, CultureInfo.InvariantCulture, out Node);
                RspToMs = elem.GetAttribute("RspToMs");
                messageIdle = elem.GetAttribute("MsgIdleMs");
                Int32.TryParse(elem.GetAttribute("Retries"), NumberStyles.Integer, CultureInfo.InvariantCulture, out retries);
                regAddrType = elem.GetAttribute("RegAddrType");
                maxDataBytes = elem.GetAttribute("MaxDataBytes");
                maxDataByteReadGap = elem.GetAttribute("MaxDataByteReadGap");
                singleRegWrites = elem.GetAttribute("WriteSingleRC");
                // TestRegType is stored inverted: "ON" means do not combine data types, and any
                // other value, including a missing attribute, turns combining on.
                if (elem.GetAttribute("TestRegType") == "ON")
                    combineDifferentDataTypes = "OFF";
                else
                    combineDifferentDataTypes = "ON";
            }
            else
            {
                string ipAddr = elem.GetAttribute("IpAddr");
                // IpAddr is split at the first colon into address and port, so "host:5020" gives
                // "host" and 5020. A port that does not parse, as in "host:", and a value with no
                // colon both fall back to 502.
                int indexColon = ipAddr.IndexOf(':');
                if (indexColon != -1)
                {
                    IPAddr = ipAddr.Substring(0, indexColon);

                    ++indexColon;
                    int ipPort;
                    if (!Int32.TryParse(ipAddr.Substring(indexColon, ipAddr.Length - indexColon), NumberStyles.Integer, CultureInfo.InvariantCulture, out ipPort))
                        ipPort = 502;
                    IPPort = ipPort;
                }
                else
                {
                    IPAddr = ipAddr;
                    IPPort = 502;
                }
            }

            // IsBridge and IsCPU are set from the same IoPort test, so the two flags are always
            // opposite for an imported device.
            if (string.IsNullOrEmpty(IoPort))
            {
                IsBridge = false;
                IsCPU = true;
            }
            else
            {
                IsBridge = true;
                IsCPU = false;
            }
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
        /// Masters and nodes are both exported with Type "MBM"; IoPort, as tested on import, tells
        /// them apart.
        /// </summary>
        protected override void SetAttrs(XmlElement elem)
        {
            elem.SetAttribute("Type", "MBM");
            // C/S using decorated symbols (square brackets) names inside comm drivers components.
            // The _CSTagNames instructs the driver to pass decorated symbols to sdkOPCLookupNames as is,
            // instead of automatically replacing square brackets with underscore.
            elem.SetAttribute("_CSTagNames", "TRUE");
            // Node settings are written only for nodes and IoPort/IpAddr only for masters,
            // matching what the XML constructor reads for each kind.
            if (string.IsNullOrEmpty(IoPort))
            {
                elem.SetAttribute("NodeAddr", Node.ToString(CultureInfo.InvariantCulture.NumberFormat));
                elem.SetAttribute("RspToMs", RspToMs);
                elem.SetAttribute("MsgIdleMs", messageIdle);
                elem.SetAttribute("Retries", Retries.ToString(CultureInfo.InvariantCulture.NumberFormat));
                elem.SetAttribute("RegAddrType", regAddrType);
                elem.SetAttribute("MaxDataBytes", maxDataBytes);
                elem.SetAttribute("MaxDataByteReadGap", maxDataByteReadGap);
                elem.SetAttribute("WriteSingleRC", singleRegWrites);
                // Reverses the inversion applied on import: "ON" is written as TestRegType "OFF".
                // Any other value, including null on a device never imported, is written as "ON",
                // which a later import reads back as combining off.
                if (combineDifferentDataTypes == "ON")
                    elem.SetAttribute("TestRegType", "OFF");
                else
                    elem.SetAttribute("TestRegType", "ON");
                // Global device name and status tag path are written only when non-empty.
                if (GlobalDevName != null && GlobalDevName.Length > 0)
                {
                    elem.SetAttribute("_GlobalDevName", GlobalDevName);
                }
                if (StatusTagPath != null && StatusTagPath.Length > 0)
                {
                    elem.SetAttribute("_StatusTag", StatusTagPath);
                }
            }
            else
            {
                elem.SetAttribute("IoPort", IoPort);
                // A master with no address gets no IpAddr attribute; otherwise the port is
                // appended after a colon in invariant digits, so address "host" with port 502
                // gives "host:502".
                if (!string.IsNullOrEmpty(IPAddr))
                    elem.SetAttribute("IpAddr", IPAddr + ':' + IPPort.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
        }

        private void CommonInit()
        {
            GetLocation();
        }

        public override string GetDefaultNamePrefix()
        {
            return "Modbus";
        }

        /// <summary>
        /// devInst must be a ModbusDevInst or the cast yields null and the reads throw. IoPort is
        /// copied too, so this device takes on the source's master-or-node kind for export, though
        /// IsBridge and IsCPU are not changed here.
        /// </summary>
        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            ModbusDevInst modDevInst = devInst as ModbusDevInst;
            messageIdle = modDevInst.messageIdle;
            this.Retries = modDevInst.Retries;
            regAddrType = modDevInst.regAddrType;
            maxDataBytes = modDevInst.maxDataBytes;
            maxDataByteReadGap = modDevInst.maxDataByteReadGap;
            singleRegWrites = modDevInst.singleRegWrites;
            combineDifferentDataTypes = modDevInst.combineDifferentDataTypes;
            IoPort = modDevInst.IoPort;
        }

        /// <summary>
        /// Replaces the collections shared by MemberwiseClone with new ones holding clones,
        /// reparenting cloned child devices to the copy.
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
            if (bDeviceUpdateInProgress)
                return;

            bDeviceUpdateInProgress = true;

            // Children come from the configured device found at DevicePath, which must resolve to
            // a DevInst or the loop throws; this object's own list is cleared and refilled in
            // address order.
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

        /// <summary>
        /// Makes a shallow copy for the given parent with its own empty child list, then refreshes
        /// it: a master rebuilds its children through UpdateDevices, a node calls SetupDevice. A
        /// mismatch already set on this device survives even if hwMismatch is false.
        /// </summary>
        public override DevInst CreateAndUpdateDevice(HWObject parent, AsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
        {
            ModbusDevInst device = MemberwiseClone() as ModbusDevInst;
            device.parent = parent;

            if (device.bHWMismatch == false)
                device.bHWMismatch = hwMismatch;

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
        /// Stores the edited NetworkAddress in the first address kind in use: Slot when not -1,
        /// then IPAddr when not empty, then Node when not -1. For a node with prefix "Node." and
        /// address "3", Node becomes 3 and Location "Node.3", plus Channel when set. int.Parse
        /// throws on non-integer text; otherwise the result is true.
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

            if (string.IsNullOrEmpty(Channel))
                Location = NetworkAddressPrefix + NetworkAddress;
            else
                Location = NetworkAddressPrefix + NetworkAddress + Channel;

            return true;
        }

        /// <summary>
        /// Sub-modules created under a Modbus device are Modbus devices built from the catalogue
        /// entry, which GetSubModuleInfo limits to a node.
        /// </summary>
        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            return new ModbusDevInst(this, moduleInfo);
        }

        /// <summary>
        /// The single catalogue entry is a Modbus node addressed by node number, not IP, with the
        /// "Node." prefix; the license is not consulted.
        /// </summary>
        public override ModuleInfo[] GetSubModuleInfo(LicenseActivation licenseActivation)
        {
            ModuleInfo[] moduleInfoArray = new ModuleInfo[1];
            moduleInfoArray[0] = new ModuleInfo();
            moduleInfoArray[0].isIPNetwork = false;
            moduleInfoArray[0].isInRack = false;
            moduleInfoArray[0].networkAddressPrefix = "Node.";
            moduleInfoArray[0].networkAddressText = "Node Number";

            int nIndex = 0;

            moduleInfoArray[nIndex].moduleType = (short)Config.EnumHWType.NODE;
            moduleInfoArray[nIndex].moduleName = "Modbus Node";

            return moduleInfoArray;
        }

        /// <summary>
        /// A master port is refused by every parent; a node is accepted only under a parent whose
        /// DriverName matches case-sensitively.
        /// </summary>
        public override bool CanBeChildOf(HWObject futureParent)
        {
            if (string.Compare(DriverName, futureParent.DriverName) != 0)
                return false;

            if (IsBridge)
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
            return new ModbusTagInst(this, name, type);
        }

        /// <summary>
        /// Derives an array element tag: null when the source is not a ModbusTagInst, otherwise a
        /// schema-named tag whose dimensions drop the first one ([4,3] becomes [3], [4] becomes
        /// null) after struct references are resolved, and whose address is offset from the parent
        /// by CalculateMBAddress.
        /// </summary>
        public override TagInst CreateArrayChild(MbrTag tag, bool isParentArray, int subscript, UIDevSchema DevSchema)
        {
            ModbusTagInst parentTag = tag.TagInst as ModbusTagInst;
            if (parentTag == null)
                return null;

            int[] parentArrayDims = tag.Type.ArrayDims;
            int[] arrayDims = null;
            if (parentArrayDims.Length > 1)
            {
                arrayDims = new int[parentArrayDims.Length - 1];
                System.Array.Copy(parentArrayDims, 1, arrayDims, 0, parentArrayDims.Length - 1);
            }
            ModbusTagInst tagInst = new ModbusTagInst(this, DevSchema.GetArrayName(tag.TagInst.Name, isParentArray, subscript),
                new BinaryDataType(tag.TagInst.Type.BinBaseType, tag.TagInst.Type.StructName, tag.TagInst.Type.ElementSize, tag.TagInst.Type.ArrayDims));
            tagInst.ResolveReferences(null, StructDefs);
            tagInst.Type.ArrayDims = arrayDims;
            tagInst.CalculateMBAddress(parentTag, subscript);

            return tagInst;
        }

        /// <summary>
        /// Builds edits that recompute the addresses of 32-bit array element tags; it only adds
        /// commands to compositeCmd and leaves the tags themselves unchanged until the caller runs
        /// them.
        /// </summary>
        public void GetRegAddrTypeChangeTagEdits(Config config, CompositeEditCommand compositeCmd)
        {
            foreach (TagInst t in TagInsts)
            {
                // An element tag is recognised by a '[' in its name: for "Data[2]" the parent name
                // is "Data" and the text "2" between the brackets becomes a subscript using the
                // parent's type. Tags without a matching parent or closing bracket are skipped.
                int s = t.Name.IndexOf('[');
                if (s != -1)
                {
                    string name = t.Name.Substring(0, s);
                    TagInst parentTag;
                    TagInsts.TryGetValue(name, out parentTag);
                    ++s;
                    int e = t.Name.IndexOf(']', s);
                    if (e != -1 && parentTag != null)
                    {
                        int subscript = TagInst.CalcArraySubscript(t.Name.Substring(s, e - s), parentTag.Type);
                        // Only INT32, UINT32 and FLOAT32 elements get an edit; a clone parented to
                        // this device receives the recomputed address and is paired with the
                        // original in an EditTagInstCommand.
                        switch (t.Type.BaseType)
                        {
                            case Config.BaseType.INT32:
                            case Config.BaseType.UINT32:
                            case Config.BaseType.FLOAT32:
                                TagInst tNew = t.Clone() as TagInst;
                                tNew.Parent = this;
                                tNew.CalculateAddress(parentTag, subscript);
                                compositeCmd.AddCommand(new EditTagInstCommand(config, Path, t, tNew, true));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }
    }
}
