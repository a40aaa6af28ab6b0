/*
 * Tree view whose item containers, at every nesting level, are NoScrollTreeViewItem instances that
 * mark RequestBringIntoView as handled, so bring-into-view requests from items do not scroll the
 * view.
 */
using System.Windows;
using System.Windows.Controls;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
	public class NoScrollTreeView : XMLTreeView
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new NoScrollTreeViewItem();
		}
	}
	public class NoScrollTreeViewItem : TreeViewItem
	{
		public NoScrollTreeViewItem() : base()
		{
			this.RequestBringIntoView += (sender, e) => e.Handled = true;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new NoScrollTreeViewItem();
		}
	}
}
