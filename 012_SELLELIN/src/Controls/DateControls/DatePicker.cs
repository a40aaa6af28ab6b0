using System;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.Controls.DateControls
{
	/// <summary>
	/// Handles DateSelectionChanged of a MonthCalendar.
	/// </summary>
	public delegate void DateSelectionChangedEventHandler(object sender, DateSelectionChangedEventArgs e);

	/// <summary>
	/// Date box with a drop-down calendar (the framework's DatePicker) under the names the
	/// programs use: Value is the selected date, ValueChanged tells of a change, MinDate/MaxDate
	/// bound the dates offered.
	/// </summary>
	public class DatePicker : System.Windows.Controls.DatePicker
	{
		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
			"ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(DatePicker));

		public event RoutedPropertyChangedEventHandler<DateTime?> ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		public DateTime? Value
		{
			get { return SelectedDate; }
			set { SelectedDate = value; }
		}

		public DateTime? MinDate
		{
			get { return DisplayDateStart; }
			set { DisplayDateStart = value; }
		}

		public DateTime? MaxDate
		{
			get { return DisplayDateEnd; }
			set { DisplayDateEnd = value; }
		}

		protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectedDateChanged(e);
			DateTime? oldValue = e.RemovedItems.Count > 0 ? (DateTime?)e.RemovedItems[0] : null;
			DateTime? newValue = e.AddedItems.Count > 0 ? (DateTime?)e.AddedItems[0] : null;
			RaiseEvent(new RoutedPropertyChangedEventArgs<DateTime?>(oldValue, newValue, ValueChangedEvent));
		}
	}

	/// <summary>
	/// Month calendar (the framework's Calendar) that raises DateSelectionChanged with the dates
	/// added to and removed from the selection.
	/// </summary>
	public class MonthCalendar : Calendar
	{
		public static readonly RoutedEvent DateSelectionChangedEvent = EventManager.RegisterRoutedEvent(
			"DateSelectionChanged", RoutingStrategy.Bubble, typeof(DateSelectionChangedEventHandler), typeof(MonthCalendar));

		protected override void OnSelectedDatesChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectedDatesChanged(e);
			var removed = new System.Collections.Generic.List<DateTime>();
			var added = new System.Collections.Generic.List<DateTime>();
			foreach (object date in e.RemovedItems)
				removed.Add((DateTime)date);
			foreach (object date in e.AddedItems)
				added.Add((DateTime)date);
			RaiseEvent(new DateSelectionChangedEventArgs(removed, added));
		}
	}
}
