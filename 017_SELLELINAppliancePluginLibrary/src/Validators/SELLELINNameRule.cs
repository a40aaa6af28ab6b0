using System.Windows.Controls;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.Validators
{
    /// <summary>
    /// Checks that the name is an SELLELIN valid name, also checking
    /// for any characters to be valid depending on the rule set.
    /// </summary>
    public class SELLELINNameRule : ValidationRule
    {
        private SELLELINNameValidator m_validator = new SELLELINNameValidator();
       /// <summary>
        /// Entry point for the validation of the data member bound to this <see cref="T:System.Windows.Controls.ValidationRule"/>.
        /// </summary>
        /// <param name="value">The binding's value to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult"/> object.
        /// </returns>
        public override ValidationResult Validate(
          object value, System.Globalization.CultureInfo cultureInfo)
        {
            // A null reason means the name passed; any other string is the message shown to the
            // user. Values that are not strings reach the validator as null.
            string reason = m_validator.Validate(value as string, cultureInfo);
            if (reason != null)
            {
                // A failed result keeps the binding from pushing the value to its source.
                return new ValidationResult(false, reason);
            }

            return new ValidationResult(true, null);
        }
    }
}
