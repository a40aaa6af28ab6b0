/*
 * Replaces the ListBox's extended-mode mouse selection with its own: selectedItems holds the
 * chosen items and is copied into SelectedItems after each change. A mouse-down sets the anchor,
 * selects an unselected item, or selects a Shift range. Clicking an item that is already selected
 * leaves the decision to the mouse-up on that same item, where Ctrl removes it and a plain click
 * reduces the selection to it. Keyboard changes are copied back into selectedItems, so a later
 * click builds on them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
	public class SELLELINListBox : ListBox
	{
		/// <summary>
		/// These handlers are registered to run even when an inner element has already marked the
		/// mouse or key event handled.
		/// </summary>
		public SELLELINListBox()
			: base()
		{
			// Allow CTRL and/or SHIFT multiselection.
			AddHandler(MouseDownEvent, new MouseButtonEventHandler(ListBox_MouseDown), true);
			// Commit the multiselection.
			AddHandler(MouseUpEvent, new MouseButtonEventHandler(ListBox_MouseUp), true);

			// Clear the anchor when the mouse moves away.
			MouseLeave += new MouseEventHandler(ListBox_MouseLeave);

			// Vanilla arrowkey/space selection support.
			AddHandler(KeyDownEvent, new KeyEventHandler(ListBox_KeyDown), true);
		}

		/// <summary>
		/// anchor and anchorItem mark where a Shift range starts. active is the pressed item
		/// awaiting mouse-up, or null when no decision is pending.
		/// </summary>
		ListBoxItem anchor = null;
		object anchorItem = null;
		ListBoxItem active = null;

		List<object> selectedItems = new List<object>();

		void UpdateSelectItems()
		{
			SelectedItems.Clear();
			foreach (var item in selectedItems)
			{
				SelectedItems.Add(item);
			}
		}

		void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (SelectionMode == System.Windows.Controls.SelectionMode.Extended)
			{
				ListBoxItem lbi = VisualUtility.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
				if (lbi != null)
				{
					active = lbi;

					bool shift = ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
					bool ctrl = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);

					// Shift range: an anchor at index 5 and a click on index 2 add items 2 to 5,
					// replacing the selection unless Ctrl is held. If the anchor item has left
					// Items, IndexOf gives -1 and only the clicked item is used.
					if ((anchor != null) && shift)
					{
						if (!ctrl)
							selectedItems.Clear();

						int anchorIndex = Items.IndexOf(anchorItem);
						int activeIndex = ItemContainerGenerator.IndexFromContainer(active);
						if (anchorIndex < 0)
							anchorIndex = activeIndex;

						int max = System.Math.Max(anchorIndex, activeIndex);
						int min = System.Math.Min(anchorIndex, activeIndex);

						for (int index = min; index <= max; index++)
						{
							if (index >= 0 && index < Items.Count && !selectedItems.Contains(Items[index]))
								selectedItems.Add(Items[index]);
						}

						active = null;
					}
					else
					{
						anchor = active;
						anchorItem = ItemContainerGenerator.ItemFromContainer(active);

						// An already selected item keeps active set so that ListBox_MouseUp
						// decides what happens. Otherwise the selection changes now and nothing is
						// left pending.
						if (!selectedItems.Contains(active.DataContext))
						{
							if (!ctrl)
								selectedItems.Clear();

							selectedItems.Add(active.DataContext);

							active = null;
						}
					}

					UpdateSelectItems();

					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Leaving the list drops the pending item, so a release elsewhere does nothing.
		/// </summary>
		void ListBox_MouseLeave(object sender, MouseEventArgs e)
		{
			active = null;
		}

		void ListBox_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (SelectionMode == System.Windows.Controls.SelectionMode.Extended && (active != null))
			{
				ListBoxItem lbi = VisualUtility.FindVisualParent<ListBoxItem>(e.OriginalSource as DependencyObject);
				// Only a release over the same item that was pressed, with any button but the
				// right one, acts.
				if (lbi == active && e.ChangedButton != MouseButton.Right)
				{
					bool ctrl = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);

					if (selectedItems.Contains(active.DataContext))
					{
						if (ctrl)
						{
							selectedItems.Remove(active.DataContext);
						}
						else
						{
							selectedItems.Clear();
							selectedItems.Add(active.DataContext);
						}

						UpdateSelectItems();
					}

					e.Handled = true;
				}
				active = null;
			}
		}

		// this and the constructor are solely for handling and retaining the arrow key
		// and space based selection in the event that the user starts their multi-select
		// with one of those keys
		protected void ListBox_KeyDown(object sender, KeyEventArgs e)
		{
			selectedItems.Clear();
			// Copying from SelectedItems means a later Shift or Ctrl click extends whatever the
			// keyboard left selected.
			IEnumerableUtility.ForEach(SelectedItems, item => selectedItems.Add(item));
		}
	}
}
