/*
 * Describes one row of a flattened tree: its depth, data item, expanded flag and child rows.
 * ChildrenCount counts all descendants recursively.
 */
using System.Collections.Generic;

namespace SELLELIN.Controls
{
	public class TreeListBoxInfo
	{
		private int level;
		private object dataItem;
		private bool isExpanded;
		private List<TreeListBoxInfo> childItems;

		public int Level
		{
			get { return this.level; }
		}

		public int ChildrenCount
		{
			get { return GetChildCount(this); }
		}

		private static int GetChildCount(TreeListBoxInfo info)
		{
			// Each child counts once, plus all of its own descendants: a node with two children,
			// one of which has three leaf children, gives 2 + 3 = 5.
			if ((info.childItems == null) || (info.childItems.Count == 0))
			{
				return 0;
			}

			int count = 0;
			foreach (TreeListBoxInfo childInfo in info.childItems)
			{
				count += GetChildCount(childInfo);
				count += 1;
			}

			return count;
		}

		public object DataItem
		{
			get { return this.dataItem; }
		}

		public bool IsExpanded
		{
			get { return this.isExpanded; }
			set { this.isExpanded = value; }
		}

		public List<TreeListBoxInfo> ChildItems
		{
			get
			{
				// The list is created on first access, so reading ChildItems on a leaf gives it an
				// empty list.
				if (this.childItems == null)
				{
					this.childItems = new List<TreeListBoxInfo>();
				}
				return this.childItems;
			}
		}

		public TreeListBoxInfo(int level, object dataItem)
		{
			this.level = level;
			this.dataItem = dataItem;
		}
	}
}
