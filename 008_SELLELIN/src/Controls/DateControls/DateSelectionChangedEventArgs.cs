using System;
using System.Collections.Generic;
using System.Windows;
using SELLELIN.Controls.CalendarControls;

namespace SELLELIN.Controls.DateControls
{
    /// <summary>
    /// Carries the dates added to and removed from a selection. Both lists are copies, so later
    /// changes by the caller do not affect the event.
    /// </summary>
    public class DateSelectionChangedEventArgs : RoutedEventArgs
    {
        private List<DateTime> _addedDates;
        private List<DateTime> _removedDates;

        // Constructs a DateSelectionChangedEventArgs valid only for the specified RoutedEvent identifier
        public DateSelectionChangedEventArgs(RoutedEvent id, IList<DateTime> removedDates, IList<DateTime> addedDates)
        {
            // The lists must not be null; an empty list means no change on that side.
            if (removedDates == null)
                throw new ArgumentNullException("removedDates");
            if (addedDates == null)
                throw new ArgumentNullException("addedDates");

            this.RoutedEvent = id;
            this._removedDates = new List<DateTime>(removedDates);
            this._addedDates = new List<DateTime>(addedDates);
        }

        // Constructs a DateSelectionChangedEventArgs valid only for the MonthCalendar.DateSelectionChangedEvent
        internal DateSelectionChangedEventArgs(IList<DateTime> removedDates, IList<DateTime> addedDates)
            : this(MonthCalendar.DateSelectionChangedEvent, removedDates, addedDates)
        {
        }

        // Constructs a DateSelectionChangedEventArgs valid only for the MonthCalendar.DateSelectionChangedEvent
        internal DateSelectionChangedEventArgs()
        {
            // Starts with empty lists for callers that fill them in before raising the event.
            this.RoutedEvent = MonthCalendar.DateSelectionChangedEvent;
            this._removedDates = new List<DateTime>(1);
            this._addedDates = new List<DateTime>(1);
        }

        // The dates which have been un-selected for this event.
        public IList<DateTime> RemovedDates
        {
            get { return _removedDates; }
        }

        // The dates which have been selected for this event.
        public IList<DateTime> AddedDates
        {
            get { return _addedDates; }
        }

        // This method is an override which actually invokes type-specific event handlers on behalf of a listener.
        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            // The hard cast throws if a handler of a different delegate type was attached to this
            // routed event.
            DateSelectionChangedEventHandler handler = (DateSelectionChangedEventHandler)genericHandler;

            // call the type-specific method on the target with hard cast to support contravariance
            handler(genericTarget, this);
        }
    }
}
