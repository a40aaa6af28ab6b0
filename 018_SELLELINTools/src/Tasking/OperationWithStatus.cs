/*
 * Wraps an operation that yields a StatusResult and mirrors its lifecycle into observable state
 * (running flag, message, error fields, last result) that raises change notifications. The base
 * class attaches to the wrapped operation's Started, Cancelled, Faulted and Finished events in
 * SetOperation, updates its own properties in each handler, then re-raises the event with itself
 * as sender. When the wrapped operation reports progress, the base forwards those reports and can
 * copy detail text into Message. The generic subclasses keep a typed reference to either a plain
 * or a progress-reporting operation, so Start can pass 0 to 3 arguments. Start sets the shared
 * m_starting flag, which the base's Started handler reads.
 */
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace SELLELIN.Tools.Tasking
{
    public class OperationWithStatusBase : ObservableObject, IOperation, IProgressReporter<IProgressPercentage>
    {
        /// <summary>
        /// Starts true; HideEndMessage is the only code here that changes it, and it can only turn
        /// it off.
        /// </summary>
        private bool m_bDisplayEndMessage = true;

        public OperationWithStatusBase()
        {
            
        }

        /// <summary>
        /// Attaches to the given operation immediately; the parameterless constructor leaves it
        /// unset until a subclass calls SetOperation.
        /// </summary>
        public OperationWithStatusBase(OperationBase<StatusResult> operation)
        {
            SetOperation(operation);
        }

        /// <summary>
        /// Must run before Task, AllowCancellation, Cancel or the subclasses' Start are used, since
        /// they all read m_operation. Progress support is probed first, so SupportsProgress is
        /// settled before any lifecycle event can arrive.
        /// </summary>
        protected void SetOperation(OperationBase<StatusResult> operation)
        {
            m_operation = operation;
            TryInitProgressSupport();
            InitLifecycleTracking();
        }

        /// <summary>
        /// Progress is detected by a runtime type check, so SupportsProgress is true only for
        /// operations that implement the progress-reporter interface.
        /// </summary>
        private void TryInitProgressSupport()
        {
            var progressOperation = m_operation as IProgressReporter<IProgressPercentage>;
            if(progressOperation != null)
            {
                SupportsProgress = true;
                progressOperation.ProgressReported += (s, e) =>
                {
                    // UpdateMessage defaults to false, so progress leaves Message alone unless a
                    // caller opts in.
                    if (UpdateMessage)
                    {
                        // Only reports whose value also carries a detail string change Message;
                        // plain percentages are forwarded without touching it.
                        var detailProgress = e.Value as IProgressDetail;
                        if(detailProgress != null)
                        {
                            Message = detailProgress.Detail;
                        }
                    }
                    // Every report is re-raised with this wrapper as sender, whether or not
                    // Message changed.
                    ProgressReported?.Invoke(this, e);
                };
            }
            else
            {
                SupportsProgress = false;
            }
        }

        private void InitLifecycleTracking()
        {
            // Event handlers of this form are called by the operation itself, so these handlers
            // run on whatever thread raises the events.
            m_operation.Started += OnOperationStarted;
            m_operation.Cancelled += OnOperationCancelled;
            m_operation.Faulted += OnOperationFaulted;
            m_operation.Finished += OnOperationFinished;
        }

        private void OnOperationStarted(object sender, EventArgs e)
        {
            // m_starting is set by the subclasses' Start methods just before they start the
            // wrapped operation, and cleared only in OnOperationFinished. A Started event that
            // arrives while it is false changes no state and is not re-raised.
            if (m_starting)
            {
                IsRunning = true;
                // Resets the previous run's outcome before Message switches to the Description
                // text, so a view never shows an old error next to a new run.
                ClearLastResult();
                Message = Description;
                Started.Raise(this, EventArgs.Empty);
            }
        }

        private void OnOperationCancelled(object sender, EventArgs e)
        {
            IsRunning = false;
            // ClearLastResult raises LastResultCleared before the Cancelled result is stored, so
            // listeners see a cleared state and then the new result.
            ClearLastResult();
            LastResult = new StatusResult(StatusResult.Type.Cancelled, "Operation cancelled");

            Cancelled.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fault must be set before GenerateErrorMessage runs, because the default implementation
        /// reads Fault.Message. Example: an exception with message "Disk full" leaves ErrorMessage,
        /// Message and the Error result's detail all equal to "Disk full".
        /// </summary>
        private void OnOperationFaulted(object sender, FaultedEventArgs e)
        {
            IsRunning = false;
            Fault = e.Exception;
            HasError = true;
            ErrorMessage = GenerateErrorMessage();
            Message = ErrorMessage;
            LastResult = new StatusResult(StatusResult.Type.Error, ErrorMessage);

            Faulted.Raise(this, e);
        }

        /// <summary>
        /// Takes the outcome straight from the finished result. For example, a successful result
        /// with detail "Saved" sets WasSuccessful true, HasError false and Message "Saved", and
        /// leaves ErrorMessage as it was.
        /// </summary>
        private void OnOperationFinished(object sender, EventArgs<StatusResult> e)
        {
            // Clearing the flag here means a later Started from the wrapped operation is ignored
            // unless Start is called through this wrapper again.
            m_starting = false;
            IsRunning = false;
            LastResult = e.Value;
            WasSuccessful = e.Value.Successful;
            HasError = e.Value.Error;
            if (HasError)
            {
                ErrorMessage = e.Value.Detail;
                Message = ErrorMessage;
            }
            else
            {
                Message = e.Value.Detail;
            }
            
            Finished.Raise(this, e);
        }

        /// <summary>
        /// Subclasses can override this to build a different message from Fault; it is only called
        /// from OnOperationFaulted, after Fault is assigned.
        /// </summary>
        protected virtual string GenerateErrorMessage()
        {
            return Fault.Message;
        }

        #region  properties
        /// <summary>
        /// Each property below raises PropertyChanged only when the != comparison reports a change,
        /// using args cached in a static field so that no new args object is allocated per change.
        /// </summary>
        public StatusResult LastResult
        {
            get { return m_lastResult; }
            set
            {
                if (m_lastResult != value)
                {
                    m_lastResult = value;
                    RaisePropertyChanged(_lastResultArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _lastResultArgs = ObservableHelper.CreateArgs<OperationWithStatus>(x => x.LastResult);
        private StatusResult m_lastResult;
        public bool UpdateMessage
        {
            get { return m_updateMsg; }
            set
            {
                if (m_updateMsg != value)
                {
                    m_updateMsg = value;
                    RaisePropertyChanged(_updateMsgArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _updateMsgArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.UpdateMessage);
        private bool m_updateMsg;

        public bool SupportsProgress
        {
            get { return m_progress; }
            set
            {
                if (m_progress != value)
                {
                    m_progress = value;
                    RaisePropertyChanged(_progressArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _progressArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.SupportsProgress);
        private bool m_progress;

        public bool IsRunning
        {
            get { return m_isRunning; }
            set
            {
                if (m_isRunning != value)
                {
                    m_isRunning = value;
                    RaisePropertyChanged(_isRunningArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _isRunningArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.IsRunning);
        private bool m_isRunning;

        public string Description
        {
            get { return m_description; }
            set
            {
                if (m_description != value)
                {
                    m_description = value;
                    RaisePropertyChanged(_descriptionArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _descriptionArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.Description);
        private string m_description;

        /// <summary>
        /// The setter is private, so Message changes only through the lifecycle handlers and
        /// progress reports in this class.
        /// </summary>
        public string Message
        {
            get { return m_msg; }
            private set
            {
                if (m_msg != value)
                {
                    m_msg = value;
                    RaisePropertyChanged(_msgArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _msgArgs = ObservableHelper.CreateArgs<OperationWithStatus>(x => x.Message);
        private string m_msg;

        public bool HasError
        {
            get { return m_hasErr; }
            set
            {
                if (m_hasErr != value)
                {
                    m_hasErr = value;
                    RaisePropertyChanged(_hasErrArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _hasErrArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.HasError);
        private bool m_hasErr;

        public string ErrorMessage
        {
            get { return m_errMsg; }
            set
            {
                if (m_errMsg != value)
                {
                    m_errMsg = value;
                    RaisePropertyChanged(_errMsgArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _errMsgArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.ErrorMessage);
        private string m_errMsg;

        public Exception Fault
        {
            get { return m_fault; }
            set
            {
                if (m_fault != value)
                {
                    m_fault = value;
                    RaisePropertyChanged(_faultArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _faultArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.Fault);
        private Exception m_fault;

        public bool WasSuccessful
        {
            get { return m_successful; }
            set
            {
                if (m_successful != value)
                {
                    m_successful = value;
                    RaisePropertyChanged(_successfulArgs);
                }
            }
        }
        private static readonly PropertyChangedEventArgs _successfulArgs = ObservableHelper.CreateArgs<OperationWithStatusBase>(x => x.WasSuccessful);
        private bool m_successful;

        /// <summary>
        /// Also called at the start of each run and on cancellation. Subclasses that override it
        /// change both paths, and LastResultCleared is raised after every field has been reset.
        /// </summary>
        public virtual void ClearLastResult()
        {
            WasSuccessful = false;
            HasError = false;
            ErrorMessage = null;
            Fault = null;
            LastResult = null;

            LastResultCleared.Raise(this, EventArgs.Empty);
        }

        public event EventHandler LastResultCleared;
        #endregion

        #region IOperation Members

        /// <summary>
        /// Passes straight through to the wrapped operation, so reading it before an operation is
        /// set fails.
        /// </summary>
        public Task<StatusResult> Task => m_operation.Task;

        public event EventHandler Started;
        public event EventHandler Cancelled;
        public event EventHandler<FaultedEventArgs> Faulted;
        public event EventHandler<EventArgs<StatusResult>> Finished;

        public event ContraVarEventHandler<IEventArgs<IProgressPercentage>> ProgressReported;

        public bool AllowCancellation => m_operation.AllowCancellation;

        /// <summary>
        /// Does nothing when the wrapped operation disallows cancellation, so callers get no signal
        /// that the request was dropped.
        /// </summary>
        public void Cancel()
        {
            if (AllowCancellation)
            {
                m_operation.Cancel();
            }
        }

        /// <summary>
        /// Read-only view of the flag that HideEndMessage turns off.
        /// </summary>
        public bool DisplayEndMessage => m_bDisplayEndMessage;

        public void HideEndMessage()
        {
            m_bDisplayEndMessage = false;
        }

        #endregion

        /// <summary>
        /// Protected so that the subclasses' Start methods can set it before delegating to the
        /// wrapped operation.
        /// </summary>
        protected bool m_starting = false;
        private OperationBase<StatusResult> m_operation;
    }

    /// <summary>
    /// Wraps an operation that takes no arguments. Only one of the two typed fields is used by
    /// Start: the plain operation if it is set, otherwise the progress operation.
    /// </summary>
    public class OperationWithStatus : OperationWithStatusBase
    {
        private Operation<StatusResult> m_operation;
        private OperationWithProgress<StatusResult, IProgressPercentage> m_progressOperation;

        #region ctors
        public OperationWithStatus() : base()
        {

        }

        public OperationWithStatus(Operation<StatusResult> operation): base(operation)
        {
            m_operation = operation;
        }

        public OperationWithStatus(OperationWithProgress<StatusResult, IProgressPercentage> operation) : base(operation)
        {
            m_progressOperation = operation;
        }
        #endregion

        /// <summary>
        /// Sets the plain field without clearing m_progressOperation. Start and Operation check
        /// m_operation first, so the plain operation still takes precedence.
        /// </summary>
        public void SetOperation(Operation<StatusResult> operation)
        {
            m_operation = operation;
            base.SetOperation(operation);
        }

        /// <summary>
        /// Clears the plain field, so Start and Operation fall through to this progress operation.
        /// </summary>
        public void SetOperation(OperationWithProgress<StatusResult, IProgressPercentage> operation)
        {
            m_operation = null;
            m_progressOperation = operation;
            base.SetOperation(operation);
        }

        /// <summary>
        /// Returns whichever operation was assigned last through this class. Assigning a progress
        /// operation drops any plain one set before it.
        /// </summary>
        public OperationBase<StatusResult> Operation => m_operation ?? (OperationBase<StatusResult>)m_progressOperation;

        /// <summary>
        /// m_starting is set before the wrapped Start call, so a Started event raised during that
        /// call is already handled. With no operation assigned, both fields are null and the
        /// progress branch is taken.
        /// </summary>
        public Task<StatusResult> Start()
        {
            m_starting = true;
            return m_operation != null ? m_operation.Start() : m_progressOperation.Start();
        }
    }

    /// <summary>
    /// Same selection rules as the argument-less wrapper, with one argument passed through to the
    /// chosen operation's Start.
    /// </summary>
    public class OperationWithStatus<Arg1Type> : OperationWithStatusBase
    {
        private Operation<Arg1Type, StatusResult> m_operation;
        private OperationWithProgress<Arg1Type, StatusResult, IProgressPercentage> m_progressOperation;

        #region ctors
        public OperationWithStatus() : base()
        {

        }

        public OperationWithStatus(Operation<Arg1Type, StatusResult> operation): base(operation)
        {
            m_operation = operation;
        }

        public OperationWithStatus(OperationWithProgress<Arg1Type, StatusResult, IProgressPercentage> operation) : base(operation)
        {
            m_progressOperation = operation;
        }
        #endregion

        public void SetOperation(Operation<Arg1Type, StatusResult> operation)
        {
            m_operation = operation;
            base.SetOperation(operation);
        }

        /// <summary>
        /// Clears the plain field so that Start and Operation use this progress operation instead.
        /// </summary>
        public void SetOperation(OperationWithProgress<Arg1Type, StatusResult, IProgressPercentage> operation)
        {
            m_operation = null;
            m_progressOperation = operation;
            base.SetOperation(operation);
        }

        public OperationBase<StatusResult> Operation => m_operation ?? (OperationBase<StatusResult>)m_progressOperation;

        /// <summary>
        /// Raises the flag, then passes arg1 to the plain operation if one is set, otherwise to the
        /// progress operation.
        /// </summary>
        public Task<StatusResult> Start(Arg1Type arg1)
        {
            m_starting = true;
            return m_operation != null ? m_operation.Start(arg1) : m_progressOperation.Start(arg1);
        }
    }

    /// <summary>
    /// Two-argument form; fields, precedence and the starting flag behave as in the argument-less
    /// wrapper.
    /// </summary>
    public class OperationWithStatus<Arg1Type, Arg2Type> : OperationWithStatusBase
    {
        private Operation<Arg1Type, Arg2Type, StatusResult> m_operation;
        private OperationWithProgress<Arg1Type, Arg2Type, StatusResult, IProgressPercentage> m_progressOperation;

        #region ctors
        public OperationWithStatus() : base()
        {

        }

        public OperationWithStatus(Operation<Arg1Type, Arg2Type, StatusResult> operation): base(operation)
        {
            m_operation = operation;
        }

        public OperationWithStatus(OperationWithProgress<Arg1Type, Arg2Type, StatusResult, IProgressPercentage> operation) : base(operation)
        {
            m_progressOperation = operation;
        }
        #endregion

        public void SetOperation(Operation<Arg1Type, Arg2Type, StatusResult> operation)
        {
            m_operation = operation;
            base.SetOperation(operation);
        }

        /// <summary>
        /// Clears the plain field so that later calls go through this progress operation.
        /// </summary>
        public void SetOperation(OperationWithProgress<Arg1Type, Arg2Type, StatusResult, IProgressPercentage> operation)
        {
            m_operation = null;
            m_progressOperation = operation;
            base.SetOperation(operation);
        }

        public OperationBase<StatusResult> Operation => m_operation ?? (OperationBase<StatusResult>)m_progressOperation;

        /// <summary>
        /// Both arguments are passed in order to whichever operation is active, after m_starting is
        /// set.
        /// </summary>
        public Task<StatusResult> Start(Arg1Type arg1, Arg2Type arg2)
        {
            m_starting = true;
            return m_operation != null ? m_operation.Start(arg1, arg2) : m_progressOperation.Start(arg1, arg2);
        }
    }

    /// <summary>
    /// Three-argument form of the same wrapper; only the Start signature and the typed operation
    /// fields differ.
    /// </summary>
    public class OperationWithStatus<Arg1Type, Arg2Type, Arg3Type> : OperationWithStatusBase
    {
        private Operation<Arg1Type, Arg2Type, Arg3Type, StatusResult> m_operation;
        private OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, StatusResult, IProgressPercentage> m_progressOperation;

        #region ctors
        public OperationWithStatus() : base()
        {

        }

        public OperationWithStatus(Operation<Arg1Type, Arg2Type, Arg3Type, StatusResult> operation): base(operation)
        {
            m_operation = operation;
        }

        public OperationWithStatus(OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, StatusResult, IProgressPercentage> operation) : base(operation)
        {
            m_progressOperation = operation;
        }
        #endregion

        public void SetOperation(Operation<Arg1Type, Arg2Type, Arg3Type, StatusResult> operation)
        {
            m_operation = operation;
            base.SetOperation(operation);
        }

        /// <summary>
        /// Clears the plain field so that the progress operation becomes the active one.
        /// </summary>
        public void SetOperation(OperationWithProgress<Arg1Type, Arg2Type, Arg3Type, StatusResult, IProgressPercentage> operation)
        {
            m_operation = null;
            m_progressOperation = operation;
            base.SetOperation(operation);
        }

        public OperationBase<StatusResult> Operation => m_operation ?? (OperationBase<StatusResult>)m_progressOperation;

        /// <summary>
        /// Sets m_starting so the base records the Started event, then passes all three arguments
        /// unchanged to the plain operation or, if none is set, the progress one.
        /// </summary>
        public Task<StatusResult> Start(Arg1Type arg1, Arg2Type arg2, Arg3Type arg3)
        {
            m_starting = true;
            return m_operation != null ? m_operation.Start(arg1, arg2, arg3) : m_progressOperation.Start(arg1, arg2, arg3);
        }
    }
}
