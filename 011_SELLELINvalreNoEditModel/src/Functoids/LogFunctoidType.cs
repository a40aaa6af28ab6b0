/*
 * Computes the logarithm of "In" to the base given by "Base", returns it as "Out" and replaces a
 * NaN result with FunctoidManager.ERROR_VALUE.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class LogFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "LOG";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns the logarithm of the first input using the second input as the logarithm base.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64), new FunctoidParm("Base", DataType.FLOAT64) };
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
			double in2 = ((double)parms["Base"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			// Math.Log(8, 2) gives 3. The result is NaN, and so becomes ERROR_VALUE, for a
			// negative In, a negative Base, a Base of 1, or a Base of 0 or +∞ when In is not 1. An
			// In of 0 gives an infinity, which passes through.
			double outp = Math.Log(in1, in2);
			if (double.IsNaN(outp))
			{
				outp = FunctoidManager.ERROR_VALUE;
			}
			res["Out"] = outp;
			return res;
		}
	}
}
