using System;
using System.Text;
using System.Data;
using Config = SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.UISchemas;
using IBM.Data.DB2;
using SELLELIN.Tools;
using BooleanUtility = SELLELIN.valreNo.EditModel.EvriRoUtils.BooleanUtility;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// An adapter for IBM's DB2 database.  This class connects and interacts with an instance of DB2 that
    /// was licensed and installed by a third party.  This software does NOT contain IBM's DB2 middleware
    /// libraries.  You must obtain those, and install them in order to use this adapter.
    /// </summary>
    public class DB2Adapter : DbAdapter
    {
        /// <summary>
        /// The name of the database.
        /// </summary>
        string dbName;

        /// <summary>
        /// Additional connecting options.
        /// </summary>
        string options;

        /// <summary>
        /// The connection string to communicate with the DB2 database.
        /// </summary>
        string connectStr;


        /// <summary>
        /// Returns the adapter type identifier.
        /// </summary>
        /// <returns>The adapter's type.</returns>
        public override string Type()
        {
            return "DB2Adapter";
        }


        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        public string DBName
        {
            set
            {
                dbName = value;
            }
            get
            {
                return dbName;
            }
        }


        /// <summary>
        /// Gets or sets the options string.
        /// </summary>
        public string Options
        {
            set
            {
                options = value;
            }
            get
            {
                return options;
            }
        }

        /// <summary>
        /// Gets or sets the short name of the Connect String.
        /// </summary>
        public string ConnectStr
        {
            set
            {
                connectStr = value;
            }
            get
            {
                return connectStr;
            }
        }


        /// <summary>
        /// The constructor for creating a new UI-based DB2 adapter.
        /// </summary>
        /// <param name="project">The project this belongs to.</param>
        public DB2Adapter(Project project)
            : base(project)
        {
        }


        /// <summary>
        /// The constructor for creating a new UI-based DB2 adapter with the
        /// specified name.
        /// </summary>
        /// <param name="project">The project this belongs to.</param>
        /// <param name="name">The name of the adapter.</param>
        public DB2Adapter(Project project, string name)
            : base(project, name)
        {
        }


        /// <summary>
        /// Loading constructor.
        /// </summary>
        /// <param name="project">The project containing. this block.</param>
        /// <param name="factory">The factory that is responsible for instantiating this type.</param>
        /// <param name="elem">The XmlElement containing. the data.</param>
        /// <exception cref="Exception">One of the adapter attributes was invalid.</exception>
        public DB2Adapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            // GetAttribute returns an empty string, not null, when the attribute is absent, so the
            // length check below also catches a missing DBName.
            dbName = elem.GetAttribute("DBName");

            if (dbName.Length == 0)
            {
                throw (new Exception("DBName is required"));
            }

            // Options may be absent and is then stored as an empty string; GetConnectionString
            // treats that the same as null.
            options = elem.GetAttribute("Options");
        }


        /// <summary>
        /// Exports this adapter. This saves the adapter to the specified output xml document.
        /// </summary>
        /// <param name="doc">The XmlDocument to save this adapter to.</param>
        /// <returns>The constructed XmlElement.</returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement Node = base.Export(doc);

            Node.SetAttribute("Type", Type());
            Node.SetAttribute("DBName", dbName);
            // Options is written even when empty, so a saved and reloaded adapter round-trips to
            // the same value.
            Node.SetAttribute("Options", options);
            return Node;
        }


        /// <summary>
        /// Copies the settings of the given adapter into this adapter.
        /// </summary>
        /// <param name="adapter">The adapter to copy settings from.</param>
        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);

            // The cast throws InvalidCastException if the source is not a DB2Adapter; callers must
            // only copy between DB2 adapters.
            DB2Adapter myAdapter = (DB2Adapter)adapter;

            dbName = myAdapter.dbName;
            options = myAdapter.options;
        }
        /// <summary>
        /// Wraps the name in quotes.
        /// </summary>
        /// <param name="name"> The name text to wrap.</param>
        /// <returns>A string containing. the name text wrapped in quotes.</returns>
        public override string WrapName(string name)
        {
            // Embedded double quotes in name are not escaped, so a name that already contains a
            // quote gives an invalid identifier.
            return "\"" + name + "\"";
        }

        /// <summary>
        ///  Returns a boolean value indicating. if the name is wrapped.
        /// </summary>
        /// <returns>True.</returns>
        public override bool IsNameWrapped()
        {
            return true;
        }

        /// <summary>
        /// Returns the character wrapping in the first and last letters.
        /// </summary>
        /// <returns>The character '\"'.</returns>
        public override char FirstWrapChar()
        {
            return '\"';
        }


        /// <summary>
        /// Returns the character wrapping in the first and last letters.
        /// </summary>
        /// <returns>The character '\"'.</returns>
        public override char LastWrapChar()
        {
            return '\"';
        }


        /// <summary>
        /// Returns the ConnectionString reported by the DB2Connection class.
        /// </summary>
        /// <returns>The connection string.</returns>
        public string GetConnectionString()
        {
            // Placeholders {0} to {5} are filled by string.Format at the end; this template and
            // the argument order there must change together.
            string str = "Server={0}:{1}; Database={2}; UID={3}; PWD={4}; Max Pool Size={5};";

            // With no options the cached connectStr is reset to the bare template, so options left
            // from an earlier call do not linger.
            if (string.IsNullOrEmpty(options))
            {
                connectStr = str;
            }
            else
            {
                // This normalises the stored options field itself, not a copy, so each call leaves
                // Options trimmed of whitespace and outer semicolons.
                options = options.Trim();
                char[] delimiter = { ';' };

                // Outer semicolons are stripped so the appended text never produces ";;" next to
                // the separator and closing semicolon added below.
                options = options.TrimStart(delimiter);
                options = options.TrimEnd(delimiter);

                // Example: options " Security=SSL; " becomes "Security=SSL", giving "...Max Pool
                // Size={5}; Security=SSL;".
                connectStr = str + " " + options + ";";
            }

            // Options is run through string.Format too, so a literal brace in it must be doubled
            // or Format throws FormatException.
            return string.Format(connectStr, Host, Port, DBName, Username, Password, SystemLimits.Instance.DB2MaxPoolSize);
        }

        /// <summary>
        /// Returns the private connection string.
        /// </summary>
        /// <returns>The private version of the given connection string.</returns>
        string PrivateConnectionString(string connectionString)
        {
            // Masks every segment holding a password key so connection strings can be shown to the
            // user.
            string str = connectionString;

            // The match is case-sensitive, so "pwd=" or "password=" in lower case is shown
            // unmasked.
            if (str.Contains("Password=") || str.Contains("PWD="))
            {
                char[] delimiter = { ';' };
                string[] args = new string[64];

                args = str.Split(delimiter);

                foreach (string s in args)
                {
                    if (s.Contains("Password=") || s.Contains("PWD="))
                    {
                        // Replace swaps every occurrence of the whole segment; a leading space is
                        // kept so the masked text still reads after the preceding semicolon.
                        str = str.Replace(s, " Password=********");
                    }
                }
            }
            return str;
        }


        /// <summary>
        /// This validates the connection to the database.  If the database is invalid, then
        /// an error message is returned.  This should be used to give a reason why the database
        /// could not be validated.
        /// </summary>
        /// <returns>null if valid, error message if invalid.</returns>
        public override string ValidateConnection()
        {
            // The outer catch covers failures before any connection exists, such as building the
            // string or constructing DB2Connection; the inner catches cover Open.
            try
            {
                string connectionString = GetConnectionString();

                using (DB2Connection db2conn = new DB2Connection(connectionString))
                {
                    try
                    {
                        // Only Open is attempted; no query is run, so success shows the server
                        // accepted the login, not that any object is readable.
                        db2conn.Open();

                        StringBuilder sb = new StringBuilder("The connection is valid.");

                        // Both the string sent and the one the driver reports are masked, since
                        // the reported form may reword or reorder the keys.
                        sb.Append("\n\nConnectionStringUsed: " + PrivateConnectionString(connectionString) +
                            "\nConnectionStringReported: " + PrivateConnectionString(db2conn.ConnectionString) +
                            "\nServerType: " + db2conn.ServerType +
                            "\nServerVersion: " + db2conn.ServerVersion +
                            "\nDatabase: " + db2conn.Database);

                        return sb.ToString();
                    }
                    catch (DB2Exception exc)
                    {
                        return "DB2 connection failed with DB2 Exception: " + exc.Message +
                            "\nCode: " + exc.ErrorCode +
                            "\n\nConnectionStringUsed: " + PrivateConnectionString(connectionString) +
                            "\n\nPlease make sure that all connection details are correct (i.e., host, port, database, username, password, etc.).";
                    }
                    catch (Exception exc)
                    {
                        return "DB2 connection failed with Exception: " + exc.Message + "\n\nConnectionStringUsed: " + PrivateConnectionString(connectionString) + "\n\nPlease make sure that all connection details are correct (i.e., host, port, database, username, password, etc.).";
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are returned as text rather than thrown because the caller shows the
                // result to the user.
                return "DB2 connection failed. Connection string builder or allocation exception: " + exc.Message;
            }
        }


        /// <summary>
        /// Gets a list of DB2 schemas.
        /// </summary>
        /// <param name="dbName">This is ignored because the DB2 connection string creation already filters by
        /// a database name.</param>
        /// <returns>A list of DB2 schemas.</returns>
        public override IList<string> GetDBSchemas(string dbName)
        {
            // A set is used so a schema name returned twice is listed only once.
            Set<string> found = new Set<string>();

            using (DB2Connection conn = new DB2Connection(GetConnectionString()))
            {
                conn.Open();
                using (DB2Command select = new DB2Command("select schemaname from syscat.schemata", conn))
                {
                    using (DB2DataReader rdr = select.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The direct string cast throws if a row holds DBNull.
                            found.Add((string)rdr[0]);
                        }
                    }
                }

                List<string> retValue = new List<string>();

                // The list follows the set's enumeration order, which need not match the query's
                // row order.
                foreach (string item in found)
                {
                    retValue.Add(item);
                }
                return retValue;
            }
        }


        /// <summary>
        /// Returns a list of DB2 tables in the selected schemas.
        /// </summary>
        /// <param name="schemas">The list of schemas to get tables from.</param>
        /// <returns>The list of DB2 tables.</returns>
        public override IList<DBTableInfo> GetTables(IList<string> schemas)
        {
            using (DB2Connection conn = new DB2Connection(GetConnectionString()))
            {
                conn.Open();
                List<DBTableInfo> retList = new List<DBTableInfo>();

                // One query runs per schema on a single open connection; an empty schema list
                // returns an empty list without querying.
                foreach (string schema in schemas)
                {
                    using (DB2Command select = new DB2Command("SELECT TABLE_NAME,TABLE_TYPE FROM SYSIBM.TABLES WHERE TABLE_SCHEMA=?", conn))
                    {
                        select.Parameters.Add(new DB2Parameter("schema", schema));

                        using (DB2DataReader rdr = select.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                string type;
                                // Any TABLE_TYPE other than exactly "VIEW" is reported as TABLE,
                                // including aliases and other catalog types.
                                if (rdr[1].ToString() == "VIEW") { type = "VIEW"; } else { type = "TABLE"; }
                                retList.Add(new DBTableInfo(schema, rdr[0].ToString(), type, "", ""));
                            }
                        }
                    }
                }

                return retList;
            }
        }


        /// <summary>
        /// Returns a list of DB2 routines (stored procs) in the selected schemas.
        /// </summary>
        /// <param name="schemas">The list of schemas to get routines from.</param>
        /// <returns>The list of DB2 routines.</returns>
        public override IList<DBTableInfo> GetRoutines(IList<string> schemas)
        {
            using (DB2Connection conn = new DB2Connection(GetConnectionString()))
            {
                conn.Open();
                List<DBTableInfo> retList = new List<DBTableInfo>();

                foreach (string schema in schemas)
                {
                    using (DB2Command select =
                        new DB2Command("SELECT ROUTINE_NAME,ROUTINE_TYPE,DATA_TYPE FROM SYSIBM.ROUTINES WHERE ROUTINE_SCHEMA=?", conn))
                    {
                        select.Parameters.Add(new DB2Parameter("schema", schema));

                        using (DB2DataReader rdr = select.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // ROUTINE_TYPE and DATA_TYPE are kept as given; GetPrototypeSchema
                                // later reads DataType to decide whether to add a RETURN entry.
                                DBTableInfo info = new DBTableInfo(schema, rdr[0].ToString(), rdr[1].ToString(), rdr[2].ToString(), "");
                                retList.Add(info);
                            }
                        }
                    }
                }

                return retList;
            }
        }


        /// <summary>
        /// Gets a table schema, given the table's information.
        /// </summary>
        /// <param name="tableInfo">The information of the table.</param>
        /// <returns>The corresponding table schema.</returns>
        public override UITableSchema GetTableSchema(DBTableInfo tableInfo)
        {
            using (DB2Connection conn = new DB2Connection(GetConnectionString()))
            {
                conn.Open();
                UITableSchema schema = new UITableSchema();
                schema.Name = tableInfo.FullName;
                schema.TableType = tableInfo.Type;
                schema.SchemaName = tableInfo.SchemaName;
                schema.ObjectName = tableInfo.ObjectName;


                using (DB2Command select = new DB2Command(
                    "SELECT COLUMN_NAME,DATA_TYPE,IS_NULLABLE,CHARACTER_MAXIMUM_LENGTH FROM SYSIBM.COLUMNS WHERE TABLE_NAME=? AND TABLE_SCHEMA=?",
                    conn))
                {
                    select.Parameters.Add(new DB2Parameter("tableName", tableInfo.ObjectName));
                    select.Parameters.Add(new DB2Parameter("tableSchema", tableInfo.SchemaName));

                    using (DB2DataReader rdr = select.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Names are trimmed because catalog values can carry padding from
                            // fixed-length CHAR columns.
                            string name = rdr[0].ToString();                // The column name

                            name = name.Trim();

                            UIColumnSchema colSchema = schema.CreateChild(name) as UIColumnSchema;

                            DataType type = null;

                            // The second argument is the default used when the flag cannot be
                            // read, so an unreadable flag counts as nullable and Required becomes
                            // "No".
                            if (BooleanUtility.ConvertYesNo(rdr[2].ToString(), true) == false)
                            {
                                colSchema.Required = "Yes";
                            }
                            else
                                colSchema.Required = "No";

                            string typeName = rdr[1].ToString().ToUpper();         // The type name

                            typeName = typeName.Trim();



                            // This is for the case where the table contains columns with varchar(x) types etc
                            colSchema.CharMaxLength = rdr[3].ToString(); // The chracter max length (if given)                                



                            // "-1" and empty are treated as no length, so only real lengths are
                            // shown; example: VARCHAR with 40 shows as "VARCHAR(40)".
                            if (!string.IsNullOrEmpty(colSchema.CharMaxLength) && colSchema.CharMaxLength != "-1")
                            {
                                if (typeName == "CHAR" || typeName == "CHARACTER"
                                    || typeName == "VARCHAR" || typeName == "CHARACTER VARYING" || typeName == "CHAR VARYING"
                                    || typeName == "GRAPHIC" || typeName == "VARGRAPHIC"
                                    || typeName == "BLOB" || typeName == "CLOB"
                                    || typeName == "DBCLOB")
                                {
                                    colSchema.DisplayType = typeName + "(" + colSchema.CharMaxLength.ToString() + ")";
                                }
                                else
                                    colSchema.DisplayType = typeName;
                            }
                            else
                                colSchema.DisplayType = typeName;

                            // TypeNameToDataType never throws; unknown names map to
                            // INCOMPATIBLE_TYPE, unlike TypeNameToDB2Type.
                            type = TypeNameToDataType(typeName);

                            colSchema.IncompatibleType = (type.BaseType == Config.BaseType.INCOMPATIBLE_TYPE);

                            // Column names containing a space are also marked incompatible, even
                            // when the type maps cleanly.
                            if (name.IndexOf(' ') != -1)
                                colSchema.IncompatibleType = true;

                            // Incompatible columns get no data entry but are still added so they
                            // still show in the schema tree.
                            if (colSchema.IncompatibleType == true)
                                colSchema.Data = null;
                            else
                                colSchema.Data = new DBSchemaEntry(colSchema.Name, type);

                            schema.AddChild(colSchema);
                        }
                    }
                }

                return schema;
            }
        }


        /// <summary>
        /// Returns a prototype schema from the given routine information.
        /// </summary>
        /// <param name="info">The information of the routine to get the schema from.</param>
        /// <returns>The new prototype schema.</returns>
        public override UIPrototypeSchema GetPrototypeSchema(DBTableInfo info)
        {
            using (DB2Connection conn = new DB2Connection(GetConnectionString()))
            {
                conn.Open();
                UIPrototypeSchema schema =
                    new UIPrototypeSchema(this.Project, info.FullName, info.FullName, "");
                schema.SchemaName = info.SchemaName;
                schema.ObjectName = info.ObjectName;

                using (DB2Command select = new DB2Command(
                    "SELECT PARMNAME,TYPENAME,PARM_MODE,LENGTH FROM SYSIBM.SYSPROCPARMS WHERE PROCNAME=? AND PROCSCHEMA=?",
                    conn))
                {
                    select.Parameters.Add(new DB2Parameter("specificName", info.ObjectName));
                    select.Parameters.Add(new DB2Parameter("procSchema", info.SchemaName));

                    using (DB2DataReader rdr = select.ExecuteReader())
                    {
                        // index counts only parameters actually added, so skipped rows leave no
                        // gaps in the positions.
                        int index = 0;
                        while (rdr.Read())
                        {
                            // Read the name
                            string name = rdr[0].ToString();

                            // Read the direction
                            ParameterDirection dir;

                            // Rows with any other mode are skipped, which also leaves index
                            // unchanged.
                            switch (rdr[2].ToString().ToUpper())
                            {
                                case "IN":
                                    dir = ParameterDirection.Input;
                                    break;

                                case "OUT":
                                    dir = ParameterDirection.Output;
                                    break;

                                case "INOUT":
                                    dir = ParameterDirection.InputOutput;
                                    break;

                                default:
                                    continue;
                            }

                            // Read the type
                            string type = rdr[1].ToString();

                            // TypeNameToDB2Type throws ConfigException for an unknown type name,
                            // aborting the whole prototype build.
                            DB2Type dbType = TypeNameToDB2Type(type);
                            DataType dataType = TypeNameToDataType(type);

                            DB2StoredProcSchemaEntry entry =
                                new DB2StoredProcSchemaEntry(name, dataType, dbType, dir, index++);

                            // LENGTH may be NULL; Size is then left at the entry's default.
                            if (!rdr.IsDBNull(3))
                            {
                                entry.Size = rdr.GetInt32(3);
                            }

                            schema.AddChildUnsorted(new UIPrototypeSchemaEntry((PrototypeSchemaEntry)entry));
                        }

                        // A routine with a declared result type gets a trailing RETURN entry
                        // placed after all parameters by using the current child count as its
                        // index.
                        if (!string.IsNullOrEmpty(info.DataType))
                        {
                            DB2Type dbType = TypeNameToDB2Type(info.DataType);
                            // Maps through DB2Type instead of the name, so a name unknown to
                            // TypeNameToDB2Type throws here instead of being marked incompatible.
                            DataType dataType = DB2TypeToDataType(dbType);
                            DB2StoredProcSchemaEntry entry = new DB2StoredProcSchemaEntry("RETURN", dataType, dbType, ParameterDirection.ReturnValue, schema.GetChildCount());

                            schema.AddChildUnsorted(new UIPrototypeSchemaEntry((PrototypeSchemaEntry)entry));
                        }

                        return schema;
                    }
                }
            }
        }


        /// <summary>
        /// Returns a DataType that is associatd with the given DB2 type name.
        /// </summary>
        /// <param name="type">The DB2 type name.</param>
        /// <returns>The DataType.</returns>
        public static DataType TypeNameToDataType(string type)
        {
            // Matching is case-insensitive; names must otherwise be exact, so a trimmed name
            // without a length suffix such as "(10)" is expected.
            switch (type.ToUpper())
            {
                case "BIGINT":
                    return DataType.INT64;

                case "DOUBLE":
                case "DOUBLE PRECISION":
                    return DataType.FLOAT64;

                case "INT":
                case "INTEGER":
                    return DataType.INT32;

                case "FLOAT":
                case "REAL":
                    return DataType.FLOAT32;

                case "SMALLINT":
                    return DataType.INT16;

                case "TIMESTAMP":
                    return DataType.DATETIME;

                case "CHAR":
                case "CHARACTER":
                case "CHARACTER VARYING":
                case "CLOB":
                case "CHARACTER LARGE OBJECT":
                case "DBCLOB":
                case "DOUBLE CHARACTER LARGE OBJECT":
                case "DOUBLE-BYTE CHARACTER LARGE OBJECT":
                case "VARCHAR":
                    return DataType.STRING;

                case "BINARY":
                case "BLOB":
                case "BINARY LARGE OBJECT":
                case "VARBINARY":
                    return DataType.BLOB;

                case "DEC":
                case "DECIMAL":
                case "NUM":
                case "NUMERIC":
                    return DataType.DECIMAL;

                case "XML":
                    return new DataType(Config.BaseType.XML);


                // None from the following:
                case "DATALINK":
                // These are listed only for clarity; they fall through to the same result as
                // default.
                case "DATE":
                case "DECIMALFLOAT":
                case "GRAPHIC":
                case "LONG VARBINARY":
                case "LONG VARCHAR":
                case "LONG VARGRAPHIC":
                case "REAL370":
                case "ROWID":
                case "TIME":
                case "VARGRAPHIC":
                case "GRAPHIC VARYING":
                default:
                    // Anything unlisted, including names with stray whitespace, maps here; callers
                    // check BaseType rather than catching an exception.
                    return new DataType(Config.BaseType.INCOMPATIBLE_TYPE);
            }
        }


        /// <summary>
        /// Returns a DataType that is associated with the given DB2 type.
        /// </summary>
        /// <param name="dbType">The DB2 type.</param>
        /// <returns>The corresponding DataType.</returns>
        public static DataType DB2TypeToDataType(DB2Type dbType)
        {
            switch (dbType)
            {
                case DB2Type.BigInt:
                    return DataType.INT64;

                case DB2Type.Double:
                    return DataType.FLOAT64;

                case DB2Type.Integer:
                    return DataType.INT32;

                case DB2Type.Float:
                case DB2Type.Real:
                    return DataType.FLOAT32;

                case DB2Type.SmallInt:
                    return DataType.INT16;

                case DB2Type.Timestamp:
                    return DataType.DATETIME;

                case DB2Type.Char:
                case DB2Type.Clob:
                case DB2Type.DbClob:
                case DB2Type.VarChar:
                    return DataType.STRING;

                case DB2Type.Binary:
                case DB2Type.Blob:
                case DB2Type.VarBinary:
                    return DataType.BLOB;

                case DB2Type.Decimal:
                case DB2Type.Numeric:
                    return DataType.DECIMAL;

                case DB2Type.Xml:
                    return new DataType(Config.BaseType.XML);

                // None from the following (and everything else):
                case DB2Type.Datalink:
                case DB2Type.Date:
                case DB2Type.DecimalFloat:
                case DB2Type.Graphic:
                case DB2Type.LongVarBinary:
                case DB2Type.LongVarChar:
                case DB2Type.LongVarGraphic:
                case DB2Type.Real370:
                case DB2Type.RowId:
                case DB2Type.Time:
                case DB2Type.VarGraphic:
                default:
                    return new DataType(Config.BaseType.INCOMPATIBLE_TYPE);
            }
        }


        /// <summary>
        /// Returns a DB2Type that is associated with the given DB2 type name.
        /// </summary>
        /// <param name="type">The DB2 type name.</param>
        /// <returns>The DataType.</returns>
        public static DB2Type TypeNameToDB2Type(string type)
        {
            // Unlike TypeNameToDataType, an unknown name throws here rather than yielding an
            // incompatible type.
            switch (type.ToUpper())
            {
                case "BIGINT":
                    return DB2Type.BigInt;

                case "BINARY":
                    return DB2Type.Binary;

                case "BLOB":
                case "BINARY LARGE OBJECT":
                    return DB2Type.Blob;

                case "CHAR":
                case "CHARACTER":
                    return DB2Type.Char;

                case "CHARACTER LARGE OBJECT":
                    return DB2Type.Clob;

                case "CHARACTER VARYING":
                    return DB2Type.VarChar;

                case "CLOB":
                    return DB2Type.Clob;

                case "DATALINK":
                    return DB2Type.Datalink;

                case "DATE":
                    return DB2Type.Date;

                case "DBCLOB":
                    return DB2Type.DbClob;

                case "DEC":
                case "DECIMAL":
                    return DB2Type.Decimal;

                case "DECIMALFLOAT":
                    return DB2Type.DecimalFloat;

                case "DOUBLE":
                case "DOUBLE PRECISION":
                    return DB2Type.Double;

                case "DOUBLE CHARACTER LARGE OBJECT":
                case "DOUBLE-BYTE CHARACTER LARGE OBJECT":
                    return DB2Type.DbClob;

                case "FLOAT":
                    return DB2Type.Float;

                case "GRAPHIC":
                    return DB2Type.Graphic;

                case "GRAPHIC VARYING":
                    return DB2Type.VarGraphic;

                case "INT":
                case "INTEGER":
                    return DB2Type.Integer;

                case "LONG VARBINARY":
                    return DB2Type.LongVarBinary;

                case "LONG VARCHAR":
                    return DB2Type.LongVarChar;

                case "LONG VARGRAPHIC":
                    return DB2Type.LongVarGraphic;

                case "NUM":
                case "NUMERIC":
                    return DB2Type.Numeric;

                case "REAL":
                    return DB2Type.Real;

                case "REAL370":
                    return DB2Type.Real370;

                case "ROWID":
                    return DB2Type.RowId;

                case "SMALLINT":
                    return DB2Type.SmallInt;

                case "TIME":
                    return DB2Type.Time;

                case "TIMESTAMP":
                    return DB2Type.Timestamp;

                case "VARBINARY":
                    return DB2Type.VarBinary;

                case "VARCHAR":
                    return DB2Type.VarChar;

                case "VARGRAPHIC":
                    return DB2Type.VarGraphic;

                case "XML":
                    return DB2Type.Xml;

                default:
                    throw (new ConfigException("Unknown DB type: " + type));
            }
        }

    }
}
