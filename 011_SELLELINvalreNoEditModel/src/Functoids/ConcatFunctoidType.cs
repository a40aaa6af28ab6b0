/*
 * Joins any number of strings. The single "In" port receives a list of objects, and Execute
 * appends them in list order and returns the joined text as "Out".
 */
using System.Collections.Generic;
using SELLELIN;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
namespace SELLELIN.valreNo.EditModel.Functoids
{
	public class ConcatFunctoidType : IFunctoidType
	{
		public override string Name
		{
			get
			{
				return "CONCAT";
			}
		}
		public override string Description
		{
			get
			{
				return "Concatenates STRINGs.";
			}
		}
		public override List<FunctoidParm> Inputs
		{
			get
			{
				// The true flag on "In" is shared with MAX and MIN, whose Execute also reads a
				// List<object> from that port.
				return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING, true) };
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
			List<object>inp = ((List<object>)parms["In"]);
			// Starts empty, so an empty list yields "". The foreach casts each element to string,
			// so a non-string element throws InvalidCastException, while a null element adds
			// nothing; ["ab", "c"] gives "abc".
			string res = "";
			foreach (string elem in inp)
			{
				res += elem;
			}
			return new Dictionary<string, object>() { { "Out", res } };
		}
	}
}
