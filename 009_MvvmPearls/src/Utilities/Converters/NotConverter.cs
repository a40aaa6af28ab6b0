/*
 * Value converter that inverts a boolean in both directions, so one instance serves two-way
 * bindings.
 */
using System;
using System.Windows.Data;

namespace MvvmPearls.Utilities.Converters
{
    /// <summary>
    /// Used to map bool values to the inverse bool value
    /// </summary>
    [ValueConversion( typeof( bool ), typeof( bool ) )]
    public class NotConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Convert.ToBoolean turns null into false, so null converts to true. The strings
            // "True" and "False" are parsed, and other strings throw a FormatException.
            return !System.Convert.ToBoolean( value );
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return !System.Convert.ToBoolean( value );
        }
    }
}
