using System;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// One-way bool->visibility converter.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Defaults map true to Visible and false to Collapsed when the converter is declared in
        /// XAML without setters.
        /// </summary>
        public BoolToVisibleConverter()
        {
            ShowWhenTrue = true;
            Collapse = true;
        }

        /// <summary>
        /// Specify whether or not the visibility will be set to Visible when
        /// true or when false.
        /// </summary>
        public bool ShowWhenTrue { get; set; }

        /// <summary>
        /// If specified true, sets visibility to Collapsed, otherwise Hidden. WPF needs this
        /// sometimes to for proper (and efficient) layout - if you try to hide something
        /// with visibility hidden, the whole UI will stay at max size for the value of the
        /// hidden elements, even if only one item is visible.
        /// </summary>
        public bool Collapse { get; set; }

        #region IValueConverter Members

        /// <summary>
        /// Converts the value supplied by the binding target to source into a <see cref="Visibility"/> value.
        /// </summary>
        /// <param name="value">A <see cref="Boolean"/> value that will be converted to Visibility.</param>
        /// <returns>Returns Visible if the value equals ShowWhenTrue, otherwise Collapsed or Hidden depending on Collapse.</returns>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The value must be a bool; null or any other type throws on the cast. With
            // ShowWhenTrue false the mapping inverts, so false gives Visible.
            return (ShowWhenTrue == (bool)value)
                ? Visibility.Visible
                : (Collapse)
                    ? Visibility.Collapsed
                    : Visibility.Hidden;
        }

        /// <summary>
        /// Converts the value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Collapsed and Hidden both convert back to !ShowWhenTrue, so a round trip does not
            // keep which hidden state was used.
            return (((Visibility)value) == Visibility.Visible) ? ShowWhenTrue : !ShowWhenTrue;
        }

        #endregion
    }
}
