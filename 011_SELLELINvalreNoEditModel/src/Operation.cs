/*
 * Holds one configuration operation: a required type plus an optional ordering, built from a name
 * and type or read from an XmlElement, and written back to XML by Export. Reading from XML throws
 * ConfigException when Type is missing or empty.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    public class Operation : ConfigObject
    {
        private string type;
        public string Type
        {
            get { return type; }
        }
        private string orderBy;
        public string OrderBy
        {
            get { return orderBy; }
            set { orderBy = value; }
        }

        public Operation()
            : base()
        {
        }

        public Operation(string name, string type)
            : base(name)
        {
            this.type = type;
        }

        public Operation(XmlElement elem)
            : base(elem)
        {
            type = elem.GetAttribute("Type");
            // GetAttribute yields an empty string for an absent attribute, so this one check
            // rejects both missing and blank Type.
            if (type.Length == 0)
            {
                throw new ConfigException("Type is required");
            }
            orderBy = elem.GetAttribute("OrderBy");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export("Operation", doc);
            elem.SetAttribute("Type", type);
            // OrderBy is written only when set, so an element read without it exports without it.
            if (! string.IsNullOrEmpty(orderBy))
            {
                elem.SetAttribute("OrderBy", orderBy);
            }
            return elem;
        }
    }
}
