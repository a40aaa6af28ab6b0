/*
 * Connects the editor to a Microsoft SQL Server database and reads its structure. Beyond the base
 * adapter settings it keeps a database name and extra connection-string text, stores both as XML
 * attributes and builds a connection string from them. Each lookup method opens its own connection
 * and queries INFORMATION_SCHEMA views filtered by that database name. The results become schema
 * lists, table and routine lists, column schemas, or stored-procedure prototypes with typed
 * parameters. Schema names are wrapped in brackets when handed out and unwrapped before being used
 * as query parameters, so the DBTableInfo items from GetTables and GetRoutines can be passed
 * straight to GetTableSchema and GetPrototypeSchema.
 */
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MsSqlAdapter : DbAdapter
    {
        #region Members
        /// <summary>
        /// Catalog name that every INFORMATION_SCHEMA query filters on, through its TABLE_CATALOG,
        /// ROUTINE_CATALOG or SPECIFIC_CATALOG column; the XML constructor rejects an empty value.
        /// </summary>
        private string dbName;
        /// <summary>
        /// Raw text appended after the last semicolon of GetConnectionString, so it should hold
        /// further key=value pairs.
        /// </summary>
        private string connectionStringExtras;
        #endregion

        #region Properties
        /// <summary>
        /// Export writes this string into the element's Type attribute.
        /// </summary>
        public override string Type()
        {
            return "MsSqlAdapter";
        }

        public string DBName
        {
            get { return dbName; }
            set { dbName = value; }
        }

        /// <summary>
        /// Returns the schema name without the surrounding square brackets.
        /// </summary>
        public override string GetSchemaName(UISchema uiSchema)
        {
            // For example, "[dbo]" becomes "dbo", while an unbracketed "dbo" is returned
            // unchanged.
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
        #endregion

        #region Methods
        /// <summary>
        /// Microsoft SqlServer requires an output Recordset parameter.
        /// </summary>
        public override bool NeedsRecordsetParent()
        {
            return true;
        }

        /// <summary>
        /// Microsoft SqlServer requires an output Recordset parameter.
        /// </summary>
        public override StoredProcSchemaEntry CreateRecordsetParent()
        {
            // The output parameter is named "Recordset" and has base type REFCURSOR.
            return new MSSQLStoredProcSchemaEntry("Recordset", new DataType(Config.BaseType.REFCURSOR), System.Data.ParameterDirection.Output);
        }
        #endregion

        #region Constructor
        public MsSqlAdapter(Project project) : base(project) { }
        public MsSqlAdapter(Project project, string name) : base(project, name) { }
        #endregion

        #region Importing and Exporting
        /// <summary>
        /// The base constructor reads the shared adapter settings first; this one then reads the
        /// two SQL Server attributes that Export writes.
        /// </summary>
        public MsSqlAdapter(Project project, IConfigObjectFactory factory, XmlElement elem) : base(project, factory, elem)
        {
            dbName = elem.GetAttribute("DBName");
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so this
            // check rejects both a missing DBName and an empty one.
            if (dbName.Length == 0)
            {
                throw new Exception("DBName is required");
            }
            //Support older (not yet saved) configurations that have no ConnectionStringExtras.
            connectionStringExtras = elem.GetAttribute("ConnectionStringExtras") ?? "";
        }

        /// <summary>
        /// The attribute names written here are the ones the XML constructor reads back, so a saved
        /// adapter loads with the same settings.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            elem.SetAttribute("DBName", dbName);
            elem.SetAttribute("ConnectionStringExtras", connectionStringExtras);
            return elem;
        }
        #endregion

        #region Copy
        /// <summary>
        /// The cast throws InvalidCastException unless the source is an MsSqlAdapter; the base
        /// settings are copied before the two SQL Server fields.
        /// </summary>
        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            MsSqlAdapter adap = (MsSqlAdapter)adapter;
            dbName = adap.dbName;
            connectionStringExtras = adap.connectionStringExtras;
        }
        #endregion

        #region SQLBasedMethods
        /// <summary>
        /// Only the first character is checked. For example, "dbo" becomes "[dbo]", and any name
        /// that already starts with '[' is returned as it is.
        /// </summary>
        public override string WrapName(string name)
        {
            if (name.IndexOf('[') == 0)
            {
                return name;
            }

            return "[" + name + "]";
        }

        /// <summary>
        /// When the name starts with '[', one character is dropped from each end and the last one
        /// is not checked, so "[sales]" gives "sales".
        /// </summary>
        private string UnwrapName(string name)
        {
            if (name.IndexOf('[') == 0)
            {
                return name.Substring(1, name.Length - 2);
            }

            return name;
        }

        /// <summary>
        /// Works with FirstWrapChar and LastWrapChar to describe the bracket pair that WrapName
        /// adds.
        /// </summary>
        public override bool IsNameWrapped()
        {
            return true;
        }

        public override char FirstWrapChar()
        {
            return '[';
        }

        public override char LastWrapChar()
        {
            return ']';
        }

        /// <summary>
        /// MsSQL prepared statements use named parameters.
        /// </summary>
        public override string GenerateValueTemplate(string name, DataType type, int index)
        {
            // Type and index are ignored; a value named "Id" is referenced as "@Id".
            return "@" + name;
        }

        public string GetConnectionString()
        {
            // Host and port are joined by a comma, as SQL Server's Data Source expects, and
            // dbmssocn selects the TCP/IP network library. For example, Host "db1" and Port 1433
            // give "Data Source=db1,1433;". The pool limit comes from SystemLimits.
            return string.Format(@"Data Source={0},{1}; Network Library=dbmssocn; Initial Catalog={2}; User ID={3}; Password={4}; Connection Timeout={5}; Max Pool Size={6};{7}",
                                 Host, Port, DBName, Username, Password, ConnectionTimeout, SystemLimits.Instance.MssqlMaxPoolSize, ConnectionStringExtras);
        }

        /// <summary>
        /// Reports the result as text and does not throw. The SqlConnection is created inside the
        /// try, so a malformed connection string is caught and reported as well as a failed Open.
        /// The using block closes the connection on both paths.
        /// </summary>
        public override string ValidateConnection()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                    return "The connection is valid";
                }
            }
            catch (Exception e)
            {
                return "Connection error: " + e.Message;
            }
        }

        /// <summary>
        /// Gathers the schema names of both tables and routines in the configured catalog
        /// (this.dbName) and returns them as a list.
        /// </summary>
        public override IList<string> GetDBSchemas(string dbName)
        {
            Set<String> allSchemas = new Set<String>();
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();

                // Returns one row per table, so the same schema name can be read many times.
                using (SqlCommand cmd = new SqlCommand("SELECT TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_CATALOG = @catalog", conn))
                {
                    cmd.Parameters.AddWithValue("@catalog", this.dbName ?? "");
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            allSchemas.Add((string)reader[0]);
                        }
                    }
                }
                // Runs on the same connection after the first reader has been disposed; without
                // MARS a SqlConnection allows only one open reader at a time.
                using (SqlCommand cmd = new SqlCommand("SELECT ROUTINE_SCHEMA FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_CATALOG = @catalog", conn))
                {
                    cmd.Parameters.AddWithValue("@catalog", this.dbName ?? "");
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            allSchemas.Add((string)reader[0]);
                        }
                    }
                }
            }

            // Copies the collected names into a List to match the IList return type.
            List<string> schemas = new List<string>();
            foreach (var schema in allSchemas)
            {
                schemas.Add(schema);
            }
            return schemas;
        }

        /// <summary>
        /// Runs one query per requested schema over a single shared connection; an empty schema
        /// list returns an empty list.
        /// </summary>
        public override IList<DBTableInfo> GetTables(IList<string> schemas)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();

                List<DBTableInfo> retList = new List<DBTableInfo>();

                foreach (string schema in schemas)
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA=@schemaName AND TABLE_CATALOG = @catalog", conn))
                    {
                        cmd.Parameters.AddWithValue("@schemaName", schema ?? "");
                        cmd.Parameters.AddWithValue("@catalog", dbName ?? "");
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string type;
                                // TABLE_TYPE is "BASE TABLE" or "VIEW", and every value other than
                                // "VIEW" is reported as "TABLE".
                                if (reader[1].ToString() == "VIEW") type = "VIEW"; else type = "TABLE";
                                // The schema is stored bracketed, so "dbo" becomes "[dbo]";
                                // GetTableSchema unwraps it again before querying.
                                retList.Add(new DBTableInfo(WrapName(schema), reader[0].ToString(), type, "", ""));
                            }
                        }
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// Works like GetTables but reads INFORMATION_SCHEMA.ROUTINES and also records each
        /// routine's return type.
        /// </summary>
        public override IList<DBTableInfo> GetRoutines(IList<string> schemas)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();

                List<DBTableInfo> retList = new List<DBTableInfo>();

                foreach (string schema in schemas)
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT ROUTINE_NAME,ROUTINE_TYPE,DATA_TYPE FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA=@schemaName AND ROUTINE_CATALOG = @catalog", conn))
                    {
                        cmd.Parameters.AddWithValue("@schemaName", schema ?? "");
                        cmd.Parameters.AddWithValue("@catalog", dbName ?? "");
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string type;
                                string dataType;
                                // For a function, DATA_TYPE is the type it returns, and it is
                                // stored for GetPrototypeSchema to turn into the RETURN entry.
                                if (reader[1].ToString() == "FUNCTION")
                                {
                                    type = "FUNCTION";
                                    dataType = reader[2].ToString();
                                }
                                else
                                {
                                    type = "PROCEDURE";
                                    dataType = "int"; //stored procedures return 'int' as a status code
                                }
                                // The dataType stored here is what GetPrototypeSchema reads as
                                // info.DataType.
                                DBTableInfo tableInfo = new DBTableInfo(WrapName(schema), reader[0].ToString(), type, dataType, "");
                                retList.Add(tableInfo);
                            }
                        }
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// Builds a UI table schema from INFORMATION_SCHEMA.COLUMNS with one child for each column
        /// row, recording whether the column is required, its display type, its mapped DataType or
        /// an incompatibility flag.
        /// </summary>
        public override UITableSchema GetTableSchema(DBTableInfo tableInfo)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();

                UITableSchema retSchema = new UITableSchema();
                retSchema.Name = tableInfo.FullName;
                retSchema.TableType = tableInfo.Type;
                retSchema.SchemaName = tableInfo.SchemaName;
                retSchema.ObjectName = tableInfo.ObjectName;

                using (SqlCommand cmd = new SqlCommand(@"SELECT COLUMN_NAME,DATA_TYPE,IS_NULLABLE,CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tableName AND TABLE_SCHEMA=@schemaName AND TABLE_CATALOG = @catalog", conn))
                {
                    cmd.Parameters.AddWithValue("@tableName", tableInfo.ObjectName ?? "");
                    // The DBTableInfo carries the bracketed schema name from GetTables, so the
                    // brackets are removed to match the TABLE_SCHEMA values.
                    cmd.Parameters.AddWithValue("@schemaName", UnwrapName(tableInfo.SchemaName) ?? "");
                    cmd.Parameters.AddWithValue("@catalog", dbName ?? "");
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            String colName = reader[0].ToString();
                            colName = colName.Trim(); // SQL Server seems to pad names with spaces
                            UIColumnSchema colSchema = retSchema.CreateChild(colName) as UIColumnSchema;
                            DataType type = null;
                            bool isIncompatible;

                            // When ConvertYesNo returns false for IS_NULLABLE, the column is
                            // marked required.
                            if (BooleanUtility.ConvertYesNo(reader[2].ToString(),true) == false)
                                colSchema.Required = "Yes";
                            else
                                colSchema.Required = "No";
                            
                            string sqlServerType = reader[1].ToString();
                            // CHARACTER_MAXIMUM_LENGTH is NULL for non-character types, and
                            // DBNull.ToString() gives an empty string; MAX types report -1.
                            colSchema.CharMaxLength = reader[3].ToString(); //empty for numeric
                            // For example, nvarchar with length 50 shows as "nvarchar(50)". Both
                            // nvarchar(max) (length -1) and text or ntext (which report a length)
                            // show the bare type name.
                            if (!string.IsNullOrEmpty(colSchema.CharMaxLength) && colSchema.CharMaxLength != "-1" && sqlServerType != "ntext" && sqlServerType != "text")
                            {
                                colSchema.DisplayType = sqlServerType + "(" + colSchema.CharMaxLength + ")";
                            }
                            else
                            {
                                colSchema.DisplayType = sqlServerType;
                            }

                            isIncompatible = false;
                            // A column name containing a space is flagged incompatible whatever
                            // its type.
                            if (colName.IndexOf(' ') != -1) isIncompatible = true;

                            // The case labels listed just above default behave the same as
                            // default, so types such as money, date and time also end up
                            // incompatible here.
                            switch (sqlServerType.ToLower())
                            {
                                case "bigint": type = DataType.INT64; break;
                                case "int": type = DataType.INT32; break;
                                case "smallint": type = DataType.INT16; break;
                                case "tinyint": type = DataType.UINT8; break;
                                case "float": type = DataType.FLOAT64; break;
                                case "decimal": case "numeric": type = DataType.DECIMAL; break;
                                case "real": type = DataType.FLOAT32; break;
                                case "nvarchar": case "varchar": case "nchar": case "ntext": case "char": case "text": type = DataType.STRING; break;
                                case "xml": type = new DataType(Config.BaseType.XML); break;
                                case "datetime": case "datetime2": case "datetimeoffset": type = DataType.DATETIME; break;
                                case "binary": case "image": case "varbinary": type = DataType.BLOB; break;
                                case "bit": type = DataType.BIT; break;
                                case "smalldatetime": case "hierarchyid": case "sql_variant": case "tableSchema":
                                case "uniqueidentifier": case "smallmoney":
                                default:
                                {
                                    isIncompatible = true;
                                    break;
                                }
                            }

                            // An incompatible column keeps its UI entry but gets no DBSchemaEntry
                            // in Data.
                            colSchema.IncompatibleType = isIncompatible;
                            if (isIncompatible)
                            {
                                colSchema.Data = null;
                            }
                            else
                            {
                                colSchema.Data = new DBSchemaEntry(colSchema.Name, type);
                            }
                            retSchema.AddChild(colSchema);
                        }
                    }
                    return retSchema;
                }
            }
        }

        /// <summary>
        /// Builds a stored-procedure or function prototype from INFORMATION_SCHEMA.PARAMETERS.
        /// Parameters are added with AddChildUnsorted in the order the rows are read, and a RETURN
        /// entry is appended last when the routine info carries a data type.
        /// </summary>
        public override UIPrototypeSchema GetPrototypeSchema(DBTableInfo info)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                UIPrototypeSchema schema = new UIPrototypeSchema(Project, info.FullName, info.FullName, "");
                schema.SchemaName = info.SchemaName;
                schema.ObjectName = info.ObjectName;

                using (SqlCommand cmd = new SqlCommand(@"SELECT PARAMETER_NAME,DATA_TYPE,IS_RESULT,PARAMETER_MODE,CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_NAME=@objectName AND SPECIFIC_SCHEMA=@schemaName AND SPECIFIC_CATALOG = @catalog", conn))
                {
                    cmd.Parameters.AddWithValue("@objectName", info.ObjectName ?? "");
                    cmd.Parameters.AddWithValue("@schemaName", UnwrapName(info.SchemaName) ?? "");
                    cmd.Parameters.AddWithValue("@catalog", dbName ?? "");
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            String name = reader[0].ToString();
                            ParameterDirection direction;

                            // The result row of a function is skipped here because the RETURN
                            // entry is built from info.DataType after the loop.
                            if (BooleanUtility.ConvertYesNo(reader[2].ToString(),true) == true)
                            {
                                //the return value is added from the routine's data type below
                                continue;
                            }
                            else
                            {
                                // Only the modes IN, OUT and INOUT become parameters; a row with
                                // any other mode is skipped.
                                switch (reader[3].ToString().ToUpper())
                                {
                                    case "IN": direction = ParameterDirection.Input; break;
                                    case "OUT": direction = ParameterDirection.Output; break;
                                    case "INOUT": direction = ParameterDirection.InputOutput; break;
                                    default: continue;
                                }
                            }
                            // StringToDbType throws ConfigException for an unknown type name,
                            // which aborts the whole prototype.
                            SqlDbType dBType = StringToDbType(reader[1].ToString());
                            DataType dataType = SqlDbTypeToDataType(dBType);
                            MSSQLStoredProcSchemaEntry param = new MSSQLStoredProcSchemaEntry(name, dataType, dBType, direction);
                            // The length is NULL for non-character types, so Size is set only when
                            // the server reports one.
                            if (reader[4] is DBNull == false)
                            {
                                param.Size = reader.GetInt32(4);
                            }

                            schema.AddChildUnsorted(new UIPrototypeSchemaEntry(param));
                        }
                    }
                }

                //a stored procedure can only have 1 data element. Add it if it exists.
                if (!string.IsNullOrEmpty(info.DataType))
                {
                    // GetRoutines sets "int" for every procedure, so each procedure gets an int
                    // RETURN entry, while a function gets its own DATA_TYPE.
                    SqlDbType dbType = StringToDbType(info.DataType);
                    DataType type = SqlDbTypeToDataType(dbType);
                    MSSQLStoredProcSchemaEntry paramRet = new MSSQLStoredProcSchemaEntry("RETURN", type, dbType, ParameterDirection.ReturnValue);
                    schema.AddChildUnsorted(new UIPrototypeSchemaEntry(paramRet));
                }

                return schema;
            }
        }

        #region Sql type converters
        /// <summary>
        /// Matching ignores case, so "NVarChar" and "nvarchar" both give NVarChar, and "numeric"
        /// and "decimal" both give Decimal. Any name not listed throws ConfigException.
        /// </summary>
        public static SqlDbType StringToDbType(string type)
        {
            switch (type.ToLower())
            {
                case "bigint": return SqlDbType.BigInt;
                case "binary": return SqlDbType.Binary;
                case "bit": return SqlDbType.Bit;
                case "char": return SqlDbType.Char;
                case "date": return SqlDbType.Date;
                case "datetime": return SqlDbType.DateTime;
                case "datetime2": return SqlDbType.DateTime2;
                case "datetimeoffset": return SqlDbType.DateTimeOffset;
                case "decimal": return SqlDbType.Decimal;
                case "float": return SqlDbType.Float;
                case "image": return SqlDbType.Image;
                case "int": return SqlDbType.Int;
                case "money": return SqlDbType.Money;
                case "nchar": return SqlDbType.NChar;
                case "ntext": return SqlDbType.NText;
                case "numeric": return SqlDbType.Decimal;
                case "nvarchar": return SqlDbType.NVarChar;
                case "real": return SqlDbType.Real;
                case "smalldatetime": return SqlDbType.SmallDateTime;
                case "smallint": return SqlDbType.SmallInt;
                case "smallmoney": return SqlDbType.SmallMoney;
                case "text": return SqlDbType.Text;
                case "time": return SqlDbType.Time;
                case "timestamp": return SqlDbType.Timestamp;
                case "tinyint": return SqlDbType.TinyInt;
                case "udt": return SqlDbType.Udt;
                case "uniqueidentifier": return SqlDbType.UniqueIdentifier;
                case "varbinary": return SqlDbType.VarBinary;
                case "varchar": return SqlDbType.VarChar;
                case "variant": return SqlDbType.Variant;
                case "xml": return SqlDbType.Xml;
                default: throw new ConfigException("Unknown DB type: " + type);
            }
        }

        /// <summary>
        /// Money and SmallMoney are widened to FLOAT64. The types listed just above default, and
        /// any other type, become INCOMPATIBLE_TYPE with an empty second argument.
        /// </summary>
        public static DataType SqlDbTypeToDataType(SqlDbType sqlDBType)
        {
            switch (sqlDBType)
            {
                case SqlDbType.BigInt: return DataType.INT64;
                case SqlDbType.Int: return DataType.INT32;
                case SqlDbType.SmallInt: return DataType.INT16;
                case SqlDbType.TinyInt: return DataType.UINT8;
                case SqlDbType.Float: case SqlDbType.Money: case SqlDbType.SmallMoney: return DataType.FLOAT64;
                case SqlDbType.Real: return DataType.FLOAT32;
                case SqlDbType.Char: case SqlDbType.NChar: case SqlDbType.NText: case SqlDbType.NVarChar: case SqlDbType.Text: case SqlDbType.VarChar: return DataType.STRING;
                case SqlDbType.DateTime: case SqlDbType.DateTime2: case SqlDbType.DateTimeOffset: return DataType.DATETIME;
                case SqlDbType.Binary: case SqlDbType.Image: case SqlDbType.VarBinary: return DataType.BLOB;
                case SqlDbType.Decimal: return DataType.DECIMAL;
                case SqlDbType.Bit: return DataType.BIT;
                case SqlDbType.Xml: return new DataType(Config.BaseType.XML);
                case SqlDbType.SmallDateTime: case SqlDbType.Timestamp: case SqlDbType.UniqueIdentifier: case SqlDbType.Udt: case SqlDbType.Variant:
                case SqlDbType.Date: case SqlDbType.Time:
                default: return new DataType(Config.BaseType.INCOMPATIBLE_TYPE, "");
            }
        }
        #endregion
        #endregion
    }
}
