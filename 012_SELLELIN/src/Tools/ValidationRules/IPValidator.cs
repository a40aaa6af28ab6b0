using System;
using System.Globalization;

namespace SELLELIN.Tools.ValidationRules
{
	/// <summary>
	/// Checks a dotted IPv4 address (NetUtility.ValidateIP: four numbers 0-255); the message is
	/// null when the address is valid. Unlike IPValidation it needs no WPF, so view models use it.
	/// </summary>
	public class IPValidator : SELLELIN.Validations.IValidator<string>
	{
		public string Validate(string value, CultureInfo cultureInfo)
		{
			return Validate(value);
		}

		public bool Validate(string value, out string msg, CultureInfo cultureInfo)
		{
			msg = Validate(value, cultureInfo);
			return msg == null;
		}

		public static String Validate(string str)
		{
			if (NetUtility.ValidateIP(str))
				return null;
			return string.Format("'{0}' is not a valid IP address: four numbers from 0 to 255 separated by dots are needed.", str);
		}

		public static bool IsValid(string str)
		{
			return NetUtility.ValidateIP(str);
		}
	}
}
