/*
 * Builds WPF icon elements styled from a shared resource dictionary loaded from the application's
 * Icons.xaml. Each getter creates a new element and applies a named style, so every read yields a
 * separate element that can be placed on its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SELLELIN.ApplianceManager.Assets
{
    /// <summary>
    /// Defines icons with gradients that can be used in place.
    /// </summary>
    public static class Icons
    {

        /// <summary>
        /// Read once, when the class is first used, and shared by every getter.
        /// </summary>
        private static ResourceDictionary _dict =
            new ResourceDictionary() { Source = new Uri("pack://application:,,,/ApplianceManager;component/Assets/Icons.xaml") };

        public static object HomeIcon
        {
            get
            {
                Image img = new Image();
                img.Style = (Style)_dict["HomeIconStyle"];
                return img;
            }
        }

        public static object ApplianceIcon
        {
            get
            {
                Rectangle rect = new Rectangle();
                rect.Style = (Style)_dict["ApplianceIconStyle"];
                return rect;
            }
        }

        public static object Exit
        {
            get
            {
                Image img = new Image();
                img.Style = (Style)_dict["ExitIconStyle"];

                return img;
            }
        }
    }
}
