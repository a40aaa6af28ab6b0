using System;
using System.Windows.Data;
using System.Windows;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converter between a time span and its length in milliseconds
    /// </summary>
    public class TimeToMSConverter : IValueConverter
    {
        /// <summary>
        /// Creates a new instance of SELLELIN.Tools.Converters.TimeToMSConverter
        /// </summary>
        public TimeToMSConverter()
        {
            // By default Convert turns a TimeSpan into milliseconds.
            FromTime = true;
        }

        /// <summary>
        /// Gets or sets whether the conversion performs as Time To MS=ms or MS To Time=t
        /// </summary>
        public bool FromTime { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (FromTime)
            {
                // The value must be a TimeSpan, or the cast throws. Example: 1.5 seconds gives
                // 1500.0.
                return ((TimeSpan)value).TotalMilliseconds;
            }
            else
            {
                // The value can be any IConvertible number or numeric string. For example, 250
                // gives 0.25 seconds.
                return TimeSpan.FromMilliseconds(System.Convert.ToDouble(value));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // ConvertBack is the exact reverse of Convert for the same FromTime setting.
            if (FromTime)
            {
                return TimeSpan.FromMilliseconds(System.Convert.ToDouble(value));
            }
            else
            {
                return ((TimeSpan)value).TotalMilliseconds;
            }
        }

        #endregion
    }
}
