using System;
using System.Globalization;
using System.Windows.Controls;

namespace SELLELIN.Tools.ValidationRules
{
    /// <summary>
    /// Accepts dotted IPv4 text: exactly four parts, each 0 to 255.
    /// </summary>
    public class IPValidation : ValidationRule
    {
        /// <summary>
        /// Validates the input text as an IP address.
        /// </summary>
        /// <param name="value">Any Object of the Textbox</param>
        /// <param name="cultureInfo">Internal Parameter</param>
        /// <returns>The validation result and its message.</returns>
        public override ValidationResult Validate( object value, CultureInfo cultureInfo )
        {
            string output;
            return new ValidationResult( Validate( value.ToString( ), out output ), output );
        }

        public static bool Validate( string ip )
        {
            string output;
            return Validate( ip, out output );
        }

        /// <summary>
        /// Validates a string to use as an IP.
        /// </summary>
        /// <param name="ip">The string to parse.</param>
        /// <param name="message">Output message.</param>
        /// <returns>True for valid; false for invalid.</returns>
        public static bool Validate( string ip, out string message )
        {
            try
            {
                // Null input gives null parts and is rejected as the wrong part count.
                var parts = ip?.Split( new[] { '.' } );

                if ( parts == null || parts.Length != 4 )
                {
                    message = "Incorrect number of IP parts.";
                    return false;
                }

                for ( int p = 0; p < parts.Length; ++p )
                {
                    int val = Int32.Parse( parts[p], CultureInfo.InvariantCulture );
                    if ( val < 0 || val > 255 )
                    {
                        message = string.Format( "Value {0} is out of range.", p + 1);
                        return false;
                    }
                }

                message = "Validation successful.";
                return true;
            }
            catch ( NullReferenceException nr )
            {
                message = nr.Message;
                return false;
            }
            catch ( FormatException fe )
            {
                message = fe.Message;
                return false;
            }
            catch ( OverflowException oe )
            {
                message = oe.Message;
                return false;
            }
        }
    }
}
