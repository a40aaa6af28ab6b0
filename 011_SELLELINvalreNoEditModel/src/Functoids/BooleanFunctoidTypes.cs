/*
 * Implements Boolean logic functoids over bool ports: a single-input NOT and list-folding NAND and
 * NOR. Each Execute unboxes values by port name, so every value must be a boxed bool. For NAND and
 * NOR, an empty In list throws when the first element is read.
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
	/// <summary>
	/// Negates a single In value; unlike the other two types, it reads one bool rather than a list.
	/// </summary>
	public class BoolNotFunctoidType: IFunctoidType
	{
		public override string Name { get { return "BOOL_NOT"; } }

		public override string Description { get { return "Boolean NOT"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.BOOL) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.BOOL) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			bool val = (bool)parms["In"];

			val = !val;

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}

	}

	/// <summary>
	/// ANDs all In values and negates the result; true, true, false folds to false and gives Out
	/// true, and a single input gives its negation.
	/// </summary>
	public class BoolNandFunctoidType : IFunctoidType
	{
		public override string Name { get { return "BOOL_NAND"; } }

		public override string Description { get { return "Boolean NAND"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.BOOL, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.BOOL)}; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];

			bool val = (bool)inVals[0];
			// Every element is unboxed even after val has become false, so a non-bool anywhere in
			// the list throws.
			for(int i = 1; i < inVals.Count; i++)
				val &= (bool)inVals[i];

			val = !val;

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}

	}

	/// <summary>
	/// ORs all In values and negates the result, so Out is true only when every input is false;
	/// true, false gives false.
	/// </summary>
	public class BoolNorFunctoidType : IFunctoidType
	{
		public override string Name { get { return "BOOL_NOR"; } }

		public override string Description { get { return "Boolean NOR"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.BOOL, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.BOOL) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];

			bool val = (bool)inVals[0];
			for (int i = 1; i < inVals.Count; i++)
				val |= (bool)inVals[i];

			val = !val;

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}

	}
}
