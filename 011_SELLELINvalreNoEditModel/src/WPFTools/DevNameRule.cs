/*
 * WPF validation rule for a name that may be left blank. Null, empty or non-string values are
 * accepted with the text "Success", and anything else is checked by Config.IsNameValid.
 */
using System;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.EditModel.WPFTools
{
    public class DevNameRule : ValidationRule
    {
        public DevNameRule()
        {
        }

        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            string err;
            bool isValid;

            string devName = value as string;

            if (!String.IsNullOrEmpty(devName))
            {
                isValid = Config.IsNameValid(devName, out err);
            }
            else
            {
                err = "Success";
                isValid = true;
            }

            return new ValidationResult(isValid, err);
        }
    }
}
