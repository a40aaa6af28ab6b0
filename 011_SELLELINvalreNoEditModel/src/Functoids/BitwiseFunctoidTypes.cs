/*
 * Implements bitwise operations on unsigned 64-bit values as IFunctoidType subclasses, each
 * declaring its named input and output ports and computing its result in Execute. Execute receives
 * input values keyed by port name and returns a new dictionary keyed by output port name, so the
 * keys read and written there have to match the names declared in Inputs and Outputs. Ports built
 * with a third argument of true are read as a List<Object> and folded from the first element
 * onward; the others are read as a single value. Values are unboxed directly, so each must arrive
 * as a boxed ulong (or a boxed int for Bit), or the cast throws InvalidCastException.
 */
using System;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel.Functoids
{
	/// <summary>
	/// Folds all In values with AND, leaving a bit set only where every input has it; for 12 (1100)
	/// and 10 (1010), Out is 8 (1000).
	/// </summary>
	public class AndFunctoidType: IFunctoidType
	{
		public override string Name { get { return "AND"; } }

		public override string Description { get { return "Bitwise AND"; } }

		/// <summary>
		/// A new list is built on every read, so a caller that changes the returned list does not
		/// alter what the next read returns.
		/// </summary>
		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];

			// The first element seeds the fold, so an empty In list throws
			// ArgumentOutOfRangeException here, and a single input is returned unchanged.
			ulong val = (ulong)inVals[0];
			for (int i = 1; i < inVals.Count; i++)
				val &= (ulong)inVals[i];

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}

	}

	/// <summary>
	/// Computes the AND of all inputs and then inverts it; for 12 and 10 the AND is 8 and Out is
	/// 0xFFFFFFFFFFFFFFF7, and with one input this behaves like NOT.
	/// </summary>
	public class NandFunctoidType : IFunctoidType
	{
		public override string Name { get { return "NAND"; } }

		public override string Description { get { return "Bitwise NAND"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];


			ulong val = (ulong)inVals[0];
			for (int i = 1; i < inVals.Count; i++)
				val &= (ulong)inVals[i];

			// The inversion runs once after the whole fold, not per input, so Out is the
			// complement of the combined AND.
			val = ~val;

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}

	}

	/// <summary>
	/// ORs all inputs together; for 12 and 10, Out is 14 (1110).
	/// </summary>
	public class OrFunctoidType : IFunctoidType
	{
		public override string Name { get { return "OR"; } }

		public override string Description { get { return "Bitwise OR"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];

			ulong val = (ulong)inVals[0];
			for (int i = 1; i < inVals.Count; i++)
				val |= (ulong)inVals[i];

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}
	}

	/// <summary>
	/// ORs all inputs and inverts the result, so for 12 and 10 Out is ~14, which is
	/// 0xFFFFFFFFFFFFFFF1; Out is zero whenever any input has all bits set.
	/// </summary>
	public class NorFunctoidType : IFunctoidType
	{
		public override string Name { get { return "NOR"; } }

		public override string Description { get { return "Bitwise NOR"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];


			ulong val = (ulong)inVals[0];
			for (int i = 1; i < inVals.Count; i++)
				val |= (ulong)inVals[i];

			val = ~val;

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}

	}

	/// <summary>
	/// XORs all inputs, so a bit is set in Out when an odd number of inputs have it; for 12 and 10
	/// Out is 6, and for 12, 10 and 6 it is 0.
	/// </summary>
	public class XorFunctoidType : IFunctoidType
	{
		public override string Name { get { return "XOR"; } }

		public override string Description { get { return "Bitwise XOR"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64, true) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			List<Object> inVals = (List<Object>)parms["In"];

			ulong val = (ulong)inVals[0];
			for (int i = 1; i < inVals.Count; i++)
				val ^= (ulong)inVals[i];

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}
	}

	/// <summary>
	/// Takes a single In value rather than a list and returns its complement, so 0 gives
	/// ulong.MaxValue.
	/// </summary>
	public class NotFunctoidType : IFunctoidType
	{
		public override string Name { get { return "NOT"; } }

		public override string Description { get { return "Bitwise NOT"; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			ulong val = (ulong)parms["In"];

			val = ~val;

			return new Dictionary<string, object>()
			{
				{ "Out", val }
			};

		}

	}

	/// <summary>
	/// Reports whether bit position Bit of In is set; for In 10 (1010) and Bit 1 the mask is 2 and
	/// Out is true, while Bit 2 gives false.
	/// </summary>
	public class TestBitFunctoidType : IFunctoidType
	{
		public override string Name { get { return "TEST_BIT"; } }

		public override string Description { get { return "Tests a bit in the input value."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64), new FunctoidParm("Bit", DataType.INT32) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.BOOL) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			ulong val = (ulong)parms["In"];
			int bit = (int)parms["Bit"];

			// C# masks the shift count of a ulong to its low six bits, so Bit 64 acts as bit 0 and
			// Bit -1 as bit 63 instead of throwing; SET_BIT and CLEAR_BIT shift the same way.
			ulong val2 = 1ul << bit;

			return new Dictionary<string, object>()
			{
				{ "Out", ((val & val2)!= 0) }
			};

		}
	}

	/// <summary>
	/// Returns In with bit Bit set; In 8 with Bit 0 gives 9, and a bit that is already set leaves
	/// In unchanged.
	/// </summary>
	public class SetBitFunctoidType : IFunctoidType
	{
		public override string Name { get { return "SET_BIT"; } }

		public override string Description { get { return "Sets a bit in the input value."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64), new FunctoidParm("Bit", DataType.INT32) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			ulong val = (ulong)parms["In"];
			int bit = (int)parms["Bit"];

			ulong val2 = 1ul << bit;

			return new Dictionary<string, object>()
			{
				{ "Out", (ulong)(val | val2) }
			};

		}
	}

	/// <summary>
	/// Returns In with bit Bit cleared by ANDing with the inverted mask; In 15 with Bit 2 gives 15
	/// &amp; ~4 = 11.
	/// </summary>
	public class ClearBitFunctoidType : IFunctoidType
	{
		public override string Name { get { return "CLEAR_BIT"; } }

		public override string Description { get { return "Clears a bit in the input value."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.UINT64), new FunctoidParm("Bit", DataType.INT32) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.UINT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			ulong val = (ulong)parms["In"];
			int bit = (int)parms["Bit"];

			ulong val2 = 1ul << bit;

			return new Dictionary<string, object>()
			{
				{ "Out", val & ~val2 }
			};

		}
	}

}
