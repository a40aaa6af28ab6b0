/*
 * Turns a signed 8-bit value into a one-element byte array, as the functoid named INT8_TO_ARRAY.
 * Execute reads "In" and returns a list holding its single byte under "Out".
 */
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class Int8ToArrFunctoidType : IFunctoidType
    {
        public override string Name { get { return "INT8_TO_ARRAY"; } }
        public override string Description { get { return "Converts an INT8 to an array of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.INT8)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                List<FunctoidParm> outputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, 1);
                outputs.Add(new FunctoidParm("Out", type));

                return outputs;
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // In must arrive as a boxed sbyte; a boxed byte or int throws InvalidCastException.
            sbyte inInt = (sbyte)parms["In"];

            List<object> outArr = new List<object>();
            // The cast to byte keeps the bit pattern in an unchecked context, so -1 becomes 0xFF
            // and 5 stays 5. The result always has exactly one element.
            outArr.Add((byte)inInt);

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", outArr }
            };

            return retVal;
        }
    }
}
