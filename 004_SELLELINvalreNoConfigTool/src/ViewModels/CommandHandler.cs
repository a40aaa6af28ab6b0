using System;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool.ViewModels {
    /// <summary>
    /// Wraps a pair of delegates as a WPF command; the command parameter is ignored by both
    /// CanExecute and Execute, so bindings cannot pass data in.
    /// </summary>
    public class CommandHandler : ICommand {
        private Action _action;
        private Func<bool> _canExecute;

        /// <summary>
        /// Creates instance of the command handler
        /// </summary>
        /// <param name="action">Action to be executed by the command</param>
        /// <param name="canExecute">A bolean property to containing current permissions to execute the command</param>
        public CommandHandler(Action action, Func<bool> canExecute) {
            _action = action;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on input and
        /// focus changes, so no manual raise is needed.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add {
                CommandManager.RequerySuggested += value;
            }
            remove {
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter) {
            return _canExecute();
        }

        public void Execute(object parameter) {
            _action();
        }
    }
}
