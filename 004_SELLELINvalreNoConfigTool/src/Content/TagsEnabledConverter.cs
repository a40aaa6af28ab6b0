/*
 * Enables the control and status tag fields only when the bound control method is Controller Tags
 * (TAG). For any other method or value the fields are disabled.
 */
using System.Windows.Data;
using System;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	public class TagsEnabledConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ControlStatus.ControlMethod && (ControlStatus.ControlMethod)value == ControlStatus.ControlMethod.TAG)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// One-way only: an enabled state cannot identify a method, so converting back always
        /// throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Can't convert tags enabled back.");
        }
    }
}
