/*
 * Returns the tangent of the radian value under "In" as "Out" and replaces a NaN result with
 * FunctoidManager.ERROR_VALUE.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class TanFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "TAN";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the tangent of the input parameter.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			double outp = Math.Tan(inp);
			// NaN comes from infinite or NaN input. Near π/2, Tan returns a very large finite
			// value, which is kept.
			if (double.IsNaN(outp))
			{
				outp = FunctoidManager.ERROR_VALUE;
			}
			res["Out"] = outp;
			return res;
		}
	}
}
