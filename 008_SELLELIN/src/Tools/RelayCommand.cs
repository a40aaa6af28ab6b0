using System;
using System.Diagnostics;
using System.Windows.Input;

namespace SELLELIN.Tools
{
    /// <summary>
    /// An implementation of the command binding interface
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object>     _execute;
        private readonly Predicate<object>  _canExecute;
        /// <summary>
        /// m_evaluate keeps every CanExecuteChanged subscriber, so this setter can attach them to
        /// or detach them from RequerySuggested later.
        /// </summary>
        private         bool                m_invalidateOnCommand;
        private EventHandler                m_evaluate;

        #region Constructors
        /// <summary>
        /// Creates a new command that can always execute
        /// </summary>
        /// <param name="execute">The execution logic</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null, true)
        {
        }

        /// <summary>
        /// Create a command that always executes, and has a evaluation update option
        /// </summary>
        /// <param name="execute">The execution logic</param>
        /// <param name="update">If updating on command manager requery</param>
        public RelayCommand(Action<object> execute, bool update)
            : this(execute, null, update)
        {
        }

        /// <summary>
        /// Creates a new command with options to evaluate and update requery
        /// </summary>
        /// <param name="execute">The execution logic</param>
        /// <param name="canExecute">The execution status lambda</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
            :this (execute, canExecute, true)
        {
        }

        /// <summary>
        /// Creates a new command
        /// </summary>
        /// <param name="execute">The execution logic</param>
        /// <param name="canExecute">The execution status lambda</param>
        /// <param name="update">If updating on command manager requery</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute, bool update)
        {
            // canExecute may be null. In that case CanExecute always returns true.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;

            InvalidateOnCommandRequery = update;
        }
        #endregion
        /// <summary>
        /// Get or sets if the command should be invalidated on CommandManager Requery
        /// </summary>
        public bool InvalidateOnCommandRequery
        {
            get { return (m_invalidateOnCommand); }
            set
            {
                // Switching on hooks every current subscriber to RequerySuggested, and switching
                // off unhooks them. The flag is set only after that, so the add and remove
                // accessors stay in step.
                if (m_invalidateOnCommand != value)
                {
                    if (m_evaluate != null)
                    {
                        if (value)
                        {
                            foreach (Delegate d in m_evaluate.GetInvocationList())
                            {
                                EventHandler handler = (EventHandler)d;
                                CommandManager.RequerySuggested += handler;
                            }
                        }
                        else
                        {
                            foreach (Delegate d in m_evaluate.GetInvocationList())
                            {
                                EventHandler handler = (EventHandler)d;
                                CommandManager.RequerySuggested -= handler;
                            }
                        }
                    }
                    m_invalidateOnCommand = value;
                }
            }
        }

        #region ICommand Members
        /// <summary>
        /// Determines if the command can execute
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <returns>Returns if the command can execute</returns>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return (_canExecute == null ? true : _canExecute(parameter));
        }

        /// <summary>
        /// Event raised when requery has been suggested
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Subscribers are always recorded for Invalidate. They are forwarded to
            // RequerySuggested only while InvalidateOnCommandRequery is true.
            add
            {
                m_evaluate += value;
                if (InvalidateOnCommandRequery)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                m_evaluate -= value;
                if (InvalidateOnCommandRequery)
                    CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Raises the CanExecuteChanged event for all subscribers
        /// </summary>
        public void Invalidate()
        {
            if (m_evaluate != null)
                m_evaluate(this, EventArgs.Empty); ;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion
    }
}
