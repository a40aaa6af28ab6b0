/*
 * A ListBox that wraps each item in a MonthCalendarItem container, but uses items that are already
 * MonthCalendarItem instances as their own containers.
 */
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.Controls.CalendarControls
{
    public class MonthCalendarContainer : ListBox
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MonthCalendarItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MonthCalendarItem();
        }
    
    }
}
