/*
 * A binary schema entry adds a fixed byte offset to the base entry. It reads the offset and its
 * DataType child from XML and writes both back, so an exported element can be reloaded by the XML
 * constructor.
 */
using System;
using System.Globalization;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    public class BinarySchemaEntry : AbstractBinarySchemaEntry, ICloneable
    {
        private int offset = 0;

        /// <summary>
        /// Lets code in this assembly move an entry after it is built, while Offset itself stays
        /// read-only.
        /// </summary>
        internal void SetOffset(int val)
        {
            this.offset = val;
        }

        public override int Offset
        {
            get
            {
                return offset;
            }
        }

        public BinarySchemaEntry(string name, int offset, BinaryDataType type)
            : base(name, type)
        {
            this.offset = offset;
        }

        public BinarySchemaEntry(XmlElement elem)
            : base(elem)
        {
            // The offset is parsed with the invariant culture, matching how Export writes it.
            offset = int.Parse(elem.GetAttribute("Offset"), CultureInfo.InvariantCulture);
            var dataTypeElem = (XmlElement)elem.SelectSingleNode("DataType");
            type = new BinaryDataType(dataTypeElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement schemaEntry = doc.CreateElement("SchemaEntry");
            schemaEntry.SetAttribute("Type", "BinarySchemaEntry");
            schemaEntry.SetAttribute("Name", Name);
            schemaEntry.SetAttribute("Direction", Direction.ToString());
            schemaEntry.SetAttribute("Offset", offset.ToString(CultureInfo.InvariantCulture.NumberFormat));
            schemaEntry.AppendChild(type.Export(doc));
            return schemaEntry;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference-typed fields are shared with the
        /// original.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
