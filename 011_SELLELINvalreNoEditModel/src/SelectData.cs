/*
 * Collects query results column by column, and each column can be reached by position or by name
 * through the same list object. Rows are implicit: AddData appends a value to one column, and
 * NumRows follows the longest column. Every column must therefore reach the same length before
 * CreateLogMessage reads the data row by row. Equals compares the columns both by name and by
 * position.
 */
namespace SELLELIN.valreNo.EditModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	[Serializable]
	public class SelectData
	{
		/// <summary>
		/// Maps each column name to the same list that rowData holds; with duplicate names the
		/// later column wins, so this map can have fewer entries than rowData.
		/// </summary>
		private Dictionary<string, IList<Object>> colsByName;
		private IList<Object>[] rowData;
		private int numRows;

		public int NumRows => numRows;

		public SelectData(IList<string> colNames)
		{
			colsByName = new Dictionary<string, IList<object>>();
			rowData = new IList<object>[colNames.Count];
			for (int i = 0; i < colNames.Count; i++)
			{
				rowData[i] = new List<object>();
				colsByName[colNames[i]] = rowData[i];
			}
		}

		public SelectData(Schema schema)
		{
			colsByName = new Dictionary<string, IList<object>>();
			rowData = new IList<object>[schema.Entries.Count];
			for (int i = 0; i < schema.Entries.Count; i++)
			{
				rowData[i] = new List<object>();
				colsByName[schema.Entries[i].Name] = rowData[i];
			}
		}

		/// <summary>
		/// col is a zero-based index into rowData; after 3 values are added to column 0 and 1 to
		/// column 1, NumRows is 3.
		/// </summary>
		public void AddData(int col, Object data)
		{
			rowData[col].Add(data);
			numRows = Math.Max(numRows, rowData[col].Count);
		}

		public IList<Object> GetColumnData(string colName)
		{
			return colsByName[colName];
		}

		/// <summary>
		/// Prints each row as a parenthesised, comma-separated tuple and shows null as NULL. For
		/// example, columns [1, 2] and ["a", null] give "(1, a) (2, NULL) ". Every column needs at
		/// least NumRows values, or the indexer throws.
		/// </summary>
		public string CreateLogMessage(int maxLen)
		{
			StringBuilder sb = new StringBuilder(512);
			if (numRows == 0)
				sb.Append("No rows returned");

			for (int recNum = 0; recNum < numRows; recNum++)
			{
				sb.Append("(");
				for (int col = 0; col < rowData.Length; col++)
				{
					sb.Append(rowData[col][recNum] ?? "NULL");

					if (col < rowData.Length - 1)
						sb.Append(", ");
					else
						sb.Append(") ");
				}
			}
			return sb.ToString();
		}

		public override bool Equals(Object obj)
		{
			SelectData other = obj as SelectData;
			if (other == null)
				return false;

			if (colsByName.Count != other.colsByName.Count)
				return false;

			foreach (string colName in colsByName.Keys)
			{
				IList<Object> thisData = colsByName[colName];
				IList<Object> otherData;
				if (!other.colsByName.TryGetValue(colName, out otherData))
					return false;

				// SequenceEqual compares the values in order, using each value's default equality.
				if (!thisData.SequenceEqual(otherData))
					return false;
			}

			if (this.numRows != other.numRows)
				return false;

			// Comparing by position as well catches the same names appearing in a different column
			// order.
			for (int col = 0; col < rowData.Length; col++)
			{
				IList<Object> thisData = rowData[col];
				IList<Object> thatData = other.rowData[col];
				if (!thisData.SequenceEqual(thatData))
					return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
