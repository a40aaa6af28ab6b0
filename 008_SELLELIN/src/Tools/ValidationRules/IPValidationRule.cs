using System.Windows.Controls;
using System.Globalization;
using SELLELIN.Tools;

namespace SELLELIN.Tools.ValidationRules
{
	/// <summary>
	/// IP validation wrapper for framework validation rules. This is used to
    /// validate data bound in WPF controls.
	/// </summary>
	public class IPValidationRule : ValidationRule
	{
        public IPValidationRule()
            : base()
        {
            m_validator = new IPValidator();
        }

		/// <summary>
		/// Redirects to the validator class and returns the ValidationResult object.
		/// </summary>
		public override ValidationResult Validate( object value, CultureInfo cultureInfo )
		{
			// Pass the message to the Validator class, which will pass it back to us.
            string result = m_validator.Validate(value as string, cultureInfo);
            // IPValidator returns null for success; any other string becomes the error text.
            // Non-string values reach it as null through the as cast.
            return result == null ? new ValidationResult(true, "Validation successful!") : new ValidationResult(false, result);
		}

        private IPValidator m_validator;
	}
}
