/*
 * Turns a bound item count into a log-count sentence for display and reads the leading number back
 * out.
 */
using System;
using System.Windows.Data;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public class ItemCountConverter : IValueConverter
    {
        #region IValueConverter Interface
        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            // Singular wording is used only for an int equal to 1; any other value, 0 included,
            // uses the plural form.
            if ( value is int && ( int )value == 1 )
                return "1 log item found.";

            return String.Format( "{0} log items found.", value );
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            string retVal = value as string;
            if ( retVal != null )
                return int.Parse( retVal.Remove( retVal.IndexOf( ' ' ) ) );
            else return -1;
        }
        #endregion
    }
}
