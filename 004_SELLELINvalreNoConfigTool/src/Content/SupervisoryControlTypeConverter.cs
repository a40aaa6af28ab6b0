/*
 * Maps supervisory control methods to the display names used in the settings pane's method combo
 * box, and maps those names back to methods. The strings here must match the combo box item text
 * exactly, because the combo box and the bound method are kept in step only through this
 * converter.
 */
using System.Windows.Data;
using System;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	public class SupervisoryControlTypeConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a ControlMethod, and any enum member without a case, falls
            // through to the empty string, which matches no combo box item.
            if (value is ControlStatus.ControlMethod)
            {
                switch((ControlStatus.ControlMethod)value)
                {
                    case ControlStatus.ControlMethod.CLXBP:
                        return "Backplane";
                    case ControlStatus.ControlMethod.CLXEIP:
                        return "EtherNet/IP";
                    case ControlStatus.ControlMethod.TAG:
                        return "Controller Tags";
                    case ControlStatus.ControlMethod.NONE:
                        return "None";
                    default:
                        break;
                }
            }
            return "";
        }

        /// <summary>
        /// String matching is exact and case-sensitive: "EtherNet/IP" gives CLXEIP, but
        /// "Ethernet/IP", null or any non-string value gives NONE. An unknown choice therefore
        /// becomes no supervisory control rather than an error.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = value as string;
            if (str != null)
            {
                switch (str)
                {
                    case "Backplane":
                        return ControlStatus.ControlMethod.CLXBP;
                    case "EtherNet/IP":
                        return ControlStatus.ControlMethod.CLXEIP;
                    case "Controller Tags":
                        return ControlStatus.ControlMethod.TAG;
                    case "None":
                        return ControlStatus.ControlMethod.NONE;
                    default:
                        break;
                }
            }
            return ControlStatus.ControlMethod.NONE;
        }
    }
}
