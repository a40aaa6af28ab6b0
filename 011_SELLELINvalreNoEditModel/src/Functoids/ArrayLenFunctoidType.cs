/*
 * Reports how many elements an array holds, as the functoid named ARRAY_LEN. Execute reads "Arr"
 * and returns its count as an int under "Out".
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrayLenFunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_LEN"; } }
        public override string Description { get { return "Gets the length of an array."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("Arr", type));

                return inputs;
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.INT32)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // Only the list count is read, so the element types are never inspected here, even
            // though the port is declared as UINT8. An empty list gives 0.
            List<object> inArr = (List<object>)parms["Arr"];

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", inArr.Count }
            };

            return retVal;
        }
    }
}
