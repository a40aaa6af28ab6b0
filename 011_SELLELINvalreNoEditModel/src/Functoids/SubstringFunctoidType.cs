/*
 * Cuts up to "Len" characters out of "In", starting at "Start", and returns them as "Out". An
 * out-of-range request gives "" instead of an exception.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class SubstringFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "SUBST";
			}
		}
		public override string Description
		{
			get
			{
				return "Returns a substring of the first input. The substring starts at the index given by the second input and is no longer than the third input.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING), new FunctoidParm("Start", DataType.INT32), new FunctoidParm("Len", DataType.INT32) };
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
			int start = ((int)parms["Start"]);
			int len = ((int)parms["Len"]);
			Dictionary<string, object>res = new Dictionary<string, object>();
			try
			{
				// A positive Len is capped at what is left: "HELLO" with Start 1 and Len 10 gives
				// Min(10, 4) = 4, so "ELLO". A Len of 0 or less takes the rest from Start.
				if (len > 0)
				{
					res["Out"] = inp.Substring(start, Math.Min(len, inp.Length - start));
				}
				else
				{
					res["Out"] = inp.Substring(start);
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				// Reached for a negative Start or one past the end, such as Start 6 on "HELLO".
				res["Out"] = "";
			}
			return res;
		}
	}
}
