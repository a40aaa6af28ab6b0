/*
 * Describes a database-table schema. Loading from XML requires a Table attribute and optionally
 * reads MaxRows, and Export writes both back with the DBSchema type marker. Names that are not
 * declared fall back to DBMacroEntry, and this schema cannot build output documents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel
{
    public class DBSchema : Schema
    {
        private string table;

        /// <summary>
        /// Zero is the default and is left out of the exported XML, so a schema loaded without
        /// MaxRows stays at 0.
        /// </summary>
        public int MaxRows = 0;

        public override SchemaType SchemaType
        {
            get
            {
                return SchemaType.Database;
            }
        }

        public string Table
        {
            get { return table; }
            set { this.table = value; }
        }

        public DBSchema(string name)
            : base(name)
        {
        }

        public DBSchema(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
            this.table = elem.GetAttribute("Table");
            // GetAttribute returns an empty string when the attribute is absent, so a missing
            // Table and an empty Table are both rejected.
            if(table.Length == 0)
            {
                throw new ConfigException("Table is required");
            }
            string maxRows = elem.GetAttribute("MaxRows");
            if (!string.IsNullOrEmpty(maxRows))
            {
                // Parsed with the invariant culture, matching Export; a non-numeric value throws.
                MaxRows = int.Parse(maxRows, CultureInfo.InvariantCulture);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement schema = base.Export(doc);
            schema.SetAttribute("Type", "DBSchema");
            schema.SetAttribute("Table", table);
            if (MaxRows != 0)
            {
                schema.SetAttribute("MaxRows", MaxRows.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            return schema;
        }

        /// <summary>
        /// Declared entries come first; any other name goes to DBMacroEntry, which throws for names
        /// other than ROWCOUNT.
        /// </summary>
        public override SchemaEntry GetEntry(string name)
        {
            var entry = base.GetEntry(name);

            if(entry != null)
            {
                return entry;
            }

            return new DBMacroEntry(name);
        }

        public override SELLELIN.valreNo.EditModel.BFDocument GetDocument(Schema inputSchema, BFDocument doc, Map map, Dictionary<string, object> mappingContext, out List<string> errors)
        {
            throw new NotSupportedException();
        }
    }
}
