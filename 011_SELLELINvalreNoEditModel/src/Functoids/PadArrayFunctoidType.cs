/*
 * Extends a byte array with zero bytes up to a requested length, as the functoid named PAD_ARRAY.
 * Execute reads "Arr" and "Length", copies the array, appends zeros until the copy reaches the
 * length and returns it under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class PadArrayFunctoidType : IFunctoidType
    {
        public override string Name { get { return "PAD_ARRAY"; } }
        public override string Description { get { return "Pads an array of BYTEs with zeros."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("Arr", type));
                inputs.Add(new FunctoidParm("Length", DataType.INT32));

                return inputs;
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
            List<object> inArr = (List<object>)parms["Arr"];
            int length = (int)parms["Length"];

            // The padding goes into a copy, so the caller's Arr list keeps its original count.
            List<object> outArr = new List<object>(inArr);
            // With 3 elements and Length 5, two zero bytes are appended. When Length is at most
            // the count, numExtras is zero or negative and the loop does not run, so the array
            // comes back at its full size and is never truncated.
            int numExtras = length - outArr.Count;
            for (int i = 0; i < numExtras; i++)
            {
                // Zeros are added as boxed bytes, so later (byte) unboxing casts on the output
                // succeed.
                outArr.Add((byte)0);
            }

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", outArr }
            };

            return retVal;
        }
    }
}
