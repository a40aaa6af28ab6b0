/*
 * Divides In1 by In2 as doubles and returns the quotient as "Out", swapping an infinite quotient
 * for FunctoidManager.ERROR_VALUE.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class DivFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "DIV";
			}
		}
		public override string Description
		{
			get
			{
				return "Divides the first input by the second input.";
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
			// Double division never throws: 7/2 gives 3.5, 1/0 gives +∞, -1/0 gives -∞ and 0/0
			// gives NaN.
			double outp = in1 / in2;
			// Only infinities are replaced, so a NaN from 0/0 is returned unchanged. ERROR_VALUE
			// is the same value that LN, LOG, MOD and SQRT return for a NaN result.
			if (double.IsPositiveInfinity(outp) || double.IsNegativeInfinity(outp))
			{
				outp = FunctoidManager.ERROR_VALUE;
			}
			res["Out"] = outp;
			return res;
		}
	}
}
