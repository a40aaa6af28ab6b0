/*
 * Turns delegates into ICommand objects on top of DelegateCommandBase, which owns
 * CanExecuteChanged, requery wiring and completion notice. DelegateCommand<T1, T2> casts the
 * object parameter to T1 for the predicate and to T2 for the action, so a caller may test one
 * value and execute with another. DelegateCommand<T1> adapts single-type and parameterless
 * delegates onto it, and the non-generic DelegateCommand ignores the parameter. A missing
 * predicate means the command can always execute.
 */
using System;
using MvvmPearls.WeakEvents;


namespace MvvmPearls.Commands
{
    public class DelegateCommand<T1, T2> : DelegateCommandBase
    {
        public DelegateCommand(Action<T2> execute, Func<T1, bool> canExecute = null, bool update = true)
            : base(update)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            m_execute = execute;
            m_canExecute = canExecute;
        }

        public DelegateCommand(Action<T2> execute, bool update = true)
            : this(execute, null, update)
        { }

        /// <summary>
        /// Both arguments go through 'as' casts. An execute delegate of any other type becomes
        /// null, and the chained constructor throws ArgumentNullException. A canExecute of the
        /// wrong type quietly becomes null, which leaves the command always executable.
        /// </summary>
        public DelegateCommand(Delegate execute, Delegate canExecute = null, bool update = true)
            : this(execute as Action<T2>, canExecute as Func<T1, bool>, update)
        { }

        Action<T2> m_execute;
        Func<T1, bool> m_canExecute;

        protected override bool OnCanExecute(object parameter)
        {
            // A parameter that is not a T1 throws InvalidCastException here, e.g. a bound string
            // when T1 is int.
            return m_canExecute == null || m_canExecute((T1)parameter);
        }

        protected override void OnExecute(object parameter)
        {
            if (m_execute != null)
                m_execute((T2)parameter);
        }
    }

    public class DelegateCommand<T1> : DelegateCommand<T1, T1>
    {
        public DelegateCommand(Action<T1> execute, bool update = true)
            : base(execute, null, update)
        { }

        public DelegateCommand(Action<T1> execute, Func<T1, bool> canExecute, bool update = true)
            : base(execute, canExecute, update)
        { }

        /// <summary>
        /// The forms ViewModelBase.BuildCommands looks up for a command method whose parameter is
        /// on one side only: a parameterless preview, or a parameterless execute method.
        /// </summary>
        public DelegateCommand(Action<T1> execute, Func<bool> canExecute, bool update = true)
            : base(execute, canExecute == null ? null : new Func<T1, bool>(p => canExecute()), update)
        { }

        /// <summary>
        /// A null execute stays null rather than being wrapped, so the base constructor still
        /// throws ArgumentNullException.
        /// </summary>
        public DelegateCommand(Action execute, Func<T1, bool> canExecute, bool update = true)
            : base(execute == null ? null : new Action<T1>(p => execute()), canExecute, update)
        { }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null, bool update = true)
            : base(update)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            m_execute = execute;
            m_canExecute = canExecute;
        }

        public DelegateCommand(Action execute, bool update = true)
            : this(execute, null, update)
        { }

        /// <summary>
        /// As with the generic form, an execute that is not an Action turns into null and throws,
        /// and a canExecute that is not a Func&lt;bool&gt; is dropped.
        /// </summary>
        public DelegateCommand(Delegate execute, Delegate canExecute = null, bool update = true)
            : this(execute as Action, canExecute as Func<bool>, update)
        { }

        Action m_execute;
        Func<bool> m_canExecute;

        protected override bool OnCanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute();
        }

        protected override void OnExecute(object parameter)
        {
            if (m_execute != null)
                m_execute();
        }
    }
}
