/*
 * Shifts a DATETIME input by a FLOAT64 number of days and returns the new DATETIME under the
 * output name "Out". The input values are read from the parms dictionary by the names declared in
 * Inputs.
 */
using System.Collections.Generic;
using static SELLELIN.valreNo.EditModel.Config;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class AddDaysFunctoidType : IFunctoidType
    {
        public override string Name { get { return "ADDDAYS"; } }
        public override string Description { get { return "Adds the number of days specified in the second input to the first input."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("In", DataType.DATETIME),
                                                  new FunctoidParm("Days", DataType.FLOAT64) };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.DATETIME) };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            System.DateTime in1 = (System.DateTime)parms["In"];
            // The cast unboxes and needs an actual boxed double, so a boxed int or float stored
            // under "Days" throws InvalidCastException.
            double in2 = (double)parms["Days"];

            Dictionary<string, object> outParms = new Dictionary<string, object>();
            // AddDays accepts fractions and negatives, so 1.5 adds 36 hours and -2 moves two days
            // back. A result outside the DateTime range throws ArgumentOutOfRangeException.
            outParms["Out"] = in1.AddDays(in2);
            return outParms;
        }
    }
}
