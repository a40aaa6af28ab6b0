/*
 * WPF validation rule that fails null or non-string input with a fixed message and otherwise
 * defers to the static IsNameValid.
 */
using System;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.WPFTools
{
    public class WMQNameRule : ValidationRule
    {
        public WMQNameRule()
        {
        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string qName = value as string;
            if (qName != null)
            {
                isValid = WMQNameRule.IsNameValid(qName, out err);
            }
            else
            {
                err = "A string value is required for this field.";
                isValid = false;
            }

            return new ValidationResult(isValid, err);
        }

        /// <summary>
        /// Fails on empty, then stops at the first disallowed character. A space gets its own
        /// message: "Q 1" fails on the space and "Q-1" fails on '-'.
        /// </summary>
        public static bool IsNameValid(string name, out string err)
        {
            //
            // Valid characters are: A-Z a-z 0-9 "_" "." "/" "%"
            //
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid WMQ name. The name is blank.";
                return false;
            }
            for (int i = 0; i < name.Length; ++i)
            {
                if (!ValidChar(name[i]))
                {
                    if (name[i] == ' ')
                    {
                        err = "Spaces are not allowed in WMQ names.";
                    }
                    else
                    {
                        err = "Invalid character '" + name[i] + "' in WMQ name.";
                    }
                    return false;
                }
            }

            err = "WMQ name is valid";
            return true;
        }

        private static bool ValidChar(char ch)
        {
            // Char.IsLetterOrDigit accepts Unicode letters and digits, so non-ASCII letters such
            // as 'é' also pass. Unlike in MqttNameRule, '-' is not allowed here.
            return Char.IsLetterOrDigit(ch) || ch == '_' || ch == '.' || ch == '/' || ch == '%';
        }

    }
}
