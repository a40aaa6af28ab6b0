/*
 * Moves a Selector's selection to index 0 each time its ItemsSource property changes, listening
 * through a DependencyPropertyDescriptor value-changed handler added on attach and removed on
 * detach.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace MvvmPearls
{
    public class SelectFirstItemBehavior : Behavior<Selector>
    {
        private DependencyPropertyDescriptor m_descriptor;

        public SelectFirstItemBehavior()
        {
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            m_descriptor = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(Selector));
            m_descriptor.AddValueChanged(AssociatedObject, new EventHandler(OnItemsSourceChanged));
        }

        public void OnItemsSourceChanged(object sender, EventArgs e)
        {
            // Runs for every ItemsSource change, including a change to null.
            AssociatedObject.SelectedIndex = 0;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // A new delegate instance still removes the handler, because delegates compare equal
            // when their target and method match.
            m_descriptor.RemoveValueChanged(AssociatedObject, new EventHandler(OnItemsSourceChanged));
            m_descriptor = null;
        }
    }
}
