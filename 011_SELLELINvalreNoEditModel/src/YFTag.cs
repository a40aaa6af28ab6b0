using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    public class YFTag : ConfigObject
    {
        private BinaryDataType type;
        private string regName;
        /// <summary>
        /// Public flag that this class never reads; its meaning is up to callers.
        /// </summary>
        public bool TempRegName;

        public BinaryDataType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string RegName
        {
            get { return regName; }
            set { regName = value; }
        }

        /// <summary>
        /// YFTag constructor
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="type">datatype</param>
        public YFTag(string name, BinaryDataType type)
            : base(name)
        {
            this.type = type;
        }

        /// <summary>
        /// YFTag constuctor
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="type">Binary data type</param>
        /// <param name="regName">YF register name</param>
        public YFTag(string name, BinaryDataType type, string regName)
            : base(name)
        {
            this.regName = regName;
            this.type = type;
        }

        /// <summary>
        /// YFTag constructor - constructs from XML element
        /// </summary>
        /// <param name="elem">XML</param>
        public YFTag(string name, XmlElement elem)
            : base(name)
        {
            // The register name is not read from XML, and Export does not write it, so RegName
            // does not survive a round trip through this element.
            this.type = new BinaryDataType(elem);
        }

        /// <summary>
        /// Exports as attributes in existing element
        /// </summary>
        /// <param name="elem">XML Element</param>
        public void Export(XmlElement elem)
        {
            // Writes only the data type attributes onto the caller's element; the element and its
            // name belong to the caller.
            type.SetAttributes(elem);
        }

        public virtual void ResolveReferences(Config config, ObsConfigObjCollection<StructDef> structDefs)
        {         
            string err;
            // The tag is marked invalid, with the reason in ReasonInvalid, when its data type
            // references cannot be resolved against the config and struct definitions.
            IsValid = type.ResolveReferences(config, structDefs, out err);
            ReasonInvalid = err;
        }

        public override object Clone()
        {
            YFTag newOne = MemberwiseClone() as YFTag;
            // The data type is cloned so that edits to the copy's type do not change the original.
            newOne.type = type.Clone() as BinaryDataType;
            return newOne;
        }
    }
}
