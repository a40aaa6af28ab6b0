/*
 * Runs a worker that takes four typed arguments, a progress sink and a cancellation token through
 * OperationWithProgressBase. Each constructor stores one of three worker shapes (returning a
 * value, returning a Task, or a callback) and passes the matching OperationType to the base. Start
 * packs the four arguments into an object array for the base Start, and the three overrides read
 * them back from m_lastParams through the GetParameter helpers at the same indices.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
    #region base classes
    public class OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, Arg4Type, ReturnType, ProgressArgsType> : OperationWithProgressBase<ReturnType, ProgressArgsType>
    {
        /// <summary>
        /// Only the field for the constructor that was used is set, and the other two stay null for
        /// the life of the instance.
        /// </summary>
        private Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken, ReturnType> m_delegateWorker;

        private Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken, Task<ReturnType>> m_taskWorker;

        /// <summary>
        /// The callback shape returns nothing. Instead of returning a value, it is handed CurrentID
        /// and this operation.
        /// </summary>
        private Action<Arg1Type, Arg2Type, Arg3Type, Arg4Type, int, OperationBase<ReturnType>, IProgress<ProgressArgsType>, CancellationToken> m_callbackWorker;

        public OperationWithProgress(Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        public OperationWithProgress(Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, IProgress<ProgressArgsType>, CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        public OperationWithProgress(Action<Arg1Type, Arg2Type, Arg3Type, Arg4Type, int, OperationBase<ReturnType>, IProgress<ProgressArgsType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        /// <summary>
        /// The order of this array fixes indices 0 to 3, which GetParameter1 to GetParameter4 read.
        /// </summary>
        public Task<ReturnType> Start(Arg1Type arg1, Arg2Type arg2, Arg3Type arg3, Arg4Type arg4)
        {
            var ret = Start(new object[] { arg1, arg2, arg3, arg4 });
            // The as cast yields null rather than throwing if the base Start returns anything
            // other than a Task<ReturnType>.
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            return m_delegateWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), ProgressReporter, m_cancelSource.Token);
        }

        protected override Task<ReturnType> StartTask()
        {
            return m_taskWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), ProgressReporter, m_cancelSource.Token);
        }

        protected override void StartWork()
        {
            m_callbackWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), CurrentID, this, ProgressReporter, m_cancelSource.Token);
        }

        /// <summary>
        /// Each helper casts its slot back to the declared type. A slot holding another type makes
        /// the cast fail at run time.
        /// </summary>
        private Arg1Type GetParameter1()
        {
            return (Arg1Type)m_lastParams[0];
        }

        private Arg2Type GetParameter2()
        {
            return (Arg2Type)m_lastParams[1];
        }

        private Arg3Type GetParameter3()
        {
            return (Arg3Type)m_lastParams[2];
        }

        private Arg4Type GetParameter4()
        {
            return (Arg4Type)m_lastParams[3];
        }
    } 
    #endregion
}
