using System.Windows;
using System.Windows.Controls;
using SELLELIN.Tools;
using System.Windows.Input;

namespace SELLELIN.Controls
{
	public class SELLELINTreeView : TreeView
	{
		public SELLELINTreeView()
		{
			// The preview double click is always handled here and re-raised as
			// SELLELINMouseDoubleClick, so items do not get their own double-click handling.
			this.PreviewMouseDoubleClick += new MouseButtonEventHandler(SELLELINPreviewMouseDoubleClick);
			this.MouseRightButtonDown += new MouseButtonEventHandler(SELLELINTreeView_MouseRightButtonDown);
		}

		/// <summary>
		/// Right-clicking an item selects it before any context menu opens.
		/// </summary>
		private void SELLELINTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			var potentialItem = VisualUtility.FindVisualParent<TreeViewItem>(e.OriginalSource as DependencyObject);
			if (potentialItem != null)
			{
				potentialItem.IsSelected = true;
			}
		}

		void SELLELINPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			if (this.SELLELINMouseDoubleClick != null)
			{
				this.SELLELINMouseDoubleClick(sender, e);
			}
		}

		public event MouseButtonEventHandler SELLELINMouseDoubleClick;
	};
}
