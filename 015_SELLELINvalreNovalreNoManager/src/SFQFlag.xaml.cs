/*
 * Supplies the store-and-forward queue flag and the converters that present a queue fill
 * percentage. SFQFlag exposes an SFQThreshold dependency property, which the project control sets
 * to 80 or 100. The converters turn such a percentage into a width scaled to FullWidth, a tooltip
 * sentence and a rounded percent label, and their ConvertBack methods parse those values back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// Draws the flag that shows how full the Store and Forward Queue is
    /// </summary>
    public partial class SFQFlag
    {
        /// <summary>
        /// Default is 0.0. AffectsMeasure makes any change to the threshold re-run layout
        /// measurement.
        /// </summary>
        public static readonly DependencyProperty SFQThresholdProperty =
            DependencyProperty.Register("SFQThreshold", typeof(double), typeof(SFQFlag), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double SFQThreshold
        {
            get { return (double)GetValue(SFQThresholdProperty); }
            set { SetValue(SFQThresholdProperty, value); }
        }

        public SFQFlag()
        {
            InitializeComponent();
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class SFQFlagWidthConverter : IValueConverter
    {
        /// <summary>
        /// Scales a 0-100 percentage to FullWidth: with FullWidth 20, an input of 80 gives 16. Null
        /// input is not IConvertible and returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IConvertible)
            {
                double percent = (double)value;
                // Convert out of 100 to fill the space
                return percent / 100.0 * FullWidth;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IConvertible)
            {
                // Inverse of Convert: with FullWidth 20, an input of 16 gives 80.
                double val = (double)value;
                return val / FullWidth * 100.0;
            }
            return null;
        }

        /// <summary>
        /// Width that 100 percent maps to; while it is left at 0, every converted width is 0.
        /// </summary>
        public double FullWidth
        {
            get;
            set;
        }
    }

    [ValueConversion(typeof(double), typeof(double))]
    public class SFQFlagToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IConvertible)
            {
                double val = (double)value;
                // 100 or more reports full capacity. From 50 up to 100 the message names the
                // value, so 80 gives "greater than 80% full". Anything lower gives a generic
                // filling message.
                if (val >= 100)
                {
                    return "Store & forward queue is filled to capacity!";
                }
                else if (val >= 50)
                {
                    return "Store & forward queue is greater than " + val.ToString() + "% full";
                }
                else
                {
                    return "Store & forward queue is filling up";
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            // Recovers the number before the last '%'. From "greater than 80% full" it walks left
            // over 0 and 8, then parses "80" with the current UI culture.
            int percentPos = s.LastIndexOf('%');
            int pos = percentPos - 1;
            while (pos > 0 && Char.IsDigit(s[pos]))
            {
                pos--;
            }
            pos++;

            return Double.Parse(s.Substring(pos, percentPos - pos), System.Globalization.CultureInfo.CurrentUICulture);
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (double)value;
            // Math.Round defaults to banker's rounding, so 79.6 gives "80%" and 80.5 also gives
            // "80%".
            return String.Format(System.Globalization.CultureInfo.CurrentUICulture, "{0}%", Math.Round(val));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            s = s.Substring(0, s.Length - 1);   // Remove % sign
            // Parses with the same UI culture the label was formatted with, so "80%" gives 80.
            return double.Parse(s, System.Globalization.CultureInfo.CurrentUICulture);
        }
    }
}
