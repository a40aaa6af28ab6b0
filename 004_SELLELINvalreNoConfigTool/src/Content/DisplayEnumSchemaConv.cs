using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.valreNo.ConfigTool.Content
{

    /// <summary>
    /// Display Enum Schema
    /// </summary>
    public class DisplayEnumSchemaConv : IValueConverter
    {

        /// <summary>
        /// Converts a value into a visibility depending on whether it provides a schema
        /// </summary>
        /// <param name="value">Value to be checked.</param>        
        /// <param name="targetType">Target type of the binding.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Visible if the value is a schema provider, otherwise Collapsed</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the type is tested, so a null value or any non-provider object collapses the
            // element; a derived or implementing type also counts as a provider.
            if (value is EditModel.Adapters.ISchemaProvider)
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
