/*
 * Implements numeric comparison functoids that take two FLOAT64 inputs and produce a bool. The
 * abstract CompareFunctoidType fixes the In1 and In2 inputs and the Out output once, and each
 * subclass supplies only its name, description and the operator applied in Execute. Inputs are
 * unboxed as double, so a value boxed as another numeric type, such as int, throws
 * InvalidCastException instead of being converted.
 */
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
	/// <summary>
	/// Derived classes inherit these port lists, so renaming a port here also requires changing the
	/// parms keys read in every subclass's Execute.
	/// </summary>
	public abstract class CompareFunctoidType: IFunctoidType
	{
		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In1", DataType.FLOAT64), new FunctoidParm("In2", DataType.FLOAT64) }; } }
		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.BOOL) }; } }
	}

	/// <summary>
	/// Compares with exact double equality, so 0.1 + 0.2 against 0.3 gives false, while 0.0 against
	/// -0.0 gives true.
	/// </summary>
	public class EqFunctoidType: CompareFunctoidType
	{
		public override string Name { get { return "EQ"; } }

		public override string Description { get { return "Returns true if the inputs are equal."; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			double first = (double)parms["In1"];
			double second = (double)parms["In2"];

			return new Dictionary<string, object>()
			{
				{ "Out", (first == second) }
			};
		}
	}

	/// <summary>
	/// Returns true whenever either input is NaN, including NaN against NaN, because NaN is unequal
	/// to every value.
	/// </summary>
	public class NeqFunctoidType : CompareFunctoidType
	{
		public override string Name { get { return "NEQ"; } }

		public override string Description { get { return "Returns true if the inputs are not equal."; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			double first = (double)parms["In1"];
			double second = (double)parms["In2"];

			return new Dictionary<string, object>()
			{
				{ "Out", (first != second) }
			};
		}
	}

	/// <summary>
	/// Returns true only when In1 is strictly greater; equal inputs give false, and a NaN on either
	/// side gives false.
	/// </summary>
	public class GtFunctoidType : CompareFunctoidType
	{
		public override string Name { get { return "GT"; } }

		public override string Description { get { return "Returns true if the first input is greater than the second."; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			double first = (double)parms["In1"];
			double second = (double)parms["In2"];

			return new Dictionary<string, object>()
			{
				{ "Out", (first > second) }
			};
		}
	}

	/// <summary>
	/// Equal inputs give true here, but a NaN on either side gives false, so for NaN inputs GTE is
	/// not the negation of LT.
	/// </summary>
	public class GteFunctoidType : CompareFunctoidType
	{
		public override string Name { get { return "GTE"; } }

		public override string Description { get { return "Returns true if the first input is greater than or equal to the second."; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			double first = (double)parms["In1"];
			double second = (double)parms["In2"];

			return new Dictionary<string, object>()
			{
				{ "Out", (first >= second) }
			};
		}
	}

	/// <summary>
	/// In1 1.5 and In2 2 give true; equal inputs or a NaN give false.
	/// </summary>
	public class LtFunctoidType : CompareFunctoidType
	{
		public override string Name { get { return "LT"; } }

		public override string Description { get { return "Returns true if the first input is less than the second."; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			double first = (double)parms["In1"];
			double second = (double)parms["In2"];

			return new Dictionary<string, object>()
			{
				{ "Out", (first < second) }
			};
		}
	}

	/// <summary>
	/// Like GTE, this returns false when either input is NaN.
	/// </summary>
	public class LteFunctoidType : CompareFunctoidType
	{
		public override string Name { get { return "LTE"; } }

		public override string Description { get { return "Returns true if the first input is less than or equal to the second."; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			double first = (double)parms["In1"];
			double second = (double)parms["In2"];

			return new Dictionary<string, object>()
			{
				{ "Out", (first <= second) }
			};
		}
	}

}
