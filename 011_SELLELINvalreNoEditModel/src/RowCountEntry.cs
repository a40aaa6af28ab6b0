using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// A RecordSetEntry that computes the ROWCOUNT when getting the data.
	/// </summary>
	public class RowCountEntry : RecordSetEntry
	{
		/// <summary>
		/// the name of the record set
		/// </summary>
		private string recsetName;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="recsetName">the name of the recset [not the ROWCOUNT]</param>
		public RowCountEntry(string recsetName) : base("ROWCOUNT", 0, DataType.INT32)
		{
			// The entry itself is always named ROWCOUNT, so the record set name is held separately
			// for the lookup.
			this.recsetName = recsetName;
		}

		/// <summary>
		/// Gets the value of the ROWCOUNT based on the recordset.
		/// </summary>
		/// <param name="doc">the document to get the data from</param>
		/// <returns>the number of rows in the recordset</returns>
		public override object GetData(BFDocument doc)
		{
			PrototypeData protoData = (PrototypeData)doc.Data;
			foreach (KeyValuePair<string, object> kvp in protoData.Values)
			{
				// Keys are reduced to the part before the first backslash, so "PROC\COL" and
				// "PROC" both match a record set named "PROC".
				int idx = kvp.Key.IndexOf('\\');
				string procName = "";
				if (idx != -1)
				{
					procName = kvp.Key.Substring(0, idx);
				}
				else
				{
					procName = kvp.Key;
				}
				object val = kvp.Value;
				// Only list values count; the first matching key with a list decides the result,
				// and values of other types are skipped.
				if (procName == recsetName && val is List<object>)
				{
					return ((List<object>)val).Count;
				}
			}
			// A record set with no list value reports zero rows rather than failing.
			return 0;
		}
	}
}
