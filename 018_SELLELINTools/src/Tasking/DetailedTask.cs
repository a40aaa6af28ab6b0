/*
 * Pairs a Task with a description and, optionally, a progress reporter and a cancellation source.
 * Each of the four constructors covers one combination and sets the HasProgress and CanCancel
 * flags to match.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools.Tasking
{
    public class DetailedTask<ProgressType>
    {
        public DetailedTask(Task task, string description)
        {
            Task = task;
            Description = description;
            HasProgress = false;
            Progress = null;
            CanCancel = false;
            Cancellation = null;
        }
        public DetailedTask(Task task, string description, IProgressReporter<ProgressType> progress)
        {
            Task = task;
            Description = description;
            // HasProgress is set from the constructor chosen, not from the argument, so passing
            // null here still yields true.
            HasProgress = true;
            Progress = progress;
            CanCancel = false;
            Cancellation = null;
        }

        public DetailedTask(Task task, string description, CancellationTokenSource cancellation)
        {
            Task = task;
            Description = description;
            HasProgress = false;
            Progress = null;
            // CanCancel is true even if the given source is null, because only the overload
            // decides it.
            CanCancel = true;
            Cancellation = cancellation;
        }
        public DetailedTask(Task task, string description, IProgressReporter<ProgressType> progress, CancellationTokenSource cancellation)
        {
            Task = task;
            Description = description;
            HasProgress = true;
            Progress = progress;
            CanCancel = true;
            Cancellation = cancellation;
        }

        /// <summary>
        /// Every property has a private setter, so the values fixed by the constructor cannot
        /// change afterwards.
        /// </summary>
        public Task Task { get; private set; }
        public string Description { get; private set; }
        public bool HasProgress { get; private set; }
        public IProgressReporter<ProgressType> Progress { get; private set; }
        public bool CanCancel { get; private set; }
        public CancellationTokenSource Cancellation { get; private set; }
    }
}
