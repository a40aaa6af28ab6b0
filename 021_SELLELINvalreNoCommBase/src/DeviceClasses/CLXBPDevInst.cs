/*
 * Models one module in a device tree of bridges and CPUs, and its EModuleFamily value drives
 * nearly every decision. The family sets which parents and children the module accepts, which
 * submodule kinds it offers, how its address is prefixed and numbered, and whether it counts as a
 * bridge or a CPU. Instances come from saved XML, from a module entry in an enumeration response,
 * or from a ModuleInfo template when a submodule is added, and the data constructors mostly finish
 * in CommonInit to derive the bridge and CPU flags and the location. At runtime UpdateDevices
 * rebuilds a bridge's children in one of two ways: it copies the configured devices in address
 * order, or it sends an enumeration command whose callback merges the hardware modules with the
 * configured ones in SetupDevices.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Globalization;
using System.Threading;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.HWModel;


namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    /// <summary>
    /// Adds the module family and identity strings to DevInst. When the device is built from an
    /// enumerated module, VendorID and SerialNo are held as hexadecimal text and the other identity
    /// values as decimal text.
    /// </summary>
    public class CLXBPDevInst : DevInst
    {

        #region Public Properties

        /// <summary>
        /// Set by the data constructors and copied by CopySettings. The setter does not rerun
        /// CommonInit, so a later change leaves IsBridge and IsCPU at their earlier values.
        /// </summary>
        public EModuleFamily ModuleFamily { get; set; }
        /// <summary>
        /// Hexadecimal text, e.g. vendor 26 is stored as "1A". GetDeviceFromSerialNumberAndVendorID
        /// parses it back with HexNumber, so decimal text here would compare as a different number.
        /// </summary>
        public string VendorID { get; set; }
        public string DeviceType { get; set; }
        public string ProductCode { get; set; }
        public string MajorRev { get; set; }
        public string MinorRev { get; set; }
        /// <summary>
        /// Hexadecimal text like VendorID, e.g. serial 4660 is stored as "1234" and parses back to
        /// 4660 in GetDeviceFromSerialNumberAndVendorID.
        /// </summary>
        public string SerialNo { get; set; }
        /// <summary>
        /// Every module of this type reports tag enumeration as possible, whatever its family;
        /// CreateAndUpdateDevice still enumerates tags only when IsCPU is set.
        /// </summary>
        public override bool CanEnumTags { get { return true; } }
        /// <summary>
        /// Set only by the XML constructor, when the element has a non-empty Home attribute; such a
        /// module is forced to nonConfigurableModule.
        /// </summary>
        public bool BridgeHome;
        /// <summary>
        /// Tags may move only within CPU groups. Any of LogixCPU, CompactLogixCPU and FlexLogixCPU
        /// may send to any of those three, PLC5CPU only to PLC5CPU, and SLC500CPU only to
        /// SLC500CPU. Bridges, MicroLogixCPU, non-configurable modules and any target that is not a
        /// CLXBPDevInst all give false.
        /// </summary>
        public override bool CanTransferTagsTo(DevInst targetDev)
        {
            if (targetDev is CLXBPDevInst)
            {
                switch (this.ModuleFamily)
                {
                    case EModuleFamily.LogixCPU:
                    case EModuleFamily.CompactLogixCPU:
                    case EModuleFamily.FlexLogixCPU:
                        // A target outside the same group matches no inner case and breaks out to
                        // the final return false.
                        switch ((targetDev as CLXBPDevInst).ModuleFamily)
                        {
                            case EModuleFamily.LogixCPU:
                            case EModuleFamily.CompactLogixCPU:
                            case EModuleFamily.FlexLogixCPU:
                                return true;
                        }
                        break;

                    case EModuleFamily.PLC5CPU:
                        switch ((targetDev as CLXBPDevInst).ModuleFamily)
                        {
                            case EModuleFamily.PLC5CPU:
                                return true;
                        }
                        break;

                    case EModuleFamily.SLC500CPU:
                        switch ((targetDev as CLXBPDevInst).ModuleFamily)
                        {
                            case EModuleFamily.SLC500CPU:
                                return true;
                        }
                        break;

                    default:
                        break;
                }
            }

            return false;
        }
        /// <summary>
        /// True only when the direct parent is a DrvInst whose Name is exactly "CLXEIP", compared
        /// case-sensitively; a module nested under another module fails this test.
        /// </summary>
        public override bool IsEIPModule
        {
            get 
            {
                if (parent != null && parent is DrvInst && parent.Name == "CLXEIP")
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Uses the same test as IsEIPModule, so the two always give the same answer.
        /// </summary>
        public override bool IsRootEIPModule()
        {
            if (parent != null && parent is DrvInst && parent.Name == "CLXEIP")
                return true;
            else
                return false;
        }
        private int deviceEnumRetries = 0;
        /// <summary>
        /// The status is the first match in this order: non-configurable family, not configured,
        /// hardware mismatch, enumerating, otherwise configured. For example, an unconfigured
        /// module with bHWMismatch set still shows notConfigured.
        /// </summary>
        public override DevInst.DisplayType DisplayStatus
        {
            get
            {
                if (ModuleFamily == EModuleFamily.nonConfigurableModule)
                    return DisplayType.nonConfigurable;
                else if (!Configured)
                    return DisplayType.notConfigured;
                else if (bHWMismatch)
                    return DisplayType.hwMismatch;
                else if (IsEnumerating)
                    return DisplayType.enumerating;
                else
                    return DisplayType.configured;
            }
            // The assigned value is discarded. Setting the property only calls OnPropertyChanged,
            // so listeners re-read the computed getter after Configured, bHWMismatch or
            // IsEnumerating change.
            set
            {
                OnPropertyChanged("DisplayStatus");
            }
        }
        /// <summary>
        /// Only LogixSlotDHRIOBridge and LogixSlotDH485Bridge need a channel. This matches
        /// GetNetworkSettingsFromParent, which gives their children Channel "A" and appends it to
        /// Location, e.g. "Node.3A".
        /// </summary>
        public override bool NetworkRequiresChannel
        {
            get
            {
                switch (ModuleFamily)
                {
                    case EModuleFamily.LogixSlotDHRIOBridge:
                    case EModuleFamily.LogixSlotDH485Bridge:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Only the four remote bridge families report true. UpdateDevices treats every other
        /// family, slot bridges included, as not enumerable and copies the configured children
        /// instead of querying hardware.
        /// </summary>
        public override bool IsEnumerableNetwork
        {
            get
            {
                switch (ModuleFamily)
                {
                    case EModuleFamily.LogixRemoteEthernetBridge:
                    case EModuleFamily.LogixRemoteDHRIOBridge:
                    case EModuleFamily.LogixRemoteDH485Bridge:
                    case EModuleFamily.LogixRemoteControlNetBridge:
                        return true;
                    default:
                        return false;
                }
            }
        }
        #endregion

        #region ModuleFamily Enum
        /// <summary>
        /// The numbers are saved as hexadecimal by SetAttrs and cast straight from integers in the
        /// module and ModuleInfo constructors, so existing values must not change. Each remote
        /// bridge is its slot counterpart plus 128, e.g. LogixRemoteDH485Bridge = 7 + 128 = 135,
        /// saved as "87".
        /// </summary>
        public enum EModuleFamily
        {
            // nonconfigurable  modules
            nonConfigurableModule = 0,

            // module types that have configurable submodules
            LogixSlotEthernetBridge = 1,
            LogixRemoteEthernetBridge = 1 + 128,
            LogixCPU = 2,
            PLC5CPU = 3,
            SLC500CPU = 4,

            LogixSlotDHRIOBridge = 6,
            LogixRemoteDHRIOBridge = 6 + 128,
            LogixSlotDH485Bridge = 7,
            LogixRemoteDH485Bridge = 7 + 128,

            LogixSlotControlNetBridge = 8,
            LogixRemoteControlNetBridge = 8 + 128,

            CompactLogixCPU = 9,
            FlexLogixCPU = 10,
            MicroLogixCPU = 12
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Sets only base state. ModuleFamily keeps its default of 0, nonConfigurableModule, and
        /// CommonInit is not called, so IsBridge, IsCPU and Location stay as the base leaves them.
        /// </summary>
        public CLXBPDevInst(HWObject parent, string name)
            : base(parent, name)
        {
        }
        /// <summary>
        /// Fills address and identity fields from explicit values. This constructor does not call
        /// CommonInit, so IsBridge, IsCPU and Location are not derived here.
        /// </summary>
        public CLXBPDevInst(HWObject parent, string name, int slot, string ipAddr, int node, string channel, EModuleFamily moduleFamily, string modName, string rspToMs, 
                            string vendorId, string deviceType, string productCode, string majorRev, string minorRev, string serialNo) 
            : base(parent, name)
        {
            Slot = slot;
            IPAddr = ipAddr;
            Node = node;
            Channel = channel;
            ModuleFamily = moduleFamily;
            ModName = modName;
            RspToMs = rspToMs;
            VendorID = vendorId;
            DeviceType = deviceType;
            ProductCode = productCode;
            MajorRev = majorRev;
            MinorRev = minorRev;
            SerialNo = serialNo;

        }
        /// <summary>
        /// Builds a device from one module entry of an enumeration response, with a null parent
        /// that CBEnumComplete sets afterwards. VendorID and SerialNo are formatted as hex and the
        /// other numbers as decimal, e.g. productCode 55 gives "55" while serialNo 0x1234 gives
        /// "1234".
        /// </summary>
        public CLXBPDevInst(CBModuleInfo module, string name)
            : base(null, name)
        {
            Slot = module.slot;
            // The integer is cast without a range check. An unknown value becomes an EModuleFamily
            // with no named member, and it takes the default branch of every switch in this class.
            ModuleFamily = (EModuleFamily)module.moduleFamily;
            ModName = module.name;
            ExName = module.exName;
            VendorID = module.vendorId.ToString("X");
            DeviceType = module.deviceType.ToString();
            ProductCode = module.productCode.ToString();
            MajorRev = module.majorRev.ToString();
            MinorRev = module.minorRev.ToString();
            SerialNo = module.serialNo.ToString("X");
            // Called last because it reads ModuleFamily and builds the location from the address
            // fields set above.
            CommonInit();
        }

        /// <summary>
        /// Called by CreateSubModule with a template such as those GetSubModuleInfo builds, and
        /// creates an unconfigured child. Only the address kind that matches the template's network
        /// gets a placeholder value.
        /// </summary>
        public CLXBPDevInst(HWObject parent, ModuleInfo moduleInfo)
            : base(parent)
        {
            // this is an unconfigured submodule
            //
            // it must have been created from an existing module
            // either an Ethernet bridge, or a CPU
            // 
            parent = moduleInfo.parent;
            Configured = false;
            // moduleType holds (int)EModuleFamily, so this cast restores the family.
            this.ModuleFamily = (EModuleFamily)moduleInfo.moduleType;
            this.ModName = moduleInfo.moduleName;

            IsIPNetwork = moduleInfo.isIPNetwork;

            this.NetworkAddressPrefix = moduleInfo.networkAddressPrefix;
            this.NetworkAddressText = moduleInfo.networkAddressText;

            // The placeholder is a single space for IP networks, slot 0 for in-rack modules, and
            // node 0 otherwise.
            if (IsIPNetwork)
                this.IPAddr = " ";
            else if (moduleInfo.isInRack)
                this.Slot = 0;
            else
                this.Node = 0;

            // Location is prefix plus address, with Channel appended when it is set. For example,
            // "Slot." + "0" gives "Slot.0", and "Node." + "3" + "A" gives "Node.3A".
            if (String.IsNullOrEmpty(this.Channel))
                this.Location = NetworkAddressPrefix + NetworkAddress;
            else
                this.Location = NetworkAddressPrefix + NetworkAddress + Channel;

            // The display name starts as the location text, the same form
            // GetNetworkSettingsFromParent treats as a generated name.
            this.Name = this.Location;

            CommonInit();

        }

        /// <summary>
        /// Loads a configured device from a saved element. The code runs after the base
        /// constructor, so Name and TagInsts hold whatever that constructor loaded.
        /// </summary>
        public CLXBPDevInst(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem, factory)
        {
            this.Configured = true;
            // Records the saved name. GetNetworkSettingsFromParent later compares it with Location
            // to decide whether the name was generated.
            this.ConfiguredName = Name;

            string modFamEnum = elem.GetAttribute("ModuleFamily");
            string home = elem.GetAttribute("Home");

            BridgeHome = false;
            // A non-empty Home attribute wins over ModuleFamily: the module becomes
            // non-configurable even when a family is saved.
            if (!String.IsNullOrEmpty(home))
            {
                BridgeHome = true;
                this.ModuleFamily = EModuleFamily.nonConfigurableModule;
            }
            else if (String.IsNullOrEmpty(modFamEnum))
            {
                ModuleFamily = EModuleFamily.nonConfigurableModule;
            }
            else
            {
                // SetAttrs writes the family in hexadecimal, so it is parsed with HexNumber: "81"
                // gives 129, LogixRemoteEthernetBridge, where decimal parsing would give 81. A
                // malformed value throws FormatException and aborts loading.
                ModuleFamily = (EModuleFamily)int.Parse(modFamEnum, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            ModName = elem.GetAttribute("ModName");

            VendorID = elem.GetAttribute("VendorID");
            DeviceType = elem.GetAttribute("DeviceType");
            ProductCode = elem.GetAttribute("ProductCode");
            MajorRev = elem.GetAttribute("MajorRev");
            MinorRev = elem.GetAttribute("MinorRev");
            SerialNo = elem.GetAttribute("SerialNo");

            this.ExName = elem.GetAttribute("ExName");

            // For the three Logix CPU families, a tag RegName is cleared when its last comma comes
            // after its last colon. For example, "A:B,C" has the comma at index 3 and the colon at
            // index 1, so it is emptied. "A,B:C" is kept, and so are names lacking either
            // character.
            switch (this.ModuleFamily)
            {
                case EModuleFamily.LogixCPU:
                case EModuleFamily.CompactLogixCPU:
                case EModuleFamily.FlexLogixCPU:
                    int startIndex, endIndex;
                    foreach (TagInst tagInst in this.TagInsts)
                    {
                        if (tagInst.RegName != null)
                        {
                            startIndex = tagInst.RegName.LastIndexOf(',');
                            endIndex = tagInst.RegName.LastIndexOf(':');
                            if (startIndex != -1 && endIndex != -1 && startIndex > endIndex)
                                tagInst.RegName = "";
                        }
                    }
                    break;
            }

            CommonInit();
        }
		#endregion
         
        #region Get/Set Attributes
        /// <summary>
        /// Writes the XML constructor's counterpart. Type is always "CLX", ModuleFamily is written
        /// as uppercase hex (FlexLogixCPU 10 becomes "A"), and ModName is written unconditionally.
        /// Each identity string is written only when non-empty, so empty values leave no attribute.
        /// </summary>
        protected override void SetAttrs(IXmlElement elem)
        {
            base.SetAttrs(elem);
            elem.SetAttribute("Type", "CLX");
            elem.SetAttribute("ModuleFamily", ((int)ModuleFamily).ToString("X"));
            elem.SetAttribute("ModName", this.ModName);

            if (!string.IsNullOrEmpty(VendorID))
                elem.SetAttribute("VendorID", this.VendorID);

            if (!string.IsNullOrEmpty(DeviceType))
                elem.SetAttribute("DeviceType", this.DeviceType);

            if (!string.IsNullOrEmpty(ProductCode))
                elem.SetAttribute("ProductCode", this.ProductCode);

            if (!string.IsNullOrEmpty(MajorRev))
                elem.SetAttribute("MajorRev", this.MajorRev);

            if (!string.IsNullOrEmpty(MinorRev))
                elem.SetAttribute("MinorRev", this.MinorRev);

            if (!string.IsNullOrEmpty(SerialNo))
                elem.SetAttribute("SerialNo", this.SerialNo);

            if (!string.IsNullOrEmpty(ExName))
                elem.SetAttribute("ExName", this.ExName);
        }
        #endregion
          
        #region Common Methods
        /// <summary>
        /// Derives IsBridge and IsCPU from the family, then computes the location. Every slot and
        /// remote bridge family counts as a bridge and every CPU family as a CPU, while
        /// nonConfigurableModule and unnamed values leave both flags unchanged.
        /// CreateAndUpdateDevice uses these flags to choose between updating child devices and
        /// enumerating tags.
        /// </summary>
        private void CommonInit()
        {
            switch (ModuleFamily)
            {
                case EModuleFamily.LogixSlotEthernetBridge:
                case EModuleFamily.LogixSlotDHRIOBridge:
                case EModuleFamily.LogixSlotDH485Bridge:
                case EModuleFamily.LogixSlotControlNetBridge:
                case EModuleFamily.LogixRemoteEthernetBridge:
                case EModuleFamily.LogixRemoteDHRIOBridge:
                case EModuleFamily.LogixRemoteDH485Bridge:
                case EModuleFamily.LogixRemoteControlNetBridge:
                    IsBridge = true;
                    IsCPU = false;
                    break;

                case EModuleFamily.LogixCPU:
                case EModuleFamily.PLC5CPU:
                case EModuleFamily.SLC500CPU:
                case EModuleFamily.CompactLogixCPU:
                case EModuleFamily.FlexLogixCPU:
                case EModuleFamily.MicroLogixCPU:
                    IsBridge = false;
                    IsCPU = true;
                    break;

                case EModuleFamily.nonConfigurableModule:
                    break;
            }

            GetLocation();

        }

        /// <summary>
        /// Each CPU family has its own prefix; every other family, including nonConfigurableModule,
        /// falls back to "Bridge".
        /// </summary>
        public override string GetDefaultNamePrefix()
        {
            switch (ModuleFamily)
            {
                case EModuleFamily.LogixCPU:
                    return "Logix";
                case EModuleFamily.PLC5CPU:
                    return "PLC5";
                case EModuleFamily.SLC500CPU:
                    return "SLC500";
                case EModuleFamily.CompactLogixCPU:
                    return "CompactLogix";
                case EModuleFamily.FlexLogixCPU:
                    return "FlexLogix";
                case EModuleFamily.MicroLogixCPU:
                    return "MicroLogix";
            }

            return "Bridge";
        }

        /// <summary>
        /// The argument must be a CLXBPDevInst: for other types the as-cast gives null, and
        /// dev.ModuleFamily then throws NullReferenceException. CommonInit is not rerun, so
        /// IsBridge and IsCPU keep their previous values.
        /// </summary>
        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            CLXBPDevInst dev = devInst as CLXBPDevInst;
            this.ModuleFamily = dev.ModuleFamily;
            this.ModName = dev.ModName;
            this.VendorID = dev.VendorID;
            this.DeviceType = dev.DeviceType;
            this.ProductCode = dev.ProductCode;
            this.MajorRev = dev.MajorRev;
            this.MinorRev = dev.MinorRev;
            this.SerialNo = dev.SerialNo;
        }

        /// <summary>
        /// Deep-copies the device tree. MemberwiseClone shares the collection references, so the
        /// child device, tag and structure definition collections are each replaced with a new
        /// collection of clones. Child devices are re-parented to the copy; tags and structure
        /// definitions are added with no owner change here.
        /// </summary>
        public override Object Clone()
        {
            DevInst retVal = this.MemberwiseClone() as DevInst;

            retVal.DevInsts = new ObsConfigObjCollection<DevInst>();
            for (int i = 0; i < devInsts.Count; i++)
            {
                DevInst devInst = (devInsts[i].Clone() as DevInst);
                // Without this the cloned child would still point at the original device as its
                // parent.
                devInst.parent = retVal as DevInst;
                retVal.DevInsts.Add(devInst);
            }

            retVal.TagInsts = new ObsConfigObjCollection<TagInst>();
            for (int i = 0; i < TagInsts.Count; i++)
            {
                TagInst tagInst = (TagInsts[i].Clone() as TagInst);
                retVal.TagInsts.Add(tagInst);
            }

            retVal.StructDefs = new ObsConfigObjCollection<StructDef>();
            for (int i = 0; i < StructDefs.Count; i++)
            {
                StructDef structDef = (StructDefs[i].Clone() as StructDef);
                retVal.StructDefs.Add(structDef);
            }


            return retVal;
        }

        /// <summary>
        /// Returns a shallow copy placed under the given parent, with the given mismatch flag, a
        /// fresh empty child list and the update-in-progress flag cleared. Because that flag is
        /// cleared, the copy can start its own update even while the source is still updating. A
        /// bridge copy then rebuilds its children through UpdateDevices and a CPU copy enumerates
        /// tags. Tags and structure definitions stay shared with the source.
        /// </summary>
        public override DevInst CreateAndUpdateDevice(HWObject parent, IAsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
        {
            // MemberwiseClone only copies the references to the collections,
            // so the child device collection is recreated for the copy
            CLXBPDevInst retVal = this.MemberwiseClone() as CLXBPDevInst;

            retVal.parent = parent;
            retVal.bHWMismatch = hwMismatch;

            retVal.bDeviceUpdateInProgress = false;
            retVal.devInsts = new ObsConfigObjCollection<DevInst>();

            if (retVal.IsBridge)
            {
                retVal.UpdateDevices(commInterfaceInfo);
            }
            else if (retVal.IsCPU)
            {
                retVal.EnumerateTags(commInterfaceInfo);
            }

            return retVal;

        }

        public override void ResolveReferences(ConfigBase config)
        {
            base.ResolveReferences(config);                
        }

        /// <summary>
        /// Copies the edited NetworkAddress into the one address field in use, checked in the order
        /// Slot, IP text, Node; a field is in use when Slot or Node is not -1 or the IP text is not
        /// empty. For example, Slot 2 with NetworkAddress "5" becomes Slot 5 and Location "Slot.5".
        /// Numeric fields use int.Parse, so non-numeric text throws. The method returns true on
        /// every path shown.
        /// </summary>
        public override bool ModifyNetworkAddress()
        {
            HWObject modifiedParent = this.parent;

            if (Slot != -1)
                Slot = int.Parse(this.NetworkAddress, CultureInfo.InvariantCulture);
            else if (!String.IsNullOrEmpty(this.IPAddr))
                IPAddr = NetworkAddress;
            else if (Node != -1)
                Node = int.Parse(NetworkAddress, CultureInfo.InvariantCulture);

            if (String.IsNullOrEmpty(this.Channel))
                this.Location = NetworkAddressPrefix + NetworkAddress;
            else
                this.Location = NetworkAddressPrefix + NetworkAddress + Channel;

            return true;
        }

        /// <summary>
        /// The new child is unconfigured and takes its family, name, address prefix and placeholder
        /// address from the template.
        /// </summary>
        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            return new CLXBPDevInst(this, moduleInfo);
        }

        /// <summary>
        /// Lists the child kinds a module of this family may hold, each with its address style.
        /// LogixSlotEthernetBridge offers six IP-addressed kinds, LogixSlotDHRIOBridge three node
        /// kinds, LogixSlotDH485Bridge four node kinds, LogixSlotControlNetBridge four station
        /// kinds, and each remote bridge five in-rack slot kinds. Every other family gets an empty
        /// array. For each family these kinds match what CanBeChildOf accepts, so a change to one
        /// should be mirrored in the other.
        /// </summary>
        public override ModuleInfo[] GetSubModuleInfo()
        {
            ModuleInfo[] subModuleInfo;
            switch ((int)ModuleFamily)
            {
                case (int) EModuleFamily.LogixSlotEthernetBridge:

                    subModuleInfo = new ModuleInfo[6];
                    for (int i = 0; i < 6; i++)
                    {
                        subModuleInfo[i] = new ModuleInfo();
                        subModuleInfo[i].isIPNetwork = true;
                        subModuleInfo[i].isInRack = false;
                        subModuleInfo[i].networkAddressPrefix = "IP.";
                        subModuleInfo[i].networkAddressText = "IP Address";
                    }
                    // In each bridge case index 0 is the remote bridge of the same network, and
                    // the CPU kinds follow.
                    subModuleInfo[0].moduleType = (int) EModuleFamily.LogixRemoteEthernetBridge;
                    subModuleInfo[0].moduleName = "Logix EtherNet/IP Bridge";
                    subModuleInfo[1].moduleType = (int) EModuleFamily.PLC5CPU;
                    subModuleInfo[1].moduleName = "PLC-5";
                    subModuleInfo[2].moduleType = (int) EModuleFamily.SLC500CPU;
                    subModuleInfo[2].moduleName = "SLC 500";
                    subModuleInfo[3].moduleType = (int) EModuleFamily.CompactLogixCPU;
                    subModuleInfo[3].moduleName = "CompactLogix";
                    subModuleInfo[4].moduleType = (int) EModuleFamily.FlexLogixCPU;
                    subModuleInfo[4].moduleName = "FlexLogix";
                    subModuleInfo[5].moduleType = (int) EModuleFamily.MicroLogixCPU;
                    subModuleInfo[5].moduleName = "MicroLogix";
                    break;

                case (int) EModuleFamily.LogixSlotDHRIOBridge:

                    subModuleInfo = new ModuleInfo[3];
                    for (int i = 0; i < 3; i++)
                    {
                        subModuleInfo[i] = new ModuleInfo();
                        subModuleInfo[i].isIPNetwork = false;
                        subModuleInfo[i].isInRack = false;
                        subModuleInfo[i].networkAddressPrefix = "Node.";
                        subModuleInfo[i].networkAddressText = "Node Number";
                    }
                    subModuleInfo[0].moduleType = (int) EModuleFamily.LogixRemoteDHRIOBridge;
                    subModuleInfo[0].moduleName = "Logix DHRIO Bridge";
                    subModuleInfo[1].moduleType = (int) EModuleFamily.PLC5CPU;
                    subModuleInfo[1].moduleName = "PLC-5";
                    subModuleInfo[2].moduleType = (int) EModuleFamily.SLC500CPU;
                    subModuleInfo[2].moduleName = "SLC 500";
                    break;

                case (int) EModuleFamily.LogixSlotDH485Bridge:

                    subModuleInfo = new ModuleInfo[4];
                    for (int i = 0; i < 4; i++)
                    {
                        subModuleInfo[i] = new ModuleInfo();
                        subModuleInfo[i].isIPNetwork = false;
                        subModuleInfo[i].isInRack = false;
                        subModuleInfo[i].networkAddressPrefix = "Node.";
                        subModuleInfo[i].networkAddressText = "Node Number";
                    }
                    subModuleInfo[0].moduleType = (int) EModuleFamily.LogixRemoteDH485Bridge;
                    subModuleInfo[0].moduleName = "Logix DH485 Bridge";
                    subModuleInfo[1].moduleType = (int) EModuleFamily.LogixCPU;
                    subModuleInfo[1].moduleName = "ControlLogix";
                    subModuleInfo[2].moduleType = (int) EModuleFamily.SLC500CPU;
                    subModuleInfo[2].moduleName = "SLC 500";
                    subModuleInfo[3].moduleType = (int) EModuleFamily.MicroLogixCPU;
                    subModuleInfo[3].moduleName = "MicroLogix";
                    break;

                case (int) EModuleFamily.LogixSlotControlNetBridge:

                    subModuleInfo = new ModuleInfo[4];
                    for (int i = 0; i < 4; i++)
                    {
                        subModuleInfo[i] = new ModuleInfo();
                        subModuleInfo[i].isIPNetwork = false;
                        subModuleInfo[i].isInRack = false;
                        subModuleInfo[i].networkAddressPrefix = "Station.";
                        subModuleInfo[i].networkAddressText = "Station Number";
                    }
                    subModuleInfo[0].moduleType = (int) EModuleFamily.LogixRemoteControlNetBridge;
                    subModuleInfo[0].moduleName = "Logix ControlNet Bridge";
                    subModuleInfo[1].moduleType = (int) EModuleFamily.PLC5CPU;
                    subModuleInfo[1].moduleName = "PLC-5";
                    subModuleInfo[2].moduleType = (int) EModuleFamily.CompactLogixCPU;
                    subModuleInfo[2].moduleName = "CompactLogix";
                    subModuleInfo[3].moduleType = (int) EModuleFamily.FlexLogixCPU;
                    subModuleInfo[3].moduleName = "FlexLogix";
                    break;

                case (int) EModuleFamily.LogixRemoteEthernetBridge:
                case (int) EModuleFamily.LogixRemoteDHRIOBridge:
                case (int) EModuleFamily.LogixRemoteDH485Bridge:
                case (int) EModuleFamily.LogixRemoteControlNetBridge:

                    // Remote bridges are racks, so their children are addressed by slot and
                    // flagged isInRack, which makes the ModuleInfo constructor start them at slot
                    // 0.
                    subModuleInfo = new ModuleInfo[5];
                    for (int i = 0; i < 5; i++)
                    {
                        subModuleInfo[i] = new ModuleInfo();
                        subModuleInfo[i].isIPNetwork = false;
                        subModuleInfo[i].isInRack = true;
                        subModuleInfo[i].networkAddressPrefix = "Slot.";
                        subModuleInfo[i].networkAddressText = "Slot Number";
                    }
                    subModuleInfo[0].moduleType = (int) EModuleFamily.LogixSlotEthernetBridge;
                    subModuleInfo[0].moduleName = "Logix EtherNet/IP Bridge";
                    subModuleInfo[1].moduleType = (int) EModuleFamily.LogixSlotDHRIOBridge;
                    subModuleInfo[1].moduleName = "Logix DHRIO Bridge";
                    subModuleInfo[2].moduleType = (int) EModuleFamily.LogixSlotDH485Bridge;
                    subModuleInfo[2].moduleName = "Logix DH485 Bridge";
                    subModuleInfo[3].moduleType = (int) EModuleFamily.LogixSlotControlNetBridge;
                    subModuleInfo[3].moduleName = "Logix ControlNet Bridge";
                    subModuleInfo[4].moduleType = (int) EModuleFamily.LogixCPU;
                    subModuleInfo[4].moduleName = "ControlLogix";
                    break;

                default:
                    subModuleInfo = new ModuleInfo[0];
                    break;
            }

            return subModuleInfo;
        }

        /// <summary>
        /// Returns a two-entry list of Logix kinds only. A LogixSlotEthernetBridge gets
        /// LogixRemoteEthernetBridge and CompactLogixCPU addressed by IP, and a
        /// LogixRemoteEthernetBridge gets LogixSlotEthernetBridge and LogixCPU addressed by slot.
        /// Every other family, including the other network bridges, gets an empty array.
        /// </summary>
        public override ModuleInfo[] GetLogixSubModuleInfo()
        {
            ModuleInfo[] subModuleInfo;
            switch ((int) ModuleFamily)
            {
                case (int) EModuleFamily.LogixSlotEthernetBridge:

                    subModuleInfo = new ModuleInfo[2];
                    // first create the ethernet bridge
                    for (int i = 0; i < 2; i++)
                    {
                        subModuleInfo[i] = new ModuleInfo();
                        subModuleInfo[i].isIPNetwork = true;
                        subModuleInfo[i].isInRack = false;
                        subModuleInfo[i].networkAddressPrefix = "IP.";
                        subModuleInfo[i].networkAddressText = "IP Address";

                        if (i == 0)
                        {
                            subModuleInfo[i].moduleType = (int) EModuleFamily.LogixRemoteEthernetBridge;
                            subModuleInfo[i].moduleName = "Logix EtherNet/IP Bridge";
                        }
                        else
                        {
                            subModuleInfo[i].moduleType = (int) EModuleFamily.CompactLogixCPU;
                            subModuleInfo[i].moduleName = "CompactLogix";
                        }
                    }
                    break;

                case (int) EModuleFamily.LogixRemoteEthernetBridge:

                    subModuleInfo = new ModuleInfo[2];
                    // first create the ethernet bridge
                    for (int i = 0; i < 2; i++)
                    {
                        subModuleInfo[i] = new ModuleInfo();
                        subModuleInfo[i].isIPNetwork = false;
                        subModuleInfo[i].isInRack = true;
                        subModuleInfo[i].networkAddressPrefix = "Slot.";
                        subModuleInfo[i].networkAddressText = "Slot Number";

                        if (i == 0)
                        {
                            subModuleInfo[i].moduleType = (int) EModuleFamily.LogixSlotEthernetBridge;
                            subModuleInfo[i].moduleName = "Logix EtherNet/IP Bridge";
                        }
                        else
                        {
                            subModuleInfo[i].moduleType = (int) EModuleFamily.LogixCPU;
                            subModuleInfo[i].moduleName = "ControlLogix";
                        }
                    }
                    break;


                default:
                    subModuleInfo = new ModuleInfo[0];
                    break;
            }

            return subModuleInfo;
        }

        // does this device have a unique address within its parent?
        public override void GetNetworkSettingsFromParent(HWObject newParent)
        {

            // Sets address fields suited to the new parent. The current address is kept only where
            // it is still usable there; otherwise the device takes one past the parent's highest
            // child address. The name is regenerated only when ConfiguredName is empty or equals
            // Location, which is tested here, before Location changes.
            bool bGenerateNewName = false;

            if (String.IsNullOrEmpty(ConfiguredName) || ConfiguredName == Location)
                bGenerateNewName = true;

            CLXBPDevInst parentDev = newParent as CLXBPDevInst;

            // if the parent is not a bridge module, then just define a new high value slot address and we are done
            if (parentDev == null)
            {
                // Under a parent that is not a CLXBPDevInst the device gets a fresh slot: "0" for
                // an empty parent, else the highest plus one, e.g. highest "3" gives "4".
                // GetHighestNetworkAddress must return decimal text here, or int.Parse throws.
                if (newParent.DevInsts.Count == 0)
                    this.NetworkAddress = "0";
                else
                {
                    string highestAddressStr = newParent.GetHighestNetworkAddress();
                    this.NetworkAddress = (int.Parse(highestAddressStr, CultureInfo.InvariantCulture) + 1).ToString();
                }

                this.NetworkAddressPrefix = "Slot.";
                this.NetworkAddressText = "Slot Number";
                // Clearing the IP text and channel and setting Node to -1 leaves Slot as the only
                // address in use, which is the first field ModifyNetworkAddress checks.
                this.IPAddr = "";
                this.Channel = "";
                this.Node = -1;
                this.Slot = int.Parse(this.NetworkAddress, System.Globalization.CultureInfo.InvariantCulture);
                this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
                this.IsIPNetwork = false;

            }
            else
            {
                
                // This reads the parent field, not newParent, so bAddressUnique below is true only
                // when that parent and newParent are bridges of the same family.
                CLXBPDevInst myCLXInst = parent as CLXBPDevInst;

                bool bAddressUnique = false;

                // A parent of any other family, such as a CPU, matches no case, and the address
                // settings stay as they were.
                switch (parentDev.ModuleFamily)
                {
                    case EModuleFamily.LogixSlotEthernetBridge:

                        // The existing address is kept when the device already uses IP addressing
                        // and the parent reports it unique on its subnet; the family of the parent
                        // field is not checked in this case.
                        if (this.IsIPNetwork && parentDev.IsAddressUniqueOnSubnet(this, this.NetworkAddress, ""))
                            break;

                        if (parentDev.DevInsts.Count == 0)
                            this.NetworkAddress = "0.0.0.0";
                        else
                        {
                            string highestAddressStr = parentDev.GetHighestNetworkAddress();
                            string[] addressSections = highestAddressStr.Split(new char[] { '.' });
                            addressSections[addressSections.Length - 1] = (int.Parse(addressSections[addressSections.Length - 1], CultureInfo.InvariantCulture) + 1).ToString();
                            this.NetworkAddress = addressSections[0];
                            for (int section = 1; section < addressSections.Length; section++)
                                this.NetworkAddress = this.NetworkAddress + '.' + addressSections[section];
                        }

                        this.NetworkAddressPrefix = "IP.";
                        this.NetworkAddressText = "IP Address";
                        this.IPAddr = this.NetworkAddress;
                        this.Channel = "";
                        this.Node = -1;
                        this.Slot = -1;
                        this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
                        this.IsIPNetwork = true;

                        break;

                    case EModuleFamily.LogixSlotDHRIOBridge:
                    case EModuleFamily.LogixSlotDH485Bridge:

                        {
                            // The address is kept only when both parents are bridges of the same
                            // family and the address plus channel is unique on the parent's
                            // subnet. Otherwise a fresh node number is taken and the channel reset
                            // to "A", giving a Location such as "Node.4A".
                            if (myCLXInst != null)
                                bAddressUnique = (parentDev.ModuleFamily == myCLXInst.ModuleFamily);

                            if (bAddressUnique && parentDev.IsAddressUniqueOnSubnet(this, this.NetworkAddress, this.Channel))
                                break;

                            if (parentDev.DevInsts.Count == 0)
                                this.NetworkAddress = "0";
                            else
                            {
                                string highestAddressStr = parentDev.GetHighestNetworkAddress();
                                this.NetworkAddress = (int.Parse(highestAddressStr, CultureInfo.InvariantCulture) + 1).ToString();
                            }

                            this.NetworkAddressPrefix = "Node.";
                            this.NetworkAddressText = "Node Number";
                            this.IPAddr = "";
                            this.Channel = "A";
                            this.Node = int.Parse(this.NetworkAddress, System.Globalization.CultureInfo.InvariantCulture);
                            this.Slot = -1;
                            this.Location = this.NetworkAddressPrefix + this.NetworkAddress + this.Channel;
                            this.IsIPNetwork = false;
                        }
                        break;

                    case EModuleFamily.LogixSlotControlNetBridge:
                        {

                            // Same rule as the DHRIO and DH485 case but without a channel:
                            // uniqueness is checked with an empty channel, and the Location is
                            // "Station." plus the number.
                            if (myCLXInst != null)
                                bAddressUnique = (parentDev.ModuleFamily == myCLXInst.ModuleFamily);

                            if (bAddressUnique && parentDev.IsAddressUniqueOnSubnet(this, this.NetworkAddress, ""))
                                break;

                            if (parentDev.DevInsts.Count == 0)
                                this.NetworkAddress = "0";
                            else
                            {
                                string highestAddressStr = parentDev.GetHighestNetworkAddress();
                                this.NetworkAddress = (int.Parse(highestAddressStr, CultureInfo.InvariantCulture) + 1).ToString();
                            }

                            this.NetworkAddressPrefix = "Station.";
                            this.NetworkAddressText = "Station Number";
                            this.IPAddr = "";
                            this.Channel = "";
                            this.Node = int.Parse(this.NetworkAddress, System.Globalization.CultureInfo.InvariantCulture);
                            this.Slot = -1;
                            this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
                            this.IsIPNetwork = false;
                        }
                        break;

                    case EModuleFamily.LogixRemoteEthernetBridge:
                    case EModuleFamily.LogixRemoteDHRIOBridge:
                    case EModuleFamily.LogixRemoteDH485Bridge:
                    case EModuleFamily.LogixRemoteControlNetBridge:
                        {
                            // Under a remote bridge the old slot is never kept: the device takes
                            // "0" or the highest slot plus one, with no uniqueness check.
                            if (parentDev.DevInsts.Count == 0)
                                this.NetworkAddress = "0";
                            else
                            {
                                string highestAddressStr = parentDev.GetHighestNetworkAddress();
                                this.NetworkAddress = (int.Parse(highestAddressStr, CultureInfo.InvariantCulture) + 1).ToString();
                            }

                            this.NetworkAddressPrefix = "Slot.";
                            this.NetworkAddressText = "Slot Number";
                            this.IPAddr = "";
                            this.Channel = "";
                            this.Node = -1;
                            this.Slot = int.Parse(this.NetworkAddress, System.Globalization.CultureInfo.InvariantCulture);
                            this.Location = this.NetworkAddressPrefix + this.NetworkAddress;
                            this.IsIPNetwork = false;
                        }
                        break;

                }

            }        
            
            // Uses the final Location, so a device named "Slot.3" that moves to slot 5 becomes
            // "Slot.5", while a name set by hand is left alone.
            if (bGenerateNewName)
            {
                this.ConfiguredName = this.Location;
                this.Name = this.Location;
            }
            
        }

        /// <summary>
        /// A parent must exist and share this device's DriverName. Under a CLXBPDevInst the allowed
        /// families depend on the parent's family, and under an EthernetIPDrv the same kinds as
        /// under LogixSlotEthernetBridge are allowed. Under any other object only the slot bridges
        /// and LogixCPU are allowed.
        /// </summary>
        public override bool CanBeChildOf(HWObject futureParent)
        {
            // string.Compare orders null before any string and treats two nulls as equal, so two
            // null driver names pass this test.
            if ((futureParent == null) || 
                 (string.Compare(this.DriverName, futureParent.DriverName) != 0))
            {
                return false;
            }

            // if futureParent is of type CLXBPDevInst - then we need to do some special work
            // otherwise just perform some straight conversions
            // we only need to longer check for the type of devic were moving it to
            // if it is not a CLXBPDevInst type

            if (futureParent is CLXBPDevInst)
            {
                CLXBPDevInst cont = futureParent as CLXBPDevInst;

                // A parent of a CPU or non-configurable family matches no case here, so every
                // child is rejected.
                switch ((int)cont.ModuleFamily)
                {
                    case (int)EModuleFamily.LogixSlotEthernetBridge:

                        switch (this.ModuleFamily)
                        {
                            case EModuleFamily.PLC5CPU:
                            case EModuleFamily.SLC500CPU:
                            case EModuleFamily.CompactLogixCPU:
                            case EModuleFamily.FlexLogixCPU:
                            case EModuleFamily.MicroLogixCPU:
                            case EModuleFamily.LogixRemoteEthernetBridge:
                                return true;
                        }
                        break;

                    case (int)EModuleFamily.LogixSlotDHRIOBridge:

                        switch (this.ModuleFamily)
                        {
                            case EModuleFamily.PLC5CPU:
                            case EModuleFamily.SLC500CPU:
                            case EModuleFamily.LogixRemoteDHRIOBridge:
                                return true;
                        }
                        break;

                    case (int)EModuleFamily.LogixSlotDH485Bridge:

                        switch (this.ModuleFamily)
                        {
                            case EModuleFamily.LogixCPU:
                            case EModuleFamily.SLC500CPU:
                            case EModuleFamily.MicroLogixCPU:
                            case EModuleFamily.LogixRemoteDH485Bridge:
                                return true;
                        }
                        break;

                    case (int)EModuleFamily.LogixSlotControlNetBridge:

                        switch (this.ModuleFamily)
                        {
                            case EModuleFamily.PLC5CPU:
                            case EModuleFamily.CompactLogixCPU:
                            case EModuleFamily.FlexLogixCPU:
                            case EModuleFamily.LogixRemoteControlNetBridge:
                                return true;
                        }
                        break;

                    case (int)EModuleFamily.LogixRemoteEthernetBridge:
                    case (int)EModuleFamily.LogixRemoteDHRIOBridge:
                    case (int)EModuleFamily.LogixRemoteDH485Bridge:
                    case (int)EModuleFamily.LogixRemoteControlNetBridge:

                        switch (this.ModuleFamily)
                        {
                            case EModuleFamily.LogixSlotEthernetBridge:
                            case EModuleFamily.LogixCPU:
                            case EModuleFamily.LogixSlotDHRIOBridge:
                            case EModuleFamily.LogixSlotDH485Bridge:
                            case EModuleFamily.LogixSlotControlNetBridge:
                                return true;
                        }
                        break;
                }

                return false;
            }
            else if (futureParent is EthernetIPDrv)
            {
                switch (this.ModuleFamily)
                {
                    case EModuleFamily.PLC5CPU:
                    case EModuleFamily.SLC500CPU:
                    case EModuleFamily.CompactLogixCPU:
                    case EModuleFamily.FlexLogixCPU:
                    case EModuleFamily.MicroLogixCPU:
                    case EModuleFamily.LogixRemoteEthernetBridge:
                        return true;
                }
                return false;
            }

            switch (this.ModuleFamily)
            {
                case EModuleFamily.LogixSlotEthernetBridge:
                case EModuleFamily.LogixCPU:
                case EModuleFamily.LogixSlotDHRIOBridge:
                case EModuleFamily.LogixSlotDH485Bridge:
                case EModuleFamily.LogixSlotControlNetBridge:
                    return true;
            }
            return false;
        }
        
        #endregion

        #region HW Object Virtual Methods
        /// <summary>
        /// Returns the first valid child address. That is 0 for remote bridges and for the slot
        /// DHRIO and DH485 bridges, 1 for LogixSlotControlNetBridge, and -1 for everything else,
        /// including LogixSlotEthernetBridge, whose children are addressed by IP.
        /// </summary>
        public override int GetLowestNetworkAddressValue()
        {
            // remote modules have addresses starting at 0
            switch (ModuleFamily)
            {
                case EModuleFamily.LogixRemoteEthernetBridge:
                case EModuleFamily.LogixRemoteDHRIOBridge:
                case EModuleFamily.LogixRemoteDH485Bridge:
                case EModuleFamily.LogixRemoteControlNetBridge:
                    return 0;

                case EModuleFamily.LogixSlotDHRIOBridge:
                    return 0;

                case EModuleFamily.LogixSlotDH485Bridge:
                    return 0;

                case EModuleFamily.LogixSlotControlNetBridge:
                    return 1;

                default:
                    return -1;
            }
        }

        /// <summary>
        /// Pairs with GetLowestNetworkAddressValue to bound child addresses: 0–99 for remote
        /// bridges, 0–63 for DHRIO, 0–31 for DH485 and 1–99 for ControlNet. Other families get -2,
        /// which is below their lowest value of -1, so no integer lies in their range.
        /// </summary>
        public override int GetHighestNetworkAddressValue()
        {
            switch (ModuleFamily)
            {
                case EModuleFamily.LogixRemoteEthernetBridge:
                case EModuleFamily.LogixRemoteDHRIOBridge:
                case EModuleFamily.LogixRemoteDH485Bridge:
                case EModuleFamily.LogixRemoteControlNetBridge:
                    return 99;

                case EModuleFamily.LogixSlotDHRIOBridge:
                    return 63;

                case EModuleFamily.LogixSlotDH485Bridge:
                    return 31;

                case EModuleFamily.LogixSlotControlNetBridge:
                    return 99;

                default:
                    return -2;
            }
        }
        #endregion


        #region Compare to standard logix modules for time distrubution / copy
        /// <summary>
        /// Only LogixCPU and CompactLogixCPU report true; FlexLogixCPU, though grouped with them
        /// for tag transfer, does not.
        /// </summary>
        public override bool IsTimeSource
        {
            get { if (ModuleFamily == EModuleFamily.LogixCPU ||
                      ModuleFamily == EModuleFamily.CompactLogixCPU)
                      return true;
                  else
                      return false;
            }
        }

        /// <summary>
        /// Uses the same two families as IsTimeSource, so a module here is either both a time
        /// source and a destination or neither.
        /// </summary>
        public override bool IsTimeDest
        {
            get { if (ModuleFamily == EModuleFamily.LogixCPU ||
                      ModuleFamily == EModuleFamily.CompactLogixCPU)
                      return true;
                  else
                      return false;
            }
        }
            
        #endregion
        #region Auto Detect Methods

        /// <summary>
        /// Copies only the serial number and vendor ID, the two values
        /// GetDeviceFromSerialNumberAndVendorID matches on; a device of another type is ignored.
        /// </summary>
        public override void CopyIDSettings(DevInst devInst)
        {
            CLXBPDevInst dev = devInst as CLXBPDevInst;
            if (dev != null)
            {
                this.SerialNo = dev.SerialNo;
                this.VendorID = dev.VendorID;
            }
        }

        /// <summary>
        /// Parses both stored hex strings and compares them numerically, e.g. SerialNo "1234"
        /// matches serialNumber 4660. Empty or unparseable text never matches. Only this device is
        /// tested, not its children, and null means no match.
        /// </summary>
        public override DevInst GetDeviceFromSerialNumberAndVendorID(uint serialNumber, uint vendorID)
        {
            uint thisSerialNumber;
            uint thisVendorId;

            bool bIsSerialNoValid = uint.TryParse(this.SerialNo, System.Globalization.NumberStyles.HexNumber,
                                                  CultureInfo.InvariantCulture, out thisSerialNumber);
            bool bIsVendorIdValid = uint.TryParse(VendorID, System.Globalization.NumberStyles.HexNumber,
                                                  CultureInfo.InvariantCulture, out thisVendorId);
            if ((bIsSerialNoValid && bIsVendorIdValid) && 
                (thisSerialNumber == serialNumber && thisVendorId == vendorID))
                    return this;

            return null;
        }
        #endregion

        #region Preload / Enumeration Methods
        /// <summary>
        /// Rebuilds this bridge's child list against the hardware. Without enumeration support or a
        /// comm client, the configured children are copied in ascending address order. Otherwise an
        /// enumeration request is sent, and CBEnumComplete fills the list later.
        /// </summary>
        public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
            // if the device is already in progress - then just ignore the request
            if (bDeviceUpdateInProgress)
                return;

            // Stays set until the copy finishes or CBEnumComplete runs, so an overlapping call
            // returns early instead of building a second child list.
            bDeviceUpdateInProgress = true;

            // Keeps the configured instance at this device's path for SetupDevices; it must
            // resolve to a DevInst, because both paths below read its DevInsts.
            configuredBridge = commInterfaceInfo.GetConfig().ResolvePath(this.DevicePath) as DevInst;

            // Emptied first so children from an earlier update are not kept alongside the new
            // ones.
            if (this.DevInsts.Count > 0) 
                this.DevInsts.Clear();

            // Reset so that rack size comes only from the next enumeration result.
            EnumRackSize = 0;

            // if there is no comms just copy the configured devices
            if (!IsEnumerableNetwork || !commInterfaceInfo.HasCommClient())
            {
                // Works on a copy so GetLowestAddressDevice can remove entries without touching
                // the configuration. Each child becomes an updated copy under this device carrying
                // this bridge's mismatch flag; e.g. configured slots 4, 1, 2 are added as 1, 2, 4.
                List<DevInst> configDevList = new List<DevInst>();
                configDevList.AddRange(configuredBridge.DevInsts);
                while (configDevList.Count > 0)
                {
                    DevInst curDev = GetLowestAddressDevice(configDevList);
                    DevInst updatedDevice = curDev.CreateAndUpdateDevice(this, commInterfaceInfo, bHWMismatch);
                    this.DevInsts.Add(updatedDevice);
                }

                bDeviceUpdateInProgress = false;

                return;
            }


            // Requests the modules at this device's path under the command name "Enum" plus Name;
            // the response goes to CBEnumComplete.
            CBEnumCommand cmd = new CBEnumCommand(CBEnumCommand.Type.Devices, "Enum" + Name, this.DevicePath, 10000);
            commInterfaceInfo.SendCommandAsync(cmd, new CommCallback(this.CBEnumComplete));
        }

        private void LockEnumerationCallback(CommandResponse resp, object contextObj)
        {
            IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;

            switch (resp.Status)
            {
                case CommandResponse.CommandStatus.Success:
                    EnumCommand enumCmd = new EnumCommand(EnumCommand.Type.Devices, DevicePath, null);
                    commInterfaceInfo.SendCommandAsync(enumCmd, new CommCallback(this.EnumComplete));
                    break;

                case CommandResponse.CommandStatus.LockFailed:
                    if (--deviceEnumRetries == 0)
                    {
                        bDeviceUpdateInProgress = false;
                        break;
                    }

                    LockCommand lockCmd = new LockCommand();
                    List<Lock> locks = new List<Lock>();
                    locks.Add(new Lock(LockType.ENUMERATION, this.DevicePath));
                    lockCmd.Locks = locks;
                    commInterfaceInfo.SendCommandAsync(lockCmd, new CommCallback(this.LockEnumerationCallback));
                    break;

                case CommandResponse.CommandStatus.Failure:
                case CommandResponse.CommandStatus.NotLoggedIn:
                default:
                    bDeviceUpdateInProgress = false;
                    break;
            }
        }

        private void EnumComplete(CommandResponse resp, object contextObj)
        {
            FileCreatedResponse fileCreatedResp = resp as FileCreatedResponse;

            // if we got a success response then download the enumeration file
            if (fileCreatedResp != null && fileCreatedResp.Status == CommandResponse.CommandStatus.FileCreated)
            {
                IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;
                commInterfaceInfo.DownloadXmlFileAsync(fileCreatedResp.FileDetails, this.DownloadEnumComplete);
                return;
            }

            // flag the error and setup the devices based on the preload data
            this.SetHWMismatch(true);

            // there was an error downloading the enumerated devices so 
            // use the configuration data as if it was correct
            DownloadEnumComplete(null, contextObj);
        }

        private void DownloadEnumComplete(IXmlDocument doc, object contextObj)
        {
            IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;

            GetActualDevices(commInterfaceInfo.GetConfig(), doc, out this.EnumRackSize);
            SetupDevices(commInterfaceInfo);
        }

        /// <summary>
        /// Turns the enumeration response into EnumDevices and merges them with the configured
        /// children. The in-progress flag is cleared before the merge starts. Each module becomes
        /// an unconfigured device parented to this bridge. On a missing or failed response the
        /// bridge is flagged as mismatched and the merge runs with rack size 0, so only configured
        /// children are added, each marked mismatched.
        /// </summary>
        private void CBEnumComplete(CommandResponse resp, object contextObj)
        {
            this.EnumDevices.Clear();
            EnumRackSize = 0;

            this.bDeviceUpdateInProgress = false;

            IAsyncCommInterfaceInfo commInterfaceInfo = contextObj as IAsyncCommInterfaceInfo;
            CBEnumResponse cbResp = resp as CBEnumResponse;

            if (cbResp != null && cbResp.Status == CommandResponse.CommandStatus.Success)
            {
                ConfigBase curConfig = commInterfaceInfo.GetConfig();

                EnumRackSize = cbResp.RackSize;

                foreach (CBModuleInfo module in cbResp.modules)
                {
                    CLXBPDevInst clxBridgeDev = new CLXBPDevInst(module, module.name);
                    clxBridgeDev.Configured = false;
                    clxBridgeDev.parent = this;
                    clxBridgeDev.ResolveReferences(curConfig);
                    // The name is built from prefix and address, e.g. "Slot.3", after
                    // ResolveReferences has run against the current configuration.
                    clxBridgeDev.Name = clxBridgeDev.NetworkAddressPrefix + clxBridgeDev.NetworkAddress;
                    this.EnumDevices.Add(clxBridgeDev);
                }

                SetupDevices(commInterfaceInfo);
                return;
            }

            // unable to get a valid set of enumerated devices - so just setup as if it was the preloaded set of devices
            this.SetHWMismatch(true);
            SetupDevices(commInterfaceInfo);
        }

        /// <summary>
        /// Merges slot by slot up to EnumRackSize, then appends configured devices beyond the rack;
        /// configuredBridge must already be set by UpdateDevices. Example: with rack size 4,
        /// enumerated slots 0–3 and configured slots 1 and 6, slots 0, 2 and 3 come in as
        /// enumerated clones. Slot 1 comes in as the configured device checked against the
        /// hardware, followed by an EndOfRack marker and slot 6 marked mismatched.
        /// </summary>
        private void SetupDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
        {
            // work through the configured list of modules and whenever
            // we find that one matches the enumerated list - we need to copy certain enumerated data
            // to the configured data
            for (int enumRackIndex = 0; enumRackIndex < EnumRackSize; enumRackIndex++)
            {
                string indexStr = enumRackIndex.ToString();

                // Both lookups use the decimal slot text, e.g. index 3 is looked up as "3", so
                // slot addresses must be plain decimal to match.
                CLXBPDevInst configDev = configuredBridge.GetConfiguredDevice(indexStr) as CLXBPDevInst;
                CLXBPDevInst enumDev = GetEnumDevice(indexStr) as CLXBPDevInst;


                // A slot found only in hardware is added as a clone of the unconfigured enumerated
                // device; a slot empty in both adds nothing.
                if (configDev == null)
                {
                    if (enumDev != null)
                    {
                        DevInst newDev = (DevInst)enumDev.Clone();
                        newDev.parent = this;
                        this.DevInsts.Add(newDev);
                     }
                    continue;
                }

                // if we have a match - then we need to copy the serial number
                if (this.bHWMismatch || enumDev == null || enumDev.ModuleFamily != configDev.ModuleFamily)
                    configDev.bHWMismatch = true;
                else
                {
                    // The configured device counts as matched only when the bridge matched and the
                    // hardware module has the same family. In that case the configured device
                    // itself, not a copy, takes the hardware serial number, vendor and name. A
                    // missing module or a different family marks it mismatched instead.
                    configDev.bHWMismatch = false;
                    configDev.SerialNo = enumDev.SerialNo;
                    configDev.VendorID = enumDev.VendorID;
                    configDev.ModName = enumDev.ModName;
                }

                // Passes on the configured device's own flag, so its copy, and for a bridge the
                // children that copy builds, reflect the comparison made here.
                DevInst  updatedDevice = configDev.CreateAndUpdateDevice(this, commInterfaceInfo, configDev.bHWMismatch);
                this.DevInsts.Add(updatedDevice);
            }

            // Ensures at most one EndOfRack marker, placed before the first configured device
            // beyond the rack, and only when something was enumerated.
            bool bAnyToken = true;

            // once we have done this then we need to add any additional modules
            // on the end of the list that exist in the configuration data
            // but are NOT enumerated in the actual device
            // the addition of this item - is needed to preserve backward
            // compatability in the preload data.  In the
            // past - we would cleave off the end of the list of the enumerated
            // data and just use only that device to enable us
            // to preload the data
            for (int configIndex = 0; configIndex < this.configuredBridge.DevInsts.Count; configIndex++)
            {
                int curIndex = 0;
                // An address that does not parse as a decimal integer leaves curIndex at 0, so
                // such a device is appended here only when EnumRackSize is 0.
                int.TryParse(this.configuredBridge.DevInsts[configIndex].NetworkAddress, NumberStyles.Integer,
                            CultureInfo.InvariantCulture, out curIndex);
                if (curIndex >= EnumRackSize)
                {
                    if (bAnyToken && EnumRackSize > 0)
                    {
                        bAnyToken = false;
                        DevInsts.Add(new EndOfRack());
                    }
                    // Devices past the enumerated rack have no hardware counterpart, so they are
                    // always passed true for mismatch.
                    DevInst updatedDevice = configuredBridge.DevInsts[configIndex].CreateAndUpdateDevice(this, commInterfaceInfo, true);
                    this.DevInsts.Add(updatedDevice);
                }

            }

            bDeviceUpdateInProgress = false;
        }

        /// <summary>
        /// Removes and returns the entry with the smallest address and channel as ordered by
        /// CompareAddresses. On ties the earlier entry wins, since only a strictly smaller address
        /// replaces the candidate. The list must not be empty, because index 0 is read first.
        /// </summary>
        private DevInst GetLowestAddressDevice(List<DevInst> devList)
        {
            int foundIndex = 0;
            DevInst foundItem = devList[foundIndex];
            for (int i = 1; i < devList.Count; i++)
            {
                if (CompareAddresses(devList[i].NetworkAddress, devList[i].Channel, foundItem.NetworkAddress, foundItem.Channel) < 0)
                {
                    foundItem = devList[i];
                    foundIndex = i;
                }
            }
            devList.RemoveAt(foundIndex);
            return foundItem;
        }

        private void GetActualDevices(ConfigBase config, IXmlDocument enumDoc, out int rackSize)
        {
            this.EnumDevices.Clear();

            rackSize = 0;

            // if we are not online then there will be no enumerated devices
            if (enumDoc == null)
                return;

            IXmlNode enumDevsNode = enumDoc.SelectSingleNode("EnumDevs");
            string rackSizeStr = (enumDevsNode as IXmlElement).GetAttribute("RackSize");
            int.TryParse(rackSizeStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out rackSize);
            IXmlNodeList enumDevNodes = enumDevsNode.SelectNodes("DevInst");
            foreach (IXmlElement devInstElem in enumDevNodes)
            {
                CLXBPDevInst clxBridgeDev = new CLXBPDevInst(devInstElem, new DeviceConfigObjectFactory());
                clxBridgeDev.Configured = false;
                clxBridgeDev.parent = this;
                clxBridgeDev.ResolveReferences(config);
                clxBridgeDev.Name = clxBridgeDev.NetworkAddressPrefix + clxBridgeDev.NetworkAddress;
                EnumDevices.Add(clxBridgeDev);
            }

            return;
        }
        #endregion

        #region Address Validation Methods

        /// <summary>
        /// Accepts exactly what NetUtility.ValidateIP accepts; this type adds no checks of its own.
        /// </summary>
        public override bool ValidateHostAddr(string hostAddr)
        {

            return NetUtility.ValidateIP(hostAddr);

        }

        #endregion

    }
}
