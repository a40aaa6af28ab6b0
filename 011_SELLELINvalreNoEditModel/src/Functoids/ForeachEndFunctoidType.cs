/*
 * Declares the closing node of a FOREACH pair and mirrors FOREACH_BEGIN: it takes one STRING
 * "Element" and exposes an "Array" output built on the STRING base type. Its Execute only throws,
 * so a caller that evaluates it like an ordinary functoid fails at once.
 */
using System.Collections.Generic;
using System;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class ForeachEndFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "FOREACH_END";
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
				return new List<FunctoidParm>() { new FunctoidParm("Element", DataType.STRING) };
			}
		}
		public override List<FunctoidParm> Outputs
		{
			get
			{
				List<FunctoidParm>outputs = new List<FunctoidParm>();
				// FOREACH_BEGIN passes int.MaxValue in this position of its array type, while this
				// side passes 1.
				DataType arrayDt = new DataType(Config.BaseType.STRING, null, new int[] { 1 });
				outputs.Add(new FunctoidParm("Array", arrayDt, false));
				return outputs;
			}
		}

		/// <summary>
		/// The loop is run by FunctoidEntry.GetValue, which never calls Execute on it.
		/// </summary>
		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			throw new InvalidOperationException("FOREACH_END is evaluated by its map");
		}
	}
}
