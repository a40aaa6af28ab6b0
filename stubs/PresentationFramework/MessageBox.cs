// Stand-in for WPF's PresentationFramework (System.Windows.Window and MessageBox), which Mono does
// not have. Only the members that 019's Util (the MQTT asset export) names. A message box here has
// nobody to ask: it writes caption and text to standard error and answers with the default result
// the caller passed, as a box closed with Enter would.
using System;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        None = 0,
        Hand = 16,
        Error = 16,
        Stop = 16,
        Question = 32,
        Exclamation = 48,
        Warning = 48,
        Asterisk = 64,
        Information = 64
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Type of Util's modal dialog field; never shown here.
    /// </summary>
    public class Window
    {
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            Console.Error.WriteLine(caption + ": " + messageBoxText);
            return defaultResult;
        }
    }
}
