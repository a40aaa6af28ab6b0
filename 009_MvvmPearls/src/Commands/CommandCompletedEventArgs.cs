/*
 * Carries the command that finished and the parameter it ran with to CommandCompleted handlers, as
 * raised by DelegateCommandBase.Execute.
 */
using System;
using System.Windows.Input;

namespace MvvmPearls.Commands
{
    public class CommandCompletedEventArgs : EventArgs
    {
        public ICommand Command { get; private set; }
        public object CommandParameter { get; private set; }

        public CommandCompletedEventArgs(ICommand cmd, object param)
        {
            Command = cmd;
            CommandParameter = param;
        }
    }
}
