/*
 * A one-way converter that shows an element when a bound number passes a comparison against Value.
 * With the defaults (GreaterThan, Value 0, Collapse true), a count of 3 gives Visible and a count
 * of 0 gives Collapsed.
 */
namespace MvvmPearls.Utilities.Converters {

  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;

  [ValueConversion(typeof(int), typeof(Visibility))]
  public class IntToVisibilityConverter : IValueConverter {

    public IntegerComparison Comparison {
      get;
      set;
    }

    /// <summary>
    /// True to collapse the element when false; false to change
    /// it to the hidden state. False will still trigger layout.
    /// </summary>
    public bool Collapse {
      get;
      set;
    }

    public int Value {
      get;
      set;
    }

    public IntToVisibilityConverter() {
      Comparison = IntegerComparison.GreaterThan;
      Value = 0;
      Collapse = true;
    }

    public object Convert(object value, Type targetType,
      object parameter, CultureInfo culture) {
      // Input that is not IConvertible, including null, returns UnsetValue so the binding uses its
      // fallback. Convertible input that cannot become an int throws from Convert.ToInt32.
      if (value is IConvertible) {
        int intVal = System.Convert.ToInt32(value);
        bool showElement = Compare(intVal);

        return GetVisibility(showElement);
      }

      return DependencyProperty.UnsetValue;
    }

    public bool Compare(int value) {
      switch (Comparison) {
        case IntegerComparison.GreaterThan:
          return value > Value;

        case IntegerComparison.GreaterThanOrEqualTo:
          return value >= Value;

        case IntegerComparison.EqualTo:
          return value == Value;

        case IntegerComparison.LessThanOrEqualTo:
          return value <= Value;

        case IntegerComparison.LessThan:
          return value < Value;

        // An unrecognised Comparison value never shows the element.
        default:
          return false;
      }
    }

    private Visibility GetVisibility(bool show) {
      if (show) {
        return Visibility.Visible;
      }
      else if (!Collapse) {
        // Hidden keeps the element's layout space, while Collapsed removes it.
        return Visibility.Hidden;
      }
      else {
        return Visibility.Collapsed;
      }
    }

    public object ConvertBack(object value, Type targetType,
      object parameter, CultureInfo culture) {
      throw new NotSupportedException("Only one-way conversions are supported.");
    }

  }

}
