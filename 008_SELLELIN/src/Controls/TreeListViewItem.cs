/*
 * Row container for TreeListView that, during measure, gives its templated row presenter the
 * owning control's GridView columns, so every row lays out cells against the same columns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SELLELIN.Controls
{
    public class TreeListViewItem : TreeListBoxItem
    {
        static TreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
        }

        public TreeListViewItem(TreeListView parent) : base(parent)
        {
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var treeListView = ParentTree as TreeListView;
            // The template must supply a GridViewRowPresenter named PART_Row; otherwise the column
            // step is skipped.
            var row = GetTemplateChild("PART_Row") as GridViewRowPresenter;

            // Columns are assigned only while still null, so later measure passes leave them as
            // they are.
            if (treeListView.View != null && row != null && row.Columns == null)
            {
                row.Columns = treeListView.View.Columns;
            }
            return base.MeasureOverride(constraint);
        }
    }
}
