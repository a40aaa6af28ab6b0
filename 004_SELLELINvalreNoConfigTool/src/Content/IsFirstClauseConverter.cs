/*
 * Maps a bound value to visibility for a one-way binding: false shows the element, while true or
 * any non-bool value, null included, collapses it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public class IsFirstClauseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && !(bool)value)
            {
                return Visibility.Visible; 
            }

            return Visibility.Collapsed; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Back conversion is unsupported, so any binding that uses this converter must stay
            // one-way.
            throw new NotImplementedException("Cannot back convert first clause value!");
        }
    }
}
