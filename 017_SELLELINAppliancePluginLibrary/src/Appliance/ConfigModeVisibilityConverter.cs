using System;
using System.Windows;
using System.Windows.Data;

using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Maps a configuration mode to Visibility; any value that is not a mode passes through
    /// unchanged.
    /// </summary>
    public class ConfigModeVisibilityConverter : IValueConverter
    {
        public ConfigModeVisibilityConverter()
        {
            Collapse = true;
            DefaultAsHidden = true;
        }

        /// <summary>
        /// Whether the view should be collapsed (true) or hidden (false)
        /// </summary>
        public bool Collapse { get; set; }

        /// <summary>
        /// When the view should be visible
        /// </summary>
        public ConfigBase.Mode ShowWhen { get; set; }

        /// <summary>
        /// Whether we should hide by default and show when the mode is reached
        /// </summary>
        public bool DefaultAsHidden { get; set; }

        /// <summary>
        /// If the mode is visible, in which mode we should invert that and hide.
        /// </summary>
        public ConfigBase.Mode HideWhen { get; set; }
#region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ConfigBase.Mode)
            {
                ConfigBase.Mode mode = (ConfigBase.Mode)value;

                // In the default mode only ShowWhen shows the view; when DefaultAsHidden is false,
                // only HideWhen hides it.
                if (DefaultAsHidden)
                {
                    return mode == ShowWhen ?
                                    Visibility.Visible : Hide();
                }
                else
                {                    
                    return mode == HideWhen ?
                                    Hide() : Visibility.Visible;
                }
            }

            // A null or non-mode value is returned as is, not as a Visibility.
            return value;
        }

        Visibility Hide()
        {
            return Collapse ? Visibility.Collapsed : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way binding only.
            throw new NotSupportedException();
        }

        #endregion
    }
}
