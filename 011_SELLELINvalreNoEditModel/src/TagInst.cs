/*
 * Represents a tag instance under a DevInst parent, adding to YFTag a global tag name, a writeable
 * flag, optional S7EnhDaType array details, and read-only and user-created markers. The XML
 * constructor reads these attributes, and ExportCommon writes them back under the same names, with
 * the inherited element export in between. ResolveReferences registers the tag in the config's
 * global tag table under its global name. The address-related virtual methods do nothing here and
 * are meant for overriding. Two static helpers split an array name from its subscripts and turn a
 * subscript list into a row-major linear index.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Visitors;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// instantiation of a tag, from a schema
    /// </summary>
    public class TagInst : YFTag, ICloneable, IVisitable
    {
        private DevInst parent;

        public DevInst Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Path
        {
            // Path and ShortPath need a non-null parent: Path builds on the parent's full path,
            // while ShortPath uses only the parent's name, e.g. Dev\Tag.
            get { return parent.Path + "\\" + Name; }
        }

        public string ShortPath
        {
            get { return parent.Name + "\\" + Name; }
        }

        private string globalTagName;
        public string GlobalTagName
        {
            get { return globalTagName; }
            set { globalTagName = value; }
        }

        private bool writeable;
        public bool Writeable
        {
            get { return writeable; }
            set { writeable = value; }
        }

        private string s7EnhDaType = "";
        public string S7EnhDaType
        {
            get { return s7EnhDaType; }
            set { s7EnhDaType = value; }
        }

        private int _xDim = 0;
        public int _XDim
        {
            get { return _xDim; }
            set { _xDim = value; }
        }

        private int firstArrIdx = 0;
        public int FirstArrIdx
        {
            get { return firstArrIdx; }
            set { firstArrIdx = value; }
        }

        private int mbrNestLev = 0;
        public int MbrNestLev
        {
            get { return mbrNestLev; }
            set { mbrNestLev = value; }
        }

        /// <summary>
        /// IsReadonly maps to _WrOk="FALSE" and UserCreated to UserCreated="TRUE" in XML.
        /// </summary>
        public bool IsReadonly;
        public bool UserCreated;

        public TagInst(DevInst parent, string name, BinaryDataType type) : base(name, type)
        {
            this.parent = parent;
        }

        public TagInst(DevInst parent, string name, BinaryDataType type, string regName) : base(name, type, regName)
		{
			this.parent = parent;
		}

        /// <summary>
        /// This constructor does not set parent, so Parent must be assigned before Path or
        /// ShortPath is read.
        /// </summary>
        public TagInst(XmlElement elem) : base(getTagName(elem), elem)
        {
            // RegName stays null without the attribute, and ExportCommon then omits it.
            if (elem.HasAttribute("RegName"))
                this.RegName = elem.GetAttribute("RegName");
            else
                this.RegName = null;
            // Export writes only _GlobalTagName, so a value read from _GTagName is saved under
            // _GlobalTagName on the next export.
            this.globalTagName = elem.GetAttribute("_GlobalTagName");
            if (string.IsNullOrEmpty(globalTagName))
                globalTagName = elem.GetAttribute("_GTagName"); // fallback for older naming

            // Any non-empty value, even False, marks the tag writeable; export writes True only
            // when it is set.
            if (!string.IsNullOrEmpty(elem.GetAttribute("Writeable")))
                writeable = true;
            else
                writeable = false;

            // Without S7EnhDaType the field becomes null rather than its default empty string, and
            // the array values are then not read.
            s7EnhDaType = elem.HasAttribute("S7EnhDaType") ? elem.GetAttribute("S7EnhDaType") : null;
            if (!string.IsNullOrEmpty(s7EnhDaType)) {
              if(elem.HasAttribute("_xDim"))
                 _xDim =  int.Parse(elem.GetAttribute("_xDim"), System.Globalization.CultureInfo.InvariantCulture);
              if (elem.HasAttribute("FirstArrIdx"))
                  firstArrIdx = int.Parse(elem.GetAttribute("FirstArrIdx"), System.Globalization.CultureInfo.InvariantCulture);
              if(elem.HasAttribute("MbrNestLev"))
                  mbrNestLev = int.Parse(elem.GetAttribute("MbrNestLev"), System.Globalization.CultureInfo.InvariantCulture);
            }
            IsReadonly = false;
            string isRO = elem.GetAttribute("_WrOk");
            // Only the exact uppercase FALSE marks the tag read-only.
            if (!string.IsNullOrEmpty(isRO) && (isRO == "FALSE"))
                IsReadonly = true;
            UserCreated = false;
            string userCreated = elem.GetAttribute("UserCreated");
            // Only the exact uppercase TRUE marks the tag as user-created.
            if (!string.IsNullOrEmpty(userCreated) && (userCreated == "TRUE"))
                UserCreated = true;
        }

        public override System.Xml.XmlElement Export(System.Xml.XmlDocument doc)
        {
            XmlElement elem = (XmlElement)doc.CreateElement("TagInst");
            ExportCommon(elem);
            return elem;
        }

        public override System.Xml.XmlElement Export(string XMLElementName, System.Xml.XmlDocument doc)
        {
            XmlElement elem = (XmlElement)doc.CreateElement(XMLElementName);
            ExportCommon(elem);
            return elem;
        }

        public void ExportCommon(System.Xml.XmlElement elem)
        {
            if(!string.IsNullOrEmpty(RegName))
                elem.SetAttribute("RegName", this.RegName);
            elem.SetAttribute("_TagName", this.Name);
            if (!string.IsNullOrEmpty(globalTagName))
                elem.SetAttribute("_GlobalTagName", globalTagName);
            // Calls the inherited Export(XmlElement) overload so the base tag attributes land on
            // the same element.
            this.Export(elem);
            if (this.writeable)
                elem.SetAttribute("Writeable", "True");
            if (!string.IsNullOrEmpty(s7EnhDaType))
            {
                elem.SetAttribute("S7EnhDaType", s7EnhDaType);
                // The array values are written only alongside S7EnhDaType, matching the
                // constructor, which reads them only when S7EnhDaType is present.
                elem.SetAttribute("_xDim", _xDim.ToString());
                elem.SetAttribute("FirstArrIdx", firstArrIdx.ToString());
                elem.SetAttribute("MbrNestLev", mbrNestLev.ToString());
            }
            if (IsReadonly)
                elem.SetAttribute("_WrOk", "FALSE");
            if (UserCreated)
                elem.SetAttribute("UserCreated", "TRUE");
        }

        public override void ResolveReferences(Config config, ObsConfigObjCollection<StructDef> structDefs)
        {
            base.ResolveReferences(config, structDefs);
            if (!string.IsNullOrEmpty(globalTagName))
                config.GlobalTags[globalTagName] = this;
        }

        /// <summary>
        /// Gets the preferred tag name.
        /// Preferentially gets tag name from the alias.
        /// If alias name is not found, it gets name from register name value.
        /// </summary>
        /// <param name="tagXml">Xml element</param>
        /// <returns>The preferred name string</returns>
        private static string getTagName(XmlElement tagXml)
        {
            if (tagXml.HasAttribute("_TagName"))
                return tagXml.GetAttribute("_TagName");
            else
                return tagXml.GetAttribute("RegName");
        }

        /// <summary>
        /// Recalculates the address for a tag based on the parent tag and subscript
        /// </summary>
        /// <param name="parentTagInst">parent tag</param>
        /// <param name="subscript">subscript (i.e. for a TagCollection)</param>
        public virtual void CalculateAddress(TagInst parentTagInst, int subscript)
        {
        }

        /// <summary>
        /// update address of a tag
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public virtual bool UpdateTagOffset(int offset, int bitId)
        {
            // A base tag has no address offset to update and reports false.
            return false;
        }

        /// <summary>
        /// Updates the type for this mbr given the new type and mbr.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="mbr"></param>
        public virtual void UpdateType(BinaryDataType type, StructMbr mbr)
        {
            this.Type = type;
        }

        /// <summary>
        /// Updates the type for this member given the new type and parent tag.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parentTag"></param>
        public virtual void UpdateType(BinaryDataType type, TagInst parentTag)
        {
            this.Type = type;
        }

        /// <summary>
        /// returns true if the address for this tag instance is different from the new tag instance
        /// </summary>
        /// <param name="newTagInst"></param>
        /// <returns></returns>
        public virtual bool IsAddressChanged(TagInst newTagInst)
        {
            return false;
        }

        public static void ParseArrayNameAndSubscripts(string fullName, out string name, out string subscripts)
        {
            subscripts = "";
            name = fullName;
            // Example: Arr[1,2] gives name Arr and subscripts 1,2. Without a closing bracket after
            // the opening one, the whole string stays the name. Only the first pair is read, so
            // A[1][2] yields subscripts 1.
            int bIdx = fullName.IndexOf('[');
            if (bIdx != -1)
            {
                int bIdx2 = fullName.IndexOf(']', bIdx + 1);
                if (bIdx2 != -1)
                {
                    subscripts = fullName.Substring(bIdx + 1, (bIdx2 - bIdx) - 1);
                    name = fullName.Substring(0, bIdx);
                }
            }
        }

        // calculates a base zero index into a linear array given an array of subscripts (stored as comma delimited string)
        public static int CalcArraySubscript(string strSubscripts, BinaryDataType type)
        {
            // A type without array dimensions always maps to index 0.
            if (type.ArrayDims == null || type.ArrayDims.Length == 0)
                return 0;

            int dimVal = 1;
            int linSubscript = 0;

            string[] subscripts = strSubscripts.Split(new char[] { ',' });
            // Walks dimensions from last to first, multiplying the stride by each size so the last
            // subscript varies fastest. Example: dims {3,4} and 2,1 give 1*1 at i=1, then the
            // stride becomes 4, and 4*2 at i=0, for 9.
            for (int i = type.ArrayDims.Length - 1; i >= 0; i--)
            {
                int subscript;
                // A missing or non-integer subscript counts as 0, subscripts beyond the dimension
                // count are ignored, and values are not checked against the dimension sizes.
                if (subscripts.Length > i && int.TryParse(subscripts[i], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out subscript))
                    linSubscript += dimVal * subscript;
                dimVal *= type.ArrayDims[i];
            }
            return linSubscript;
        }

        public override object Clone()
        {
            // Shallow copy: the clone keeps the same Parent DevInst reference.
            return this.MemberwiseClone();
        }

        public void accept(Visitor visitor)
        {
            // Double dispatch: the visitor's visit overload for TagInst handles this object.
            visitor.visit(this);
        }
    }
}
