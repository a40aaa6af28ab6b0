/*
 * Command contract that reports completion through an event and a completion flag.
 */
using System;

namespace MvvmPearls.Commands
{
    public interface ICompletionAwareCommand
    {
        event EventHandler<CommandCompletedEventArgs> CommandCompleted;
        bool IsCommandComplete { get; }
    }
}
