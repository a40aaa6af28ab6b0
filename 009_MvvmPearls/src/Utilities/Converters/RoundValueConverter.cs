using System;
using System.Windows.Data;

namespace MvvmPearls.Utilities.Converters
{
	/// <summary>
	/// Rounds the value as done with Math.Round()
	/// </summary>
	/// <example>
	/// The following will render 24.
	/// <code>
	/// Convert: 23.6, DecimalPlaces = 0
	/// </code>
	/// </example>
	[ValueConversion(typeof(double), typeof(double))]
	public class RoundValueConverter : IValueConverter
	{
		/// <summary>
		/// Gets or sets the decimal places used for rounding.
		/// </summary>
		/// <remarks>
		/// Defaults to 0.
		/// </remarks>
		public int DecimalPlaces { get; set; }

		/// <summary>
		/// Converts the specified value.
		/// </summary>
		/// <param name="value">The value passed in as bound.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>
		/// The rounded double.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Math.Round with digits rounds halves to even, so 2.5 gives 2 and 3.5 gives 4 when
			// DecimalPlaces is 0. DecimalPlaces outside 0 to 15 throws
			// ArgumentOutOfRangeException. A null value converts to 0.
			return Math.Round(System.Convert.ToDouble(value), DecimalPlaces);
		}

		/// <summary>
		/// Converts the value back, returning it unchanged.
		/// </summary>
		/// <param name="value">The value passed in as bound.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>
		/// The unchanged value.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The target value goes back to the source unrounded.
			return value;
		}
	}
}
