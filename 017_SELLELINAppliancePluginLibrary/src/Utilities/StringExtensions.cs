using System;
using System.Globalization;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// Checks on text typed into the screens.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True when the text reads as a date/time in the current culture.
        /// </summary>
        public static bool IsDateTime(this string text)
        {
            DateTime dummy;
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out dummy);
        }
    }
}
