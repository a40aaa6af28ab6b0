/*
 * A column entry of a database schema. It keeps its own DataType, loads it from the DataType child
 * through the factory, exports it under the DBSchemaEntry marker, and reads its value from a
 * SelectData document by column name.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel
{
    public class DBSchemaEntry : SchemaEntry
    {
        private DataType type;

        public override DataType Type
        {
            get { return type; }
            set{ this.type = value; }
        }

        public DBSchemaEntry()
        {
            
        }
        public DBSchemaEntry(string name, DataType type)
            : base(name, type)
        {
        }

        public DBSchemaEntry(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            XmlElement dataTypeElem = (XmlElement)elem.SelectSingleNode("DataType");
            type = factory.CreateDataType(dataTypeElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement schemaEntry = doc.CreateElement("SchemaEntry");
            schemaEntry.SetAttribute("Type", "DBSchemaEntry");
            schemaEntry.SetAttribute("Name", Name);
            schemaEntry.SetAttribute("Direction", Direction.ToString());
            schemaEntry.AppendChild(type.Export(doc));
            return schemaEntry;
        }

        /// <summary>
        /// The entry name doubles as the column name; a document whose Data is not SelectData fails
        /// the cast.
        /// </summary>
        public override object GetData(BFDocument doc)
        {
            var selectData = (SelectData)doc.Data;
            
            return selectData.GetColumnData(Name);
        }
    }
}
