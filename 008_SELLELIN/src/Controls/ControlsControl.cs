/*
 * An items control that wraps every item in a new ContentControl, since no item is ever treated as
 * its own container.
 */
using System.Windows.Controls;
using System.Windows;

namespace SELLELIN.Controls
{
    public class ControlsControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
    }
}
