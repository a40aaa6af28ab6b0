/*
 * Two one-way WPF value converters that show a double with three decimal places. Any value within
 * Tolerance of 1e9 is shown as 0.000. The second converter first shows n/a for negative values.
 * Both require a boxed double and throw NotSupportedException when asked to convert back.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace SELLELIN.valreNo.EditModel
{
    public class RTValueMinConverter : System.Windows.Data.IValueConverter
    {

        public const float Tolerance = 0.0001f;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is not a double.
            double rt = (double)value;
            if (Math.Abs(rt - 1e9) < Tolerance)
                return "0.000";
            else
                return String.Format("{0:F3}", rt);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way conversion is supported.");
        }

        #endregion
    }
    public class RTValueMinWithNAConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double rt = (double)value;

            // Negatives are tested before the 1e9 check, so -1 gives n/a rather than a number.
            if (rt < 0)
                return "n/a";
            if (Math.Abs(rt - 1e9) < RTValueMinConverter.Tolerance)
                return "0.000";
            else
                return String.Format("{0:F3}", rt);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Only one way conversion is supported.");
        }

        #endregion
    }
}
