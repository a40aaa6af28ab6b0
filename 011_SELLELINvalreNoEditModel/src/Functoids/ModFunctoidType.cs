/*
 * Returns the remainder of In1 divided by In2 as "Out" and replaces a NaN remainder with
 * FunctoidManager.ERROR_VALUE.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class ModFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "MOD";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the remainder after dividing the first input by the second input.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In1", DataType.FLOAT64), new FunctoidParm("In2", DataType.FLOAT64) };
			}
		}
		public override List<FunctoidParm> Outputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) };
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double in1 = ((double)parms["In1"]);
			double in2 = ((double)parms["In2"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			// The remainder keeps the sign of In1: 7 % 3 is 1, -7 % 3 is -1 and 7.5 % 2 is 1.5. A
			// zero In2 or an infinite In1 gives NaN and so ERROR_VALUE, while an infinite In2
			// returns In1.
			double outp = in1 % in2;
			if (double.IsNaN(outp))
			{
				outp = FunctoidManager.ERROR_VALUE;
			}
			res["Out"] = outp;
			return res;
		}
	}
}
