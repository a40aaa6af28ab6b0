/*
 * Models a binary structure layout: a StructDef holds an ordered list of StructMbr members, each
 * with a data type and byte offset, plus the structure's total size. Both classes read and write
 * XML through underscore-prefixed attributes, with members stored as child elements.
 * CalculateMemberOffsets lays members out in order, packing single-bit members into bytes and
 * aligning most other members to even offsets, then sets DataSize. When a nested struct changes,
 * MakeNestedStructEdits renames and resizes the matching members, recomputes offsets and passes
 * the change up to the parent DevInst. Comparison, collection, search and visitor traversal all
 * reach nested structs through each member's Type.StructDef.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Struct Definition configuration
    /// </summary>
    public class StructDef : ConfigObject, IVisitable
    {
        private ObsConfigObjCollection<StructMbr> structMbrs = new ObsConfigObjCollection<StructMbr>();
        private int dataSize = 0;
        private DevInst parent = null;
        private uint structVer = 0;
        /// <summary>
        /// Export writes _StructVer only when this is true, so a struct loaded or built without a
        /// version is saved without one.
        /// </summary>
        private bool structVerInit = false;

        public int DataSize
        {
            get { return dataSize; }
            set { dataSize = value; }
        }

        public DevInst Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Path
        {
            // Parent must be set, or this throws NullReferenceException; the parent path and name
            // are joined with a backslash.
            get { return Parent.Path + "\\" + Name; }
        }

        public uint StructVer
        {
            get { return structVer; }
            protected set { structVer = value; }
        }

        public ObsConfigObjCollection<StructMbr> StructMbrs
        {
            get { return structMbrs; }
            set { structMbrs = value; }
        }
		
        public StructDef(string name) : base(name) { }
		
		public StructDef(string name, uint structVer) : base(name) 
        {
            this.structVer = structVer;
            structVerInit = true;
        }

        public StructDef(string name, DevInst Parent)
            : base(name)
        {
            this.parent = Parent;
        }

        public StructDef(string name, uint structVer, DevInst Parent)
            : this(name, structVer)
        {
            this.parent = Parent;
        }

        public StructDef(XmlElement elem, IConfigObjectFactory factory)
            : base(elem)
        {
            // Export removes the base Name attribute and stores the name as _StructName, so the
            // name is read back from there.
            m_name = elem.GetAttribute("_StructName");

            if (elem.HasAttribute("_StructVer"))
            {
                structVerInit = true;
                // The version is hex, matching Export's "X" format: "1A" reads back as 26.
                structVer = UInt32.Parse(elem.GetAttribute("_StructVer"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            
            dataSize = Int32.Parse(elem.GetAttribute("_EleSize"), CultureInfo.InvariantCulture);

            XmlNodeList mbrNodes = elem.SelectNodes("StructMbr");
            foreach (XmlElement mbrNode in mbrNodes)
            {
                StructMbr mbr = factory.CreateStructMbr(mbrNode);
                structMbrs.Add(mbr);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export("StructDef", doc);//some other classes inherit this class and call this func, so we are being as general as possible
			// Without this removal, the name would appear twice in the exported element.
			elem.RemoveAttribute("Name");
            elem.SetAttribute("_StructName", Name);
            if (structVerInit)
            {
                elem.SetAttribute("_StructVer", structVer.ToString("X"));
            }
            elem.SetAttribute("_EleSize", dataSize.ToString(CultureInfo.InvariantCulture.NumberFormat));

            foreach (StructMbr member in structMbrs)
            {
                elem.AppendChild(member.Export(doc));
            }
			return elem;
        }

        /// <summary>
        /// Resolve References
        /// </summary>
        public void ResolveReferences(Config config, ObsConfigObjCollection<StructDef> structDefs)
        {
            foreach (StructMbr member in StructMbrs)
            {
                member.ResolveReferences(config, structDefs);
            }
        }

        /// <summary>
        /// Deep Copy
        /// </summary>
        public override object Clone()
        {
            // MemberwiseClone shares the member collection and Parent with the original, so the
            // collection is replaced with clones of each member. Without that step, edits to one
            // copy's members would show in the other.
            StructDef newStructDef = this.MemberwiseClone() as StructDef;
            newStructDef.StructMbrs = new ObsConfigObjCollection<StructMbr>();
            foreach (StructMbr mbr in this.StructMbrs)
            {
                newStructDef.StructMbrs.Add(mbr.Clone() as StructMbr);
            }
            return newStructDef;
        }

        /// <summary>
        /// Find StructMbr
        /// </summary>
        public StructMbr FindMbr(string name)
        {
            // Names are compared exactly and case-sensitively; the first match wins, and null
            // means no member has that name.
            foreach (StructMbr member in structMbrs)
            {
                if (member.Name == name)
                {
                    return member;
                }
            }
            return null;
        }

        /// <summary>
        /// Compare StructMbrs
        /// </summary>
        public static bool compareMbrs(ObsConfigObjCollection<StructMbr> mbrs1, ObsConfigObjCollection<StructMbr> mbrs2)
        {
            // Members are compared position by position, so the same members in a different order
            // do not match. Lists of different lengths are never equal.
            if (mbrs1.Count == mbrs2.Count)
            {
                for (int i = 0; i < mbrs1.Count; i++)
                {
                    if (mbrs1[i].Name != mbrs2[i].Name)
                        return false;
                    if (!DataType.compareDataTypes(mbrs1[i].Type, mbrs2[i].Type))
                        return false;
                    if (mbrs1[i].DataOffset != mbrs2[i].DataOffset)
                        return false;
                    if (mbrs1[i].Type.BaseType == Config.BaseType.STRUCT)
                    {
                        // For STRUCT members, Type.StructDef must be resolved, and the nested
                        // member lists are compared recursively.
                        if (mbrs1[i].Type.StructDef.Name != mbrs2[i].Type.StructDef.Name)
                            return false;
                        if (!compareMbrs(mbrs1[i].Type.StructDef.StructMbrs, mbrs2[i].Type.StructDef.StructMbrs))
                            return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add StructDef (and all nested StructDefs) to list
        /// </summary>
        public void addStructToList(Dictionary<string, StructDef> structList)
        {
            // Entries are keyed by Path, so Parent must be set. Nested structs are still walked
            // even when this path is already present.
            if (!structList.ContainsKey(this.Path))
            {
                structList.Add(this.Path, this);
            }
            foreach (StructMbr mbr in this.StructMbrs)
            {
                if (mbr.Type.StructDef != null)
                {
                    mbr.Type.StructDef.addStructToList(structList);
                }
            }
        }

        /// <summary>
        /// Determine is this structure or any of its members is nested by name
        /// </summary>
        public bool IsStructNested(string structName)
        {
            // A match on this struct's own name counts as nested. Otherwise each STRUCT member is
            // checked by name and then searched recursively through its resolved StructDef.
            if (structName == this.Name)
            {
                return true;
            }
            else
            {
                foreach (StructMbr mbr in this.StructMbrs)
                {
                    if (mbr.Type.BaseType == Config.BaseType.STRUCT)
                    {
                        if (mbr.Type.StructName == structName)
                        {
                            return true;
                        }
                        else if (mbr.Type.StructDef.IsStructNested(structName))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Visitor Pattern Accept function
        /// </summary>
        public void accept(Visitor visitor)
        {
            // The visitor sees this struct before and after all of its members, in member order.
            visitor.preVisit(this);
            foreach (StructMbr mbr in structMbrs)
            {
                mbr.accept(visitor);
            }
            visitor.postVisit(this);
        }
       
           /// <summary>
           /// Compute the offset of each member and the data size of the structure
           /// </summary>
        public virtual void CalculateMemberOffsets()
        {
            // byteId is the next free byte and bitId the next free bit within it (0 to 7).
            int byteId = 0, bitId = 0;

            for (int i = 0; i < structMbrs.Count; i++)
            {
                if (structMbrs[i].Type.BaseType == Config.BaseType.INT1)
                {
                    structMbrs[i].DataOffset = byteId;
                    structMbrs[i].Type.BitId = bitId;
                    structMbrs[i].BitIdChanged();

                    if (structMbrs[i].Type.ArrayDims != null && structMbrs[i].Type.ArrayDims.Length > 0)
                    {
                        // An INT1 array occupies one bit per element, and up to three dimensions
                        // are multiplied together.
                        int totalBits = structMbrs[i].Type.ArrayDims[0];
                        if (structMbrs[i].Type.ArrayDims.Length > 1)
                        {
                            totalBits *= structMbrs[i].Type.ArrayDims[1];
                            if (structMbrs[i].Type.ArrayDims.Length > 2)
                            {
                                totalBits *= structMbrs[i].Type.ArrayDims[2];
                            }
                        }
                        // The bits are advanced by whole bytes plus a remainder carried into the
                        // bit position. Starting at bit 6 with 12 bits: the remainder of 4 is at
                        // least the 2 free bits, so bitId becomes 2 and byteId gains 1, then 12/8
                        // adds 1 more, for byte+2 bit 2 (6+12=18 bits).
                        int remainderBits = totalBits % 8;
                        int freeBitsInByte = 8 - bitId;

                        if (remainderBits >= freeBitsInByte)
                        {
                            bitId = remainderBits - freeBitsInByte;
                            ++byteId;
                        }
                        else
                        {
                            bitId += remainderBits;
                        }
                        byteId += totalBits / 8;
                    }
                    else
                    {
                        // A single bit at position 7 moves the next member to bit 0 of the
                        // following byte.
                        ++bitId;
                        if (bitId > 7)
                        {
                            bitId = 0;
                            ++byteId;
                        }
                    }
                }
                else
                {
                    // Any non-bit member after bits starts on a fresh byte, even when only one bit
                    // of the current byte was used.
                    if (bitId > 0)
                    {
                        bitId = 0;
                        ++byteId;
                    }
                    switch (structMbrs[i].Type.BaseType)
                    {
                        case Config.BaseType.CHAR:
                        case Config.BaseType.INT8:
                            break;
                        default:
                            // CHAR and INT8 can sit at any byte; every other type is rounded up to
                            // an even offset, so a 2-byte value that would start at byte 3 starts
                            // at byte 4.
                            if ((byteId & 1) != 0)
                                ++byteId;
                            break;
                    }
                    structMbrs[i].DataOffset = byteId;

                    if (structMbrs[i].Type.ArrayDims != null && structMbrs[i].Type.ArrayDims.Length > 0)
                    {
                        int totalElements = structMbrs[i].Type.ArrayDims[0];
                        if (structMbrs[i].Type.ArrayDims.Length > 1)
                        {
                            totalElements *= structMbrs[i].Type.ArrayDims[1];
                            if (structMbrs[i].Type.ArrayDims.Length > 2)
                            {
                                totalElements *= structMbrs[i].Type.ArrayDims[2];
                            }
                        }
                        // Arrays take ElementSize times the product of up to three dimensions.
                        byteId += structMbrs[i].Type.ElementSize * totalElements;
                    }
                    else
                    {
                        byteId += structMbrs[i].Type.ElementSize;
                    }
                }

            }
            // A partly used trailing byte still counts. For INT1, INT1, then a type with
            // ElementSize 2: the bits occupy byte 0, the third member starts at 2, and DataSize is
            // 4.
            if (bitId > 0)
            {
                ++byteId;
            }

            this.DataSize = byteId;
        }

        /// <summary>
        /// Members whose struct type has the old name take the changed struct's name and DataSize,
        /// so the changed struct's offsets must already be calculated. Any edit triggers a
        /// recalculation here, records this struct, and asks the parent to repeat the process for
        /// structs that contain this one.
        /// </summary>
        public void MakeNestedStructEdits(Config config, string oldStructName, StructDef changedStructDef, Dictionary<string, StructDef> changedStructs)
        {
            bool edited = false;
            foreach (StructMbr mbr in this.StructMbrs)
            {
                if (mbr.Type.BaseType == Config.BaseType.STRUCT && mbr.Type.StructName == oldStructName)
                {
                    edited = true;
                    mbr.Type.StructName = changedStructDef.Name;
                    mbr.Type.ElementSize = changedStructDef.DataSize;
                }
            }

            if (edited)
            {
                this.CalculateMemberOffsets();
                // Dictionary.Add throws ArgumentException if a struct with this Name is already in
                // changedStructs.
                changedStructs.Add(this.Name, this);
                this.Parent.MakeNestedStructEdits(config, this.Name, this, changedStructs);
            }
        }

        public System.Xml.XmlElement CreateXSDElementForStruct(System.Xml.XmlDocument doc)
        {
            // The result is an xsd element named after the struct, holding a complexType with a
            // sequence of one element per member, in member order.
            System.Xml.XmlElement elem = doc.CreateElement("xsd", "element", DataType.SCHEMA_NS);
            elem.SetAttribute("name", this.Name);
            System.Xml.XmlElement complexType = doc.CreateElement("xsd", "complexType", DataType.SCHEMA_NS);
            elem.AppendChild(complexType);
            System.Xml.XmlElement sequence = doc.CreateElement("xsd", "sequence", DataType.SCHEMA_NS);
            complexType.AppendChild(sequence);

            foreach (StructMbr member in structMbrs)
            {
                sequence.AppendChild(member.Type.CreateXSDElement(doc, member.Name));
            }

            return elem;
        }

    }


    /// <summary>
    /// Configuration Structure Member
    /// </summary>
    public class StructMbr : YFTag, IVisitable
    {
        private int dataOffset;

        public int DataOffset
        {
            get
            {
                return dataOffset;
            }
            set
            {
                dataOffset = value;
                // The offset text depends on this value, so views bound to OffsetDisplay are
                // notified of the change.
                OnPropertyChanged("OffsetDisplay");
            }
        }

        public void BitIdChanged()
        {
            // CalculateMemberOffsets sets BitId on Type, not on the member, so it calls this
            // method to raise the same notification.
            OnPropertyChanged("OffsetDisplay");
        }

        public String NameDisplay
        {
            get
            {
                if (Type.ArrayDims == null || Type.ArrayDims.Length == 0)
                {
                    return Name;
                }
                else
                {
                    // The dimensions are appended to the name, so a member "Flags" with dimensions
                    // {4,2} shows as "Flags[4,2]".
                    string dimStr = "[" + Type.ArrayDims[0].ToString();
                    if (Type.ArrayDims.Length > 1)
                    {
                        dimStr += "," + Type.ArrayDims[1].ToString();
                        if (Type.ArrayDims.Length > 2)
                        {
                            dimStr += "," + Type.ArrayDims[2].ToString();
                        }
                    }
                    dimStr += "]";
                    return Name + dimStr;
                }
            }
        }

        public String TypeDisplay
        {
            get
            {
                if (Type.BaseType == Config.BaseType.STRUCT)
                {
                    return Type.StructName;
                }
                else if (Type.BaseType == Config.BaseType.STRING)
                {
                    // For strings, ElementSize is shown as the length, so a 32-byte string shows
                    // as STRING[32].
                    return Type.BaseType.ToString() + ("[" + Type.ElementSize.ToString() + "]");
                }
                else
                {
                    return Type.BaseType.ToString();
                }
            }
        }

        public String OffsetDisplay
        {
            get
            {
                if (Type.BaseType == Config.BaseType.INT1)
                {
                    // Bit members show byte and bit, so byte 3 bit 5 reads "3.5".
                    return this.DataOffset.ToString() + "." + Type.BitId.ToString();
                }
                return DataOffset.ToString();
            }
        }

        /// <summary>
        /// A member whose offset CalculateMemberOffsets sets later.
        /// </summary>
        public StructMbr(string name, BinaryDataType type)
            : this(name, type, 0)
        {
        }

        public StructMbr(string name, BinaryDataType type, int offset)
            : base(name, type)
        {
            dataOffset = offset;
        }

        public StructMbr(XmlElement elem)
            : base(elem.GetAttribute("_MbrName"), elem)
        {
            // The offset is read with the invariant culture, matching Export's invariant
            // formatting.
            dataOffset = Int32.Parse(elem.GetAttribute("_MbrDaOfs"), CultureInfo.InvariantCulture);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("StructMbr");
            // The base overload fills in the type attributes; the name and offset are then added
            // under underscore-prefixed names.
            Export(elem);

            elem.SetAttribute("_MbrName", Name);
            elem.SetAttribute("_MbrDaOfs", dataOffset.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return elem;
        }

        /// <summary>
        /// Visitor Pattern Accept function
        /// </summary>
        public void accept(Visitor visitor)
        {
            // Members are leaves for the visitor, so nested struct definitions are not visited
            // from here.
            visitor.visit(this);
        }
    }
}
