/*
 * Makes the tree use NoScrollTreeViewItem containers at every depth. These containers swallow
 * bring-into-view requests, so selecting or focusing an item does not scroll the tree.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
    public class NoScrollTreeView : XMLTreeView, IXMLConvertable, IXMLExportable
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NoScrollTreeViewItem();
        }
    }

    public class NoScrollTreeViewItem : TreeViewItem
    {
        public NoScrollTreeViewItem()
            : base()
        {
            // Marking the request handled stops the enclosing ScrollViewer from scrolling to this
            // item.
            RequestBringIntoView += (sender, e) => { e.Handled = true; };
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NoScrollTreeViewItem();
        }
    }
}
