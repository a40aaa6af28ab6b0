using System.Collections.Generic;
using System.Windows.Controls;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
    /// <summary>
    /// This list box handles Extended selection itself. Mouse down records the pick, and mouse up
    /// decides whether a click on an already-selected item narrows or toggles the selection. As a
    /// result, pressing on a selected item does not drop the others, which keeps a multi-selection
    /// intact for a drag.
    /// </summary>
    public class SELLELINListBox : ListBox
    {
        /// <summary>
        /// The anchor is the start of a Shift range and is set by every non-Shift press. The active
        /// item is the one pressed whose outcome waits for mouse up; null means mouse up does
        /// nothing.
        /// </summary>
        private ListBoxItem anchor = null;
        private object anchorItem = null;
        private ListBoxItem active = null;

        /// <summary>
        /// This is the authoritative copy of the selection. It is pushed to SelectedItems after
        /// every change and pulled back from it after key presses.
        /// </summary>
        private List<object> selectedItems = new List<object>();

        public SELLELINListBox()
        {
            // Handle all events, in case the items disappear
            AddHandler(MouseDownEvent, new System.Windows.Input.MouseButtonEventHandler(ListBox_MouseDown), true);
            AddHandler(MouseUpEvent, new System.Windows.Input.MouseButtonEventHandler(ListBox_MouseUp), true);
            MouseLeave += new System.Windows.Input.MouseEventHandler(ListBox_MouseLeave);
            AddHandler(KeyDownEvent, new System.Windows.Input.KeyEventHandler(ListBox_KeyDown), true);
        }

        /// <summary>
        /// The base selection is rebuilt from the private list, so whatever the base control
        /// selected on its own is overwritten.
        /// </summary>
        private void UpdateSelectItems()
        {
            SelectedItems.Clear();
            foreach (object item in selectedItems)
            {
                SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Since we are doing extended selection, we need to define a shift key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SelectionMode == SelectionMode.Extended)
            {
                // Get the item that we're dealing with
                ListBoxItem target = VisualUtility.FindVisualParent<ListBoxItem>(e.OriginalSource as System.Windows.DependencyObject);
                if (target != null)
                {
                    // Set it as the potential active
                    active = target;
                    bool shiftKey = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;
                    bool ctrlKey = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;

                    // If there is an anchor, and the shift key is pressed, we select ALL items between the anchor and active items (inclusive)
                    if (anchor != null && shiftKey != false)
                    {
                        if (!ctrlKey)
                        {
                            // If shift key is held down, but ctrl key isn't, we clear the selected items.
                            selectedItems.Clear();
                        }

                        // Determine the beginning and ending indexes
                        int startingIndex = Items.IndexOf(anchorItem);
                        int endingIndex = ItemContainerGenerator.IndexFromContainer(active);
                        if (startingIndex < 0)
                        {
                            startingIndex = endingIndex;
                        }

                        // Select all items from the anchor to the active index
                        int firstIndex = System.Math.Max(startingIndex, endingIndex);
                        int lastIndex = System.Math.Min(startingIndex, endingIndex);

                        for (int val = lastIndex; val <= firstIndex; val++)
                        {
                            if (val >= 0 && val < Items.Count && !selectedItems.Contains(Items[val]))
                            {
                                selectedItems.Add(Items[val]);
                            }
                        }

                        // The range is already selected, so mouse up shouldn't change it.
                        active = null;
                    }
                    else
                    {
                        // Normal behavior. Set the anchor.
                        anchor = active;
                        anchorItem = ItemContainerGenerator.ItemFromContainer(active);
                        // We don't want to check if it's selected if this item is already the active one.
                        if (!selectedItems.Contains(active.DataContext))
                        {
                            if (!ctrlKey)
                            {
                                // If there isn't a ctrl key pressed, we clear all other items.
                                selectedItems.Clear();
                            }

                            // Select the current item
                            selectedItems.Add(active.DataContext);

                            // We check the previous selection state on mouse up, and don't want them to be the same
                            active = null;
                        }
                    }

                    // Select the items so we have quick access.
                    UpdateSelectItems();
                    // Marking the event handled stops the base ListBox from applying its own
                    // selection on top of this one.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// When we leave the control, we want to make sure that we don't treat anything as active.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ListBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // We don't want to select the final one where we started if we left the bounds.
            active = null;
        }

        /// <summary>
        /// These need to both be attached last, or they will intercept events.
        /// Deselection becomes an issue, since most collection deselection is on MouseDown.
        /// This will treat MouseDown as just setting a highlighted for the anchor and target, clearing other selected items (if no CTRL key is pressed)
        /// MouseUp will determine if the mouse up item is the same as the mouse down item, and set the selected properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The item was already selected at mouse down. Releasing over the same item finishes
            // the click: Ctrl deselects it, and a plain click narrows the selection to that item.
            if (SelectionMode == SelectionMode.Extended && active != null)
            {
                ListBoxItem target = VisualUtility.FindVisualParent<ListBoxItem>(e.OriginalSource as System.Windows.DependencyObject);
                // Right-button release never changes the selection, so a context menu keeps the
                // current picks.
                if (target == active && e.ChangedButton != System.Windows.Input.MouseButton.Right)
                {
                    bool ctrlKey = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
                    if (selectedItems.Contains(active.DataContext))
                    {

                        if (ctrlKey)
                        {
                            selectedItems.Remove(active.DataContext);
                        }
                        else
                        {
                            selectedItems.Clear();
                            selectedItems.Add(active.DataContext);
                        }

                        // Select the items so we have quick access.
                        UpdateSelectItems();
                    }
                    e.Handled = true;
                }
                // The pending press is cleared on every release, including releases over another
                // item.
                active = null;
            }
        }

        ////----------------------------------------------------------------------------
        // Event Name:          ListBox_KeyDown
        // Description:         Copy the list box's current selection after a key press.
        // Inputs:              sender - the ListBox that raised the event
        //                      KeyEventArgs - Information about the key events
        // Outputs:             Nothing
        //----------------------------------------------------------------------------
        protected void ListBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keyboard navigation goes through the base selection logic, so the private list is
            // resynchronised from SelectedItems after each key.
            selectedItems.Clear();
            IEnumerableUtility.ForEach(SelectedItems, item =>
            {
                selectedItems.Add(item);
            });
        }
    }
}
