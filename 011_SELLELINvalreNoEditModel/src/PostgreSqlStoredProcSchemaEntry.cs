using System;
using System.Xml;
using System.Data;
using NpgsqlTypes;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// Specialized SchemaEntry for postgreSQL stored procedures.
	/// </summary>
	public class PostgreSqlStoredProcSchemaEntry : Schemas.StoredProcSchemaEntry
	{
		/// <summary>
		/// The NpqSQL DB type of this schema entry.
		/// </summary>
		private NpgsqlDbType dbType;
        /// <summary>
        /// The NpqSQL DB type of this schema entry.
        /// </summary>
        public NpgsqlDbType DbType => dbType;

		/// <summary>
		/// Gets the parameter type (dbType).
		/// </summary>
		/// <returns>The type of the parameter as a string.</returns>
		public override string GetParamType()
		{
			return dbType.ToString();
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="type">the BFDoc datatype</param>
		/// <param name="dbType">the NpqSQL DB type</param>
		/// <param name="direction">indicates input/output, etc.</param>
		public PostgreSqlStoredProcSchemaEntry(string name, DataType type, NpgsqlDbType dbType, ParameterDirection direction)
			: base(name, type, direction, 0)
		{
			// The position passed to the base is always 0 for PostgreSQL entries, so parameters
			// are not placed by position here.
			this.dbType = dbType;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the name</param>
		/// <param name="type">the BFDoc datatype</param>
		/// <param name="direction">indicates input/output, etc.</param>
		public PostgreSqlStoredProcSchemaEntry(string name, DataType type, ParameterDirection direction)
			: base(name, type, direction, 0)
		{
			this.dbType = GetDBType(type);
		}

		/// <summary>
		/// Helper function to convert DataType to local DBType.
		/// </summary>
		/// <param name="type">the user's type</param>
		/// <returns>the correct DB Type</returns>
		private NpgsqlDbType GetDBType(DataType type)
		{
			switch (type.BaseType)
			{
				// There is no INT8 case, so an INT8 entry without an explicit NpgsqlDbType throws,
				// unlike the Oracle variant.
				case Config.BaseType.INT16:		return NpgsqlDbType.Smallint;
				case Config.BaseType.INT32:		return NpgsqlDbType.Integer;
				case Config.BaseType.FLOAT32:	return NpgsqlDbType.Real;
				case Config.BaseType.BOOL:		return NpgsqlDbType.Boolean;
				case Config.BaseType.STRING:	return NpgsqlDbType.Varchar;
				// REFCURSOR is accepted only here, which lets a PostgreSQL procedure return a
				// cursor parameter.
				case Config.BaseType.REFCURSOR:   return NpgsqlDbType.Refcursor;
				default: throw new Exception("Invalid DB type");
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="factory">the object factory</param>
		/// <param name="elem">the xml element containing the serialized contents</param>
		public PostgreSqlStoredProcSchemaEntry(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
		{
			// The DBType attribute must hold an NpgsqlDbType member name as written by Export;
			// otherwise Enum.Parse throws.
			dbType = (NpgsqlDbType)Enum.Parse(typeof(NpgsqlDbType), elem.GetAttribute("DBType"));
		}

		/// <summary>
		/// Exports the class to XML in a format suitable for serialization.
		/// </summary>
		/// <param name="doc">the document to use for creating the new element</param>
		/// <returns>the exported schema entry</returns>
		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			// The Type attribute must match what the factory uses to recreate this class on load.
			elem.SetAttribute("Type", "PostgreSqlStoredProcSchemaEntry");
			elem.SetAttribute("DBType", dbType.ToString());
			return elem;
		}
	}
}
