/*
 * Picks one element of an array by position, as the functoid named ARRAY_INDEX. Execute reads
 * "Arr" and "Index" and returns the chosen element under "Out", matching the port names declared
 * in Inputs and Outputs.
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrIndexFunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_INDEX"; } }
        public override string Description { get { return "Extracts an element from an array."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.STRING, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("Arr", type));
                inputs.Add(new FunctoidParm("Index", DataType.INT32));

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
            List<object> inArr = (List<object>)parms["Arr"];
            // Index must arrive as a boxed int; a value boxed as any other numeric type throws
            // InvalidCastException when unboxed.
            int index = (int)parms["Index"];

            Dictionary<string, object> retVal = new Dictionary<string, object>();
            // An index outside 0..Count-1 does not throw; it yields the string form of
            // FunctoidManager.ERROR_VALUE instead. With three elements, index 2 returns the third
            // element, and index 3 or -1 returns that error string.
            if (index < 0 || index >= inArr.Count)
            {
                retVal["Out"] = FunctoidManager.ERROR_VALUE.ToString();
            }
            else
            {
                // The element is returned exactly as stored in the list, so its runtime type is
                // whatever the caller put into Arr.
                retVal["Out"] = inArr[index];
            }

            return retVal;
        }
    }
}
