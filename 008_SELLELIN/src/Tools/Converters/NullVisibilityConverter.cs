using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converts any object to a visibility. If the object is null then the
    /// visible is either set to be visibile or one of non-visibile
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class NullVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Whether to show or hide when the object is null
        /// </summary>
        public bool ShowWhenNull
        {
            get;
            set;
        }

        /// <summary>
        /// Whether to use Collapsed or Hidden visibilty
        /// </summary>
        public bool Collapse
        {
            get;
            set;
        }

        /// <summary>
        /// Converts the object into either visible or collapsed/hidden depending
        /// on the ShowWhenNull and Collapse properties
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is Visible when ShowWhenNull matches whether the value is null. For
            // example, ShowWhenNull false with a non-null value gives Visible, and ShowWhenNull
            // false with a null value hides the element.
            if( ShowWhenNull == (value == null))
            {
                return Visibility.Visible;
            }
            // Collapsed removes the element from layout, while Hidden keeps the space it occupies.
            // Both properties default to false, so the default is to hide null values with Hidden.
            return Collapse ? Visibility.Collapsed : Visibility.Hidden;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only, so it must not be used in a TwoWay binding.
            throw new NotSupportedException("Only one conversion is supported.");
        }
    }
}
