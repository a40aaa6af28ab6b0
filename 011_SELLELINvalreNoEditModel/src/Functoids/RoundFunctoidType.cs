/*
 * Rounds "In" to "Digits" decimal places and returns the double as "Out". Whether Digits is zero
 * decides which midpoint rule applies.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class RoundFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "ROUND";
			}
		}
		public override string Description
		{
			get
			{
				return "Rounds the first input to the number of decimal digits specified in the second input.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64), new FunctoidParm("Digits", DataType.INT32) };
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
			int in2 = ((int)parms["Digits"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			// With zero digits, Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
			if (in2 == 0)
			{
				res["Out"] = Math.Round(in1);
			}
			else
			{
				// Other digit counts round halves away from zero, so 1.25 with 1 digit gives 1.3.
				// A Digits value outside 0 to 15 throws ArgumentOutOfRangeException.
				res["Out"] = Math.Round(in1, in2, MidpointRounding.AwayFromZero);
			}
			return res;
		}
	}
}
