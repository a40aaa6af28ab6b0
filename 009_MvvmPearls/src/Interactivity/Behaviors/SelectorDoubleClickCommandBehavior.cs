/*
 * Lets a Selector run a command when one of its items is double-clicked. The double-click handler
 * walks from the clicked element to its item container and maps that to the data item. It passes
 * the item, the command, CommandParameter and the mouse event inside an EventToCommandArgs to
 * Execute. Meanwhile the Selector's IsEnabled is kept equal to
 * Command.CanExecute(CommandParameter). That value is re-evaluated on attach, on changes to either
 * property and on each CanExecuteChanged of the bound command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace MvvmPearls.Interactivity.Behaviors
{
    public class SelectorDoubleClickCommandBehavior : Behavior<Selector>
    {
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter",
            typeof(object),
            typeof(SelectorDoubleClickCommandBehavior),
            new PropertyMetadata(null, (s, e) =>
            {
                var thisBehaviour = s as SelectorDoubleClickCommandBehavior;
                if (thisBehaviour == null)
                    return;

                // Before attachment there is no element to enable; OnAttached evaluates the state
                // once there is one.
                if (thisBehaviour.AssociatedObject == null)
                    return;

                thisBehaviour.EnableDisableElement();
            }));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(SelectorDoubleClickCommandBehavior),
            new PropertyMetadata(null, (s, e) => OnCommandChanged(s as SelectorDoubleClickCommandBehavior, e)));

        public object CommandParameter
        {
            get { return (object)GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseDoubleClick += AssociatedObject_MouseDoubleClick;
            EnableDisableElement();
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseDoubleClick -= AssociatedObject_MouseDoubleClick;
        }

        void AssociatedObject_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var originalSource = e.OriginalSource as DependencyObject;
            if (itemsControl == null || originalSource == null)
                return;

            // ContainerFromElement returns the item container holding the clicked element, or null
            // when the click landed outside any item.
            var itemContainer = System.Windows.Controls.ItemsControl.ContainerFromElement(sender as System.Windows.Controls.ItemsControl, e.OriginalSource as DependencyObject);
            if (itemContainer == null || itemContainer == DependencyProperty.UnsetValue)
                return;

            var clickedItem = itemsControl.ItemContainerGenerator.ItemFromContainer(itemContainer);
            if (clickedItem != null)
                this.Invoke(clickedItem, e);
        }

        static void OnCommandChanged(SelectorDoubleClickCommandBehavior thisBehaviour, DependencyPropertyChangedEventArgs e)
        {
            if (thisBehaviour == null)
                return;

            // Unhooking the old command keeps a replaced command from still toggling this
            // element's IsEnabled.
            if (e.OldValue != null)
                ((ICommand)e.OldValue).CanExecuteChanged -= thisBehaviour.OnCommandCanExecuteChanged;

            ICommand newCommand = (ICommand)e.NewValue;
            if (newCommand != null)
                newCommand.CanExecuteChanged += thisBehaviour.OnCommandCanExecuteChanged;

            thisBehaviour.EnableDisableElement();
        }

        bool IsAssociatedElementDisabled()
        {
            return this.AssociatedObject != null && !this.AssociatedObject.IsEnabled;
        }

        /// <summary>
        /// Enables/Disables the element to which the behavior is attached, depending on the CommandParameter's CanExecute value.
        /// </summary>
        void EnableDisableElement()
        {
            if (this.AssociatedObject == null)
                return;

            if (this.Command == null)
                return;

            // Disables the whole Selector, not just one item, whenever the command reports it
            // cannot execute for the current CommandParameter.
            this.AssociatedObject.IsEnabled = this.Command.CanExecute(this.CommandParameter);
        }

        void OnCommandCanExecuteChanged(object sender, EventArgs e)
        {
            EnableDisableElement();
        }

        protected void Invoke(object clickedItem, MouseButtonEventArgs parameter)
        {
            // Skipped while the Selector is disabled, which EnableDisableElement sets when
            // CanExecute was last false.
            if (IsAssociatedElementDisabled())
                return;

            ICommand command = Command;
            if (command != null)
            {
                if (command.CanExecute(CommandParameter))
                    command.Execute(new MvvmPearls.Interactivity.Triggers.EventToCommandArgs(clickedItem, command, CommandParameter, parameter));
            }
        }
    }
}
