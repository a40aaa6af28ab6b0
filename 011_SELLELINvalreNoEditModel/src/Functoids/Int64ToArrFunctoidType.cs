/*
 * Turns a signed 64-bit value into an eight-element byte array, as the functoid named
 * INT64_TO_ARRAY. Execute fills an eight-byte buffer through Util.AppendUint64, boxes each byte
 * into a List<object> and returns that list under "Out".
 */
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class Int64ToArrFunctoidType : IFunctoidType
    {
        public override string Name { get { return "INT64_TO_ARRAY"; } }
        public override string Description { get { return "Converts an INT64 to an array of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.INT64)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                List<FunctoidParm> outputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, 8);
                outputs.Add(new FunctoidParm("Out", type));

                return outputs;
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // In must arrive as a boxed long; a boxed int throws InvalidCastException.
            long inInt = (long)parms["In"];
            byte[] buffer = new byte[8];
            int offset = 0;
            // The cast to ulong keeps the bit pattern, so -1 is passed as 0xFFFFFFFFFFFFFFFF. The
            // byte layout in the buffer is whatever Util.AppendUint64 writes starting at offset 0.
            Util.AppendUint64(buffer, (ulong)inInt, ref offset);

            // Boxing each byte into a List<object> gives the array shape that the array functoids
            // here unbox element by element.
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
