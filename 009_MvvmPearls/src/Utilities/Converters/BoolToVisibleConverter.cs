namespace MvvmPearls.Utilities.Converters {

  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;

  [ValueConversion(typeof(bool), typeof(Visibility))]
  public class BoolToVisibleConverter : IValueConverter {

    public BoolToVisibleConverter() {
      ShowWhenTrue = true;
      Collapse = true;
    }

    /// <summary>
    /// True to show the element when the value is true; false to show
    /// the element when the value is false.
    /// </summary>
    /// <remarks>
    /// You can get this behavior by binding to a boolean-style element
    /// and then inserting a BooleanToVisibilityConverter into the binding
    /// pipeline. However, scripting the view to do so is not very pleasant,
    /// so we've provided this property.
    /// </remarks>
    public bool ShowWhenTrue {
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

    public object Convert(object value, Type targetType,
      object parameter, CultureInfo culture) {
      // A null or non-bool value throws when it is unboxed. Example: when ShowWhenTrue is false, a
      // value of false shows the element.
      if (ShowWhenTrue == (bool)value) {
        return Visibility.Visible;
      }
      else {
        return Collapse ? Visibility.Collapsed : Visibility.Hidden;
      }
    }

    public object ConvertBack(object value, Type targetType,
      object parameter, CultureInfo culture) {
      // Hidden and Collapsed both map back to the value that hides the element.
      if ((Visibility)value == Visibility.Visible) {
        return ShowWhenTrue;
      }
      else {
        return !ShowWhenTrue;
      }
    }

  }
}
