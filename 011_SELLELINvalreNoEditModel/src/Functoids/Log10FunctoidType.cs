/*
 * Returns the base-10 logarithm of "In" as "Out" and maps a NaN result to
 * FunctoidManager.ERROR_VALUE.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class Log10FunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "LOG10";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the base 10 logarithm of the input parameter.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			double outp = Math.Log10(inp);
			// Log10(-1) is NaN and is replaced. Log10(0) is -∞ and is returned unchanged;
			// Log10(1000) is 3.
			if (double.IsNaN(outp))
			{
				outp = FunctoidManager.ERROR_VALUE;
			}
			res["Out"] = outp;
			return res;
		}
	}
}
