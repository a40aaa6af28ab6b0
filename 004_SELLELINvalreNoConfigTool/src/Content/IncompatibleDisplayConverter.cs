/*
 * Maps a bound value to a display factor for WPF bindings: a boxed true yields 0.3, and anything
 * else (false, null or a non-bool) yields 1.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELLELIN.valreNo.ConfigTool.Content
{
  public class IncompatibleDisplayConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value is bool && (bool)value ? 0.3 : 1.0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException("Cannot back convert!");
    }
  }
}
