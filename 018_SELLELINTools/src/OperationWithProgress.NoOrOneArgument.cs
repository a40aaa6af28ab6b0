/*
 * Two progress-reporting operations, one with no start argument and one with a single argument,
 * each built from one of three worker forms: a synchronous function, a function that returns a
 * task, or a callback action. The constructor chosen fixes the OperationType passed to the base,
 * so only the matching worker field is set, and only the matching override (InvokeWorker,
 * StartTask or StartWork) is reached for it. Start passes its arguments to the inherited Start as
 * an object array, and the one-argument form reads its argument from m_lastParams when the worker
 * runs. Every worker receives the shared progress reporter and the current cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
    /// <summary>
    /// The progress-reporting operations with no and with one start argument.
    /// </summary>
    public class OperationWithProgress<ReturnType, ProgressArgsType> : OperationWithProgressBase<ReturnType, ProgressArgsType>
    {
        private Func<IProgress<ProgressArgsType>, CancellationToken, ReturnType> m_delegateWorker;

        private Func<IProgress<ProgressArgsType>, CancellationToken, Task<ReturnType>> m_taskWorker;

        /// <summary>
        /// The callback worker gets the run number and this operation, and must end the run by
        /// calling Complete with that number, because the run's task stays open until Complete is
        /// called or StartWork throws.
        /// </summary>
        private Action<int, OperationBase<ReturnType>, IProgress<ProgressArgsType>, CancellationToken> m_callbackWorker;

        public OperationWithProgress(Func<IProgress<ProgressArgsType>, CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        public OperationWithProgress(Func<IProgress<ProgressArgsType>, CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        public OperationWithProgress(Action<int, OperationBase<ReturnType>, IProgress<ProgressArgsType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        /// <summary>
        /// Start(object[]) returns a plain Task; the as cast gives null rather than throwing if the
        /// returned task is not a Task&lt;ReturnType&gt;.
        /// </summary>
        public Task<ReturnType> Start()
        {
            var ret = Start(new object[0]);
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            return m_delegateWorker(ProgressReporter, m_cancelSource.Token);
        }

        protected override Task<ReturnType> StartTask()
        {
            return m_taskWorker(ProgressReporter, m_cancelSource.Token);
        }

        protected override void StartWork()
        {
            // RunWorker increments CurrentID before it starts this task, so the callback receives
            // this run's number, and Complete ignores calls made with an older number.
            m_callbackWorker(CurrentID, this, ProgressReporter, m_cancelSource.Token);
        }
    }

    public class OperationWithProgress<Arg1Type, ReturnType, ProgressArgsType> : OperationWithProgressBase<ReturnType, ProgressArgsType>
    {
        private Func<Arg1Type, IProgress<ProgressArgsType>, CancellationToken, ReturnType> m_delegateWorker;

        private Func<Arg1Type, IProgress<ProgressArgsType>, CancellationToken, Task<ReturnType>> m_taskWorker;

        private Action<Arg1Type, int, OperationBase<ReturnType>, IProgress<ProgressArgsType>, CancellationToken> m_callbackWorker;

        public OperationWithProgress(Func<Arg1Type, IProgress<ProgressArgsType>, CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        public OperationWithProgress(Func<Arg1Type, IProgress<ProgressArgsType>, CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        public OperationWithProgress(Action<Arg1Type, int, OperationBase<ReturnType>, IProgress<ProgressArgsType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        public Task<ReturnType> Start(Arg1Type arg1)
        {
            var ret = Start(new object[] { arg1 });
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            return m_delegateWorker(GetParameter(), ProgressReporter, m_cancelSource.Token);
        }

        protected override Task<ReturnType> StartTask()
        {
            return m_taskWorker(GetParameter(), ProgressReporter, m_cancelSource.Token);
        }

        protected override void StartWork()
        {
            m_callbackWorker(GetParameter(), CurrentID, this, ProgressReporter, m_cancelSource.Token);
        }

        private Arg1Type GetParameter()
        {
            // The cast throws InvalidCastException if the stored parameter has a different type,
            // and it unboxes value-type arguments.
            return (Arg1Type)m_lastParams[0];
        }
    }
}
