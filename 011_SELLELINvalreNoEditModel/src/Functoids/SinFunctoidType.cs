/*
 * Returns the sine of the radian value under "In" as "Out" in a fresh one-entry dictionary.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class SinFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "SIN";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the sine of the input parameter.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			// Results stay within -1 to 1. Infinite or NaN input gives NaN, which is returned
			// without ERROR_VALUE substitution.
			return new Dictionary<string, object>() { { "Out", Math.Sin(inp) } };
		}
	}
}
