using System;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// Used to interpret a Point on the canvas as a row
    /// </summary>
    public class PointToRowConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// The map that contains this converter
        /// </summary>
        public View.Mapper Mapper { get; set; }

        /// <summary>
        /// Returns the row for the point's Y coordinate, or null when the value is not a Point or
        /// no Mapper has been set yet, so bindings can run before the converter is attached.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Point && Mapper != null)
            {
                Point p = (Point)value;
                return Mapper.GetRow(p.Y);
            }
            else
                return null;
        }

        /// <summary>
        /// Binding is one way only; a two way binding on this converter throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("This converter only supports one way conversions.");
        }
    }
}
