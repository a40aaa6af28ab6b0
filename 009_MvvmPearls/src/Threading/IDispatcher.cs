/*
 * Runs actions on a background thread or on the UI thread, the latter either blocking or queued
 * with a returned operation handle.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;

namespace MvvmPearls.Threading
{
    public interface IDispatcher
    {
        DispatcherPriority DefaultPriority { get; set; }

        /// <summary>
        /// Progress and completion handlers use the ComponentModel delegate types, and the returned
        /// task exposes busy and cancellation state.
        /// </summary>
        IBackgroundTask ExecuteOnBackgroundThread(Action backgroundAction, RunWorkerCompletedEventHandler uiCallback, ProgressChangedEventHandler progressChanged);

        void ExecuteOnUIThread(Action uiAction, DispatcherPriority priority);
        IDispatcherOperation BeginExecuteOnUIThread(Action uiAction, DispatcherPriority priority);

        void ExecuteOnUIThread(Action uiAction);
        IDispatcherOperation BeginExecuteOnUIThread(Action uiAction);
    }
}
