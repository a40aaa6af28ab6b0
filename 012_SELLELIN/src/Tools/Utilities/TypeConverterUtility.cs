/*
 * Converts a string or any object to a requested type using the TypeDescriptor converter
 * registered for that type. The generic overloads pass typeof(T) to the non-generic ones and cast
 * the returned object, so a null result for a value-type T throws at the unboxing cast.
 */
using System;
using System.ComponentModel;

namespace SELLELIN.Tools.Utilities
{
	public static class TypeConverterUtility
	{
		public static T ConvertTo<T>(this string originalString)
		{
			return (T)ConvertTo(originalString, typeof(T));
		}

		public static object ConvertTo(this string originalString, Type destType)
		{
			TypeConverter tc = TypeDescriptor.GetConverter(destType);

			if (tc != null)
			{
				// A string the converter cannot parse makes it throw rather than return a value.
				return tc.ConvertFromString(originalString);
			}
			else
			{
				string message = string.Format("Cannot retrive the converter of type{0}", destType.Name);
				throw new ArgumentOutOfRangeException(message);
			}
		}

		public static T ConvertTo<T>(this object originalValue)
		{
			return (T)ConvertTo(originalValue, typeof(T));
		}

		public static object ConvertTo(this object originalValue, Type destType)
		{
			TypeConverter tc = TypeDescriptor.GetConverter(destType);

			if (tc != null)
			{
				return tc.ConvertFrom(originalValue);
			}
			else
			{
				string message = string.Format("Cannot retrive the converter of type{0}", destType.Name);
				throw new ArgumentOutOfRangeException(message);
			}
		}
	}
}
