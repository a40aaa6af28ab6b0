/*
 * Runs one appliance command as a cancellable background operation. A factory builds the Command,
 * the IComm sends it, and a continuation turns the send result into a StatusResult. The send goes
 * through Execute when the appliance must be stopped first and through Send otherwise.
 * CommandOperationDescription supplies the user-facing texts and the stop and restart prompts,
 * which are handed to the IComm call as callbacks. The plain and the one-argument classes follow
 * the same path, but the generic one threads its argument through the factory, the handlers and
 * the reconnect action, and it treats errors differently. The command being sent is kept in a
 * field between DoCommandOperation and SendCommand, so SendCommand depends on DoCommandOperation
 * having set it first.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Threading;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;

namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    /// <summary>
    /// Holds the prompts, messages and flags that decide how an operation confirms a stop or
    /// restart and how it words its final StatusResult; the constructor fills every one with a
    /// default.
    /// </summary>
    public class CommandOperationDescription
    {
        public CommandOperationDescription()
        {
            // SendCommand uses this action only when the operation was built without its own
            // reconnect handler; if both are null, null is passed to IComm.
            HandleReconnect = null;

            RethrowFaults = false;

            RestartRequest = "This operation requires the appliance to restart. Do you want to continue?";
            RestartRequestCaption = "Restart required";
            RestartReason = "Performing operation...";
            // When true, RequestRestart asks the user with a Yes/No box; when false, it returns
            // RestartReason at once and the restart goes ahead.
            DisplayRestart = true;

            CancelledMessage = "The operation has been cancelled";
            ErrorMessage = "An error occurred while performing the operation.";
            SuccessMessage = "The operation has completed successfully.";
            
            // False by default, so operations go through IComm.Send unless a caller opts in.
            RequiresApplianceStop = false;
            StopApplianceMessage = "The appliance must be stopped before performing this operation. Do you want to stop the appliance?";
        }

        #region Properties

        public Action HandleReconnect { get; set; }

        public bool RethrowFaults { get; set; }

        public bool DisplayRestart { get; set; }

        public string RestartReason { get; set; }

        public string RestartRequest { get; set; }

        public string RestartRequestCaption { get; set; }

        public string CancelledMessage { get; set; }

        public string ErrorMessage { get; set; }

        public string SuccessMessage { get; set; }

        /// <summary>
        /// When true, SendCommand uses IComm.Execute and passes true as the stop flag; otherwise it
        /// uses IComm.Send and passes false.
        /// </summary>
        public bool RequiresApplianceStop { get; set; }

        public string StopApplianceMessage { get; set; }

        /// <summary>
        /// One shared instance whose setters stay public, so a change made through it is seen
        /// everywhere Default is read; the operations below build their own instance instead.
        /// </summary>
        public static readonly CommandOperationDescription Default = new CommandOperationDescription();

        #endregion

        /// <summary>
        /// Handed to IComm as the stop-confirmation callback. It returns true only if the user
        /// picks Yes, and No is the default button.
        /// </summary>
        public bool RequestStop(Command cmd)
        {
            MessageBoxResult response = ServicesContainer.MessageBox.Show(
                StopApplianceMessage,
                "Stop appliance?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No
                );

            return response == MessageBoxResult.Yes;

        }

        /// <summary>
        /// Handed to IComm as the restart callback: a non-null string means go ahead and supplies
        /// the reason text, and null means the user declined.
        /// </summary>
        public string RequestRestart(Command cmd)
        {
            if (!DisplayRestart)
            {
                return RestartReason;
            }

            MessageBoxResult result = ServicesContainer.MessageBox.Show(
                RestartRequest,
                RestartRequestCaption,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.No
                );

            if (result == MessageBoxResult.Yes)
            {
                return RestartReason;
            }

            // Any answer other than Yes, including closing the box, declines the restart.
            return null;

        }
    }
    
    /// <summary>
    /// Non-generic command operation: the factory takes no input, and the optional handlers see the
    /// response and, in the two-argument form, the command too.
    /// </summary>
    public class CommandOperation : OperationWithStatus
    {
        public static readonly TimeSpan DefaultExecuteTime = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(10);

        public const bool NoErrorHandling = false;

        /// <summary>
        /// Only the bHandleError constructor sets this; when true, a send error is returned
        /// directly even if a response handler exists.
        /// </summary>
        private bool m_bHandleError;
        private IComm m_comm;
        private CommandOperationDescription m_description = new CommandOperationDescription();
        /// <summary>
        /// At most one of the two handler fields is set at a time by the constructors and setters;
        /// HandleResponse prefers m_handleResponse2.
        /// </summary>
        private Func<Command> m_createCommand;
        private Func<CommandResponse, StatusResult> m_handleResponse1;
        private Func<Command, CommandResponse, StatusResult> m_handleResponse2;
        private Action m_handleReconnect;
       
        // Command sent by the operation.
        private Command m_curCmd;
 
        /// <summary>
        /// Leaves the factory and handlers null, so a derived class must override
        /// DoCommandOperation or call SetCommandGenerator, or each run ends with an Error result.
        /// </summary>
        protected CommandOperation(object owner, IComm comm, DuplicateProcessMode duplicationMode)
        {
            m_comm = comm;
            Operation<StatusResult> operation = CreateOperation(owner, duplicationMode);
            SetOperation(operation);
        }

        /// <summary>
        /// With no handler, a send error comes back with ErrorMessage filled in when its detail is
        /// empty, and any other outcome becomes SuccessMessage.
        /// </summary>
        public CommandOperation(object owner, IComm comm, Func<Command> createCommand)
        {
            m_comm = comm;
            m_createCommand = createCommand;
            m_handleResponse1 = null;
            m_handleResponse2 = null;
            m_handleReconnect = null;
            Operation<StatusResult> operation = CreateOperation(owner, DuplicateProcessMode.DenyAdditional);
            SetOperation(operation);
        }

        public CommandOperation(object owner, IComm comm, Func<Command> createCommand, Func<CommandResponse, StatusResult> handleResponse, Action handleReconnect = null, DuplicateProcessMode duplicationMode = DuplicateProcessMode.DenyAdditional)
        {
            m_comm = comm;
            m_createCommand = createCommand;
            m_handleResponse1 = handleResponse;
            m_handleResponse2 = null;
            m_handleReconnect = handleReconnect;
            Operation<StatusResult> operation = CreateOperation(owner, duplicationMode);
            SetOperation(operation);
        }

        public CommandOperation(
            object owner,
            IComm comm,
            Func<Command> createCommand,
            Func<Command, CommandResponse, StatusResult> handleResponse,
            Action handleReconnect = null,
            DuplicateProcessMode duplicationMode = DuplicateProcessMode.DenyAdditional)
        {
            m_comm = comm;
            m_createCommand = createCommand;
            m_handleResponse1 = null;
            m_handleResponse2 = handleResponse;
            m_handleReconnect = handleReconnect;
            Operation<StatusResult> operation = CreateOperation(owner, duplicationMode);
            SetOperation(operation);
        }

        /// <summary>
        /// Passing true makes send errors bypass handleResponse; passing false lets the handler see
        /// error responses.
        /// </summary>
        public CommandOperation(object owner, IComm comm, bool bHandleError, Func<Command> createCommand,
            Func<CommandResponse, StatusResult> handleResponse)
        {
            m_comm = comm;
            m_createCommand = createCommand;
            m_handleResponse1 = handleResponse;
            m_handleResponse2 = null;
            m_handleReconnect = null;
            m_bHandleError = bHandleError;
            Operation<StatusResult> operation = CreateOperation(owner, DuplicateProcessMode.DenyAdditional);
            SetOperation(operation);
        }

        #region Properties

        /// <summary>
        /// Read at each run, so a replacement takes effect from the next send.
        /// </summary>
        public CommandOperationDescription OperationDescription
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        #endregion

        /// <summary>
        /// Called from the constructors, so an override runs before the derived constructor body
        /// has set its own fields.
        /// </summary>
        protected virtual Operation<StatusResult> CreateOperation(object owner, DuplicateProcessMode mode)
        {
            Operation<StatusResult> operation = new Operation<StatusResult>(DoCommandOperation, mode);
            operation.AllowCancellation = true;
            operation.Factory = ServicesContainer.WorkerTasks;
            operation.Owner = owner;
            return operation;
        }

        // Default handling of command execution.  Can be re-defined in derived classes.
        protected virtual Task<StatusResult> DoCommandOperation(CancellationToken token)
        {
            // A missing factory is reported as an Error result rather than thrown.
            if (m_createCommand == null)
            {
                return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "Development error: No function specified for creating command in CommandOperation"));
            }

            // Stored in a field because SendCommand and HandleResponse read the current command
            // from it.
            m_curCmd = m_createCommand();
            // A factory that returns null is treated as the user cancelling, not as an error.
            if (m_curCmd == null)
            {
                return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Cancelled, OperationDescription.CancelledMessage));
            }

            // Must follow the assignment to m_curCmd, since SendCommand sends whatever that field
            // holds.
            Task<DataResult<CommandResponse>> send_task = SendCommand(token);

            // Chain together a new task that will wait for the send command to complete and then handle the response accordingly
            return send_task.ContinueWith(
                (Task<DataResult<CommandResponse>> task) => 
                {
                    // If the send task faulted, reading Result throws an AggregateException here,
                    // which faults the returned task.
                    StatusResult result = task.Result;

                    if (result.Cancelled)
                    {
                        return new StatusResult(StatusResult.Type.Cancelled, OperationDescription.CancelledMessage);
                    }

                    // We had an error while sending the command
                    if (result.Error)  
                    {
                        // Handle errors if asked to do explicitly, or if we have no response handler
                        if (m_bHandleError || !HasResponseHandler())
                        {
                            // A detail supplied by the send is kept; only an empty one is replaced
                            // by ErrorMessage.
                            if (String.IsNullOrEmpty(result.Detail))
                            {
                                result.Detail = OperationDescription.ErrorMessage;
                            }
                            return result;
                        }
                    }

                    // Handle the command response when we have a handler
                    if (HasResponseHandler())
                    {
                        // Also reached on a send error when m_bHandleError is false, so a handler
                        // must cope with error data; its result is returned unchanged.
                        result = HandleResponse(task.Result.Data);
                        return result;
                    }

                    // Otherwise return the default success message
                    return new StatusResult(StatusResult.Type.Success, OperationDescription.SuccessMessage);
                });
        }

        /// <summary>
        /// Both branches pass the same arguments and differ only in the IComm method. The
        /// operation's own reconnect action wins over the description's.
        /// </summary>
        protected virtual Task<DataResult<CommandResponse>> SendCommand(CancellationToken token)
        {
            if (OperationDescription.RequiresApplianceStop)
            {
                return m_comm.Execute(
                    m_curCmd,
                    token,
                    OperationDescription.RequiresApplianceStop,
                    OperationDescription.RequestStop,
                    OperationDescription.RequestRestart,
                    m_handleReconnect ?? OperationDescription.HandleReconnect
                );
            }
            else
            {
                return m_comm.Send(
                    m_curCmd,
                    token,
                    OperationDescription.RequiresApplianceStop,
                    OperationDescription.RequestStop,
                    OperationDescription.RequestRestart,
                    m_handleReconnect ?? OperationDescription.HandleReconnect
                );
            }
        }

        public bool HasResponseHandler()
        {
            return m_handleResponse1 != null || m_handleResponse2 != null;
        }

        /// <summary>
        /// A null generator is ignored, so the previous factory stays in place.
        /// </summary>
        public void SetCommandGenerator(Func<Command> commandGenerator)
        {
            if (commandGenerator != null)
            {
                m_createCommand = commandGenerator;
            }
        }

        /// <summary>
        /// Clears the other handler so only one is active; passing null clears both, and
        /// HasResponseHandler then returns false.
        /// </summary>
        public void SetResponseHandlers(Func<Command, CommandResponse, StatusResult> handlerResponse)
        {
            m_handleResponse1 = null;
            m_handleResponse2 = handlerResponse;
        }

        public void SetResponseHandlers(Func<CommandResponse, StatusResult> handlerResponse)
        {
            m_handleResponse1 = handlerResponse;
            m_handleResponse2 = null;
        }

        /// <summary>
        /// Callers must first check HasResponseHandler: with neither handler set, the call falls
        /// through to a null delegate. The command passed is the one from the latest run.
        /// </summary>
        public virtual StatusResult HandleResponse(CommandResponse response)
        {
            return m_handleResponse2 != null
                ? m_handleResponse2(m_curCmd, response)
                : m_handleResponse1(response);
        }

        /// <summary>
        /// Lets derived classes that override SendCommand reach the same channel.
        /// </summary>
        protected IComm Comm { get { return m_comm; } }
    }

    /// <summary>
    /// One-argument form of the operation. It has no bHandleError option: the handler always runs,
    /// and every Error result is reworded with ErrorMessage.
    /// </summary>
    public class CommandOperation<Arg1Type> : OperationWithStatus<Arg1Type>
    {
        public static readonly TimeSpan DefaultExecuteTime = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(10);

        private IComm m_comm;
        private CommandOperationDescription m_description = new CommandOperationDescription();
        private Func<Arg1Type, Command> m_createCommand;
        private Func<Arg1Type, CommandResponse, StatusResult> m_handleResponse1;
        private Func<Arg1Type, Command, CommandResponse, StatusResult> m_handleResponse2;
        private Action<Arg1Type> m_handleReconnect;

        // Command sent by the operation, and the argument it was made from.
        private Command m_curCmd;
        /// <summary>
        /// Kept so SendCommand can bind the reconnect action to the argument of the current run.
        /// </summary>
        private Arg1Type m_curArg;

        /// <summary>
        /// As in the non-generic class, leaves the factory and handlers null for a derived class to
        /// supply.
        /// </summary>
        protected CommandOperation(object owner, IComm comm, DuplicateProcessMode duplicationMode)
        {
            m_comm = comm;
            Operation<Arg1Type, StatusResult> operation = CreateOperation(owner, duplicationMode);
            SetOperation(operation);
        }

        public CommandOperation(object owner, IComm comm, Func<Arg1Type, Command> createCommand)
        {
            m_comm = comm;
            m_createCommand = createCommand;
            m_handleResponse1 = null;
            m_handleResponse2 = null;
            m_handleReconnect = null;
            Operation<Arg1Type, StatusResult> operation = CreateOperation(owner, DuplicateProcessMode.DenyAdditional);
            SetOperation(operation);
        }

        public CommandOperation(
            object owner,
            IComm comm,
            Func<Arg1Type, Command> createCommand, 
            Func<Arg1Type, CommandResponse, StatusResult> handleResponse,
            Action<Arg1Type> handleReconnect = null,
            DuplicateProcessMode duplicationMode = DuplicateProcessMode.DenyAdditional)
        {
            m_comm = comm;
            m_createCommand = createCommand;
            m_handleResponse1 = handleResponse;
            m_handleResponse2 = null;
            m_handleReconnect = handleReconnect;
            Operation<Arg1Type, StatusResult> operation = CreateOperation(owner, duplicationMode);
            SetOperation(operation);
        }
        
        public CommandOperation(
            object owner,
            IComm comm,
            Func<Arg1Type, Command> createCommand,
            Func<Arg1Type, Command, CommandResponse, StatusResult> handleResponse,
            Action<Arg1Type> handleReconnect = null,
            DuplicateProcessMode duplicationMode = DuplicateProcessMode.DenyAdditional)
        {
            m_comm = comm;
            m_createCommand = createCommand;
            m_handleResponse1 = null;
            m_handleResponse2 = handleResponse;
            m_handleReconnect = handleReconnect;
            Operation<Arg1Type, StatusResult> operation = CreateOperation(owner, duplicationMode);
            SetOperation(operation);
        }

        #region Properties

        public CommandOperationDescription OperationDescription
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        #endregion

        /// <summary>
        /// Also called from the constructors, so overrides run before derived field setup.
        /// </summary>
        protected virtual Operation<Arg1Type, StatusResult> CreateOperation(object owner, DuplicateProcessMode mode)
        {
            Operation<Arg1Type, StatusResult> operation = new Operation<Arg1Type, StatusResult>(DoCommandOperation, mode);
            operation.AllowCancellation = true;
            operation.Factory = ServicesContainer.WorkerTasks;
            operation.Owner = owner;
            return operation;
        }

        // Default handling of command execution.  Can be re-defined in derived classes.
        protected virtual Task<StatusResult> DoCommandOperation(Arg1Type arg, CancellationToken token)
        {
            ServicesContainer.Log.Write(AppliancePluginLibrary.Logging.LogLevel.DEBUG, "Start of DoCommandOperation");
            if (m_createCommand == null)
            {
                return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "Development error: No function specified for creating command in CommandOperation"));
            }

            // The argument is stored even when the factory then returns null, which ends the run
            // as Cancelled.
            m_curCmd = m_createCommand(arg);
            m_curArg = arg;
            if (m_curCmd == null)
            {
                return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Cancelled, OperationDescription.CancelledMessage));
            }

            ServicesContainer.Log.Write(AppliancePluginLibrary.Logging.LogLevel.DEBUG, "Command Operation: Send Command");
            // Reads both m_curCmd and m_curArg, so it must follow their assignment.
            Task<DataResult<CommandResponse>> send_task = SendCommand(token);
            // Chain together a new task that will wait for the send command to complete and then handle the response accordingly
            return send_task.ContinueWith(
                (Task<DataResult<CommandResponse>> task) =>
                {
                    ServicesContainer.Log.Write(AppliancePluginLibrary.Logging.LogLevel.DEBUG, "Command Operation: Command response");
                    StatusResult result = task.Result;

                    if (result.Cancelled)
                    {
                        return new StatusResult(StatusResult.Type.Cancelled, OperationDescription.CancelledMessage);
                    }

                    // Handle the command response when we have a handler
                    if (HasResponseHandler())
                    {
                        // Runs even when the send failed; the handler gets the argument captured
                        // by this lambda, not the field, which a later run may overwrite.
                        result = HandleResponse(arg, task.Result.Data);
                    }

                    // With no handler, this checks the send result itself; with a handler, it
                    // checks what the handler returned.
                    if (result.Error)
                    {
                        ServicesContainer.Log.Write(AppliancePluginLibrary.Logging.LogLevel.DEBUG, "Command Operation: Command error");
                        // Appends the detail with no separator, for example ErrorMessage followed
                        // directly by "Timeout" gives "...the operation.Timeout".
                        return new StatusResult(StatusResult.Type.Error, OperationDescription.ErrorMessage + result.Detail);
                    }

                    ServicesContainer.Log.Write(AppliancePluginLibrary.Logging.LogLevel.DEBUG, "Command Operation: Command success");
                    // Any non-error result, including one returned by a handler, is replaced by
                    // SuccessMessage, so the handler's own detail is dropped.
                    return new StatusResult(StatusResult.Type.Success, OperationDescription.SuccessMessage);
                }); 
        }

        protected virtual Task<DataResult<CommandResponse>> SendCommand(CancellationToken token)
        {
            // Copied into a local so the lambda below keeps this run's argument even if m_curArg
            // is reassigned before the reconnect fires.
            Arg1Type arg = m_curArg;
            // Adapts the per-argument reconnect action to the parameterless Action that IComm
            // takes, falling back to the description's action.
            Action handleReconnect = m_handleReconnect != null ? () => m_handleReconnect(arg) : OperationDescription.HandleReconnect;
            if (OperationDescription.RequiresApplianceStop)
            {
                return m_comm.Execute(
                    m_curCmd,
                    token,
                    OperationDescription.RequiresApplianceStop,
                    OperationDescription.RequestStop,
                    OperationDescription.RequestRestart,
                    handleReconnect
                );
            }
            else
            {
                return m_comm.Send(
                    m_curCmd,
                    token,
                    OperationDescription.RequiresApplianceStop,
                    OperationDescription.RequestStop,
                    OperationDescription.RequestRestart,
                    handleReconnect
                );
            }
        }

        public bool HasResponseHandler()
        {
            return m_handleResponse1 != null || m_handleResponse2 != null;
        }

        /// <summary>
        /// A null generator is ignored and the old factory is kept.
        /// </summary>
        public void SetCommandGenerator(Func<Arg1Type, Command> commandGenerator)
        {
            if (commandGenerator != null)
            {
                m_createCommand = commandGenerator;
            }
        }

        /// <summary>
        /// Makes this the only active handler; null leaves none.
        /// </summary>
        public void SetResponseHandlers(Func<Arg1Type, Command, CommandResponse, StatusResult> handlerResponse)
        {
            m_handleResponse1 = null;
            m_handleResponse2 = handlerResponse;
        }

        public void SetResponseHandlers(Func<Arg1Type, CommandResponse, StatusResult> handlerResponse)
        {
            m_handleResponse1 = handlerResponse;
            m_handleResponse2 = null;
        }

        /// <summary>
        /// Precondition is HasResponseHandler; the four-argument handler also receives the command
        /// from the latest run.
        /// </summary>
        public virtual StatusResult HandleResponse(Arg1Type arg, CommandResponse response)
        {
            return m_handleResponse2 != null
                ? m_handleResponse2(arg, m_curCmd, response)
                : m_handleResponse1(arg, response);
        }

        /// <summary>
        /// Exposed for derived classes that override SendCommand or DoCommandOperation.
        /// </summary>
        protected IComm Comm { get { return m_comm; } }
    }
}
