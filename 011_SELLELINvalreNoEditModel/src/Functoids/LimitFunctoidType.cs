/*
 * Clamps "In" into the range given by "Min" and "Max" and returns the clamped double as "Out".
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class LimitFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "LIMIT";
			}
		}
		public override string Description
		{
			get
			{
				return "Restricts a value to the given range.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64), new FunctoidParm("Min", DataType.FLOAT64), new FunctoidParm("Max", DataType.FLOAT64) };
			}
		}
		public override List<FunctoidParm> Outputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) };
			}
		}
		public override Dictionary<string, object>Execute(Dictionary<string, object>parms, Dictionary<string, string>cfgParms)
		{
			double in1 = ((double)parms["In"]);
			double min = ((double)parms["Min"]);
			double max = ((double)parms["Max"]);
			// Max is applied last, so it wins. In 15, Min 0, Max 10 gives Max(0,15)=15, then
			// Min(10,15)=10. If Min exceeds Max, the result is Max: In 5, Min 8, Max 3 gives 3.
			return new Dictionary<string, object>() { { "Out", Math.Min(max, Math.Max(min, in1)) } };
		}
	}
}
