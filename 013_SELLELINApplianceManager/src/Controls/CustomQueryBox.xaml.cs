/*
 * Shows an in-place prompt that asks for one text value and reports which button closed it. Show
 * must run first: it keeps the AskDetails, lays out caption, detail, label and value box from
 * them, resets Result to Cancel and supplies the buttons. A click sets Result from the button's
 * Tag and validates OK and Yes. Finished is raised only if that passes, and callers then read
 * Result and Value.
 */
using System;
using System.Collections.Generic;

using SELLELIN.Tools;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary;
using MvvmPearls.Interactivity.AttachedProperties;
using System.ComponentModel;

namespace SELLELIN.ApplianceManager.Controls
{
    public partial class CustomQueryBox : UserControl
	{
		/// <summary>
		/// Not raised when validation rejects the value, so the prompt stays open for correction.
		/// </summary>
		public event EventHandler Finished;

		/// <summary>
		/// Stored by Show; Button_Click reads its Validation delegate.
		/// </summary>
		private AskDetails m_details;

		public CustomQueryBox()
		{
			this.InitializeComponent();
		}

		public void Show(AskDetails details)
		{
			this.m_details = details;

			this.title.Text = details.Caption;
			if (string.IsNullOrWhiteSpace(details.Detail))
			{
				this.detail.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.detail.Visibility = Visibility.Visible;
				this.detail.Text = details.Detail;
			}

			if (string.IsNullOrWhiteSpace(details.Label))
			{
				this.label.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.label.Visibility = Visibility.Visible;
				this.label.Text = details.Label;
			}

			// Top and Bottom place the label above or below the value box in column 1. Center
			// places it beside the box in row 1, in column 0 for Left or column 2 for Right.
			switch (details.VerticalLabelAlignment)
			{
				case VerticalAlignment.Top:
					Grid.SetRow(this.label, 0);
					Grid.SetColumn(this.label, 1);
					this.label.HorizontalAlignment = details.HorizontalLabelAlignment;
					break;
				case VerticalAlignment.Bottom:
					Grid.SetRow(this.label, 2);
					Grid.SetColumn(this.label, 1);
					this.label.HorizontalAlignment = details.HorizontalLabelAlignment;
					break;
				case VerticalAlignment.Center:
					Grid.SetRow(this.label, 1);
					// Within this case the test is always true, so the label is top-aligned in its
					// cell.
					this.label.VerticalAlignment = 
						(details.VerticalLabelAlignment == VerticalAlignment.Center ? VerticalAlignment.Top : VerticalAlignment.Center);
					switch (details.HorizontalLabelAlignment)
					{
						case HorizontalAlignment.Left:
							Grid.SetColumn(this.label, 0);
							break;
						case HorizontalAlignment.Right:
							Grid.SetColumn(this.label, 2);
							break;
						// Centered both ways: the label is hidden and its text becomes the value
						// box's watermark instead.
						default:
							this.label.Visibility = Visibility.Collapsed;
							if (!string.IsNullOrWhiteSpace(details.Label))
							{
								WatermarkService.SetWatermark(this.valuebox, details.Label);
							}
							break;
					}
					break;
			}

			if (details.MultilineValue)
			{
				this.valuebox.Height = 80;
				this.valuebox.AcceptsReturn = true;
				this.valuebox.TextWrapping = TextWrapping.Wrap;
			}
			else
			{
				// NaN restores automatic height for single-line input, undoing the fixed 80 set
				// for multiline mode.
				this.valuebox.Height = Double.NaN;
				this.valuebox.AcceptsReturn = false;
				this.valuebox.TextWrapping = TextWrapping.NoWrap;
			}

			// An empty DefaultValue leaves the box's earlier text in place.
			if (!string.IsNullOrEmpty(details.DefaultValue))
			{
				this.valuebox.Text = details.DefaultValue;
			}

			// Each tuple holds the caption, a flag true for the button matching DefaultResult, a
			// second flag and the result. The second flag is set on Cancel, on the lone OK, or on
			// exactly one of Yes/No (Yes only when Yes is the default). Any other Buttons value
			// gives no buttons.
			var list = new List<Tuple<string, bool, bool, MessageBoxResult>>();
			Result = MessageBoxResult.Cancel;
			switch (details.Buttons)
			{
				case MessageBoxButton.OK:
					list.Add(Tuple.Create("OK", details.DefaultResult == MessageBoxResult.OK, true, MessageBoxResult.OK));
					break;
				case MessageBoxButton.OKCancel:
					list.Add(Tuple.Create("OK", details.DefaultResult == MessageBoxResult.OK, false, MessageBoxResult.OK));
					list.Add(Tuple.Create("Cancel", details.DefaultResult == MessageBoxResult.Cancel, true, MessageBoxResult.Cancel));
					break;
				case MessageBoxButton.YesNo:
					list.Add(Tuple.Create("Yes", details.DefaultResult == MessageBoxResult.Yes, details.DefaultResult == MessageBoxResult.Yes, MessageBoxResult.Yes));
					list.Add(Tuple.Create("No", details.DefaultResult == MessageBoxResult.No, details.DefaultResult != MessageBoxResult.Yes, MessageBoxResult.No));
					break;
				case MessageBoxButton.YesNoCancel:
					list.Add(Tuple.Create("Yes", details.DefaultResult == MessageBoxResult.Yes, false, MessageBoxResult.Yes));
					list.Add(Tuple.Create("No", details.DefaultResult == MessageBoxResult.No, false, MessageBoxResult.No));
					list.Add(Tuple.Create("Cancel", details.DefaultResult == MessageBoxResult.Cancel, true, MessageBoxResult.Cancel));
					break;
			}
			this.buttonContainer.ItemsSource = list;
		}

		public MessageBoxResult Result { get; private set; }
		public string Value { get { return this.valuebox.Text; } }

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			var btn = sender as Button;
			this.Result = (MessageBoxResult)btn.Tag;
			if (this.Result == MessageBoxResult.OK || this.Result == MessageBoxResult.Yes)
			{
				// Only OK and Yes are checked. A non-empty message from Validation, e.g. "Name
				// required", is shown as a warning and Finished is skipped.
				if (m_details.Validation != null)
				{
					var res = m_details.Validation(this.Value);
					if (!string.IsNullOrEmpty(res))
					{
						ServicesContainer.MessageBox.Show(res, "Validation failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
						return;
					}
				}
			}
			EventHandlerUtility.Raise(Finished, this, EventArgs.Empty);
		}
	}
}
