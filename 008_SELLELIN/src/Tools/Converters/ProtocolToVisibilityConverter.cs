using System;
using System.Windows.Data;
using System.Net.Sockets;
using System.Windows;
using System.Globalization;

namespace SELLELIN.Tools.Converters
{
    /// <summary>
    /// This class converts a value of an enumerated protocol type to a Visibility.
    /// </summary>
    public class ProtocolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Creates a new <see cref="ProtocolToVisibilityConverter"/> instance.
        /// </summary>
        public ProtocolToVisibilityConverter() { Collapse = true; }

        /// <summary>
        /// Gets/sets whether Collapsed will be used instead of Hidden if the protocol is not supported.
        /// </summary>
        /// <value>True</value>
        public bool Collapse { get; set; }
        
        /// <summary>
        /// This method converts the given ProtocolType to a Visibility. 
        /// </summary>
        /// <param name="value">A &lt; ProtocolType &gt; value.</param>
        /// <param name="targetType">Visibility</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>If the ProtocolType is Udp, Visibility.Visible is returned; otherwise, Collapsed or 
        /// Hidden will be returned depending on the state of Collapse.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an unboxed ProtocolType is accepted; null or any other type throws.
            if( value is ProtocolType )
            {
                ProtocolType type = (ProtocolType)value;
                // Only Udp is shown; every other protocol, including Tcp, gets the hidden state.
                if( type == ProtocolType.Udp )
                    return Visibility.Visible;
                return Collapse ? Visibility.Collapsed : Visibility.Hidden;
            }
            throw new ArgumentException("Value is not a ProtocolType.");
        }

        /// <summary>
        /// The exception is returned rather than thrown, so a two-way binding receives the
        /// exception object as its value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new NotSupportedException("Can't convert back.");
        }
    }
}
