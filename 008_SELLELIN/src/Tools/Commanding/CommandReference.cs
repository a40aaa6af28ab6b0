/*
 * An ICommand that forwards to whatever command is set in its Command dependency property. Being a
 * Freezable, it can be placed in resources and bound, then used where a plain command is needed.
 * When Command changes, OnCommandChanged moves the CanExecuteChanged subscription from the old
 * command to the new one. Inner notifications are re-raised with this object as the sender.
 */
using System;

using System.Windows;
using System.Windows.Input;

namespace SELLELIN.Tools.Commanding
{
    public class CommandReference : Freezable, ICommand
    {
        public CommandReference()
        {
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand),
            typeof(CommandReference), new PropertyMetadata(OnCommandChanged));

        public bool CanExecute(object parameter)
        {
            // With no Command set, this reports false rather than failing.
            return Command != null && Command.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Requires Command to be set; with null this call throws.
            Command.Execute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        private static void OnCommandChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var commandReference = d as CommandReference;
            var oldCommand = e.OldValue as ICommand;
            var newCommand = e.NewValue as ICommand;

            // Detaching from the old command keeps it from raising this reference's event after it
            // has been replaced.
            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= commandReference.OnInnerCanExecuteChanged;
            }
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += commandReference.OnInnerCanExecuteChanged;
            }
        }

        private void OnInnerCanExecuteChanged(object sender, EventArgs e)
        {
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Freezable needs this factory to create instances when it clones or freezes.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new CommandReference();
        }
    }
}
