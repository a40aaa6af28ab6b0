/*
 * Rejects host names that are empty or contain any of a fixed set of characters. Returns null when
 * none is found, or the message for the first forbidden character in check order. Only these
 * characters are tested, not length or dots, so "a..b" passes. For "a b*" the space message is
 * returned because spaces are checked first.
 */
using System;
using SELLELIN.Validations;
using System.Globalization;

namespace SELLELIN.Tools.ValidationRules
{
	public class HostNameValidator : SELLELIN.Validations.IValidator<string>
	{
        #region IValidator<string> Members


        // the part of the code that belongs to IValidator is found in the interface members,
        // and the part that does not is kept in the static Validate below
        public string Validate(string value, CultureInfo cultureInfo) {
            // Separates null, reported here, from the empty string, which the static method
            // reports as blank.
            if (value == null) {
                return "Host Name cannot be null.";
            } else {
                return Validate(value);
            }
        }

        #endregion

		/// <summary>
		/// True exactly when the message is null.
		/// </summary>
		public bool Validate(string value, out string msg, CultureInfo cultureInfo) {
			msg = Validate(value, cultureInfo);
			return msg == null;
		}

		/// <summary>
		/// Static, so it can be called without an instance. Each IndexOf scans the whole string,
		/// one scan per forbidden character.
		/// </summary>
		public static String Validate(string str)
		{
			if (String.IsNullOrEmpty(str))
			{
				return "Host Name cannot be blank.";
			}

			int index = str.IndexOf(' ');
			if (index != -1)
			{
				return "Host Name cannot contain spaces.";
			}

			index = str.IndexOf('\\');
			if (index != -1)
			{
				return "Host Name cannot contain the '\\' character.";
			}

			index = str.IndexOf('*');
			if (index != -1)
			{
				return "Host Name cannot contain the '*' character.";
			}

			index = str.IndexOf('+');
			if (index != -1)
			{
				return "Host Name cannot contain the '+' character.";
			}

			index = str.IndexOf('=');
			if (index != -1)
			{
				return "Host Name cannot contain the '=' character.";
			}

			index = str.IndexOf('|');
			if (index != -1)
			{
				return "Host Name cannot contain the '|' character.";
			}

			index = str.IndexOf(':');
			if (index != -1)
			{
				return "Host Name cannot contain the ':' character.";
			}

			index = str.IndexOf(';');
			if (index != -1)
			{
				return "Host Name cannot contain the ';' character.";
			}

			index = str.IndexOf('"');
			if (index != -1)
			{
				return "Host Name cannot contain the '\"' character.";
			}

			index = str.IndexOf('?');
			if (index != -1)
			{
				return "Host Name cannot contain the '?' character.";
			}

			index = str.IndexOf('<');
			if (index != -1)
			{
				return "Host Name cannot contain the '<' character.";
			}

			index = str.IndexOf('>');
			if (index != -1)
			{
				return "Host Name cannot contain the '>' character.";
			}

			index = str.IndexOf(',');
			if (index != -1)
			{
				return "Host Name cannot contain the ',' character.";
			}

			index = str.IndexOf('!');
			if (index != -1)
			{
				return "Host Name cannot contain the '!' character.";
			}

			index = str.IndexOf('&');
			if (index != -1)
			{
				return "Host Name cannot contain the '&' character.";
			}

			// Reached only when none of the checks above found its character.
			return null;
		}
	}
}
