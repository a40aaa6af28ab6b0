/*
 * Binding converter that shows a number as fixed-point text with DecimalPlaces digits and parses
 * edited text back into a double.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace SELLELIN.Tools.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class FloatFormatConverter : IValueConverter
    {
        /// <summary>
        /// Get or sets the number of decimal places for formatting
        /// </summary>
        public int DecimalPlaces { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: DecimalPlaces 2 builds "{0:F2}", so 3.14159 shows as "3.14"; the culture
            // argument is not used, so the current culture's separator applies.
            string format = "{0:F" + DecimalPlaces.ToString() + "}";
            return (string.Format(format, System.Convert.ToDouble(value)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double rval = 0.0f;
            // Text that does not parse as a double returns UnsetValue, so no value is written to
            // the source.
            if (double.TryParse(value.ToString(), out rval))
                return (rval);
            return (DependencyProperty.UnsetValue);
        }
    }
}
