/*
 * A pane that closes on its OK button, with three value converters for Windows event fields.
 * WinEventCategoryConv shows "None" for an empty category or the literal "(0)". WinEventUserConv
 * shows "N/A" for an empty user. WinEventDataConv turns raw event data into a hex dump with a
 * printable-character column. The first two convert back by reversing their placeholder, while the
 * hex dump converts one way only.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Interaction logic for WindowsEventControl.xaml
    /// </summary>
    public partial class WindowsEventControl : UserControl, IPaneContent
    {
        public WindowsEventControl()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
                Host.Close();
        }

        #region IPaneContent
        public ViewPane Host { get; set; } = default!;
        #endregion
        /// <summary>
        /// Focusing OK on load lets a keypress act on it without a mouse click.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OK.Focus();
        }
    }

    public class WinEventCategoryConv : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert category (0) without a source name to "None".
            string? str = value as string;
            // Null, non-string and empty values, as well as exactly "(0)", all display as "None".
            return string.IsNullOrEmpty(str) || str == "(0)" ? "None" : str;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert "None" back to category (0).
            return (value as string) == "None" ? "(0)" : value;
        }
    }

    public class WinEventUserConv : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert null user to "N/A".
            string? str = value as string;
            // Non-string values also fall into the "N/A" case, because the cast yields null.
            return string.IsNullOrEmpty(str) ? "N/A" : str;
        }

        public object? ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert "N/A" back to null.
            return (value as string) == "N/A" ? null : value;
        }
    }

    public class WinEventDataConv : IValueConverter
    {
        /// <summary>
        /// Example: bytes 41 00 give the single row "0000:  41 00  A ." with a lowercase four-digit
        /// hex offset, each byte as two hex digits plus a space, then each character preceded by a
        /// space; 10 bytes give rows at offsets 0000 and 0008, the second holding two bytes.
        /// </summary>
        public object? Convert(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            byte[]? bytes = value as byte[];
            if (bytes != null && bytes.Length > 0)// Won't output anything if there is no data to show.
            {
                var enc = System.Text.Encoding.UTF8;

                // limit is the end of the current 8-byte row and the offset printed for the next
                // one; byteIndex carries on across rows.
                int limit = 0;
                int byteIndex = 0;
                var str = new System.Text.StringBuilder();

                while (limit < bytes.Length)
                {
                    str.AppendFormat("{0:x4}:  ", limit);
                    limit += 8; // 8 bytes of binary & ascii data per line.
                    var ascii = new System.Text.StringBuilder();
                    while (byteIndex < limit && byteIndex < bytes.Length)
                    {
                        str.AppendFormat("{0:x2} ", bytes[byteIndex]);

                        // Each byte is decoded on its own, so bytes 0x80 and above become the
                        // replacement character rather than forming multi-byte characters;
                        // anything StringUtility.IsVisible rejects is shown as '.'.
                        char c = enc.GetChars(bytes, byteIndex, 1)[0];
                        ascii.AppendFormat(" {0}", (StringUtility.IsVisible(c) ? c : '.'));

                        ++byteIndex;
                    }
                    str.AppendLine(ascii.ToString());
                }

                return str.ToString();
            }
            // Null, a non-byte-array value or an empty array yields null, so the target shows
            // nothing.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // The dump cannot be turned back into bytes.
            throw new NotSupportedException();
        }
    }
}
