/*
 * View model for a host name text box. HostText is checked through a ValidationBehavior with the
 * relaxed host rule, so IDataErrorInfo lookups for HostText and Error report bad characters or a
 * blank name.
 */
using SELLELIN.Tools.ValidationRules;
using System;
using System.Windows.Controls;

namespace SELLELIN.Tools.ViewModels
{
    /// <summary>
    /// ViewModel for a host name text box. Validate host name.
    /// </summary>
    public class HostBoxViewModel : ViewModelBase
    {
        private string _hostText = string.Empty;

        public HostBoxViewModel( )
        {
            ValidationBehavior = new ValidationBehavior( this );
            ValidationBehavior.RegisterValidation( nameof( HostText ), this.ValidateHost );
        }

        public String
            HostText
        {
            get
            {
                return this._hostText;
            }
            set
            {
                // An equal value returns early, so no PropertyChanged is raised.
                if ( value == this.HostText )
                {
                    return;
                }
                this._hostText = value;
                this.OnPropertyChanged( nameof( HostText ) );
            }
        }

        /// <summary>
        /// Returns null when the text is valid, otherwise the rule's message; the starting empty
        /// text yields "Host Name cannot be blank."
        /// </summary>
        private string ValidateHost( ViewModelBase vm )
        {
            ValidationResult result = RelaxedHostNameValidation.Validate( HostText );

            if ( !result.IsValid )
                return result.ErrorContent.ToString( );

            return null;
        }
    }
}
