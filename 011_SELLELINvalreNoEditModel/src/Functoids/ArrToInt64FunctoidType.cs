/*
 * Reads eight consecutive bytes from a byte array at a given offset and combines them big-endian
 * into a signed 64-bit value, as the functoid named ARRAY_TO_INT64. Execute takes "Array" and
 * "Offset" and returns the long under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrToInt64FunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_TO_INT64"; } }
        public override string Description { get { return "Converts part of an array of BYTEs to an INT64."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("Array", type));
                inputs.Add(new FunctoidParm("Offset", DataType.INT32));

                return inputs;
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.INT64)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            List<object> inArr = (List<object>)parms["Array"];
            // Offset must be a boxed int, and every element read must be a boxed byte, or unboxing
            // throws InvalidCastException.
            int offset = (int)parms["Offset"];

            // Convert from big endian format
            ulong value = (byte)inArr[offset + 0];
            // Every line moves the bytes read so far up by eight bits and adds the next one at the
            // bottom, so bytes 01 02 03 04 05 06 07 08 build 0x0102030405060708. Offset plus seven
            // must still be a valid index, or the list indexer throws ArgumentOutOfRangeException.
            value <<= 8; value += (byte)inArr[offset + 1];
            value <<= 8; value += (byte)inArr[offset + 2];
            value <<= 8; value += (byte)inArr[offset + 3];
            value <<= 8; value += (byte)inArr[offset + 4];
            value <<= 8; value += (byte)inArr[offset + 5];
            value <<= 8; value += (byte)inArr[offset + 6];
            value <<= 8; value += (byte)inArr[offset + 7];

            // The ulong accumulator is cast to long with its bits kept in an unchecked context, so
            // eight 0xFF bytes give -1.
            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", (long)value }
            };

            return retVal;
        }
    }
}
