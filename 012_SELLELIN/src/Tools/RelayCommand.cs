/*
 * ICommand that forwards Execute and CanExecute to delegates given at construction, and keeps its
 * own list of CanExecuteChanged subscribers so they can be raised on demand through Invalidate.
 * When InvalidateOnCommandRequery is on, the same subscribers are also attached to
 * CommandManager.RequerySuggested, so WPF's automatic requery raises them too. Turning the flag
 * off or on later moves the handlers already attached.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace SELLELIN.Tools
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action<object> _execute;
        readonly Predicate<object> _canExecute;
        #endregion // Fields

        #region Properties
        bool m_invalidateOnCommand;
        /// <summary>
        /// Every CanExecuteChanged subscriber, kept whether or not requery forwarding is enabled;
        /// Invalidate raises it directly and the flag setter uses it to attach or detach handlers.
        /// </summary>
        EventHandler m_evaluate;
        /// <summary>
        /// Gets or sets whether the CanExecuteChanged handlers are fired every time the command requery is triggered.
        /// </summary>
        public bool InvalidateOnCommandRequery
        {
            get { return m_invalidateOnCommand; }
            set
            {
                // Setting the same value again does nothing, which keeps a handler from being
                // attached to RequerySuggested twice.
                if (m_invalidateOnCommand != value)
                {
                    if (m_evaluate != null)
                    {
                        if (value)
                        {
                            // Each subscriber is added separately, so the detach branch can remove
                            // them one by one as well.
                            foreach (var del in m_evaluate.GetInvocationList())
                            {
                                CommandManager.RequerySuggested += del as EventHandler;
                            }
                        }
                        else
                        {
                            foreach (var del in m_evaluate.GetInvocationList())
                            {
                                CommandManager.RequerySuggested -= del as EventHandler;
                            }
                        }
                    }

                    m_invalidateOnCommand = value;
                }
            }
        }
        #endregion // Properties

        #region Constructors
        public RelayCommand(Action<object> execute) : this(execute, null, true) { }

        public RelayCommand(Action<object> execute, bool update) : this(execute, null, update) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute) : this(execute, canExecute, true) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, bool update)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
            // Going through the property rather than the field: no handlers exist yet, so only the
            // flag changes, and since the field starts false, passing false is a no-op.
            InvalidateOnCommandRequery = update;
        }
        #endregion // Constructors

        #region ICommand Members

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always execute.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether
        /// or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                m_evaluate += value;
                // The flag is read at subscribe and unsubscribe time; a handler added while it is
                // on and removed after it was turned off was already detached from
                // RequerySuggested by the setter.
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

        public void Invalidate()
        {
            // Raises every subscriber with this command as sender, independent of the requery
            // flag.
            if (m_evaluate != null)
                m_evaluate(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
            // CanExecute is not consulted here.
            _execute(parameter);
        }
        #endregion // ICommand Members
    }
    
}
