/*
 * Raises "Base" to the power "Exp" and returns the double as "Out". Unlike LOG or DIV, it never
 * swaps a result for ERROR_VALUE.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class XToYFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "X^Y";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the first input raised to the power of the second input.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("Base", DataType.FLOAT64), new FunctoidParm("Exp", DataType.FLOAT64) };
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
			double in1 = ((double)parms["Base"]);
			double in2 = ((double)parms["Exp"]);
			// Pow(2, 10) is 1024 and Pow(4, 0.5) is 2. A negative Base with a fractional Exp, such
			// as Pow(-8, 1/3.0), returns NaN, and Pow(0, -1) returns +∞.
			return new Dictionary<string, object>() { { "Out", Math.Pow(in1, in2) } };
		}
	}
}
