/*
 * Extends the stored-procedure parameter with a MySqlDbType that round-trips through XML. The XML
 * constructor parses the DBType attribute back into the enum. Export writes that attribute and a
 * type marker.
 */
using System;
using System.Data;
using System.Xml;
using MySql.Data.MySqlClient;

namespace SELLELIN.valreNo.EditModel.Schemas
{
    /// <summary>
    /// MySQL stored-procedure parameter, carrying the MySqlDbType used for the command parameter.
    /// </summary>
    public class MySqlStoredProcSchemaEntry : StoredProcSchemaEntry
    {
        private MySqlDbType dbType;

        public MySqlDbType DbType
        {
            get { return dbType; }
        }

        /// <summary>
        /// Returns the enum member name, which is the same text Export writes as DBType.
        /// </summary>
        public override string GetParamType()
        {
            return dbType.ToString();
        }

        public MySqlStoredProcSchemaEntry(string name, DataType type, MySqlDbType dbType, ParameterDirection direction, int position)
            : base(name, type, direction, position)
        {
            this.dbType = dbType;
        }

        public MySqlStoredProcSchemaEntry(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
            // Enum.Parse is case-sensitive here and throws when DBType is missing or names no
            // MySqlDbType member.
            this.dbType = (MySqlDbType)Enum.Parse(typeof(MySqlDbType), elem.GetAttribute("DBType"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            // Set after base.Export, so this value replaces any Type attribute the base wrote.
            elem.SetAttribute("Type", "MySqlStoredProcSchemaEntry");
            elem.SetAttribute("DBType", dbType.ToString());
            return elem;
        }
    }
}
