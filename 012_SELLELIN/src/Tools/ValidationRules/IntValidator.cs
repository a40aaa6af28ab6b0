/*
 * Parses a string as a whole number in the given culture, checks it against optional upper and
 * lower bounds, and returns a message for the first rule broken. Setting a bound also switches it
 * on; IsHighBound and IsLowBound can switch a bound off again and keep its value.
 */
using System;
using System.Globalization;

namespace SELLELIN.Tools.ValidationRules
{
	/// <summary>
	/// Checks that a string is an integer within the bounds that are set (IntValidation's rules);
	/// an empty string is valid only when AllowBlank is set. The message is null when valid.
	/// </summary>
	public class IntValidator : SELLELIN.Validations.IValidator<string>
	{
		private bool m_isHigh;
		private int m_high;
		private bool m_isLow;
		private int m_low;

		/// <summary>
		/// With no bounds set, any Int32 passes and only a blank or unparsable string fails.
		/// </summary>
		public IntValidator()
		{
		}

		public IntValidator(int low, int high)
		{
			LowBound = low;
			HighBound = high;
		}

		public IntValidator(int low, int high, bool allowBlank)
			: this(low, high)
		{
			AllowBlank = allowBlank;
		}

		public int HighBound
		{
			get { return m_high; }
			set
			{
				m_isHigh = true;
				m_high = value;
			}
		}

		public bool IsHighBound
		{
			get { return m_isHigh; }
			set { m_isHigh = value; }
		}

		public int LowBound
		{
			get { return m_low; }
			set
			{
				m_isLow = true;
				m_low = value;
			}
		}

		public bool IsLowBound
		{
			get { return m_isLow; }
			set { m_isLow = value; }
		}

		public bool AllowBlank { get; set; }

		public string Validate(string value, CultureInfo cultureInfo)
		{
			if (String.IsNullOrEmpty(value))
				return AllowBlank ? null : "Value cannot be blank.";

			int val;
			// A null culture falls back to the current culture; text outside the Int32 range also
			// fails at this step.
			if (!Int32.TryParse(value, NumberStyles.Integer, cultureInfo ?? CultureInfo.CurrentCulture, out val))
				return string.Format("Value {0} is not a whole number.", value);

			// The high bound is checked before the low one: with LowBound 10 and HighBound 5, the
			// value 7 breaks both and reports the maximum.
			if (m_isHigh && val > m_high)
				return string.Format("Value is greater than the maximum allowed value of {0}.", m_high);
			if (m_isLow && val < m_low)
				return string.Format("Value is less than the minimum allowed value of {0}.", m_low);
			return null;
		}

		public bool Validate(string value, out string msg, CultureInfo cultureInfo)
		{
			msg = Validate(value, cultureInfo);
			return msg == null;
		}
	}
}
