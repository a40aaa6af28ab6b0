/*
 * Converts a device timeout value to an index from 0 to 4 and back for WPF binding. In both
 * directions, any input that matches none of the five pairs falls back to the middle pair (index
 * 2, value 4000).
 */
using System;
using System.Windows.Data;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings {
    public class DeviceTimeoutConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture) {
            // The unboxing cast needs a boxed int; null or any other type throws here rather than
            // reaching the fallback.
            var val = (int) value;
            
            switch (val) {
                case 1000:
                    return 0;
                case 2000:
                    return 1;
                case 4000:
                    return 2;
                case 8000:
                    return 3;
                case 15000:
                    return 4;
            }

            return 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture) {
            var val = (int) value;

            switch (val) {
                case 0:
                    return 1000;
                case 1:
                    return 2000;
                case 2:
                    return 4000;
                case 3:
                    return 8000;
                case 4:
                    return 15000;
            }

            // For example, index 7 or -1 comes back as 4000, the same value as index 2, so a round
            // trip always lands on one of the five listed values.
            return 4000;
        }
    }
}
