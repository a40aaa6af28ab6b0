using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SELLELIN.Tools
{
    /// <summary>
    /// String helpers: emptiness, matching, numeric-aware ordering of names, unique-name
    /// generation, path splitting and value checks.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Tells whether a name is already taken.
        /// </summary>
        public delegate bool CheckForNameUsed(string name);

        /// <summary>
        /// Orders strings as CompareNumericStrings does, ignoring case.
        /// </summary>
        public class NumericStringComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return CompareNumericStrings(x, y, true);
            }
        }

        public static readonly IComparer<string> NumericComparer = new NumericStringComparer();

        private static readonly Regex s_emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool IsEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Compares two strings with runs of digits compared by their value, so "Map2" comes before
        /// "Map10".
        /// </summary>
        public static int CompareNumericStrings(string a, string b, bool ignoreCase)
        {
            if (a == null || b == null)
                return string.CompareOrdinal(a, b);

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

            return GetUniqueNameAddNumeric(TrimTrailingDigits(name), isUsed);
        }

        /// <summary>
        /// Returns prefix followed by the first number (from 1) that gives a free name.
        /// </summary>
        public static string GetUniqueNameAddNumeric(string prefix, CheckForNameUsed isUsed)
        {
            for (int n = 1; ; n++)
            {
                string candidate = prefix + n.ToString(CultureInfo.InvariantCulture);
                if (!isUsed(candidate))
                    return candidate;
            }
        }

        private static string TrimTrailingDigits(string name)
        {
            int end = name.Length;
            while (end > 0 && char.IsDigit(name[end - 1]))
                end--;
            return name.Substring(0, end);
        }

        /// <summary>
        /// The file name of a path written with '\' or '/'.
        /// </summary>
        public static string GetFileNameFromPath(string path)
        {
            return Last(Last(path, "\\"), "/");
        }

        /// <summary>
        /// True when every character is a digit.
        /// </summary>
        public static bool checkNumbers(string str)
        {
            return str != null && str.All(char.IsDigit);
        }

        /// <summary>
        /// True for "true"/"false" (any case) or a number (0 is false, anything else true).
        /// </summary>
        public static bool checkBool(string str)
        {
            if (IsEmpty(str))
                return false;
            bool b;
            return bool.TryParse(str, out b) || checkNumbers(str);
        }

        /// <summary>
        /// Turns "a;b" (split at sep, items trimmed, empty ones dropped) into the JSON array ["a","b"].
        /// </summary>
        public static string FormatJSONArrayFromString(string str, char sep)
        {
            IEnumerable<string> items = (str ?? string.Empty).Split(sep)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Select(s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
            return "[" + string.Join(",", items) + "]";
        }

        public static bool Contains(string str, string part, bool caseSensitive)
        {
            if (str == null || part == null)
                return false;
            return str.IndexOf(part, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsValidEmailAddress(string address)
        {
            return !IsEmpty(address) && s_emailRegex.IsMatch(address);
        }

        /// <summary>
        /// Splits at the last separator: "\P\S\E" gives ("\P\S", "E"); without a separator the
        /// first part is null and the second the whole string.
        /// </summary>
        public static Pair<string, string> SplitLast(string str, string separator)
        {
            int index = str.LastIndexOf(separator, StringComparison.Ordinal);
            if (index < 0)
                return new Pair<string, string>(null, str);
            return new Pair<string, string>(str.Substring(0, index), str.Substring(index + separator.Length));
        }

        /// <summary>
        /// The text after the last separator (the whole string without one).
        /// </summary>
        public static string Last(string str, string separator)
        {
            return SplitLast(str, separator).Second;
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
        /// True for a printable ASCII character.
        /// </summary>
        public static bool IsVisible(char c)
        {
            return c >= 0x20 && c < 0x7F;
        }
    }
}
