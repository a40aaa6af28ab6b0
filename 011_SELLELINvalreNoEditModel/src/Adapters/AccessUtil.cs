/*
 * Reads connection and schema information from an OLE DB source on behalf of AccessAdapter.
 * ValidateConnection opens a connection and turns the outcome into a message. GetTables lists
 * tables from the Tables schema collection, and GetTableSchema builds a UITableSchema from the
 * Columns collection. For Excel sources, names are wrapped in brackets on the way out and
 * unwrapped on the way back in, so a name returned by GetTables can be passed straight to
 * GetTableSchema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using SELLELIN.valreNo.EditModel.UISchemas;
using static SELLELIN.valreNo.EditModel.Util;
using static SELLELIN.valreNo.EditModel.Adapters.AccessAdapter;

namespace SELLELIN.valreNo.EditModel.Adapters {
    public class AccessUtil {
        public static string ValidateConnection(string connStr) {
            try {
                using (OleDbConnection conn = new OleDbConnection(connStr)) {
                    conn.Open();
                    return "The connection is valid";
                }
            } catch (Exception e) {
                return "Connection error: " + e.Message;
            }
        }

        public static IList<DBTableInfo> GetTables(FileVersion dbVersion, OleDbConnection conn) {
            // The fourth restriction, TABLE_TYPE, is set to TABLE, which leaves out views and
            // system tables.
            DataTable tables = conn.GetSchema("Tables", new string[] { null, null, null, "Table" });
            DataColumn tableNames = tables.Columns["TABLE_NAME"];

            IList<DBTableInfo> res = new List<DBTableInfo>();

            foreach (DataRow row in tables.Rows) {
                string name = (string)row[tableNames];

                if (dbVersion == FileVersion.Excel2003 || dbVersion == FileVersion.Excel2007) {
                    // Excel sheet names such as Sheet1$ are bracketed here; GetTableSchema strips
                    // the brackets again before querying columns.
                    name = "[" + name + "]";
                }

                // The schema name and the remaining fields stay empty, matching the adapter's
                // empty schema list.
                res.Add(new DBTableInfo("", name, "TABLE", "", ""));
            }

            return res;
        }

        public static UITableSchema GetTableSchema(FileVersion dbVersion, OleDbConnection conn, DBTableInfo tableInfo) {
            UITableSchema tableSchema = new UITableSchema();
            tableSchema.Name = tableInfo.ObjectName;
            tableSchema.TableType = tableInfo.Type;
            tableSchema.SchemaName = tableInfo.SchemaName;
            tableSchema.ObjectName = tableInfo.ObjectName;

            string[] parms;
            if (dbVersion == FileVersion.Excel2007 || dbVersion == FileVersion.Excel2003) {
                // Drops the first and last characters, which are the brackets added by GetTables:
                // [Sheet1$] becomes Sheet1$. A name shorter than two characters makes Substring
                // throw.
                string normalizedName = tableInfo.ObjectName.Substring(1, tableInfo.ObjectName.Length - 2);
                parms = new string[] { null, null, normalizedName, null };
            } else {
                parms = new string[] { null, null, tableInfo.ObjectName, null };
            }

            DataTable columns = conn.GetSchema("Columns", parms);

            DataColumn colColName = columns.Columns["COLUMN_NAME"];
            DataColumn colColType = columns.Columns["DATA_TYPE"];
            DataColumn colIsNullable = columns.Columns["IS_NULLABLE"];
            DataColumn colMaxLength = columns.Columns["CHARACTER_MAXIMUM_LENGTH"];
            DataColumn colOrdinalPos = columns.Columns["ORDINAL_POSITION"];

            // A colliding ordinal position is moved to a key counting up from 1000, so the
            // duplicate is placed after the regular columns instead of making Add throw.
            int invalidOrdPosIndex = 1000;
            Dictionary<long, UIColumnSchema> helperDict = new Dictionary<long, UIColumnSchema>();

            foreach (DataRow colRow in columns.Rows) {
                string colName = (string)colRow[colColName];
                colName = colName.Trim();

                if (dbVersion == FileVersion.Excel2003 || dbVersion == FileVersion.Excel2007) {
                    colName = "[" + colName + "]";
                }

                OleDbType colType = (OleDbType)colRow[colColType];
                bool isNullable = (bool)colRow[colIsNullable];
                object oMaxLength = colRow[colMaxLength];
                // A DBNull maximum length becomes 0, which later gives a display type without a
                // length.
                long maxLength = oMaxLength is DBNull ? 0 : (long)oMaxLength;

                UIColumnSchema columnSchema = tableSchema.CreateChild(colName) as UIColumnSchema;

                DataType dataType = null;

                if (isNullable) {
                    columnSchema.Required = "No";
                } else {
                    columnSchema.Required = "Yes";
                }

                // A column name containing a space is marked incompatible before its type is
                // checked.
                bool incompatibleType = !(colName.IndexOf(' ') == -1);

                // Only these five OLE DB types map to a DataType; any other type marks the column
                // incompatible and leaves dataType null.
                switch (colType) {
                    case OleDbType.Date:
                        dataType = DataType.DATETIME;
                        break;
                    case OleDbType.WChar:
                        dataType = DataType.STRING;
                        break;
                    case OleDbType.Integer:
                        dataType = DataType.INT32;
                        break;
                    case OleDbType.Double:
                        dataType = DataType.FLOAT64;
                        break;
                    case OleDbType.Boolean:
                        dataType = DataType.BOOL;
                        break;
                    default:
                        incompatibleType = true;
                        break;
                }

                columnSchema.CharMaxLength = maxLength.ToString();

                // Example: a WChar column of length 255 displays as WChar(255), while an Integer
                // column with length 0 displays as Integer.
                if (maxLength > 0) {
                    columnSchema.DisplayType = colType.ToString() + "(" + columnSchema.CharMaxLength + ")";
                } else {
                    columnSchema.DisplayType = colType.ToString();
                }
                columnSchema.IncompatibleType = incompatibleType;
                // Incompatible columns get no DBSchemaEntry, so only columns with a mapped type
                // carry a DataType.
                if (incompatibleType) {
                    columnSchema.Data = null;
                } else {
                    columnSchema.Data = new DBSchemaEntry(columnSchema.Name, dataType);
                }

                // to avoid overwriting any column having the same ORDINAL_POSITION property
                long ordPos = (long)colRow[colOrdinalPos];
                if (helperDict.ContainsKey(ordPos)) {
                    ordPos = invalidOrdPosIndex++;
                }

                helperDict.Add(ordPos, columnSchema);
            }

            // order columns newly
            int startPos = 0;
            // Counts keys upward from 0 and adds each column it finds until the dictionary is
            // empty. Example: positions 1 and 2 plus a duplicate 2 moved to 1000 are added in the
            // order 1, 2, 1000.
            while (helperDict.Count > 0) {
                if (helperDict.TryGetValue(startPos, out UIColumnSchema col)) {
                    tableSchema.AddChild(col);
                    helperDict.Remove(startPos);
                }
                startPos++;
            }

            return tableSchema;
        }
    }
}
