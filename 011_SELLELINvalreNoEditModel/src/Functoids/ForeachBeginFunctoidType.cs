using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	/// <summary>
	/// Opens a loop; the map itself iterates it (FunctoidEntry.GetValue), not Execute.
	/// </summary>
	public class ForeachBeginFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "FOREACH_BEGIN";
			}
		}
		public override string Description
		{
			get
			{
				return "Applies operations to every element of an array.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				List<FunctoidParm>inputs = new List<FunctoidParm>();
				// The array input is declared with int.MaxValue as its size so arrays of any
				// length can connect.
				DataType arrayDt = new DataType(Config.BaseType.STRING, null, new int[] { int.MaxValue });
				inputs.Add(new FunctoidParm("Array", arrayDt, false));
				return inputs;
			}
		}
		public override List<FunctoidParm> Outputs
		{
			get
			{
				return new List<FunctoidParm>() { new FunctoidParm("Element", DataType.STRING) };
			}
		}

		/// <summary>
		/// The loop is run by FunctoidEntry.GetValue, which never calls Execute on it.
		/// </summary>
		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			throw new InvalidOperationException("FOREACH_BEGIN is evaluated by its map");
		}
	}
}
