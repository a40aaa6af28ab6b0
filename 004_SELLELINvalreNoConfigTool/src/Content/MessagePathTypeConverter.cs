/*
 * Turns MessagePathType values into display labels for one-way WPF bindings. Each named enum value
 * maps to a fixed string. Anything else, including null or a value of another type, becomes an
 * empty string, and converting back always throws.
 */
using SELLELIN.valreNo.EditModel;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public class MessagePathTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test guards the cast, so a null value or one that is not a MessagePathType
            // skips the switch and gets the empty string.
            if (value is MessagePathType)
            {
                switch ((MessagePathType)value)
                {
                    case MessagePathType.SQLInsert:
                        return "DB Insert";
                    case MessagePathType.SQLUpdate:
                        return "DB Update";
                    case MessagePathType.SQLSelect:
                        return "DB Select";
                    case MessagePathType.UniDirectional:
                        return "Uni-Directional";
                    case MessagePathType.BiDirectional:
                        return "Bi-Directional";
                    case MessagePathType.FunctionCall:
                        return "Procedure/Function";
                    case MessagePathType.GetData:
                        return "Get Data";
                }
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws unconditionally, so any binding that writes back from the target through this
            // converter will fail.
            throw new NotImplementedException("Cannot back convert value!");
        }
    }
}
