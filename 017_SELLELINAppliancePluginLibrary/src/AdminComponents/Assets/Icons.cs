namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Assets {
  using System;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Description: This class serves as a way in which to use the Icons.xaml styles in other places within the code.
  /// </summary>
  public static class Icons {
    /// <summary>
    /// Each read creates a new Image, because one WPF element can only have one parent.
    /// </summary>
    public static Object NewIcon {
      get {
        var image = new Image();
        image.Style = (Style)_dict["NewIconStyle"];
        return image;
      }
    }

    /// <summary>
    /// Loaded once per application from the packaged Icons.xaml; a missing key throws when NewIcon
    /// is read.
    /// </summary>
    static ResourceDictionary _dict = new ResourceDictionary() {
        Source = new Uri("pack://application:,,,/AppliancePluginLibrary;component/AdminComponents/Assets/Icons.xaml")
    };
  }
}
