/*
 * Describes a PostgreSQL database adapter that keeps a database name and extra connection-string
 * text beyond the base database settings, both saved to and loaded from XML. GetConnectionString
 * combines these with the host, credentials and timeouts from the base class and a pool size from
 * SystemLimits. Each query method opens its own NpgsqlConnection with that string, runs
 * parameterised queries on the information_schema views, and disposes the connection before
 * returning. GetDBSchemas lists schema names, GetTables and GetRoutines list objects per schema,
 * and GetTableSchema and GetPrototypeSchema turn one object into column or parameter entries.
 * PostgreSQL type names are mapped to the model's DataType, directly for columns and through
 * NpgsqlDbType for routine parameters, and types with no mapping are flagged or rejected.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml.Schema;
using Microsoft.Win32;
using Npgsql;
using NpgsqlTypes;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// Names are wrapped in double quotes, and recordsets come back through a refcursor output
    /// entry.
    /// </summary>
    public class PostgreSqlAdapter : DbAdapter
    {
        private string dbName;
        /// <summary>
        /// Appended verbatim at the end of the connection string.
        /// </summary>
        private string connectionStringExtras;

        public override string Type()
        {
            return "PostgreSqlAdapter";
        }

        public string DBName
        {
            get { return dbName; }
            set { dbName = value; }            
        }

        /// <summary>
        /// Strips the surrounding quotes from the schema's stored name.
        /// </summary>
        public override string GetSchemaName(UISchema uiSchema)
        {
            return UnwrapName(uiSchema.SchemaName);
        }

        public override bool DynamicRecordset
        {
            get { return true; }
        }

        public string ConnectionStringExtras
        {
            get { return connectionStringExtras; }
            set { connectionStringExtras = value; }
        }

        public override bool NeedsRecordsetParent()
        {
            return true;
        }

        /// <summary>
        /// Because NeedsRecordsetParent returns true, recordsets sit under an output entry named
        /// Recordset of type REFCURSOR.
        /// </summary>
        public override StoredProcSchemaEntry CreateRecordsetParent()
        {
            return new PostgreSqlStoredProcSchemaEntry("Recordset", new DataType(Config.BaseType.REFCURSOR), ParameterDirection.Output);
        }

        public PostgreSqlAdapter(Project project) : base(project)
        { }

        public PostgreSqlAdapter(Project project, string name) : base(project, name)
        { }

        /// <summary>
        /// GetAttribute yields an empty string for a missing attribute. A missing or empty DBName
        /// therefore throws here, and a missing ConnectionStringExtras loads as empty.
        /// </summary>
        public PostgreSqlAdapter(Project project, IConfigObjectFactory factory, XmlElement elem) : base(project, factory, elem)
        {
            dbName = elem.GetAttribute("DBName");
            if (dbName.Length == 0)
                throw new Exception("DBName is required");

            connectionStringExtras = elem.GetAttribute("ConnectionStringExtras") ?? "";
        }
        
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            elem.SetAttribute("DBName", dbName);
            elem.SetAttribute("ConnectionStringExtras", connectionStringExtras);
            return elem;
        }
        
        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            PostgreSqlAdapter pgSqlAdapter = (PostgreSqlAdapter) adapter;
            this.dbName = pgSqlAdapter.dbName;
            this.connectionStringExtras = pgSqlAdapter.connectionStringExtras;
        }

        /// <summary>
        /// Example: orders becomes "orders", using the same character that FirstWrapChar and
        /// LastWrapChar report.
        /// </summary>
        public override string WrapName(string name)
        {
            return "\"" + name + "\"";
        }

        /// <summary>
        /// Only the first character is checked. When it is a quote, both the first and last
        /// characters are dropped, so "public" gives public, and a name without a leading quote
        /// comes back unchanged.
        /// </summary>
        private string UnwrapName(string name)
        {
            if (name.IndexOf('"') == 0)
            {
                return name.Substring(1, name.Length - 2);
            }
            return name;
        }

        public override bool IsNameWrapped()
        {
            return true;
        }

        public override char FirstWrapChar()
        {
            return '"';
        }

        public override char LastWrapChar()
        {
            return '"';
        }
        
        public override string GenerateValueTemplate(string name, DataType type, int index)
        {
            if (type.BaseType == Config.BaseType.XML)
                return "@" + name + "::xml";
            else
                return "@" + name;
        }

        /// <summary>
        /// ConnectionTimeout feeds Timeout and TXTimeout feeds CommandTimeout. With Host db1, Port
        /// 5432 and DBName plant the string starts Server=db1; Port=5432; Database=plant; and ends
        /// with the extras text, which has to follow the same key=value; form to parse.
        /// </summary>
        public string GetConnectionString()
        {
            return String.Format(
                "Server={0}; Port={1}; Database={2}; User Id={3}; Password={4}; Timeout={5}; CommandTimeout={6}; MaxPoolSize={7}; {8}",
                 this.Host,
                 this.Port,
                 this.DBName,
                 this.Username,
                 this.Password,
                 this.ConnectionTimeout,
                 this.TXTimeout,
			     SystemLimits.Instance.PostgreSqlMaxPoolSize,
                 this.connectionStringExtras);
        }

        /// <summary>
        /// Opening a connection is the whole test. Any failure, including one while building the
        /// string, is caught and returned as text rather than thrown.
        /// </summary>
        public override string ValidateConnection()
        {
            try
            {
                using (var conn = new NpgsqlConnection(this.GetConnectionString()))
                {
                    conn.Open();
                    return "The connection is valid";
                }
            }
            catch (Exception ex)
            {
                return "Connection error: " + ex.Message;
            }
        }

        /// <summary>
        /// Collects schemas that own tables or views and schemas that own routines. The Set drops
        /// names found by both queries before they are copied into the returned list. The catalog
        /// filter uses the dbName field.
        /// </summary>
        public override IList<String> GetDBSchemas(string dbName)
        {
            Set<String> schemas = new Set<String>();
            using (var conn = new NpgsqlConnection(this.GetConnectionString()))
            {
                conn.Open();
                using (var command = new NpgsqlCommand("SELECT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_CATALOG = @catalog", conn))
                {
                    command.Parameters.AddWithValue("catalog", this.dbName ?? string.Empty);
                    using (NpgsqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            schemas.Add((string)dataReader[0]);
                        }
                    }
                }
                // The first reader is disposed before this command runs, since both commands share
                // one connection.
                using (var command = new NpgsqlCommand("SELECT ROUTINE_SCHEMA FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_CATALOG = @catalog", conn))
                {
                    command.Parameters.AddWithValue("catalog", this.dbName ?? string.Empty);
                    using (NpgsqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            schemas.Add((string)dataReader[0]);
                        }
                    }
                }
            }
            List<string> retv = new List<string>();
            foreach (string schema in schemas)
            {
                retv.Add(schema);
            }
            return retv;
        }
   
        /// <summary>
        /// Runs one query per requested schema on a single connection, passing each schema name as
        /// given.
        /// </summary>
        public override IList<DBTableInfo> GetTables(IList<string> schemas)
        {
            using (var conn = new NpgsqlConnection(this.GetConnectionString()))
            {
                conn.Open();
                List<DBTableInfo> retv = new List<DBTableInfo>();
                foreach (var schema in schemas) {
                    using (var command = new NpgsqlCommand("SELECT TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA=@schema AND TABLE_CATALOG = @catalog", conn))
                    {
                        command.Parameters.AddWithValue("schema", schema ?? string.Empty);
                        command.Parameters.AddWithValue("catalog", this.dbName ?? string.Empty);
                        using (NpgsqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                string type;
                                // information_schema reports VIEW for views. Every other table
                                // type, such as BASE TABLE, is recorded as TABLE.
                                if (dataReader[1].ToString() == "VIEW")
                                    type = "VIEW";
                                else
                                    type = "TABLE";
                                // Tables carry no return type or specific name, so both are empty
                                // strings.
                                retv.Add(new DBTableInfo(schema, dataReader[0].ToString(), type, "", ""));
                            }
                        }
                    }
                }
                return retv;
            }
        }

        /// <summary>
        /// Lists functions and procedures per schema. It keeps SPECIFIC_NAME, which
        /// GetPrototypeSchema later uses to find the parameters of one overload.
        /// </summary>
        public override IList<DBTableInfo> GetRoutines(IList<string> schemas)
        {
            using (var conn = new NpgsqlConnection(this.GetConnectionString()))
            {
                conn.Open();
                List<DBTableInfo> retv = new List<DBTableInfo>();
                foreach (var schema in schemas)
                {
                    using (var command = new NpgsqlCommand("SELECT ROUTINE_NAME,ROUTINE_TYPE,DATA_TYPE,SPECIFIC_NAME FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA=@schema AND ROUTINE_CATALOG = @catalog", conn))
                    {
                        command.Parameters.AddWithValue("schema", schema ?? string.Empty);
                        command.Parameters.AddWithValue("catalog", this.dbName ?? string.Empty);
                        using (NpgsqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                string type;
                                string returnType;
                                // Functions keep the reported DATA_TYPE as their return type.
                                // Anything else is treated as a procedure returning integer, which
                                // GetPrototypeSchema turns into an INT32 RETURN entry.
                                if (dataReader[1].ToString() == "FUNCTION")
                                {
                                    type = "FUNCTION";
                                    returnType = dataReader[2].ToString();
                                }
                                else
                                {
                                    type = "PROCEDURE";
                                    returnType = "integer";
                                }

                                var tableInfo = new DBTableInfo(
                                    schema, 
                                    dataReader[0].ToString(), 
                                    type, 
                                    returnType, 
                                    dataReader[3].ToString());
                                retv.Add(tableInfo);
                            }
                        }
                    }
                }
                return retv;
            }
        }

        /// <summary>
        /// Builds one column entry per row of information_schema.columns. The schema name is
        /// unwrapped first so that a quoted stored name matches the view's plain values.
        /// </summary>
        public override UITableSchema GetTableSchema(DBTableInfo tableInfo)
        {
            using (var conn = new NpgsqlConnection(this.GetConnectionString()))
            {
                conn.Open();
                UITableSchema result = new UITableSchema();
                result.Name = tableInfo.FullName;
                result.TableType = tableInfo.Type;
                result.SchemaName = tableInfo.SchemaName;
                result.ObjectName = tableInfo.ObjectName;

                string sql = "SELECT COLUMN_NAME,DATA_TYPE,IS_NULLABLE,CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE " +
                    "TABLE_NAME=@tableName AND TABLE_SCHEMA=@schemaName AND TABLE_CATALOG = @catalog";
                using (NpgsqlCommand command = new NpgsqlCommand(sql, conn))
                {
                    command.Parameters.AddWithValue("tableName", tableInfo.ObjectName ?? string.Empty);
                    command.Parameters.AddWithValue("schemaName", this.UnwrapName(tableInfo.SchemaName) ?? string.Empty);
                    command.Parameters.AddWithValue("catalog", this.dbName ?? string.Empty);
                    using (NpgsqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string name = dataReader[0].ToString();
                            name = name.Trim();
                            UIColumnSchema child = result.CreateChild(name) as UIColumnSchema;

                            DataType type = null;
                            // A nullability value the helper reads as no marks the column as
                            // required; anything else marks it optional.
                            if (BooleanUtility.ConvertYesNo(dataReader[2].ToString(), true) == false)
                            {
                                child.Required = "Yes";
                            }
                            else
                            {
                                child.Required = "No";
                            }

                            string typeStr = dataReader[1].ToString();
                            child.CharMaxLength = dataReader[3].ToString();
                            // A length is shown only when present, not -1 and not a text type. For
                            // example, character varying with length 40 displays as character
                            // varying(40), while text shows bare.
                            if (!(string.IsNullOrEmpty(child.CharMaxLength)) &&
                                child.CharMaxLength.CompareTo("-1") != 0 &&
                                typeStr.CompareTo("ntext") != 0 &&
                                typeStr.CompareTo("text") != 0)
                            {
                                child.DisplayType = typeStr + "(" + child.CharMaxLength.ToString() + ")";
                            }
                            else
                            {
                                child.DisplayType = typeStr;
                            }

                            bool incompatible = false;
                            // A column name containing a space is flagged incompatible whatever
                            // its type.
                            if (name.IndexOf(' ') != -1)
                                incompatible = true;
                            
                            // Matching is case-insensitive. The serial kinds map to unsigned
                            // types, and any name not listed, such as timestamp with time zone,
                            // falls to default and is flagged incompatible.
                            switch(typeStr.ToLower())
                            {
                                case "boolean":
                                    type = DataType.BOOL;
                                    break;
                        	    case "bigint":
                                    type = DataType.INT64;
                                    break;
                                case "bigserial":
                                    type = DataType.UINT64;
                                    break;
                                case "integer":
                                    type = DataType.INT32;
                                    break;
                                case "serial":
                                    type = DataType.UINT32;
                                    break;
                                case "smallint":
                                    type = DataType.INT16;
                                    break;
                                case "smallserial":
                                    type = DataType.UINT16;
                                    break;
                                case "double precision":
                                    type = DataType.FLOAT64;
                                    break;
                                case "decimal":
                                case "numeric":
                                    type = DataType.DECIMAL;
                                    break;
                                case "real":
                                    type = DataType.FLOAT32;
                                    break;
                                case "varchar":
                                case "character":
                                case "char":
                                case "text":
                                case "character varying":
                                    type = DataType.STRING;
                                    break;
                                case "timestamp":
                                case "timestamp without time zone":
                                    type = DataType.DATETIME;
                                    break;
                                case "bytea":
                                    type = DataType.BLOB;
                                    break;
                                case "refcursor":
                                    type = DataType.REFCURSOR;
                                    break;
                                case "xml":
                                    type = new DataType(Config.BaseType.XML);
                                    break;
                                default:
                                    incompatible = true;
                                    break;
                            }

                            child.IncompatibleType = incompatible;

                            // Incompatible columns stay in the schema but carry no data entry.
                            if (incompatible)
                                child.Data = null;
                            else
                                child.Data = new DBSchemaEntry(child.Name, type);
                            
                            result.AddChild(child);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Turns a routine's rows in information_schema.parameters into prototype entries. When a
        /// specific name exists the prototype is keyed by it, so overloaded routines with the same
        /// name stay apart.
        /// </summary>
        public override UIPrototypeSchema GetPrototypeSchema(DBTableInfo info)
        {
            using (var conn = new NpgsqlConnection(this.GetConnectionString()))
            {
                conn.Open();

                UIPrototypeSchema result;
                
                if (string.IsNullOrEmpty(info.SpecificName))
                    result = new UIPrototypeSchema(this.Project, info.FullName, info.FullName, info.Type);
                else
                    result = new UIPrototypeSchema(this.Project, info.FullSpecificName, info.FullName, info.Type);
                result.SchemaName = info.SchemaName;
                result.ObjectName = info.ObjectName;

                string sql = "SELECT PARAMETER_NAME,DATA_TYPE,IS_RESULT,PARAMETER_MODE,CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.PARAMETERS WHERE " +
                    "SPECIFIC_NAME=@specificName AND SPECIFIC_SCHEMA=@schemaName AND SPECIFIC_CATALOG = @catalog";
                int paramCount = 0;
                using (NpgsqlCommand command = new NpgsqlCommand(sql, conn))
                {
                    command.Parameters.AddWithValue("specificName", info.SpecificName ?? string.Empty);
                    command.Parameters.AddWithValue("schemaName", this.UnwrapName(info.SchemaName) ?? string.Empty);
                    command.Parameters.AddWithValue("catalog", this.dbName ?? string.Empty);
                    using (NpgsqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string name = dataReader[0].ToString();
                            ParameterDirection direction;
                            // Rows flagged as the result get ReturnValue and the name RETURN but
                            // are not added, because all adding happens in the else branch. The
                            // return entry comes from info.DataType after the loop.
                            if (BooleanUtility.ConvertYesNo(dataReader[2].ToString(), true) == true)
                            {
                                direction = ParameterDirection.ReturnValue;
                                name = "RETURN";
                            }
                            else
                            {
                                // Modes other than IN, OUT and INOUT, such as VARIADIC, skip the
                                // row through continue without counting it.
                                switch (dataReader[3].ToString().ToUpper())
                                {
                                    case "IN":
                                        direction = ParameterDirection.Input;
                                        break;
                                    case "OUT":
                                        direction = ParameterDirection.Output;
                                        break;
                                    case "INOUT":
                                        direction = ParameterDirection.InputOutput;
                                        break;
                                    default:
                                        continue;
                                }

                                string typeStr = dataReader[1].ToString();
                                // The type name goes through NpgsqlDbType so the entry keeps both
                                // the provider type and the model type.
                                NpgsqlDbType npgsqlDBType = StringToDbType(typeStr);
                                DataType type = NpgsqlDbTypeToDataType(npgsqlDBType);
                                if (type.BaseType == Config.BaseType.INCOMPATIBLE_TYPE)
                                {
                                    // paramCount counts only added parameters, so the number shown
                                    // is the 1-based position among those.
                                    throw new Exception("Unsupported param type: schema name = " + result.SchemaName + "; stored " + result.ProcType + " name = " + result.ObjectName + "; param #" + (paramCount + 1).ToString() + "; name = " + name + "; type = '" + typeStr + "'");
                                }
                                PostgreSqlStoredProcSchemaEntry schemaEntry = new PostgreSqlStoredProcSchemaEntry(name, type, npgsqlDBType, direction);
                                // Only parameters with a reported length get a Size.
                                if (!(dataReader[4] is System.DBNull))
                                {
                                     schemaEntry.Size = (int)dataReader.GetInt32(4);
                                }

                                result.AddChildUnsorted(new UIPrototypeSchemaEntry(schemaEntry));
                                paramCount++;
                            }
                        }

                        //Is this a function? Add return type
                        if (!string.IsNullOrEmpty(info.DataType) &&
                            !string.Equals(info.DataType, "void", StringComparison.OrdinalIgnoreCase))
                        {
                            // info.DataType comes from GetRoutines: a function's declared return
                            // type, or integer for a procedure. A void function adds no RETURN
                            // entry.
                            NpgsqlDbType npgsqlDBType = StringToDbType(info.DataType);
                            DataType type = NpgsqlDbTypeToDataType(npgsqlDBType);
                            if (type.BaseType == Config.BaseType.INCOMPATIBLE_TYPE)
                            {
                                throw new Exception("Unsupported return type: schema name = " + result.SchemaName + "; stored " + result.ProcType + " name = " + result.ObjectName + "; type = '" + info.DataType + "'");
                            }
                            PostgreSqlStoredProcSchemaEntry schemaEntry = new PostgreSqlStoredProcSchemaEntry("RETURN", type, npgsqlDBType, ParameterDirection.ReturnValue);
                            result.AddChildUnsorted(new UIPrototypeSchemaEntry(schemaEntry));
                        }

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Lower-cases the name before matching. Both record and user-defined map to Refcursor, and
        /// any unlisted name gives Unknown, which the next method turns into INCOMPATIBLE_TYPE.
        /// </summary>
        public static NpgsqlDbType StringToDbType(string type)
        {
            switch (type.ToLower())
            {
                case "boolean":
                    return NpgsqlDbType.Boolean;
                case "bigint":
                    return NpgsqlDbType.Bigint;
                case "bytea":
                    return NpgsqlDbType.Bytea;
                case "character":
                case "char":
                    return NpgsqlDbType.Char;
                case "decimal":
                case "numeric":
                    return NpgsqlDbType.Numeric;
                case "record":
                case "user-defined":
                    return NpgsqlDbType.Refcursor;
                case "int":
                case "integer":
                    return NpgsqlDbType.Integer;
                case "real":
                    return NpgsqlDbType.Real;
                case "double precision":
                    return NpgsqlDbType.Double;
                case "smallint":
                    return NpgsqlDbType.Smallint;
                case "text":
                    return NpgsqlDbType.Text;
                case "timestamp":
                case "timestamp without time zone":
                    return NpgsqlDbType.Timestamp;
                case "varchar":
                case "character varying":
                    return NpgsqlDbType.Varchar;
                case "xml":
                    return NpgsqlDbType.Xml;
                case "json":
                    return NpgsqlDbType.Json;
            }
            return NpgsqlDbType.Unknown;
        }

        /// <summary>
        /// Json, Xml and Unknown have no case here and return INCOMPATIBLE_TYPE. An xml or json
        /// routine parameter therefore makes GetPrototypeSchema throw, while GetTableSchema accepts
        /// an xml column.
        /// </summary>
        public static DataType NpgsqlDbTypeToDataType(NpgsqlDbType npgsqlDBType)
        {
            switch (npgsqlDBType)
            {
                case NpgsqlDbType.Boolean:
                    return DataType.BOOL;
                case NpgsqlDbType.Bigint:
                    return DataType.INT64;
                case NpgsqlDbType.Integer:
                    return DataType.INT32;
                case NpgsqlDbType.Smallint:
                    return DataType.INT16;
                case NpgsqlDbType.Real:
                    return DataType.FLOAT32;
                case NpgsqlDbType.Double:
                    return DataType.FLOAT64;
                case NpgsqlDbType.Char:
                case NpgsqlDbType.Text:
                case NpgsqlDbType.Varchar:
                    return DataType.STRING;
                case NpgsqlDbType.Timestamp:
                    return DataType.DATETIME;
                case NpgsqlDbType.Bytea:
                    return DataType.BLOB;
                case NpgsqlDbType.Numeric:
                    return DataType.DECIMAL;
                case NpgsqlDbType.Refcursor:
                    return DataType.REFCURSOR;
            }
            return new DataType(Config.BaseType.INCOMPATIBLE_TYPE, "");
        }

    }
}
