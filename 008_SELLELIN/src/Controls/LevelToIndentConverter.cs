/*
 * Turns an integer tree nesting level into a Thickness with only a left margin, for one-way WPF
 * bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELLELIN.Controls
{
    /// <summary>
    /// Convert a tree view position into a Thickness for offset.
    /// </summary>
    public class LevelToIndentConverter : IValueConverter
    {
        private const double c_IndentSize = 19.0;
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int because the cast unboxes it directly; level 2 gives a
            // left margin of 2 × 19 = 38.
            return new System.Windows.Thickness((int)o * c_IndentSize, 0, 0, 0);
        }
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
