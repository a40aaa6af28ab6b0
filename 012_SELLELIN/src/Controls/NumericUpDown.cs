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
		public static readonly RoutedCommand IncreaseCommand = new RoutedCommand("Increase", typeof(NumericUpDown));
		public static readonly RoutedCommand DecreaseCommand = new RoutedCommand("Decrease", typeof(NumericUpDown));

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(double), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(0.0, OnRangeChanged));

		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDown),
				new FrameworkPropertyMetadata(100.0, OnRangeChanged));

		public static readonly DependencyProperty IncrementProperty =
			DependencyProperty.Register("Increment", typeof(double), typeof(NumericUpDown), new FrameworkPropertyMetadata(1.0));

		static NumericUpDown()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown),
				new CommandBinding(IncreaseCommand, (s, e) => ((NumericUpDown)s).Value += ((NumericUpDown)s).Increment));
			CommandManager.RegisterClassCommandBinding(typeof(NumericUpDown),
				new CommandBinding(DecreaseCommand, (s, e) => ((NumericUpDown)s).Value -= ((NumericUpDown)s).Increment));
		}

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public double Increment
		{
			get { return (double)GetValue(IncrementProperty); }
			set { SetValue(IncrementProperty, value); }
		}

		private static object CoerceValue(DependencyObject d, object baseValue)
		{
			var control = (NumericUpDown)d;
			return Math.Max(control.Minimum, Math.Min(control.Maximum, (double)baseValue));
		}

		private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			d.CoerceValue(ValueProperty);
		}
	}
}
