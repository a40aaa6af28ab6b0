/*
 * Event data pairing a newly created TreeListBoxItem with the TreeListBoxInfo node it was made
 * for; both are set once in the constructor and only read afterwards.
 */
using System;
using System.Windows;

namespace SELLELIN.Controls
{
  public class TreeListBoxItemCreatedEventArgs : EventArgs
  {
    private TreeListBoxItem newItem;
    public TreeListBoxItem NewItem
    {
      get { return newItem; }
    }

    private TreeListBoxInfo newItemInfo;
    public TreeListBoxInfo NewItemInfo
    {
      get { return newItemInfo; }
    }

    public TreeListBoxItemCreatedEventArgs(TreeListBoxItem item, TreeListBoxInfo info)
    {
      newItem = item;
      newItemInfo = info;
    }
  }
}
