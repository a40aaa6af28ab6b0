/*
 * Runs a bound command when the event of its enclosing trigger fires on a FrameworkElement. It
 * passes the element, the command, CommandParameter and the event's arguments together in an
 * EventToCommandArgs. As in the double-click behavior, the element's IsEnabled follows
 * Command.CanExecute(CommandParameter). That state is recomputed on attach, when Command or
 * CommandParameter changes, and on each CanExecuteChanged of the bound command.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace MvvmPearls.Interactivity.Triggers
{
    /// <summary>
    /// DataTriggers can only be fired by DataEvents.  The standard EventTrigger pales in functionality and HAS to be used from purely xaml.  The code solution in this file should give more coding options.
    /// https://stackoverflow.com/questions/15688521/eventtocommandtrigger-cant-work-for-mvvm
    /// </summary>
    public class EventToCommandTrigger : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter",
            typeof(object),
            typeof(EventToCommandTrigger),
            new PropertyMetadata(null, (s, e) =>
            {
                var thisTrigger = s as EventToCommandTrigger;
                if (thisTrigger == null)
                    return;

                // Values set before attachment are picked up by OnAttached instead.
                if (thisTrigger.AssociatedObject == null)
                    return;

                thisTrigger.EnableDisableElement();
            }));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(EventToCommandTrigger),
            new PropertyMetadata(null, (s, e) => OnCommandChanged(s as EventToCommandTrigger, e)));

        public object CommandParameter
        {
            get { return (object)GetValue(EventToCommandTrigger.CommandParameterProperty); }
            set { SetValue(EventToCommandTrigger.CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(EventToCommandTrigger.CommandProperty); }
            set { SetValue(EventToCommandTrigger.CommandProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            // A disabled element skips the command even if the event still reaches this action.
            if (IsAssociatedElementDisabled())
                return;

            ICommand command = Command;
            if (command != null)
            {
                if (command.CanExecute(CommandParameter))
                    command.Execute(new EventToCommandArgs(AssociatedObject, command, CommandParameter, (EventArgs)parameter));
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Covers values bound before the element was attached, which the property callbacks
            // skipped.
            EnableDisableElement();
        }

        static void OnCommandChanged(EventToCommandTrigger thisTrigger, DependencyPropertyChangedEventArgs e)
        {
            if (thisTrigger == null)
                return;

            // The old command's subscription is dropped first so only the current command drives
            // IsEnabled.
            if (e.OldValue != null)
                ((ICommand)e.OldValue).CanExecuteChanged -= thisTrigger.OnCommandCanExecuteChanged;

            ICommand newCommand = (ICommand)e.NewValue;
            if (newCommand != null)
                newCommand.CanExecuteChanged += thisTrigger.OnCommandCanExecuteChanged;

            thisTrigger.EnableDisableElement();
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

            // E.g. CanExecute returning false greys out the element and, through
            // IsAssociatedElementDisabled, blocks Invoke until a CanExecuteChanged turns it back
            // on.
            this.AssociatedObject.IsEnabled = this.Command.CanExecute(this.CommandParameter);
        }

        void OnCommandCanExecuteChanged(object sender, EventArgs e)
        {
            EnableDisableElement();
        }
    }
}
