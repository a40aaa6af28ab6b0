/*
 * A SQL Server stored-procedure parameter entry that carries a SqlDbType. The type is either given
 * directly, derived from the DataType, or read from the XML DBType attribute, and it is written
 * back on export. GetParamType reports it by its enum name, and the direction is passed on to the
 * base entry.
 */
using System;
using System.Xml;
using System.Data;
using SELLELIN.valreNo.EditModel.Schemas;

namespace SELLELIN.valreNo.EditModel
{
	public class MSSQLStoredProcSchemaEntry : StoredProcSchemaEntry
    {
        //the data type for SqlCommand params
        private SqlDbType dbType;

        public SqlDbType DbType
        {
            get { return dbType; }
        }

        public override string GetParamType()
        {
            return dbType.ToString();
        }

        public MSSQLStoredProcSchemaEntry(string name, DataType type, SqlDbType dbType, ParameterDirection direction)
            : base(name, type, direction, 0)
		{
            this.dbType = dbType;
		}

        public MSSQLStoredProcSchemaEntry(string name, DataType type, ParameterDirection direction)
            : base(name, type, direction, 0)
        {
            // Derives the SQL type from the schema type; an unsupported type throws here, at
            // construction.
            dbType = GetDBType(type);
        }

        /// <summary>
        /// Maps INT8 to TinyInt, INT16 to SmallInt, INT32 to Int, FLOAT32 to Float, BOOL to Bit,
        /// STRING to VarChar and REFCURSOR to Variant; any other base type throws.
        /// </summary>
        private SqlDbType GetDBType(DataType type)
        {
            switch (type.BaseType)
            {
                case Config.BaseType.INT8: return SqlDbType.TinyInt;
                case Config.BaseType.INT16: return SqlDbType.SmallInt;
                case Config.BaseType.INT32: return SqlDbType.Int;
                case Config.BaseType.FLOAT32: return SqlDbType.Float;
                case Config.BaseType.BOOL: return SqlDbType.Bit;
                case Config.BaseType.STRING: return SqlDbType.VarChar;
                case Config.BaseType.REFCURSOR: return SqlDbType.Variant;                
                default: throw new Exception("Invalid DB type");
            }
        }

        public MSSQLStoredProcSchemaEntry(IConfigObjectFactory factory, XmlElement elem)
			: base(factory, elem)
		{
            // Enum.Parse is case-sensitive and throws on a missing or unknown name, so the
            // attribute must hold an enum name such as the one Export writes.
            this.dbType = (SqlDbType)Enum.Parse(typeof(SqlDbType), elem.GetAttribute("DBType"));
		}

        public override XmlElement Export(XmlDocument doc)
		{
            XmlElement schemaEntry = base.Export(doc);
            schemaEntry.SetAttribute("Type", "MSSQLStoredProcSchemaEntry");
            schemaEntry.SetAttribute("DBType", dbType.ToString());
            return schemaEntry;
		}
	}
}
