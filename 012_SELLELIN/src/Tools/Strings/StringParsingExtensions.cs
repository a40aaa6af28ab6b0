using System;
using System.Net;

namespace SELLELIN.Tools.Strings
{
	/// <summary>
	/// String extensions specifically for parsing common information
	/// </summary>
	public static class StringParsingExtensions
	{
		#region Public Methods
		/// <summary>
		/// Checks if a string is a valid IP address
		/// </summary>
		/// <param name="str">The IP address contained in a string</param>
		/// <returns>True if string is an IP address. Otherwise, false.</returns>
		public static bool IsIP(this string str)
		{
			string s;

			Validate(str, out s);
			// The result depends on the exact success text that Validate writes.
			return s == "Validation successful.";
		}
        #endregion

		// can't simply use IPAddress class because it takes some really weird strings as valid ip address
		public static bool Validate(string ip, out string message) {
			if (ip == null) {
				message = "IP is null.";
				return false;
			}
			try {
				string[] parts = ip.Split('.');
				if (parts.Length != 4) { // The IP address should always have 4 parts
					message = "Incorrect number of IP parts.";
					return false;
				}
				for (int i = 0; i < parts.Length; i++) {
					// A part too large for int throws OverflowException, which is caught below.
					int num = int.Parse(parts[i], System.Globalization.CultureInfo.InvariantCulture);
					if (num < 0 || num > 255) { // Safe to assume that each address is between 0 and 255
						message = "Value " + (i + 1) + " is out of range.";
						return false;
					}
				}
			}
			catch (NullReferenceException ne) {
				message = ne.Message;
				return false;
			}
			catch (FormatException fe) {
				message = fe.Message;
				return false;
			}
			catch (OverflowException oe) {
				message = oe.Message;
				return false;
			}
			message = "Validation successful.";
			return true;
		}

		// can't simply use int.Parse because may have overflow
		public static bool IsInt(this string str) {
			int intOut;
			// Uses the current culture, unlike Validate.
			if (int.TryParse(str, out intOut)) {
				return true;
			}
			return false;
		}

		// count how many times a certain char occurs in a string
		public static int OccurencesOf(this string str, char character) {
			int occurences = 0;
			// Throws on a null string.
			for (int i = 0; i < str.Length; i++) {
				if (str[i] == character) {
					occurences++;
				}
			}
			return occurences;
		}
	}
}
