/*
 * Returns the length of the "In" string as an INT32 under "Out".
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class LenFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "LEN";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the length of the input string.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING) };
			}
		}
		public override List<FunctoidParm> Outputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.INT32) };
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			string inp = ((string)parms["In"]);
			// Length counts UTF-16 code units: "abc" gives 3, a character outside the Basic
			// Multilingual Plane counts as 2 and an empty string gives 0. A null In throws
			// NullReferenceException.
			return new Dictionary<string, object>() { { "Out", inp.Length } };
		}
	}
}
