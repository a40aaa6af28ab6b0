/*
 * Declares ten static routed UI commands with no input gestures: four for triggers and six for
 * endpoints. The first constructor argument is the menu text and the second is the command name.
 * Handlers are attached where the commands are bound, not here.
 */
using System.Windows.Input;

namespace SELLELIN.valreNo.valreNoManager
{
    /// <summary>
    /// The commands of the trigger and endpoint status lists (TriggersEndpointsStatusContent.xaml
    /// binds each to its Executed/CanExecute handler).
    /// </summary>
    public static class StatusCommands
    {
        /// <summary>
        /// Trigger and endpoint commands share menu texts such as Start and Stop but are separate
        /// instances with distinct names, so a handler bound to one list's command never answers
        /// the other's.
        /// </summary>
        public static readonly RoutedUICommand StartTrigger = new RoutedUICommand("Start", "StartTrigger", typeof(StatusCommands));
        public static readonly RoutedUICommand StopTrigger = new RoutedUICommand("Stop", "StopTrigger", typeof(StatusCommands));
        public static readonly RoutedUICommand ResetTriggerStatistics = new RoutedUICommand("Reset Statistics", "ResetTriggerStatistics", typeof(StatusCommands));
        public static readonly RoutedUICommand ViewTriggerLog = new RoutedUICommand("View Log", "ViewTriggerLog", typeof(StatusCommands));
        public static readonly RoutedUICommand StartEndpoint = new RoutedUICommand("Start", "StartEndpoint", typeof(StatusCommands));
        public static readonly RoutedUICommand StopEndpoint = new RoutedUICommand("Stop", "StopEndpoint", typeof(StatusCommands));
        public static readonly RoutedUICommand ResetEndpointStatistics = new RoutedUICommand("Reset Statistics", "ResetEndpointStatistics", typeof(StatusCommands));
        /// <summary>
        /// FlushQueue and ResetFailover apply only to endpoints and have no trigger counterpart.
        /// </summary>
        public static readonly RoutedUICommand FlushQueue = new RoutedUICommand("Flush Messages", "FlushQueue", typeof(StatusCommands));
        public static readonly RoutedUICommand ResetFailover = new RoutedUICommand("Reset Failover", "ResetFailover", typeof(StatusCommands));
        public static readonly RoutedUICommand ViewEndpointLog = new RoutedUICommand("View Log", "ViewEndpointLog", typeof(StatusCommands));
    }
}
