/*
 * One-way binding converter that shows any value through its ToString, with null shown as an empty
 * string; converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace SELLELIN.Tools.Converters
{
    [ValueConversion(typeof(Object), typeof(String))]
    public class ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is converted to an empty string.
            return (value == null ? String.Empty : value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one-way conversion supported.");
        }
    }
}
