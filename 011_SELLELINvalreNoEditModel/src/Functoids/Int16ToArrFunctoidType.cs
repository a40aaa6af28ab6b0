/*
 * Turns a signed 16-bit value into a two-element byte array, as the functoid named INT16_TO_ARRAY.
 * Execute fills a two-byte buffer through Util.AppendUint16, boxes each byte into a List<object>
 * and returns that list under "Out".
 */
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class Int16ToArrFunctoidType : IFunctoidType
    {
        public override string Name { get { return "INT16_TO_ARRAY"; } }
        public override string Description { get { return "Converts an INT16 to an array of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.INT16)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                List<FunctoidParm> outputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, 2);
                outputs.Add(new FunctoidParm("Out", type));

                return outputs;
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // In must arrive as a boxed short; an int holding the same number throws
            // InvalidCastException.
            short inInt = (short)parms["In"];
            byte[] buffer = new byte[2];
            int offset = 0;
            // The cast to ushort keeps the bit pattern, so -2 is passed as 0xFFFE. The byte layout
            // in the buffer is whatever Util.AppendUint16 writes starting at offset 0.
            Util.AppendUint16(buffer, (ushort) inInt, ref offset);

            // Each byte is boxed into a List<object>, the array form that the array functoids here
            // read with (byte) unboxing casts.
            List<object> outArr = new List<object>();
            foreach (byte value in buffer)
            {
                outArr.Add(value);
            }

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", outArr }
            };

            return retVal;
        }
    }
}
