/*
 * Describes the target of a database insert or update message path: the generated SQL text
 * together with the column entries the base schema holds. The text is saved as a CDATA child
 * element and read back from it. GetDocument is not supported for this schema type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Schemas
{
    /// <summary>
    /// The destination schema of a database insert/update message path: the generated SQL
    /// command (with its parameter templates) and one entry per mapped column.
    /// </summary>
    public class DbOperationSchema : Schema
    {
        public string SqlCommand { get; set; }

        public override SchemaType SchemaType
        {
            get { return SchemaType.Database; }
        }

        public DbOperationSchema(string name)
            : base(name)
        {
        }

        public DbOperationSchema(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
            XmlElement sqlElem = (XmlElement)elem.SelectSingleNode("SqlCommand");
            // Uses the SqlCommand child element when present, otherwise an attribute of that name;
            // with neither, GetAttribute yields an empty string.
            SqlCommand = sqlElem != null ? sqlElem.InnerText : elem.GetAttribute("SqlCommand");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement schema = base.Export(doc);
            schema.SetAttribute("Type", "DbOperationSchema");
            XmlElement sqlElem = doc.CreateElement("SqlCommand");
            // CDATA keeps characters such as < and & in the SQL unescaped; a null command is saved
            // as empty.
            sqlElem.AppendChild(doc.CreateCDataSection(SqlCommand ?? string.Empty));
            schema.AppendChild(sqlElem);
            return schema;
        }

        public override BFDocument GetDocument(Schema inputSchema, BFDocument doc, Map map, Dictionary<string, object> mappingContext, out List<string> errors)
        {
            // Any caller asking this schema to build a document gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
