using System;

namespace SELLELIN.Tools
{
    /// <summary>
    /// A class that holds the selection state of an element.
    /// </summary>
    public class SelectedChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets whether the event is about a selection.
        /// </summary>
        public bool IsSelected { get; private set; }

        /// <summary>
        /// Creates a new SelectedChangedEventArgs instance.
        /// </summary>
        /// <param name="nowSelected">True if the item is selected; otherwise, false.</param>
        public SelectedChangedEventArgs(bool nowSelected)
        {
            // True means the element became selected, false that it became deselected.
            IsSelected = nowSelected;
        }
    }
}
