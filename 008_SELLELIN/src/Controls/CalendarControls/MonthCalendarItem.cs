/*
 * A ListBoxItem that looks up its default style under its own type key and leaves right-clicks
 * alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.Controls.CalendarControls
{
    public class MonthCalendarItem : ListBoxItem
    {
        static MonthCalendarItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarItem), new FrameworkPropertyMetadata(typeof(MonthCalendarItem)));
        }

        /// <summary>
        /// The empty override skips ListBoxItem's own right-button handling, so a right-click does
        /// not change the selection.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) { }
    }
}
