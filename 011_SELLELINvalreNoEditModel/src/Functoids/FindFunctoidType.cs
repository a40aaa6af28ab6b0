/*
 * Finds where the "Subst" string first occurs in the "In" string and returns that zero-based
 * position as an int under "Out", or -1 when it is absent.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class FindFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "FIND";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the index at which the second input was located in the first input. If the second input is not found, a negative index is returned.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING), new FunctoidParm("Subst", DataType.STRING) };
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
			string subst = ((string)parms["Subst"]);
			// IndexOf(string) compares using the current culture. "banana" searched for "an" gives
			// 1, an empty Subst gives 0, and a null In or Subst throws.
			return new Dictionary<string, object>() { { "Out", inp.IndexOf(subst) } };
		}
	}
}
