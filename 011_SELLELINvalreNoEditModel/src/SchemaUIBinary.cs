/*
 * Reads and writes typed values in flat byte buffers according to a binary schema. A schema entry
 * takes its value from a document's byte data at the entry's Offset. It decodes the bytes
 * according to the entry's BinaryDataType, turning a one-dimensional array into a list of values.
 * The schema does the reverse in BuildBinaryBlock. It sizes a zeroed buffer to fit every entry,
 * then asks the map for each entry's value and encodes it at that entry's offset.
 * Multi-dimensional arrays are written by recursing through the dimensions.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel
{
    public abstract class AbstractBinarySchemaEntry : SchemaEntry
    {
        protected BinaryDataType type;
        public override DataType Type
        {
            get { return type; }
            // The cast throws when a non-binary DataType is assigned.
            set { type = (BinaryDataType)value; }
        }
        public abstract int Offset { get; }

        public AbstractBinarySchemaEntry() { }
        public AbstractBinarySchemaEntry(String name, BinaryDataType type)
            : base(name, type)
        {
        }
        public AbstractBinarySchemaEntry(XmlElement elem)
            : base(elem)
        {
        }

        public override object GetData(BFDocument doc)
        {
            // The document's Data must be a byte array, or the cast throws.
            return GetData((byte[])doc.Data);
        }
        public Object GetData(byte[] buf)
        {
            // Arrays are checked before the base type, so an array of any element type goes
            // through GetArrayData.
            if (type.ArrayDims != null)
                return GetArrayData(buf, this.Offset);
            switch (type.BinBaseType)
            {
                case BinaryDataType.BinaryBaseType.BIT_BOOL:
                    return Util.BitBoolFromBytes(buf, this.Offset, type.ElementSize, type.BitId);
                case BinaryDataType.BinaryBaseType.BYTE_BOOL:
                    // Any nonzero byte reads as true.
                    return !(buf[this.Offset] == 0);
                case BinaryDataType.BinaryBaseType.BYTE:
                case BinaryDataType.BinaryBaseType.UINT8:
                    return buf[this.Offset];
                case BinaryDataType.BinaryBaseType.WORD:
                case BinaryDataType.BinaryBaseType.UINT16:
                    return Util.Uint16FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.DWORD:
                case BinaryDataType.BinaryBaseType.UINT32:
                    return Util.Uint32FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.QWORD:
                case BinaryDataType.BinaryBaseType.UINT64:
                    return Util.Uint64FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.INT8:
                    // The byte is reinterpreted as signed, so 200 reads as -56.
                    return (sbyte)buf[this.Offset];
                case BinaryDataType.BinaryBaseType.INT16:
                    return Util.Int16FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.INT32:
                    return Util.Int32FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.INT64:
                    return Util.Int64FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.FLOAT32:
                    return Util.Float32FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.FLOAT64:
                    return Util.Float64FromBytes(buf, this.Offset);
                case BinaryDataType.BinaryBaseType.CHAR:
                    return (Char)buf[this.Offset];
                case BinaryDataType.BinaryBaseType.STRING:
                    return Util.BinaryDataToString(type, buf, this.Offset);
                case BinaryDataType.BinaryBaseType.STRUCT:
                    // Returns a copy of exactly DataSize bytes from the struct definition,
                    // starting at Offset, rather than decoding any fields.
                    Byte[] structBuf = new byte[type.StructDef.DataSize];
                    Array.Copy(buf, this.Offset, structBuf, 0, structBuf.Length);
                    return structBuf;
                case BinaryDataType.BinaryBaseType.DATETIME:
                    // The stored value is a tick count. It is treated as UTC, because ToLocalTime
                    // treats an Unspecified DateTime as UTC, and then converted to local time.
                    long ticks = Util.Int64FromBytes(buf, this.Offset);
                    DateTime utcTime = new DateTime(ticks);
                    return utcTime.ToLocalTime();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only one dimension can be read. The element count is limited to the whole elements left
        /// in the buffer. For example, with ArrayDims[0]=10, ElementSize 4, a 30-byte buffer and
        /// start 10, (30-10)/4 gives 5 elements.
        /// </summary>
        private Object GetArrayData(byte[] data, int startOffset)
        {
            if (type.ArrayDims.Length != 1)
                throw new NotImplementedException();
            List<Object> values = new List<object>();
            int offset = startOffset;
            int numElems = Math.Min(type.ArrayDims[0], (data.Length - startOffset) / type.ElementSize);
            for (int  i=0; i<numElems; i++)
            {
                values.Add(Util.DataFromBytes(type, data, offset));
                offset += type.ElementSize;
            }

            return values;
        }
    }

    public abstract class AbstractBinarySchema : Schema
    {
        public override SchemaType SchemaType { get { return SchemaType.Binary; } }

        public AbstractBinarySchema(String name)
            : base(name)
        {
        }

        public AbstractBinarySchema(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }

        /// <summary>
        /// Every entry must be an AbstractBinarySchemaEntry. The sizing loop casts without a try,
        /// so any other entry type throws out of this method.
        /// </summary>
        public Byte[] BuildBinaryBlock(Schema inputSchema, BFDocument doc, Map map, Dictionary<String, Object> mappingContext, out List<String> errors)
        {
            errors = new List<string>();
            int bufLen = 0;
            foreach (AbstractBinarySchemaEntry entry in this.Entries)
            {
                // The buffer ends at the furthest entry end, whatever order the entries are in.
                // For example, an entry of size 4 at offset 0 and one of size 2 at offset 8 give a
                // 10-byte buffer.
                bufLen = Math.Max(bufLen, entry.Offset + ((BinaryDataType)entry.Type).DataSize);
            }
            byte[] buf = new byte[bufLen];

            // A single stack is shared by all entries and passed to each map entry's GetData.
            Stack<ForeachFrame> foreachLevel = new Stack<ForeachFrame>();

            foreach (AbstractBinarySchemaEntry entry in this.Entries)
            {
                // A failure on one entry is recorded and the loop goes on, so the caller gets a
                // partly filled buffer together with the error texts.
                try
                {
                    MapEntry mapEntry = map.GetEntry(entry.Name);
                    int offset = entry.Offset;

                    Object value = mapEntry.GetData(mappingContext, foreachLevel, inputSchema, doc);
                    // An entry with no value keeps its bytes at zero.
                    if (value == null)
                        continue;
                    if (entry.Type.ArrayDims != null)
                    {
                        AppendArrayData((IList<Object>)value, (BinaryDataType)entry.Type, 0, buf, offset);
                    }
                    else
                        Util.DataToBytes(value, (BinaryDataType)entry.Type, buf, ref offset);
                }
                catch (Exception e)
                {
                    errors.Add("Error mapping data to " + entry.Name + ": " + e.Message);
                }
            }
            return buf;
        }

        /// <summary>
        /// Writes values row by row through the dimensions. At the last dimension, elements go into
        /// consecutive slots. At an outer dimension, each sub-list is written and then the offset
        /// moves by one block of the next dimension. The offset is passed by value, so writes made
        /// by an inner call do not move the outer position.
        /// </summary>
        private void AppendArrayData(IList<Object> values, BinaryDataType type, int arrIndex, byte[] buf, int offset)
        {
            // Values beyond the declared dimension are dropped. Fewer values leave the remaining
            // slots at zero.
            int numToCopy = Math.Min(values.Count, type.ArrayDims[arrIndex]);

            if (arrIndex == type.ArrayDims.Length - 1)
            {
                for (int i = 0; i < numToCopy; ++i)
                {
                    Util.DataToBytes(values[i], type, buf, ref offset);
                }
            }
            else
            {
                for (int i = 0; i < numToCopy; ++i)
                {
                    AppendArrayData((IList<Object>)values[i], type, arrIndex + 1, buf, offset);
                    // For example, if RemainingElems[1] is 3 and ElementSize is 4, row i starts
                    // 12*i bytes after the array's start.
                    offset += type.RemainingElems[arrIndex + 1] * type.ElementSize;
                }
            }
        }
    }

}
