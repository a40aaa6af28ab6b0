/*
 * Turns an integer nesting level into a left-only Thickness of 19 units per level, for one-way
 * bindings only, since converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Controls
{
    public class LevelToIndentConverter : IValueConverter
    {
        private const double c_IndentSize = 19.0;

        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed int, or the cast throws; level 3 gives a left margin
            // of 3 × 19 = 57.
            return new Thickness((int)o * c_IndentSize, 0, 0, 0);
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
