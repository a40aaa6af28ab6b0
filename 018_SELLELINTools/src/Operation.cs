/*
 * Five generic classes adapt a worker that takes zero to four typed arguments plus a cancellation
 * token to OperationBase, whose Start works on an untyped object array. A typed Start packs its
 * arguments into that array in order and casts the result back to Task<ReturnType>. The overrides
 * InvokeWorker, StartTask and StartWork read the arguments back from m_lastParams by position and
 * pass them, with the token of m_cancelSource, to the worker. Each constructor stores one worker
 * and tells the base which of the three forms it is.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Operations without progress, with zero to four start arguments; each wraps its worker in one of
    /// the three forms of OperationType.
    /// </summary>
    public class Operation<ReturnType> : OperationBase<ReturnType>
    {
        /// <summary>
        /// Only one of the three worker fields is set, by the constructor that matches the form.
        /// The other two stay null, so the override for another form would call a null delegate.
        /// </summary>
        private Func<CancellationToken, ReturnType> m_delegateWorker;

        private Func<CancellationToken, Task<ReturnType>> m_taskWorker;

        private Action<int, OperationBase<ReturnType>, CancellationToken> m_callbackWorker;

        /// <summary>
        /// Takes a synchronous worker: the base is told OperationType.Delegate, and InvokeWorker
        /// returns the worker's value. duplicateMode goes to the base unchanged, with ReturnCurrent
        /// when the caller gives none.
        /// </summary>
        public Operation(Func<CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        /// <summary>
        /// Takes a worker that returns its own Task, which is reached through StartTask.
        /// </summary>
        public Operation(Func<CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        /// <summary>
        /// Takes a worker that returns nothing. StartWork calls it with CurrentID and this
        /// operation as well as the token.
        /// </summary>
        public Operation(Action<int, OperationBase<ReturnType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        /// <summary>
        /// Passes an empty array rather than null, so the base sees zero arguments. The as cast
        /// yields null instead of throwing if the base returns anything other than a
        /// Task&lt;ReturnType&gt;.
        /// </summary>
        public Task<ReturnType> Start()
        {
            var ret = Start(new object[0]);
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            // Reads m_cancelSource at the moment of the call, so the worker gets the token the
            // base holds then.
            return m_delegateWorker(m_cancelSource.Token);
        }

        protected override Task<ReturnType> StartTask()
        {
            return m_taskWorker(m_cancelSource.Token);
        }

        /// <summary>
        /// Runs for the callback form. It returns as soon as the worker call returns, whatever work
        /// that worker left running.
        /// </summary>
        protected override void StartWork()
        {
            m_callbackWorker(CurrentID, this, m_cancelSource.Token);
        }
    }

    /// <summary>
    /// The one-argument form: the same three workers, each taking the argument first.
    /// </summary>
    public class Operation<Arg1Type, ReturnType> : OperationBase<ReturnType>
    {
        private Func<Arg1Type, CancellationToken, ReturnType> m_delegateWorker;

        private Func<Arg1Type, CancellationToken, Task<ReturnType>> m_taskWorker;

        private Action<Arg1Type, int, OperationBase<ReturnType>, CancellationToken> m_callbackWorker;

        public Operation(Func<Arg1Type, CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        public Operation(Func<Arg1Type, CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        public Operation(Action<Arg1Type, int, OperationBase<ReturnType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        public Task<ReturnType> Start(Arg1Type arg1)
        {
            // A value-type arg1 is boxed into the object array here and unboxed with the same type
            // in GetParameter, so the round trip keeps its value.
            var ret = Start(new object[] { arg1 });
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            return m_delegateWorker(GetParameter(), m_cancelSource.Token);
        }

        /// <summary>
        /// Returns the worker's task as it is, so its completion and result are the worker's own.
        /// </summary>
        protected override Task<ReturnType> StartTask()
        {
            return m_taskWorker(GetParameter(), m_cancelSource.Token);
        }

        protected override void StartWork()
        {
            m_callbackWorker(GetParameter(), CurrentID, this, m_cancelSource.Token);
        }

        /// <summary>
        /// Reads back position 0 of the parameters the base keeps from Start. The cast throws if
        /// that slot holds a value of another type.
        /// </summary>
        private Arg1Type GetParameter()
        {
            return (Arg1Type)m_lastParams[0];
        }
    }

    /// <summary>
    /// The two-argument form: the arguments keep Start's order at positions 0 and 1.
    /// </summary>
    public class Operation<Arg1Type, Arg2Type, ReturnType> : OperationBase<ReturnType>
    {
        private Func<Arg1Type, Arg2Type, CancellationToken, ReturnType> m_delegateWorker;

        private Func<Arg1Type, Arg2Type, CancellationToken, Task<ReturnType>> m_taskWorker;

        private Action<Arg1Type, Arg2Type, int, OperationBase<ReturnType>, CancellationToken> m_callbackWorker;

        public Operation(Func<Arg1Type, Arg2Type, CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        public Operation(Func<Arg1Type, Arg2Type, CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        public Operation(Action<Arg1Type, Arg2Type, int, OperationBase<ReturnType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        public Task<ReturnType> Start(Arg1Type arg1, Arg2Type arg2)
        {
            // The array order must match GetParameter1 and GetParameter2. Swapping them would pass
            // arg2 as arg1, or throw in the cast when the types differ.
            var ret = Start(new object[] { arg1, arg2 });
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            return m_delegateWorker(GetParameter1(), GetParameter2(), m_cancelSource.Token);
        }

        protected override Task<ReturnType> StartTask()
        {
            return m_taskWorker(GetParameter1(), GetParameter2(), m_cancelSource.Token);
        }

        protected override void StartWork()
        {
            // The callback gets both arguments, then CurrentID, this operation and the token, in
            // that order.
            m_callbackWorker(GetParameter1(), GetParameter2(), CurrentID, this, m_cancelSource.Token);
        }

        private Arg1Type GetParameter1()
        {
            return (Arg1Type)m_lastParams[0];
        }

        private Arg2Type GetParameter2()
        {
            return (Arg2Type)m_lastParams[1];
        }
    }

    /// <summary>
    /// The three-argument form, using positions 0 to 2.
    /// </summary>
    public class Operation<Arg1Type, Arg2Type, Arg3Type, ReturnType> : OperationBase<ReturnType>
    {
        private Func<Arg1Type, Arg2Type, Arg3Type, CancellationToken, ReturnType> m_delegateWorker;

        private Func<Arg1Type, Arg2Type, Arg3Type, CancellationToken, Task<ReturnType>> m_taskWorker;

        private Action<Arg1Type, Arg2Type, Arg3Type, int, OperationBase<ReturnType>, CancellationToken> m_callbackWorker;

        public Operation(Func<Arg1Type, Arg2Type, Arg3Type, CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        public Operation(Func<Arg1Type, Arg2Type, Arg3Type, CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        public Operation(Action<Arg1Type, Arg2Type, Arg3Type, int, OperationBase<ReturnType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        public Task<ReturnType> Start(Arg1Type arg1, Arg2Type arg2, Arg3Type arg3)
        {
            // For example, Start(a, b, c) stores { a, b, c }, and GetParameter3 then reads index
            // 2, which is c.
            var ret = Start(new object[] { arg1, arg2, arg3 });
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            return m_delegateWorker(GetParameter1(), GetParameter2(), GetParameter3(), m_cancelSource.Token);
        }

        protected override Task<ReturnType> StartTask()
        {
            // Each getter is called once per start of the worker, in argument order.
            return m_taskWorker(GetParameter1(), GetParameter2(), GetParameter3(), m_cancelSource.Token);
        }

        protected override void StartWork()
        {
            m_callbackWorker(GetParameter1(), GetParameter2(), GetParameter3(), CurrentID, this, m_cancelSource.Token);
        }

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
    }

    /// <summary>
    /// The four-argument form, the largest of the five classes.
    /// </summary>
    public class Operation<Arg1Type, Arg2Type, Arg3Type, Arg4Type, ReturnType> : OperationBase<ReturnType>
    {
        private Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, CancellationToken, ReturnType> m_delegateWorker;

        private Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, CancellationToken, Task<ReturnType>> m_taskWorker;

        private Action<Arg1Type, Arg2Type, Arg3Type, Arg4Type, int, OperationBase<ReturnType>, CancellationToken> m_callbackWorker;

        public Operation(Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, CancellationToken, ReturnType> worker, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Delegate, duplicateMode)
        {
            m_delegateWorker = worker;
        }

        public Operation(Func<Arg1Type, Arg2Type, Arg3Type, Arg4Type, CancellationToken, Task<ReturnType>> workerTask, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Task, duplicateMode)
        {
            m_taskWorker = workerTask;
        }

        public Operation(Action<Arg1Type, Arg2Type, Arg3Type, Arg4Type, int, OperationBase<ReturnType>, CancellationToken> startWork, DuplicateProcessMode duplicateMode = DuplicateProcessMode.ReturnCurrent)
            : base(OperationType.Callback, duplicateMode)
        {
            m_callbackWorker = startWork;
        }

        public Task<ReturnType> Start(Arg1Type arg1, Arg2Type arg2, Arg3Type arg3, Arg4Type arg4)
        {
            // Four values go in at positions 0 to 3, and the getters below read the same slots.
            var ret = Start(new object[] { arg1, arg2, arg3, arg4 });
            return ret as Task<ReturnType>;
        }

        protected override ReturnType InvokeWorker()
        {
            // Makes the same reads as StartTask, but returns the worker's value directly.
            return m_delegateWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), m_cancelSource.Token);
        }

        protected override Task<ReturnType> StartTask()
        {
            return m_taskWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), m_cancelSource.Token);
        }

        protected override void StartWork()
        {
            // The arguments come first, then CurrentID as read at this moment, this operation and
            // the token.
            m_callbackWorker(GetParameter1(), GetParameter2(), GetParameter3(), GetParameter4(), CurrentID, this, m_cancelSource.Token);
        }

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
            // Index 3 is the last slot Start fills, so this getter reads the fourth argument.
            return (Arg4Type)m_lastParams[3];
        }
    }
}
