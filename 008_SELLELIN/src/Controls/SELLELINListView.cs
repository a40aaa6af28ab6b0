using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.Tools;
using System.Collections.Generic;

namespace SELLELIN.Controls
{
    /// <summary>
    /// A <see cref="ListView"/> with selection behaviour differing from the standard .NET <see cref="ListView"/>.
    /// All changes to the <see cref="Selector.SelectedItems"/> have to go through the <see cref="SelectedItems"/>
    /// property (i.e. <see cref="Selector.SelectedItems"/> may not be altered directly as it does not have to reflect the internal
    /// state of <see cref="SELLELINListView"/>).
    /// </summary>
    public class SELLELINListView : ListView
    {
        public SELLELINListView()
            : base()
        {
            // Registered with handledEventsToo so these handlers still run after the base ListView
            // has marked the mouse and key events handled.
            AddHandler(ListView.MouseDownEvent, new MouseButtonEventHandler(ListView_MouseDown), true);
            AddHandler(ListView.MouseUpEvent, new MouseButtonEventHandler(ListView_MouseUp), true);
            MouseLeave += new MouseEventHandler(ListView_MouseLeave);
            AddHandler(ListView.KeyDownEvent, new KeyEventHandler(ListBox_KeyDown), true);
        }

        private ListViewItem anchor;
        private object anchorItem;
        private ListViewItem active;
        /// <summary>
        /// The authoritative selection; the base SelectedItems is only a copy rewritten from it by
        /// UpdateSelectItems.
        /// </summary>
        private List<Object> selectedItems = new List<Object>();

        private void UpdateSelectItems()
        {
            // Clearing and refilling leaves the base collection in the same order as
            // selectedItems.
            this.SelectedItems.Clear();
            foreach (Object item in selectedItems)
            {
                this.SelectedItems.Add(item);
            }
        }

        /// <inheritdoc/>
        /// <remarks>For all other selection modes than <see cref="SelectionMode.Extended"/> the behaviour of the base
        /// <see cref="ListView"/> is used.
        /// </remarks>
        void ListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // In any other selection mode the press is ignored here and the base ListView
            // behaviour applies.
            if (SelectionMode == SelectionMode.Extended)
            {
                // mouse button down anywhere in the items control - find out if
                // we are over an item and if yes make it active
                // (e.OriginalSource is the direct visual child of the items control the mouse is over, not necessarily the item)
                ListViewItem item = VisualUtility.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
                if (item != null)
                {
                    // mouse button down directly over an item
                    active = item;

                    // check if modifier keys are pressed
                    bool shiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                    bool controlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

                    // if shift is pressed and we have a valid anchor -> select from anchor to
                    // current active element
                    if ((anchor != null) && (shiftPressed != false))
                    {
                        // if CTRL is not pressed discard selection
                        if (!controlPressed)
                        {
                            selectedItems.Clear();
                        }

                        // determine start and end index
                        int anchorIndex = Items.IndexOf(anchorItem);
                        int activeIndex = ItemContainerGenerator.IndexFromContainer(active);
                        if (anchorIndex < 0)
                        {
                            anchorIndex = activeIndex;
                        }
                        // The range works in either direction: anchor at index 7 and a click at
                        // index 3 select indices 3 to 7 inclusive.
                        int endIndex = Math.Max(anchorIndex, activeIndex);
                        int startIndex = Math.Min(anchorIndex, activeIndex);

                        // select from start to end index
                        for (int i = startIndex; i <= endIndex; ++i)
                        {
                            // IndexOf gives -1 for an item no longer in the list, so
                            // indices outside the item list are skipped.
                            if ((i >= 0) && (i < Items.Count) && !selectedItems.Contains(Items[i]))
                            {
                                selectedItems.Add(Items[i]);
                            }
                        }

                        // clear active element
                        active = null;
                    }
                    else
                    {
                        // Only a click without Shift moves the anchor, so repeated Shift-clicks
                        // all extend from the same start item.
                        anchor = active;
                        anchorItem = ItemContainerGenerator.ItemFromContainer(active);

                        // if item is not yet selected -> discard current selection and select current item
                        // if item is already selected do nothing as user might want to drag multiple selected items
                        if (!selectedItems.Contains(active.DataContext))
                        {
                            if (!controlPressed)
                            {
                                selectedItems.Clear();
                            }

                            selectedItems.Add(active.DataContext);

                            // Clearing active leaves nothing for MouseUp. A press on an already
                            // selected item keeps active set, so the choice between drag and click
                            // is made on release.
                            active = null;
                        }
                    }
                    // Runs after every press over an item, including a press that changed nothing.
                    UpdateSelectItems();

                    e.Handled = true;
                }
            }
        }

        void ListView_MouseLeave(object sender, MouseEventArgs e)
        {
            // free active item when mouse leaves - otherwise we stay in edit mode
            // when dragging and sometimes when clicking and dragging
            active = null;
        }

        /// <summary>
        /// Handles the MouseUp event for the <see cref="ListView"/>.
        /// </summary>
        /// <remarks>
        /// This method selects an item when the mouse button is release and the item is active. It discards the
        /// selection (and only selects the clicked item) when the left mouse button is pressed without any modifier,
        /// it removes the clicked item from the selection when CRTL is pressed and it discards the selection and only selects the
        /// clicked item when CTRL is not pressed.
        /// </remarks>
        void ListView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SelectionMode == SelectionMode.Extended)
            {
                // check if mouse button was released over the same item that the mouse button was
                // pressed on
                if (active != null)
                {
                    ListViewItem item = VisualUtility.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
                    // A release over a different item than the one pressed changes nothing.
                    if (item == active)
                    {
                        // it is - check if control is pressed
                        bool controlPressed = ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);

                        // A right-button release leaves the selection and Handled untouched.
                        if (!(e.ChangedButton == MouseButton.Right))
                        {
                            // Ctrl-click removes the item; a plain click narrows the selection to
                            // just this item.
                            if (selectedItems.Contains(active.DataContext))
                            {
                                if (controlPressed)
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
                    }
                }

                // Reset on every release, so a later release without a new press does nothing.
                active = null;
            }
        }

        protected void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard navigation is done by the base ListView; its resulting SelectedItems is
            // copied back so the next mouse action starts from it.
            selectedItems.Clear();

            IEnumerableUtility.ForEach(SelectedItems, delegate(Object item)
            {
                selectedItems.Add(item);
            });
        }
    }
}
