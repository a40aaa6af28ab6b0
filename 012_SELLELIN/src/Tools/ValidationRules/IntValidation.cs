/*
 * Parses the bound text as an integer and checks it against optional inclusive lower and upper
 * bounds, optionally accepting empty text. Setting a bound through HighBound or LowBound also
 * switches that bound on. The IsHighBound and IsLowBound flags can turn a check off again while
 * keeping the stored value.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace SELLELIN.Tools.ValidationRules
{
    public class IntValidation : ValidationRule
    {
        /// <summary>
        /// Each bound is enforced only while its flag is true; the default constructor leaves both
        /// off and blank text disallowed.
        /// </summary>
        private bool m_isHigh;
        private int m_high;

        private bool m_isLow;
        private int m_low;

        private bool m_blank;

        public IntValidation( )
        {
        }

        public IntValidation( int low, int high )
        {
            this.LowBound = low;
            this.HighBound = high;
        }

        public IntValidation( int low, int high, bool allowBlank )
        {
            this.LowBound = low;
            this.HighBound = high;
            this.AllowBlank = allowBlank;
        }

        public int HighBound
        {
            get
            {
                return m_high;
            }
            set
            {
                m_isHigh = true;
                m_high = value;
            }
        }

        public bool IsHighBound
        {
            get
            {
                return m_isHigh;
            }
            set
            {
                m_isHigh = value;
            }
        }

        public int LowBound
        {
            get
            {
                return m_low;
            }
            set
            {
                m_isLow = true;
                m_low = value;
            }
        }

        public bool IsLowBound
        {
            get
            {
                return m_isLow;
            }
            set
            {
                m_isLow = value;
            }
        }

        public bool AllowBlank
        {
            get
            {
                return m_blank;
            }
            set
            {
                m_blank = value;
            }
        }

        public override ValidationResult Validate( object value, CultureInfo cultureInfo )
        {
            string str = value.ToString( );

            try
            {
                // Empty text is accepted here only when AllowBlank is set; otherwise it reaches
                // the parse below and is rejected in the catch.
                if ( m_blank && String.IsNullOrEmpty( str ) )
                    return new ValidationResult( true, "Value is empty; blank entries are allowed." );

                else
                {
                    // Parses with the binding's culture as format provider: "abc" throws
                    // FormatException and "99999999999" throws OverflowException, and both become
                    // failed results below. With bounds 1 and 10, "10" passes, "11" gets the
                    // maximum message and "0" the minimum message. The upper bound is tested
                    // first, so if LowBound exceeds HighBound a value above both reports the
                    // maximum.
                    int val = Int32.Parse( str, cultureInfo );

                    // Is valid.
                    if ( m_isHigh && val > m_high )
                        return new ValidationResult( false, string.Format( "Value is greater than the maximum allowed value of {0}.", m_high ) );
                    else if ( m_isLow && val < m_low )
                        return new ValidationResult( false, string.Format( "Value is less than the minimum allowed value of {0}.", m_low ) );
                    else
                        return new ValidationResult( true, "Validation successful." );
                }
            }
            catch ( FormatException fe )
            {
                if (m_blank && String.Empty == str )
                    return new ValidationResult( true, "Value is empty; blank entries are allowed." );

                return new ValidationResult( false, fe.Message );
            }
            catch ( OverflowException oe )
            {
                // A value outside the Int32 range reports the framework's overflow text rather
                // than the bound message.
                return new ValidationResult( false, oe.Message );
            }
        }
    }
}
