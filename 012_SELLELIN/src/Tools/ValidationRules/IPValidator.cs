using System;
using System.Globalization;

namespace SELLELIN.Tools.ValidationRules
{
	/// <summary>
	/// Checks a dotted IPv4 address with the rules of IPValidation; the message is null when the
	/// address is valid.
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
			string message;
			return IPValidation.Validate(str, out message) ? null : message;
		}

		public static bool IsValid(string str)
		{
			return IPValidation.Validate(str);
		}
	}
}
