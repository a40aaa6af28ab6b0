/*
 * Checks a configuration object name and returns null when it is valid, or a message for the first
 * rule it breaks. The rules are tested in this order: null, empty, length against MaxNameLength,
 * first character, middle characters, last character. The CultureInfo overloads only add a
 * separate null message and a bool form, and they ignore the culture.
 */
using System;
using SELLELIN.Validations;
using System.Globalization;

namespace SELLELIN.Tools.ValidationRules
{
	public class ConfigObjectNameValidator : SELLELIN.Validations.IValidator<string>
	{
        #region IValidator<string> Members

        /// <summary>
        /// Starts at 0, so until it is set every non-empty name fails the length check.
        /// </summary>
        public int MaxNameLength { get; set; }

        public string Validate(string value, CultureInfo cultureInfo) {
            if (value == null) {
                return "Object Name cannot be null.";
            } else {
                return Validate(value);
            }
        }

        #endregion

        public bool Validate(string value, out string msg, CultureInfo cultureInfo) {
            msg = Validate(value, cultureInfo);
            return msg == null;
        }

		private static bool ValidFirstChar(char ch)
		{
			if (char.IsLetter(ch) || ch == '_')
			{
				return true;
			}
			return false;
		}

		private static bool ValidChar(char ch)
		{
			if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '.')
			{
				return true;
			}
			return false;
		}

		private static bool ValidLastChar(char ch)
		{
			if (char.IsLetterOrDigit(ch) || ch == '.')
			{
				return true;
			}
			return false;
		}

		public string Validate(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return "Object Name cannot be blank.";
			}
			else if (str.Length > MaxNameLength)
			{
				return "Invalid name. Names must be " + MaxNameLength + " characters or less.";
			}

			char ch = str[0];
			if (!ValidFirstChar(ch))
			{
				if (char.IsDigit(ch))
				{
					return "Digits are not allowed as the first character in a name.";
				}
				if (ch == '.')
				{
					return "'.' is not allowed as the first character in a name.";
				}
				return "Invalid character '" + ch + "' in name.";
			}

			// Covers indexes 1 to Length-2, so for "a.b" only '.' is checked here. A one-character
			// name skips the loop and is checked as both first and last character.
			int length = str.Length - 1;
			for (int i = 1; i < length; i++)
			{
				if (!ValidChar(str[i]))
				{
					if (str[i] == ' ') { return "Spaces are not allowed in names."; }
					else { return "Invalid character '" + str[i] + "' in name."; }
				}
			}

			ch = str[str.Length - 1];
			if (!ValidLastChar(ch))
			{
					return "The " + ch + " character is not allowed as the last character in a name.";
			}

			return null;
		}
	}
}
