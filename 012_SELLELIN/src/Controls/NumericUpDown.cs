/*
 * Keeps a decimal Value between Minimum and Maximum through a coerce callback on Value. Changing
 * either bound re-runs that coercion, and the Increase and Decrease commands, bound once for the
 * whole class, step Value by Increment and pass through the same clamp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.Controls
{
	/// <summary>
	/// Number box with up and down buttons. Value stays within Minimum and Maximum (0 to 100 unless
	/// set) and moves by Increment.
	/// </summary>
	public class NumericUpDown : Control
	{
		/// <summary>
		/// Handled for every instance through class bindings set up in the static constructor.
		/// </summary>
		public static readonly RoutedCommand IncreaseCommand = new RoutedCommand("Increase", typeof(NumericUpDown));
		public static readonly RoutedCommand DecreaseCommand = new RoutedCommand("Decrease", typeof(NumericUpDown));

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(decimal), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("Minimum", typeof(decimal), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(0m, OnRangeChanged));

		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("Maximum", typeof(decimal), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(100m, OnRangeChanged));

		public static readonly DependencyProperty IncrementProperty =
			DependencyProperty.Register("Increment", typeof(decimal), typeof(NumericUpDown), new FrameworkPropertyMetadata(1m));

		static NumericUpDown()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
			// The step is still clamped: with Maximum 100, Value 99.5 and Increment 1, Increase
			// writes 100.5 and Value ends at 100.
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown),
				new CommandBinding(IncreaseCommand, (s, e) => ((NumericUpDown)s).Value += ((NumericUpDown)s).Increment));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown),
				new CommandBinding(DecreaseCommand, (s, e) => ((NumericUpDown)s).Value -= ((NumericUpDown)s).Increment));
		}

		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public decimal Minimum
		{
			get { return (decimal)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public decimal Maximum
		{
			get { return (decimal)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public decimal Increment
		{
			get { return (decimal)GetValue(IncrementProperty); }
			set { SetValue(IncrementProperty, value); }
		}

		private static object CoerceValue(DependencyObject d, object baseValue)
		{
			var control = (NumericUpDown)d;
			// With Minimum 0 and Maximum 100, base 150 gives 100 and base -5 gives 0. Minimum is
			// applied last, so if it exceeds Maximum it wins: Minimum 10 and Maximum 5 give 10.
			return Math.Max(control.Minimum, Math.Min(control.Maximum, (decimal)baseValue));
		}

		private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Coercion starts again from the last value written, not the clamped one: writing 150
			// under Maximum 100 shows 100, and raising Maximum to 200 then gives 150.
			d.CoerceValue(ValueProperty);
		}
	}
}
