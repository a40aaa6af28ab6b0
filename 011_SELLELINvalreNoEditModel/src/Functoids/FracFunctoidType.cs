/*
 * Returns the fractional part of the double under "In" as "Out", using the remainder operator.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class FracFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "FRAC";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the fractional part of the input value.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			// The remainder takes the sign of the input: 3.75 gives 0.75 and -3.75 gives -0.75.
			// Infinite input gives NaN.
			res["Out"] = inp % 1;
			return res;
		}
	}
}
