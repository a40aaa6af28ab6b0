using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Globalization;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// This converter will format a float to a specified number of decimal places.
    /// If the value is less than zero, it returns "n/a". Useful for times, where negative
    /// values mean not available.
    /// </summary>
    [ValueConversion(typeof(Double), typeof(String))]
    public class FloatFormatWithNAConverter : IValueConverter
    {
        /// <summary>
        /// The decimal places this converter will use to convert doubles
        /// to strings.
        /// </summary>
        public int DecimalPlaces
        {
            get;
            set;
        }

        /// <summary>
        /// Converts the value to a string.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
#if DEBUG
            try
            {
#endif
                double myVal = System.Convert.ToDouble(value);
                if (myVal < 0.0)
                {
                    return "n/a";
                }
                string format = "{0:F" + DecimalPlaces.ToString() + "}";
                return string.Format(format, myVal);
#if DEBUG
            }
            catch (Exception exception)
            {
                return exception.ToString();
            }
#endif
        }

        /// <summary>
        /// Converts back to double
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.ToString() == "n/a")
            {
                return -1.0;
            }
            double result;
            if (double.TryParse(value.ToString(), out result))
            {
                return result;
            }
            return DependencyProperty.UnsetValue;
        }
    }

}
