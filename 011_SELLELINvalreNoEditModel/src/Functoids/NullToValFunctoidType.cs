/*
 * Substitutes a fallback string when the input is null, as the functoid named NULL_TO_VAL. Execute
 * reads "In" and "Default" and returns one of them under "Out".
 */
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class NullToValFunctoidType : IFunctoidType
    {
        public override string Name { get { return "NULL_TO_VAL"; } }
        public override string Description { get { return "Replaces NULL values on the input with a default value."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.STRING),
                    new FunctoidParm("Default", DataType.STRING)
                };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>
                {
                    new FunctoidParm("Out", DataType.STRING)
                };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
        {
            // Both casts accept null but throw InvalidCastException for any value that is not a
            // string.
            string val = (string)parms["In"];
            string defaultVal = (string)parms["Default"];

            // The ?? operator substitutes Default only for a null input. An empty string passes
            // through unchanged, and if Default is also null the output is null.
            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", val ?? defaultVal }
            };

            return retVal;
        }
    }
}
