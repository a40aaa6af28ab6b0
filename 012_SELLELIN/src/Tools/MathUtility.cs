using System;
using System.Linq;

namespace SELLELIN.Tools
{
	public class MathUtility
	{
		public static T Max<T>(params T[] values)
		{
			// Uses Comparer<T>.Default. With no arguments, LINQ throws for value types and returns
			// null for reference types.
			return values.Max();
		}

		/// <summary>
		/// Rounds a value to the nearest value based at unit away from zero. 
		/// </summary>
		/// <remarks>
		/// The unit can only be a positive value. Any zero or negative values are
		/// not allowed.
		/// </remarks>
		/// <remarks>
		/// This method will only return evenly spaced values based on the unit value.
		/// This method does not handle floating point offsets.  Even RoundTo(.099999, .1) = 0;
		/// Perhaps RoundTo(.099999999, .1) = .1; but will not give you what you expect. If you
		/// need a method that rounds to a floating point offset, use the RoundTo(double, double, double)
		/// method. 
		/// </remarks>
		public static double RoundTo(double value, double unit)
		{
			if (unit <= 0)
			{
				throw new ArgumentException("The unit parameter must be greater than zero.");
			}

			// C# % takes the sign of value. Examples with unit 5: 8 gives mod 3 and rounds to 10,
			// -8 rounds to -10, 7 rounds to 5.
			var mod = value % unit;

			if (Math.Abs(mod) > unit / 2)
			{
				if (mod > 0)
				{
					return value + (unit - mod);
				}
				else
				{
					return value - (unit + mod);
				}
			}
			else
			{
				// A remainder of exactly half a unit goes toward zero, so RoundTo(2.5, 5) = 0.
				return value - mod;
			}
		}

		/// <summary>
		/// Rounds to the nearest value based at unit+offset.
		/// </summary>
		/// <remarks>
		/// The unit can only be a positive value. Any zero or negative values are
		/// not allowed.
		/// </remarks>
		/// <remarks>
		/// This method will only return evenly spaced values based on the unit value.
		/// According to this method, RoundTo(.099999, .1, 0) = 0; Only RoundTo(.099999, .1, .00000012)
		/// will produce .1 as the result. 
		/// </remarks>
		public static double RoundTo(double value, double unit, double offset)
		{
			if (unit <= 0)
			{
				throw new ArgumentException("The unit parameter must be greater than zero.");
			}

			// Only the offset's position within one unit matters. Example: RoundTo(12, 5, 1)
			// rounds 11 to 10 and returns 11, on the grid 6, 11, 16.
			offset = offset % unit;

			value -= offset;
			value = RoundTo(value, unit);
			value += offset;

			return value;
		}

		/// <summary>
		/// Rounds a value up to the nearest value based at unit
		/// </summary>
		/// <remarks>
		/// The unit can only be a positive value. Any zero or negative values are
		/// not allowed.
		/// </remarks>
		public static double CeilingTo(double value, double unit)
		{
			if (unit <= 0)
			{
				throw new ArgumentException("The unit parameter must be greater than zero.");
			}

			var mod = value % unit;

			if (mod > 0)
			{
				return value + (unit - mod);
			}
			else if (mod < 0)
			{
				// A negative remainder means moving toward zero is moving up. CeilingTo(-7, 5) =
				// -5, and CeilingTo(7, 5) = 10.
				return value - mod;
			}
			else // mod == 0
			{
				return value;
			}
		}

		/// <summary>
		/// Rounds a value up to the nearest value based at unit + offset.
		/// </summary>
		/// <remarks>
		/// The unit can only be a positive value. Any zero or negative values are
		/// not allowed.
		/// </remarks>
		public static double CeilingTo(double value, double unit, double offset)
		{
			if (unit <= 0)
			{
				throw new ArgumentException("The unit parameter must be greater than zero.");
			}

			offset = offset % unit;

			value -= offset;
			value = CeilingTo(value, unit);
			value += offset;

			return value;
		}

		/// <summary>
		/// Rounds the value down to the nearest value based at unit.
		/// </summary>
		/// <remarks>
		/// The unit can only be a positive value. Any zero or negative values are
		/// not allowed.
		/// </remarks>
		public static double FloorTo(double value, double unit)
		{
			if (unit <= 0)
			{
				throw new ArgumentException("The unit parameter must be greater than zero.");
			}

			var mod = value % unit;

			if (mod >= 0)
			{
				return value - mod;
			}
			else // mod < 0
			{
				// Moves away from zero for negative values. FloorTo(-7, 5) = -10, and FloorTo(7,
				// 5) = 5.
				return value - (unit + mod);
			}
		}

		/// <summary>
		/// Rounds the value down to the nearest value based at unit+offset.
		/// </summary>
		/// <remarks>
		/// The unit can only be a positive value. Any zero or negative values are
		/// not allowed.
		/// </remarks>
		public static double FloorTo(double value, double unit, double offset)
		{
			if (unit <= 0)
			{
				throw new ArgumentException("The unit parameter must be greater than zero.");
			}

			offset = offset % unit;

			value -= offset;
			value = FloorTo(value, unit);
			value += offset;

			return value;
		}
		/// <summary>
		/// Converts a double value into an int by rounding.
		/// </summary>
		/// <param name="val">the double value to round</param>
		/// <returns>an integer</returns>
		public static int RoundToInt(double val)
		{
			// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Convert.ToInt32
			// throws OverflowException outside the int range.
			return Convert.ToInt32(Math.Round(val));
		}

		/// <summary>
		/// The value kept within [min, max].
		/// </summary>
		public static T Constrain<T>(T value, T min, T max) where T : IComparable<T>
		{
			if (value.CompareTo(min) < 0)
				return min;
			if (value.CompareTo(max) > 0)
				return max;
			return value;
		}

		/// <summary>
		/// Maps value from the range [fromLow, fromHigh] onto [toLow, toHigh] linearly; an empty
		/// source range gives toLow.
		/// </summary>
		public static double Translate(double value, double fromLow, double fromHigh, double toLow, double toHigh)
		{
			if (fromHigh == fromLow)
				return toLow;
			return toLow + (value - fromLow) * (toHigh - toLow) / (fromHigh - fromLow);
		}

		public static double ToRadians(double degrees)
		{
			return degrees * Math.PI / 180.0;
		}
	}

	/// <summary>
	/// Extension forms of MathUtility's conversions.
	/// </summary>
	public static class MathExtensions
	{
		public static int RoundToInt(this double val)
		{
			return MathUtility.RoundToInt(val);
		}
	}
}
