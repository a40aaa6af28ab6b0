using System;
using System.Text;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// String helpers used when parsing schema paths.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Index of the first occurrence at or after startIndex of any of the separators; usedSeparator
        /// is the index of the one found (the longest when several start at the same place).
        /// </summary>
        public static int IndexOfAny(this string str, string[] separators, int startIndex, out int usedSeparator)
        {
            int best = -1;
            usedSeparator = -1;
            for (int i = 0; i < separators.Length; i++)
            {
                if (string.IsNullOrEmpty(separators[i]))
                    continue;
                int idx = str.IndexOf(separators[i], startIndex, StringComparison.Ordinal);
                if (idx < 0)
                    continue;
                if (best < 0 || idx < best || (idx == best && separators[i].Length > separators[usedSeparator].Length))
                {
                    best = idx;
                    usedSeparator = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Writes numeric path segments as indexes: "Items.2.Qty" becomes "Items[2].Qty".
        /// </summary>
        public static string convertToBracketedSchemaName(this string name)
        {
            string[] parts = name.Split('.');
            StringBuilder sb = new StringBuilder(parts[0]);
            for (int i = 1; i < parts.Length; i++)
            {
                int n;
                if (parts[i].Length > 0 && int.TryParse(parts[i], out n))
                    sb.Append('[').Append(parts[i]).Append(']');
                else
                    sb.Append('.').Append(parts[i]);
            }
            return sb.ToString();
        }
    }
}
