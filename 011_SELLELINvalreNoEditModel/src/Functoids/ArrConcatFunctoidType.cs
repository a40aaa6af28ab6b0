/*
 * Joins several byte arrays into one, as the functoid named ARRAY_CONCAT. Inputs and Outputs each
 * build a fresh single-port list on every call. Execute reads the "In" entry of the parameter
 * dictionary and returns the joined list under "Out", so its dictionary keys must match the port
 * names declared in those getters.
 */
using System;
using System.Collections.Generic;
using Config = SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class ArrConcatFunctoidType : IFunctoidType
    {
        public override string Name { get { return "ARRAY_CONCAT"; } }
        public override string Description { get { return "Concatenates arrays of BYTEs."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                List<FunctoidParm> inputs = new List<FunctoidParm>();
                DataType type = new DataType(Config.BaseType.UINT8, null, Int32.MaxValue);
                inputs.Add(new FunctoidParm("In", type, true));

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
            List<object> inArr = (List<object>)parms["In"];
            List<object> outArr = new List<object>();

            // Each element of In is cast to List<object>, and each of its items is unboxed as
            // byte, so a non-list element or a non-byte item throws InvalidCastException. Order is
            // kept: [[1,2],[3]] gives [1,2,3], and an empty In gives an empty list.
            foreach(List<object> subArr in inArr)
            {
                foreach (byte val in subArr)
                {
                    outArr.Add(val);
                }
            }

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", outArr }
            };

            return retVal;
        }
    }
}
