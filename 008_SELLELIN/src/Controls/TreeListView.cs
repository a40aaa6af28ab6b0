/*
 * Tree list control that wraps each item in a TreeListViewItem built with a reference back to this
 * control, and holds a GridView whose columns those items take up during measure.
 */
using System.Windows.Controls;
using System.Windows;

namespace SELLELIN.Controls
{
    public class TreeListView : TreeListBox
    {
        static TreeListView()
        {
            // The default style is looked up by this type, so a theme style keyed to TreeListView
            // applies.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }


        private GridView m_view = new GridView();

        public TreeListView()
        {
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem(this);
        }

        /// <summary>
        /// Only items that already are TreeListViewItem serve as their own container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            if (item is TreeListViewItem)
            {
                return true;
            }
            return false;
        }

        public System.Windows.Controls.GridView View
        {
            get { return m_view; }
            set { m_view = value; }
        }
    }
}
