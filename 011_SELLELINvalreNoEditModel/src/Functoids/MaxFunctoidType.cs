/*
 * Returns the largest of any number of doubles that arrive as a list on the single "In" port, as
 * "Out".
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class MaxFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "MAX";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the largest value out of any number of inputs.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64, true) };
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
			List<object>inp = ((List<object>)parms["In"]);
			// The seed is double.MinValue, so an empty list returns double.MinValue rather than
			// failing.
			double res = double.MinValue;
			// Each element is unboxed as double, so a boxed int throws. [3, 7, -2] gives 7, and a
			// NaN element makes the result NaN.
			foreach (double elem in inp)
			{
				res = Math.Max(res, elem);
			}
			return new Dictionary<string, object>() { { "Out", res } };
		}
	}
}
