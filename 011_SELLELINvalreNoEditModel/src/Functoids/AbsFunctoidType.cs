/*
 * Computes the absolute value of one double: Execute unboxes the "In" entry, applies Math.Abs and
 * returns a new dictionary holding the result under "Out".
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class AbsFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "ABS";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the absolute value of the input.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			// The unbox needs a boxed double, so a boxed int or a missing key throws.
			double inp = ((double)parms["In"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			// -3.5 gives 3.5; NaN stays NaN.
			res["Out"] = Math.Abs(inp);
			return res;
		}
	}
}
