using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// Takes 2 bools and outputs a visibility.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class Bool2ToVisibleConverter : IMultiValueConverter
    {
        /// <summary>
        /// Defaults show the target only for the pair (true, false) and collapse it otherwise.
        /// </summary>
        public Bool2ToVisibleConverter()
        {
            ShowWhenFirstTrueAndSecondFalse = true;
            Collapse = true;
        }

        /// <summary>
        /// Specify whether or not the visibility will be set to Visible when
        /// both true/false accordingly.
        /// </summary>
        public bool ShowWhenFirstTrueAndSecondFalse { get; set; }

        /// <summary>
        /// If specified true, sets visibility to Collapsed, otherwise Hidden. WPF needs this
        /// sometimes to for proper (and efficient) layout - if you try to hide something
        /// with visibility hidden, the whole UI will stay at max size for the value of the
        /// hidden elements, even if only one item is visible.
        /// </summary>
        public bool Collapse { get; set; }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any input other than exactly two bools gives the hidden result, for example an unset
            // value while a binding is still resolving. With ShowWhenFirstTrueAndSecondFalse
            // false, nothing is ever Visible.
            if (values.Count() == 2 && values[0] is bool && values[1] is bool && ShowWhenFirstTrueAndSecondFalse)
            {
                var firstBool = (bool)values[0];
                var secondBool = (bool)values[1];

                if (firstBool == true && secondBool == false)
                {
                    return Visibility.Visible;
                }
            }

            // Hidden keeps the element's layout space; Collapsed frees it.
            return Collapse ? Visibility.Collapsed : Visibility.Hidden;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Only one way conversion supported");
        }

        #endregion
    }
}
