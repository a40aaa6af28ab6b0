/*
 * A user control with day, hour, minute and second text boxes. It reports binding validation
 * errors in those boxes and can signal that it should be removed. Its remove button raises a
 * bubbling Remove routed event, so a containing element can drop the control. The button is shown
 * only while AllowRemove is true. IsValid checks the four fields in a fixed order and stops at the
 * first one whose binding has an error.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for ScheduledPeriodControl.xaml
	/// </summary>
	public partial class ScheduledPeriodControl : UserControl
	{
		public ScheduledPeriodControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Bubbling lets a handler on any ancestor catch removals from several child period
		/// controls with one subscription.
		/// </summary>
		public static readonly RoutedEvent RemoveEvent = EventManager.RegisterRoutedEvent(
			"Remove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ScheduledPeriodControl));
		public event RoutedEventHandler Remove
		{
			add { AddHandler(RemoveEvent, value); }
			remove { RemoveHandler(RemoveEvent, value); }
		}

		/// <summary>
		/// The callback is not run for the default value false, so the button keeps its XAML
		/// visibility until AllowRemove is first changed.
		/// </summary>
		public static readonly DependencyProperty AllowRemoveProperty =
			DependencyProperty.Register(
				"AllowRemove",
				typeof(bool),
				typeof(ScheduledPeriodControl),
				new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnAllowRemoveChanged)));
		public bool AllowRemove
		{
			set { SetValue(AllowRemoveProperty, value); }
			get { return (bool)GetValue(AllowRemoveProperty); }
		}
		static void OnAllowRemoveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			ScheduledPeriodControl uc = obj as ScheduledPeriodControl;
			if (uc != null)
			{
				if (uc.AllowRemove)
					uc.RemoveButton.Visibility = Visibility.Visible;
				else
					uc.RemoveButton.Visibility = Visibility.Collapsed;
			}
		}

		private void RemoveSchedule_Click(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(RemoveEvent, this));
		}

		/// <summary>
		/// Fields are checked in day, hour, minute, second order. Only the first failing field is
		/// selected and focused, and its message is returned; later fields are not looked at. On
		/// success, msg still gets a text.
		/// </summary>
		public bool IsValid(out string msg)
		{
			if (day.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				msg = "Scheduled days field contains an invalid value.";
				day.SelectAll();
				day.Focus();
				return false;
			}
			else if (hour.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				msg = "Scheduled hours field contains an invalid value.";
				hour.SelectAll();
				hour.Focus();
				return false;
			}
			else if (minute.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				msg = "Scheduled minutes field contains an invalid value.";
				minute.SelectAll();
				minute.Focus();
				return false;
			}
			else if (second.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				msg = "Scheduled seconds field contains an invalid value.";
				second.SelectAll();
				second.Focus();
				return false;
			}
			else
			{
				msg = "Validation successful.";
				return true;
			}
		}
	}
}
