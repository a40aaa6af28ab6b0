/*
 * Turns bound values into display text and edited text back into an int. Back-conversion never
 * throws to the binding: anything that cannot become an int yields null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    [ValueConversion(typeof(Object), typeof(String))]
    public class IntToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The culture argument is ignored, and a null value is converted to an empty string.
            return value == null ? String.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A string such as "42" becomes 42, and a null value becomes 0. Text that is not a
                // number, or a number outside the int range, throws and is caught below.
                return System.Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
