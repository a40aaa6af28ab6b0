/*
 * Reads a MySQL server's catalog from information_schema and turns it into the edit model's UI
 * schema objects: schema names, tables and views, stored routines, table columns, and routine
 * parameters. Every catalog method opens and disposes its own connection from GetConnectionString,
 * so they share nothing but the inherited connection settings. GetPrototypeSchema packs a
 * routine's parameter rows into one '^'-separated string and hands it to ParseParamTypes. It then
 * appends a return-value entry. Both steps map MySQL type names through TypeNameToDataType and
 * TypeNameToMySqlType, and ParseDirection strips an optional IN, OUT or INOUT word while
 * parameters are parsed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using MySql.Data.MySqlClient;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Text;
using System.Data.Common;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MySqlAdapter : DbAdapter
    {
        /// <summary>
        /// Returns the same text that Export writes into the Type attribute.
        /// </summary>
        public override String Type()
        {
            return "MySqlAdapter";
        }

        public MySqlAdapter( Project project ) : base( project )
        {
        }

        public MySqlAdapter( Project project, String name ) : base( project, name )
        {
        }

        public MySqlAdapter( Project project, IConfigObjectFactory factory, XmlElement elem ) : base( project, factory, elem )
        {
        }

        public override XmlElement Export( XmlDocument doc )
        {
            XmlElement adapterElem = base.Export( doc );
            // Records the adapter kind on the element built by the base export; the value comes
            // from Type(), so the two cannot drift apart.
            adapterElem.SetAttribute( "Type", Type() );
            return adapterElem;
        }

        public override void CopySettings( Adapter adapter )
        {
            base.CopySettings( adapter );
        }

        public String GetConnectionString()
        {
            // Fills in server, port, user, password and timeout from the inherited settings, and
            // asks for SSL when the server offers it while still allowing a plain connection.
            return String.Format( "server={0};port={1};user={2};password={3};Connection Timeout={4}; SSL Mode=Preferred", Host, Port, Username, Password, ConnectionTimeout );
        }

        public MySqlConnection GetConnection()
        {
            // Returns a new, unopened connection on each call; the callers here open it and
            // dispose of it in using blocks.
            return new MySqlConnection( GetConnectionString() );
        }

        public override String WrapName( String name )
        {
            // Quotes an identifier with backticks, so order becomes `order`. This lets reserved
            // words work in generated SQL. FirstWrapChar and LastWrapChar report the same
            // character.
            return '`' + name + '`';
        }

        public override Boolean IsNameWrapped()
        {
            return true;
        }

        public override Char FirstWrapChar()
        {
            return '`';
        }

        public override Char LastWrapChar()
        {
            return '`';
        }

        public override String GenerateValueTemplate( String name, DataType type, Int32 index )
        {
            // Produces a named placeholder such as @price for column price. Type and index are not
            // needed because MySqlCommand binds parameters by name, the same @ form the catalog
            // queries below use.
            return '@' + name;
        }

        public override String ValidateConnection()
        {
            // The connection is disposed whether Open succeeds or fails. Failures become a message
            // string rather than an exception, so the caller gets displayable text either way.
            using (var connection = GetConnection())
            {
                try
                {
                    connection.Open();
                    return "The connection is valid";
                }
                catch(Exception ex)
                {
                    return "Connection error: " + ex.Message;
                }
            }
        }

        public override IList<String> GetDBSchemas( String dbName )
        {
            List<String> schemas = new List<String>();

            using (var connection = GetConnection())
            {
                connection.Open();
                // Lists every schema name the configured user can see on the server, one string
                // per row.
                using (var command = new MySqlCommand("select schema_name from information_schema.schemata", connection))
                {
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            schemas.Add(reader.GetString(0));
                        }
                    }
                }

                return schemas;
            }
        }

        public override IList<DBTableInfo> GetTables( IList<String> schemas )
        {
            using (var connection = GetConnection())
            {
                connection.Open();
                var tables = new List<DBTableInfo>();
                // One open connection serves all schemas, and each schema runs its own
                // parameterized query. An empty list returns an empty result.
                foreach (var schema in schemas)
                {
                    using (var command = new MySqlCommand("SELECT TABLE_NAME,TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA=@schema", connection))
                    {
                        command.Parameters.AddWithValue("@schema", schema);
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var type = reader[1].ToString();
                                var normalizedType = "";
                                // Both view kinds collapse to VIEW, and anything else, such as
                                // BASE TABLE, becomes TABLE, so callers only ever see these two
                                // values.
                                if(type == "VIEW" || type == "SYSTEM VIEW")
                                {
                                    normalizedType = "VIEW";
                                }
                                else
                                {
                                    normalizedType = "TABLE";
                                }
                                // The last two arguments stay empty here; GetRoutines uses the
                                // fourth one for a return type.
                                tables.Add(new DBTableInfo(schema, reader[0].ToString(), normalizedType, "", ""));
                            }
                        }
                    }
                }

                return tables;
            }
        }

        public override IList<DBTableInfo> GetRoutines( IList<String> schemas )
        {
            using (var connection = GetConnection())
            {
                connection.Open();
                var tables = new List<DBTableInfo>();
                foreach (var schema in schemas)
                {
                    using (var command = new MySqlCommand("SELECT ROUTINE_NAME,ROUTINE_TYPE,DTD_IDENTIFIER FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA=@schema", connection))
                    {
                        command.Parameters.AddWithValue("@schema", schema);
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                String normalizedType;
                                String returnType;
                                // Functions keep their declared return type from DTD_IDENTIFIER,
                                // for example varchar(20). Procedures have none, so they are given
                                // int.
                                if (reader[1].ToString() == "FUNCTION")
                                {
                                    normalizedType = "FUNCTION";
                                    returnType = reader[2].ToString();
                                }
                                else
                                {
                                    normalizedType = "PROCEDURE";
                                    returnType = "int";
                                }

                                DBTableInfo prot = new DBTableInfo(schema, reader[0].ToString(), normalizedType, returnType, "");
                                tables.Add(prot);
                            }
                        }
                    }
                }

                return tables;
            }
        }

        public override UITableSchema GetTableSchema( DBTableInfo tableInfo )
        {
            using (var connection = GetConnection())
            {
                connection.Open();
                var tableSchema = new UITableSchema();
                // The schema copies its identifying fields from tableInfo. Columns are then added
                // in the order the catalog query returns them.
                tableSchema.Name = tableInfo.FullName;
                tableSchema.TableType = tableInfo.Type;
                tableSchema.SchemaName = tableInfo.SchemaName;
                tableSchema.ObjectName = tableInfo.ObjectName;
                using (var command = new MySqlCommand("SELECT COLUMN_NAME,DATA_TYPE,IS_NULLABLE,CHARACTER_MAXIMUM_LENGTH,COLUMN_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@tableName AND TABLE_SCHEMA=@schemaName", connection))
                {
                    command.Parameters.AddWithValue("@tableName", tableInfo.ObjectName);
                    command.Parameters.AddWithValue("@schemaName", tableInfo.SchemaName);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            String name = reader[0].ToString();
                            // Trimmed before use, so the space check further down sees the trimmed
                            // name.
                            name = name.Trim();
                            var column = tableSchema.CreateChild(name) as UIColumnSchema;
                            DataType dataType = null;
                            String typeName;
                            Boolean? isNullable = BooleanUtility.ConvertYesNo(reader[2].ToString(), true);
                            // Only an explicit false marks the column required; a true or null
                            // result leaves it optional.
                            if (isNullable == false)
                            {
                                column.Required = "Yes";
                            }
                            else
                            {
                                column.Required = "No";
                            }
                            typeName = reader[1].ToString();
                            // A NULL length comes back as DBNull, whose ToString is empty, so
                            // columns without a character length hold "" here.
                            column.CharMaxLength = reader[3].ToString();
                            // Only char and varchar show their length, so varchar with 255
                            // displays as varchar(255). Text types and a length of -1 keep the
                            // bare type name.
                            if (!String.IsNullOrEmpty(column.CharMaxLength) && column.CharMaxLength != "-1" && (typeName == "char" || typeName == "varchar"))
                            {
                                column.DisplayType = typeName + "(" + column.CharMaxLength.ToString() + ")";
                            }
                            else
                            {
                                column.DisplayType = typeName;
                            }

                            // COLUMN_TYPE carries modifiers such as int(10) unsigned, which lets
                            // TypeNameToDataType choose UINT32 instead of INT32.
                            dataType = TypeNameToDataType(typeName, reader[4].ToString());
                            column.IncompatibleType = dataType == null || dataType.BaseType == BaseType.INCOMPATIBLE_TYPE;

                            // A column name containing a space is flagged incompatible even when
                            // its type maps.
                            if (name.IndexOf(' ') != -1)
                            {
                                column.IncompatibleType = true;
                            }

                            // Incompatible columns are still added to the schema, but they carry
                            // no DBSchemaEntry.
                            if (column.IncompatibleType)
                            {
                                column.Data = null;
                            }
                            else
                            {
                                // The entry pairs the column's name with its mapped type.
                                column.Data = new DBSchemaEntry(column.Name, dataType);
                            }

                            tableSchema.AddChild(column);
                        }
                    }
                }

                return tableSchema;
            }
        }



        public override UIPrototypeSchema GetPrototypeSchema( DBTableInfo info )
        {
            using (var connection = GetConnection())
            {
                connection.Open();
                // Both name arguments are the routine's full name.
                UIPrototypeSchema protoSchema = new UIMySqlPrototype( Project, info.FullName, info.FullName );
                protoSchema.SchemaName = info.SchemaName;
                protoSchema.ObjectName = info.ObjectName;
                // For a stored function, the row with ordinal position 0 describes the return
                // value and the remaining rows describe parameters.
                using (var command = new MySqlCommand("SELECT ORDINAL_POSITION, PARAMETER_MODE, PARAMETER_NAME, DTD_IDENTIFIER, ROUTINE_TYPE FROM information_schema.parameters WHERE specific_name=@objectName AND specific_schema=@schemaName", connection))
                {
                    command.Parameters.AddWithValue("@objectName", info.ObjectName);
                    command.Parameters.AddWithValue("@schemaName", info.SchemaName);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        String parm;
                        String returnType = null;
                        char[] trimChars = { '^' };
                        var parmsBuilder = new StringBuilder();
                        // Each parameter becomes mode, name and type separated by spaces and ended
                        // by ^. For example, rows (1, IN, a, int) and (2, OUT, b, varchar(20))
                        // give IN a int^OUT b varchar(20)^.
                        while (reader.Read())
                        {
                            if (reader.GetInt32("ORDINAL_POSITION") == 0)
                            {
                                // return value...
                                parm = reader.GetString("DTD_IDENTIFIER");
                                // Only a non-empty type at position 0 sets returnType; otherwise
                                // it stays null and no return entry is added.
                                if (!String.IsNullOrEmpty(parm))
                                {
                                    returnType = parm;
                                }
                            }
                            else
                            {
                                parm = reader.GetString("PARAMETER_MODE");
                                // Each piece is appended only when present, so a missing mode just
                                // leaves that word out and the name comes first.
                                if (!String.IsNullOrEmpty(parm))
                                {
                                    parmsBuilder.Append(parm + " ");
                                }
                                parm = reader.GetString("PARAMETER_NAME");
                                if (!String.IsNullOrEmpty(parm))
                                {
                                    parmsBuilder.Append(parm + " ");
                                }
                                parm = reader.GetString("DTD_IDENTIFIER");
                                if (!String.IsNullOrEmpty(parm))
                                {
                                    parmsBuilder.Append(parm + "^");
                                }
                            }
                        }
                        var parms = parmsBuilder.ToString();
                        // Dropping the trailing ^ keeps Split in ParseParamTypes from producing an
                        // empty last item.
                        parms = parms.TrimEnd(trimChars);
                        if (!String.IsNullOrEmpty(parms))
                        {
                            // Parameters are added first and take positions 0 upward, so the
                            // return entry ends up after them.
                            ParseParamTypes(parms, protoSchema);
                        }

                        if (!String.IsNullOrEmpty(returnType))
                        {
                            String baseRetType;
                            // The base type is the text before any parenthesis, so decimal(10,2)
                            // gives decimal. Because the test is index > 0, a parenthesis in the
                            // first position is ignored.
                            int index = returnType.IndexOf('(');
                            if (index > 0)
                            {
                                baseRetType = returnType.Substring(0, index);
                            }
                            else
                            {
                                baseRetType = returnType;
                            }

                            // Handle the ENUM and SET types by logging their values and treating them as a string
                            if (baseRetType.ToLower().Contains("enum") || baseRetType.ToLower().Contains("set"))
                            {
                                // The text after the first parenthesis, minus its trailing ')', is
                                // the value list that gets logged. The type itself then maps to
                                // STRING below.
                                String[] split = returnType.Split('(');
                                if (split.Length > 1 && !String.IsNullOrEmpty(split[1]))
                                {
                                    char[] trimRight = { ')' };
                                    split[1] = split[1].TrimEnd(trimRight);
                                    Util.LogInfo("Schema name = " + protoSchema.SchemaName + "; stored function name = " + protoSchema.ObjectName + "; return type = " + baseRetType + "; values = " + split[1]);
                                }
                            }
                            else if (baseRetType.Contains(" "))
                            {
                                // handle "TYPENAME VARYING"
                                baseRetType = baseRetType.Split(' ')[0];
                            }

                            // TypeNameToMySqlType never rejects a name, since unknown names fall
                            // back to Int32. Rejecting unknown types therefore rests on the
                            // DataType check that follows.
                            var myType = TypeNameToMySqlType(baseRetType);
                            var retType = TypeNameToDataType(baseRetType, baseRetType);
                            if (retType.BaseType == BaseType.INCOMPATIBLE_TYPE)
                            {
                                // An unsupported return type aborts the whole read with an
                                // exception naming the schema, routine and type.
                                throw new System.Exception("Unsupported return type: schema name = " + protoSchema.SchemaName + "; stored procedure or function name = " + protoSchema.ObjectName + "; return type = " + returnType);
                            }
                            // GetChildCount, taken after the parameters are parsed, gives the
                            // return entry the next free position, for example 2 for a function
                            // with two parameters.
                            var pse = new MySqlStoredProcSchemaEntry("RETURN", retType, myType, ParameterDirection.ReturnValue, protoSchema.GetChildCount());
                            protoSchema.AddChildUnsorted(new UIPrototypeSchemaEntry(pse));
                        }

                        return protoSchema;
                    }
                }
            }
        }

        public static void ParseParamTypes( String parmTypes, UIPrototypeSchema schema )
        {
            // index counts parameters from 0 and becomes each entry's position; the log and error
            // messages show it one-based.
            int index = 0;
            String[] split = parmTypes.Split('^');
            // Splitting an empty string yields one empty item, which means there are no
            // parameters.
            if (split.Length == 1 && split[0].Equals(""))
            {
                return;
            }

            String dir = "";
            String paramName = "";
            String paramType = dir;
            ParameterDirection paramDirection = ParameterDirection.Input;
            foreach (String parm in split)
            {
                var trimParm = parm.Trim();
                // The fields are reset for each parameter so that values from the previous one
                // cannot carry over.
                dir = paramType = paramName = "";

                // ENUM and SET types have a value list in parentheses that may contain spaces. The
                // text is therefore cut at the first '(' and only the part before it is split into
                // words.
                if (parm.ToLower().Contains("enum") || parm.ToLower().Contains("set"))
                {
                    // Handle the ENUM and SET types by logging their values and treating them as a string
                    String[] split2 = trimParm.Split('(');
                    if (split2.Length > 0)
                    {
                        if (!String.IsNullOrEmpty(split2[0]))
                        {
                            // For example, IN c enum('x','y') gives the words IN, c and enum:
                            // direction Input, name c and type enum, which maps to STRING.
                            String[] mvstr = split2[0].Split(' ');
                            int startingIndex = 0;
                            // Note: Apparently no direction modifier for function params, but for stored procedure params,
                            // the direction can be IN, OUT, or INOUT
                            paramDirection = ParameterDirection.Input;
                            // ParseDirection leaves paramDirection unchanged when the first word
                            // is not a direction, so the reset to Input just above is the default.
                            if (ParseDirection(mvstr[0], ref paramDirection))
                            {
                                // skip past the parameter direction string
                                ++startingIndex;
                            }
                            paramName = mvstr[startingIndex++];
                            paramType = mvstr[startingIndex++];
                        }
                        if (split2.Length > 1 && !String.IsNullOrEmpty(split2[1]))
                        {
                            char[] trimRight = { ')' };
                            split2[1] = split2[1].TrimEnd(trimRight);
                            Util.LogInfo("Schema name = " + schema.SchemaName + "; stored procedure or function name = " + schema.ObjectName + "; parameter #" + (index+1).ToString() + "; name = " + paramName + "; type = " + paramType + "; values = " + split2[1]);
                        }
                    }
                }
                else
                {
                    // Other parameters split on spaces into an optional direction, the name, the
                    // type and an optional modifier.
                    String[] split2 = trimParm.Split(' ');
                    int startingIndex = 0;
                    // Note: Apparently no direction modifier for function params, but for stored procedure params,
                    // the direction can be IN, OUT, or INOUT
                    paramDirection = ParameterDirection.Input;
                    if (ParseDirection(split2[0], ref paramDirection))
                    {
                        // skip past the parameter direction string
                        ++startingIndex;
                    }
                    paramName = split2[startingIndex++];
                    paramType = split2[startingIndex++];
                    // Ignore types with a definite length (specified in parentheses)
                    int index2 = paramType.IndexOf('(');
                    // Strips a length, so varchar(20) becomes varchar and matches the switch cases
                    // in the type maps.
                    if (index2 > 0)
                    {
                        paramType = paramType.Substring(0, index2);
                    }

                    // The word after the type becomes the column type. In IN n int unsigned it is
                    // unsigned, so n maps to UINT32; with no such word it stays empty.
                    if (startingIndex < split2.Length)
                    {
                        dir = split2[startingIndex];
                    }
                    else
                    {
                        dir = "";
                    }
                }

                var mysqlParamType = TypeNameToMySqlType(paramType);
                // dir holds the modifier word here, not the direction; for ENUM and SET parameters
                // it stays empty.
                var paramDataType = TypeNameToDataType(paramType, dir);
                // An unsupported type stops parsing with an exception, and entries already added
                // for earlier parameters remain in the schema.
                if (paramDataType.BaseType == BaseType.INCOMPATIBLE_TYPE)
                {
                    throw new System.Exception("Unsupported parameter type: schema name = " + schema.SchemaName + "; stored procedure or function name = " + schema.ObjectName + "; parameter #" + (index+1).ToString() + "; name = " + paramName + "; type = " + paramType);
                }
                // index++ gives this entry its position and advances the count; entries are added
                // in the order they appear in the string.
                var pse = new MySqlStoredProcSchemaEntry(paramName, paramDataType, mysqlParamType, paramDirection, index++);
                schema.AddChildUnsorted(new UIPrototypeSchemaEntry(pse));
            }
        }

        /**
         * Converts the given direction name into a parameter direction
         */
        private static Boolean ParseDirection(String dirStr, ref ParameterDirection dir)
        {
            // Matching ignores case. For an unknown word, dir is left as it was, and false tells
            // the caller not to skip that word.
            switch (dirStr.ToLower())
            {
                case "in":
                    dir = ParameterDirection.Input;
                    break;
                case "out":
                    dir = ParameterDirection.Output;
                    break;
                case "inout":
                    dir = ParameterDirection.InputOutput;
                    break;
                default:
                    return false;
            }
            return true;
        }

        public static DataType TypeNameToDataType( String type, String columnType )
        {
            // Unsigned is detected anywhere in the column type text, such as int(10) unsigned, and
            // only affects the integer cases.
            Boolean Unsigned = !String.IsNullOrEmpty(columnType) && columnType.ToLower().Contains("unsigned");
            // Matching ignores case. bool is treated like tinyint, and mediumint shares the 32-bit
            // types with int. An unlisted name such as decimal or date yields an INCOMPATIBLE_TYPE
            // DataType rather than null.
            switch (type.ToLower())
            {
                case "bool":
                case "boolean":
                case "tinyint":
                    return Unsigned ? DataType.UINT8 : DataType.INT8;
                case "smallint":
                    return Unsigned ? DataType.UINT16 : DataType.INT16;
                case "mediumint":
                    return Unsigned ? DataType.UINT32 : DataType.INT32;
                case "int":
                    return Unsigned ? DataType.UINT32 : DataType.INT32;
                case "integer":
                    return Unsigned ? DataType.UINT32 : DataType.INT32;
                case "bigint":
                    return Unsigned ? DataType.UINT64 : DataType.INT64;
                case "float":
                    return DataType.FLOAT32;
                case "double":
                    return DataType.FLOAT64;
                case "char":
                case "enum":
                case "text":
                case "varchar":
                case "tinytext":
                case "longtext":
                case "set":
                case "mediumtext":
                    return DataType.STRING;
                case "datetime":
                case "timestamp":
                    return DataType.DATETIME;
                case "blob":
                case "tinyblob":
                case "longblob":
                case "varbinary":
                case "binary":
                case "mediumblob":
                    return DataType.BLOB;
                default:
                    return new DataType(BaseType.INCOMPATIBLE_TYPE );
            }
        }

        public static MySqlDbType TypeNameToMySqlType( String type )
        {
            // Covers the same names as TypeNameToDataType but for the ADO.NET parameter type. It
            // has no incompatible case: unlisted names fall back to Int32.
            switch (type.ToLower())
            {
                case "bool":
                case "boolean":
                case "tinyint":
                    return MySqlDbType.Byte;
                case "smallint":
                    return MySqlDbType.Int16;
                case "mediumint":
                case "int":
                case "integer":
                    return MySqlDbType.Int32;
                case "bigint":
                    return MySqlDbType.Int64;
                case "float":
                    return MySqlDbType.Float;
                case "double":
                    return MySqlDbType.Double;
                case "char":
                case "varchar":
                    // Fixed and variable character types both bind as VarChar, while the text
                    // family, enum and set bind as Text.
                    return MySqlDbType.VarChar;
                case "enum":
                case "text":
                case "tinytext":
                case "longtext":
                case "set":
                case "mediumtext":
                    return MySqlDbType.Text;
                case "datetime":
                    return MySqlDbType.DateTime;
                case "timestamp":
                    return MySqlDbType.Timestamp;
                case "binary":
                    return MySqlDbType.Binary;
                case "varbinary":
                    return MySqlDbType.VarBinary;
                case "blob":
                case "tinyblob":
                case "longblob":
                case "mediumblob":
                    return MySqlDbType.Blob;
                default:
                    return MySqlDbType.Int32;
            }
        }

    }
}
