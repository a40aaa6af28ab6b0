/*
 * A one-way converter that cuts text down to its first few lines and then to at most MaxChars
 * characters, for display.
 */
namespace MvvmPearls.Utilities.Converters {

  using System;
  using System.Globalization;
  using System.IO;
  using System.Text;
  using System.Windows.Data;

  [ValueConversion(typeof(string), typeof(string), ParameterType = typeof(int))]
  public class LineLimiterConverter : IValueConverter {

    public int NumLines {
      get;
      set;
    }

    public int MaxChars {
      get;
      set;
    }

    public LineLimiterConverter() {
      NumLines = 1;
      MaxChars = 5000;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      StringBuilder sb = new StringBuilder();
      int lines;
      // A convertible parameter overrides NumLines. For example, a parameter of 3 keeps three
      // lines even though NumLines is 1.
      if (parameter is IConvertible) {
        lines = System.Convert.ToInt32(parameter);
      }
      else {
        lines = NumLines;
      }
      StringReader reader = new StringReader(value == null ? string.Empty : value.ToString());
      int lineCount = 0;
      // A count of zero or less reads nothing and returns an empty string. The last kept line gets
      // no trailing newline, so "a\nb\nc" with 2 lines becomes "a", a newline, then "b".
      if (lines > 0) {
        string line = reader.ReadLine();
        while (line != null) {
          lineCount++;
          if (lineCount < lines) {
            sb.AppendLine(line);
          }
          else {
            sb.Append(line);
            break;
          }
          line = reader.ReadLine();
        }
      }
      // The cap is applied after line limiting, so even one long line is cut to MaxChars
      // characters.
      if (sb.Length > MaxChars) {
        sb.Length = MaxChars;
      }
      return sb.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotSupportedException("Can't convert back; data lost in original conversion.");
    }

  }

}
