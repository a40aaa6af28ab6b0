using System;
using System.Globalization;
using System.Windows.Controls;

namespace SELLELIN.Tools.ValidationRules
{
    /// <summary>
    /// A validation rule determining whether an input string is an int
    /// and within a certain range.
    /// </summary>
    public class IntValidationRule : ValidationRule
    {
        /// <summary>
        /// The validator used to check the input string.
        /// </summary>
        private IntValidator m_validator;

        /// <summary>
        /// Constructor with no range (i.e., any integer value, positive or negative,
        /// between approximately -2 billion and 2 billion).
        /// </summary>
        public IntValidationRule()
        {
            // The parameterless constructor lets the rule be declared in XAML, with its bounds set
            // through the properties below.
            m_validator = new IntValidator();
        }

        /// <summary>
        /// Constructor with a range and assuming blanks aren't allowed.
        /// </summary>
        /// <param name="low">The low end of the acceptable range.</param>
        /// <param name="high">The upper end of the acceptable range.</param>
        public IntValidationRule(int low, int high)
        {
            m_validator = new IntValidator(low, high);
        }

        /// <summary>
        /// Constructor with a range and whether to allow blanks.
        /// </summary>
        /// <param name="low">The low end of the acceptable range.</param>
        /// <param name="high">The upper end of the acceptable range.</param>
        /// <param name="blanks">True if blank text should count as valid.</param>
        public IntValidationRule(int low, int high, bool blanks)
        {
            m_validator = new IntValidator(low, high, blanks);
        }

        /// <summary>
        /// Gets or sets the lower bound for valid input.
        /// </summary>
        public int LowBound
        {
            // Every property forwards to the wrapped validator. The rule keeps no state of its
            // own, so a change applies from the next Validate call.
            get { return m_validator.LowBound; }
            set { m_validator.LowBound = value; }
        }

        /// <summary>
        /// Gets or sets the upper bound for valid input.
        /// </summary>
        public int HighBound
        {
            get { return m_validator.HighBound; }
            set { m_validator.HighBound = value; }
        }

        /// <summary>
        /// Whether blanks are valid input.
        /// </summary>
        public bool AllowBlank
        {
            get { return m_validator.AllowBlank; }
            set { m_validator.AllowBlank = value; }
        }

        /// <summary>
        /// Whether the low bound is included in the range of valid input.
        /// </summary>
        public bool IsLowBound
        {
            get { return m_validator.IsLowBound; }
            set { m_validator.IsLowBound = value; }
        }

        /// <summary>
        /// Whether the high bound is included in the range of valid input.
        /// </summary>
        public bool IsHighBound
        {
            get { return m_validator.IsHighBound; }
            set { m_validator.IsHighBound = value; }
        }

        /// <summary>
        /// Overridden from the base ValidationRule class:  indicates whether the
        /// string object given represents an int in the required bounds.
        /// </summary>
        /// <param name="value">Must be a valid string object.</param>
        /// <param name="cultureInfo">Passed on to the validator.</param>
        /// <returns>A ValidationResult indicating whether the object is valid.</returns>
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            // A value that is not a string reaches the validator as null. A null result from the
            // validator means valid; any other result is the error text shown to the user.
            String result = m_validator.Validate(value as String, cultureInfo);
            if (result == null)
                return new ValidationResult(true, "Validation successful!");
            else
                return new ValidationResult(false, result);
        }
    }
}
