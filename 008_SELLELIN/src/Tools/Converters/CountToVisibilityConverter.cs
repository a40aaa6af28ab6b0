using System;
using System.Windows.Data;
using System.Windows;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converts an int count to a Visibility; any non-int value, including null, throws.
    /// </summary>
    public class CountToVisibilityConverter : IValueConverter
    {
        public CountToVisibilityConverter()
        {
            ShowWhenItems = true;
            Collapse = true;
        }

        /// <summary>
        /// Gets/sets whether Collapsed will be used instead of Hidden if the state is not supported.
        /// </summary>
        /// <value>True</value>
        public bool Collapse { get; set; }

        /// <summary>
        /// Gets/sets whether visibility will changed based on a count having items.
        /// </summary>
        /// <value>True</value>
        public bool ShowWhenItems { get; set; }

        /// <summary>
        /// This method converts the given count to a Visibility. 
        /// </summary>
        /// <param name="value">An <see cref="int"/> value.</param>
        /// <returns>Visibility;visible if the count is non-zero and ShowWhenItems is true, 
        /// collapse or hidden otherwise.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if( value is int )
            {
                // Zero and negative counts both count as empty.
                bool hasItems = ((int)value > 0);
                // With ShowWhenItems false the result inverts, showing the element only when the
                // count is not positive.
                if( ShowWhenItems == hasItems )
                    return Visibility.Visible;
                return Collapse ? Visibility.Collapsed : Visibility.Hidden;
            }
            throw new ArgumentException("Value is not a integer count.");
        }

        /// <summary>
        /// The exception is returned rather than thrown, so a binding that writes back receives the
        /// exception object as its value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new NotSupportedException("Can't convert back.");
        }
    }
}
