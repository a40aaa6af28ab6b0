/*
 * Exposes a TreeView's selected item through a bindable SelectedItem dependency property. Tree
 * selection changes flow into the property through SelectedItemChanged. A value set on the
 * property only selects something in the tree when that value is itself a TreeViewItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace MvvmPearls.Interactivity.Behaviors
{
    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(BindableSelectedItemBehavior),
            new UIPropertyMetadata(null, OnSelectedItemChanged));

        public object SelectedItem
        {
            get { return (object)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Any value that is not a TreeViewItem, such as a bound data object, is ignored here and
        /// selects nothing.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = e.NewValue as TreeViewItem;

            if (item != null)
            {
                // Selecting the item raises the tree's SelectedItemChanged, which writes the same
                // value back into SelectedItem.
                item.SetValue(TreeViewItem.IsSelectedProperty, true);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // The guard skips unsubscribing when no TreeView is attached.
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.SelectedItem = e.NewValue;
        }
    }
}
