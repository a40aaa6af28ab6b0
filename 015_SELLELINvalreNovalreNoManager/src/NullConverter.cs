using System;
using System.Globalization;
using System.Windows.Data;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// True when the bound value is present (not null): enables a menu item only when the
    /// endpoint has the settings it acts on (App resource "NullConv").
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class NullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
