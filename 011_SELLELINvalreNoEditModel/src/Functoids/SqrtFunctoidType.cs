/*
 * Returns the square root of "In" as "Out" and replaces a NaN result with
 * FunctoidManager.ERROR_VALUE.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class SqrtFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "SQRT";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the square root of the input.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			double outp = Math.Sqrt(inp);
			// Sqrt(16) is 4. Any negative input, such as -4, gives NaN and so ERROR_VALUE, while
			// +∞ stays +∞.
			if (double.IsNaN(outp))
			{
				outp = FunctoidManager.ERROR_VALUE;
			}
			res["Out"] = outp;
			return res;
		}
	}
}
