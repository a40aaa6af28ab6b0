using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	/// <summary>
	/// Cosine of an angle in radians; infinite inputs give NaN, passed through.
	/// </summary>
	public class CosFunctoidType : BaseMathFunctoid
	{
		public override string Name
		{
			get
			{
				return "COS";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the cosine of the input parameter.";
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double inp = ((double)parms["In"]);
			return new Dictionary<string, object>() { { "Out", Math.Cos(inp) } };
		}
	}
}
