using System;
using System.IO;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.DeviceModel
{
    /// <summary>
    /// The YFInst object is the base class for the various taginst objects that have different implementations depending on the protocol.  It will have the base data needed by all of them.
    /// </summary>
    public class YFTag : ConfigObject
    {
        private BinaryDataType type = null;
        public BinaryDataType Type
        {
            get { return type; }
            set { type = value; }
        }

        private string regName = null;

        /// <summary>
        /// This is really the register name of the tag where the first charater can only be a letter.  The register name
        /// may not be the same as the tag name because the valreNo project also contains the TagGroup class, which in 
        /// Online is basically an enumeration listing.  The tag group can also contain tag name aliases and the tagname
        /// is the value of the tag name alias and the RegName is the register name.  The tag name can contain more
        /// characters than the regname.  The regname is used to communicate with the device so it won't know about the
        /// aliases.  In most cases the RegName is the same as the TagName and the RegName is optional for this reason.
        /// </summary>
        public string RegName
        {
            get { return regName; }
            set { regName = value; }
        }

        /// <summary>
        /// Only stored here; it is neither exported nor compared.
        /// </summary>
        public bool TempRegName = false;

        public YFTag( string name, BinaryDataType type ) : base( name )
        {
            this.type = type;
        }

        public YFTag(string name, BinaryDataType type, string regName )
            : base(name)
        {
            this.regName = regName;
            this.type = type;
        }

        /// <summary>
        /// RegName is not read here; TagInst reads it from the element itself.
        /// </summary>
        public YFTag(string name, IXmlElement elem ) : base(name)
        {
            type = new BinaryDataType(elem);
        }

        public void Export(IXmlElement elem)
        {
            // Writes only the type attributes; the name and RegName are written by the callers.
            type.SetAttributes(elem);
        }

        public virtual void ResolveReferences(ConfigBase config, ObsConfigObjCollection<StructDef> structDefs)
        {
            string reasonInvalid;
            // A tag whose type references cannot be resolved is kept but marked invalid, with the
            // reason recorded.
            IsValid = type.ResolveReferences(config, structDefs, out reasonInvalid);
            ReasonInvalid = reasonInvalid;
        }

        public virtual bool AnyChangesMade(YFTag newTag)
        {
            // Ordinal, case-sensitive comparison, so a change in case alone counts as a change.
            if (String.Compare(Name, newTag.Name) != 0)
            {
                return true;
            }

            if (Type.BaseType != newTag.Type.BaseType)
            {
                return true;
            }

            // If one of them is an array and the other isn't, that sounds like a change to me.
            if ((type.ArrayDims != null) && (newTag.Type.ArrayDims != null))
            {
                if (Type.ArrayDims.Length != newTag.Type.ArrayDims.Length)
                {
                    return true;
                }
                for (int i = 0; i < Type.ArrayDims.Length; ++i)
                {
                    if (Type.ArrayDims[i] != newTag.Type.ArrayDims[i])
                    {
                        return true;
                    }
                }
            }
            else if ((type.ArrayDims != null) || (newTag.Type.ArrayDims != null))
            {
                return true;
            }

            // Null and empty RegName compare as different here, although export treats both as
            // absent.
            if (RegName != newTag.RegName)
            {
                return true;
            }

            return false;
        }

        public override object Clone()
        {
            // Type is deep-copied so that editing the copy's type leaves the source unchanged;
            // other members stay shared.
            YFTag copy = MemberwiseClone() as YFTag;
            copy.type = type.Clone() as BinaryDataType;
            return copy;
        }
    }

    /// <summary>
    /// The TagInst object is the base class for the various taging objects that have diferent implementations depending on the protocol.  It will have the base data needed by all of them.
    /// </summary>
    public class TagInst : YFTag , ICloneable
    {
        private DevInst parent;
        /// <summary>
        /// Gets and sets the parent
        /// </summary>
        public DevInst Parent 
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Path
        {
            // Requires Parent to be set; a tag with no parent throws here and in ShortPath.
            get { return parent.Path + "\\" + Name; }
        }

        public string ShortPath
        {
            get { return parent.Name + "\\" + Name; }
        }

        private string globalTagName;
        /// <summary>
        /// Holds the global tag name of a tag, as referenced from programming functions; Can be null if not specified
        /// </summary>
        public string GlobalTagName
        {
            get { return globalTagName; }
            set { globalTagName = value; }
        }

        public bool UserCreated = false;

        private bool writeable = false;
        public bool Writeable
        {
            get { return writeable; }
            set { writeable = value; }
        }

        /// <summary>
        /// Set from _WrOk="FALSE"; kept separate from Writeable so that both attributes round-trip.
        /// </summary>
        public bool IsReadonly = false;

        private bool visible = false;
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public bool IsInvisible = false;

        /// <summary>
        /// This constructor is used only if we do the device browser device or bypass the config system.
        /// </summary>
		public TagInst( DevInst parent, string name, BinaryDataType type ) : base(name, type)
        {
			this.parent = parent;
		}

        public TagInst(DevInst parent, string name, BinaryDataType type, string regName) : base(name, type, regName)
        {
            this.parent = parent;
        }


        /// <summary>
        /// The name comes from _TagName if present, otherwise from RegName; see getTagName.
        /// </summary>
        public TagInst(IXmlElement elem) : base(getTagName(elem), elem)
        {
            // eventually RegName will be gone.  and in the meantime we did this or _TagName ?? RegName because not everyone has the _TagName in it yet.
            if (elem.HasAttribute("RegName"))
            {
                RegName = elem.GetAttribute("RegName");
            }
            else
            {
                RegName = null;
            }
            
            GlobalTagName = elem.GetAttribute("_GlobalTagName");
            if (String.IsNullOrEmpty(GlobalTagName))
            {
                // OCS-2044. For beckhoff codesys v3 adapter generated project, its global tag name is stored as "_GTagName" attribute.
                GlobalTagName = elem.GetAttribute("_GTagName");
            }
            
            string strWriteable = elem.GetAttribute("Writeable");
            if (!String.IsNullOrEmpty(strWriteable))
            {
                // Any non-empty value, including "False", makes the tag writeable.
                writeable = true;
            }
            else
            {
                writeable = false;
            }

            IsReadonly = false;
            string strWrOk = elem.GetAttribute("_WrOk");
            // Only the exact upper-case "FALSE" marks the tag read-only.
            if (!String.IsNullOrEmpty(strWrOk) && strWrOk == "FALSE")
            {
                IsReadonly = true;
            }

            string strVisible = elem.GetAttribute("Visible");
            if (!String.IsNullOrEmpty(strVisible))
            {
                visible = true;
            }
            else
            {
                visible = false;
            }

            IsInvisible = false;
            string strVisOk = elem.GetAttribute("_VisOk");
            if (!String.IsNullOrEmpty(strVisOk) && strVisOk == "FALSE")
            {
                IsInvisible = true;
            }

            // user added tag support
            UserCreated = false;
            string strUserCreated = elem.GetAttribute("UserCreated");
            // Only the exact upper-case "TRUE" counts; export writes that same form.
            if (!String.IsNullOrEmpty(strUserCreated) && strUserCreated == "TRUE")
            {
                UserCreated = true;
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement("TagInst");

            ExportCommon(elem);

            return elem;
        }

        public override IXmlElement Export(string IXmlElementName, IXmlDocument doc)
        {
            IXmlElement elem = doc.CreateElement(IXmlElementName);

            ExportCommon(elem);

            return elem;
        }

        public void ExportCommon(IXmlElement elem)
        {
            if (!String.IsNullOrEmpty(RegName))
            {
                elem.SetAttribute("RegName", RegName);
            }

            // Always written so that a reload through getTagName recovers Name even when RegName
            // is absent.
            elem.SetAttribute("_TagName", Name);

            if (!String.IsNullOrEmpty(GlobalTagName) )
            {
                elem.SetAttribute("_GlobalTagName", GlobalTagName);
            }

            Export(elem);

            if (writeable)
            {
                elem.SetAttribute("Writeable", "True");
            }
            if (IsReadonly)
            {
                elem.SetAttribute("_WrOk", "FALSE");
            }

            if (visible)
            {
                elem.SetAttribute("Visible", "True");
            }
            if (IsInvisible)
            {
                elem.SetAttribute("_VisOk", "FALSE");
            }

            if (UserCreated)
            {
                elem.SetAttribute("UserCreated", "TRUE");
            }
        }

        public override void ResolveReferences(ConfigBase config, ObsConfigObjCollection<StructDef> structDefs)
        {
            base.ResolveReferences(config, structDefs);

            if ( !String.IsNullOrEmpty(globalTagName) )
            {
                // Registers the tag globally under its name; a later tag with the same global name
                // replaces it.
                config.GlobalTags[globalTagName] = this;
            }
        }

        /// <summary>
        /// In the case where we have a struct tag, the tag name will be gotten from the _ParentTagName attribute if
        /// one exists.  If it doesn't then we can just use the regular reg name.
        /// </summary>
        /// <param name="tagXml"></param>
        /// <returns></returns>
        private static string getTagName(IXmlElement tagXml)
        {
            if (tagXml.HasAttribute("_TagName"))
            {
                return tagXml.GetAttribute("_TagName");
            }
            else
            {
                return tagXml.GetAttribute("RegName");
            }
        }
        public virtual void CalculateAddress(TagInst parentTagInst, int subscript)
        {
        }

        public virtual bool UpdateTagOffset(int offset, int bitId)
        {
            return false;
        }

        public virtual void UpdateType(BinaryDataType type, StructMbr mbr)
        {
            // This needs to implemented for structures in each protocol.
            Type = type;
        }

        public virtual void UpdateType(BinaryDataType type, TagInst parentTag)
        {
            // This needs to implemented for structures in each protocol.
            Type = type;
        }
        
        
        public virtual bool IsAddressChanged(TagInst newTagInst)
        {
            return false;
        }

        /// <summary>
        /// this function will find the array subscripts within the tag name with brackets surrounding the subscripts.  It will return
        /// the name minus the subscripts and the subscripts without the brackets.  If the brackets aren't found
        /// then the name argument will be assigned the fullName passed in and the subscripts will be empty.
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="name"></param>
        /// <param name="subscripts"></param>
        public static void ParseArrayNameAndSubscripts(string fullName, out string name, out string subscripts)
        {
            subscripts = "";
            name = fullName;

            int brace = fullName.IndexOf('[');
            if (brace != -1)
            {
                int closingBrace = fullName.IndexOf(']', brace + 1);
                if (closingBrace != -1)
                {
                    // Only the first bracket pair is taken: "A[1,2][3]" gives name "A" and
                    // subscripts "1,2".
                    subscripts = fullName.Substring(brace + 1, closingBrace - brace - 1);
                    name = fullName.Substring(0, brace);
                }
            }
        }

        /// <summary>
        /// If there is an array, this will calculate the offset resulting from having an array.  It takes in a string of subscripts
        /// expected to be in the form of 0,0,0,0 for a 4D array.  If there are more elements in the array than subscripts, the excess
        /// elements will be assumed to be zero.
        /// </summary>
        /// <param name="strSubscripts"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int CalcArraySubscript(string strSubscripts, BinaryDataType type)
        {
            if (type.ArrayDims == null || type.ArrayDims.Length == 0)
            {
                return 0;
            }
            int size = 1;
            int offset = 0;
            string[] subscripts = strSubscripts.Split(new Char[] { ',' });
            // Row-major order with the last dimension varying fastest. Example: dims [3,4] with
            // "1,2" gives 2*1 + 1*4 = 6.
            for (int i = type.ArrayDims.Length - 1; i >= 0; i--)
            {
                int sub;
                // Missing or non-numeric subscripts count as zero; subscripts past the dimension
                // count are ignored; no bounds check is made.
                if (subscripts.Length > i && Int32.TryParse(subscripts[i], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out sub))
                {
                    offset += size * sub;
                }
                size *= type.ArrayDims[i];
            }
            return offset;
        }

        public override object Clone()
        {
            // Shallow copy, unlike YFTag.Clone: the clone shares Type and Parent with the source.
            return MemberwiseClone();
        }

        public void accept(DeviceVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
