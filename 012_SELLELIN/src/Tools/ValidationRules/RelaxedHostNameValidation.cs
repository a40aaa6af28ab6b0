/*
 * Host-name rule that also accepts periods, so dotted names such as "host.domain" pass. Its own
 * Instance and static Validate hide the base ones so that the relaxed set is used.
 */
using System.Windows.Controls;

namespace SELLELIN.Tools.ValidationRules
{
    public class RelaxedHostNameValidation : HostNameValidation
    {
        public new static RelaxedHostNameValidation Instance = new RelaxedHostNameValidation();

        public RelaxedHostNameValidation()
        {
            _validChars.Add( '.' );
            ErrorAddendum = "Only alphanumeric characters and periods are allowed.";
        }

        public static new ValidationResult Validate( string str )
        {
            return Instance.DoValidation( str );
        }
    }
}
