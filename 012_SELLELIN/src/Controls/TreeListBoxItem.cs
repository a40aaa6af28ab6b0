using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.Controls
{
	/// <summary>
	/// Row of a TreeListBox. The tree is kept flat in the TreeListBox's composite collection:
	/// expanding a row inserts one TreeListBoxInfo per child of its data item right after it (one
	/// level deeper), collapsing removes them again with all their descendants. The state lives in
	/// the row's TreeListBoxInfo, so a recycled container shows the right state.
	/// </summary>
	public class TreeListBoxItem : ListBoxItem
	{
		/// <summary>
		/// Property of a data item that holds its children when the tree names none in
		/// ChildItemSourcePath; the trees of the config tool show UISchema nodes, whose shown
		/// children are FilteredChildren.
		/// </summary>
		private const string DefaultChildItemSourcePath = "FilteredChildren";

		private TreeListBoxInfo m_info;

		public static readonly DependencyProperty LevelProperty =
			DependencyProperty.Register("Level", typeof(int), typeof(TreeListBoxItem), new FrameworkPropertyMetadata(0));

		public static readonly DependencyProperty HideExpanderProperty =
			DependencyProperty.Register("HideExpander", typeof(bool), typeof(TreeListBoxItem), new FrameworkPropertyMetadata(true));

		public static readonly DependencyProperty IsExpandedProperty =
			DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeListBoxItem),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsExpandedChanged));

		public TreeListBoxItem(TreeListBox parent)
		{
			ParentTree = parent;
		}

		/// <summary>
		/// The tree this row belongs to.
		/// </summary>
		public TreeListBox ParentTree { get; private set; }

		/// <summary>
		/// Depth of the row (0 for a root).
		/// </summary>
		public int Level
		{
			get { return (int)GetValue(LevelProperty); }
			private set { SetValue(LevelProperty, value); }
		}

		/// <summary>
		/// True when the data item has no children to expand.
		/// </summary>
		public bool HideExpander
		{
			get { return (bool)GetValue(HideExpanderProperty); }
			private set { SetValue(HideExpanderProperty, value); }
		}

		public bool IsExpanded
		{
			get { return (bool)GetValue(IsExpandedProperty); }
			set { SetValue(IsExpandedProperty, value); }
		}

		/// <summary>
		/// Called by the TreeListBox before the row is shown for info.
		/// </summary>
		internal void PrepareItem(TreeListBoxInfo info)
		{
			// m_info is null while the expansion state is copied, so no rows are inserted: the
			// children of an expanded info are already in the composite collection.
			m_info = null;
			Level = info.Level;
			IsExpanded = info.IsExpanded;
			m_info = info;
			HideExpander = new HideExpanderConverter().Convert(GetChildren(info), typeof(bool), null, null) as bool? ?? true;
		}

		private static void OnIsExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var item = (TreeListBoxItem)sender;
			if (item.m_info == null || item.m_info.IsExpanded == (bool)e.NewValue)
				return;

			if ((bool)e.NewValue)
				item.Expand();
			else
				item.Collapse();
		}

		private void Expand()
		{
			var rows = ParentTree.CompositeChildCollection;
			int index = rows.IndexOf(m_info);
			m_info.IsExpanded = true;
			m_info.ChildItems.Clear();

			IEnumerable children = GetChildren(m_info);
			if (index < 0 || children == null)
				return;

			foreach (object child in children)
			{
				var childInfo = new TreeListBoxInfo(m_info.Level + 1, child);
				m_info.ChildItems.Add(childInfo);
				rows.Insert(++index, childInfo);
			}
		}

		private void Collapse()
		{
			var rows = ParentTree.CompositeChildCollection;
			int index = rows.IndexOf(m_info);
			if (index >= 0)
			{
				for (int count = m_info.ChildrenCount; count > 0 && index + 1 < rows.Count; --count)
				{
					rows.RemoveAt(index + 1);
				}
			}
			m_info.ChildItems.Clear();
			m_info.IsExpanded = false;
		}

		private IEnumerable GetChildren(TreeListBoxInfo info)
		{
			if (info == null || info.DataItem == null)
				return null;

			string path = ParentTree.ChildItemSourcePath ?? DefaultChildItemSourcePath;
			PropertyInfo property = info.DataItem.GetType().GetProperty(path);
			if (property == null)
				return null;
			return property.GetValue(info.DataItem, null) as IEnumerable;
		}
	}
}
