/*
 * Multiplies a bound number by Scale on the way to the target and divides by it on the way back,
 * so a round trip returns the original value.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SELLELIN.Tools.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class ScaleConverter : IValueConverter
    {
        private double m_scale;
        public double Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Convert.ToDouble(value) * m_scale;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Scale defaults to 0, which makes this return infinity or NaN.
            return System.Convert.ToDouble(value) / m_scale;
        }
    }
}
