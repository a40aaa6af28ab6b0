/*
 * Checks that a host name is non-empty and made only of characters in a per-instance allowed set,
 * and builds a readable error that lists each offending character. Both the WPF binding entry
 * point and the static helper lead into DoValidation. The static helper runs it on the shared
 * Instance. Subclasses change the rule by editing _validChars and ErrorAddendum in their
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace SELLELIN.Tools.ValidationRules
{
    public class HostNameValidation : ValidationRule
    {
        /// <summary>
        /// Shared instance used by the static Validate; a subclass declares its own so its static
        /// call runs with that subclass's character set.
        /// </summary>
        public static HostNameValidation Instance = new HostNameValidation( );

        public override ValidationResult Validate( object value, CultureInfo cultureInfo )
        {
            // A null binding value is rejected here before ToString is called, whereas
            // DoValidation treats a null string as valid.
            if (value == null)
            {
                return new ValidationResult(false, "Host Name cannot be blank.");
            }
            return DoValidation( value.ToString() );
        }

        public static ValidationResult Validate(string str)
        {
            return Instance.DoValidation( str );
        }

        protected ValidationResult DoValidation(String str)
        {
            if (str == null)
                return ValidationResult.ValidResult;

            string message = "Validation Successful";
            bool valid = true;
            // Holds the distinct input characters minus the allowed ones, so anything left over is
            // invalid; for "my-host_1" this leaves '-' and '_'.
            HashSet<char> hosts = new HashSet<char>(str);
            hosts.ExceptWith(_validChars);

            // Only the empty string can reach this as blank, since null has already returned
            // above.
            if ( String.IsNullOrEmpty( str ) )
            {
                valid = false;
                message = "Host Name cannot be blank.";
            }
            else if ( hosts.Count > 0 )
            {
                valid = false;

                // See how many invalid characters there are.
                StringBuilder builder = new StringBuilder( "Host Name contains invalid characters. The name cannot contain the " );

                char lastChar = ' ';
                int lastPos = -1;
                int numberOfCharsFound = 0;

                foreach (char id in hosts)
                {
                    int pos = str.IndexOf( id );
                    if ( pos != -1 )
                    {
                        // Increase the number of characters found. This is used to determine whether the
                        // error message needs to be singular or plural.
                        ++numberOfCharsFound;

                        builder.Append( string.Format( "'{0}', ", id ) );
                        lastChar = id;

                        if ( pos > lastPos )
                            lastPos = pos;
                    }
                }

                if ( numberOfCharsFound == 1 )
                {
                    // Remove comma and space.
                    builder.Remove( builder.Length - 2, 2 );
                    // With one invalid character such as '-', the text reads "...cannot contain
                    // the '-' character."
                    builder.Append( " character." );
                }
                else
                {
                    // Remove the last character with its comma and space, and the preceding comma and space.
                    builder.Remove( builder.Length - 7, 7 );
                    // Each listed character adds five characters "'x', ", so cutting seven drops
                    // the last entry and the comma before it; with '-' then '_' the text ends
                    // "...the '-'" and becomes "...the '-' or '_' characters."
                    builder.Append( string.Format( " or '{0}' characters.", lastChar) );
                }

                // Add in addendun for the name of acceptable characters.
                builder.Append( "  " ).Append( ErrorAddendum );

                message = builder.ToString( );
            }

            return new ValidationResult( valid, message );
        }

        /// <summary>
        /// The set is per instance, so a subclass constructor can add characters without changing
        /// the set used by HostNameValidation.Instance.
        /// </summary>
        protected HashSet<char> _validChars = new HashSet<char>("1234567890qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM");
        protected string ErrorAddendum = "Only alphanumeric characters are allowed.";
    }
}
