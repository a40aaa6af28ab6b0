/*
 * Models a JSON output schema, plus helpers that turn JSON samples and JSON Schemas into struct
 * definitions. GetDocument starts from a copy of the configured empty document and asks the map
 * for each entry's value. It writes each value where the entry name points as a JSON path, and
 * collects per-entry failures in errors instead of stopping. It then takes a sequence number from
 * the map's SEQUENCENO entry and returns either the JObject or gzip-compressed JSON text.
 * CreateJsonSchema infers a JSchema from a sample token, and UDTsFromJSON walks a JSchema
 * recursively, adding one StructDef per object to a shared list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using SELLELIN.valreNo.EditModel.Exceptions;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel
{
    public class JSONSchema : Schema
    {
        private static readonly log4net.ILog systemLog = log4net.LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Stored and saved here; 0 is the default and is not exported.
        /// </summary>
        public int MaxRows = 0;
        /// <summary>
        /// Option bits are kept as a raw number and passed on to uncompressed BFDocuments.
        /// </summary>
        private uint jsonOptions = 0;
        /// <summary>
        /// Template that each produced document starts from; entry names must resolve to existing
        /// tokens inside it.
        /// </summary>
        public JObject EmptyDoc;
        /// <summary>
        /// Names the top-level struct that UDTsFromJSON builds for an ordinary object schema.
        /// </summary>
        public static string BaseObjName = "Object";
        public static string BaseArrayName = "Array";
        public static uint BaseObjAdded = 1;
        public static uint BaseArrayAdded = 2;

        public override SchemaType SchemaType
        {
            get
            {
                return SchemaType.JSON;
            }
        }

        public uint JSONOptions
        {
            get { return jsonOptions; }
            set { jsonOptions = value; }
        }

        public JSONSchema(string name, uint jsonOptions)
            : base(name)
        {
            this.jsonOptions = jsonOptions;
        }

        public JSONSchema(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
            // EmptyDoc is expected as CDATA; the cast throws if its first text child is plain text
            // instead.
            var emptyDocTextEl = (XmlCDataSection)elem.SelectSingleNode("EmptyDoc/text()");

            // A missing or non-numeric JSONOptions attribute leaves the options at 0, because
            // TryParse writes 0 when it fails.
            uint.TryParse(elem.GetAttribute("JSONOptions"), out jsonOptions);

            string maxRows = elem.GetAttribute("MaxRows");

            if(!string.IsNullOrEmpty(maxRows))
            {
                MaxRows = int.Parse(maxRows, CultureInfo.InvariantCulture);
            }

            // A template that does not parse leaves EmptyDoc null, so GetDocument starts from an
            // empty object and every entry that has data fails its path lookup.
            if (emptyDocTextEl != null)
            {
                this.EmptyDoc = new JObject();
                try
                {
                    this.EmptyDoc = JObject.Parse(emptyDocTextEl.Value);
                }
                catch(Exception)
                {
                    //something is wrong with the document.
                    this.EmptyDoc = null;
                }
            }

        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement schema = base.Export(doc);
            schema.SetAttribute("Type", "JSONSchema");
            schema.SetAttribute("JSONOptions", this.jsonOptions.ToString());

            if (this.MaxRows != 0)
            {
                schema.SetAttribute("MaxRows", this.MaxRows.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }

            // The template is written back as CDATA so the constructor above can read it again.
            if (EmptyDoc != null)
            {
                //add the empty doc element
                string emptyText = JsonConvert.SerializeObject(EmptyDoc);

                var emptyDocEl = doc.CreateElement("EmptyDoc");
                emptyDocEl.AppendChild(doc.CreateCDataSection(emptyText));

                schema.AppendChild(emptyDocEl);
            }

            return schema;
        }

        public override BFDocument GetDocument(Schema inputSchema, BFDocument bfDoc, Map map, Dictionary<string, object> mappingContext, out List<string> errors)
        {
            errors = new List<string>();

            // The JObject copy constructor makes a deep copy, so writing values never changes
            // EmptyDoc between calls.
            var jsonDoc = this.EmptyDoc != null ? new JObject(this.EmptyDoc) : new JObject();

            // One frame stack is shared by all map entries in this call, including the SEQUENCENO
            // lookup below.
            var stack = new Stack<ForeachFrame>();

            foreach (JSONSchemaEntry entry in this.Entries)
            {
                try
                {
                    // The map entry with the same name supplies both the destination type and the
                    // value; if the map has no such entry, the null dereference is caught below
                    // and recorded as an error.
                    var map_entry = map.GetEntry(entry.Name);
                    var val = map_entry.DestType;
                    var data = map_entry.GetData(mappingContext, stack, inputSchema, bfDoc);

                    // Null data leaves the template's value in place.
                    if (data == null)
                    {
                        continue;
                    }

                    JToken valToken;

                    // Array types expect the map to deliver a List<object>. For the JSON base
                    // type, elements that are not JObject become null; other types wrap each
                    // element in a JValue.
                    if (val.ArrayDims != null)
                    {
                        var array = new JArray();

                        var list = (List<object>)data;

                        if (val.BaseType == Config.BaseType.JSON)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                var obj = list[i] as JObject;
                                array.Add(obj);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                var val_token = new JValue(list[i]);
                                array.Add(val_token);
                            }
                        }

                        valToken = array;
                    }
                    else
                    {
                        if (val.BaseType == Config.BaseType.JSON)
                        {
                            valToken = data as JObject;
                        }
                        else
                        {
                            valToken = new JValue(data);
                        }
                    }

                    string name = entry.Name;

                    // The entry name is a JSON path evaluated against the template, for example
                    // data.count; the target must already exist there.
                    var token = jsonDoc.SelectToken(name);

                    if (token == null)
                    {
                        throw new MappingException("Couldn't resolve JSON path in empty doc.");
                    }

                    // The text after the last dot is the property to overwrite, so data.count
                    // gives count; a name without dots is used whole.
                    int lastDotIdx = name.LastIndexOf('.');

                    string lastName;

                    if (lastDotIdx != -1)
                    {
                        lastName = name.Substring(lastDotIdx + 1);
                    }
                    else
                    {
                        lastName = name;
                    }

                    // A property value's Parent is its JProperty, and that property's Parent is
                    // the owning object, so indexing by lastName replaces the value in place; the
                    // root object has no parent and is skipped.
                    if (token.Parent != null && token.Parent.Parent != null)
                    {
                        token.Parent.Parent[lastName] = valToken;
                    }
                }
                catch (Exception e)
                {
                    // A failure is recorded with the entry name and the loop continues, so one bad
                    // entry does not stop the rest.
                    errors.Add("Error mapping data to " + entry.Name + ": " + e.Message);
                }
            }

            // Stays -1 when the map has no SEQUENCENO entry.
            int seq_no = -1;

            var seqEntry = map.GetEntry("SEQUENCENO");

            if (seqEntry != null)
            {
                // The value must be a boxed int, and this lookup sits outside the per-entry catch,
                // so a failure here leaves the method.
                seq_no = (int)seqEntry.GetData(mappingContext, stack, inputSchema, bfDoc);
            }

            // Only the uncompressed result carries jsonOptions; the compressed one holds bytes
            // only.
            if (!ZipDocument)
            {
                return new BFDocument(jsonDoc, bfDoc.Timestamp, seq_no, jsonOptions);
            }

            if (systemLog.IsInfoEnabled)
            {
                systemLog.Info("Start compression...");
            }

            byte[] compressedData = null;

            using (var output = new MemoryStream(100 * 1024))
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    // JSON text goes through a StreamWriter into the gzip stream; the writer is
                    // flushed first so its buffered characters reach the compressor.
                    var writer = new JsonTextWriter(new StreamWriter(gzip));

                    jsonDoc.WriteTo(writer);
                    writer.Flush();
                    gzip.Flush();
                }

                // Read after the gzip stream is disposed, so the gzip footer is included.
                compressedData = output.ToArray();
            }

            if (systemLog.IsInfoEnabled)
            {
                systemLog.Info("Done with compression...");
            }

            return new BFDocument(compressedData, bfDoc.Timestamp, seq_no);
        }

        private void SetValue(XmlDocument doc, string xpath, string value)
        {

        }

        #region JSON Generation

        /// <summary>
        /// Builds struct definitions from JSON Schema text, handling three shapes. An array gives a
        /// struct named after its item type plus Array. An object with exactly one object-typed
        /// property gives structs built from that property. Any other schema gives one struct named
        /// BaseObjName.
        /// </summary>
        public static List<StructDef> UDTsFromJSON(string udtName, string jsonContent)
        {
            var schema = JSchema.Parse(jsonContent);

            var list = new List<StructDef>();

            if (schema.Type == JSchemaType.Array)
            {
                //for an array just build a UDT out of the first entry
                var baseType = schema.Items[0].Type;

                // For example, an array of integers with maxItems 5 gives struct INTArray, holding
                // one member INT whose type is an INT64 array with dims {5}.
                string structName = JSchemaTypeToName(baseType.Value) + "Array";

                int mbrNum = 0;
                var top_mbr = new StructDef(structName, null);
                list.Add(top_mbr);

                //this is kind of hacked. we want a UDT for the actual base object, then an array of that UDT.
                //so call this function, but invent the base object with the name of the type
                CreateUDTEntryFromJSON(JSchemaTypeToName(baseType.Value), schema, top_mbr, ref mbrNum, list);

            }
            else if (schema.Properties.Count == 1 && schema.Properties.First().Value.Type == JSchemaType.Object)
            {
                //top level isn't an array or an object, like a single string entry at the top level.
                //sometimes you have a dict object, like a Dictionary<string, JObject>. The key is going
                //to be in the top level property

                foreach (var prop in schema.Properties)
                {
                    // Each property becomes its own struct, named by its key.
                    CreateUDTFromJSON(prop.Key, prop.Value, list);
                }
            }
            else
            {
                CreateUDTFromJSON(BaseObjName, schema, list);
            }

            return list;
        }

        /// <summary>
        /// The struct is added to udts before its members are built, so a parent comes before the
        /// structs made for its nested objects.
        /// </summary>
        private static void CreateUDTFromJSON(string name, JSchema jSchema, List<StructDef> udts)
        {
            var actJSchema = jSchema;

            StructDef top_mbr = new StructDef(name, null);
            udts.Add(top_mbr);

            // The counter is per struct and numbers the nested object members so their struct
            // names are unique.
            int mbrNum = 0;

            foreach (var prop in actJSchema.Properties)
            {
                CreateUDTEntryFromJSON(prop.Key, prop.Value, top_mbr, ref mbrNum, udts);
            }
        }

        /// <summary>
        /// Adds one member to structDef. An array is described by its first item schema and becomes
        /// one-dimensional, sized by maxItems, or int.MaxValue when that is absent.
        /// </summary>
        private static void CreateUDTEntryFromJSON(string name, JSchema jSchema, StructDef structDef, ref int mbrNum, List<StructDef> udts)
        {
            int numElems = 0;
            bool isArray = false;

            var actJSchema = jSchema;

            if (actJSchema.Type == JSchemaType.Array)
            {
                isArray = true;
                numElems = actJSchema.MaximumItems.HasValue ? (int)actJSchema.MaximumItems.Value : (numElems = int.MaxValue);
                actJSchema = actJSchema.Items[0];
            }

            // A nested object becomes its own struct named after the member plus a counter, so the
            // first object member pos gives struct pos_0; only object members advance mbrNum.
            if (actJSchema.Type == JSchemaType.Object)
            {
                //this is a structure, so make a new UDT
                //but the name must be unique
                //the object name will just be the unique containing structure + _mbrNum
                string objName = name + "_" + mbrNum++;

                CreateUDTFromJSON(objName, actJSchema, udts);

                // The member refers to the nested struct by its name.
                var mbr_type = new BinaryDataType(BinaryDataType.BinaryBaseType.STRUCT, objName);

                if (isArray)
                {
                    mbr_type.ArrayDims = new int[] { numElems };
                }

                var mbr = new StructMbr(name, mbr_type);
                structDef.StructMbrs.Add(mbr);
            }
            else
            {
                BinaryDataType mbr_type;

                // Booleans become bit booleans, numbers FLOAT64 and integers INT64; every other
                // type, including an untyped one, becomes a zero-length string.
                switch (actJSchema.Type)
                {
                    case JSchemaType.Boolean: mbr_type = new BinaryDataType(BinaryDataType.BinaryBaseType.BIT_BOOL, 0); break;
                    case JSchemaType.Number: mbr_type = BinaryDataType.FLOAT64; break;
                    case JSchemaType.Integer: mbr_type = BinaryDataType.INT64; break;
                    default: mbr_type = new BinaryDataType(BinaryDataType.BinaryBaseType.STRING, 0); break;
                }

                // Cloning gives this member its own instance, so setting ArrayDims below does not
                // affect BinaryDataType.FLOAT64, INT64 or another member's type.
                mbr_type = (BinaryDataType)mbr_type.Clone();

                if (isArray)
                {
                    mbr_type.ArrayDims = new int[] { numElems };
                }

                var mbr = new StructMbr(name, mbr_type);
                structDef.StructMbrs.Add(mbr);
            }
        }

        /// <summary>
        /// Undeclared names fall back to JsonMacroEntry, which accepts ROWCOUNT, SEQUENCENO and
        /// TIMESTAMP and throws for anything else.
        /// </summary>
        public override SchemaEntry GetEntry(string name)
        {
            var entry = base.GetEntry(name);

            if (entry != null)
            {
                return entry;
            }

            return new JsonMacroEntry(name);
        }

        /// <summary>
        /// Infers a JSchema from a sample token. An array is described by its first element and
        /// wrapped in an array schema whose MaximumItems is the sample's length, so [1,2,3] gives
        /// an array of integer with a maximum of 3.
        /// </summary>
        public static JSchema CreateJsonSchema(JToken tok)
        {
            int numElems = 1;
            bool isArray = false;

            if (tok is JArray)
            {
                isArray = true;
                var tokArr = tok as JArray;
                numElems = tokArr.Count;
                tok = tokArr[0];
            }

            JSchemaType type;

            // Null, date and any other token type fall back to string.
            switch (tok.Type)
            {
                case JTokenType.Object: type = JSchemaType.Object; break;
                case JTokenType.Boolean: type = JSchemaType.Boolean; break;
                case JTokenType.Integer: type = JSchemaType.Integer; break;
                case JTokenType.Float: type = JSchemaType.Number; break;
                case JTokenType.String:
                default: type = JSchemaType.String; break;
            }

            var jSchema = new JSchema()
            {
                Type = type
            };

            if (tok is JObject)
            {
                var jObj = tok as JObject;

                // Each property recurses, so nested objects and arrays get their own sub-schemas.
                foreach (var prop in jObj.Properties())
                {
                    jSchema.Properties.Add(prop.Name, CreateJsonSchema(prop.Value));
                }
            }

            if (isArray)
            {
                //wrap this in an array jSchema structure

                jSchema = new JSchema()
                {
                    Type = JSchemaType.Array,
                    Items = { jSchema },
                    MaximumItems = numElems
                };
            }

            return jSchema;
        }

        /// <summary>
        /// Objects, untyped values and anything not listed map to STRING.
        /// </summary>
        public static DataType JSchemaTypeToDataType(JSchemaType type)
        {
            switch (type)
            {
                case JSchemaType.Boolean: return DataType.BOOL;
                case JSchemaType.Number: return DataType.FLOAT64;
                case JSchemaType.Integer: return DataType.INT64;
                case JSchemaType.None:
                case JSchemaType.Object:
                case JSchemaType.String:
                default:
                    return DataType.STRING;
            }
        }

        /// <summary>
        /// Gives the type names that UDTsFromJSON uses for array structs, such as INT for integer.
        /// </summary>
        public static string JSchemaTypeToName(JSchemaType type)
        {
            switch (type)
            {
                case JSchemaType.Boolean: return "BOOL";
                case JSchemaType.Number: return "REAL";
                case JSchemaType.Integer: return "INT";
                case JSchemaType.None:
                case JSchemaType.Object:
                case JSchemaType.String:
                default:
                    return "STRING";
            }
        }
        #endregion
    }
}
