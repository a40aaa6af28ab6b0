/*
 * Strips leading and trailing white space from the "In" string and returns the result as "Out".
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class TrimFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "TRIM";
			}
		}
		public override string Description
		{
			get
			{
				return "Removes trailing and leading white-space characters from the input string.";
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
			// Trim() removes Unicode white-space characters at both ends and keeps the inner ones,
			// so "  a b  " gives "a b". An all-space string gives "", and a null In throws.
			return new Dictionary<string, object>() { { "Out", inp.Trim() } };
		}
	}
}
