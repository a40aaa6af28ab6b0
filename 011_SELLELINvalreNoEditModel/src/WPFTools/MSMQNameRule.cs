/*
 * WPF validation rule for queue names. It rejects null or non-string input outright and otherwise
 * defers to the static IsNameValid, which other code can also call directly.
 */
using System;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.WPFTools
{
    public class MSMQNameRule : ValidationRule
    {
        public MSMQNameRule()
        {
        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string qName = value as string;
            if (qName != null)
            {
                isValid = MSMQNameRule.IsNameValid(qName, out err);
            }
            else
            {
                err = "A string value is required for this field.";
                isValid = false;
            }

            return new ValidationResult(isValid, err);
        }

        /// <summary>
        /// Fails on null or empty, then scans left to right and reports only the first forbidden
        /// character: "a;b+c" fails with "Invalid character ';'".
        /// </summary>
        public static bool IsNameValid(string name, out string err)
        {
            //
            // Invalid characters are: " , + ;
            //
            if (String.IsNullOrEmpty(name))
            {
                err = "Invalid MSMQ name. The name is blank.";
                return false;
            }
            for (int i = 0; i < name.Length; ++i)
            {
                if (!ValidChar(name[i]))
                {
                    err = "Invalid character '" + name[i] + "' in MSMQ name.";
                    return false;
                }
            }

            err = "MSMQ name is valid";
            return true;
        }

        /// <summary>
        /// Works as a deny-list: only comma, double quote, plus and semicolon are refused, so
        /// spaces and all other characters pass.
        /// </summary>
        private static bool ValidChar(char ch)
        {
            switch (ch)
            {
                case ',':
                case '"':
                case '+':
                case ';':
                    return false;
                default:
                    return true;
            }

        }

    }

} 
