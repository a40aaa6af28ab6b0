using System;
using System.Globalization;
using System.Windows.Data;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Displays the mode of a project based on its status flags.
    /// </summary>
    public class ProjectStateConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// A non-uint value gives Unknown; otherwise the UI-enabled flag alone decides between
        /// Online and Offline.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is uint)
            {
                if (ProjectStatus.GetUIEnabled((uint)value))
                {
                    return ConfigObjMode.Running;
                }
                return ConfigObjMode.Stopped;
            }
            return ConfigObjMode.None;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("One way converter.");
        }

        #endregion Methods
    }

    /// <summary>
    /// Whether a project is enabled in the UI but not allowed to run.
    /// </summary>
    public class ProjectFreezeConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is uint)
            {
                uint status = (uint)value;
                // True only for a project that is UI-enabled but not allowed to run; a non-uint
                // value gives null.
                return ProjectStatus.GetUIEnabled(status) && !ProjectStatus.GetAllowedToRun(status);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("One way converter.");
        }

        #endregion Methods
    }

    /// <summary>
    /// Whether the appliance is frozen based on its configured mode.
    /// </summary>
    public class AppFreezeConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the unset mode (0, no member) gives false; any other value gives true, including null
            // and values of other types.
            if (value is Config.Mode && (Config.Mode)value == default(Config.Mode))
            {
                return false;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("One way converter.");
        }

        #endregion Methods
    }
}
