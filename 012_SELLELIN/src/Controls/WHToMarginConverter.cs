/*
 * Turns a width and height into a Thickness whose horizontal and vertical totals are the sizes
 * scaled by Ratio.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SELLELIN.Controls {
  public class WHToMarginConverter : IMultiValueConverter {
    public double Ratio { get; set; }
    public double TopToBottomRatio { get; set; }
    public double LeftToRightRatio { get; set; }

    public WHToMarginConverter() {
      Ratio = 1.0;
      LeftToRightRatio = 1.0;
      TopToBottomRatio = 1.0;
    }

    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (values.Length >= 2 && values[0] is System.IConvertible && values[1] is System.IConvertible) {
        double doubleWidth = System.Convert.ToDouble(values[0]);
        double doubleHeight = System.Convert.ToDouble(values[1]);

        double theZoom = doubleWidth * Ratio;
        double theHZoom = doubleHeight * Ratio;

        // Each total is split by LeftToRightRatio or TopToBottomRatio. For example, width 100,
        // Ratio 1 and LeftToRightRatio 3 gives lTotal 25 and rTotal 75.
        double lTotal = theZoom / (LeftToRightRatio + 1);
        double rTotal = theZoom - lTotal;

        double topTotal = theHZoom / (TopToBottomRatio + 1);
        double bottomTotal = theHZoom - topTotal;
        // Thickness takes left, top, right, bottom, so rTotal becomes the left margin and lTotal
        // the right.
        return new Thickness(rTotal, bottomTotal, lTotal, topTotal);
      }
      return new Thickness(0.0);
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, 
                                object parameter, 
                                CultureInfo culture) {
      object[] retVal = new object[2];

      Thickness tk = (Thickness)value;

      // Each pair of sides sums to the scaled size, so dividing by Ratio recovers the width and
      // height.
      retVal[0] = (tk.Left + tk.Right) / Ratio;
      retVal[1] = (tk.Top + tk.Bottom) / Ratio;

      return retVal;
    }
  }
}
