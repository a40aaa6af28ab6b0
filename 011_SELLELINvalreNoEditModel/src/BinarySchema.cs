/*
 * Defines a binary output schema that can be saved to XML with a type marker, builds a document's
 * bytes and can gzip-compress them, and can be filled from a spreadsheet sheet. GetDocument passes
 * its inputs to the inherited BuildBinaryBlock, which also fills the errors list. It then wraps
 * either the raw bytes or the compressed bytes in a BFDocument that keeps the input's timestamp.
 * FromXls reads the Name, Type, Offset and Length columns from the sheet named BinarySchema and
 * turns each row into an entry, using BinaryDataTypeFromXLS to map the type text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Exceptions;
using System.Data;
using System.Data.OleDb;

namespace SELLELIN.valreNo.EditModel
{
    public class BinarySchema : AbstractBinarySchema
    {
        private static readonly log4net.ILog systemLog = log4net.LogManager.GetLogger("SystemLog");

        public BinarySchema(string name)
            : base(name)
        {
        }

        public BinarySchema(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }

        /// <summary>
        /// Adds the Type attribute that tells the loader to rebuild this node as a BinarySchema;
        /// the base class writes everything else.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement schema = base.Export(doc);
            schema.SetAttribute("Type", "BinarySchema");
            return schema;
        }

        /// <summary>
        /// Both returns pass -1 as the sequence number, unlike JSONSchema, which takes it from the
        /// map's SEQUENCENO entry.
        /// </summary>
        public override BFDocument GetDocument(Schema inputSchema, BFDocument doc, Map map, Dictionary<string, object> mappingContext, out List<string> errors)
        {
            var data = BuildBinaryBlock(inputSchema, doc, map, mappingContext, out errors);

            // When compression is off, the built bytes are returned unchanged.
            if (!ZipDocument)
            {
                return new BFDocument(data, doc.Timestamp, -1);
            }

            if (systemLog.IsDebugEnabled)
            {
                systemLog.Debug("Start binary compression...");
            }

            byte[] compressedData = null;

            // The 100 KB value is only the starting capacity; the memory stream grows as needed.
            using (var output = new MemoryStream(100 * 1024))
            {
                using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                    gzip.Flush();
                }

                // The buffer is read after the gzip stream is disposed, because disposing writes
                // the final gzip block and footer.
                compressedData = output.ToArray();
            }

            if (systemLog.IsDebugEnabled)
            {
                systemLog.Debug("Done with binary compression...");
            }

            return new BFDocument(compressedData, doc.Timestamp, -1);
        }

        public static BinarySchema FromXls(string schemaName, string filename)
        {
            BinarySchema schema = new BinarySchema(schemaName);

            string connectionString;

            // The extension check ignores case; .xlsx files use a different OLE DB provider from
            // the one used for other files.
            if (filename.ToLower().EndsWith(".xlsx"))
            {
                connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;" + "Data Source=" + filename + ";" + "Extended Properties=Excel 8.0;";
            }
            else
            {
                connectionString = "Provider=Microsoft.JET.OLEDB.4.0;" + "Data Source=" + filename + ";" + "Extended Properties=Excel 8.0;";
            }

            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();

                // The sheet must be named BinarySchema and hold these four columns in this order,
                // because the reader below reads them by position.
                using (OleDbCommand command = new OleDbCommand("SELECT Name, Type, Offset, Length FROM [BinarySchema$]", connection))
                {
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            var lengthVal = reader.GetValue(3);
                            // Spreadsheet numbers arrive as Double, so 12.0 gives 12; a blank or
                            // non-numeric Length cell gives 0.
                            int length = lengthVal is Double ? (int)(Double)lengthVal : 0;
                            BinaryDataType type = BinaryDataTypeFromXLS(reader.GetString(1), length);
                            // Offset is read with GetDouble, so a blank offset cell throws instead
                            // of defaulting.
                            int offset = (int)reader.GetDouble(2);
                            var schemaEntry = new BinarySchemaEntry(name, offset, type);
                            // Entries are added in sheet row order.
                            schema.Entries.Add(schemaEntry);
                        }
                    }
                }
            }

            return schema;
        }

        /// <summary>
        /// Maps a type name, ignoring case, to a BinaryDataType; length only matters for uint8,
        /// string and blob, and an unknown name throws.
        /// </summary>
        public static BinaryDataType BinaryDataTypeFromXLS(string typeName, int length)
        {
            BinaryDataType type;

            switch (typeName.ToLower())
            {
                case "char": type = BinaryDataType.CHAR; break;
                case "bool": type = BinaryDataType.BYTE_BOOL; break;
                case "int8": type = BinaryDataType.INT8; break;
                case "int16": type = BinaryDataType.INT16; break;
                case "int32": type = BinaryDataType.INT32; break;
                case "int64": type = BinaryDataType.INT64; break;
                case "uint8":
                    type = BinaryDataType.UINT8;
                    // A uint8 with a length above 1 becomes a one-dimensional UINT8 array, so
                    // length 16 gives dims {16}; a length of 0 or 1 stays a single byte.
                    if (length > 1) type = new BinaryDataType(BinaryDataType.BinaryBaseType.UINT8, null, 1, new int[] { length });
                    else type = BinaryDataType.UINT8;
                    break;
                case "uint16": type = BinaryDataType.UINT16; break;
                case "uint32": type = BinaryDataType.UINT32; break;
                case "uint64": type = BinaryDataType.UINT64; break;
                case "float32": type = BinaryDataType.FLOAT32; break;
                case "float64": type = BinaryDataType.FLOAT64; break;
                // Strings and blobs use length as their size, which is 0 when the Length cell was
                // blank.
                case "string": type = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, length); break;
                case "blob": type = new BinaryDataType(BinaryDataType.BinaryBaseType.BLOB, length); break;
                default: throw new Exception("Unknown data type: " + typeName);
            }

            return type;
        }
    }
}
