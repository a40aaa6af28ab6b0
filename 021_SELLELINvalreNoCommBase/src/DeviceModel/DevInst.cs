using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    #region Device Instance

    /// <summary>
    /// Device Instance configuration object
    /// </summary>
    public class DevInst : HWObject
    {
        private ObsConfigObjCollection<TagInst> tagInsts = new ObsConfigObjCollection<TagInst>();
        private ObsConfigObjCollection<StructDef> structDefs = new ObsConfigObjCollection<StructDef>();

        #region ConfigObject Attributes
        /// <summary>
        /// Tags in Device Instance
        /// </summary>
        public ObsConfigObjCollection<TagInst> TagInsts
        {
            get { return tagInsts; }
            set { tagInsts = value; }
        }
        /// <summary>
        /// Structures defined as part of this device instance
        /// </summary>
        public ObsConfigObjCollection<StructDef> StructDefs
        {
            get { return structDefs; }
            set { structDefs = value; }
        }
        /// <summary>
        /// Slot attribute
        /// </summary>
        protected int slot = -1;
        public int Slot
        {
            get { return slot; }
            set
            {
                slot = value;
            }
        }
        /// <summary>
        /// IPAddr attribute for Ethernet based networks
        /// </summary>
        public string IPAddr { get; set; }

        /// <summary>
        /// IP Port attribute for some Ethernet based networks
        /// </summary>
        private int ipPort = 0;
        public int IPPort
        {
            get { return ipPort; }
            set { ipPort = value; }
        }
        
        /// <summary>
        /// Indicates whether this device uses IP Port
        /// </summary>
        public bool UsesIPPort = false;

        /// <summary>
        /// EthernetPort attribute
        /// </summary>
        public string EthernetPort { get; set; }
        /// <summary>
        /// RspToMs attribute
        /// </summary>
        public string RspToMs { get; set; }
        /// <summary>
        /// Indicates if the device instance uses a timeout
        /// </summary>
        public virtual bool UsesTimeout
        {
            get { return true; }
        }
        #endregion // ConfigObject Attributes
        /// <summary>
        /// Network prefix string (Slot., IP., Node., etc)
        /// </summary>
        public string NetworkAddressPrefix { get; set; }
        /// <summary>
        /// Network address text string (Slot Number, IP Addr, Node Number, etc)
        /// </summary>
        public string NetworkAddressText { get; set; }

        private bool canEnumTags = false; // indicates if driver supports device enumeration
        /// <summary>
        /// Indicates if driver supports device enumeration
        /// </summary>
        public virtual bool CanEnumTags
        {
            get { return canEnumTags; }
            set { canEnumTags = value; }
        } 

        /// <summary>
        /// Indicates if  driver supports editing of device instance tags
        /// </summary>
        public virtual bool CanEditTags
        {
            get { return false; }
        }
        /// <summary>
        /// Indicates if driver supports editing of UDTs in the UDT tree
        /// </summary>
        public virtual bool CanEditUDTs
        {
            get { return false; }
        }
        /// <summary>
        /// Indicates if the device can be a CPU, e.g. a controller in a chassis
        /// </summary>
        private bool cpu = false;
        public bool IsCPU
        {
            get { return cpu; }
            set { cpu = value; }
        }
        /// <summary>
        /// Indicates if the device can be a network bridge, e.g. a remote I/O adapter in a chassis
        /// </summary>
        private bool bridge = false;
        public bool IsBridge
        {
            get { return bridge; }
            set { bridge = value; }
        }
        protected DevInst configuredBridge;
        /// <summary>
        /// Called to determine if tags in this device can be copied to the target device
        /// </summary>
        /// <param name="targetDev"></param>
        /// <returns></returns>
        public virtual bool CanTransferTagsTo(DevInst targetDev)
        {
            return false;
        }
        /// <summary>
        /// Used to globalize device names
        /// </summary>
        public string GlobalDevName
        {
            get;
            set;
        }
        #region Copy_Routines
        /// <summary>
        /// Name of the external device equivalent to this device
        /// </summary>
        public string ExName
        {
            get;
            set;
        }
        /// <summary>
        /// IP Network
        /// </summary>
        private bool ipNetwork = false;
        public bool IsIPNetwork
        {
            get { return ipNetwork; }
            set { ipNetwork = value; }
        }
        /// <summary>
        /// Indicates if the network (the device itself) can be enumerated
        /// </summary>
        public virtual bool IsEnumerableNetwork
        {
            get { return false; }
        }
        /// <summary>
        /// Called to modify the network address of a device
        /// </summary>
        /// <returns></returns>
        public virtual bool ModifyNetworkAddress()
        {
            return true;
        }

        #endregion // Copy_Routines

        /// <summary>
        /// Compatible attribute for ConfigObj
        /// </summary>
        private bool compatible = true;
        public bool Compatible
        {
            get { return compatible; }
            set { compatible = value; }
        }
        /// <summary>
        /// Hierachical attribute for ConfigObj
        /// </summary>
        private bool hierachical = false;
        public bool Hierarchical
        {
            get { return hierachical; }
            set { hierachical = value; }
        }
        /// <summary>
        /// CompanionSpec attribute for ConfigObj
        /// </summary>
        private bool companionSpec = false;
        public bool CompanionSpec
        {
            get { return companionSpec; }
            set { companionSpec = value; }
        }
        /// <summary>
        /// IndexAt1 attribute for ConfigObj
        /// </summary>
        private bool indexAt1 = false;
        public bool IndexAt1
        {
            get { return indexAt1; }
            set { indexAt1 = value; }
        }
        /// <summary>
        /// AddressSpaceRoot attribute for ConfigObj
        /// </summary>
        private string addressSpaceRoot = null;
        public string AddressSpaceRoot
        {
            get { return addressSpaceRoot; }
            set { addressSpaceRoot = value; }
        }
        /// <summary>
        /// Node attribute
        /// </summary>
        public int Node = -1;

        #region Helper methods for UI
        /// <summary>
        /// Only true at certain times when enumerating devices
        /// </summary>
        private bool isEnumerating = false;
        public bool bDeviceUpdateInProgress
        {
            get { return isEnumerating; }
            set
            {
                isEnumerating = value;
                // DisplayStatus depends on the enumeration state, so bound views are told to
                // refresh it.
                OnPropertyChanged("DisplayStatus");
            }
        }
        /// <summary>
        /// Only true at certain times when enumerating devices
        /// </summary>
        public bool IsEnumerating
        {
            get { return bDeviceUpdateInProgress; }
        }

        public virtual bool IsEIPModule
        {
            get { return false; }
        }

        public virtual bool IsRootEIPModule()
        {
            return false;
        }
        public virtual bool IsTimeSource
        {
            get { return false; }
        }
        public virtual bool IsTimeDest
        {
            get { return false; }
        }
        public virtual DisplayType DisplayStatus
        {
            get
            {
                return DisplayType.nonConfigurable;
            }
            set
            {
                OnPropertyChanged("DisplayStatus");
            }
        }
        public void SetHWMismatch(bool value)
        {
            bHWMismatch = value;
            OnPropertyChanged("DisplayStatus");
            OnPropertyChanged("DisplayHWMismatch");
        }
        #endregion // Helper methods for UI

        public enum DisplayType
        {
            nonConfigurable,
            notConfigured,
            configured,
            hwMismatch,
            enumerating
        }

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public DevInst(HWObject parent)
            : base(parent)
        {
            this.compatible = true;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        public DevInst(HWObject parent, string name)
            : base(parent, name)
        {
            this.compatible = true;
        }
        /// <summary>
        /// Constructor that takes an XML element
        /// </summary>
        /// <param name="elem">XML element</param>
        /// <param name="factory">Factory to use to create child objects</param>
        public DevInst(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(null, elem.GetAttribute("_DevName"))
        {
            GetAttrs(elem);

            // StructDefs
            IXmlNodeList structDefNodes = elem.SelectNodes("StructDef");
            foreach (IXmlElement structDefElem in structDefNodes)
            {
                StructDef structDef = new StructDef(structDefElem, factory);
                AddStructDef(structDef);
            }
            // DevInsts
            IXmlNodeList devInstNodes = elem.SelectNodes("DevInst");
            foreach (IXmlElement devInstElem in devInstNodes)
            {
                DevInst devInst = factory.CreateDevInst(devInstElem);
                devInsts.Add(devInst);
            }

            // TagInsts
            IXmlNodeList tagInstNodes = elem.SelectNodes("TagInst");
            foreach (IXmlElement tagInstElem in tagInstNodes)
            {
                TagInst tagInst = factory.CreateTagInst(tagInstElem);
                tagInsts.Add(tagInst);
            }

        }
        /// <summary>
        /// Called to read base attributes of a device instance
        /// </summary>
        /// <param name="elem"></param>
        protected virtual void GetAttrs(IXmlElement elem)
        {
            string attr = elem.GetAttribute("Slot");
            if (!String.IsNullOrEmpty(attr))
            {
                // Int32.Parse throws on text that is not numeric. -1 stays the meaning of "no
                // slot" when the attribute is absent.
                Slot = Int32.Parse(attr, CultureInfo.InvariantCulture);
            }

            IPAddr = elem.GetAttribute("IPAddr");

            EthernetPort = elem.GetAttribute("EnetPort");

            attr = elem.GetAttribute("Node");
            if (!String.IsNullOrEmpty(attr))
            {
                Node = Int32.Parse(attr, CultureInfo.InvariantCulture);
            }

            Channel = elem.GetAttribute("Channel");

            RspToMs = elem.GetAttribute("RspToMs");

            this.GlobalDevName = elem.GetAttribute("_GlobalDevName");
            // Falls back to the shorter attribute name when "_GlobalDevName" is empty. This
            // assumes GetAttribute returns empty, not null, for a missing attribute.
            if (GlobalDevName.Length == 0)
            {
                this.GlobalDevName = elem.GetAttribute("_GDevName");
            }

            // If one of these flags is missing from the XML it reads as false, even though the
            // constructor sets Compatible to true. Boolean.Parse throws on any text other than
            // true or false.
            this.Compatible = false;
            attr = elem.GetAttribute("Compatible");
            if (!String.IsNullOrEmpty(attr))
            {
                this.Compatible = Boolean.Parse(attr);
            }
            this.Hierarchical = false;
            attr = elem.GetAttribute("Hierarchical");
            if (!String.IsNullOrEmpty(attr))
            {
                this.Hierarchical = Boolean.Parse(attr);
            }
            this.CompanionSpec = false;
            attr = elem.GetAttribute("CompanionSpec");
            if (!String.IsNullOrEmpty(attr))
            {
                this.CompanionSpec = Boolean.Parse(attr);
            }
            this.IndexAt1 = false;
            attr = elem.GetAttribute("IndexAt1");
            if (!String.IsNullOrEmpty(attr))
            {
                this.IndexAt1 = Boolean.Parse(attr);
            }
            AddressSpaceRoot = elem.GetAttribute("AddressSpaceRoot");
        }
        /// <summary>
        /// Called to export device instance 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>Exported XML</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            //Create the devInst element
            IXmlElement elem = doc.CreateElement("DevInst");
            elem.SetAttribute("_DevName", this.Name);

            SetAttrs(elem);
            return elem;
        }
        /// <summary>
        /// Called to export device instance with its ConfigObjects included.  Used when exporting a single device.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>Exported XML</returns>
        public virtual IXmlElement ExportWithChildren(IXmlDocument doc)
        {
            // Create the devInst element
            IXmlElement elem = doc.CreateElement("DevInst");
            elem.SetAttribute("_DevName", this.Name);
            SetAttrs(elem);

            foreach (DevInst child in devInsts)
            {
                elem.AppendChild(child.ExportWithChildren(doc));
            }
            // StructDefs
            foreach (StructDef structDef in structDefs)
            {
                elem.AppendChild(structDef.Export(doc));
            }
            // TagInsts
            foreach (TagInst tagInst in tagInsts)
            {
                elem.AppendChild(tagInst.Export(doc));
            }
            return elem;
        }
        /// <summary>
        /// Called to add device instance attributes to XML element
        /// </summary>
        /// <param name="elem"></param>
        protected virtual void SetAttrs(IXmlElement elem)
        {
            // -1 marks an unset slot or node, so it is left out of the XML. GetAttrs then reads
            // the missing attribute back as -1.
            if (this.Slot != -1)
            {
                elem.SetAttribute("Slot", this.Slot.ToString(NumberFormatInfo.InvariantInfo));
            }
            if (!String.IsNullOrEmpty(IPAddr))
            {
                elem.SetAttribute("IPAddr", this.IPAddr);
            }
            if (!String.IsNullOrEmpty(EthernetPort))
            {
                elem.SetAttribute("EnetPort", EthernetPort);
            }
            if (Node != -1)
            {
                elem.SetAttribute("Node", Node.ToString(NumberFormatInfo.InvariantInfo));
            }
            if (!String.IsNullOrEmpty(Channel))
            {
                elem.SetAttribute("Channel", Channel);
            }
            if ((GlobalDevName != null) && (GlobalDevName.Length > 0))
            {
                elem.SetAttribute("_GlobalDevName", GlobalDevName);
            }
            if ((RspToMs != null) && (RspToMs.Length > 0))
            {
                elem.SetAttribute("RspToMs", RspToMs);
            }
            // The flags are always written, so a device that is read back keeps the same values
            // and does not fall back to false.
            elem.SetAttribute("Compatible", Compatible.ToString());
            elem.SetAttribute("Hierarchical", Hierarchical.ToString());
            elem.SetAttribute("CompanionSpec", CompanionSpec.ToString());
            elem.SetAttribute("IndexAt1", IndexAt1.ToString());
            elem.SetAttribute("AddressSpaceRoot", AddressSpaceRoot);
        }
        /// <summary>
        /// Copies all relevant device settings from the passed device
        /// This is used in the case where a new device gets enumerated with Tags
        /// and the existing device.
        /// </summary>
        /// <param name="devInst"></param>
        public virtual void CopySettings(DevInst devInst)
        {
            this.Name = devInst.Name;
            this.NetworkAddress = devInst.NetworkAddress;
            this.NetworkAddressPrefix = devInst.NetworkAddressPrefix;
            this.NetworkAddressText = devInst.NetworkAddressText;
            this.Location = devInst.Location;
            this.bridge = devInst.bridge;
            this.ipNetwork = devInst.ipNetwork;
            this.cpu = devInst.cpu;
            this.Configured = devInst.Configured;
            this.ConfiguredName = devInst.ConfiguredName;
            this.Slot = devInst.Slot;
            this.IPAddr = devInst.IPAddr;
            this.IPPort = devInst.IPPort;
            this.UsesIPPort = devInst.UsesIPPort;
            this.EthernetPort = devInst.EthernetPort;
            this.Node = devInst.Node;
            this.Channel = devInst.Channel;
            this.RspToMs = devInst.RspToMs;
            this.GlobalDevName = devInst.GlobalDevName;
            this.Compatible = devInst.Compatible;
            this.Hierarchical = devInst.Hierarchical;
            this.CompanionSpec = devInst.CompanionSpec;
            this.IndexAt1 = devInst.IndexAt1;
            this.AddressSpaceRoot = devInst.AddressSpaceRoot;
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("DisplayStatus");
        }
        public void AddStructDef(StructDef structDef)
        {
            int i = 0;
            bool found = false;
            while (!found && i < StructDefs.Count)
            {
                // This keeps StructDefs sorted with a numeric-aware name comparison. A new struct
                // goes before the first one whose name compares greater or equal, so a duplicate
                // name lands before the existing entry.
                if (StringUtility.CompareNumericStrings(structDef.Name, StructDefs[i].Name, true) <= 0)
                {
                    found = true;
                    StructDefs.Insert(i, structDef);
                }
                i++;
            }
            if (!found)
            {
                StructDefs.Add(structDef);
            }
        }
        /// <summary>
        /// Copies all relevant devInst network address settings from the passed device
        /// This is used in the case where a new device gets enumerated with Tags 
        /// and the existing device.
        /// </summary>
        /// <param name="devInst"></param>
        public void CopyNetworkSettings(DevInst devInst)
        {
            // if the existing device hasn't been configured or doesn't have a
            // configured name, then set the name of the new one it to be its Location
            bool setConfigToLocation = false;
            // A name that was never set, or that still equals the old location, is treated as
            // automatic and follows the new location. A name set by the user is kept.
            if (String.IsNullOrEmpty(ConfiguredName) || (ConfiguredName == Location))
            {
                setConfigToLocation = true;
            }

            // Network addressing info
            this.NetworkAddress = devInst.NetworkAddress;
            this.NetworkAddressPrefix = devInst.NetworkAddressPrefix;
            this.NetworkAddressText = devInst.NetworkAddressText;
            this.Location = devInst.Location;
            this.Slot = devInst.Slot;
            this.IPAddr = devInst.IPAddr;
            this.Node = devInst.Node;
            this.Channel = devInst.Channel;

            if (setConfigToLocation)
            {
                this.ConfiguredName = this.Location;
                this.Name = this.Location;
            }

        }

        /// <summary>
        /// Called to check if the device location changed between the this device and the passed device
        /// </summary>
        /// <param name="newDevInst"></param>
        /// <returns></returns>
        public virtual bool LocationChanged(DevInst newDevInst)
        {
            // Check if network settings changed
            if ((NetworkAddress != newDevInst.NetworkAddress) ||
                (EthernetPort != newDevInst.EthernetPort))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies all relevant device settings from the passed device
        /// This is used in the case where a new device from hardware, such
        /// as the CPU on a chassis or EDS device, gets enumerated with Tags
        /// and the existing device.
        /// </summary>
        /// <param name="devInst"></param>
        public virtual void CopyIDSettings(DevInst devInst)
        {
        }
        /// <summary>
        /// Called to determine if the device is the correct child for the designated parent
        /// </summary>
        /// <param name="futureParent"></param>
        /// <returns></returns>
        public virtual bool CanBeChildOf(HWObject futureParent)
        {
            return false;
        }

        public virtual void ResolveReferences(ConfigBase config)
        {
            IsValid = true;
            ReasonInvalid = null;

            if ((GlobalDevName != null) && (GlobalDevName.Length > 0))
            {
                // Registers this device under its global name. If the name is already registered,
                // the later device replaces the earlier one.
                config.GlobalDevs[GlobalDevName] = this;
            }

            // Struct defs are resolved first because the tags below resolve their types against
            // this structDefs collection.
            foreach (StructDef structDef in structDefs)
            {
                structDef.ResolveReferences(config, structDefs);
            }
            foreach (StructDef structDef in structDefs)
            {
                structDef.Parent = this;
            }
            foreach (DevInst devInst in devInsts)
            {
                devInst.parent = this;
                devInst.ResolveReferences(config);
            }
            foreach (TagInst tagInst in tagInsts)
            {
                tagInst.Parent = this;
                tagInst.ResolveReferences(config, structDefs);
            }


        }
        public ConfigObject ResolvePath(string path)
        {
            string[] parts = path.Split('\\');
            // For a relative path, segment 0 is taken as this device and the walk starts at 1. For
            // a leading '\', segments 0..2 are skipped, and paths with two or fewer parts resolve
            // to null.
            if (parts[0].Length != 0)
            {
                return ResolvePath(parts, 1);
            }
            else
            {
                if (parts.Length <= 2)
                    return null;
                return ResolvePath(parts, 3);
            }
        }

        public ConfigObject ResolvePath(string[] path, int index)
        {
            if (index == path.Length)
            {
                return this;
            }
            DevInst devInst;
            // The lookup order is child devices, then tags, then struct defs. When names clash, a
            // device wins. The last segment that is looked up is returned even if more segments
            // follow it.
            if (devInsts.TryGetValue(path[index], out devInst))
            {
                return devInst.ResolvePath(path, index + 1);
            }
            TagInst tagInst;
            if (tagInsts.TryGetValue(path[index], out tagInst))
            {
                return tagInst;
            }
            StructDef structDef;
            structDefs.TryGetValue(path[index], out structDef);
            return structDef;
        }

        public ConfigObject ResolvePhysicalPath(string[] path, int index)
        {
            if (index == path.Length)
            {
                // The location is worked out again before it is compared, so the last path segment
                // is checked against the current Slot, IPAddr and Node values.
                GetLocation();
                if (Location == path[index - 1])
                    return this;
                else
                    return null;
            }
            else // index < path.Length
            {
                DevInst devInst;
                if (devInsts.TryGetValue(path[index], out devInst))
                {
                    return devInst.ResolvePhysicalPath(path, index + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Called to return device "Location" and all associated device location settings (such as IPAddress, Node, etc)
        /// </summary>
        /// <returns></returns>
        public virtual string GetLocation()
        {
            GetNetworkInfo();
            if (String.IsNullOrEmpty(Channel))
            {
                Location = NetworkAddressPrefix + NetworkAddress;
            }
            else
            {
                Location = NetworkAddressPrefix + NetworkAddress + Channel;
            }
            return Location;
        }
        /// <summary>
        /// Called by get Location to build Location string
        /// </summary>
        private void GetNetworkInfo()
        {
            // Slot comes first, then IPAddr, then Node. Example: Slot 3 gives Location "Slot.3"
            // even when an IPAddr is also set. With none of them set, the location is "Unknown.0".
            if (Slot != -1)
            {
                NetworkAddressPrefix = "Slot.";
                NetworkAddressText = "Slot Number";
                NetworkAddress = Slot.ToString();
                IsIPNetwork = false;
            }
            else if (!String.IsNullOrEmpty(IPAddr))
            {
                NetworkAddressPrefix = "IP.";
                NetworkAddressText = "IP Address";
                NetworkAddress = IPAddr;
                IsIPNetwork = true;
            }
            else if (Node != -1)
            {
                NetworkAddressPrefix = "Node.";
                NetworkAddressText = "Node Number";
                NetworkAddress = Node.ToString();
                IsIPNetwork = false;
            }
            else
            {
                NetworkAddressPrefix = "Unknown" + ".";
                NetworkAddressText = "Address";
                NetworkAddress = "0";
                IsIPNetwork = false;
            }
        }
        /// <summary>
        /// Called to enumerate the tags associated with a device
        /// </summary>
        /// <param name="commInterfaceInfo"></param>
        public void EnumerateTags(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
            if (IsCPU)
            {
                // Enumeration only starts for a CPU whose configured name is not already known to
                // the interface, and it sets the update flag that DisplayStatus reports.
                if (!commInterfaceInfo.ContainsTag(ConfiguredName))
                {
                    bDeviceUpdateInProgress = true;
                    // don't matter if we are configured or not
                    commInterfaceInfo.EnumerateDevice(this,false); 
                }
            }
        }

        /// <summary>
        /// Used to get a default name for a device
        /// </summary>
        /// <returns></returns>
        public virtual string GetDefaultNamePrefix()
        {
            return "Device";
        }
        #endregion End of Constructors

        /// <summary>
        /// Called to retrieve a device instance that matches the passed serial number and vendor ID.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="vendorID"></param>
        /// <returns></returns>
        public virtual DevInst GetDeviceFromSerialNumberAndVendorID(uint serialNumber, uint vendorID)
        {
            return null;
        }

        /// <summary>
        /// Called after a device is edited
        /// </summary>
        /// <param name="commInterfaceInfo"></param>
        public virtual void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
        }

        /// <summary>
        /// Called to create new TagInst
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual TagInst CreateNewTag(string name, BinaryDataType type)
        {
            return new TagInst(this, name, type);
        }

        /// <summary>
        /// Called to create the fake tags created by the arrays and structs
        /// </summary>
        /// <param name="tagType"></param>
        /// <param name="tagInst"></param>
        /// <param name="arrayName"></param>
        /// <param name="arrayRegName"></param>
        /// <param name="structDefs"></param>
        /// <param name="subscript"></param>
        /// <returns></returns>
        public virtual TagInst CreateArrayChild(DataType tagType, TagInst tagInst, string arrayName, string arrayRegName, ObsConfigObjCollection<StructDef> structDefs, int subscript)
        {
            // The child drops the outer dimension. Example: dims [4,5] give a child with [5]; a
            // single dimension gives a child with null dims.
            int[] newCompleteDims = tagType.ArrayDims;
            int[] newScaledDims = null;
            if (newCompleteDims.Length > 1)
            {
                newScaledDims = new int[newCompleteDims.Length - 1];
                Array.Copy(newCompleteDims, 1, newScaledDims, 0, newCompleteDims.Length - 1);
            }

            TagInst arrayTagInst;
            // A parent with no RegName, or only a temporary one, passes no register name on to its
            // child.
            if ((tagInst.TempRegName) || (String.IsNullOrEmpty(tagInst.RegName)))
            {
                arrayTagInst = new TagInst(this, arrayName, new BinaryDataType(tagInst.Type.BinBaseType, tagInst.Type.StructName,
                                        tagInst.Type.ElementSize, tagInst.Type.ArrayDims));
            }
            else
            {
                arrayTagInst = new TagInst(this, arrayName, new BinaryDataType(tagInst.Type.BinBaseType, tagInst.Type.StructName,
                                        tagInst.Type.ElementSize, tagInst.Type.ArrayDims), arrayRegName);
            }
            arrayTagInst.ResolveReferences(null, structDefs);

            // The dims are set after ResolveReferences, so the child is resolved with the full
            // array type and then narrowed.
            arrayTagInst.Type.ArrayDims = newScaledDims;

            arrayTagInst.IsReadonly = tagInst.IsReadonly;

            // Change the name of name for single dimension arrays
            // The UI will display these as array[0,10,1] 
            if ((newScaledDims != null) && (newScaledDims.Length == 1))
            {
                int start = arrayTagInst.Name.LastIndexOf(']');
                if (start != -1)
                {
                    // Example: name "ARR[2]" with remaining dims [10] gives RegName "ARR[2,0:10]".
                    // It is marked temporary, so the children of this child get no RegName.
                    arrayTagInst.RegName = arrayTagInst.Name.Substring(0, start) + ",0:" + newScaledDims[0] + ']';
                    arrayTagInst.TempRegName = true;
                }
            }
            return arrayTagInst;
        }

        /// <summary>
        /// Called to create the fake tagInsts' created by the displayed structs
        /// </summary>
        /// <param name="tagInst"></param>
        /// <param name="member"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public virtual TagInst CreateStructChild(TagInst tagInst, StructMbr member, DevInst device)
        {
            // A struct member child's register name is the parent's RegName plus ".member", but
            // only when the parent has a register name that is not temporary.
            string regName = tagInst.RegName + '.' + member.Name;
            if ((tagInst.TempRegName) || (String.IsNullOrEmpty(tagInst.RegName)))
            {
                regName = null;
            }

            TagInst structTagInst = new TagInst(device, tagInst.Name + '.' + member.Name,
                                                    member.Type, regName);

            structTagInst.IsReadonly = tagInst.IsReadonly;

            return structTagInst;
        }

        public void GetTagInstsToDelete(ConfigBase config, ICompositeEditCommand compositeCmd, string tagName)
        {
            bool tagHasThisName;

            foreach (TagInst tagInst in TagInsts)
            {
                tagHasThisName = tagInst.Name.StartsWith(tagName);
                // if the strings are the same length then not a child
                if (tagInst.Name.Length > tagName.Length)
                {
                    // strings could match but it still could be a separate tag, such TAG1 vs TAG12
                    // the first char after the length of the name must be a child specifier, . or [
                    if (tagHasThisName)
                    {
                        // A name only counts as a child when the next character is '[' or '.'.
                        // Otherwise "TAG12" would count as a child of "TAG1". A tag whose name
                        // equals tagName exactly is also deleted.
                        tagHasThisName = ((tagInst.Name[tagName.Length] == '[') || (tagInst.Name[tagName.Length] == '.'));
                    }
                }
                if (tagHasThisName)
                {
                    DeleteTagInstCommand cmd = new DeleteTagInstCommand(config, this.Path, tagInst);
                    compositeCmd.AddCommand(cmd);
                }
            }

        }

        public void GetTagInstsToDeleteBecauseOfArrayEdit(string oldName, string mbrName, BinaryDataType oldType, BinaryDataType newType, List<TagInst> tagDeleteList)
        {
            string subscripts;

            // see if array edit so that we can see if any tags are reference array elements that are no longer valid.
            if (oldType.ArrayDims == null) // if oldType wasn't an array, then the tags wouldn't be either
            {
                return;
            }

            // If the array is removed or its rank changes, every tag that uses an element of it is
            // dropped, whatever its subscripts.
            if ((newType.ArrayDims == null) || (oldType.ArrayDims.Length != newType.ArrayDims.Length))
            {
                foreach (TagInst tagInst in TagInsts)
                {
                    if (CompareArrayName(oldName, mbrName, tagInst, out subscripts))
                    {
                        tagDeleteList.Add(tagInst);
                        continue;
                    }
                }
            }
            // Otherwise if the # of dimensions are the same and are any of them smaller
            else if (((oldType.ArrayDims.Length > 0) && (oldType.ArrayDims[0] > newType.ArrayDims[0]))
                        || ((oldType.ArrayDims.Length > 1) && (oldType.ArrayDims[1] > newType.ArrayDims[1]))
                        || ((oldType.ArrayDims.Length > 2) && (oldType.ArrayDims[2] > newType.ArrayDims[2])))
            {
                //  Check for tags that use any array elements that are no longer valid
                foreach (TagInst tagInst in TagInsts)
                {
                    if (CompareArrayName(oldName, mbrName, tagInst, out subscripts))
                    {
                        // Check if tag refers to an array element that is out of bound now,
                        // Thankfully arrays can only have 3 dimensions at most.
                        string[] parts = subscripts.Split(',');
                        // Subscripts are checked from the last dimension to the first. A tag with
                        // more subscripts than the new rank is dropped. A subscript that cannot be
                        // parsed counts as 0.
                        if (parts.Length > 2)
                        {
                            int subscript = 0;
                            Int32.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out subscript);
                            if ((newType.ArrayDims.Length < 3) || (subscript >= newType.ArrayDims[2]))
                            {
                                tagDeleteList.Add(tagInst);
                                continue;
                            }
                        }
                        if (parts.Length > 1)
                        {
                            int subscript = 0;
                            Int32.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out subscript);
                            if ((newType.ArrayDims.Length < 2) || (subscript >= newType.ArrayDims[1]))
                            {
                                tagDeleteList.Add(tagInst);
                                continue;
                            }
                        }
                        if (parts.Length > 0)
                        {
                            int subscript = 0;
                            Int32.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out subscript);
                            if ((newType.ArrayDims.Length < 1) || (subscript >= newType.ArrayDims[0]))
                            {
                                tagDeleteList.Add(tagInst);
                                continue;
                            }
                        }
                    }
                }
            }
        }

        private bool CompareArrayName(string oldName, string mbrName, TagInst tagInst, out string subscripts)
        {
            subscripts = "";

            if (String.IsNullOrEmpty(mbrName))
            {
                string childArrayName = oldName + '[';
                if (tagInst.Name.IndexOf(childArrayName) == 0)
                {
                    // This is the first '[' in the whole name. Because the name starts with
                    // oldName + '[', that is the array's own bracket, unless oldName itself
                    // contains '['.
                    int s = tagInst.Name.IndexOf('[');
                    if (s != -1)
                    {
                        s++;
                        int e = tagInst.Name.IndexOf(']', s);
                        if (e != -1)
                        {
                            subscripts = tagInst.Name.Substring(s, e - s);
                        }
                    }
                    // A prefix match alone marks the tag, even when no closing ']' is found and
                    // subscripts stay empty.
                    return true;
                }
            }
            // Array within Struct case
            else
            {
                string[] parts = tagInst.Name.Split('.');
                // is it a struct of interest?
                TagInst parentTagInst;
                // Only names that start with a tag of this device and have at least one '.' member
                // segment are checked as struct-member uses.
                if ((parts.Length > 1) && TagInsts.TryGetValue(parts[0], out parentTagInst))
                {
                    // if memberName is used at all in this tag name, then mark tag for deletion
                    if (MemberIsUsed(parts, 1, parentTagInst.Type, oldName, mbrName, out subscripts))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void GetTagInstsToDeleteBecauseOfStructEdit(StructDef oldStructDef, StructDef newStructDef, List<TagInst> tagDeleteList)
        {
            //
            // Check for tags that use any struct members that are no longer valid
            //
            foreach (StructMbr mbr in oldStructDef.StructMbrs)
            {
                // A member that was removed makes every tag that reaches it invalid. A member that
                // is kept is only checked for shrunk array dimensions.
                if (!newStructDef.StructMbrs.Contains(mbr.Name))
                {
                    foreach (TagInst tagInst in TagInsts)
                    {
                        string[] parts = tagInst.Name.Split('.');
                        // all tags that use struct datatype have multiple levels in their names
                        // is it a struct of interest?
                        TagInst parentTagInst;
                        string subscripts;
                        // if memberName is used at all in this tag name, then mark tag for deletion
                        if ((parts.Length > 1) && TagInsts.TryGetValue(parts[0], out parentTagInst)
                            && MemberIsUsed(parts, 1, parentTagInst.Type, oldStructDef.Name, mbr.Name, out subscripts))
                        {
                            tagDeleteList.Add(tagInst);
                        }
                    }
                }
                else // struct member still exists - see if we should check for array edits on it
                {
                    StructMbr newMbr = newStructDef.StructMbrs[mbr.Name];
                    GetTagInstsToDeleteBecauseOfArrayEdit(oldStructDef.Name, mbr.Name, mbr.Type, newMbr.Type, tagDeleteList);
                }
            }

        }

        private bool MemberIsUsed(string[] parts, int index, BinaryDataType type, string structName, string mbrName, out string subscripts)
        {
            subscripts = "";
            // Only interested in struct members
            if (type.BaseType != ConfigBase.BaseType.STRUCT)
            {
                return false;
            }
            // A match at this level means the member is used directly or is indexed as an array
            // ("mbr[...]"). Otherwise the walk goes down into the named child member.
            if ((type.BaseType == ConfigBase.BaseType.STRUCT) && (type.StructName == structName))
            {
                if (mbrName == parts[index])
                {
                    return true;
                }
                // Struct member array case
                else
                {
                    string childArrayName = mbrName + '[';
                    if (parts[index].IndexOf(childArrayName) == 0)
                    {
                        int s = parts[index].IndexOf('[');
                        if (s != -1)
                        {
                            s++;
                            int e = parts[index].IndexOf(']', s);
                            if (e != -1)
                            {
                                subscripts = parts[index].Substring(s, e - s);
                            }
                        }
                        return true;
                    }
                    return false;
                }
            }
            // If next member in tag name is not valid then cannot be member of interest
            if (index + 1 >= parts.Length)
            {
                return false;
            }

            StructMbr childMbr;
            if (type.StructDef.StructMbrs.TryGetValue(parts[index], out childMbr))
            {
                return MemberIsUsed(parts, index + 1, childMbr.Type, structName, mbrName, out subscripts);
            }
            return false;
        }

        public void GetChildTagInstsEdits(ConfigBase config, List<TagInst> tagDeleteList, List<TagInst> typeModifiedChildTags,
                                          ICompositeEditCommand compositeCmd, TagInst oldParentTagInst, TagInst newParentTagInst)
        {
            bool checkIfNameChanged = (oldParentTagInst.Name != newParentTagInst.Name);
            bool checkIfReadOnlyChanged = oldParentTagInst.IsAddressChanged(newParentTagInst);
            bool checkIfTypeChanged = !BinaryDataType.compareDataTypes(oldParentTagInst.Type, newParentTagInst.Type);

            // Nothing that children inherit has changed, so no child edits are needed.
            if (!checkIfNameChanged && !checkIfReadOnlyChanged && !checkIfTypeChanged)
                return;

            int parentNameLength = oldParentTagInst.Name.Length;

            foreach (TagInst tagInst in this.TagInsts)
            {
                // Don't want to deal with child tags of tags marked for deletion
                if ((tagInst.Name.Length > parentNameLength) && !tagDeleteList.Contains(tagInst))
                {
                    bool bEdit = false;
                    //Clone to have cmd edit
                    TagInst newTagInst = tagInst.Clone() as TagInst;
                    // Looking for array children.  
                    if ((tagInst.Name[parentNameLength] == '[') &&
                        (String.Compare(oldParentTagInst.Name, 0, tagInst.Name, 0, parentNameLength) == 0))
                    {
                        if (newParentTagInst.IsReadonly)
                        {
                            // Logic to check if would change a readonly from writable to readonly
                            if (tagInst.Writeable)
                            {
                                // A readonly parent with a writable array child would be
                                // inconsistent. Throwing here stops the whole composite edit
                                // before any command runs.
                                throw new ValidationException("Edit would make tag read only while one or more of its children are writable.");
                            }

                            // Set ReadOnly attribute to maintain consistency...
                            newTagInst.IsReadonly = true;

                        }
                        else
                        {
                            newTagInst.IsReadonly = false;
                        }
                        if (checkIfNameChanged)
                        {
                            newTagInst.Name = newParentTagInst.Name + tagInst.Name.Substring(parentNameLength);
                        }
                        if (checkIfReadOnlyChanged || checkIfTypeChanged)
                        {
                            int end = tagInst.Name.IndexOf(']', parentNameLength);
                            if (end != -1)
                            {
                                bEdit = true;
                                // If type has changed we need to update the children (keeping their ArrayDims though)
                                if (checkIfTypeChanged)
                                {
                                    BinaryDataType newType = newParentTagInst.Type.Clone() as BinaryDataType;
                                    // The child keeps its own remaining dimensions and takes
                                    // everything else from the new parent type.
                                    newType.ArrayDims = newTagInst.Type.ArrayDims;
                                    newTagInst.UpdateType(newType, newParentTagInst);
                                }

                                string subscript = tagInst.Name.Substring(parentNameLength + 1, end - parentNameLength - 1);
                                // The child's subscript text (for example "2,1" from "TAG[2,1]")
                                // is turned into one index against the new parent type, and the
                                // child's address is worked out again from it.
                                int di = TagInst.CalcArraySubscript(subscript, newParentTagInst.Type);
                                newTagInst.CalculateAddress(newParentTagInst, di);

                                if (checkIfTypeChanged)
                                    typeModifiedChildTags.Add(newTagInst);
                            }
                        }

                        if (checkIfNameChanged || bEdit)
                        {
                            // Create Change tagInst command
                            EditTagInstCommand cmd = new EditTagInstCommand(config, oldParentTagInst.Parent.Path, tagInst, newTagInst, true);
                            compositeCmd.AddCommand(cmd);
                        }
                    }
                }
            }
        }

        public void GetTagInstEditsForStructEdit(ConfigBase config, string oldStructName, StructDef structDef,
                                                 Dictionary<string,StructDef> changedStructs, List<TagInst> typeModifiedChildTags,
                                                 ICompositeEditCommand compositeCmd)
        {
            foreach (TagInst tagInst in TagInsts)
            {
                // if baseType is struct - if name and struct name match then can change name and 
                // structName.  Otherwise, if in changedStructs list by name, then can change 
                // datasize.  
                // Cannot go to members of structs and change names because don't know if wasn't 
                // intended to be part of a different struct or add in the first place.
                if (tagInst.Type.BaseType == ConfigBase.BaseType.STRUCT)
                {
                    // A tag whose type is the edited struct takes both the new name and the new
                    // size. A tag whose type is another struct that changed as a result only takes
                    // that struct's new size.
                    if (tagInst.Type.StructName == oldStructName)
                    {
                        TagInst newTagInst = tagInst.Clone() as TagInst;
                        newTagInst.Type.ElementSize = structDef.DataSize;
                        newTagInst.Type.StructName = structDef.Name;
                        EditTagInstCommand editTagCommand = new EditTagInstCommand(config, this.Path, tagInst, newTagInst, true);
                        // Add command to list
                        compositeCmd.AddCommand(editTagCommand);
                    }
                    else if (changedStructs.ContainsKey(tagInst.Type.StructName))
                    {
                        StructDef localDef = changedStructs[tagInst.Type.StructName];
                        TagInst newTagInst = tagInst.Clone() as TagInst;
                        newTagInst.Type.ElementSize = localDef.DataSize;
                        EditTagInstCommand editTagCommand = new EditTagInstCommand(config, this.Path, tagInst, newTagInst, true);
                        // Add command to list
                        compositeCmd.AddCommand(editTagCommand);
                    }
                }
                else // See if tag is a member of a struct some struct (but not the structs being edited)
                {
                    // odd struct tags names are struct members (note:  no arrays at this level, would
                    // be next level)
                    string[] parts = tagInst.Name.Split('.');
                    if (parts.Length > 1)
                    {
                        string tagName = null;
                        string subscripts;
                        //  Get tag name without child specification '.'
                        TagInst.ParseArrayNameAndSubscripts(parts[0], out tagName, out subscripts);
                        //  If the device contains a tag with the name of the first member of the tag
                        TagInst parentTagInst;
                        if (TagInsts.TryGetValue(tagName, out parentTagInst))
                        {
                            // must be a struct to have children
                            if ((parentTagInst.Type.BaseType == ConfigBase.BaseType.STRUCT) && (parentTagInst.Type.StructDef != null))
                            {
                                bool bNeedsUpdate = false;
                                BinaryDataType tagType = null;
                                if (parentTagInst.Type.StructName == oldStructName)
                                {
                                    bNeedsUpdate = true;
                                    tagType = parentTagInst.Type.Clone() as BinaryDataType;
                                    tagType.StructDef = structDef;
                                }
                                else if (changedStructs.ContainsKey(parentTagInst.Type.StructName))
                                {
                                    bNeedsUpdate = true;
                                    StructDef localDef = changedStructs[parentTagInst.Type.StructName];
                                    tagType = parentTagInst.Type.Clone() as BinaryDataType;
                                    tagType.StructDef = localDef;
                                }
                                else
                                {
                                    // If the parent's struct is unaffected, its own type is used
                                    // as is. Nested members can still set bNeedsUpdate during the
                                    // walk.
                                    tagType = parentTagInst.Type;
                                }
                                int dataOffset = 0;
                                // HACKALERT - this is the hack to sort out which struct to use for the struct
                                // defined as a member of a struct case
                                if (!String.IsNullOrEmpty(subscripts))
                                {
                                    int index = TagInst.CalcArraySubscript(subscripts, tagType);
                                    // This is the byte offset of the indexed element of a struct
                                    // array tag. Example: index 3 with ElementSize 12 gives 36.
                                    // The member walk then adds to it.
                                    dataOffset = index * tagType.ElementSize;
                                }
                                // Check struct member names to see if they match ours
                                // see if struct member comparison
                                GetStructMbrTagInstEdit(config, parts, 1,  
                                                        tagType, structDef, dataOffset, bNeedsUpdate,  
                                                        tagInst, changedStructs, typeModifiedChildTags, compositeCmd);
                            }
                        }
                    }
                }
            }
        }

 
        private void GetStructMbrTagInstEdit(ConfigBase config, string[] parts, int index, BinaryDataType parentType,
                                             StructDef structDef, int offset, bool bNeedsEdit, 
                                             TagInst tagInst, 
                                             Dictionary<string,StructDef> changedStructs,
                                             List<TagInst> typeModifiedChildTags,
                                             ICompositeEditCommand compositeCmd)
        {
            //
            // Otherwise, moving on to second part of name - for struct member, could be array instead
            // Check if array contribution needs to be added
            //
            // Current string element is array of this tag name
            string mbrName;
            string subscripts;
            // This advances index past the member being handled, so index >= parts.Length below
            // means this member is the last segment of the tag name.
            TagInst.ParseArrayNameAndSubscripts(parts[index++], out mbrName, out subscripts);
            StructMbr mbr;
            //  Check if this data type used member specified
            if (parentType.StructDef.StructMbrs.TryGetValue(mbrName, out mbr))
            {
                // HACKALERT, need any nested structs to point to changed definitions
                BinaryDataType memberType = mbr.Type;
                if ((mbr.Type.BaseType == ConfigBase.BaseType.STRUCT) && (mbr.Type.StructDef != null))
                {
                    // Make any nested structs in NewTagInst point to changed definitions.
                    if (mbr.Type.StructName == structDef.Name)
                    {
                        bNeedsEdit = true;
                        memberType = mbr.Type.Clone() as BinaryDataType;
                        memberType.StructDef = structDef;
                    }
                    else if (changedStructs.ContainsKey(mbr.Type.StructName))
                    {
                        bNeedsEdit = true;
                        memberType = mbr.Type.Clone() as BinaryDataType;
                        memberType.StructDef = changedStructs[mbr.Type.StructName];
                    }
                }
                // Only need to update parts of address that are related to this chunk
                offset += mbr.DataOffset;
                int bitoffset = 0;
                // Look as array case
                if (!String.IsNullOrEmpty(subscripts))
                {
                    int index2 = TagInst.CalcArraySubscript(subscripts, memberType);
                    // Bit array case, have to look more carefully since offset can be inner element of array
                    if (memberType.BaseType == ConfigBase.BaseType.BOOL)
                    {
                        // For a BOOL member the index counts bits, packed eight per byte, starting
                        // at BitId inside the first byte. Example: BitId 5, index 4 gives blocks 0
                        // and relOffset 4; only 3 bits are left in the first byte, so bitoffset is
                        // 1 and offset moves on one byte.
                        int blocks = index2 / 8;
                        int relOffset = index2 % 8;
                        int left = 8 - memberType.BitId;
                        if (relOffset >= left)
                        {
                            bitoffset = relOffset - left;
                            offset++;
                        }
                        else
                        {
                            bitoffset = memberType.BitId + relOffset;
                        }
                        offset += blocks;
                    }
                    else
                    {
                        offset += index2 * memberType.ElementSize;
                    }
                }
                // Reached bottom of name path for tag
                if (index >= parts.Length)
                {
                    // Only one that really matters
                    if (bNeedsEdit)
                    {
                        // See what needs to be updated in tag
                        bool needsWrite = false;
                        // If just member arrays won't have updated addressing info, need to check all three bits
                        TagInst newTagInst = tagInst.Clone() as TagInst;
                        BinaryDataType newType = memberType.Clone() as BinaryDataType;
                        if (newType.ArrayDims != null)
                        {
                            // The subscripts given in the tag name use up the leading dimensions,
                            // and the trailing dimensions stay on the child type. Example: member
                            // dims [4,5,6] with subscripts "2" leaves [5,6]; "2,3,1" leaves no
                            // dims, so ArrayDims becomes null.
                            string[] subscs = String.IsNullOrEmpty(subscripts) ? new string[0] : subscripts.Split(',');
                            int len = newType.ArrayDims.Length - subscs.Length;
                            if (len <= 0)
                            {
                                newType.ArrayDims = null;
                            }
                            else
                            {
                                newType.ArrayDims = new int[len];
                                for (int i = newType.ArrayDims.Length - 1, j = memberType.ArrayDims.Length - 1; i >= 0; i--, j--)
                                {
                                    newType.ArrayDims[i] = memberType.ArrayDims[j];
                                }
                            }
                        }

                        // Tag Type actually changed?
                        if ((parentType.StructName == structDef.Name) && !BinaryDataType.compareDataTypes(newType, tagInst.Type))
                        {
                            needsWrite = true;
                            newTagInst.UpdateType(newType, mbr);
                            typeModifiedChildTags.Add(newTagInst);
                        }

                        if (newTagInst.UpdateTagOffset(offset, bitoffset))
                        {
                            needsWrite = true;
                        }
                        if (needsWrite == true)
                        {
                            // Create edit tagInst command
                            EditTagInstCommand cmd = new EditTagInstCommand(config, this.Path, tagInst, newTagInst, true);
                            // Add command to list
                            compositeCmd.AddCommand(cmd);
                        }
                    }
                }
                else
                {
                    GetStructMbrTagInstEdit(config, parts, index, memberType, structDef, offset, bNeedsEdit,
                                            tagInst, changedStructs, typeModifiedChildTags, compositeCmd);
                }
            }

        }

        public override object Clone()
        {
            DevInst clone = MemberwiseClone() as DevInst;
            // MemberwiseClone shares the collection references with the original, so new
            // collections are made here and filled with cloned children.
            clone.devInsts = new ObsConfigObjCollection<DevInst>();
            clone.tagInsts = new ObsConfigObjCollection<TagInst>();
            clone.structDefs = new ObsConfigObjCollection<StructDef>();

            foreach (DevInst child in DevInsts)
            {
                clone.DevInsts.Add(child.Clone() as DevInst);
            }
            foreach (TagInst tagInst in TagInsts)
            {
                clone.TagInsts.Add(tagInst.Clone() as TagInst);
            }
            foreach (StructDef structDef in StructDefs)
            {
                clone.StructDefs.Add(structDef.Clone() as StructDef);
            }
            return clone;
        }

        public void accept(DeviceVisitor visitor)
        {
            // Visiting order is preVisit, then child devices, struct defs and tags, then
            // postVisit.
            visitor.preVisit(this);

            foreach (DevInst child in devInsts)
            {
                child.accept(visitor);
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

        public void GetNestedStructEdits(ConfigBase config, ICompositeEditCommand compositeCmd, string oldStructName, StructDef changedStructDef, 
                                         Dictionary<string, StructDef> changedStructs)
        {
            // Call to traverse structDef tree (bottom up) with the the changed struct definition
            MakeNestedStructEdits(config, oldStructName, changedStructDef, changedStructs);
            // Check if any nested structs need to be edited, if do, then create the necessary commands
            foreach (KeyValuePair<string, StructDef> kv in changedStructs)
            {
                // Each changed nested struct is replaced by a delete followed by a create under
                // its old key. Reversing this order would create the struct before the old one is
                // gone.
                compositeCmd.AddCommand(new DeleteStructDefCommand(config, Path, kv.Key));
                compositeCmd.AddCommand(new CreateStructDefCommand(config.ConfigVersion, Path, kv.Value));
            }
        }

        public void MakeNestedStructEdits(ConfigBase config, string oldStructName, StructDef changedStructDef, 
                                          Dictionary<string,StructDef> changedStructs)
        {
            // From lowest level to highest level determine any changes that need to be made
            foreach (StructDef structDef in StructDefs)
            {
                // Don't want to check the one first passed in...
                if (structDef.Name != oldStructName)
                {
                    structDef.MakeNestedStructEdits(config, oldStructName, changedStructDef, changedStructs);
                }
            }
        }

        /// <summary>
        /// Called to validate a device host address
        /// </summary>
        /// <param name="hostAddr"></param>
        /// <returns></returns>
        public virtual bool ValidateHostAddr(string hostAddr)
        {
            if (String.IsNullOrEmpty(hostAddr))
            {
                return false;
            }
            return true;
        }
    }

    #endregion // Device Instance

}
