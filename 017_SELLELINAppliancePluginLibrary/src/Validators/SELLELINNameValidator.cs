/*
 * Checks names against these rules in order: non-null, non-empty, at most MaxNameLength
 * characters, a letter or underscore first, and only letters, digits, underscores or dots in
 * between. The last character must be a letter, digit or dot. The IValidator methods ignore
 * culture and forward to the static overloads. The string form returns null for a valid name and
 * the error text otherwise.
 */
using System;
using System.Globalization;
using SELLELIN.Validations;
using MvvmPearls.Metadata;
using SELLELINLimits = SELLELIN.valreNo.CommBase.SystemLimits;
using System.Linq.Expressions;
using MvvmPearls.Utilities;

namespace SELLELIN.AppliancePluginLibrary.Validators
{
    public class SELLELINNameValidator : IValidator<string>
    {
        public string Validate(string value, CultureInfo culture)
        {
            return Validate(value);
        }

        public bool Validate(string value, out string error, CultureInfo culture)
        {
            return Validate(value, out error);
        }

        public static string Validate(string value)
        {
            string error;
            bool valid = Validate(value, out error);
            return valid ? null : error;
        }

        public static bool Validate(string value, out string error)
        {
            // Null gets its own message here; an empty string reaches IsNameValid and gets the
            // blank-name message.
            if (value == null)
            {
                error = "A string value is required for this field.";
                return false;
            }

            return IsNameValid(value, out error);
        }

        public static bool IsNameValid(string name, out string err)
        {
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid name. The name is blank.";
                return false;
            }

            if (name.Length > SELLELINLimits.Instance.MaxNameLength)
            {
                err = "Invalid name. Names must be " + SELLELINLimits.Instance.MaxNameLength + " characters or less.";
                return false;
            }

            char ch = name[0];
            if (!ValidFirstChar(ch))
            {
                if (char.IsDigit(ch))
                {
                    err = "Digits are not allowed as the first character in a name.";
                }
                else if (ch == '.')
                {
                    err = "'.' is not allowed as the first character in a name.";
                }
                else
                {
                    err = "Invalid character '" + ch + "' in name.";
                }
                return false;
            }

            // Scans only indexes 1 to Length-2, since the ends have their own rules. For a
            // one-character name the loop is skipped and that character must pass both the first
            // and last rules, so "_" fails as a last character.
            for (int i = 1, l = name.Length - 1; i < l; i++)
            {
                if (!ValidChar(name[i]))
                {
                    // A space in the middle gets this specific message; at either end it gets the
                    // generic first- or last-character message.
                    if (name[i] == ' ')
                    {
                        err = "Spaces are not allowed in names.";
                    }
                    else
                    {
                        err = "Invalid character '" + name[i] + "' in name.";
                    }
                    return false;
                }
            }

            ch = name[name.Length - 1];
            if (!ValidLastChar(ch))
            {
                // For example, "ab_" fails here, since an underscore is allowed first and inside
                // but not last.
                err = "The " + ch + " character is not allowed as the last character in a name.";
                return false;
            }

            // Set even on success, though the string-returning Validate discards it and returns
            // null.
            err = "Name is valid";
            return true;
        }

        private static bool ValidFirstChar(char ch)
        {
            return char.IsLetter(ch) || ch == '_';
        }

        static bool ValidChar(char ch)
        {
            return char.IsLetterOrDigit(ch) || ch == '_' || ch == '.';
        }

        static bool ValidLastChar(char ch)
        {
            return char.IsLetterOrDigit(ch) || ch == '.';
        }
    }
}
