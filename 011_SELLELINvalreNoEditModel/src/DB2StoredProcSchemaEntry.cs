/*
 * Describes one parameter of a DB2 stored procedure by adding the provider's DB2Type to the base
 * entry. The value comes from the constructor or from a saved element's DBType attribute. Export
 * writes it back under that attribute, and GetParamType reports its enum name.
 */
using System;
using System.Data;
using System.Xml;
using IBM.Data.DB2;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// DB2 stored-procedure parameter, carrying the DB2Type used for the command parameter.
    /// </summary>
    public class DB2StoredProcSchemaEntry : Schemas.StoredProcSchemaEntry
    {
        private DB2Type dbType;

        public DB2Type DbType
        {
            get { return dbType; }
        }

        public override string GetParamType()
        {
            return dbType.ToString();
        }

        public DB2StoredProcSchemaEntry(string name, DataType type, DB2Type dbType, ParameterDirection direction, int position)
            : base(name, type, direction, position)
        {
            this.dbType = dbType;
        }

        public DB2StoredProcSchemaEntry(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
            // Enum.Parse throws when DBType is missing or is not the exact name of a DB2Type
            // member.
            this.dbType = (DB2Type)Enum.Parse(typeof(DB2Type), elem.GetAttribute("DBType"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // DBType is the attribute that the XML constructor above reads back.
            elem.SetAttribute("Type", "DB2StoredProcSchemaEntry");
            elem.SetAttribute("DBType", dbType.ToString());
            return elem;
        }
    }
}
