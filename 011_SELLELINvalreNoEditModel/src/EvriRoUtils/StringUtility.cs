using System;
using System.Collections.Generic;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// The edit model's name for the string helpers of SELLELIN.Tools.StringUtility (emptiness,
    /// filter matching, numeric-aware ordering of names, unique names).
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Tells whether a name is already taken.
        /// </summary>
        public delegate bool CheckForNameUsed(string name);

        public static readonly IComparer<string> NumericComparer = SELLELIN.Tools.StringUtility.NumericComparer;

        public static bool IsEmpty(string str)
        {
            return SELLELIN.Tools.StringUtility.IsEmpty(str);
        }

        public static bool CharMatch(char a, char b, bool ignoreCase)
        {
            return SELLELIN.Tools.StringUtility.CharMatch(a, b, ignoreCase);
        }

        public static bool ExactMatch(string key, string text, ref int index, bool ignoreCase)
        {
            return SELLELIN.Tools.StringUtility.ExactMatch(key, text, ref index, ignoreCase);
        }

        public static bool ExactMatchReverse(string key, string text, ref int index, bool ignoreCase)
        {
            return SELLELIN.Tools.StringUtility.ExactMatchReverse(key, text, ref index, ignoreCase);
        }

        public static int CompareNumericStrings(string a, string b, bool ignoreCase)
        {
            return SELLELIN.Tools.StringUtility.CompareNumericStrings(a, b, ignoreCase);
        }

        public static string GetUniqueName(string name, CheckForNameUsed isUsed)
        {
            return SELLELIN.Tools.StringUtility.GetUniqueName(name, n => isUsed(n));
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
