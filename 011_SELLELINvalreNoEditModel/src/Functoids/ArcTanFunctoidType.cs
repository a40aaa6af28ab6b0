/*
 * Returns the arctangent, in radians, of the double under "In" as "Out", built as a fresh
 * one-entry dictionary on each call.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class ArcTanFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "ATAN";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the arctangent of the input parameter.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			// Results lie between -π/2 and π/2: Atan(1) is about 0.785, infinite input gives ±π/2
			// and NaN input passes through as NaN.
			return new Dictionary<string, object>() { { "Out", Math.Atan(inp) } };
		}
	}
}
