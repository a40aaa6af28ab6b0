using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.valreNo.ConfigTool.Content
{

    /// <summary>
    /// Value converter for visibility on empty list boxes
    /// </summary>
    public class DisplayOnEmptyConv : IValueConverter
    {

        /// <summary>
        /// Converts an item count into a visibility
        /// </summary>
        /// <param name="value">Item count of the list box.</param>        
        /// <param name="targetType">Target type of the binding.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Visible if the count is zero or less, otherwise Collapsed</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed count of any other type, or null, is not an int and so yields Collapsed;
            // only a count of zero or below shows the element, so a negative count also counts as
            // empty.
            if ((value is int) && ((int)value <= 0))
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value">Not used.</param>        
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Never returns</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter does not implement 'convert back' functionality.
            throw new NotSupportedException("Only one way conversion is supported.");
        }
    }

}
