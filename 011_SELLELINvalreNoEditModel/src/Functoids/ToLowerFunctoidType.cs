/*
 * Lower-cases the "In" string and returns the new string as "Out"; the input string itself is not
 * modified.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class ToLowerFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "TOLOWER";
			}
		}
		public override string Description
		{
			get
			{
				return "Converts the input string to lowercase.";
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
				return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.STRING) };
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			string inp = ((string)parms["In"]);
			// ToLower() uses the current culture, so a letter such as "I" can map differently
			// under Turkish rules. A null In throws NullReferenceException.
			return new Dictionary<string, object>() { { "Out", inp.ToLower() } };
		}
	}
}
