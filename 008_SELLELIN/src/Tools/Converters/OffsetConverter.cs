/*
 * A value converter that shifts a number by Offset plus an optional converter parameter.
 * ConvertBack subtracts the same amounts, so the two are inverses.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converter which adds a double to the value
    /// </summary>
    [ValueConversion(typeof(double), typeof(double), ParameterType = typeof(double))]
    public class OffsetConverter : IValueConverter
    {
        public double Offset { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double param = 0;
            // A null parameter, or any parameter that is not IConvertible, adds nothing. A string
            // such as "3" counts.
            if (parameter is IConvertible)
            {
                param = System.Convert.ToDouble(parameter);
            }
            return System.Convert.ToDouble(value) + Offset + param;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double param = 0;
            if (parameter is IConvertible)
            {
                param = System.Convert.ToDouble(parameter);
            }
            // Example: with Offset 2 and parameter "3", Convert maps 10 to 15, and ConvertBack
            // maps 15 back to 10.
            return System.Convert.ToDouble(value) - Offset - param;
        }

        #endregion
    }
}
