/*
 * Converts DateTime values to strings and parses them back, using FormatString and the culture the
 * binding supplies.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MvvmPearls.Utilities.Converters
{
	[ValueConversion(typeof(DateTime), typeof(String))]
	public class DateTimeConverter : IValueConverter
	{
		public String FormatString
		{
			get;
			set;
		}


		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// A null or non-DateTime value makes this cast throw.
			return ((DateTime)value).ToString(FormatString, culture);
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			String strValue = value as String;
			// The text must match FormatString exactly, or ParseExact throws.
			return DateTime.ParseExact(strValue, FormatString, culture);
		}
	}
}
