/*
 * Decodes a whole byte array as ASCII text, as the functoid named ARRAY_TO_STR. Execute copies the
 * "In" list into a byte array and returns the decoded string under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrToStrFunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_TO_STR"; } }
        public override string Description { get { return "Converts an array of BYTEs to a STRING."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("In", type));

                return inputs;
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("Out", DataType.STRING)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            List<object> inArr = (List<object>)parms["In"];
            byte[] bytes = new byte[inArr.Count];

            // Each element must be a boxed byte; anything else throws InvalidCastException while
            // unboxing.
            for (int i = 0; i < inArr.Count; i++)
            {
                bytes[i] = (byte)inArr[i];
            }

            // Bytes above 0x7F turn into '?', and an empty array gives an empty string. Zero bytes
            // stay in the string as NUL characters rather than ending it.
            string outStr = System.Text.Encoding.ASCII.GetString(bytes);

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", outStr }
            };

            return retVal;
        }
    }
}
