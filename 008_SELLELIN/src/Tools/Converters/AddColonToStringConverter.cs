/*
 * Formats a bound value as a label by appending a colon, in one direction only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    #region AddColonToStringConverter
    [ValueConversion(typeof(string), typeof(string))]
    public class AddColonToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            // Concatenation uses ToString for non-strings and treats null as empty, so null
            // becomes ":" and 5 becomes "5:".
            return value + ":";
        }
        // Required by the IValueConverter interface.
        public object ConvertBack(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            // Any TwoWay binding that uses this converter throws here when the target pushes a
            // value back.
            throw new NotSupportedException("Only one-way conversion supported.");            
        }
    }
    #endregion // AddColonToStringConverter
}
