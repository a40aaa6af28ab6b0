/*
 * Reads four consecutive bytes from a byte array at a given offset and combines them big-endian
 * into a signed 32-bit value, as the functoid named ARRAY_TO_INT32. Execute takes "Array" and
 * "Offset" and returns the int under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrToInt32FunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_TO_INT32"; } }
        public override string Description { get { return "Converts part of an array of BYTEs to an INT32."; } }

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
                    new FunctoidParm("Out", DataType.INT32)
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
            uint value = (byte)inArr[offset + 0];
            // Each step shifts the running value left by one byte and adds the next element, so
            // bytes 0x01,0x02,0x03,0x04 build 0x01020304. The offset needs four elements from it
            // onward, or the list indexer throws ArgumentOutOfRangeException.
            value <<= 8; value += (byte)inArr[offset + 1];
            value <<= 8; value += (byte)inArr[offset + 2];
            value <<= 8; value += (byte)inArr[offset + 3];

            // The value is built in a uint so the shifts stay unsigned; the final cast to int
            // keeps the bits in an unchecked context, so 0xFFFFFFFF becomes -1.
            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", (int)value }
            };

            return retVal;
        }
    }
}
