using System;
using System.Windows;
using System.Windows.Data;


namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converter that concatenates a string to a object if that object is a string.
    /// Provides a way to bind numeric values to a UI element that converts the
    /// values to strings plus an extra value (e.g. a unit type).
    /// </summary>
    public class ConcatinateConverter : IValueConverter
    {
        public string ConstString { get; set; }
        /// <summary>
        /// Converts a source object to a destination type plus a string.
        /// </summary>
        /// <param name="value">The source object being passed to the target for binding.</param>
        /// <param name="targetType">The type of the target property</param>
        /// <param name="parameter">Not used in this method.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A new object that is the concatenation of value and ConstString</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is formatted with ToString, not with the culture argument; a null value
            // counts as an empty string. A null ConstString makes both directions pass the text
            // through unchanged.
            string usable = value == null ? String.Empty : value.ToString();
            if(ConstString != null)
            {
                return usable + ConstString;
            }
            return usable;
        }
        /// <summary>
        /// Converts a destination type plus a string to a source object.
        /// </summary>
        /// <param name="value">Object to convert</param>
        /// <param name="targetType">The type of the target property</param>
        /// <param name="parameter">Not used in this method.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The value with ConstString removed from its end, or unchanged when it does not end with it</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string usable = value.ToString();
            if (ConstString != null && usable.EndsWith(ConstString, StringComparison.Ordinal))
            {
                // Drops the trailing ConstString. For example, "12 kg" with " kg" gives "12",
                // while "12" edited without the suffix stays "12". The result is a string
                // whatever targetType asks for.
                return usable.Substring(0, usable.Length - ConstString.Length);
            }
            return usable;
        }
    }
}
