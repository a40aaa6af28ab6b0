/*
 * Describes a device's structure type as an ordered list of members, computing each member's byte
 * offset and the total size, and converting to and from XML. The XML constructor reads the name,
 * an optional hex version, the size and the member elements through a factory, and Export writes
 * the same attributes back, so the two must stay in step. Member order drives offsets, comparison,
 * XML schema output and visiting, and nested struct members are followed recursively for
 * comparison, collection and nesting checks. When a nested struct changes, MakeNestedStructEdits
 * updates the members that refer to it, recomputes offsets and hands the change to the parent
 * device so enclosing structs follow.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    public class StructDef : ConfigObject 
    {
        /// <summary>
        /// Total byte size; the XML constructor sets it from _EleSize, CalculateMemberOffsets
        /// recomputes it, and MakeNestedStructEdits copies it into the element size of members that
        /// embed this struct.
        /// </summary>
        private int dataSize;
        /// <summary>
        /// The size of the structure
        /// </summary>
        public int DataSize
        {
            get { return dataSize; }
            set { dataSize = value; }
        }

        private DevInst parent;
        public DevInst Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Path
        {
            // Needs Parent to be set; a parent path of A and a name of B gives A\B.
            // addStructToList uses this value as its dictionary key.
            get { return Parent.Path + '\\' + Name; }
        }

        private uint structVer;
        public uint StructVer
        {
            get { return structVer; }
            protected set { structVer = value; }
        }

        /// <summary>
        /// True only when the version came from a versioned constructor or from the XML _StructVer
        /// attribute; Export writes _StructVer only in that case, so a struct read without a
        /// version is written back without one.
        /// </summary>
        private bool structVerInit = false;
        private ObsConfigObjCollection<StructMbr> structMbrs = 
            new ObsConfigObjCollection<StructMbr>();
        public ObsConfigObjCollection<StructMbr> StructMbrs
        {
            get { return structMbrs; }
            set { structMbrs = value; }
        }

        public StructDef(string name) : base(name) { }

        /// <summary>
        /// Constructor
        /// </summary>
        public StructDef(string name, uint structVer)
            : base(name)
        {
            this.structVer = structVer;
            this.structVerInit = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StructDef(string name, DevInst Parent) : base(name)
        {
            this.parent = Parent;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StructDef(string name, uint structVer, DevInst Parent)
            : this(name, structVer)
        {
            this.parent = Parent;
        }

        public StructDef(IXmlElement elem, IDeviceConfigObjectFactory factory)
            : base(elem)
        {
            // The base constructor reads the generic element, but the struct's name comes from
            // _StructName, the attribute Export writes in place of Name.
            this.m_name = elem.GetAttribute("_StructName");

            if (elem.HasAttribute("_StructVer"))
            {
                structVerInit = true;
                // Parsed as hexadecimal to match the X format Export uses, so 1A in the file reads
                // back as 26.
                structVer = UInt32.Parse(elem.GetAttribute("_StructVer"),
                    NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture);
            }

            dataSize = int.Parse(elem.GetAttribute("_EleSize"), CultureInfo.InvariantCulture);
            // Members are added in document order, and that order sets their offsets in
            // CalculateMemberOffsets and their positions in compareMbrs.
            IXmlNodeList nodeList = elem.SelectNodes("StructMbr");
            foreach (IXmlElement childElem in nodeList)
            {
                StructMbr sm = factory.CreateStructMbr(childElem);
                structMbrs.Add(sm);
            }
        }

        #region class methods

        /// <summary>
        /// Resolve the references within the device to which I belong.
        /// </summary>
        public void ResolveReferences(ConfigBase config, ObsConfigObjCollection<StructDef> structDefs)
        {
            // Each member resolves its own references against the configuration and the device's
            // struct list.
            foreach (StructMbr sm in structMbrs)
                sm.ResolveReferences(config, structDefs);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export("StructDef", doc);
            // The Name attribute written by the base export is replaced by _StructName so the XML
            // constructor can read the name back.
            elem.RemoveAttribute("Name");
            elem.SetAttribute("_StructName", Name);

            if (structVerInit)
                elem.SetAttribute("_StructVer", structVer.ToString("X"));

            elem.SetAttribute("_EleSize", dataSize.ToString(CultureInfo.InvariantCulture.NumberFormat));

            foreach (StructMbr sm in structMbrs)
                elem.AppendChild(sm.Export(doc));
            return elem;
        }

        public bool AnyChangesMade(StructDef newStructDef)
        {
            // True when the member lists differ in count, order, name, type, offset or nested
            // struct layout; size and version are not compared.
            return !compareMbrs(this.StructMbrs, newStructDef.StructMbrs);
        }

        public override object Clone()
        {
            // MemberwiseClone copies field references, so the clone shares the parent and other
            // fields; the member collection is then replaced with a new one holding each member's
            // Clone result, so adding or removing members on one copy leaves the other alone.
            StructDef clonedStruct = this.MemberwiseClone() as StructDef;
            clonedStruct.StructMbrs = new ObsConfigObjCollection<StructMbr>();
            foreach (StructMbr mbr in this.StructMbrs)
            {
                clonedStruct.StructMbrs.Add(mbr.Clone() as StructMbr);
            }
            return clonedStruct;
        }

        public StructMbr FindMbr(String name)
        {
            foreach (StructMbr mbr in structMbrs)
            {
                // Exact, case-sensitive comparison; the first member with the name is returned,
                // and null means no member matched.
                if (mbr.Name == name)
                    return mbr;
            }

            return null;
        }

        public static bool compareMbrs(ObsConfigObjCollection<StructMbr> mbrs1, ObsConfigObjCollection<StructMbr> mbrs2)
        {
            // Members are compared by position, so the same members in a different order count as
            // a change. Differing counts fail at once, and for struct-typed members the nested
            // struct names and their own members are compared recursively.
            if (mbrs1.Count == mbrs2.Count)
            {
                for (int i = 0; i < mbrs1.Count; i++)
                {
                    // Compare the Field Names
                    if (mbrs1[i].Name != mbrs2[i].Name)
                        return false;

                    // Compare the Data Types
                    if (!DataType.compareDataTypes(mbrs1[i].Type, mbrs2[i].Type))
                        return false;

                    // Compare the offsets
                    if (mbrs1[i].DataOffset != mbrs2[i].DataOffset)
                        return false;

                    // Are they structs
                    if (mbrs1[i].Type.BaseType == ConfigBase.BaseType.STRUCT)
                    {
                        // Compare the Structs
                        if (mbrs1[i].Type.StructDef.Name != mbrs2[i].Type.StructDef.Name)
                            return false;

                        if (!compareMbrs(mbrs1[i].Type.StructDef.StructMbrs, mbrs2[i].Type.StructDef.StructMbrs))
                            return false;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public void addStructToList(Dictionary<string, StructDef> structList)
        {
            string key = Path;
            // The first struct stored under a path keeps its entry, so a struct reached twice is
            // added once, while its nested structs are still walked again.
            if (!structList.ContainsKey(key))
                structList.Add(key, this);

            foreach (StructMbr mbr in StructMbrs)
            {
                // Depth-first: each nested struct adds itself and then its own nested structs.
                if (mbr.Type.StructDef != null)
                    mbr.Type.StructDef.addStructToList(structList);
            }
        }

        /// <summary>
        /// True if the name is this struct's own or that of any struct embedded at any depth, found
        /// by checking each struct member's type name and then recursing into its definition.
        /// </summary>
        public bool IsStructNested(string structName)
        {
            //first check if it is the struct in question
            if (structName == Name)
            {
                return true;
            }

            foreach (StructMbr mbr in StructMbrs)
            {
                if (mbr.Type.BaseType == ConfigBase.BaseType.STRUCT)
                {
                    if (mbr.Type.StructName == structName)
                        return true;

                    if (mbr.Type.StructDef.IsStructNested(structName))
                        return true;
                }
            }

            return false;
        }

        public void accept(DeviceVisitor visitor)
        {
            // The visitor sees this struct before its members, then each member in order, then
            // this struct again.
            visitor.preVisit(this);

            foreach (StructMbr mbr in structMbrs)
            {
                mbr.accept(visitor);
            }

            visitor.postVisit(this);
        }

        public virtual void CalculateMemberOffsets()
        {
            // Offsets are in bytes; consecutive BIT members pack into one byte, and currBitId is
            // the bit position from 0 to 7 within the current byte.
            int offset = 0;

            int currBitId = 0; // keeps track of and calculates the current bit boolean member location.
            for (int i = 0; i < structMbrs.Count; i++)
            {
                // test for bit type, etc.
                if (structMbrs[i].Type.BaseType == ConfigBase.BaseType.BIT)
                {
                    // Set Member Offset
                    structMbrs[i].DataOffset = offset;
                    // Set Member's BitId
                    structMbrs[i].Type.BitId = currBitId;
                    // Get Bit Address
                    structMbrs[i].BitIdChanged();

                    // A bit array advances by its whole bytes plus a carry. With currBitId 3 and
                    // ten bits, addlBits is 2 and remBits 5, so the bit position becomes 5 and
                    // offset grows by one byte; with currBitId 6 and twelve bits, addlBits 4
                    // reaches remBits 2, so the bit position becomes 2 and offset grows by two
                    // bytes.
                    if (structMbrs[i].Type.ArrayDims != null && structMbrs[i].Type.ArrayDims.Length > 0)
                    {
                        /* the size of arrays of bits can be any size - multiple container sizes of 8 bits (blocks),
                         * individual blocked arrays or unblocked sets of bits */
                        int arraySize = structMbrs[i].Type.ArrayDims[0];
                        // Only the first three dimensions are multiplied into the element count,
                        // here and for non-bit arrays below.
                        if (structMbrs[i].Type.ArrayDims.Length > 1)
                        {
                            arraySize *= structMbrs[i].Type.ArrayDims[1];
                            if (structMbrs[i].Type.ArrayDims.Length > 2)
                                arraySize *= structMbrs[i].Type.ArrayDims[2];
                        }
                        int addlBits = arraySize % 8; // number of additional bits encroaching on next block
                        int remBits = 8 - currBitId;  // number of remaining bits in current block
                        if (addlBits >= remBits)
                        {
                            currBitId = addlBits - remBits;
                            offset += 1;    // offset is in bytes
                        }
                        else
                        {
                            currBitId += addlBits;
                        }
                        offset += arraySize / 8; // offset is in bytes
                    }
                    else
                    {
                        // if (currBitId >= 8) we've reached a byte boundary so begin a new data element
                        if (++currBitId > 7)
                        {
                            // The eighth single bit fills the byte, so the next bit starts at
                            // position 0 of the next byte.
                            currBitId = 0;
                            ++offset;
                        }
                    }
                }
                else // not a bit type member
                {
                    // A byte partly filled by bits is closed before any non-bit member, even if
                    // only one bit of it was used.
                    if (currBitId > 0)
                    {
                        // non-bit types always start at the beginning of a new member element - also terminates bit data
                        currBitId = 0;
                        ++offset;
                    }
                    // INT8 and CHAR may sit at any byte; every other type, nested structs
                    // included, is moved to an even offset, so offset 3 becomes 4.
                    switch (structMbrs[i].Type.BaseType)
                    {
                        case ConfigBase.BaseType.INT8 :
                        case ConfigBase.BaseType.CHAR :
                            // no byte alignment
                            break;
                        default :
                            // Test that struct offset is on an even byte alignment
                            // - if odd make it even
                            if ((offset & 1) != 0)
                                offset += 1;
                            break;
                    }

                    // Set Member's Offset
                    structMbrs[i].DataOffset = offset;

                    // Is the member an array?
                    if (structMbrs[i].Type.ArrayDims != null && structMbrs[i].Type.ArrayDims.Length > 0)
                    {
                        int arraySize = structMbrs[i].Type.ArrayDims[0];
                        if (structMbrs[i].Type.ArrayDims.Length > 1)
                        {
                            arraySize *= structMbrs[i].Type.ArrayDims[1];
                            if (structMbrs[i].Type.ArrayDims.Length > 2)
                                arraySize *= structMbrs[i].Type.ArrayDims[2];
                        }

                        // The member spans its element size times its element count; for a nested
                        // struct the element size is the value MakeNestedStructEdits copies from
                        // that struct's DataSize.
                        offset += structMbrs[i].Type.ElementSize * arraySize;
                    }
                    else
                    {
                        // Increment Offset
                        offset += structMbrs[i].Type.ElementSize;
                    }
                }
            }

            // If last mbr is a bit type not on a byte boundary - advance offset one byte.
            if (currBitId > 0)
            {
                // A final byte only partly filled by bits still counts as a whole byte.
                ++offset;
            }

            // Example with a BIT, a BIT, then a member of element size 2: the bits share offset 0
            // with bit ids 0 and 1, the byte is closed to offset 1, aligned to 2, the member sits
            // at 2, and DataSize ends as 4.
            DataSize = offset;
        }
        public void MakeNestedStructEdits(ConfigBase config, string oldStructName, StructDef changedStructDef, Dictionary<string, StructDef> changedStructs)
        {
            bool changeMade = false;
            foreach(StructMbr mbr in StructMbrs)
            {
                // Members that embed the renamed or resized struct take its new name, and their
                // element size is copied from changedStructDef.DataSize as it stands at this call.
                if (mbr.Type.BaseType == ConfigBase.BaseType.STRUCT && mbr.Type.StructName == oldStructName)
                {
                    changeMade = true;
                    mbr.Type.StructName = changedStructDef.Name;
                    mbr.Type.ElementSize = changedStructDef.DataSize;
                }
            }
            if(changeMade)
            {
                // Offsets are recomputed before this struct is reported, so its new DataSize is
                // what reaches structs that embed it. Dictionary.Add throws if a struct with the
                // same name is already in changedStructs.
                CalculateMemberOffsets();
                changedStructs.Add(this.Name, this);
                // The parent device continues the chain with this struct's own name as the old
                // name, since only its layout changed.
                this.Parent.MakeNestedStructEdits(config, this.Name, this, changedStructs);
            }
        }

        public IXmlElement CreateXSDElementForStruct(IXmlDocument doc)
        {
            // Builds an xsd:element named after the struct, holding a complexType with one
            // sequence entry per member in member order; each entry comes from the member type's
            // own CreateXSDElement.
            IXmlElement retElement = doc.CreateElement("xsd", "element", DataType.SCHEMA_NS);
            retElement.SetAttribute("name", Name);

            //Create complex type
            IXmlElement complexType = doc.CreateElement("xsd", "complexType", DataType.SCHEMA_NS);
            retElement.AppendChild(complexType);

            //Create sequence
            IXmlElement sequence = doc.CreateElement("xsd", "sequence", DataType.SCHEMA_NS);
            complexType.AppendChild(sequence);

            foreach (StructMbr mbr in StructMbrs)
            {
                sequence.AppendChild(mbr.Type.CreateXSDElement(doc, mbr.Name));
            }

            return retElement;
        }
        #endregion // class methods
    }
}
