/*
 * Rounds a bound number for display and hands edited values back untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class RoundValueConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to 0. With 2, the value 3.14159 shows as 3.14. A negative value makes
        /// Math.Round throw.
        /// </summary>
        public int DecimalPlaces { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Math.Round(System.Convert.ToDouble(value), DecimalPlaces);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // No rounding or type change on the way back.
            return value;
        }
    }
}
