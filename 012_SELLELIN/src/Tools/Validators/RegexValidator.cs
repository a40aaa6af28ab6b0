using System;
using System.Globalization;
using System.Text.RegularExpressions;
using SELLELIN.Validations;

namespace SELLELIN.Tools.Validators
{
    /// <summary>
    /// Validator that uses a regular expression.
    /// </summary>
    public class RegexValidator : IValidator<string>
    {
        /// <summary>
        /// Creates a new RegexValidator
        /// </summary>
		public RegexValidator()
		{
		}

        /// <summary>
        /// Creates a new RegexValidator
        /// </summary>
        /// <param name="regex">Regular expression to validate against</param>
		public RegexValidator(string regex)
		{
			this.Expression = regex;
		}

        /// <summary>
        /// Regular expression to validate against
        /// </summary>
		public string Expression { get; set; }

        /// <summary>
        /// Options for the regular expression validation
        /// </summary>
        public RegexOptions Options { get; set; }

        /// <summary>
        /// Error message to return
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Indicates that a value is required. (If required is false, empty values are accepted)
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Validates that a string meets its requirements.
        /// </summary>
        /// <param name="value">String to validate</param>
        /// <param name="culture">CultureInfo to use in the validation</param>
        /// <returns>The error message</returns>
        public string Validate(String value, CultureInfo culture)
        {
			// Null or empty input is decided before the expression is used, so a non-required
			// empty value passes whatever the pattern.
			if (String.IsNullOrEmpty(value))
			{
				if (this.Required)
				{
					return ErrorMessage ?? "Value is required";
				}
				else
				{
					return null;
				}
			}
			
			// The Regex is rebuilt on every call from the current Expression and Options.
			Regex r = new Regex(Expression, this.Options);
            // IsMatch succeeds on a match anywhere in value; patterns need ^ and $ to check the
            // whole string.
            bool match = r.IsMatch(value);
			if (!match)
            {
                return ErrorMessage ?? "Value does not match regular expression";
            }

			return null;
        }

        /// <summary>
        /// Validates that a string meets its requirements.
        /// </summary>
        /// <param name="value">String to validate</param>
        /// <param name="msg">The error message</param>
        /// <param name="culture">CultureInfo to use in the validation</param>
        /// <returns>Whether the string validated successfully</returns>
        public bool Validate(String value, out String msg, CultureInfo culture)
        {
			// A null message means the value passed.
			msg = Validate(value, culture);
			return (msg == null);
	    }		

        /// <summary>
        /// Validates whether a string meets a regular expression.
        /// </summary>
        /// <param name="value">String to validate</param>
        /// <param name="regex">Regular expression to validate against</param>
        /// <param name="culture">CultureInfo to use in the validation</param>
        /// <returns>An error message if the validation failed, null otherwise</returns>
        public static string Validate(string value, string regex, CultureInfo culture)
        {
            return Validate(value, regex, culture, RegexOptions.None);
        }

        /// <summary>
        /// Validates whether a string meets a regular expression.
        /// </summary>
        /// <param name="value">Value to validate</param>
        /// <param name="regex">Regular Expression to check against</param>
        /// <param name="culture">CultureInfo to use in the validation</param>
        /// <param name="options">RegexOptions to pass to the regular expression validation.</param>
        /// <returns>An error message if the validation failed, null otherwise</returns>
        public static string Validate(string value, string regex, CultureInfo culture, RegexOptions options)
        {
            // This static form has no Required handling, so empty strings are checked against the
            // pattern and always get the fixed message.
            Regex r = new Regex(regex, options);
            bool match = r.IsMatch(value);
            if (!match)
            {
                return "Value does not match regular expression";
            }
            return null;
        }
    }
}
