using System;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converts a timespan to an int (milliseconds), for binding with a slider.
    /// </summary>
    [ValueConversion(typeof(object), typeof(TimeSpan))]
    public class TimeSpanToIntConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts the value supplied by the binding target to source into an int value.
        /// </summary>
        /// <param name="value"><see cref="TimeSpan"/> value that will be converted to int (milliseconds).</param>
        /// <returns>Returns Converted value. If value is not TimeSpan, returns 0.</returns>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is TimeSpan)
            {
                // Convert.ToInt32 rounds half to even, so 2.5 ms gives 2. It throws
                // OverflowException past Int32.MaxValue milliseconds, about 24.8 days.
                return System.Convert.ToInt32(((TimeSpan)value).TotalMilliseconds);
            }
            else return 0;
        }

        /// <summary>
        /// Converts the value back to TimeSpan.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The slider's double is read as milliseconds. A null value converts to 0, giving
            // TimeSpan.Zero.
            return TimeSpan.FromMilliseconds(System.Convert.ToDouble(value));
        }

        #endregion
    }
}
