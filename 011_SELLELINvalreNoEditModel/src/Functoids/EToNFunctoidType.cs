/*
 * Raises Math.E to the double under "In" and returns it as "Out". Unlike the log functoids, it
 * never replaces a result with ERROR_VALUE.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class EToNFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "e^N";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns e (2.718...) raised to the power of the input parameter.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			// Pow(e, 0) is 1 and Pow(e, 1) is e; inputs above about 709.78 overflow to +∞.
			return new Dictionary<string, object>() { { "Out", Math.Pow(Math.E, inp) } };
		}
	}
}
