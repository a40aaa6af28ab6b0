/*
 * A control with no members of its own; the static constructor keys its default style to its own
 * type.
 */
using System.Windows.Controls;
using System.Windows;

namespace SELLELIN.Controls.CalendarControls
{
    public class MonthCalendarTitle : Control
    {
        static MonthCalendarTitle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarTitle),
                new FrameworkPropertyMetadata(typeof(MonthCalendarTitle)));
        }
    }
}
