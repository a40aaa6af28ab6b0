/*
 * Raises 10 to the double under "In" and returns it as "Out", with no ERROR_VALUE substitution.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class TenToNFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "10^N";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns 10 raised to the power of the input parameter.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			// Pow(10, 3) is 1000 and Pow(10, -2) is 0.01; inputs above about 308.25 overflow to
			// +∞.
			return new Dictionary<string, object>() { { "Out", Math.Pow(10, inp) } };
		}
	}
}
