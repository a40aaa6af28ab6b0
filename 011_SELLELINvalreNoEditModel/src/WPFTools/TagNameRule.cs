/*
 * WPF validation rule that checks string input with Config.IsTagNameValid and returns its verdict
 * and message. A null or non-string value fails with a fixed message, while an empty string is
 * left to IsTagNameValid.
 */
using System;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.WPFTools
{
    public class TagNameRule : ValidationRule
    {
        public TagNameRule()
        {
        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string tagName = value as string;

            if (tagName != null)
            {
                isValid = Config.IsTagNameValid(tagName, out err);
            }
            else
            {
                err = "A string value is required for this field.";
                isValid = false;
            }

            return new ValidationResult(isValid, err);
        }
    }
}
