using System;
using System.Windows.Data;
using System.Windows;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Converter which maps an empty or non-empty string to a visibility
    /// </summary>
    public class EmptyStringToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Creates a new instance of SELLELIN.Tools.Converters.EmptyStringToVisibilityConverter
        /// </summary>
        public EmptyStringToVisibilityConverter()
        {
            // By default an empty string gives Collapsed, and any other string gives Visible.
            HideWhenEmpty = true;
            Collapse = true;
        }

        /// <summary>
        /// Gets or sets the behavior when visibility becomes hidden to use <code>Visibility.Collapsed</code> or <code>Visibility.Hidden</code>
        /// </summary>
        public bool Collapse { get; set; }

        /// <summary>
        /// Gets or sets whether the control should hid when the string is empty.
        /// </summary>
        public bool HideWhenEmpty { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Null, and any value whose ToString is empty, count as empty. Whitespace is not
            // empty.
            String str = value != null ? value.ToString() : null;
            bool val = String.IsNullOrEmpty(str);
            // With HideWhenEmpty true, empty gives Collapsed or Hidden and non-empty gives
            // Visible. With HideWhenEmpty false the mapping is reversed. Collapse only picks which
            // of the two hidden states is used.
            return (HideWhenEmpty != val) ? Visibility.Visible : (Collapse ? Visibility.Collapsed : Visibility.Hidden);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("This converter only supports one way conversions");
        }

        #endregion
    }
}
