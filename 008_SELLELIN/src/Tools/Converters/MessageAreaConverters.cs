using System;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converter that sums all the given double arguments.
    /// </summary>
    public class SummationConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts double[] to sum of all doubles.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double sum = 0.0;

            for (int i = 0; i < values.Length; ++i)
            {
                // Only IConvertible values are added, so null and unset values are skipped, but a
                // non-numeric string still throws FormatException. Example: values 10 and 5 with
                // parameter "2" give 17.
                if (values[i] is IConvertible)
                {
                    sum += System.Convert.ToDouble(values[i]);
                }
            }

            // A XAML ConverterParameter arrives as a string and is parsed with the current
            // culture.
            if (parameter is IConvertible)
            {
                sum += System.Convert.ToDouble(parameter);
            }

            return sum;
        }

        /// <summary>
        /// Converts back... not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Can't convert sum back into individual parts.");
        }
    }

    /// <summary>
    /// Parameter toggle converter, takes a bool as its first value and return the parameter 
    /// if it is true, and the second value otherwise.
    /// </summary>
    public class ParamToggleConverter : IMultiValueConverter
    {

        /// <summary>
        /// Converts.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] must be a bool and values[1] must exist; otherwise the cast or the index
            // throws.
            var toggle = (bool)values[0];

            if (toggle == true)
            {
                return parameter;
            }
            else
            {
                return values[1];
            }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
