/*
 * Implements string functoids: equality, conversions between strings and INT64, FLOAT64 and
 * DATETIME values, and a table lookup. Execute reads inputs by port name. For the date and lookup
 * functoids, it also reads settings from cfgParms under the keys declared in StaticParms, so a
 * missing key throws KeyNotFoundException. Parse failures are not caught here and reach the caller
 * as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.Functoids
{
	/// <summary>
	/// Uses string ==, which compares ordinally and is case-sensitive, so "abc" against "ABC" gives
	/// false, while two null inputs compare equal.
	/// </summary>
	public class StrEqFunctoidType : IFunctoidType
	{
		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In1", DataType.STRING), new FunctoidParm("In2", DataType.STRING) }; } }
		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.BOOL) }; } }

		public override string Name { get { return "STR_EQ"; } }

		public override string Description { get { return "Returns true if the inputs are equal."; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			string first = (string)parms["In1"];
			string second = (string)parms["In2"];

			return new Dictionary<string, object>()
			{
				{ "Out", (first == second) }
			};
		}
	}

	public class IntToStrFunctoidType : IFunctoidType
	{
		public override string Name { get { return "INT_TO_STR"; } }

		public override string Description { get { return "Converts an INT to a STRING."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.INT64) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.STRING) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			// Only a boxed long is accepted; a boxed int throws on this unbox even though its
			// value would fit.
			long first = (long)parms["In"];

			return new Dictionary<string, object>()
			{
				{ "Out", first.ToString() }
			};
		}
	}

	public class StrToIntFunctoidType : IFunctoidType
	{
		public override string Name { get { return "STR_TO_INT"; } }

		public override string Description { get { return "Converts a STRING to an INT."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.INT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			string first = (string)parms["In"];

			// Int64.Parse uses the current culture and throws FormatException for text such as
			// "12a", OverflowException beyond the long range, and ArgumentNullException for null.
			return new Dictionary<string, object>()
			{
				{ "Out", Int64.Parse(first)}
			};
		}
	}

	public class FloatToStrFunctoidType : IFunctoidType
	{
		public override string Name { get { return "FLOAT_TO_STR"; } }

		public override string Description { get { return "Converts a FLOAT to a STRING."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.FLOAT64) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.STRING) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			double first = (double)parms["In"];

			// The parameterless ToString uses the current culture, so 1.5 becomes "1,5" under a
			// culture whose decimal separator is a comma.
			return new Dictionary<string, object>()
			{
				{ "Out", first.ToString() }
			};
		}
	}

	public class StrToFloatFunctoidType : IFunctoidType
	{
		public override string Name { get { return "STR_TO_FLOAT"; } }

		public override string Description { get { return "Converts a STRING to a FLOAT."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.FLOAT64) }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			string first = (string)parms["In"];

			// Double.Parse also uses the current culture, so the same text can parse differently
			// depending on the culture, and unparseable text throws FormatException.
			return new Dictionary<string, object>()
			{
				{ "Out", Double.Parse(first)}
			};
		}
	}

	public class DateToStrFunctoidType : IFunctoidType
	{
		public override string Name { get { return "DATETIME_TO_STR"; } }

		public override string Description { get { return "Converts a DATETIME to a STRING in the specified format."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.DATETIME) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.STRING) }; } }
		/// <summary>
		/// Declares the Format setting that Execute reads back from cfgParms under the same key.
		/// </summary>
		public override List<StaticParm> StaticParms { get { return new List<StaticParm>() { new StaticParm("Format", "The format specifier, e.g. yyyy-MM-dd HH:mm:ss.fff") }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			DateTime srcDateTime = (DateTime)parms["In"];

			// Formats with the current culture, while STR_TO_DATETIME parses with the invariant
			// culture, so output containing culture-dependent parts such as month names can differ
			// from what that parser expects.
			return new Dictionary<string, object>()
			{
				{ "Out", srcDateTime.ToString(cfgParms["Format"])}
			};
		}
	}

	public class StrToDateFunctoidType : IFunctoidType
	{
		public override string Name { get { return "STR_TO_DATETIME"; } }

		public override string Description { get { return "Converts a STRING in the specified format to a DATETIME."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.DATETIME) }; } }
		public override List<StaticParm> StaticParms { get { return new List<StaticParm>() { new StaticParm("Format", "The format specifier, e.g. yyyy-MM-dd HH:mm:ss.fff") }; } }

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			string srcString = (string)parms["In"];

			// ParseExact throws FormatException unless the whole of In matches Format; with Format
			// yyyy-MM-dd, text that also carries a time part fails.
			return new Dictionary<string, object>()
			{
				{ "Out", DateTime.ParseExact(srcString, cfgParms["Format"], CultureInfo.InvariantCulture)}
			};
		}
	}

	public class StrMapFunctoidType: IFunctoidType
	{
		public override string Name { get { return "STR_LOOKUP"; } }

		public override string Description { get { return "Maps from one STRING to another using a user-defined lookup table."; } }

		public override List<FunctoidParm> Inputs { get { return new List<FunctoidParm>() { new FunctoidParm("In", DataType.STRING) }; } }

		public override List<FunctoidParm> Outputs { get { return new List<FunctoidParm>() { new FunctoidParm("Out", DataType.STRING) }; } }
		/// <summary>
		/// Table holds comma-separated key=value entries, which ValidateCfgParms checks and Execute
		/// searches as raw text.
		/// </summary>
		public override List<StaticParm> StaticParms { get { return new List<StaticParm>() { new StaticParm("Table", "The mapping rules, e.g. A5=6,B7=5") }; } }

		/// <summary>
		/// Returns a list of messages, where an empty list means the table is valid; it stops at
		/// the first problem found.
		/// </summary>
		public override List<string> ValidateCfgParms(Dictionary<string, string> cfgParms)
		{
			List<String> ret = new List<String>();
			string[] parts = cfgParms["Table"].Split(',');
			// A single entry such as A5=6 is rejected, because Split yields only one part.
			if (parts.Length < 2)
			{
				ret.Add("Table must have at least two entries");
				return ret;
			}
			foreach (string entry in parts)
			{
				// Each entry must contain exactly one '=': "B7" and "A=1=2" fail, and a trailing
				// comma leaves an empty entry that fails, but "A=" passes with an empty value.
				if (entry.Split('=').Length != 2)
				{
					ret.Add("Entries must be of the form xxx=yyy, and must be separated by commas");
					return ret;
				}
			}
			return ret;
		}

		public override Dictionary<string, object> Execute(Dictionary<string, object> parms, Dictionary<string, string> cfgParms)
		{
			Dictionary<string, object> ret = new Dictionary<string, object>();
			string src = (string)parms["In"];

			string tbl = cfgParms["Table"];


			// The key must start the table or follow a comma or a space, so input "5" does not
			// match inside "A5=6"; the first matching entry wins.
			int idxOf = tbl.IndexOf(src + "=");
			// With Table A5=6,B7=5 and In 5, the match at index 1 follows 'A', so the search
			// resumes, finds no further match and leaves -1; a match at index 0 needs no check.
			while (idxOf > 0 && tbl[idxOf - 1] != ',' && !char.IsWhiteSpace(tbl[idxOf - 1]))
			{
				idxOf = tbl.IndexOf(src + "=", idxOf + 1);
			}
			if (idxOf > -1)
			{
				// The value starts just past the key and '='; for In B7 the match is at index 5,
				// so start is 5 + 2 + 1 = 8.
				int start = idxOf + src.Length + 1;
				int length = 0;
				// The value ends at the next comma after the match, or at the end of the table for
				// the last entry; for B7 no comma follows, so the length is 9 - 8 = 1 and Out is
				// "5". Spaces before that comma are kept in Out.
				int lastComma = tbl.IndexOf(',', idxOf);
				if (lastComma > -1)
				{
					length = lastComma - start;
				}
				else
				{
					length = tbl.Length - start;
				}
				ret["Out"] = tbl.Substring(start, length);
			}
			else
			{
				// NOTFOUND is an ordinary string result, so a table value spelled the same way
				// cannot be told apart from a missing key.
				ret["Out"] = "NOTFOUND";
			}

			return ret;
		}
	}
}
