/*
 * Describes one node of a tree shown as a flat list: its nesting level, its data item, an expanded
 * flag and a child list that is created on first access. ChildrenCount counts all descendants
 * recursively.
 */
using System.Collections.Generic;

namespace SELLELIN.Controls
{
  public class TreeListBoxInfo
  {
    
    private int level = -1;
    public int Level
    {
      get { return level; }
    }

    public int ChildrenCount
    {
      get { return GetChildCount(this); }
    }

    /// <summary>
    /// Counts every node at any depth below: each child adds one plus its own descendants. For
    /// example, two children, the first with one child, give 3.
    /// </summary>
    private static int GetChildCount(TreeListBoxInfo info)
    {
      if((info.childItems == null)|| (info.childItems.Count == 0))
        return 0;

      int count = 0;

      foreach (TreeListBoxInfo levelInfo in info.childItems)
      {
        count += GetChildCount(levelInfo);
        count++;
      }

      return count;
    }

    private object dataItem;
    public object DataItem
    {
      get { return dataItem; }
    }

    private bool isExpanded = false;
    public bool IsExpanded
    {
      get { return isExpanded; }
      set { isExpanded = value; }
    }

    private List<TreeListBoxInfo> childItems;
    public List<TreeListBoxInfo> ChildItems
    {
      get
      {
        // Created lazily, so leaf nodes without children carry no list.
        if (childItems == null)
          childItems = new List<TreeListBoxInfo>();

        return childItems;
      }
    }

    public TreeListBoxInfo(int level, object dataItem)
    {
      this.level = level;
      this.dataItem = dataItem;
    }
  }
}
