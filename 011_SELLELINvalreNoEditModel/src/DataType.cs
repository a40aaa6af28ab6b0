/*
 * Describes the type of a configured value: a base type, optionally a struct by name, array
 * dimensions, and an XML UI schema that is either referenced by path or embedded. Instances are
 * read from a DataType XML element and written back through Export and SetAttributes. After
 * loading, ResolveReferences must run to link StructName to a StructDef and XmlSchemaPath to a
 * UISchema, because the struct branches of CreateXSDElement and CreateJsonSchemaElement
 * dereference that StructDef. A resolved type can then be turned into an XSD, a JSON schema, a
 * binary layout or a default value, and setting ArrayDims keeps NumElems and RemainingElems in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using Newtonsoft.Json.Schema;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class DataType : IXMLExportable, ICloneable
    {
        public static readonly string SCHEMA_NS = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// These predefined instances are single shared objects whose members are all settable, so
        /// changing one changes it for every holder; Clone gives a separate copy to modify.
        /// </summary>
        public static readonly DataType STRING = new DataType(Config.BaseType.STRING);
        public static readonly DataType CHAR = new DataType(Config.BaseType.CHAR);
        public static readonly DataType BOOL = new DataType(Config.BaseType.BOOL);
        public static readonly DataType INT8 = new DataType(Config.BaseType.INT8);
        public static readonly DataType INT16 = new DataType(Config.BaseType.INT16);
        public static readonly DataType INT32 = new DataType(Config.BaseType.INT32);
        public static readonly DataType INT64 = new DataType(Config.BaseType.INT64);
        public static readonly DataType UINT8 = new DataType(Config.BaseType.UINT8);
        public static readonly DataType UINT16 = new DataType(Config.BaseType.UINT16);
        public static readonly DataType UINT32 = new DataType(Config.BaseType.UINT32);
        public static readonly DataType UINT64 = new DataType(Config.BaseType.UINT64);
        public static readonly DataType FLOAT32 = new DataType(Config.BaseType.FLOAT32);
        public static readonly DataType FLOAT64 = new DataType(Config.BaseType.FLOAT64);
        public static readonly DataType DECIMAL = new DataType(Config.BaseType.DECIMAL);
        public static readonly DataType DATETIME = new DataType(Config.BaseType.DATETIME);

        public static readonly DataType BLOB = new DataType(Config.BaseType.BLOB);
        public static readonly DataType REFCURSOR = new DataType(Config.BaseType.REFCURSOR);

        /// <summary>
        /// This is the only predefined instance with autoXmlSchema set, so its schema travels as a
        /// child UISchema element instead of being looked up by path.
        /// </summary>
        public static readonly DataType AUTOXMLSCHEMA = new DataType(Config.BaseType.XML, true);

        public static readonly DataType BIT = new DataType(Config.BaseType.BIT);

        private Config.BaseType baseType;
        public Config.BaseType BaseType
        {
            get { return baseType; }
            set { baseType = value; }
        }
        /// <summary>
        /// Unlike ToString, this ignores StructName and array dimensions and reports only "Object"
        /// or the enum name.
        /// </summary>
        public string TypeString()
        {
            if (ObjectType)
                return "Object";
            else
                return BaseType.ToString();
        }

        public const bool AUTO_XML_SCHEMA = true;
        /// <summary>
        /// When true, the constructor reads the schema from a UISchema child, Export writes it back
        /// there, and ResolveReferences keeps it when there is no path to resolve.
        /// </summary>
        public bool autoXmlSchema;

        public bool ObjectType;
        public string StructName;
        private StructDef structDef;
        public StructDef StructDef
        {
            get { return structDef; }
            set { structDef = value; }
        }

        public string XmlSchemaPath;
        public UISchema XmlSchema;
        public string XmlSubPath;  // The portion of the XML schema to get the UI elements from. This allows the same schema file to be shared between multiple messages, but with only part of the schema used for each mesage
        
        private int[] arrayDims;
        public int[] ArrayDims
        {
            get { return arrayDims; }
            // Products are accumulated from the last dimension backwards, so RemainingElems[i] is
            // the element count spanned by dimension i and everything after it; for {2,3,4} the
            // loop gives remainingElems {24,12,4} and NumElems 24. A null value sets NumElems to
            // 1, and a zero dimension makes it 0.
            set
            {
                arrayDims = value;
                numElems = 1;
                if (arrayDims != null)
                {
                    remainingElems = new int[arrayDims.Length];
                    for (int i = arrayDims.Length - 1; i >= 0; i--)
                    {
                        numElems *= arrayDims[i];
                        remainingElems[i] = numElems;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at 1 so a scalar counts as a single element.
        /// </summary>
        private int numElems = 1;
        public int NumElems { get { return numElems; } }

        private int[] remainingElems;
        public int[] RemainingElems { get { return remainingElems; } }

        public DataType()
        {
        }

        public DataType(Config.BaseType bType)
        {
            baseType = bType;
        }
        public DataType(Config.BaseType bType, bool autoXmlSchema)
        {
            baseType = bType;
            this.autoXmlSchema = autoXmlSchema;
        }

        /// <summary>
        /// Constructor for STRUCT instances
        /// </summary>
        public DataType(Config.BaseType bType, string structName)
        {
            baseType = bType;
            StructName = structName;
        }

        /// <summary>
        /// A one-dimensional array of numElems elements (the functoids' array parameters).
        /// </summary>
        public DataType(Config.BaseType bType, string structName, int numElems)
            : this(bType, structName, new int[] { numElems })
        {
        }

        /// <summary>
        /// Constructor for arrays of STRUCT
        /// </summary>
        public DataType(Config.BaseType bType, string structName, int[] dimensions)
        {
            baseType = bType;
            StructName = structName;
            // Assigned through the property rather than the field so NumElems and RemainingElems
            // are computed.
            ArrayDims = dimensions;
        }

        public DataType(XmlElement elem)
        {
            // GetAttribute yields an empty string for a missing attribute, so a missing _BaseType
            // falls back to INT32 and the string fields become empty rather than null;
            // SetAttributes and ToString test IsNullOrEmpty, so such values are simply not written
            // back.
            string baseTypeStr = elem.GetAttribute("_BaseType");
            if (String.IsNullOrEmpty(baseTypeStr))
            {
                baseType = Config.BaseType.INT32;
            }
            else
            {
                baseType = Config.StringToBaseType(baseTypeStr);
            }
            // TryParse leaves the flag false when the attribute is missing or is not a boolean;
            // Boolean.ToString writes "True"/"False", which it reads back.
            System.Boolean.TryParse(elem.GetAttribute("ObjectType"), out this.ObjectType);
            StructName = elem.GetAttribute("_StructName");
            XmlSchemaPath = elem.GetAttribute("XmlSchemaPath");
            XmlSubPath = elem.GetAttribute("XmlSubPath");

            System.Boolean.TryParse(elem.GetAttribute("AutoXmlSchema"), out this.autoXmlSchema);
            // Only an auto schema is read here; a path-based schema stays null until
            // ResolveReferences looks it up, and StructDef is likewise left unset.
            if (autoXmlSchema)
            {
                XmlElement schemaElem = (XmlElement)elem.SelectSingleNode("UISchema");
                if (schemaElem != null)
                {
                    XmlSchema = new UIRootXMLSchema(new ConfigObjectFactory(), schemaElem);
                }
            }

            ArrayDims = Util.GetArrayDims(elem);
        }

        public virtual XmlElement Export(XmlDocument doc)
        {
            XmlElement dataTypeElement = doc.CreateElement("DataType");
            SetAttributes(dataTypeElement);

            // A schema resolved from XmlSchemaPath is not exported, only its path via
            // SetAttributes; the schema element is embedded only for auto schemas.
            if (autoXmlSchema)
            {
                dataTypeElement.SetAttribute("AutoXmlSchema", autoXmlSchema.ToString());

                if (XmlSchema != null)
                {
                    dataTypeElement.AppendChild(XmlSchema.Export(doc));
                }

            }
            return dataTypeElement;
        }

        /// <summary>
        /// MemberwiseClone copies every field shallowly, so the arrayDims copy is assigned straight
        /// to the field and the NumElems and RemainingElems values copied from the original are
        /// kept; StructDef stays a shared reference.
        /// </summary>
        public virtual object Clone()
        {
            DataType ret = this.MemberwiseClone() as DataType;
            if (arrayDims != null)
            {
                ret.arrayDims = new int[arrayDims.Length];
                for (int i = 0; i < arrayDims.Length; i++)
                {
                    ret.arrayDims[i] = arrayDims[i];
                }
            }
            // An embedded schema is rebuilt through the UIRootXMLSchema constructor, while a
            // schema resolved by path is left as the reference MemberwiseClone copied.
            if (autoXmlSchema && XmlSchema != null)
            {
                ret.XmlSchema = new UIRootXMLSchema(XmlSchema);
            }
            return ret;
        }

        public virtual void SetAttributes(XmlElement elem)
        {
            elem.SetAttribute("_BaseType", Config.BaseTypeToString(baseType));
            elem.SetAttribute("ObjectType", ObjectType.ToString());
            if (!String.IsNullOrEmpty(StructName))
            {
                elem.SetAttribute("_StructName", StructName);
            }

            if (!String.IsNullOrEmpty(XmlSchemaPath))
            {
                elem.SetAttribute("XmlSchemaPath", XmlSchemaPath);
            }
            if (!string.IsNullOrEmpty(XmlSubPath))
            {
                elem.SetAttribute("XmlSubPath", XmlSubPath);
            }

            // Invariant formatting keeps the numbers readable regardless of locale; only the first
            // three dimensions are written, so {4,2} gives _xDim="4" and _yDim="2".
            if (arrayDims != null)
            {
                elem.SetAttribute("_xDim", arrayDims[0].ToString(CultureInfo.InvariantCulture.NumberFormat));
                if (arrayDims.Length > 1)
                {
                    elem.SetAttribute("_yDim", arrayDims[1].ToString(CultureInfo.InvariantCulture.NumberFormat));
                    if (arrayDims.Length > 2)
                    {
                        elem.SetAttribute("_zDim", arrayDims[2].ToString(CultureInfo.InvariantCulture.NumberFormat));
                    }
                }
            }
        }

        /// <summary>
        /// Links StructName to a StructDef and XmlSchemaPath to a UISchema. Non-struct types get
        /// StructDef cleared. When both steps fail, reasonInvalid holds only the schema message,
        /// because that step runs second. A null config also clears XmlSchema, except an
        /// embedded auto schema.
        /// </summary>
        public bool ResolveReferences(Config config, ObsConfigObjCollection<StructDef> structDefs, out string reasonInvalid)
        {
            bool success = true;
            reasonInvalid = null;
            // Clearing StructDef for non-struct types stops a type changed away from STRUCT from
            // keeping its old definition; a null structDefs counts as a failed lookup.
            if (BaseType == Config.BaseType.STRUCT)
            {
                // Resolve structure reference
                StructDef structDef;
                if (structDefs != null && (structDefs.TryGetValue(StructName, out structDef)))
                {
                    StructDef = structDef;
                }
                else
                {
                    success = false;
                    reasonInvalid = "Couldn't resolve struct " + StructName;
                }
            }
            else
            {
                StructDef = null;
            }

            // With a path and a config the resolved schema replaces XmlSchema even when
            // autoXmlSchema is set, discarding an embedded schema.
            if (!String.IsNullOrEmpty(XmlSchemaPath) && config != null)
            {
                XmlSchema = config.ResolveUISchema(XmlSchemaPath);
                if (XmlSchema == null)
                {
                    success = false;
                    reasonInvalid = "Couldn't resolve XML schema " + XmlSchemaPath;
                }
                else if (!string.IsNullOrEmpty(XmlSubPath))
                {
                    // The sub-path is only checked for existence here; XmlSchema keeps the whole
                    // root schema and the parsed child is discarded.
                    if (XmlSchema.ParseChild(XmlSubPath) == null)
                    {
                        success = false;
                        reasonInvalid = "Couldn't find element " + XmlSubPath + " in schema " + XmlSchemaPath;
                    }
                }

            }
            else if (!autoXmlSchema)
            {
                XmlSchema = null;
            }

            return success;
        }

        /// <summary>
        /// StructName takes precedence over the base type name, and dimensions are appended
        /// comma-separated, so a STRUCT "Pos" with {3,2} prints "Pos[3,2]" and a scalar INT32
        /// prints "INT32".
        /// </summary>
        public override string ToString()
        {
            string str;
            string arrStr = "";
            if (!String.IsNullOrEmpty(StructName))
            {
                str = StructName;
            }
            else
            {
                str = BaseType.ToString();
            }
            if (arrayDims != null && arrayDims.Length != 0)
            {
                arrStr = "[" + arrayDims[0].ToString();
                for (int i = 1; i < arrayDims.Length; i++)
                {
                    arrStr = arrStr + "," + arrayDims[i].ToString();
                }
                arrStr += "]";
            }
            return str + arrStr;
        }

        /// <summary>
        /// Each supported base type maps to a binary type with its size in bytes, such as INT16 to
        /// 2; DECIMAL, STRING, DATETIME, STRUCT and other unlisted types yield null, which callers
        /// must handle. Array dimensions and StructName are not carried over.
        /// </summary>
        public BinaryDataType ConvertToBinaryDataType()
        {
            switch (BaseType)
            {
                case Config.BaseType.BOOL:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.BYTE_BOOL, 1);
                case Config.BaseType.FLOAT32:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.FLOAT32, 4);
                case Config.BaseType.FLOAT64:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.FLOAT64, 8);
                case Config.BaseType.INT8:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.INT8, 1);
                case Config.BaseType.CHAR:  // CHAR is carried as a 1-byte BYTE
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.BYTE, 1);
                case Config.BaseType.INT16:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.INT16, 2);
                case Config.BaseType.INT32:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.INT32, 4);
                case Config.BaseType.INT64:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.INT64, 8);
                case Config.BaseType.UINT8:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.UINT8, 1);
                case Config.BaseType.UINT16:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.UINT16, 2);
                case Config.BaseType.UINT32:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.UINT32, 4);
                case Config.BaseType.UINT64:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.UINT64, 8);
                case Config.BaseType.BIT:
                    return new BinaryDataType(BinaryDataType.BinaryBaseType.BIT, 1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Arrays of any base type start as an empty list. Scalars get a boxed zero of the exact
        /// CLR type, because unboxing must name that type, for example a boxed Int16 can only be
        /// unboxed as Int16. BIT defaults to uint; unlisted types give null.
        /// </summary>
        public object DefaultValue()
        {
            if (arrayDims != null)
            {
                return new List<object>();
            }

            switch (baseType)
            {
                case Config.BaseType.BOOL:
                    return false;
                case Config.BaseType.FLOAT32:
                    return 0.0f;
                case Config.BaseType.FLOAT64:
                    return 0.0;
                case Config.BaseType.DECIMAL:
                    return Decimal.Zero;
                case Config.BaseType.CHAR:
                    return '\0';
                case Config.BaseType.INT8:
                    return (SByte)0;
                case Config.BaseType.INT16:
                    return (Int16)0;
                case Config.BaseType.INT32:
                    return (Int32)0;
                case Config.BaseType.INT64:
                    return (Int64)0;
                case Config.BaseType.UINT8:
                    return (byte)0;
                case Config.BaseType.UINT16:
                    return (UInt16)0;
                case Config.BaseType.UINT32:
                    return (UInt32)0;
                case Config.BaseType.UINT64:
                    return (UInt64)0;
                case Config.BaseType.STRING:
                    return "";
                case Config.BaseType.BIT:
                    return (uint)0;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Arrays are wrapped in an element named "message" with a complexType and sequence;
        /// scalars sit directly under the schema element. For INT32 with {5} and name "v" the
        /// result is schema/element(message)/complexType/sequence/element(v, xsd:int, maxOccurs=5).
        /// </summary>
        public XmlDocument CreateXSD(string elemName)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement topElem = doc.CreateElement("xsd", "schema", SCHEMA_NS);
            doc.AppendChild(topElem);
            XmlElement curElem = topElem;
            if (arrayDims != null)
            {
                XmlElement msgElem = doc.CreateElement("xsd", "element", SCHEMA_NS);
                msgElem.SetAttribute("name", "message");
                curElem.AppendChild(msgElem);
                XmlElement msgComplex = doc.CreateElement("xsd", "complexType", SCHEMA_NS);
                msgElem.AppendChild(msgComplex);
                XmlElement seqElem = doc.CreateElement("xsd", "sequence", SCHEMA_NS);
                msgComplex.AppendChild(seqElem);
                curElem = seqElem;
            }

            curElem.AppendChild(CreateXSDElement(doc, elemName));

            return doc;
        }

        /// <summary>
        /// Unsigned types map to the next wider signed XSD type so their full range fits, e.g.
        /// UINT8 up to 255 exceeds xsd:byte's 127 and becomes xsd:short. Multi-dimensional arrays
        /// and unlisted base types such as DECIMAL or DATETIME throw.
        /// </summary>
        public XmlElement CreateXSDElement(XmlDocument doc, string elemName)
        {
            int arrayCount = 1;
            if (ArrayDims != null)
            {
                if (ArrayDims.Length != 1)
                {
                    throw new Exception("Can't convert multi-dimensional arrys to XML");
                }

                arrayCount = ArrayDims[0];
            }
            string xsdTypeStr = null;
            switch (BaseType)
            {
                case Config.BaseType.BOOL:
                    xsdTypeStr = "xsd:boolean";
                    break;
                case Config.BaseType.INT8:
                case Config.BaseType.BIT:  // Not really supported
                    xsdTypeStr = "xsd:byte";
                    break;
                case Config.BaseType.INT16:
                case Config.BaseType.UINT8:
                    xsdTypeStr = "xsd:short";
                    break;
                case Config.BaseType.INT32:
                case Config.BaseType.UINT16:
                    xsdTypeStr = "xsd:int";
                    break;
                case Config.BaseType.INT64:
                case Config.BaseType.UINT32:
                case Config.BaseType.UINT64:
                    xsdTypeStr = "xsd:long";
                    break;
                case Config.BaseType.FLOAT32:
                    xsdTypeStr = "xsd:float";
                    break;
                case Config.BaseType.FLOAT64:
                    xsdTypeStr = "xsd:double";
                    break;
                case Config.BaseType.CHAR:
                case Config.BaseType.STRING:
                    xsdTypeStr = "xsd:string";
                    break;
                case Config.BaseType.STRUCT:
                    break;
                default:
                    throw new Exception("Mapping from " + BaseType.ToString() + " to XML is not supported");
            }

            XmlElement ret;
            if (BaseType == Config.BaseType.STRUCT)
            {
                // StructDef must already be linked by ResolveReferences; the name is then set
                // below for both branches.
                ret = StructDef.CreateXSDElementForStruct(doc);
            }
            else
            {
                ret = doc.CreateElement("xsd", "element", SCHEMA_NS);
                ret.SetAttribute("type", xsdTypeStr);
            }
            ret.SetAttribute("name", elemName);
            // A one-element array gets no maxOccurs, so its schema is the same as a scalar's.
            if (arrayCount != 1)
            {
                ret.SetAttribute("maxOccurs", arrayCount.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            return ret;
        }

        public JSchema CreateJsonSchema(string elemName)
        {
            JSchema docSchema = new JSchema();
            // A struct becomes a top-level property named elemName, whereas any other type is
            // nested inside an object under JSONSchema.BaseObjName.
            if (BaseType == Config.BaseType.STRUCT)
            {
                docSchema.Properties.Add(elemName, this.CreateJsonSchemaElement());
            }
            else
            {
                JSchema baseSchema = new JSchema();
                baseSchema.Type = JSchemaType.Object;
                docSchema.Properties.Add(JSONSchema.BaseObjName, baseSchema);
                baseSchema.Properties.Add(elemName, this.CreateJsonSchemaElement());
            }
            return docSchema;
        }

        public JSchema CreateJsonSchemaElement()
        {
            int arrayCount = 1;
            if (ArrayDims != null)
            {
                if (ArrayDims.Length != 1)
                {
                    throw new Exception("Can't convert multi-dimensional arrys to JSON");
                }
                arrayCount = ArrayDims[0];
            }

            JSchemaType jsonType;
            switch (BaseType)
            {
                case Config.BaseType.BOOL:
                    jsonType = JSchemaType.Boolean;
                    break;
                case Config.BaseType.INT8:
                case Config.BaseType.INT16:
                case Config.BaseType.INT32:
                case Config.BaseType.INT64:
                case Config.BaseType.UINT8:
                case Config.BaseType.UINT16:
                case Config.BaseType.UINT32:
                case Config.BaseType.UINT64:
                case Config.BaseType.BIT:  // Not really supported
                    jsonType = JSchemaType.Integer;
                    break;
                case Config.BaseType.FLOAT32:
                case Config.BaseType.FLOAT64:
                    jsonType = JSchemaType.Number;
                    break;
                case Config.BaseType.CHAR:
                case Config.BaseType.STRING:
                    jsonType = JSchemaType.String;
                    break;
                case Config.BaseType.STRUCT:
                    jsonType = JSchemaType.Object;
                    break;
                default:
                    throw new Exception("Mapping from " + BaseType.ToString() + " to JSON is not supported");
            }
            JSchema elemSchema = new JSchema();
            elemSchema.Type = jsonType;

            if (BaseType == Config.BaseType.STRUCT)
            {
                // Recurses into each member's own type, so nested structs and member arrays are
                // expanded; this needs structDef set by ResolveReferences.
                foreach (StructMbr curMbr in structDef.StructMbrs)
                {
                    elemSchema.Properties.Add(curMbr.Name, curMbr.Type.CreateJsonSchemaElement());
                }
            }

            // The element schema becomes the item schema of an array limited by MaximumItems only;
            // no minimum is set, and a count of 1 produces no array wrapper.
            if (arrayCount != 1)
            {
                elemSchema = new JSchema
                {
                    Type = JSchemaType.Array,
                    MaximumItems = arrayCount,
                    Items = { elemSchema },
                };
            }
            return elemSchema;
        }

        public static bool compareDataTypes(DataType data1, DataType data2)
        {
            // StructName is not compared, so two STRUCT types naming different structs are equal
            // when their dimensions match. Element size is checked only when both are
            // BinaryDataType; if just one is, it is ignored.
            if (data1.BaseType == data2.BaseType && ArrayUtility<int>.isEqual(data1.ArrayDims, data2.ArrayDims))
            {
                BinaryDataType bin1 = data1 as BinaryDataType;
                BinaryDataType bin2 = data2 as BinaryDataType;

                if (bin1 != null && bin2 != null && bin1.ElementSize != bin2.ElementSize)
                {
                    return false;
                }

                return true;
            }
            return false;
        }
    }
}
