/*
 * HideExpanderConverter reports whether a bound collection should be treated as having no
 * children. TreeListView is a TreeListBox that makes TreeListViewItem containers, each holding a
 * reference to the view. The view keeps one GridView. Each item hands that GridView's columns to
 * its PART_Row presenter when it is measured, so every row lays out against the same column set.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.ComponentModel.Design;
using System.Windows.Controls.Primitives;

namespace SELLELIN.Controls
{
    class HideExpanderConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(
            object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A value that is not an IEnumerable, including null, falls through and yields true.
            var list = value as System.Collections.IEnumerable;
            if (list != null)
            {
                var enumerator = list.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    // Only the first element is inspected: an empty list gives true, a first item
                    // of null gives true, and any other first item gives false.
                    return enumerator.Current == null;
                }
            }
            return true;
        }

        public object ConvertBack(
            object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
    public class TreeListView : TreeListBox
    {
        static TreeListView()
        {
            // Points the default style lookup at a style keyed by this type rather than the
            // TreeListBox one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        /// <summary>
        /// Starts as an empty GridView, so View is non-null unless a caller assigns null.
        /// </summary>
        private GridView m_view = new GridView();
        public TreeListView()
            : base()
        {
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Passing this view lets the item find its ParentTree, which MeasureOverride casts
            // back to TreeListView.
            return new TreeListViewItem(this);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is TreeListViewItem)
                return true;
            return false;
        }

        public GridView View
        {
            get { return this.m_view; }
            set { this.m_view = value; }
        }

    }
    public class TreeListViewItem : TreeListBoxItem
    {
        static TreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
        }
        public TreeListViewItem(TreeListView parent)
            : base(parent)
        {

        }

        protected override Size MeasureOverride(Size constraint)
        {
            TreeListView view = this.ParentTree as TreeListView;

            GridViewRowPresenter header = this.GetTemplateChild("PART_Row") as GridViewRowPresenter;

            // ParentTree must be a TreeListView here, because view is used without a null check.
            // The columns are copied only while the presenter has none, so later measures leave
            // them alone.
            if (view.View != null && header != null && header.Columns == null)
            {
                header.Columns = view.View.Columns;
            }

            return base.MeasureOverride(constraint);
        }
    }
}
