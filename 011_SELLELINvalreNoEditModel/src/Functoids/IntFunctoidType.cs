/*
 * Converts the FLOAT64 "In" to an INT32 "Out" with a plain C# cast, which drops the fraction.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class IntFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "INT";
			}
		}
		public override string Description
		{
			get
			{
				return "Converts the input parameter to an integer value.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64) };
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
			double inp = ((double)parms["In"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			// The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3. In the default
			// unchecked context, NaN or a value beyond the int range gives an unspecified int
			// instead of throwing.
			res["Out"] = (int)inp;
			return res;
		}
	}
}
