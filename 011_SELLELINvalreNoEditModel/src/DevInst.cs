using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class DevInst : HWObject, IVisitable
    {
        #region CPU/BRIDGE... EIP PROPERTIES

        //
        // CPU/Bridge specific device-specific properties.

        //
        // EtherNet properties for ControlLogix device
        public bool UsesIPPort;
        public int ipPort;

        private bool cpu;
        /// <summary>
        /// Set to true to indicate that the device is a CPU or has the CPU capability, whether or not it is the
        /// primary CPU on a network that is or can be used to configure the rest of the network.
        /// </summary>
        public bool IsCPU { get { return cpu; } set { cpu = value; } }

        private bool bridge;
        /// <summary>
        /// Set to true to indicate that the device is a rack adapter with the bridging capability. A bridge
        /// does not have to be a CPU itself, and must have at least one other CPU connected to it to support 
        /// bridging capability between adapters.
        /// </summary>
        public bool IsBridge { get { return bridge; } set { bridge = value; } }

        // This item is used by both eip adapters and xml adapters.  A rack instance may be configured to another 
        // rack instance rather than to an actual remote node.  It allows for a little more flexibility in the use
        // of rack instances.
        protected DevInst configuredBridge;
        public string GlobalDevName { get; set; }
        public string ExName { get; set; }
        public string StatusTagPath { get; set; }

        #endregion

        #region IP NETWORK


        //
        // IP network properties.

        /// <summary>
        /// Gets or sets the <see cref="bool"/> value representing whether the device has an IP network address.
        /// </summary>
        /// <returns>
        /// Returns the <see cref="bool" /> value representing whether the device has an IP network address.
        /// </returns>
        private bool ipNetwork;
        public bool IsIPNetwork { get { return ipNetwork; } set { ipNetwork = value; } }

        #endregion

        #region Enumeration And Status (DUT, CPU)

        //
        // Enumeration, compare, status check

        /// <summary>
        ///  Gets a <see cref="bool"/> value indicating whether the device is an enumerable network device.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="bool"/> value indicating whether the device is an enumerable network device.
        /// </returns>
        public virtual bool IsEnumerableNetwork
        {
            get { return false; }
        }

        /// <summary>
        /// Opens a dialog for user to change the Network Address of the device.
        /// </summary>
        public virtual bool ModifyNetworkAddress()
        {
            // Do nothing
            return true;
        }

        // Enumeration And Status (DUT, CPU)

        protected bool isEnumerating;
        public bool bDeviceUpdateInProgress
        {
            get { return isEnumerating; }
            set { isEnumerating = value; OnPropertyChanged("DisplayStatus"); }
        }
        public bool IsEnumerating
        {
            get { return this.bDeviceUpdateInProgress; }
        }

        public virtual bool IsRootEIPModule()
        {
            return false;
        }

        public virtual bool IsTimeSource { get { return false; } }

        public virtual bool IsTimeDest { get { return false; } }

        public virtual DisplayType DisplayStatus
        {
            get { return DisplayType.nonConfigurable; }
            set { OnPropertyChanged("DisplayStatus"); }
        }

        public enum DisplayType
        {
            nonConfigurable,
            notConfigured,
            configured,
            hwMismatch,
            enumerating
        }

        public void SetHWMismatch(bool value)
        {
            bHWMismatch = value;
            OnPropertyChanged("DisplayStatus");
            OnPropertyChanged("DisplayHWMismatch");
        }

        // Copy properties of a device instance.
        // This is used when applying the properties of a newly enumerated device instance to the old one.
        public virtual void CopySettings(DevInst devInst)
        {
            this.Name = devInst.Name;
            NetworkAddress = devInst.NetworkAddress;
            NetworkAddressPrefix = devInst.NetworkAddressPrefix;
            NetworkAddressText = devInst.NetworkAddressText;
            Location = devInst.Location;
            this.bridge = devInst.bridge;
            this.ipNetwork = devInst.ipNetwork;
            this.cpu = devInst.cpu;
            this.Configured = devInst.Configured;
            this.ConfiguredName = devInst.ConfiguredName;
            this.Slot = devInst.Slot;
            this.IPAddr = devInst.IPAddr;
            this.IPPort = devInst.IPPort;
            this.UsesIPPort = devInst.UsesIPPort;
            this.EnableTls = devInst.EnableTls;
            this.Ccp = devInst.Ccp;
            this.EthernetPort = devInst.EthernetPort;
            this.Node = devInst.Node;
            this.Channel = devInst.Channel;
            this.RspToMs = devInst.RspToMs;
            this.GlobalDevName = devInst.GlobalDevName;
            this.StatusTagPath = devInst.StatusTagPath;
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("DisplayStatus");
        }

        /// <summary>
        /// Keeps StructDefs sorted by name using numeric-aware, case-insensitive comparison. The
        /// new def goes before the first def that is equal or greater, so duplicates end up ahead
        /// of their existing twin.
        /// </summary>
        public void AddStructDef(StructDef structDef)
        {
            int i = 0;
            bool inserted = false;
            while (!inserted && i < this.StructDefs.Count)
            {
                if (StringUtility.CompareNumericStrings(structDef.Name, this.StructDefs[i].Name, true) <= 0)
                {
                    inserted = true;
                    this.StructDefs.Insert(i, structDef);
                }
                i++;
            }
            if (!inserted)
                this.StructDefs.Add(structDef);
        }

        // Only when network address changes

        /// <summary>
        /// Copies settings from the parameter <see cref="DevInst"/> object when network address changes.
        /// </summary>
        /// <param name="devInst">
        /// <see cref="DevInst"/> The object from which to copy settings.
        /// </param>
        public void CopyNetworkSettings(DevInst devInst)
        {
            // This must be checked before Location is overwritten, because it compares against the
            // old Location. Only names that were never customised follow the new address.
            bool equalNames = false;
            if (String.IsNullOrEmpty(ConfiguredName) || ConfiguredName == Location)
                equalNames = true;

            NetworkAddress = devInst.NetworkAddress;
            NetworkAddressPrefix = devInst.NetworkAddressPrefix;
            NetworkAddressText = devInst.NetworkAddressText;
            Location = devInst.Location;
            Slot = devInst.Slot;
            IPAddr = devInst.IPAddr;
            Node = devInst.Node;
            Channel = devInst.Channel;

            // Change the configured name to match the new address if appropriate.
            if (equalNames)
            {
                ConfiguredName = Location;
                Name = Location;
            }
        }

        /// <summary>
        /// Determines whether the network address has changed from the network address in the device instance
        /// that is the basis of this device instance.
        /// </summary>
        public virtual bool LocationChanged(DevInst newDevInst)
        {

            if (NetworkAddress == newDevInst.NetworkAddress)
                return false;

            return true;
        }

        #endregion

        #region TAGS & UDTS

        private ObsConfigObjCollection<TagInst> tagInsts = new ObsConfigObjCollection<TagInst>();
        public ObsConfigObjCollection<TagInst> TagInsts
        {
            get
            {
                return tagInsts;
            }
            set
            {
                tagInsts = value;
            }
        }

        private ObsConfigObjCollection<StructDef> structDefs = new ObsConfigObjCollection<StructDef>();
        public ObsConfigObjCollection<StructDef> StructDefs
        {
            get
            {
                return structDefs;
            }
            set
            {
                structDefs = value;
            }
        }

        public virtual bool CanEnumTags { get { return false; } }
        public virtual bool CanEditTags { get { return false; } }
        public virtual bool CanEditUDTs { get { return false; } }
        public virtual bool CanTransferTagsTo(DevInst targetDev) { return false; }

        #endregion

        #region Fields

        protected int slot = -1;
        public int Slot
        {
            get
            {
                return slot;
            }
            set
            {
                slot = value;
            }
        }

        // Ethernet/IP and Modbus/TCP address info & network adapter port info
        public string IPAddr { get; set; }

        public int IPPort
        {
            get
            {
                return ipPort;
            }
            set
            {
                ipPort = value;
            }
        }

        public bool EnableTls { get; set; }

        public virtual bool UsesTimeout
        {
            get
            {
                return true;
            }
        }

        public int Ccp { get; set; }

        // Ethernet/IP client port (transport interface port)
        public string EthernetPort { get; set; }

        public int Node = -1;
        public string RspToMs { get; set; }

        public string NetworkAddressPrefix { get; set; }
        public string NetworkAddressText { get; set; }

        /// <summary>
        /// The address kind is chosen in the order Slot, then IP address, then Node, using -1 or
        /// empty to mean unset. A device with none of these gets the prefix "Unknown." and the
        /// address "0".
        /// </summary>
        private void GetNetworkInfo()
        {
            const string slotPrefix = "Slot.";
            const string slotText = "Slot Number";
            const string ipPrefix = "IP.";
            const string ipText = "IP Address";
            const string nodePrefix = "Node.";
            const string nodeText = "Node Number";
            const string unknownPrefix = "Unknown.";
            const string unknownText = "Address";

            if (this.Slot != -1)
            {
                this.NetworkAddressPrefix = slotPrefix;
                this.NetworkAddressText = slotText;
                this.NetworkAddress = this.Slot.ToString();
                this.IsIPNetwork = false;
            }
            else if (!String.IsNullOrEmpty(this.IPAddr))
            {
                this.NetworkAddressPrefix = ipPrefix;
                this.NetworkAddressText = ipText;
                this.NetworkAddress = this.IPAddr;
                this.IsIPNetwork = true;
            }
            else if (this.Node != -1)
            {
                this.NetworkAddressPrefix = nodePrefix;
                this.NetworkAddressText = nodeText;
                this.NetworkAddress = this.Node.ToString();
                this.IsIPNetwork = false;
            }
            else
            {
                this.NetworkAddressPrefix = unknownPrefix;
                this.NetworkAddressText = unknownText;
                this.NetworkAddress = "0";
                this.IsIPNetwork = false;
            }
        }

        /// <summary>
        /// Get the location address string for the device instance.
        /// </summary>
        public virtual string GetLocation()
        {
            this.GetNetworkInfo();

            if (String.IsNullOrEmpty(this.Channel))
            {
                // Example: Slot 3 with no Channel gives "Slot.3". An IP address with Channel "A"
                // gives "IP." followed by the address and then "A".
                this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
            }
            else
            {
                this.Location = this.NetworkAddressPrefix + this.NetworkAddress + this.Channel;
            }

            return this.Location;
        }

        #endregion

        #region Constructors

        public DevInst(HWObject parent)
            : base(parent)
        {
        }

        public DevInst(HWObject parent, string name)
            : base(parent, name)
        {
        }

        // Load from XML
        /// <summary>
        /// Loads a device instance from a device instance XML element.
        /// </summary>
        /// <param name="elem">
        /// <see cref="XmlElement"/> The XML element that represents the device instance.
        /// </param>
        public DevInst(XmlElement elem, IConfigObjectFactory factory)
            : base(null, elem.GetAttribute("_DevName"))
        {
            GetAttrs(elem);

            // Struct defs go through AddStructDef so the loaded list is sorted by name whatever
            // order the XML file uses.
            foreach (XmlElement structDefXml in elem.SelectNodes("StructDef"))
            {
                StructDef structDef = new StructDef(structDefXml, factory);
                AddStructDef(structDef);
            }

            foreach (XmlElement devInstXml in elem.SelectNodes("DevInst"))
            {
                DevInst devInst = factory.CreateDevInst(devInstXml);
                this.devInsts.Add(devInst);
            }

            foreach (XmlElement tagXml in elem.SelectNodes("TagInst"))
            {
                TagInst tagInst = factory.CreateTagInst(tagXml);
                this.tagInsts.Add(tagInst);
            }
        }

        protected virtual void GetAttrs(XmlElement elem)
        {
            // Slot and Node keep their -1 default when the attribute is missing. A non-numeric
            // value makes int.Parse throw and stops the load.
            string slotStr = elem.GetAttribute("Slot");
            if (!String.IsNullOrEmpty(slotStr))
                this.Slot = int.Parse(slotStr, CultureInfo.InvariantCulture);

            IPAddr = elem.GetAttribute("IPAddr");

            EthernetPort = elem.GetAttribute("EnetPort");
            string nodeStr = elem.GetAttribute("Node");
            if (!String.IsNullOrEmpty(nodeStr))
                this.Node = int.Parse(nodeStr, CultureInfo.InvariantCulture);

            this.Channel = elem.GetAttribute("Channel");

            RspToMs = elem.GetAttribute("RspToMs");

            GlobalDevName = elem.GetAttribute("_GlobalDevName");
            // If the newer attribute name is missing, the shorter one is read instead. On export
            // only the newer name is written.
            if (GlobalDevName.Length == 0)
                GlobalDevName = elem.GetAttribute("_GDevName");

            StatusTagPath = elem.GetAttribute("_StatusTag");
        }

        #endregion

        #region Export

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement devInstElement = doc.CreateElement("DevInst");
            devInstElement.SetAttribute("_DevName", this.Name);

            this.SetAttrs(devInstElement);

            return devInstElement;
        }

        /// <summary>
        /// Child devices are written before struct defs and tags. The loader reads each element
        /// kind by name, so this order is not required when loading.
        /// </summary>
        public virtual XmlElement ExportWithChildren(XmlDocument doc)
        {
            XmlElement devInstElement = doc.CreateElement("DevInst");

            //  The doc.CreateAttribute() creates qualified names.  LoadXml doesn't like qualified names.
            devInstElement.SetAttribute("_DevName", this.Name);

            this.SetAttrs(devInstElement);

            foreach (DevInst devInst in this.DevInsts)
            {
                devInstElement.AppendChild(devInst.ExportWithChildren(doc));
            }
            foreach (StructDef structDef in this.StructDefs)
            {
                devInstElement.AppendChild(structDef.Export(doc));
            }
            foreach (TagInst tagInst in TagInsts)
            {
                devInstElement.AppendChild(tagInst.Export(doc));
            }

            return devInstElement;
        }

        protected virtual void SetAttrs(XmlElement elem)
        {
            // Attributes still at their unset default are left out, which matches how GetAttrs
            // restores those defaults on load.
            if (this.Slot != -1)
                elem.SetAttribute("Slot", this.Slot.ToString(CultureInfo.InvariantCulture.NumberFormat));

            if (!string.IsNullOrEmpty(IPAddr))
                elem.SetAttribute("IPAddr", IPAddr);

            if (!string.IsNullOrEmpty(EthernetPort))
                elem.SetAttribute("EnetPort", this.EthernetPort);

            if (this.Node != -1)
                elem.SetAttribute("Node", this.Node.ToString(CultureInfo.InvariantCulture.NumberFormat));

            if (!string.IsNullOrEmpty(this.Channel))
                elem.SetAttribute("Channel", this.Channel);

            if (GlobalDevName != null && GlobalDevName.Length > 0)
                elem.SetAttribute("_GlobalDevName", GlobalDevName);

            if (StatusTagPath != null && StatusTagPath.Length > 0)
                elem.SetAttribute("_StatusTag", StatusTagPath);

            if (RspToMs != null && RspToMs.Length > 0)
                elem.SetAttribute("RspToMs", RspToMs);
        }

        #endregion

        public virtual void CopyIDSettings(DevInst devInst)
        {
        }

        #region Resolving References

        public virtual bool CanBeChildOf(HWObject futureParent)
        {
            return false;
        }

        /// <summary>
        /// GlobalDevs is filled in and struct defs are resolved before child devices and tags,
        /// because tags resolve against this device's structDefs.
        /// </summary>
        public virtual void ResolveReferences(Config config)
        {
            IsValid = true;
            this.ReasonInvalid = null;

            if (GlobalDevName != null && GlobalDevName.Length > 0)
                config.GlobalDevs[GlobalDevName] = this;

            foreach (StructDef structDef in this.StructDefs)
            {
                structDef.ResolveReferences(config, structDefs);
            }
            foreach (StructDef structDef in this.StructDefs)
            {
                structDef.Parent = this;
            }
            foreach (DevInst devInst in DevInsts)
            {
                devInst.parent = this;
                devInst.ResolveReferences(config);
            }
            foreach (TagInst tagInst in this.TagInsts)
            {
                tagInst.Parent = this;
                tagInst.ResolveReferences(config, structDefs);
            }
        }

        /// <summary>
        /// A path with a non-empty first part is resolved from its second part on. A path that
        /// starts with '\' is resolved from its fourth part on, and a path of only one or two
        /// empty-headed parts returns null.
        /// </summary>
        public ConfigObject ResolvePath(string path)
        {
            string[] parts = path.Split('\\');

            if (parts[0].Length != 0)
                return ResolvePath(parts, 1);
            else if (parts.Length > 2)
                return ResolvePath(parts, 3);
            else
                return null;
        }

        /// <summary>
        /// Child devices are looked up before tags and tags before struct defs, so a device named
        /// the same as a tag hides the tag. Tags and struct defs end the walk even if more parts
        /// remain.
        /// </summary>
        public ConfigObject ResolvePath(string[] path, int index)
        {
            if (index == path.Length)
                return this;

            DevInst devInst;
            if (devInsts.TryGetValue(path[index], out devInst))
                return devInst.ResolvePath(path, index + 1);

            TagInst tagInst;
            if (this.tagInsts.TryGetValue(path[index], out tagInst))
                return tagInst;

            StructDef structDef;
            this.structDefs.TryGetValue(path[index], out structDef);
            return structDef;
        }

        /// <summary>
        /// At the end of the path, the last part must equal this device's freshly computed
        /// Location, for example "Slot.3". Otherwise null is returned.
        /// </summary>
        public ConfigObject ResolvePhysicalPath(string[] path, int index)
        {
            if (index == path.Length)
            {
                this.GetLocation();
                if (this.Location == path[index - 1])
                {
                    return this;
                }

                return null;
            }

            DevInst devInst;
            if (this.devInsts.TryGetValue(path[index], out devInst))
                return devInst.ResolvePhysicalPath(path, index + 1);

            return null;
        }

        #endregion

        #region EtherNet/IP

        public void SetupDevice(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            // A CPU whose tag list is not loaded yet is fully enumerated without tags. Otherwise
            // only its device info is refreshed.
            if (IsCPU && !commInterfaceInfo.config.TagLists.Contains(this.ConfiguredName))
            {
                bDeviceUpdateInProgress = true;
                commInterfaceInfo.onlineCommandHandler.EnumerateDevice(this, commInterfaceInfo.dispatcher, /*enumTags*/ false);
            }
            else if (IsCPU)
            {
                commInterfaceInfo.onlineCommandHandler.GetDeviceInfo(this);
            }    
        }

        public virtual string GetDefaultNamePrefix()
        {
            return "Device"; // The derived classes will override with a better name, e.g. CompactLogix...
        }

        public virtual UIDevSchema GetSchema(string devName)
        {
            return null; // The derived classes will override this method.
        }

        public virtual UIDevSchema GetSchema(string devName, Config config, XmlDocument doc)
        {
            return null; // The derived classes will override this method.
        }

        public virtual DevInst GetDeviceFromSerialNumberAndVendorID(uint serialNumber, uint vendorID)
        {
            return null; // The derived classes will override this method if necessary.
        }

        // Bridges can enumerate devices.
        public virtual void UpdateDevices(AsyncCommInterfaceInfo commInterfaceInfo)
        {
            return; // Bridge overrides, but xml adapter does nothing.
        }

        // control logix specific
        public virtual void CheckDeviceStatus(ICommClient commClient, Dispatcher dispatcher)
        {
            // no default behavior.
        }

        /// <summary>
        /// Every check is run even after one has matched, so usedByList collects every use. Child
        /// devices are always searched, including when this device is not a configured CPU.
        /// </summary>
        public bool DeviceInUse(Config config, List<string> usedByList)
        {
            bool retVal = false;

            if (Configured && IsCPU)
            {
                if (config.CheckForDeviceUsedInControlStatus(this.ConfiguredName, usedByList))
                {
                    retVal = true;
                }

                if (config.CheckForDeviceUsedInTimeSync(this.ConfiguredName, usedByList))
                {
                    retVal = true;
                }
                if (config.CheckForDeviceUsedInProjectStatus(this.ConfiguredName, usedByList))
                {
                    retVal = true;
                }
                if (config.CheckForDeviceUsedInMaps(this.ConfiguredName, usedByList))
                {
                    retVal = true;
                }
                if (config.CheckForDeviceUsedInMessagePaths(this.ConfiguredName, usedByList))
                {
                    retVal = true;
                }

                if (config.CheckForDeviceUsedInTriggers(this.ConfiguredName, usedByList))
                {
                    retVal = true;
                }

                if (config.CheckForDeviceUsedInEndpoints(this.ConfiguredName, usedByList))
                {
                    retVal = true;
                }
            }
            foreach (DevInst devInst in DevInsts)
            {
                if (devInst.DeviceInUse(config, usedByList))
                {
                    retVal = true;
                }
            }

            return retVal;
        }
        #endregion

        public virtual TagInst CreateNewTag(string name, BinaryDataType type)
        {
            return new TagInst(this, name, type);
        }

        public virtual TagInst CreateArrayChild(MbrTag tag, bool isParentArray, int subscript, UIDevSchema DevSchema)
        {
            // Array. Copy dims from rightmost.
            int[] dims = tag.Type.ArrayDims;
            int[] childDims = null;

            // If more than 1 dim create a child dim array.  Copy right dims.
            if (dims.Length > 1)
            {
                childDims = new int[dims.Length - 1];
                Array.Copy(dims, 1, childDims, 0, dims.Length - 1);
            }

            TagInst childTagInst;

            // When the parent has no register name, or only a temporary one, the child gets no
            // register name of its own, except for the 1-D range form built below.
            if (tag.TagInst.TempRegName || String.IsNullOrEmpty(tag.TagInst.RegName))
            {
                childTagInst = new TagInst(this, DevSchema.GetArrayName(tag.TagInst.Name, isParentArray, subscript),
                    new BinaryDataType(tag.TagInst.Type.BinBaseType, tag.TagInst.Type.StructName, tag.TagInst.Type.ElementSize, tag.TagInst.Type.ArrayDims));
            }
            else
            {
                childTagInst = new TagInst(this, DevSchema.GetArrayName(tag.TagInst.Name, isParentArray, subscript),
                    new BinaryDataType(tag.TagInst.Type.BinBaseType, tag.TagInst.Type.StructName, tag.TagInst.Type.ElementSize, tag.TagInst.Type.ArrayDims),
                    DevSchema.GetArrayRegName(tag.TagInst, isParentArray, subscript));
            }

            // Resolve struct references.
            childTagInst.ResolveReferences(null, DevSchema.StructDefs);

            // The child takes over the dims left after the leftmost one is used by its subscript.
            // Example: 4x5x6 gives the child 5x6, and a 1-D parent gives the child no dims.
            childTagInst.Type.ArrayDims = childDims;
            childTagInst.IsReadonly = tag.TagInst.IsReadonly;

            // The comm drivers don't like 1-D arrays, so we convert them to a range.
            if (childDims != null && childDims.Length == 1)
            {
                int brackPos = childTagInst.Name.LastIndexOf(']');
                if (brackPos != -1)
                {
                    // Example: a child named "T[2]" with dims {5} gets the register name
                    // "T[2,0:5]", which reads the remaining dimension as a range.
                    childTagInst.RegName = childTagInst.Name.Substring(0, brackPos) + "," + "0:" + childDims[0].ToString() + "]";
                    childTagInst.TempRegName = true;
                }
            }

            // If more than 1 dim (array of array), create array that represents rightmost dim,
            // else create tag.
            return childTagInst;
        }

        public virtual TagInst CreateStructChild(MbrTag tag, StructMbr member, UIDevSchema DevSchema)
        {
            // The register name is built from the parent's, and it is dropped when the parent's
            // register name is temporary or empty.
            string regName = tag.TagInst.RegName + "." + member.Name;
            if (tag.TagInst.TempRegName || String.IsNullOrEmpty(tag.TagInst.RegName))
            {
                regName = null;
            }

            // struct... create elements
            TagInst childTagInst =
                new TagInst(DevSchema.Device, tag.TagInst.Name + "." + member.Name, member.Type, regName);
            childTagInst.IsReadonly = tag.TagInst.IsReadonly;

            return childTagInst;
        }

        #region Track Config Changes

        #region for TagInsts

        //////////////////////////////////////////////////
        // Tags to delete are right dependent.  Because we do a recursive delete (now),
        // and we don't query devices that don't have children, we only need to
        // nuke the top  most parent that is getting deleted. Possibly need
        // devices to delete as well.  If you delete the device, all children tags
        // are deleted as well.
        public void GetTagInstsToDelete(Config config, CompositeEditCommand compositeCmd, string tagName)
        {
            foreach (TagInst tagInst in this.TagInsts)
            {
                // A tag matches if it has the exact name, or if the name continues with '[' or '.'
                // right after tagName. So deleting "Pump" also deletes "Pump[0]" and "Pump.Speed",
                // but not "Pump2".
                bool foundIt = tagInst.Name.StartsWith(tagName);
                if (tagInst.Name.Length > tagName.Length && foundIt)
                {
                    foundIt = tagInst.Name[tagName.Length] == '[' || tagInst.Name[tagName.Length] == '.';
                }
                if (foundIt)
                {
                    DeleteTagInstCommand cmd = new DeleteTagInstCommand(config, this.Path, tagInst);
                    compositeCmd.AddCommand(cmd);
                }
            }
        }

        /// <summary>
        /// Adds to tagDeleteList the tags that become invalid when an array-typed tag or struct
        /// member changes its dims. If the old type is not an array, nothing is added. If the
        /// number of dimensions changes, every matching element is dropped. If only sizes change,
        /// only elements whose subscripts fall outside the new sizes are dropped.
        /// </summary>
        public void GetTagInstsToDeleteBecauseOfArrayEdit(string oldName, string mbrName, BinaryDataType oldType, BinaryDataType newType, List<TagInst> tagDeleteList)
        {
            // Will have either oldType.ArrayDims==null (not array) or list of arrays.
            if (oldType.ArrayDims == null)
                return;

            // DeleteTagInst chains bottom-up; so the final nuke will be the right most.. we only need to nuke the right most part.
            if (newType.ArrayDims == null || oldType.ArrayDims.Length != newType.ArrayDims.Length)
            {
                // We changed the array dimensionality... delete all tags with the oldName.  All the crap below it is not going to matter.
                foreach (TagInst tagInst in this.TagInsts)
                {
                    string subscripts;
                    if (CompareArrayName(oldName, mbrName, tagInst, out subscripts))
                    {
                        tagDeleteList.Add(tagInst);
                    }
                }
            }
            else if (oldType.ArrayDims.Length > 0 && oldType.ArrayDims[0] > newType.ArrayDims[0] ||
                oldType.ArrayDims.Length > 1 && oldType.ArrayDims[1] > newType.ArrayDims[1] ||
                oldType.ArrayDims.Length > 2 && oldType.ArrayDims[2] > newType.ArrayDims[2])
            {
                // One or more of the dimensions has decreased.  This causes tags to be excised.
                // We need to excise them from the right most part of the array.  Why rightmost?
                // deleting the dev at the top will do a recursive delete... by doing the
                // right most first, we reduce the size of the tree getting the recursive
                // delete.
                foreach (TagInst tagInst in this.TagInsts)
                {
                    string subscripts;
                    if (CompareArrayName(oldName, mbrName, tagInst, out subscripts))
                    {
                        // Subscripts are checked from the right, and the tag is added at most once
                        // thanks to the continue statements. A subscript that does not parse is
                        // treated as 0, and 0 is never out of range while the new dim is positive.
                        string[] split = subscripts.Split(',');

                        // (old)4x5x6 -> (new)3x4x5 = delete [3,x,x], [x,4,x], [x,x,5]
                        // rightmost = check dim 2 before dim 1 before dim0
                        if (split.Length > 2)
                        {
                            int subscript = 0;
                            int.TryParse(split[2], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out subscript);

                            if (newType.ArrayDims.Length < 3 || subscript >= newType.ArrayDims[2])
                            {
                                tagDeleteList.Add(tagInst);
                                continue;
                            }
                        }
                        if (split.Length > 1)
                        {
                            int subscript = 0;
                            int.TryParse(split[1], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out subscript);

                            if (newType.ArrayDims.Length < 2 || subscript >= newType.ArrayDims[1])
                            {
                                tagDeleteList.Add(tagInst);
                                continue;
                            }
                        }
                        if (split.Length > 0)
                        {
                            int subscript = 0;
                            int.TryParse(split[0], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out subscript);

                            if (newType.ArrayDims.Length < 1 || subscript >= newType.ArrayDims[0])
                            {
                                tagDeleteList.Add(tagInst);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when tagInst is an element of oldName (when mbrName is empty) or uses
        /// member mbrName of struct oldName anywhere in its dotted path. On a match, subscripts
        /// holds the text between the first '[' and the following ']', or "" if there is none.
        /// </summary>
        private bool CompareArrayName(string oldName, string mbrName, TagInst tagInst, out string subscripts)
        {
            subscripts = "";
            if (String.IsNullOrEmpty(mbrName))
            {
                // Matches only names that begin with oldName followed by '['. This keeps "Tag1"
                // from matching "Tag10[0]" and leaves out the base tag itself.
                string brackStr = oldName + "[";
                if (tagInst.Name.IndexOf(brackStr) == 0)
                {
                    int subscrPos = tagInst.Name.IndexOf('[');
                    if (subscrPos != -1)
                    {
                        subscrPos++;
                        int subscrEnd = tagInst.Name.IndexOf(']', subscrPos);
                        if (subscrEnd != -1)
                        {
                            subscripts = tagInst.Name.Substring(subscrPos, (subscrEnd - subscrPos));
                        }
                    }
                    return true;
                }
            }
            else
            {
                string[] tagNameParts = tagInst.Name.Split('.');
                TagInst baseTag;
                if (tagNameParts.Length > 1 && this.TagInsts.TryGetValue(tagNameParts[0], out baseTag))
                {
                    if (MemberIsUsed(tagNameParts, 1, baseTag.Type, oldName, mbrName, out subscripts))
                        return true;
                }
            }

            return false;
        }

        public void GetTagInstsToDeleteBecauseOfStructEdit(StructDef oldStructDef, StructDef newStructDef, List<TagInst> tagDeleteList)
        {
            // If member removed from old def or if the member was changed to not be an array.. then delete the tags.
            // We don't have to worry about adjusting subscripts.. structs can only have one dimension.

            foreach (StructMbr oldMbr in oldStructDef.StructMbrs)
            {
                if (!newStructDef.StructMbrs.Contains(oldMbr.Name))
                {
                    foreach (TagInst tagInst in this.TagInsts)
                    {
                        string[] tagNameParts = tagInst.Name.Split('.');
                        TagInst baseTag;
                        string subscripts;
                        if (tagNameParts.Length > 1 && this.TagInsts.TryGetValue(tagNameParts[0], out baseTag) &&
                            MemberIsUsed(tagNameParts, 1, baseTag.Type, oldStructDef.Name, oldMbr.Name, out subscripts))
                        {
                            tagDeleteList.Add(tagInst);
                        }
                    }
                }
                else
                {
                    StructMbr newMbr = newStructDef.StructMbrs[oldMbr.Name];
                    GetTagInstsToDeleteBecauseOfArrayEdit(oldStructDef.Name, oldMbr.Name, oldMbr.Type, newMbr.Type, tagDeleteList);
                }
            }
        }

        /// <summary>
        /// Follows the dotted segments of a tag name through nested struct types until it reaches a
        /// struct whose name is structName, then checks whether the segment at index is mbrName,
        /// either bare or with a subscript.
        /// </summary>
        private bool MemberIsUsed(string[] parts, int index, BinaryDataType type, string structName, string mbrName, out string subscripts)
        {
            subscripts = "";
            if (type.BaseType != Config.BaseType.STRUCT)
                return false;

            // Once the base type is known to be STRUCT, this check depends only on the struct
            // name. If the name differs, the else branch descends into the member named by the
            // current segment, and the last segment can never descend further.
            if (type.BaseType == Config.BaseType.STRUCT && type.StructName == structName)
            {
                if (mbrName == parts[index])
                    return true;

                string brackStr = mbrName + "[";
                if (parts[index].IndexOf(brackStr) == 0)
                {
                    int subscrPos = parts[index].IndexOf('[');
                    if (subscrPos != -1)
                    {
                        subscrPos++;
                        int subscrEnd = parts[index].IndexOf(']', subscrPos);
                        if (subscrEnd != -1)
                        {
                            subscripts = parts[index].Substring(subscrPos, (subscrEnd - subscrPos));
                        }
                    }
                    return true;
                }
            }
            else
            {
                if (index + 1 >= parts.Length)
                    return false;
                StructMbr mbr;
                if (type.StructDef.StructMbrs.TryGetValue(parts[index], out mbr))
                {
                    return MemberIsUsed(parts, index + 1, mbr.Type, structName, mbrName, out subscripts);
                }
            }
            return false;
        }

        // This method will alter child tags to match the modification in the name or type of the parentTagInst.
        //   It will modify the name and the type.  This is to be done as opposed
        //   to recalculating all the child tags address because deep arrays were getting messy.
        // Side effect: This routine adds modified tag inst name change commands.
        public void GetChildTagInstsEdits(Config config, List<TagInst> tagDeleteList, List<TagInst> typeModifiedChildTags,
            CompositeEditCommand compositeCmd, TagInst oldParentTagInst, TagInst newParentTagInst)
        {
            // Child element tags are found by name prefix, so they must be matched against the old
            // parent name before any rename is applied.
            bool nameChanged = oldParentTagInst.Name != newParentTagInst.Name;
            bool addressChanged = oldParentTagInst.IsAddressChanged(newParentTagInst);
            bool typeChanged = !BinaryDataType.compareDataTypes(oldParentTagInst.Type, newParentTagInst.Type);

            if (!(nameChanged || addressChanged || typeChanged))
                return;

            int oldParentTagNameLength = oldParentTagInst.Name.Length;

            foreach (TagInst tagInst in this.TagInsts)
            {
                // Tags already chosen for deletion are skipped so the same tag never gets both a
                // delete command and an edit command in the same composite.
                if (tagInst.Name.Length > oldParentTagNameLength && !tagDeleteList.Contains(tagInst))
                {
                    bool addressDiffers = false;
                    TagInst newTag = tagInst.Clone() as TagInst;

                    // Only direct array elements, written as the parent name followed by '[', are
                    // handled here. Members written as the parent name followed by '.' are not
                    // handled in this loop.
                    if (tagInst.Name[oldParentTagNameLength] == '[' &&
                        string.Compare(oldParentTagInst.Name, 0, tagInst.Name, 0, oldParentTagNameLength) == 0)
                    {
                        // first change the dim size...then change the name if needed.
                        if (newParentTagInst.IsReadonly)
                        {
                            // A read-only parent with a writable child is refused, and the whole
                            // edit is abandoned through the exception before any command is added
                            // for this tag.
                            if (tagInst.Writeable)
                                throw new ValidationException("Edit would make tag read only while one or more of its children are writable.");
                            newTag.IsReadonly = true;
                        }
                        else
                        {
                            newTag.IsReadonly = false;
                        }

                        if (nameChanged)
                        {
                            // base name changed
                            newTag.Name = newParentTagInst.Name + tagInst.Name.Substring(oldParentTagNameLength);
                        }

                        if (addressChanged || typeChanged)
                        {
                            int endOfSubscript = tagInst.Name.IndexOf(']', oldParentTagNameLength);
                            if (endOfSubscript != -1)
                            {
                                addressDiffers = true;

                                // We only have the type already for array, struct members
                                if (typeChanged)
                                {
                                    BinaryDataType type = newParentTagInst.Type.Clone() as BinaryDataType;
                                    // The child keeps its own remaining dims while taking the rest
                                    // of the new parent type, because the parent's dims include
                                    // the dimension already used by the child's subscript.
                                    type.ArrayDims = newTag.Type.ArrayDims;
                                    newTag.UpdateType(type, newParentTagInst);
                                }

                                // We don't need to worry about address changes due to struct changes, because the struct changes will be handled recursively
                                int subscript = TagInst.CalcArraySubscript(tagInst.Name.Substring(oldParentTagNameLength + 1, endOfSubscript - oldParentTagNameLength - 1), newParentTagInst.Type);
                                newTag.CalculateAddress(newParentTagInst, subscript);

                                if (typeChanged)
                                {
                                    typeModifiedChildTags.Add(newTag);
                                }
                            }
                        }

                        if (nameChanged || addressDiffers)
                        {
                            // The command is built with the path of the old parent's owner, so
                            // oldParentTagInst.Parent must already be set.
                            EditTagInstCommand cmd = new EditTagInstCommand(config, oldParentTagInst.Parent.Path, tagInst, newTag, true);
                            compositeCmd.AddCommand(cmd);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Retypes tags whose own type is the edited or a cascaded struct. For dotted member tags,
        /// it works out the base element's byte offset and passes the member chain to
        /// GetStructMbrTagInstEdit.
        /// </summary>
        public void GetTagInstEditsForStructEdit(Config config, string oldStructName, StructDef structDef, Dictionary<string, StructDef> changedStructs,
            List<TagInst> typeModifiedChildTags, CompositeEditCommand compositeCmd)
        {
            // We're a dev that might have tags of the edited struct def, or of a changed struct deeper than the struct def
            foreach (TagInst tagInst in this.TagInsts)
            {
                if (tagInst.Type.BaseType == Config.BaseType.STRUCT)
                {
                    if (tagInst.Type.StructName == oldStructName)
                    {
                        TagInst newTag = tagInst.Clone() as TagInst;
                        // ElementSize must follow the new DataSize, or the address of every
                        // element after index 0 would be computed with the old stride.
                        newTag.Type.ElementSize = structDef.DataSize;
                        newTag.Type.StructName = structDef.Name;
                        compositeCmd.AddCommand(new EditTagInstCommand(config, this.Path, tagInst, newTag, true));
                    }
                    else
                    {
                        StructDef changedStructDef;
                        if (changedStructs.TryGetValue(tagInst.Type.StructName, out changedStructDef))
                        {
                            TagInst newTag = tagInst.Clone() as TagInst;
                            newTag.Type.ElementSize = changedStructDef.DataSize;
                            compositeCmd.AddCommand(new EditTagInstCommand(config, this.Path, tagInst, newTag, true));
                        }
                    }
                }
                else
                {
                    string[] parts = tagInst.Name.Split('.');
                    if (parts.Length > 1)
                    {
                        string subName, subscripts;
                        // Strips any subscript from the first segment so that "Arr[2].x" looks up
                        // the base tag "Arr".
                        TagInst.ParseArrayNameAndSubscripts(parts[0], out subName, out subscripts);
                        TagInst baseTag;
                        if (this.TagInsts.TryGetValue(subName, out baseTag))
                        {
                            if (baseTag.Type.BaseType == Config.BaseType.STRUCT && baseTag.Type.StructDef != null)
                            {
                                bool needsEdit = false;
                                BinaryDataType type;
                                if (baseTag.Type.StructName == oldStructName)
                                {
                                    needsEdit = true;
                                    type = baseTag.Type.Clone() as BinaryDataType;
                                    type.StructDef = structDef;
                                }
                                else if (changedStructs.ContainsKey(baseTag.Type.StructName))
                                {
                                    needsEdit = true;
                                    type = baseTag.Type.Clone() as BinaryDataType;
                                    type.StructDef = changedStructs[baseTag.Type.StructName];
                                }
                                else
                                {
                                    type = baseTag.Type;
                                }

                                int offset = 0;
                                if (!string.IsNullOrEmpty(subscripts))
                                {
                                    // Byte offset of the base array element. Example: subscript
                                    // "2" with ElementSize 8 gives offset 16.
                                    offset = TagInst.CalcArraySubscript(subscripts, type) * type.ElementSize;
                                }

                                GetStructMbrTagInstEdit(config, parts, 1, type, structDef, offset, needsEdit, tagInst, changedStructs, typeModifiedChildTags, compositeCmd);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks one dotted name segment per call, adding each member's DataOffset to the running
        /// byte offset, and once the last segment is reached it emits a single edit if the type or
        /// offset changed. bNeedsEdit is passed by value, so a struct change found at one depth
        /// marks every deeper level for edit but never the caller's level.
        /// </summary>
        private void GetStructMbrTagInstEdit(Config config, string[] parts, int index, BinaryDataType parentType, StructDef structDef,
            int offset, bool bNeedsEdit, TagInst tagInst, Dictionary<string, StructDef> changedStructs, List<TagInst> typeModifiedChildTags,
            CompositeEditCommand compositeCmd)
        {
            string subName;
            string subScripts;
            TagInst.ParseArrayNameAndSubscripts(parts[index++], out subName, out subScripts);

            StructMbr mbr;
            if (parentType.StructDef.StructMbrs.TryGetValue(subName, out mbr))
            {
                BinaryDataType type = mbr.Type;

                if (mbr.Type.BaseType == Config.BaseType.STRUCT && mbr.Type.StructDef != null)
                {
                    if (mbr.Type.StructName == structDef.Name)
                    {
                        bNeedsEdit = true;
                        type = mbr.Type.Clone() as BinaryDataType;
                        type.StructDef = structDef;
                    }
                    else if (changedStructs.ContainsKey(mbr.Type.StructName))
                    {
                        bNeedsEdit = true;
                        type = mbr.Type.Clone() as BinaryDataType;
                        type.StructDef = changedStructs[mbr.Type.StructName];
                    }
                }

                offset += mbr.DataOffset;

                int bitOffset = 0;
                if (!string.IsNullOrEmpty(subScripts))
                {
                    int subscript = TagInst.CalcArraySubscript(subScripts, type);

                    if (type.BaseType == Config.BaseType.BIT)
                    {
                        // Bit arrays pack eight bits to a byte starting at the member's BitId.
                        // Example: BitId 5 and subscript 10 give byteOffset 1 and bitNum 2, and
                        // since 2 is less than 3 (8 - 5) the bit stays in that byte at bit 7.
                        int byteOffset = subscript / 8;
                        int bitNum = subscript % 8;
                        int newBitNum = 8 - type.BitId;
                        // The bit does not fit in what is left of the starting byte, so it moves
                        // to the next byte. Example: BitId 5 and bitNum 4 go one extra byte
                        // forward, to bit 1.
                        if (bitNum >= newBitNum)
                        {
                            bitOffset = bitNum - newBitNum;
                            offset++;
                        }
                        else
                        {
                            bitOffset = type.BitId + bitNum;
                        }
                        offset += byteOffset;
                    }
                    else
                    {
                        offset += subscript * type.ElementSize;
                    }
                }

                if (index >= parts.Length)
                {
                    if (bNeedsEdit)
                    {
                        bool edited = false;
                        TagInst newTag = tagInst.Clone() as TagInst;

                        BinaryDataType newType = type.Clone() as BinaryDataType;
                        // A dimension from the tag type was subscripted in the name so it can be taken out of the
                        //      array dims list
                        if (newType.ArrayDims != null)
                        {
                            // Remove the lop most subscripts from the old name leaving the array dims for the member
                            string[] subscripts = string.IsNullOrEmpty(subScripts) ? new string[0] : subScripts.Split(',');
                            // The subscripts written in the name use up the outermost dimensions,
                            // so only the rightmost dimensions are kept. Example: dims 4x5x6 with
                            // "[2]" in the name leave 5x6, and "[1,2,3]" leaves no dims.
                            int firstSubIndex = newType.ArrayDims.Length - subscripts.Length;
                            if (firstSubIndex <= 0)
                            {
                                newType.ArrayDims = null;
                            }
                            else
                            {
                                newType.ArrayDims = new int[firstSubIndex];
                                int i = firstSubIndex - 1;
                                int j = type.ArrayDims.Length - 1;
                                while (i >= 0)
                                {
                                    newType.ArrayDims[i--] = type.ArrayDims[j--];
                                }
                            }
                        }

                        // Struct member needs a tag type change.
                        if (parentType.StructName == structDef.Name && !BinaryDataType.compareDataTypes(newType, tagInst.Type))
                        {
                            edited = true;
                            newTag.UpdateType(newType, mbr);
                            typeModifiedChildTags.Add(newTag);
                        }

                        // Struct change may have cascaded the address.
                        if (newTag.UpdateTagOffset(offset, bitOffset))
                        {
                            edited = true;
                        }

                        if (edited)
                        {
                            EditTagInstCommand cmd = new EditTagInstCommand(config, this.Path, tagInst, newTag, true);
                            compositeCmd.AddCommand(cmd);
                        }
                    }
                }
                else
                {
                    GetStructMbrTagInstEdit(config, parts, index, type, structDef, offset, bNeedsEdit, tagInst, changedStructs, typeModifiedChildTags, compositeCmd);
                }
            }

        }


        #endregion


        #region for StructDefs

        public override object Clone()
        {
            // MemberwiseClone would share the child collections, so fresh collections are made and
            // each child is cloned deeply.
            DevInst retVal = this.MemberwiseClone() as DevInst;

            retVal.devInsts = new ObsConfigObjCollection<DevInst>();
            retVal.tagInsts = new ObsConfigObjCollection<TagInst>();
            retVal.structDefs = new ObsConfigObjCollection<StructDef>();
            foreach (DevInst devInst in this.DevInsts)
            {
                retVal.DevInsts.Add(devInst.Clone() as DevInst);
            }
            foreach (TagInst tagInst in this.TagInsts)
            {
                retVal.TagInsts.Add(tagInst.Clone() as TagInst);
            }
            foreach (StructDef structDef in this.StructDefs)
            {
                retVal.StructDefs.Add(structDef.Clone() as StructDef);
            }

            return retVal;
        }

        public void accept(Visitor visitor)
        {
            visitor.preVisit(this);
            foreach (DevInst devInst in devInsts)
            {
                devInst.accept(visitor);
            }
            foreach (StructDef structDef in structDefs)
            {
                structDef.accept(visitor);
            }
            foreach (TagInst tagInst in tagInsts)
            {
                tagInst.accept(visitor);
            }
            visitor.postVisit(this);
        }

        /// <summary>
        /// Gets all the configration commands to edit nested structs that are effected by the change
        /// to a given struct def.
        /// </summary>
        /// <param name="config">Config file object representing the configration document.</param>
        /// <param name="compositeCmd">The composite command object to add commands to.</param>
        /// <param name="oldStructName">The name of the struct whose definition has changed.</param>
        /// <param name="changedStructDef">The struct def for the changed struct.</param>
        /// <param name="changedStructs">A dictionary to add structs to that are affected by the change.</param>
        public void GetNestedStructEdits(Config config, CompositeEditCommand compositeCmd, string oldStructName,
            StructDef changedStructDef, Dictionary<string, StructDef> changedStructs)
        {
            MakeNestedStructEdits(config, oldStructName, changedStructDef, changedStructs);

            // Each affected struct is replaced by a delete command followed by a create command
            // under the same key, in that order, so the new def does not clash with the old one.
            foreach (KeyValuePair<string, StructDef> kv in changedStructs)
            {
                compositeCmd.AddCommand(new DeleteStructDefCommand(config, this.Path, kv.Key));
                compositeCmd.AddCommand(new CreateStructDefCommand(config.ConfigVersion, this.Path, kv.Value));
            }
        }

        public void MakeNestedStructEdits(Config config, string oldStructName, StructDef changedStructDef,
            Dictionary<string, StructDef> changedStructs)
        {
            foreach (StructDef structDef in StructDefs)
            {
                // The edited struct itself is skipped, so only structs that contain it are
                // rebuilt.
                if (structDef.Name == oldStructName)
                {
                    // Don't change our own struct
                    continue;
                }
                
                structDef.MakeNestedStructEdits(config, oldStructName, changedStructDef, changedStructs);
            }
        }

        #endregion

        #region xml device
        
        #region ADDRESS

        
        #endregion

        public virtual bool ValidateHostAddr(string hostAddr)
        {
            if (string.IsNullOrEmpty(hostAddr))
                return false;

            // Note Windows hostnames can have up to 15 characters... do not fail hostnames that exceed this length...
            // Also, IP addresses are possible hosts
            // Note: IP Address strings could overlap legitimate host strings, but it is invalid for this application.

            return true;
        }

        // CompactLogix only, or other bridge devices that use defineStructure, DeleteStructure to find
        // custom structure names and if they already exist they will not be handled by EnumDevice
        public virtual void StripControlLogixDevices(IList<string> unlicensedDevices)
        {
        }

        #endregion

        #endregion
    }
}
