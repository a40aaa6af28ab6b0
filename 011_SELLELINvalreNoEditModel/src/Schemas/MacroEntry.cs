/*
 * Describes a schema macro: a named value with its own data type and an optional description. It
 * is saved as a MacroEntry element, with its type as a nested element that the factory rebuilds.
 * The Type property is stored in this class's own field.
 */
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Schemas
{
    /// <summary>
    /// A macro of a schema (ROWCOUNT, SEQUENCENO, TIMESTAMP, ...): a named value with a data type
    /// and a description, saved as a MacroEntry element.
    /// </summary>
    public class MacroEntry : SchemaEntry
    {
        private DataType type;

        public override DataType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Description { get; set; }

        public MacroEntry()
        {
        }

        public MacroEntry(string name, DataType type)
            : base(name, type)
        {
        }

        public MacroEntry(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            Description = elem.GetAttribute("Description");
            XmlElement typeElem = (XmlElement)elem.SelectSingleNode("DataType");
            // Without a DataType child, the type stays null, and Export then writes no type
            // element.
            if (typeElem != null)
                type = factory.CreateDataType(typeElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("MacroEntry");
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("Direction", Direction.ToString());
            // Empty descriptions are left out, and the XML constructor reads a missing attribute
            // back as empty.
            if (!string.IsNullOrEmpty(Description))
                elem.SetAttribute("Description", Description);
            if (type != null)
                elem.AppendChild(type.Export(doc));
            return elem;
        }
    }
}
