using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Runs a worker that returns a value as a tracked operation. The worker form (delegate, task or
    /// callback) is given by the OperationType; subclasses supply the typed workers and arguments.
    /// </summary>
    public abstract class OperationBase<ReturnType> : ProcessOperationBase
    {
        private OperationType m_type;
        private Task<ReturnType> m_task;
        private TaskCompletionSource<ReturnType> m_callbackSource;

        public OperationBase(OperationType opType, DuplicateProcessMode duplicateMode)
            : base(duplicateMode)
        {
            m_type = opType;
        }

        public event EventHandler<EventArgs<ReturnType>> Finished;

        /// <summary>
        /// The task of the current (or last) run; it ends after the run's events were raised.
        /// </summary>
        public Task<ReturnType> Task { get { return m_task; } }

        /// <summary>
        /// Number of the current run; the callback form hands it to Complete.
        /// </summary>
        public int CurrentID { get; private set; }

        protected abstract ReturnType InvokeWorker();
        protected abstract Task<ReturnType> StartTask();
        protected abstract void StartWork();

        /// <summary>
        /// Ends the run of a callback-form worker. Calls for a run other than the current one are ignored.
        /// </summary>
        public void Complete(int id, ReturnType result)
        {
            var source = GetCallbackSource(id);
            if (source != null)
                source.TrySetResult(result);
        }

        /// <summary>
        /// Ends the run of a callback-form worker with an error; an OperationCanceledException ends it as cancelled.
        /// </summary>
        public void Complete(int id, Exception error)
        {
            var source = GetCallbackSource(id);
            if (source == null)
                return;
            if (error is OperationCanceledException)
                source.TrySetCanceled();
            else
                source.TrySetException(error);
        }

        private TaskCompletionSource<ReturnType> GetCallbackSource(int id)
        {
            lock (GetLock())
                return id == CurrentID ? m_callbackSource : null;
        }

        private Task<ReturnType> RunWorker()
        {
            CancellationToken token = m_cancelSource.Token;
            CurrentID++;

            switch (m_type)
            {
                case OperationType.Delegate:
                    return Factory.StartNew(() => InvokeWorker(), token);
                case OperationType.Task:
                    return Factory.StartNew(() => StartTask(), token).Unwrap();
                default:
                    var source = new TaskCompletionSource<ReturnType>();
                    m_callbackSource = source;
                    Factory.StartNew(() => StartWork(), token).ContinueWith(t =>
                    {
                        if (t.IsCanceled)
                            source.TrySetCanceled();
                        else
                            source.TrySetException(t.Exception.InnerExceptions);
                    }, TaskContinuationOptions.NotOnRanToCompletion);
                    return source.Task;
            }
        }

        /// <summary>
        /// Keeps the task that ends once the worker has ended and its end was handled.
        /// </summary>
        private Task<ReturnType> SetTask(Task<ReturnType> work)
        {
            m_task = work.ContinueWith(t =>
            {
                if (t.IsCanceled || t.IsFaulted)
                    HandleCancelOrFault(t);
                else
                    Finish(t.Result);
                return t;
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).Unwrap();
            return m_task;
        }

        protected override Task CreateTask()
        {
            return SetTask(RunWorker());
        }

        /// <summary>
        /// The replacement starts once the cancelled run has ended.
        /// </summary>
        protected override Task AppendTask()
        {
            return SetTask(m_task.ContinueWith(t => RunWorker(), TaskScheduler.Default).Unwrap());
        }

        protected override Task GetTask()
        {
            return m_task;
        }

        /// <summary>
        /// Ends the process when all tasks have ended, with the result of the newest one.
        /// </summary>
        protected override void SaveJointTask(List<Task> tasks)
        {
            CancellationToken jointToken = m_cancelJointTask.Token;
            Task[] all = tasks.ToArray();

            m_task = System.Threading.Tasks.Task.Factory.ContinueWhenAll(all, ended =>
            {
                var last = (Task<ReturnType>)ended[ended.Length - 1];
                lock (GetLock())
                {
                    if (jointToken.IsCancellationRequested)
                        return last;
                    ClearTaskList();
                }

                var faulted = ended.FirstOrDefault(t => t.IsFaulted);
                if (FailOnAnyFault && faulted != null)
                    HandleCancelOrFault(faulted);
                else if (last.IsCanceled || last.IsFaulted)
                    HandleCancelOrFault(last);
                else
                    Finish(last.Result);
                return last;
            }, jointToken).Unwrap();
        }

        protected override void FireFinishedEvent(object result = null)
        {
            EventHandlerUtility.Raise(Finished, this, new EventArgs<ReturnType>((ReturnType)result));
        }

        protected override void OnCleanUp()
        {
            m_callbackSource = null;
        }
    }

    /// <summary>
    /// Operation whose worker reports progress; each report is raised again as ProgressReported.
    /// </summary>
    public abstract class OperationWithProgressBase<ReturnType, ProgressArgsType> : OperationBase<ReturnType>, IProgressReporter<ProgressArgsType>
    {
        private IProgress<ProgressArgsType> m_progress;

        public OperationWithProgressBase(OperationType opType, DuplicateProcessMode duplicateMode)
            : base(opType, duplicateMode)
        {}

        public event ContraVarEventHandler<IEventArgs<ProgressArgsType>> ProgressReported;

        /// <summary>
        /// Created on start-up, so reports are raised on the context of the thread that started the operation.
        /// </summary>
        protected override void OnStartUp()
        {
            m_progress = new Progress<ProgressArgsType>(OnReportProgress);
        }

        private void OnReportProgress(ProgressArgsType progressArgs)
        {
            var reported = ProgressReported;
            if (reported != null)
                reported(this, new EventArgs<ProgressArgsType>(progressArgs));
        }

        protected IProgress<ProgressArgsType> ProgressReporter { get { return m_progress; } }
    }
}
