/*
 * Encodes a string as ASCII bytes, as the functoid named STR_TO_ARRAY. Execute reads "In", encodes
 * it and returns the bytes boxed into a List<object> under "Out".
 */
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class StrToArrFunctoidType : IFunctoidType
    {
        public override string Name { get { return "STR_TO_ARRAY"; } }
        public override string Description { get { return "Converts a STRING in the specified format to an array of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.STRING)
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
            string inStr = (string)parms["In"];
            List<object> outArr = new List<object>();

            // Each character outside the ASCII range is encoded as the '?' byte, and an empty
            // string yields an empty list. A null In makes GetBytes throw ArgumentNullException.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(inStr);
            // Boxing each byte gives the List<object> shape that the array functoids here unbox
            // element by element.
            foreach (byte value in bytes)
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
