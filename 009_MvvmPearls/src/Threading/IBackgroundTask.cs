/*
 * Start and cancel handle for background work, using the ComponentModel event types for progress
 * and completion.
 */
using System;
using System.ComponentModel;

namespace MvvmPearls.Threading
{
    public interface IBackgroundTask
    {
        void Start(object userState);
        void Cancel();
        bool IsBusy { get; }
        bool CancellationPending { get; }
        /// <summary>
        /// Starting is a plain EventHandler, unlike the two ComponentModel events below.
        /// </summary>
        event EventHandler Starting;
        event ProgressChangedEventHandler ProgressChanged;
        event RunWorkerCompletedEventHandler Completed;
    }
}
