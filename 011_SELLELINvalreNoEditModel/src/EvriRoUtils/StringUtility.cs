using System;
using System.Collections.Generic;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// String helpers: emptiness, character/constant matching for filters, numeric-aware ordering
    /// of names and unique-name generation.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Tells whether a name is already taken.
        /// </summary>
        public delegate bool CheckForNameUsed(string name);

        /// <summary>
        /// Orders names as CompareNumericStrings does, ignoring case.
        /// </summary>
        public static readonly IComparer<string> NumericComparer = new NumericStringComparer();

        private class NumericStringComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return CompareNumericStrings(x, y, true);
            }
        }

        public static bool IsEmpty(string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static bool CharMatch(char a, char b, bool ignoreCase)
        {
            if (ignoreCase)
                return char.ToUpperInvariant(a) == char.ToUpperInvariant(b);
            return a == b;
        }

        /// <summary>
        /// Checks that key stands in text at index; on a match index moves past it.
        /// </summary>
        public static bool ExactMatch(string key, string text, ref int index, bool ignoreCase)
        {
            if (index < 0 || index + key.Length > text.Length)
                return false;
            if (string.Compare(text, index, key, 0, key.Length, ignoreCase, CultureInfo.InvariantCulture) != 0)
                return false;
            index += key.Length;
            return true;
        }

        /// <summary>
        /// Checks that key stands in text ending at index (inclusive); on a match index moves to
        /// just before it.
        /// </summary>
        public static bool ExactMatchReverse(string key, string text, ref int index, bool ignoreCase)
        {
            int start = index - key.Length + 1;
            if (start < 0 || index >= text.Length)
                return false;
            if (string.Compare(text, start, key, 0, key.Length, ignoreCase, CultureInfo.InvariantCulture) != 0)
                return false;
            index = start - 1;
            return true;
        }

        /// <summary>
        /// Compares two strings with runs of digits compared by their value, so "Map2" comes before
        /// "Map10".
        /// </summary>
        public static int CompareNumericStrings(string a, string b, bool ignoreCase)
        {
            if (a == null || b == null)
                return string.Compare(a, b, StringComparison.Ordinal);

            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    if (na.Length != nb.Length)
                        return na.Length < nb.Length ? -1 : 1;
                    int c = string.CompareOrdinal(na, nb);
                    if (c != 0)
                        return c;
                }
                else
                {
                    char ca = ignoreCase ? char.ToUpperInvariant(a[i]) : a[i];
                    char cb = ignoreCase ? char.ToUpperInvariant(b[j]) : b[j];
                    if (ca != cb)
                        return ca < cb ? -1 : 1;
                    i++;
                    j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }

        /// <summary>
        /// Returns name if it is free, else name with its trailing number replaced by the first
        /// number that makes it free ("Map" -> "Map1", "Map1" -> "Map2").
        /// </summary>
        public static string GetUniqueName(string name, CheckForNameUsed isUsed)
        {
            if (!isUsed(name))
                return name;

            int end = name.Length;
            while (end > 0 && char.IsDigit(name[end - 1]))
                end--;
            string baseName = name.Substring(0, end);

            for (int n = 1; ; n++)
            {
                string candidate = baseName + n.ToString(CultureInfo.InvariantCulture);
                if (!isUsed(candidate))
                    return candidate;
            }
        }
    }

    /// <summary>
    /// Conversions between decimal and octal array subscripts (devices that number elements in base 8).
    /// </summary>
    public static class NumericalUtility
    {
        /// <summary>
        /// Returns the number whose decimal digits spell value in octal (8 -> 10).
        /// </summary>
        public static int decimalToOctal(int value)
        {
            return int.Parse(Convert.ToString(value, 8), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the decimal digits of value as an octal number (10 -> 8).
        /// </summary>
        public static int octalToDecimal(int value)
        {
            return Convert.ToInt32(value.ToString(CultureInfo.InvariantCulture), 8);
        }
    }
}
