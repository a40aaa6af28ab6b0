using System;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.EvriRoUtils
{
    /// <summary>
    /// Perform various functions on booleans
    /// </summary>
    public static class BooleanUtility
    {
        public const string yes = "Yes";
        public const string no = "No";

        /// <summary>
        /// gets a boolean value from yes/no/y/n/Y/N strings
        /// </summary>
        /// <param name="str">The string value.</param>
        /// <param name="ignoreCase">Whether to ignore case.</param>
        /// <returns>true if string is convertable
        /// true for input "Yes", "yes", false for input "No", "no"
        /// false if no conversion </returns>
        public static bool? ConvertYesNo(string str, bool ignoreCase)
        {
            // With ignoreCase, both the input and the constants are upper-cased, so "yes", "YES"
            // and "Yes" all match. Any other text returns null.
            string strYes = yes;
            string strNo = no;
            if (ignoreCase)
            {
              // str must not be null here; without ignoreCase a null str simply returns null.
              str = str.ToUpper();
              strYes = yes.ToUpper();
              strNo = no.ToUpper();
            }

            if (str == strYes || str == "Y" || str == "y")
                return true;
            if (str == strNo || str == "N" || str == "n")
                return false;

            return null;
        }





    }
}
