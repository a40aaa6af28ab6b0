/*
 * Turns a signed 32-bit value into a four-element byte array, as the functoid named
 * INT32_TO_ARRAY. Execute fills a four-byte buffer through Util.AppendUint, boxes each byte into a
 * List<object> and returns that list under "Out".
 */
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class IntToArrFunctoidType : IFunctoidType
    {
        public override string Name { get { return "INT32_TO_ARRAY"; } }
        public override string Description { get { return "Converts an INT32 to an array of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.INT32)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                List<FunctoidParm> outputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, 4);
                outputs.Add(new FunctoidParm("Out", type));

                return outputs;
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // In must arrive as a boxed int; a boxed short or long throws InvalidCastException.
            int inInt = (int)parms["In"];
            byte[] buffer = new byte[4];
            int offset = 0;
            // The cast to uint keeps the bit pattern, so -1 is passed as 0xFFFFFFFF. The byte
            // layout in the buffer is whatever Util.AppendUint writes starting at offset 0.
            Util.AppendUint(buffer, (uint)inInt, ref offset);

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
