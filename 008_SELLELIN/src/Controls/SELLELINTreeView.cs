using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace SELLELIN.Controls
{
    /// <summary>
    /// Tree view that raises its own double-click event and selects the item under the right mouse
    /// button.
    /// </summary>
    public class SELLELINTreeView : TreeView
    {
        public event MouseButtonEventHandler SELLELINMouseDoubleClick;

        public SELLELINTreeView()
            : base()
        {
            // for some reason TreeView does not bubble up standard events like MouseDoubleClick
            PreviewMouseDoubleClick += SELLELINPreviewMouseDoubleClick;
            // when right clicking over an empty part of the list box we need to select the item as well
            // this is of course not needed when using a List or Combo for selection
            MouseRightButtonDown += SELLELINTreeView_MouseRightButtonDown;
        }

        private void SELLELINTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click with no TreeViewItem above it leaves the selection as it is.
            TreeViewItem container = Tools.VisualUtility.FindVisualParent<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (container != null)
            {
                container.IsSelected = true;
            }
        }

        private void SELLELINPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click is marked handled before subscribers run. Handlers that skip
            // handled events will not see it further along the route, so SELLELINMouseDoubleClick
            // is the way to observe it.
            e.Handled = true;
            if (SELLELINMouseDoubleClick != null)
            {
                SELLELINMouseDoubleClick(sender, e);
            }
        }
    }
}
