/*
 * Implements selection functoids that forward one element of a list of In values to Out, chosen
 * either by an integer index or by the first true flag. When no valid choice exists, they store
 * FunctoidManager.ERROR_VALUE in Out instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class SelectFunctoidType: IFunctoidType
	{
		public override string Name { get { return "SELECT"; } }

		public override string Description { get { return "Selects one of the inputs based on Which. 0 = first input, 1 = second, etc."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64, true), new FunctoidParm("Which", DataType.INT32) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];

			int which = (int)parms["Which"];

			Dictionary<string, object> outVals = new Dictionary<string, object>();

			// Both bounds are checked, so In [1.5, 2.5, 3.5] with Which 2 gives 3.5, while Which 3
			// or -1 gives ERROR_VALUE; an empty In list always gives ERROR_VALUE.
			if (which >= 0 && which < inVals.Count)
			{
				// The element is passed on as stored, without a cast, so it reaches Out with
				// whatever type it arrived in.
				outVals["Out"] = inVals[which];
			}
			else
			{
				outVals["Out"] = FunctoidManager.ERROR_VALUE;
			}

			return outVals;
		}

	}

	public class BoolSelectFunctoidType : IFunctoidType
	{
		public override string Name { get { return "BOOL_SELECT"; } }

		public override string Description { get { return "Select one of the inputs based on Which. If first Which = True, use first In, if second Which = True, use second In, if third Which = True, use third In, etc."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64, true), new FunctoidParm("Which", DataType.BOOL, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];

			List<Object> whichVal = (List<Object>)parms["Which"];

			Dictionary<string, object> outVals = new Dictionary<string, object>();

			// Scans Which in order and stops at the first true flag; Which [false, true, true]
			// with In [10, 20, 30] gives 20.
			for (int i = 0; i < whichVal.Count; i++)
			{
				if ((bool)whichVal[i])
				{
					if (i < inVals.Count)
					{
						outVals["Out"] = inVals[i];
					}
					else
					{
						// A true flag at a position past the end of In yields ERROR_VALUE and ends
						// the scan, without looking at later flags.
						outVals["Out"] = FunctoidManager.ERROR_VALUE;
					}
					return outVals;
				}
			}

			// Reached when no flag is true, including when the Which list is empty.
			outVals["Out"] = FunctoidManager.ERROR_VALUE;
			return outVals;
		}

	}

}
