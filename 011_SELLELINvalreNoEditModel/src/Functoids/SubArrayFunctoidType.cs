/*
 * Copies a slice of a byte array, as the functoid named SUB_ARRAY. Execute reads "Arr", "Offset"
 * and "Length" and turns the length into a count of elements to copy: a negative length means "to
 * the end", and any other length is clamped to what remains. It then copies that many elements
 * from the offset into a new list returned under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class SubArrayFunctoidType : IFunctoidType
    {
        public override string Name { get { return "SUB_ARRAY"; } }
        public override string Description { get { return "Returns part of an array of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("Arr", type));
                inputs.Add(new FunctoidParm("Offset", DataType.INT32));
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
            int offset = (int)parms["Offset"];
            // Offset and Length must both arrive as boxed ints, or unboxing throws
            // InvalidCastException.
            int length = (int)parms["Length"];

            // A negative Length means take everything from Offset to the end, so 10 elements with
            // offset 4 and length -1 give 6 elements.
            if (length < 0)
            {
                length = inArr.Count - offset;
            }
            else
            {
                // Otherwise Length is clamped to what remains: offset 4 with length 3 yields 3
                // elements, and with length 20 yields 6. An offset past the end makes the length
                // negative, so the loop yields an empty list.
                length = Math.Min(length, inArr.Count - offset);
            }

            List<object> outArr = new List<object>();
            for (int i = 0; i < length; i++)
            {
                // Elements are copied into a new list, so the input list itself is not modified.
                outArr.Add(inArr[i + offset]);
            }

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", outArr }
            };

            return retVal;
        }
    }
}
