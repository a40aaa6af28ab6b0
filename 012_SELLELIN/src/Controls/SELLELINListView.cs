/*
 * Replaces the list's extended-mode mouse selection with its own rules. The wanted selection is
 * kept in a private list, which is copied into SelectedItems after each change. Mouse down records
 * the pressed container, then applies a Shift range, a Ctrl addition or a single selection, and
 * sets the anchor. Mouse up settles clicks on items that were already selected. Key down copies
 * the keyboard selection made by the base list back into the private list. The active container
 * links a press to its release; it is cleared by range clicks, new selections, mouse leave and
 * each release that reaches the check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using SELLELIN.Tools;
using System;

namespace SELLELIN.Controls
{
	public class SELLELINListView : ListView
	{
		/// <summary>
		/// Container of the last press made without Shift (or with Shift before any anchor
		/// existed); it is the start of later Shift ranges. Only its null check is used, while the
		/// range index comes from anchorItem.
		/// </summary>
		private ListViewItem anchor;
		private object anchorItem;
		private ListViewItem active;
		/// <summary>
		/// The selection this control works from; SelectedItems is rebuilt from it and is read back
		/// only after key presses.
		/// </summary>
		private List<object> selectedItems = new List<object>();

		public SELLELINListView()
		{
			// Registered with handledEventsToo, so the handler still runs when a list item has
			// already handled the press.
			this.AddHandler(
				UIElement.MouseDownEvent,
				new MouseButtonEventHandler(ListView_MouseDown), true);

			this.AddHandler(
				UIElement.MouseUpEvent,
				new MouseButtonEventHandler(ListView_MouseUp), true);

			this.MouseLeave += new MouseEventHandler(ListView_MouseLeave);

			this.AddHandler(
				UIElement.KeyDownEvent,
				new KeyEventHandler(ListBox_KeyDown), true);
		}

		private void UpdateSelectItems()
		{
			// Clearing first and then re-adding leaves the base selection holding exactly the
			// private list's entries.
			this.SelectedItems.Clear();
			foreach (var item in this.selectedItems)
			{
				this.SelectedItems.Add(item);
			}
		}

		public void SelectItems(List<object> items)
		{
			this.selectedItems.Clear();
			this.selectedItems.AddRange(items);
			this.UpdateSelectItems();
		}

		private void ListView_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (this.SelectionMode == System.Windows.Controls.SelectionMode.Extended)
			{
				var clickedItem = VisualUtility.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
				if (clickedItem != null)
				{
					this.active = clickedItem;
					var shiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
					var ctrlDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

					// Shift with an anchor selects the range from anchor to clicked item; Ctrl
					// together with Shift adds that range to the current selection instead of
					// replacing it.
					if ((this.anchor != null) && shiftDown)
					{
						if (!ctrlDown)
							this.selectedItems.Clear();

						var anchorIndex = this.Items.IndexOf(this.anchorItem);
						var activeIndex = this.ItemContainerGenerator.IndexFromContainer(this.active);
						if (anchorIndex < 0)
							anchorIndex = activeIndex;

						var end = Math.Max(anchorIndex, activeIndex);
						var start = Math.Min(anchorIndex, activeIndex);
						// An anchor item no longer in the list (-1) counts as the clicked item; items
						// already selected are not added twice. With anchor at 5 and click at 2,
						// items 2 through 5 are added.
						for (var index = start; index <= end; index++)
						{
							if (index >= 0 && index < this.Items.Count && !this.selectedItems.Contains(Items[index]))
								this.selectedItems.Add(Items[index]);
						}
						this.active = null;
					}
					else
					{
						this.anchor = this.active;
						this.anchorItem = this.ItemContainerGenerator.ItemFromContainer(this.active);
						// A press on an item that is already selected leaves both the selection
						// and active alone, so the release decides: Ctrl removes the item,
						// otherwise it becomes the only selection.
						if (!this.selectedItems.Contains(this.active.DataContext))
						{
							if (!ctrlDown)
								this.selectedItems.Clear();

							this.selectedItems.Add(this.active.DataContext);
							this.active = null;
						}
					}

					this.UpdateSelectItems();
					e.Handled = true;
				}
			}
		}

		private void ListView_MouseLeave(object sender, MouseEventArgs e)
		{
			this.active = null;
		}

		private void ListView_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if ((this.SelectionMode == System.Windows.Controls.SelectionMode.Extended) && (this.active != null))
			{
				var clickedItem = VisualUtility.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
				// Only a release over the same container as the press counts. A right-button
				// release never changes the selection, so right-clicking inside a multi-selection
				// keeps it.
				if ((clickedItem == this.active) && (e.ChangedButton != MouseButton.Right))
				{
					var ctrlDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

					if (this.selectedItems.Contains(this.active.DataContext))
					{
						if (ctrlDown)
							this.selectedItems.Remove(this.active.DataContext);
						else
						{
							this.selectedItems.Clear();
							this.selectedItems.Add(this.active.DataContext);
						}
						this.UpdateSelectItems();
					}

					e.Handled = true;
				}

				this.active = null;
			}
		}

		/// <summary>
		/// Because it is registered with handledEventsToo, this also runs after the base list has
		/// moved the selection by keyboard; it copies that selection back so later clicks start
		/// from it.
		/// </summary>
		protected void ListBox_KeyDown(object sender, KeyEventArgs e)
		{
			this.selectedItems.Clear();
			IEnumerableUtility.ForEach(this.SelectedItems, (item) =>
			{
				this.selectedItems.Add(item);
			});
		}
	};
}
