using System;
using System.Windows.Data;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// This object converts from a DeviceTimeout value to an int for among choices when the user is
    /// choosing among "1s", "2s", "4s" and "8s".
    /// </summary>
    public class DeviceTimeoutConverter : IValueConverter
    {
        /// <summary>
        /// Maps a timeout in milliseconds to a choice index: 1000 to 0, 2000 to 1, 4000 to 2, 8000
        /// to 3. Any other timeout shows as the 4s choice.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int timeout = (int)value;

            switch (timeout)
            {
                case 1000:
                    return 0;
                case 2000:
                    return 1;
                case 8000:
                    return 3;
                case 4000:
                default:
                    return 2;
            }
        }
        /// <summary>
        /// Reverse of Convert. An index outside 0 to 3 becomes 4000, so the round trip of an
        /// unknown timeout settles on 4 seconds.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int index = (int)value;

            switch (index)
            {
                case 0:
                    return 1000;
                case 1:
                    return 2000;
                case 3:
                    return 8000;
                case 2:
                default:
                    return 4000;
            }
        }
    }

    /// <summary>
    /// The object converts back and forth between the selection strings for the menu of timesync frequency choices
    /// and the MSec integers for the corresponding time sync values.
    /// </summary>
    public class TimeSyncFreqConverter : IValueConverter
    {

        /// <summary>
        /// Maps a delay in milliseconds to a menu string, for example 28800000 (8 x 3600000) to
        /// "Every 8 Hours". Any unlisted delay shows as "Never".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int timeDelay = (int)value;

            switch (timeDelay)
            {
                case 0:
                    return "Never";

                case 3600000:
                    return "Hourly";

                case 28800000:
                    return "Every 8 Hours";

                case 43200000:
                    return "Every 12 Hours";

                case 86400000:
                    return "Daily";

            }
            return "Never";
        }
        /// <summary>
        /// Strings must match Convert's output exactly; an unknown string becomes 0, the same value
        /// as "Never".
        /// </summary>
        public object ConvertBack(Object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string timeString = (string)value;

            switch (timeString)
            {
                case "Never":
                    return 0;

                case "Hourly":
                    return 3600000;

                case "Every 8 Hours":
                    return 28800000;

                case "Every 12 Hours":
                    return 43200000;

                case "Daily":
                    return 86400000;

            }
            return 0;
        }
    }
}
