/*
 * Passes the new container and its row info to NewItemCreated handlers; TreeListBox raises the
 * event before the container is prepared with that info.
 */
using System;

namespace SELLELIN.Controls
{
	public class TreeListBoxItemCreatedEventArgs : EventArgs
	{
		private TreeListBoxItem newItem = null;
		private TreeListBoxInfo newItemInfo = null;

		public TreeListBoxItemCreatedEventArgs(TreeListBoxItem item, TreeListBoxInfo info)
		{
			this.newItem = item;
			this.newItemInfo = info;
		}

		public TreeListBoxItem NewItem
		{
			get { return this.newItem; }
		}

		public TreeListBoxInfo NewItemInfo
		{
			get { return this.newItemInfo; }
		}
	}
}
