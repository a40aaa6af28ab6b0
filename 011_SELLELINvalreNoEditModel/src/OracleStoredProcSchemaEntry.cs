using System;
using System.Xml;
using Oracle.ManagedDataAccess.Client;
using System.Data;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// Specialized SchemaEntry for ORACLE stored procedures.
	/// </summary>
	public class OracleStoredProcSchemaEntry : Schemas.StoredProcSchemaEntry
	{
		/// <summary>
		/// The Oracle DB type of this schema entry.
		/// </summary>
		private OracleDbType dbType;
        /// <summary>
        /// The Oracle DB type of this schema entry.
        /// </summary>
        public OracleDbType DbType => dbType;

		/// <summary>
		/// Gets the parameter type (dbType for Oracle).
		/// </summary>
		/// <returns>The type of the parameter type as a string.</returns>
		public override string GetParamType()
		{
			// The returned text is the enum member name, which is the same text the constructor
			// from XML parses back with Enum.Parse.
			return dbType.ToString();
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="type">the BFDoc datatype</param>
		/// <param name="dbType">the Oracle DB type</param>
		/// <param name="direction">indicates input/output, etc.</param>
		/// <param name="position">the position in the recordset</param>
		public OracleStoredProcSchemaEntry(string name, DataType type, OracleDbType dbType, ParameterDirection direction, int position)
			: base(name, type, direction, position)
		{
			this.dbType = dbType;
		}
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">the name</param>
        /// <param name="type">the BFDoc datatype</param>
        /// <param name="direction">indicates input/output, etc.</param>
        /// <param name="position">the position in the recordset</param>
        public OracleStoredProcSchemaEntry(string name, DataType type, ParameterDirection direction, int position)
            : base(name, type, direction, position)
        {
            // The Oracle type is derived from the entry's base type, so only the base types listed
            // in GetDBType are accepted here; any other throws.
            this.dbType = GetDBType(type);
        }

		/// <summary>
		/// Helper function to convert DataType to local DBType.
		/// </summary>
		/// <param name="type">the user's type</param>
		/// <returns>the correct DB Type</returns>
		private OracleDbType GetDBType(DataType type)
		{
			switch (type.BaseType)
			{
				// INT8 and BOOL both map to OracleDbType.Byte, so a boolean is passed to Oracle as
				// a byte value.
				case Config.BaseType.INT8:		return OracleDbType.Byte;
				case Config.BaseType.INT16:		return OracleDbType.Int16;     
				case Config.BaseType.INT32:		return OracleDbType.Int32;     
				// FLOAT32 is widened to Double rather than a single-precision Oracle type.
				case Config.BaseType.FLOAT32:	return OracleDbType.Double;   
				case Config.BaseType.BOOL:		return OracleDbType.Byte;    
				case Config.BaseType.STRING:	return OracleDbType.Varchar2;  
				default: throw new Exception("Invalid DB type");
			}
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="factory">the object factory</param>
		/// <param name="elem">the xml element containing the serialized contents</param>
		public OracleStoredProcSchemaEntry(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
		{
			// The DBType attribute is required: if it is missing or not an OracleDbType member
			// name, Enum.Parse throws and loading fails.
			dbType = (OracleDbType)Enum.Parse(typeof(OracleDbType), elem.GetAttribute("DBType"));
		}

		/// <summary>
		/// Exports the class to XML in a format suitable for serialization.
		/// </summary>
		/// <param name="doc">the document to use for creating the new element</param>
		/// <returns>the exported schema entry</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			// The Type attribute names this class, so it must stay in step with the class name the
			// factory expects when reading it back.
			elem.SetAttribute("Type", "OracleStoredProcSchemaEntry");
			elem.SetAttribute("DBType", dbType.ToString());
			return elem;
		}
	}
}
