/*
 * Models a Siemens S7 controller reached by IP address, rack and slot. It keeps those settings,
 * plus the retry count, response timeout and global device name, in step with XML attributes.
 * GetAttrs and SetAttrs convert between attributes and fields using the invariant culture.
 * GetLocation derives the Location string, which names new devices and drives the display name and
 * the location comparison. Cloning and device updates copy the object member by member and then
 * replace child collections, while tag creation builds S7 tags whose addresses are worked out from
 * a parent tag.
 */
using System;
using SELLELIN.valreNo.CommBase.DeviceClasses;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.Tools;
using System.Globalization;


namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class SiemensS7DevInst: DevInst
    {
        int remoteRackNumber;
        int retries;

        public int RemoteRackNumber 
        { 
            get { return remoteRackNumber; }
            set { remoteRackNumber = value; }
        }

        public int Retries
        {
            get{ return retries;}
            set{ retries = value;}
        }

        public override DisplayType DisplayStatus
        {
            get { return DisplayType.configured;}
            set
            {
                OnPropertyChanged("DisplayStatus");
            }
        }
        /// <summary>
        /// These capabilities are fixed: the device is not found by network enumeration, and its
        /// tags and user data types can be edited.
        /// </summary>
        public override bool IsEnumerableNetwork
        {
            get { return false; }
        }

        public override bool CanEditTags
        {
            get { return true; }
        }

        public override bool CanEditUDTs
        {
            get { return true; }
        }


        public SiemensS7DevInst(HWObject parent, string name)
            : base(parent, name)
        {
        }

        public SiemensS7DevInst(HWObject parent, string name, string ipAddr, int rack, int slot, int retries, string rspToMs)
            : base(parent, name)
        {
            Slot = slot;
            IPAddr = ipAddr;
            RspToMs = rspToMs;                        
            Retries = retries;
            RemoteRackNumber = rack;
        }

        /// <summary>
        /// The stored parent is taken from moduleInfo. CommonInit must run before Name is set,
        /// because it computes the Location that becomes the initial name.
        /// </summary>
        public SiemensS7DevInst(HWObject parent, ModuleInfo moduleInfo)
            : base(parent)
        {
            this.parent = moduleInfo.parent;
            ModName = moduleInfo.moduleName;
            Configured = true;
            CommonInit();
            // Use the location as the initial device name.
            Name = Location;
        }

        public SiemensS7DevInst(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem, factory)
        {
            Configured = true;
            // ConfiguredName starts equal to the name loaded by the base constructor. CommonInit
            // then derives Location from the address fields held at that point.
            this.ConfiguredName = this.Name;
            CommonInit();
        }


        protected override void GetAttrs(SELLELIN.Tools.IXmlElement elem)
        {
            // An invalid or missing number leaves the field at 0, because TryParse writes 0 on
            // failure and its result is not checked.
            Int32.TryParse(elem.GetAttribute("RemRackNr"), NumberStyles.Integer, CultureInfo.InvariantCulture, out this.remoteRackNumber);
            Int32.TryParse(elem.GetAttribute("RemSlotNr"), NumberStyles.Integer, CultureInfo.InvariantCulture, out this.slot);
            Int32.TryParse(elem.GetAttribute("Retries"), NumberStyles.Integer, CultureInfo.InvariantCulture, out this.retries);

            this.RspToMs = elem.GetAttribute("MsTo");
            this.IPAddr = elem.GetAttribute("IpAddr");
            this.GlobalDevName = elem.GetAttribute("_GlobalDevName");
            // An empty _GlobalDevName falls back to the _GDevName attribute; SetAttrs writes only
            // the longer name.
            if (this.GlobalDevName.Length == 0)
            {
                this.GlobalDevName = elem.GetAttribute("_GDevName");
            }

        }

        protected override void SetAttrs(IXmlElement elem)
        {
            elem.SetAttribute("Type", "SiemensS7");
            elem.SetAttribute("_CSTagNames", "TRUE");
            elem.SetAttribute("IpAddr", IPAddr);
            // Invariant formatting matches the invariant parsing in GetAttrs, so the values
            // round-trip whatever the machine culture.
            elem.SetAttribute("RemRackNr", RemoteRackNumber.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("RemSlotNr", Slot.ToString(CultureInfo.InvariantCulture.NumberFormat));
            elem.SetAttribute("Retries", Retries.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // The timeout and the global name are written only when non-empty, so an empty value
            // leaves the attribute out.
            if (RspToMs != null)
            {
                if (RspToMs.Length > 0)
                {
                    elem.SetAttribute("MsTo", RspToMs);
                }
            }
            if (GlobalDevName != null)
            {
                if (GlobalDevName.Length > 0)
                {
                    elem.SetAttribute("_GlobalDevName", GlobalDevName);
                }
            }

        }

        private void CommonInit()
        {
            // Marks the device as a CPU rather than a bridge and refreshes Location.
            IsBridge = false;
            IsCPU = true;
            GetLocation();
        }

        public override string DisplayName
        {
            get
            {
                // With IP plc1, rack 0, slot 2 and configured name Line1, this reads plc1\Rack
                // 0\Slot 2: Siemens S7 - Line1.
                return Location + ": Siemens S7 - " + ConfiguredName;
            }
            set
            {
                OnPropertyChanged("DisplayName");
            }
        }

        public override string GetLocation()
        {
            // The result is also stored in Location, so code that reads Location must call this
            // after changing the IP, rack or slot.
            Location = IPAddr + @"\Rack " + RemoteRackNumber + @"\Slot " + Slot;

            return Location;
        }

        public override string GetDefaultNamePrefix()
        {
            return "SiemensS7";
        }


        public override void CopySettings(DevInst devInst)
        {
            base.CopySettings(devInst);
            SiemensS7DevInst s7DevInst = devInst as SiemensS7DevInst;
            // The rack number and retries are copied on top of what the base method copies.
            this.RemoteRackNumber = s7DevInst.RemoteRackNumber;
            this.Retries = s7DevInst.Retries;
        }



        public override object Clone()
        {
            // MemberwiseClone shares the child collections with the original, so each one is
            // replaced by a new collection of cloned members. Sub-devices are re-parented to the
            // clone.
            DevInst clontDevInst = this.MemberwiseClone() as DevInst;

            clontDevInst.DevInsts = new ObsConfigObjCollection<DevInst>();
            for (int m = 0; m < this.devInsts.Count; ++m)
            {
                DevInst clontSubDevInst = this.devInsts[m].Clone() as DevInst;
                clontSubDevInst.parent = clontDevInst;
                clontDevInst.DevInsts.Add(clontSubDevInst);
            }
            

            clontDevInst.TagInsts = new ObsConfigObjCollection<TagInst>();
            for (int i = 0; i < this.TagInsts.Count; ++i)
            {
                TagInst tagInst = this.TagInsts[i].Clone() as TagInst;

                clontDevInst.TagInsts.Add(tagInst);
            }

            clontDevInst.StructDefs = new ObsConfigObjCollection<StructDef>();
            for (int i = 0; i < this.StructDefs.Count; ++i)
            {
                StructDef structDef = this.StructDefs[i].Clone() as StructDef;

                clontDevInst.StructDefs.Add(structDef);
            }

            return clontDevInst;
        }


        public override DevInst CreateAndUpdateDevice(HWObject parent, IAsyncCommInterfaceInfo commInterfaceInfo, bool hwMismatch)
        {
            // Through the shallow copy, the result shares its tag and structure collections with
            // this object. It starts with no sub-devices and a cleared mismatch flag, then
            // enumerates tags through the given interface.
            SiemensS7DevInst s7DevInst = this.MemberwiseClone() as SiemensS7DevInst;
            s7DevInst.parent = parent;
            s7DevInst.bHWMismatch = false;
            s7DevInst.devInsts = new ObsConfigObjCollection<DevInst>();

            s7DevInst.EnumerateTags(commInterfaceInfo);

            return s7DevInst;
        }


        public override bool LocationChanged(DevInst newDevInst)
        {
            // A plain string comparison: any difference in the Location text counts as a change.
            if (this.Location == newDevInst.Location)
                return false;
            else
                return true;
        }


        public override DevInst CreateSubModule(ModuleInfo moduleInfo)
        {
            return new SiemensS7DevInst(this, moduleInfo);
        }

        public override ModuleInfo[] GetSubModuleInfo()
        {
            return null;
        }

        public override bool CanBeChildOf(HWObject futureParent)
        {
            // The comparison is culture-sensitive and case-sensitive; only a parent with the same
            // driver name is accepted.
            if (String.Compare(this.DriverName, futureParent.DriverName) != 0)
                return false;

            return true;
        }

        public override DevInst GetDeviceFromSerialNumberAndVendorID(uint serialNumber, uint vendorID)
        {
            return null;
        }

        public override TagInst CreateNewTag(string name, BinaryDataType type)
        {
            return new SiemensS7TagInst(this, name, type);
        }

        public override TagInst CreateArrayChild(DataType tagType, TagInst tagInst, string arrayName, string arrayRegName, ObsConfigObjCollection<StructDef> structDefs, int subscript)
        {
            SiemensS7TagInst s7TagInst = tagInst as SiemensS7TagInst;
            if (s7TagInst == null)
                return null;

            int[] dims = tagType.ArrayDims;
            int[] newDims = null;
            // Drops the outermost dimension: dimensions 4,3 become 3, while a single dimension
            // such as 4 leaves newDims null.
            if (dims.Length > 1)
            {// Preserve any remaining sub dims.
                newDims = new int[dims.Length - 1];
                Array.Copy(dims, 1, newDims, 0, dims.Length - 1);
            }

            SiemensS7TagInst newChild = new SiemensS7TagInst(this, arrayName, new BinaryDataType(tagInst.Type.BinBaseType, tagInst.Type.StructName,
                tagInst.Type.ElementSize, tagInst.Type.ArrayDims));
            
            newChild.ResolveReferences(null, this.StructDefs);
            // Replaces the dimensions copied from the parent, after references are resolved.
            newChild.Type.ArrayDims = newDims;
            newChild.S7DataType = s7TagInst.S7DataType;
            // The child's address is computed from the parent tag and the subscript.
            newChild.CalculateS7Address((SiemensS7TagInst)tagInst, subscript);

            return newChild;
        }

        public override TagInst CreateStructChild(TagInst tagInst, StructMbr mbr, DevInst device)
        {
            SiemensS7TagInst s7TagInst = tagInst as SiemensS7TagInst;
           
            SiemensS7StructMbr s7StructMbr = mbr as SiemensS7StructMbr;
            // Returns null unless both the tag and the member are S7 kinds.
            if (s7TagInst == null || s7StructMbr == null)
                return null;

            // Member Speed of tag Motor becomes Motor.Speed. The child inherits the parent's
            // read-only setting and the member's S7 type.
            SiemensS7TagInst childTag = new SiemensS7TagInst(this, tagInst.Name + '.' + s7StructMbr.Name, s7StructMbr.Type);
               
            childTag.IsReadonly = tagInst.IsReadonly;
            childTag.S7DataType = s7StructMbr.S7DataType;
            childTag.CalculateS7Address(s7TagInst, s7StructMbr);

            return childTag;
        }
    }
}
