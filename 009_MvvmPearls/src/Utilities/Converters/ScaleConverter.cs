using System;
using System.Windows;
using System.Windows.Data;

namespace MvvmPearls.Utilities.Converters
{
    /// <summary>
    /// Multiplies on the way to the target and divides on the way back, so both directions use the
    /// same Scale.
    /// </summary>
    [ValueConversionAttribute(typeof(double), typeof(double))]
    public class ScaleConverter : IValueConverter
    {
        double m_scale;
        /// <summary>
        /// Gets or sets the scale any values passed to this converter will be scaled by.
        /// </summary>
        public double Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With Scale 2, the value 5 becomes 10; an unset Scale is 0 and yields 0.
            return System.Convert.ToDouble(value) * m_scale;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A Scale of 0 divides by zero and gives an infinity or NaN rather than throwing.
            return System.Convert.ToDouble(value) / m_scale;
        }
    }
}
