/*
 * Describes a binary field type as a BinaryBaseType plus an element size in bytes, layered on
 * DataType, which keeps the general base type, struct name and array dimensions. Every constructor
 * maps the binary type to the general type through BinaryBaseTypeToBaseType, so a value that has
 * no mapping fails during construction. Saving goes through SetAttributes: the base writes its
 * attributes first, then _BaseType is overwritten with the binary name. The XML constructor reads
 * that name back, defaults _EleSize to 4 and reads _BitId only when it is present. The static
 * instances give ready-made scalar types with fixed sizes.
 */
using System;
using System.Globalization;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// This class defines the data type used in data conversion. Examples are byte[], uint32, subset of a byte etc.
    /// </summary>
    public class BinaryDataType : DataType
    {
        /// <summary>
        /// The numbers are explicit: ANY_NUM, BLOB and STRUCT lie outside the 1 to 22 run. The XML
        /// form stores the member name, not the number.
        /// </summary>
        public enum BinaryBaseType
        {
            BIT_BOOL = 1,
            BYTE_BOOL = 2,
            BYTE = 3,
            WORD = 4,
            DWORD = 5,
            QWORD = 6,
            INT8 = 7,
            INT16 = 8,
            INT32 = 9,
            INT64 = 10,
            UINT8 = 11,
            UINT16 = 12,
            UINT32 = 13,
            UINT64 = 14,
            FLOAT32 = 15,
            FLOAT64 = 16,
            CHAR = 17,
            WCHAR = 18,
            STRING = 19,
            WSTRING = 20,
            DATETIME = 21,
            BIT = 22,
            ANY_NUM = 1000,
            BLOB = 1001,
            STRUCT = -1
        }

        /// <summary>
        /// Each of these is one shared object whose properties have public setters, so a change
        /// made through one reference is seen by every user of that field.
        /// </summary>
        public static readonly BinaryDataType CHAR = new BinaryDataType(BinaryBaseType.CHAR, null, 1);
        public static readonly BinaryDataType BYTE_BOOL = new BinaryDataType(BinaryBaseType.BYTE_BOOL, null, 1);
        public static readonly BinaryDataType INT8 = new BinaryDataType(BinaryBaseType.INT8, null, 1);
        public static readonly BinaryDataType INT16 = new BinaryDataType(BinaryBaseType.INT16, null, 2);
        public static readonly BinaryDataType INT32 = new BinaryDataType(BinaryBaseType.INT32, null, 4);
        public static readonly BinaryDataType INT64 = new BinaryDataType(BinaryBaseType.INT64, null, 8);
        public static readonly BinaryDataType UINT8 = new BinaryDataType(BinaryBaseType.UINT8, null, 1);
        public static readonly BinaryDataType UINT16 = new BinaryDataType(BinaryBaseType.UINT16, null, 2);
        public static readonly BinaryDataType UINT32 = new BinaryDataType(BinaryBaseType.UINT32, null, 4);
        public static readonly BinaryDataType UINT64 = new BinaryDataType(BinaryBaseType.UINT64, null, 8);
        public static readonly BinaryDataType FLOAT32 = new BinaryDataType(BinaryBaseType.FLOAT32, null, 4);
        public static readonly BinaryDataType FLOAT64 = new BinaryDataType(BinaryBaseType.FLOAT64, null, 8);
        public static readonly BinaryDataType BYTE = new BinaryDataType(BinaryBaseType.BYTE, null, 1);
        public static readonly BinaryDataType WORD = new BinaryDataType(BinaryBaseType.WORD, null, 2);
        public static readonly BinaryDataType DWORD = new BinaryDataType(BinaryBaseType.DWORD, null, 4);

        /// <summary>
        /// Several binary types collapse onto one base type. BIT_BOOL and BYTE_BOOL both give BOOL;
        /// BYTE, WORD, DWORD and QWORD give the unsigned ints of the same width. Any value not
        /// listed throws ConfigException.
        /// </summary>
        public static Config.BaseType BinaryBaseTypeToBaseType(BinaryBaseType type)
        {
            // For example, WORD maps to UINT16 and QWORD to UINT64, so the general type loses the
            // distinction between the bit-pattern and integer forms of the same width.
            switch (type)
            {
                case BinaryBaseType.BIT_BOOL:
                case BinaryBaseType.BYTE_BOOL:
                    return Config.BaseType.BOOL;
                case BinaryBaseType.BIT:
                    return Config.BaseType.BIT;
                case BinaryBaseType.BYTE:
                    return Config.BaseType.UINT8;
                case BinaryBaseType.CHAR:
                    return Config.BaseType.CHAR;
                case BinaryBaseType.DWORD:
                    return Config.BaseType.UINT32;
                case BinaryBaseType.FLOAT32:
                    return Config.BaseType.FLOAT32;
                case BinaryBaseType.FLOAT64:
                    return Config.BaseType.FLOAT64;
                case BinaryBaseType.INT16:
                    return Config.BaseType.INT16;
                case BinaryBaseType.INT32:
                    return Config.BaseType.INT32;
                case BinaryBaseType.INT64:
                    return Config.BaseType.INT64;
                case BinaryBaseType.INT8:
                    return Config.BaseType.INT8;
                case BinaryBaseType.QWORD:
                    return Config.BaseType.UINT64;
                case BinaryBaseType.STRING:
                    return Config.BaseType.STRING;
                case BinaryBaseType.STRUCT:
                    return Config.BaseType.STRUCT;
                case BinaryBaseType.UINT16:
                    return Config.BaseType.UINT16;
                case BinaryBaseType.UINT32:
                    return Config.BaseType.UINT32;
                case BinaryBaseType.UINT64:
                    return Config.BaseType.UINT64;
                case BinaryBaseType.UINT8:
                    return Config.BaseType.UINT8;
                case BinaryBaseType.WCHAR:
                    return Config.BaseType.WCHAR;
                case BinaryBaseType.WORD:
                    return Config.BaseType.UINT16;
                case BinaryBaseType.WSTRING:
                    return Config.BaseType.WSTRING;
                case BinaryBaseType.DATETIME:
                    return Config.BaseType.DATETIME;
                case BinaryBaseType.BLOB:
                    return Config.BaseType.BLOB;
                case BinaryBaseType.ANY_NUM:
                    return Config.BaseType.ANY_NUM;
                default:
                    throw new ConfigException("Unexpected BinaryBaseType: " + type);
            }
        }

        /// <summary>
        /// Binary type kept alongside the general BaseType that the base class holds.
        /// </summary>
        private BinaryBaseType binBaseType;
        /// <summary>
        /// Size of one element in bytes; the whole field's size is derived from it in DataSize.
        /// </summary>
        private int elementSize;

        /// <summary>BitId for Struct subelements</summary>
        public int BitId;

        public BinaryBaseType BinBaseType { get { return binBaseType; } set { binBaseType = value; } }
        public int ElementSize { get { return elementSize; } set { elementSize = value; } }

        /// <summary>
        /// For example, an ElementSize of 4 with NumElems of 10 (NumElems comes from the base
        /// class) gives 40 bytes.
        /// </summary>
        public int DataSize { get { return NumElems * elementSize; } }

        /// <summary>
        /// Scalars pass a null structName; the mapped general type goes to the base constructor,
        /// and the binary type is stored here.
        /// </summary>
        public BinaryDataType(BinaryBaseType binaryBaseType, string structName, int size)
            : base(BinaryBaseTypeToBaseType(binaryBaseType), structName)
        {
            this.binBaseType = binaryBaseType;
            this.ElementSize = size;
        }

        public BinaryDataType(BinaryBaseType binaryBaseType, string structName, int size, int[] arrayDims)
            : base(BinaryBaseTypeToBaseType(binaryBaseType), structName, arrayDims)
        {
            this.binBaseType = binaryBaseType;
            this.ElementSize = size;
        }

        /// <summary>
        /// A structure type; its size comes from the StructDef the name resolves to.
        /// </summary>
        public BinaryDataType(BinaryBaseType binaryBaseType, string structName)
            : this(binaryBaseType, structName, 0)
        {
        }

        /// <summary>
        /// Same as the first constructor but without a struct name or array dimensions; this one
        /// assigns the field directly rather than through ElementSize.
        /// </summary>
        public BinaryDataType(BinaryBaseType binaryBaseType, int elementSize)
            : base(BinaryBaseTypeToBaseType(binaryBaseType))
        {
            this.binBaseType = binaryBaseType;
            this.elementSize = elementSize;
        }

        /// <summary>
        /// No base arguments are passed here, so BaseType, StructName and ArrayDims are filled in
        /// from the element after the parameterless base constructor runs.
        /// </summary>
        public BinaryDataType(XmlElement elem)
        {
            // _BaseType holds the BinaryBaseType name that SetAttributes writes over the base
            // class's name.
            this.binBaseType = (BinaryBaseType)Enum.Parse(typeof(BinaryBaseType), elem.GetAttribute("_BaseType"));
            // The general type is recomputed from the binary type instead of being read, so the
            // two always agree after a load.
            BaseType = BinaryBaseTypeToBaseType(binBaseType);
            this.StructName = elem.GetAttribute("_StructName");
            this.ArrayDims = Util.GetArrayDims(elem);

            string eleSize = elem.GetAttribute("_EleSize");
            if (string.IsNullOrEmpty(eleSize))
            {
                // An element without _EleSize gets 4 bytes per element, whatever its binary type.
                elementSize = 4;
            }
            else
            {
                elementSize = int.Parse(eleSize, CultureInfo.InvariantCulture.NumberFormat);
            }

            string bitId = elem.GetAttribute("_BitId");
            // BitId is read only when present, otherwise it stays 0; SetAttributes writes it only
            // for BIT_BOOL.
            if (!string.IsNullOrEmpty(bitId))
            {
                BitId = int.Parse(bitId, CultureInfo.InvariantCulture.NumberFormat);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement returnVal = base.Export(doc);
            // The "Type" attribute marks the element as binary for ConfigObjectFactory.CreateDataType.
            returnVal.SetAttribute("Type", "BinaryDataType");
            return returnVal;
        }

        public override void SetAttributes(XmlElement elem)
        {
            base.SetAttributes(elem);
            // This must come after the base call: it replaces the base type name with the binary
            // enum name, which the XML constructor parses.
            elem.SetAttribute("_BaseType", binBaseType.ToString());
            // Written with the invariant number format so that the XML constructor's int.Parse
            // reads it back unchanged.
            elem.SetAttribute("_EleSize", elementSize.ToString(CultureInfo.InvariantCulture.NumberFormat));

            if (this.binBaseType == BinaryBaseType.BIT_BOOL)
            {
                elem.SetAttribute("_BitId", BitId.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
        }

        /// <summary>Compare two binary data types (including element size and array dimensions).</summary>
        public static bool compareDataTypes(BinaryDataType data1, BinaryDataType data2)
        {
            // This compares the general BaseType, not BinBaseType, so BYTE and UINT8 with size 1
            // and the same dimensions count as equal. BitId and StructName are not compared.
            if (data1.BaseType == data2.BaseType && data1.ElementSize == data2.ElementSize)
            {
                return ArrayUtility<int>.isEqual(data1.ArrayDims, data2.ArrayDims);
            }
            return false;
        }
    }
}
