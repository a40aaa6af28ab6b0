/*
 * Adapts a host name validator to binding validation, treating a null message from the validator
 * as success and any other string as the error text.
 */
using System.Windows.Controls;

namespace SELLELIN.Tools.ValidationRules
{
    public class HostNameValidationRule : ValidationRule
    {
        private HostNameValidator m_validator;

        public HostNameValidationRule()
        {
            m_validator = new HostNameValidator();
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Non-string values reach the validator as null.
            string result = m_validator.Validate(value as string, cultureInfo);
            if (result == null)
                return new ValidationResult(true, "Validation successful!");
            else
                return new ValidationResult(false, result);
        }
    }
}
