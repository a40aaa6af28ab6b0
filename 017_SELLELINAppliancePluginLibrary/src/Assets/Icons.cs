/*
 * Hands out icon elements styled from a resource dictionary that is held in a static field. Each
 * property getter builds a new Image or Rectangle and assigns it a style looked up by key. Because
 * a WPF element can have only one parent, returning a fresh element on each call lets the same
 * icon appear in several places at once. The log and ping icons are Rectangles and the rest are
 * Images, so their styles must target those element types.
 */
namespace SELLELIN.AppliancePluginLibrary.Assets
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Shapes;

    public static class Icons
    {
        /// <summary>
        /// Loaded with the class's static fields; the pack URI expects Assets/Icons.xaml inside the
        /// AppliancePluginLibrary assembly.
        /// </summary>
        static ResourceDictionary _dict = new ResourceDictionary() { Source = new Uri("pack://application:,,,/AppliancePluginLibrary;component/Assets/Icons.xaml") };

        public static object Back { get { return new Image() { Style = (Style)_dict["BackIconStyle"] }; } }
        public static object Forward { get { return new Image() { Style = (Style)_dict["ForwardIconStyle"] }; } }
        public static object Exit { get { return new Image() { Style = (Style)_dict["ExitIconStyle"] }; } }
        public static object LargeConfiguration { get { return new Image() { Style = (Style)_dict["LargeConfigurationIconStyle"] }; } }
        public static object Diagnostics { get { return new Image() { Style = (Style)_dict["DiagnosticsIconStyle"] }; } }
        public static object SmallLog { get { return new Rectangle() { Style = (Style)_dict["SmallLogIconStyle"] }; } }
        public static object LargeLog { get { return new Rectangle() { Style = (Style)_dict["LargeLogIconStyle"] }; } }
        public static object LargePing { get { return new Rectangle() { Style = (Style)_dict["LargePingIconStyle"] }; } }
        public static object SmallPing { get { return new Rectangle() { Style = (Style)_dict["SmallPingIconStyle"] }; } }
        public static object LargeSMTP { get { return new Image() { Style = (Style)_dict["LargeSMTPIconStyle"] }; } }
        public static object SmallSMTP { get { return new Image() { Style = (Style)_dict["SmallSMTPIconStyle"] }; } }
        public static object LargeFTP { get { return new Image() { Style = (Style)_dict["LargeFTPIconStyle"] }; } }
        public static object SmallFTP { get { return new Image() { Style = (Style)_dict["SmallFTPIconStyle"] }; } }
    }
}
