/*
 * Provides the basic arithmetic functoids. ADD and MUL declare a single input with AllowMultiple
 * set, so their Execute receives every connected value as one List<object> and folds it into a
 * double. SUB reads two separate named doubles. Each result is returned under "Out".
 */
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
    public class AddFunctoidType : IFunctoidType
    {
        public override string Name { get { return "ADD"; } }
        public override string Description { get { return "Adds any number of input values together."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                // AllowMultiple makes "In" arrive as a List<object> and not as a single double.
                return new List<FunctoidParm>() {new FunctoidParm("In", DataType.FLOAT64, true)};
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            List<object> values = (List<object>)parms["In"];
            // Starting at 0 means an empty list adds up to 0. For example, [1.5, 2, -0.5] gives 3.
            double result = 0;
            // Each element is unboxed as a double, so a boxed int in the list throws
            // InvalidCastException.
            foreach (double v in values)
            {
                result += v;
            }
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            outParms["Out"] = result;
            return outParms;
        }
    }

    public class SubFunctoidType : IFunctoidType
    {
        public override string Name { get { return "SUB"; } }
        public override string Description { get { return "Subtracts the second input from the first input."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("In1", DataType.FLOAT64),
                    new FunctoidParm("In2", DataType.FLOAT64)};
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            double in1 = (double)parms["In1"];
            double in2 = (double)parms["In2"];
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            // Double arithmetic does not throw here, so overflow yields infinity and NaN inputs
            // give NaN.
            outParms["Out"] = in1 - in2;
            return outParms;
        }
    }

    public class MulFunctoidType : IFunctoidType
    {
        public override string Name { get { return "MUL"; } }
        public override string Description { get { return "Multiplies any number of inputs together."; } }

        public override List<FunctoidParm> Inputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64, true) };
            }
        }

        public override List<FunctoidParm> Outputs
        {
            get
            {
                return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) };
            }
        }

        public override Dictionary<string, object> Execute(Dictionary<string, object> parms,
            Dictionary<string, string> cfgParms)
        {
            List<object> values = (List<object>)parms["In"];
            // Starting at 1 means an empty list gives 1. For example, [2, 3, 4] gives 24, and any
            // 0 in the list gives 0.
            double result = 1;
            foreach (double v in values)
            {
                result *= v;
            }
            Dictionary<string, object> outParms = new Dictionary<string, object>();
            outParms["Out"] = result;
            return outParms;
        }
    }
}
