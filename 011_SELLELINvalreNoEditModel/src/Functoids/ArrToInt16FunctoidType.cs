/*
 * Reads two consecutive bytes from a byte array at a given offset and combines them big-endian
 * into a signed 16-bit value, as the functoid named ARRAY_TO_INT16. Execute takes "Array" and
 * "Offset" and returns the short under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrToInt16FunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_TO_INT16"; } }
        public override string Description { get { return "Converts part of an array of BYTEs to an INT16."; } }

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
                    new FunctoidParm("Out", DataType.INT16)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            List<object> inArr = (List<object>)parms["Array"];
            int offset = (int)parms["Offset"];

            // Convert from big endian format
            ushort value = (byte)inArr[offset + 0];
            // The first byte is shifted into the high half and the second is added below it, so
            // bytes 0x12,0x34 give 0x1234. Elements must be boxed bytes, and an offset with fewer
            // than two elements after it makes the list indexer throw ArgumentOutOfRangeException.
            value <<= 8; value += (byte)inArr[offset + 1];

            // Casting the ushort to short keeps the bit pattern in an unchecked context, so 0xFFFE
            // comes out as -2.
            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", (short)value }
            };

            return retVal;
        }
    }
}
