/*
 * Base for delegate-backed commands: subclasses supply OnCanExecute and OnExecute. This class
 * keeps the CanExecuteChanged subscribers in m_evaluate. When InvalidateOnCommandRequery is on, it
 * also hands each subscriber to CommandManager.RequerySuggested, so WPF's global requeries refresh
 * them. Invalidate raises only the locally held subscribers. After each Execute it marks the
 * command complete and raises CommandCompleted through a weak delegate event.
 */
using System;
using System.Windows.Input;
using MvvmPearls.WeakEvents;


namespace MvvmPearls.Commands
{
    public abstract class DelegateCommandBase : ICommand, ICompletionAwareCommand
    {
        public DelegateCommandBase(bool update)
        {
            // At construction m_evaluate is still null, so this only records the flag; handlers
            // added later follow it in the CanExecuteChanged accessors.
            InvalidateOnCommandRequery = update;
        }

        private bool m_invalidateOnCommand = false;
        private EventHandler m_evaluate;

        public event EventHandler<CommandCompletedEventArgs> CommandCompleted
        {
            add { m_completedEvent.Add(value); }
            remove { m_completedEvent.Remove(value); }
        }
        /// <summary>
        /// Set to true by the first Execute; nothing in this class sets it back to false.
        /// </summary>
        public bool IsCommandComplete { get; private set; }

        WeakDelegateEvent<EventHandler<CommandCompletedEventArgs>> m_completedEvent = new WeakDelegateEvent<EventHandler<CommandCompletedEventArgs>>();

        public bool CanExecute(object parameter)
        {
            return OnCanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // The action runs before completion is flagged and announced, so CommandCompleted
            // handlers see its effects; if OnExecute throws, neither happens.
            OnExecute(parameter);
            IsCommandComplete = true;
            m_completedEvent.Raise(this, new CommandCompletedEventArgs(this, parameter));
        }

        public bool InvalidateOnCommandRequery
        {
            get { return m_invalidateOnCommand; }
            set
            {
                // Only a real change moves handlers; without this check, setting true twice would
                // subscribe each handler to RequerySuggested twice.
                if (m_invalidateOnCommand != value)
                {
                    if (m_evaluate != null)
                    {
                        //Currently this is not weak because it hadles specifically unsubscribing from the CommandManager's event, so that is felt to be weak enough.
                        if (value)
                        {
                            // Turning the flag on puts every already-attached subscriber on
                            // RequerySuggested too. Turning it off takes them off, so later
                            // requeries stop reaching them while Invalidate still does.
                            var handlers = m_evaluate.GetInvocationList();
                            foreach (var h in handlers)
                            {
                                var handler = (EventHandler)h;
                                AddRequerySuggested(handler);
                            }
                        }
                        else
                        {
                            var handlers = m_evaluate.GetInvocationList();
                            foreach (var h in handlers)
                            {
                                var handler = (EventHandler)h;
                                RemoveRequerySuggested(handler);
                            }
                        }
                    }
                    m_invalidateOnCommand = value;
                }
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add 
            { 
                m_evaluate += value;
                // Subscribers are kept in m_evaluate whatever the flag, so a later change of
                // InvalidateOnCommandRequery can move them on or off RequerySuggested.
                if (this.InvalidateOnCommandRequery)
                    AddRequerySuggested(value);
            }
            remove
            {
                m_evaluate -= value;
                if (this.InvalidateOnCommandRequery)
                    RemoveRequerySuggested(value);
            }
        }

        // CommandManager (PresentationCore) is touched only in these two methods, so the
        // methods above also run where PresentationCore cannot be loaded (Mono) while no
        // handler follows CommandManager's requeries.
        static void AddRequerySuggested(EventHandler handler)
        {
            CommandManager.RequerySuggested += handler;
        }

        static void RemoveRequerySuggested(EventHandler handler)
        {
            CommandManager.RequerySuggested -= handler;
        }

        protected abstract bool OnCanExecute(object parameter);

        protected abstract void OnExecute(object parameter);

        public void Invalidate()
        {
            if (m_evaluate != null)
                m_evaluate(this, EventArgs.Empty);
        }
    }
}
