/*
 * Passes an XML-schema-typed input through to a string output, as the functoid named UDT_TO_STR.
 * Execute reads "In" and returns it unchanged under "Out".
 */
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class UDTToStrFunctoidType : IFunctoidType
    {
        public override string Name { get { return "UDT_TO_STR"; } }
        public override string Description { get { return "Converts a UDT to an XML STRING."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm> {
                    new FunctoidParm("In", DataType.AUTOXMLSCHEMA)
                };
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
            // The input must already be a string at runtime: a null value passes through as null,
            // and any other type makes the cast throw InvalidCastException.
            string xml = (string)parms["In"];

            Dictionary<string, object> retVal = new Dictionary<string, object>
            {
                { "Out", xml }
            };

            return retVal;
        }
    }
}
