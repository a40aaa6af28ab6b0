/*
 * WPF validation rule that passes string input to Config.IsNameValid and wraps its verdict and
 * message in a ValidationResult; a null or non-string value fails with a fixed message.
 */
using System;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.WPFTools
{
    public class ConfigNameRule : ValidationRule
    {
        public ConfigNameRule()
        {
        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string configName = value as string;

            if (configName != null)
            {
                isValid = Config.IsNameValid(configName, out err);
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
