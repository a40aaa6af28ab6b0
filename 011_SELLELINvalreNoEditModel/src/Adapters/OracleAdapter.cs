/*
 * Connects the editing model to an Oracle database through the managed Oracle client. It reads and
 * writes its settings as XML attributes, builds a connection string and browses the data
 * dictionary. GetDBSchemas, GetTables and GetRoutines list owners, tables, views, procedures,
 * functions and package members. GetTableSchema and GetPrototypeSchema then turn one chosen item
 * into a column schema or a parameter prototype. Each browsing method opens its own connection
 * from GetConnectionString and disposes it before returning, so calls share no connection state.
 * Procedure argument types go through StringToDbType and then OracleDbTypeToDataType, while table
 * columns use a separate switch in GetTableSchema.
 */
using log4net;
using Oracle.ManagedDataAccess.Client;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// Database adapter that adds the Oracle service name and an optional raw data source to the
    /// settings kept by DbAdapter.
    /// </summary>
    public class OracleAdapter : DbAdapter
    {
        /// <summary>
        /// Service name placed in the CONNECT_DATA part of the descriptor that GetConnectionString
        /// builds from Host and Port.
        /// </summary>
        private string serviceName;
        /// <summary>
        /// When non-empty, this becomes the whole Data Source value, and Host, Port, ServiceName
        /// and ConnectionTimeout are not used in the connection string.
        /// </summary>
        private string connectionStringExtras;

        /// <summary>
        /// Export writes this string as the Type attribute of the exported element.
        /// </summary>
        public override string Type()
        {
            return "OracleAdapter";
        }

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public string ConnectionStringExtras
        {
            get { return connectionStringExtras; }
            set { connectionStringExtras = value; }
        }

        // constructor
        public OracleAdapter(Project project)
            : base(project)
        {
        }

        /// <summary>
        /// Named variant; the base class handles the name.
        /// </summary>
        public OracleAdapter(Project project, string name)
            : base(project, name)
        {
        }

        // import
        public OracleAdapter(Project project, IConfigObjectFactory factory, XmlElement elem)
            : base(project, factory, elem)
        {
            // ServiceName must be non-empty on import, even though GetConnectionString uses it
            // only when ConnectionStringExtras is empty.
            serviceName = elem.GetAttribute("ServiceName");
            if (serviceName.Length == 0)
                throw new ConfigException("ServiceName is required");
            connectionStringExtras = elem.GetAttribute("ConnectionStringExtras");
            if (connectionStringExtras == null)
                connectionStringExtras = "";
        }

        // export
        public override XmlElement Export(XmlDocument doc)
        {
            // The base element already holds the shared adapter settings; this adds the Oracle
            // attributes that the import constructor reads back.
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            elem.SetAttribute("ServiceName", serviceName);
            elem.SetAttribute("ConnectionStringExtras", connectionStringExtras);
            return elem;
        }

        // Adapter implementation
        public override void CopySettings(Adapter adapter)
        {
            // Base settings are copied first. The cast throws InvalidCastException if the argument
            // is not an OracleAdapter.
            base.CopySettings(adapter);

            OracleAdapter oracleAdapter = (OracleAdapter)adapter;
            serviceName = oracleAdapter.serviceName;
            connectionStringExtras = oracleAdapter.connectionStringExtras;
        }

        /// <summary>
        /// Quoting keeps the exact case, so WrapName("Emp") gives "Emp" in double quotes and refers
        /// to a mixed-case object rather than EMP.
        /// </summary>
        public override string WrapName(string name)
        {
            // Table and column names are case sensitive when using double quotes
               return "\"" + name + "\"";
        }

        /// <summary>
        /// Reports that WrapName always quotes, using the double-quote characters returned by
        /// FirstWrapChar and LastWrapChar.
        /// </summary>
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

        /// <summary>
        /// Only the index is used; name and type are ignored, so index 3 gives ":3".
        /// </summary>
        public override string GenerateValueTemplate(string name, DataType type, int index)
        {
            //Oracle use :1, :2 etc. as parameter placeholders
            return ":" + index.ToString();
        }

        /// <summary>
        /// This function returns a connection string.
        /// </summary>
        /// <returns>Connection string</returns>
        public string GetConnectionString()
        {

            // With extras set, the connection string is User Id, Password, Max Pool Size and then
            // Data Source equal to the extras text, for example a TNS alias or an EZConnect
            // string. No Connection Timeout is added in this branch.
            if (connectionStringExtras.Length > 0)
            {
                return "User Id=" + Username + ";Password=" + Password + ";Max Pool Size=" + SystemLimits.Instance.OracleMaxPoolSize + ";Data Source=" + connectionStringExtras;

            }
            else
            {
                // Builds a full TCP descriptor from Host, Port and ServiceName with a dedicated
                // server. The pool size comes from the process-wide SystemLimits setting.
                return "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=" + Host + ")(PORT=" + Port + ")))" +
                         "(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME=" + ServiceName + ")));" +
                         "User Id=" + Username + ";Password=" + Password + ";" +
                         "Connection Timeout=" + ConnectionTimeout +
                         ";Max Pool Size=" + SystemLimits.Instance.OracleMaxPoolSize + ";";
            }
        }

        /// <summary>
        /// Masks the password before a connection string is shown. The string is split on ';' and
        /// every segment containing "Password=" is replaced throughout by "Password=********". For
        /// example, "User Id=a;Password=xyz;" becomes "User Id=a;Password=********;".
        /// </summary>
        private string PrivateConnectionString(string connectionString)
        {
            string s = connectionString;
            if (s.Contains("Password="))
            {
                char[] delimiters = new char[] { ';' };
                string[] connectionList = s.Split(delimiters);
                foreach (string cns in connectionList)
                {
                    if (cns.Contains("Password="))
                    {
                        s = s.Replace(cns, "Password=********");
                    }

                }
            }
            return s;
        }

        /// <summary>
        /// Reports the result as a message instead of throwing. Open failures are caught and
        /// returned with the driver's message, and both outcomes show the masked connection string.
        /// </summary>
        public override string ValidateConnection()
        {
            string connectionString = GetConnectionString();
            try
            {
                using (OracleConnection connection = new OracleConnection(connectionString))
                {
                    connection.Open();
                    return "The connection is valid. Connection string: " + PrivateConnectionString(connectionString);
                }
            }
            catch (Exception ex)
            {
                return "Connection error: " + ex.Message + " Connection string: " + PrivateConnectionString(connectionString);
            }
        }

        /// <summary>
        /// dbName is not used. Every USERNAME in ALL_USERS is returned as a schema, whether or not
        /// that user owns any objects.
        /// </summary>
        public override IList<string> GetDBSchemas(string dbName)
        {
            List<string> schemas = new List<string>();
            string connectionString = GetConnectionString();

            using (OracleConnection connection = new OracleConnection(connectionString))
            {
                connection.Open();
                using (OracleCommand command = new OracleCommand("SELECT USERNAME FROM ALL_USERS", connection))
                using (OracleDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        schemas.Add((string)reader[0]);
                    }
                }
            }
            return schemas;
        }

        /// <summary>
        /// For each requested schema, the tables are listed first and then the views on the same
        /// open connection. Each entry records the owner and the object name with kind TABLE or
        /// VIEW.
        /// </summary>
        public override IList<DBTableInfo> GetTables(IList<string> schemas)
        {
            List<DBTableInfo> tables = new List<DBTableInfo>();
            string connectionString = GetConnectionString();

            using (OracleConnection connection = new OracleConnection(connectionString))
            {
                connection.Open();
                foreach (string schemaName in schemas)
                {
                    using (OracleCommand command = new OracleCommand("SELECT TABLE_NAME FROM ALL_TABLES WHERE OWNER=:schemaName", connection))
                    {
                        // BindByName makes :schemaName bind to the parameter of that name; by
                        // default the Oracle client binds by position.
                        command.BindByName = true;
                        command.Parameters.Add(new OracleParameter("schemaName", schemaName));
                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                tables.Add(new DBTableInfo(schemaName, reader[0].ToString(), "TABLE", "", ""));
                            }
                        }
                    }

                    using (OracleCommand command = new OracleCommand("SELECT VIEW_NAME FROM ALL_VIEWS WHERE OWNER=:schemaName", connection))
                    {
                        command.BindByName = true;
                        command.Parameters.Add(new OracleParameter("schemaName", schemaName));
                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                tables.Add(new DBTableInfo(schemaName, reader[0].ToString(), "VIEW", "", ""));
                            }
                        }
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// Collects standalone procedures, standalone functions and members of packages with a body
        /// for each schema. Package members are named "PACKAGE.MEMBER", which GetPrototypeSchema
        /// splits back apart.
        /// </summary>
        public override IList<DBTableInfo> GetRoutines(IList<string> schemas)
        {
            List<DBTableInfo> routines = new List<DBTableInfo>();
            string connectionString = GetConnectionString();

            using (OracleConnection connection = new OracleConnection(connectionString))
            {
                connection.Open();
                foreach (string schemaName in schemas)
                {

                    // all_source holds one row per source line, so the filter line=1 yields each
                    // procedure name once.
                    using (OracleCommand command = new OracleCommand(
                         "SELECT name FROM all_source where line=1 and type='PROCEDURE' and OWNER=:schemaName",
                         connection
                    ))
                    {
                        command.BindByName = true;
                        command.Parameters.Add(new OracleParameter("schemaName", schemaName));
                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // std procedures
                                routines.Add(new DBTableInfo(schemaName, reader[0].ToString(), "PROCEDURE", "int", ""));
                            }
                        }
                    }

                    using (OracleCommand command = new OracleCommand(
                         "SELECT name FROM all_source where line=1 and type='FUNCTION' and OWNER=:schemaName",
                         connection
                    ))
                    {
                        command.BindByName = true;
                        command.Parameters.Add(new OracleParameter("schemaName", schemaName));
                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // std functions
                                routines.Add(new DBTableInfo(schemaName, reader[0].ToString(), "FUNCTION", "int", ""));
                            }
                        }
                    }

                    // Package names are read into a list and that reader is disposed before the
                    // per-package argument queries run on the same connection.
                    List<string> packageNames = new List<string>();

                    using (OracleCommand command = new OracleCommand(
                        "select object_name from all_objects where object_type = 'PACKAGE BODY' and OWNER=:schemaName",
                        connection
                    ))
                    {
                        command.BindByName = true;
                        command.Parameters.Add(new OracleParameter("schemaName", schemaName));
                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                packageNames.Add(reader[0].ToString());
                            }
                        }
                    }

                    foreach (string packageName in packageNames)
                    {


                        // In all_arguments, POSITION 0 is the return-value row, so DECODE labels
                        // that object FUNCTION and labels rows at other positions PROCEDURE.
                        // DISTINCT collapses the per-argument rows to one row per name and label.
                        using (OracleCommand command = new OracleCommand(
                         "select distinct object_name, DECODE(POSITION,0,'FUNCTION','PROCEDURE') from all_arguments where package_name = :packageName and OWNER=:schemaName",
                         connection
                        ))
                        {
                            command.BindByName = true;
                            command.Parameters.Add(new OracleParameter("packageName", packageName));
                            command.Parameters.Add(new OracleParameter("schemaName", schemaName));
                            using (OracleDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // package procedures
                                    routines.Add(new DBTableInfo(schemaName, packageName + "." + reader[0].ToString(), reader[1].ToString(), "int", ""));
                                }
                            }
                        }
                    }
                }
            }
            return routines;
        }


        /// <summary>
        /// Builds a UITableSchema with one child per column, in COLUMN_ID order, from
        /// ALL_TAB_COLUMNS for the given owner and object name. Each column records whether it is
        /// required, a display type, a character length and a model DataType, or is flagged
        /// incompatible.
        /// </summary>
        public override UITableSchema GetTableSchema(DBTableInfo tableInfo)
        {
            string connectionString = GetConnectionString();


            using (OracleConnection connection = new OracleConnection(connectionString))
            {
                connection.Open();
                UITableSchema tableSchema = new UITableSchema();
                tableSchema.Name = tableInfo.FullName;
                tableSchema.TableType = tableInfo.Type;
                tableSchema.SchemaName = tableInfo.SchemaName;
                tableSchema.ObjectName = tableInfo.ObjectName;

                using (OracleCommand command = new OracleCommand(
                        "SELECT COLUMN_NAME,DATA_TYPE,NULLABLE,CHAR_LENGTH FROM ALL_TAB_COLUMNS WHERE TABLE_NAME=:tableName and OWNER=:schemaName ORDER BY COLUMN_ID",
                        connection
                 ))
                {
                    command.BindByName = true;
                    command.Parameters.Add(new OracleParameter("tableName", tableInfo.ObjectName));
                    command.Parameters.Add(new OracleParameter("schemaName", tableInfo.SchemaName));
                    using (OracleDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string columnName = reader[0].ToString();
                            columnName = columnName.Trim();
                            UIColumnSchema columnSchema = tableSchema.CreateChild(columnName) as UIColumnSchema;

                            DataType type = null;

                            // NULLABLE is 'Y' for columns that accept nulls, so Required is the
                            // inverse: 'Y' gives "No", anything else gives "Yes".
                            if (reader[2].ToString() == "Y")
                            {
                                columnSchema.Required = "No";
                            }
                            else
                            {
                                columnSchema.Required = "Yes";
                            }
                            string typeName = reader[1].ToString();
                            // Cuts a parenthesised suffix so the switch below can match the base
                            // name; for example, TIMESTAMP(6) becomes TIMESTAMP. The DisplayType
                            // set here is replaced by the CHAR_LENGTH branch that follows.
                            int spaceIndex = typeName.IndexOf('(');
                            if (spaceIndex != -1)
                            {
                                columnSchema.DisplayType = typeName;
                                typeName = typeName.Substring(0, spaceIndex);
                            }


                            columnSchema.CharMaxLength = reader[3].ToString();
                            // A non-empty length other than "0" is appended to the type name, so
                            // VARCHAR2 with length 50 shows as VARCHAR2(50). A NUMBER column with
                            // length 0 shows as NUMBER and its CharMaxLength is cleared to "".
                            if (!String.IsNullOrEmpty(columnSchema.CharMaxLength) && (String.Compare(columnSchema.CharMaxLength, "0") != 0))
                            {
                                columnSchema.DisplayType = typeName + "(" + columnSchema.CharMaxLength.ToString() +")";
                            }
                            else
                            {
                                columnSchema.DisplayType = typeName;
                                columnSchema.CharMaxLength = "";
                            }
                            bool incompatible = false;

                            // Column names containing spaces are treated as incompatible
                            if (columnName.IndexOf(' ') != -1)
                            {
                                incompatible = true;
                            }
                            // Matching uses the trimmed, upper-cased base name. Any name not
                            // listed as compatible, including the named special cases, falls to
                            // default and is marked incompatible.
                            switch (typeName.ToUpper())
                            {
                                case "FLOAT":
                                case "NUMBER":
                                case "INTEGER":
                                    type = DataType.DECIMAL;
                                    break;
                                case "NCHAR":
                                case "VARCHAR":
                                case "CHAR":
                                case "VARCHAR2":
                                case "NVARCHAR":
                                case "NVARCHAR2":
                                    type = DataType.STRING;
                                    break;
                                case "DATE":
                                case "TIMESTAMP":
                                    type = DataType.DATETIME;
                                    break;
                                case "BLOB":
                                    type = DataType.BLOB;
                                    break;
                                case "XMLTYPE":
                                    type = new DataType(Config.BaseType.XML);
                                    break;
                                case "PLS_INTEGER":
                                case "BINARY_INTEGER": //special cases 
                                case "INTERVAL YEAR":
                                case "INTERVAL DAY":
                                case "RAW":
                                default:
                                    incompatible = true;
                                    break;
                            }

                            // Incompatible columns are still added to the table schema, but with
                            // no DBSchemaEntry, so they have no model data type.
                            columnSchema.IncompatibleType = incompatible;
                            if (incompatible)
                                columnSchema.Data = null;
                            else
                                columnSchema.Data = new DBSchemaEntry(columnSchema.Name, type);
                            tableSchema.AddChild(columnSchema);
                        }
                        reader.Close();
                    }
                }
                return tableSchema;
            }
        }

        /// <summary>
        /// Builds the parameter prototype of a procedure or function from all_arguments, read in
        /// SEQUENCE order. Top-level arguments become entries. Columns of a returned ref cursor,
        /// which sit at DATA_LEVEL 2 after their cursor row, become children of that cursor entry.
        /// </summary>
        public override UIPrototypeSchema GetPrototypeSchema(DBTableInfo info)
        {
            string connectionString = GetConnectionString();

            using (OracleConnection connection = new OracleConnection(connectionString))
            {
                connection.Open();
                UIPrototypeSchema prototypeSchema = new UIOraclePrototype(this.Project, info.FullName, info.FullName);
                prototypeSchema.SchemaName = info.SchemaName;
                prototypeSchema.ObjectName = info.ObjectName;

                string objectName = info.ObjectName;
                string packageName = null;
                // Names from GetRoutines such as "PKG.PROC" are split at the first dot into a
                // package filter and an object name. A name with no dot is looked up without a
                // package condition.
                int packageIndex = objectName.IndexOf('.');
                if (packageIndex != -1)
                {
                    packageName = objectName.Substring(0, packageIndex);
                    objectName = objectName.Substring(packageIndex + 1);
                }

                string query =
                    "SELECT ARGUMENT_NAME,DATA_TYPE,IN_OUT,POSITION,DATA_LEVEL,TYPE_NAME " +
                    "FROM all_arguments " +
                    "WHERE OBJECT_NAME=:objectName " +
                    "AND OWNER=:schemaName";

                // The package condition and its parameter are added only together, so the bound
                // parameters always match the placeholders in the query.
                if (packageName != null)
                {
                    query = query + " AND PACKAGE_NAME=:packageName";
                }
                query = query + " ORDER BY SEQUENCE";

                using (OracleCommand command = new OracleCommand(
                        query,
                        connection
                 ))
                {
                    command.BindByName = true;
                    command.Parameters.Add(new OracleParameter("objectName", objectName));
                    command.Parameters.Add(new OracleParameter("schemaName", info.SchemaName));
                    if (packageName != null)
                    {
                        command.Parameters.Add(new OracleParameter("packageName", packageName));
                    }
                    using (OracleDataReader reader = command.ExecuteReader())
                    {
                        // Holds the most recent top-level ref cursor entry. Later DATA_LEVEL 2
                        // rows attach to it until the next top-level row resets it.
                        UIPrototypeSchemaEntry recordSetEntry = null;
                        while (reader.Read())
                        {
                            string name = reader[0].ToString();
                            ParameterDirection direction;
                            string positionStr = reader[3].ToString();
                            int position;
                            // A missing or "0" POSITION gives 0, which marks the return value.
                            if (String.IsNullOrEmpty(positionStr) || (String.Compare(positionStr, "0") == 0))
                            {
                                position = 0;
                            }
                            else
                            {
                                position = int.Parse(positionStr, CultureInfo.InvariantCulture);
                            }

                            string dataLevelString = reader[4].ToString();
                            int dataLevel;
                            if (string.IsNullOrEmpty(dataLevelString))
                            {
                                dataLevel = 0;
                            }
                            else
                            {
                                dataLevel = int.Parse(dataLevelString, CultureInfo.InvariantCulture);
                            }
                            // Each top-level row ends the current cursor's run of column rows.
                            // DATA_LEVEL 1 rows are skipped, so the cursor's level 2 column rows
                            // attach directly to the level 0 cursor entry.
                            if (dataLevel == 0)
                            {
                                recordSetEntry = null;
                            }
                            else if (dataLevel == 1)
                            {
                                // Skip because it means parameters of inner query
                                continue;
                            }

                            // A nested row with no open cursor, for example one after a skipped
                            // cursor, is skipped so that it cannot be attached to the wrong entry.
                            if ((dataLevel != 0) && recordSetEntry == null)
                            {
                                // Skip orphaned entries. Probably an incompatible ref cursor in the middle of the parameters
                                continue;
                            }

                            // Position 0 is the function result. It is named RETURN, and IN_OUT is
                            // not consulted for it.
                            if (position == 0)
                            {
                                direction = ParameterDirection.ReturnValue;
                                name = "RETURN";
                            }

                            else
                            {
                                switch (reader[2].ToString().ToUpper())
                                {
                                    case "IN":
                                        direction = ParameterDirection.Input;
                                        break;
                                    case "OUT":
                                        direction = ParameterDirection.Output;
                                        break;
                                    case "INOUT":
                                    case "IN/OUT":
                                        direction = ParameterDirection.InputOutput;
                                        break;
                                    // This continue applies to the while loop, so a row with an
                                    // unrecognised IN_OUT value is dropped entirely.
                                    default:
                                        // Skip unknown directions
                                        continue;
                                }
                            }

                            string typeStr = reader[1].ToString();
                            string typenameStr = reader[5].ToString();
                            // When TYPE_NAME is XMLTYPE, that name takes priority, so the argument
                            // maps to OracleDbType.XmlType whatever DATA_TYPE holds.
                            if (typenameStr != null && typenameStr.ToUpper().Equals("XMLTYPE"))
                            {
                                typeStr = "XMLTYPE";
                            }

                            // StringToDbType throws ConfigException for any type name it does not
                            // list, which ends the whole prototype read.
                            OracleDbType dbType = StringToDbType(typeStr);
                            DataType type = OracleDbTypeToDataType(dbType);

                            if (dataLevel == 0)
                            {
                                UIPrototypeSchemaEntry childEntry = new UIPrototypeSchemaEntry(
                                    new OracleStoredProcSchemaEntry(name, type, dbType, direction, position));

                                // A REF CURSOR result or argument is marked as a record set and
                                // becomes the parent for the column rows that follow.
                                if (type.BaseType == Config.BaseType.REFCURSOR)
                                {
                                    childEntry.RecordSet = true;
                                    recordSetEntry = childEntry;
                                }

                                prototypeSchema.AddChildUnsorted(childEntry);
                            }
                            else if (dataLevel == 2)
                            {
                                UIPrototypeSchemaEntry childEntry = (recordSetEntry.CreateChild(name)) as UIPrototypeSchemaEntry;
                                // The path is "cursor\column", and the index is position - 1, so
                                // an argument at POSITION 1 inside the cursor becomes column 0.
                                childEntry.Data = new RecordSetEntry(recordSetEntry.Name + "\\" + name, position - 1, type);
                                childEntry.Data.Direction = ParameterDirection.Output;
                                int[] ArrayDims = { 1 };
                                // Cloning first means ArrayDims is set on a copy rather than on
                                // the DataType object passed in, which other entries can also
                                // reference. ArrayDims {1} marks the column as a one-dimensional
                                // array of row values.
                                childEntry.Data.Type = (DataType)childEntry.Data.Type.Clone();
                                childEntry.Data.Type.ArrayDims = ArrayDims;
                                recordSetEntry.AddChild(childEntry);
                            }
                        }
                    }
                }

                return prototypeSchema;
            }
        }

        /// <summary>
        /// Case-insensitive lookup from an Oracle data dictionary type name to an OracleDbType.
        /// VARCHAR and NVARCHAR share the codes of VARCHAR2 and NVARCHAR2, and any other string
        /// throws ConfigException.
        /// </summary>
        public static OracleDbType StringToDbType(string type)
        {
            switch (type.ToUpper())
            {
                case "FLOAT":
                case "NUMBER":
                case "INTEGER":
                    return OracleDbType.Decimal;
                case "CHAR":
                    return OracleDbType.Char;
                case "NCHAR":
                    return OracleDbType.NChar;
                case "VARCHAR":
                    return OracleDbType.Varchar2;
                case "VARCHAR2":
                    return OracleDbType.Varchar2;
                case "NVARCHAR":
                    return OracleDbType.NVarchar2;
                case "NVARCHAR2":
                    return OracleDbType.NVarchar2;
                case "LONG":
                    return OracleDbType.Long;
                case "DATE":
                    return OracleDbType.Date;
                case "TIMESTAMP":
                    return OracleDbType.TimeStamp;
                case "INTERVAL YEAR":
                    return OracleDbType.IntervalYM;
                case "INTERVAL DAY":
                    return OracleDbType.IntervalDS;
                case "RAW":
                    return OracleDbType.Raw;
                case "CLOB":
                    return OracleDbType.Clob;
                case "NCLOB":
                    return OracleDbType.NClob;
                case "BFILE":
                    return OracleDbType.BFile;
                case "BLOB":
                    return OracleDbType.Blob;
                case "XMLTYPE":
                    return OracleDbType.XmlType;
                case "REF CURSOR":
                    return OracleDbType.RefCursor;
                default:
                    throw new ConfigException("Unknown DB type: "+type);
            }
        }

        /// <summary>
        /// Only Decimal, Int32, the four character types, TimeStamp, Date, Blob, RefCursor and
        /// XmlType have model types. Every other code maps to an INCOMPATIBLE_TYPE DataType rather
        /// than throwing.
        /// </summary>
        public static DataType OracleDbTypeToDataType(OracleDbType oracleDBType)
        {
            switch (oracleDBType)
            {
                case OracleDbType.Decimal:
                    return DataType.DECIMAL;
                case OracleDbType.Int32:
                    return DataType.INT32;
                case OracleDbType.Char:
                case OracleDbType.NChar:
                case OracleDbType.NVarchar2:
                case OracleDbType.Varchar2:
                    return DataType.STRING;
                case OracleDbType.TimeStamp:
                case OracleDbType.Date:
                    return DataType.DATETIME;
                case OracleDbType.Blob:
                    return DataType.BLOB;
                case OracleDbType.RefCursor:
                    return DataType.REFCURSOR;


                case OracleDbType.XmlType:
                    return new DataType(Config.BaseType.XML);


                case OracleDbType.BFile:
                case OracleDbType.Byte:
                case OracleDbType.Clob:
                case OracleDbType.Double:
                case OracleDbType.LongRaw:
                case OracleDbType.Int16:
                case OracleDbType.Int64:
                case OracleDbType.IntervalYM:
                case OracleDbType.NClob:
                case OracleDbType.Raw:
                case OracleDbType.Single:
                case OracleDbType.TimeStampLTZ:
                case OracleDbType.TimeStampTZ:
                default:
                    return new DataType(Config.BaseType.INCOMPATIBLE_TYPE, "");
            }
        }

    }
}
