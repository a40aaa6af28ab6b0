/*
 * Holds the naming and type description of one database object, such as a table: its schema, plain
 * and specific names, and their schema-qualified forms. It saves this to an XML element and
 * restores it from one. The two naming constructors differ in whether the qualified names are
 * built here or passed in. Export and the XmlElement constructor use the same eight attribute
 * names, so an exported element reads back into the same values. The Check flag is not written to
 * XML, so a reloaded object starts unchecked.
 */
using System;
using System.Data.Odbc;
using System.Windows;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class DBTableInfo : IXMLExportable
    {
        /// <summary>
        /// Not part of the XML form, and no constructor sets it, so it starts false in every case.
        /// </summary>
        private bool check = false;
        private string schemaName;
        private string objectName;
        private string specificName;
        private string fullName;
        private string fullSpecificName;
        private string type;
        private string dataType;
        private string listName;

        public bool Check
        {
            get { return check; }
            set { check = value; }
        }

        public string SchemaName
        {
            get { return schemaName; }
            set { schemaName = value; }
        }

        public string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public string SpecificName
        {
            get { return specificName; }
            set { specificName = value; }
        }

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        public string FullSpecificName
        {
            get { return fullSpecificName; }
            set { fullSpecificName = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public string ListName
        {
            get { return listName; }
            set { listName = value; }
        }

        /// <summary>
        /// The qualified names get the schema and a dot as a prefix only when a schema is given.
        /// Schema "dbo" with object "Orders" gives FullName "dbo.Orders", while a null or empty
        /// schema gives just "Orders". FullSpecificName is built from specificName by the same
        /// rule, and ListName starts as a copy of FullName.
        /// </summary>
        public DBTableInfo(string schemaName, string objectName, string type, 
            string dataType, string specificName="")
        {
            this.schemaName = schemaName;
            this.objectName = objectName;
            this.fullName = !string.IsNullOrEmpty(schemaName) ?
                schemaName + "." + objectName : objectName;
            this.specificName = specificName;
            this.fullSpecificName = !string.IsNullOrEmpty(schemaName) ?
                schemaName + "." + specificName : specificName;
            this.type = type;
            this.dataType = dataType;
            this.listName = fullName;
        }

        /// <summary>
        /// Takes the qualified names as given, without checking that they agree with the schema and
        /// object names; ListName still starts as a copy of FullName.
        /// </summary>
        public DBTableInfo(string schemaName, string objectName, string specificName, 
                            string fullName, string fullSpecificName, string type, string dataType)
        {
            this.schemaName = schemaName;
            this.objectName = objectName;
            this.specificName = specificName;
            this.fullName = fullName;
            this.fullSpecificName = fullSpecificName;
            this.type = type;
            this.dataType = dataType;
            this.listName = fullName;
        }

        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, so an attribute absent
        /// from the element leaves that field empty rather than null. ListName is read on its own
        /// here instead of being copied from FullName.
        /// </summary>
        public DBTableInfo(XmlElement elem)
        {
            schemaName = elem.GetAttribute("SchemaName");
            objectName = elem.GetAttribute("ObjectName");
            fullName = elem.GetAttribute("FullName");
            specificName = elem.GetAttribute("SpecificName");
            fullSpecificName = elem.GetAttribute("FullSpecificName");
            type = elem.GetAttribute("Type");
            dataType = elem.GetAttribute("DataType");
            listName = elem.GetAttribute("ListName");
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement dbTableInfoElem = doc.CreateElement("DBTableInfo");
            dbTableInfoElem.SetAttribute("SchemaName", schemaName);
            dbTableInfoElem.SetAttribute("ObjectName", objectName);
            dbTableInfoElem.SetAttribute("SpecificName", specificName);
            dbTableInfoElem.SetAttribute("FullName", fullName);
            dbTableInfoElem.SetAttribute("FullSpecificName", fullSpecificName);
            dbTableInfoElem.SetAttribute("Type", type);
            dbTableInfoElem.SetAttribute("DataType", dataType);
            dbTableInfoElem.SetAttribute("ListName", listName);

            return dbTableInfoElem;
        }
    }
}
