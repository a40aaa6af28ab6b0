using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace SELLELIN.Tools.Commanding
{
    /// <summary>
    /// Holds the execute/can-execute handlers a view model registers for commands, and runs them
    /// when asked. Handled tells whether the command was registered here.
    /// </summary>
    public class CommandSink
    {
        private readonly Dictionary<ICommand, Action<object>> m_execute = new Dictionary<ICommand, Action<object>>();
        private readonly Dictionary<ICommand, Func<object, bool>> m_canExecute = new Dictionary<ICommand, Func<object, bool>>();

        /// <summary>
        /// Registers a command; without canExecute the command can always execute.
        /// </summary>
        public void RegisterCommand(ICommand command, Action<object> execute, Func<object, bool> canExecute = null)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            m_execute[command] = execute;
            m_canExecute[command] = canExecute ?? (param => true);

            try
            {
                RouteToSinks(command);
            }
            catch (System.IO.FileNotFoundException)
            {
                // PresentationCore is absent under Mono: the command is then run through
                // ExecuteCommand only.
            }
        }

        private static readonly HashSet<ICommand> s_routedCommands = new HashSet<ICommand>();

        /// <summary>
        /// The views name no binding for the commands their view models register, so one class
        /// binding per routed command hands it to the CommandSink that is the DataContext of an
        /// element on the command's route (bindings of the elements themselves come first).
        /// </summary>
        private static void RouteToSinks(ICommand command)
        {
            System.Windows.Input.RoutedCommand routed = command as System.Windows.Input.RoutedCommand;
            if (routed == null)
                return;
            lock (s_routedCommands)
            {
                if (!s_routedCommands.Add(routed))
                    return;
            }
            CommandManager.RegisterClassCommandBinding(typeof(System.Windows.FrameworkElement),
                new CommandBinding(routed, OnSinkCommandExecuted, OnSinkCommandCanExecute));
        }

        private static void OnSinkCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            CommandSink sink = (sender as System.Windows.FrameworkElement)?.DataContext as CommandSink;
            if (sink != null)
            {
                bool handled;
                sink.ExecuteCommand(e.Command, e.Parameter, out handled);
                e.Handled = handled;
            }
        }

        private static void OnSinkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            CommandSink sink = (sender as System.Windows.FrameworkElement)?.DataContext as CommandSink;
            if (sink != null)
            {
                bool handled;
                e.CanExecute = sink.CanExecuteCommand(e.Command, e.Parameter, out handled);
                e.Handled = handled;
            }
        }

        public virtual bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            Func<object, bool> canExecute;
            handled = m_canExecute.TryGetValue(command, out canExecute);
            return handled && canExecute(parameter);
        }

        public virtual void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            Action<object> execute;
            handled = m_execute.TryGetValue(command, out execute);
            if (handled)
            {
                execute(parameter);
            }
        }
    }
}
