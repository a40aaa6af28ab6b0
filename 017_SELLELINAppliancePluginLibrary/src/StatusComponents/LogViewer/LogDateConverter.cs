/*
 * Shows a bound DateTime as a short date in log listings; converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public class LogDateConverter : IValueConverter
    {
        #region IValueConverter Interface
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ToShortDateString follows the current thread culture, not the culture argument.
            return ((DateTime)value).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
