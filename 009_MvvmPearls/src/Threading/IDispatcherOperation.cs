/*
 * Handle to queued UI-thread work: abort it, wait for it, read its result, or watch its outcome
 * events.
 */
using System;
using System.Windows.Threading;

namespace MvvmPearls.Threading
{
    public interface IDispatcherOperation
    {
        Boolean Abort();
        void Wait();
        Object Result { get; }
        event EventHandler Aborted;
        event EventHandler Completed;
    }
}
