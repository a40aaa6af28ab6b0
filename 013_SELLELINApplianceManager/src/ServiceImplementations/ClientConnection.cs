using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MvvmPearls.Threading;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary;
using static SELLELIN.AppliancePluginLibrary.ServicesContainer;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;

namespace SELLELIN.ApplianceManager.ServiceImplementations
{
    /// <summary>
    /// Holds one link to an appliance. Connect races a secure socket client and an HTTPS client and
    /// keeps the one that connects first. All sends go through m_client, and every open request is
    /// kept in m_pendingRequests so that a lost or closed link can fail it.
    /// </summary>
    public class ClientConnection : IComm
    {
        #region Consts

        public const int APPLIANCE_COMMAND_PORT = 4221;
        public const int APPLIANCE_HTTP_PORT = 443;
        /// <summary>
        /// Passed to InitiateReconnect as its last time span, next to the restart duration worked
        /// out from the command.
        /// </summary>
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(10);

        #endregion

        #region member variables

        // Client specific
        private int m_port = -1;
        /// <summary>
        /// Always set to APPLIANCE_HTTP_PORT by the constructor. Only the socket port can be chosen
        /// by the caller.
        /// </summary>
        private int m_HTTPport = -1;
        /// <summary>
        /// Null until Connect succeeds. After that it is the same object as m_socketsClient or
        /// m_httpClient, whichever won the race.
        /// </summary>
        private ICommClient m_client = null;
        private IAppliance m_appliance = null;
        private Dispatcher m_dispatcher = null;
        private string m_host = null;
        private CommandFactorySet m_factory = null;
        /// <summary>
        /// These four flags are only read or written while holding the monitor on connectDone. The
        /// two connect tasks and the waiting Connect call share them.
        /// </summary>
        private bool m_bSocketsConnectSuccess = false;
        private bool m_bSocketsConnectDone = false;
        private bool m_bHTTPConnectSuccess = false;
        private bool m_bHTTPConnectDone = false;

        private SSLNetCommClient m_socketsClient = null;
        private HTTPCommClient m_httpClient = null;
        /// <summary>
        /// Set only when the HTTPS client wins in Connect. It is never set back to false.
        /// </summary>
        private bool m_isHTTPClient = false;

        /// <summary>
        /// Serves two roles: the event that wakes Connect, and the monitor object that guards the
        /// connect flags and client fields.
        /// </summary>
        ManualResetEvent connectDone = new ManualResetEvent(false);
        /// <summary>
        /// Every request lives here from the moment it is sent until it completes, is cancelled or
        /// is aborted. Add, Remove and the callbacks lock on the list itself.
        /// </summary>
        private IList<TaskCompletionSource<CommandResponse>> m_pendingRequests = new List<TaskCompletionSource<CommandResponse>>();

        #endregion

        #region VALRENOClientConnection

        public bool IsHTTPClient()
        {
            return m_isHTTPClient;
        }

        public ICommClient CommClientInterface
        {
            get { return m_client; }
        }

        public ClientConnection(IAppliance appliance,
                                string host,
                                CommandFactorySet factory,
                                int port = APPLIANCE_COMMAND_PORT,
                                Dispatcher dispatcher = null)
        {
            m_appliance = appliance;
            m_host = host;
            m_factory = factory;
            m_port = port;
            m_HTTPport = APPLIANCE_HTTP_PORT;
            m_dispatcher = dispatcher;
        }

        /// <summary>
        /// Both clients report every incoming response here. Only unsolicited responses are
        /// forwarded to CommandReceived, and all others are dropped.
        /// </summary>
        public void OnCommandReceived(CommandResponse resp, Object contextObj)
        {
            UnsolicitedCommandResponse cmd = resp as UnsolicitedCommandResponse;
            if (cmd != null && CommandReceived != null)
            {
                CommandReceived.Raise(this, new UnsolicitedCommandEventArgs(resp, cmd.Cmd));
            }
        }

        /// <summary>
        /// Open requests are failed with RequestAbortedException before ConnectionLost is raised.
        /// HandleTaskResponse then treats that exception as a restart when a reconnect has been
        /// initiated.
        /// </summary>
        public void OnConnectionLost()
        {
            AbortRequests();
            if (ConnectionLost != null)
            {
                ConnectionLost.Raise(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Blocks until one transport succeeds or both have failed. It returns true only when
        /// m_client was set. A second call resets the flags and races again.
        /// </summary>
        public bool Connect()
        {
            // The event and flags must be reset before the tasks start. Otherwise an old signal or
            // flag from an earlier call would end the wait at once.
            connectDone.Reset();
            m_bSocketsConnectSuccess = false;
            m_bSocketsConnectDone = false;
            m_bHTTPConnectSuccess = false;
            m_bHTTPConnectDone = false;
            // The tasks are started under the monitor. Each task takes the same monitor before it
            // touches the flags, so neither can report before both have been launched.
            lock (connectDone)
            {
                Task.Factory.StartNew(ConnectToSocket);
                Task.Factory.StartNew(ConnectToHTTP);
            }

            bool waiting = true;
            while (waiting)
            {
                //Wait for a connect
                connectDone.WaitOne();
                bool locked = false;
                try
                {
                    Monitor.Enter(connectDone, ref locked);
                    // The loop stops on the first success, or when both sides are done with no
                    // success. If one side failed while the other is still connecting, the event
                    // is reset and the loop waits for the second signal.
                    if (m_bSocketsConnectSuccess ||
                        m_bHTTPConnectSuccess ||
                        (m_bSocketsConnectDone && m_bHTTPConnectDone))
                    {
                        waiting = false;
                    }
                    else
                    {
                        // Resetting under the monitor is safe here. A task can only Set after
                        // taking the monitor, so its signal cannot be lost between this check and
                        // the next WaitOne.
                        connectDone.Reset();
                    }
                }
                finally
                {
                    if (locked) { Monitor.Exit(connectDone); }
                }
            }
            bool locked2 = false;
            try
            {
                Monitor.Enter(connectDone, ref locked2);
                // Sockets are checked first. Each task clears its own success flag when it finds
                // the other side already won, so at most one flag is true here.
                if (m_bSocketsConnectSuccess)
                {
                    m_client = m_socketsClient;
                }
                else if (m_bHTTPConnectSuccess)
                {
                    m_client = m_httpClient;
                    m_isHTTPClient = true;
                }
                else
                {
                    m_client = null;
                }
            }
            finally
            {
                if (locked2) { Monitor.Exit(connectDone); }
            }
            
            // If both attempts failed, m_client has been cleared, so false is returned.
            return (m_client != null) ? true : false;
        }

        /// <summary>
        /// Runs on a pool task. The lost-connection and received callbacks are wired in before
        /// Connect, so the client can report from the moment it is connected.
        /// </summary>
        private void ConnectToSocket()
        {
            m_socketsClient = new SSLNetCommClient(m_host, m_port, m_factory, m_dispatcher, OnCommandReceived, OnConnectionLost);
            //Try and connect to the appliance
            if (m_socketsClient.Connect())
            {
                bool locked = false;
                try
                {
                    Monitor.Enter(connectDone, ref locked);
                    // The HTTPS link already won, so this link is closed and dropped. Only one
                    // transport is ever kept.
                    if (m_bHTTPConnectSuccess)
                    {
                        //HTTP came in faster
                        m_socketsClient.Disconnect();
                        m_socketsClient = null;
                        m_bSocketsConnectSuccess = false;
                    }
                    else
                    {
                        m_bSocketsConnectSuccess = true;
                    }
                    // Done is marked on success and on failure alike. Connect relies on both Done
                    // flags to end the wait when neither side connects.
                    m_bSocketsConnectDone = true;
                    //Signal main thread that we are done.
                    connectDone.Set();
                }
                finally
                {
                    if (locked) { Monitor.Exit(connectDone); }
                }
            }
            else
            {
                bool locked = false;
                try
                {
                    Monitor.Enter(connectDone, ref locked);
                    m_socketsClient = null;
                    m_bSocketsConnectSuccess = false;
                    m_bSocketsConnectDone = true;
                    //Signal main thread that we are done.
                    connectDone.Set();
                }
                finally
                {
                    if (locked) { Monitor.Exit(connectDone); }
                }
            }
        }

        /// <summary>
        /// Mirror of ConnectToSocket for the HTTPS transport on m_HTTPport.
        /// </summary>
        private void ConnectToHTTP()
        {
            m_httpClient = new HTTPCommClient(m_host, m_HTTPport, m_factory, m_dispatcher, OnCommandReceived, OnConnectionLost);
            //Try and connect to the appliance
            if (m_httpClient.Connect())
            {
                bool locked = false;
                try
                {
                    Monitor.Enter(connectDone, ref locked);
                    // The socket link already won, so this link is closed. Connect also prefers
                    // sockets when it reads the flags.
                    if (m_bSocketsConnectSuccess)
                    {
                        //Sockets came in faster
                        m_httpClient.Disconnect();
                        m_httpClient = null;
                        m_bHTTPConnectSuccess = false;
                    }
                    else
                    {
                        m_bHTTPConnectSuccess = true;
                    }
                    m_bHTTPConnectDone = true;
                    //Signal main thread that we are done.
                    connectDone.Set();
                }
                finally
                {
                    if (locked) { Monitor.Exit(connectDone); }
                }
            }
            else
            {
                bool locked = false;
                try
                {
                    Monitor.Enter(connectDone, ref locked);
                    m_httpClient = null;
                    m_bHTTPConnectSuccess = false;
                    m_bHTTPConnectDone = true;
                    //Signal main thread that we are done.
                    connectDone.Set();
                }
                finally
                {
                    if (locked) { Monitor.Exit(connectDone); }
                }
            }
        }

        /// <summary>
        /// Disconnect from the client since not connected to the appliance.
        /// </summary>
        public void Disconnect()
        {
            // Requests are aborted before the client is closed, so callers waiting on them get
            // RequestAbortedException and do not hang.
            AbortRequests();

            if (m_client != null)
            {
                m_client.Disconnect();
            }
        }

        /// <summary>
        /// Works on a snapshot, because SetException can run continuations that touch
        /// m_pendingRequests. Requests that already completed are left alone. The list is cleared
        /// when the snapshot is taken.
        /// </summary>
        private void AbortRequests()
        {
            TaskCompletionSource<CommandResponse>[] pending;
            lock (m_pendingRequests)
            {
                pending = m_pendingRequests.ToArray();
                m_pendingRequests.Clear();
            }
            foreach (var request in pending)
            {
                if (!request.Task.IsCompleted)
                {
                    request.SetException(new RequestAbortedException("Request is being aborted because the communications channel has been closed."));
                }
            }
        }
        #endregion


        public Task<CommandResponse> SendCommand(Command cmd)
        {
            // With no connected client, the caller gets an already completed task carrying
            // Failure, and nothing is added to the pending list.
            if (m_client == null)
                return TaskUtility.GenerateTaskWithValue<CommandResponse>(new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure));

            TaskCompletionSource<CommandResponse> tcs;
            lock (m_pendingRequests)
            {
                tcs = new TaskCompletionSource<CommandResponse>();
                m_pendingRequests.Add(tcs);
                // The send is issued inside the lock. This lets OnCommandComplete, which takes the
                // same lock, remove the request only after it has been added.
                m_client.SendCommandAsync(cmd, tcs, OnCommandComplete, null);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Like the overload above, it returns Failure when no client is connected.
        /// </summary>
        public Task<CommandResponse> SendCommand(Command cmd, CancellationToken cancellation)
        {
            if (m_client == null)
                return TaskUtility.GenerateTaskWithValue<CommandResponse>(new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure));

            TaskCompletionSource<CommandResponse> tcs;
            lock (m_pendingRequests)
            {
                tcs = new TaskCompletionSource<CommandResponse>();

                // When the token is cancelled, CancelSend cancels the task and drops it from the
                // pending list. Any response that arrives later is ignored, because TrySetResult
                // does nothing on a finished task.
                cancellation.Register(CancelSend, tcs);
                m_pendingRequests.Add(tcs);
                m_client.SendCommandAsync(cmd, tcs, OnCommandComplete, null);
            }
            return tcs.Task;
        }

        private void CancelSend(object src)
        {
            lock (m_pendingRequests)
            {
                var tcs = src as TaskCompletionSource<CommandResponse>;
                tcs.TrySetCanceled();
                m_pendingRequests.Remove(tcs);
            }
        }

        /// <summary>
        /// The context object is always the TaskCompletionSource passed to SendCommandAsync. TrySet
        /// is used so that a request already cancelled or aborted does not throw.
        /// </summary>
        public void OnCommandComplete(CommandResponse resp, Object contextObj)
        {
            lock (m_pendingRequests)
            {
                var tcs = contextObj as TaskCompletionSource<CommandResponse>;
                tcs.TrySetResult(resp);
                m_pendingRequests.Remove(tcs);
            }
        }

        /// <summary>
        /// Default for requestStop. It asks the user, with No preselected, and returns true only on
        /// Yes.
        /// </summary>
        private bool DefaultStopRequest(Command cmd)
        {
            var result = SELLELIN.AppliancePluginLibrary.ServicesContainer.MessageBox.Show("The appliance must be stopped before performing this operation. Do you want to stop the appliance?", "Stop appliance?", MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question, MessageBoxResult.No);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Default for requestRestart. A non-empty return means the user confirmed, and that text
        /// is handed to InitiateReconnect. Null means the user declined.
        /// </summary>
        private string DefaultRestartRequest(Command cmd)
        {
            var result = SELLELIN.AppliancePluginLibrary.ServicesContainer.MessageBox.Show("This operation requires the appliance to restart. Do you want to continue?", "Restart required", MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question, MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                return "Performing operation...";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This will attempt to issue the given command on the connection.
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        /// 
        public Task<DataResult<CommandResponse>> Send(Command cmd, bool stopAppliance = false, Func<Command, bool> requestStop = null, Func<Command, string> requestRestart = null, Action onReconnect = null)
        {
            return SendImpl(ref cmd, CancellationToken.None, stopAppliance, requestStop, requestRestart, onReconnect);
        }
        
        /// <summary>
        /// This will attempt to issue the given command on the connection.
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="token">A cancellation token</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        public Task<DataResult<CommandResponse>> Send(Command cmd, CancellationToken token, 
                                                      bool stopAppliance = false, 
                                                      Func<Command, bool> requestStop = null, 
                                                      Func<Command, string> requestRestart = null, 
                                                      Action onReconnect = null)
        {
            return SendImpl(ref cmd, token, stopAppliance, requestStop, requestRestart, onReconnect);
        }

        /// <summary>
        /// cmd is passed by ref because HandleApplianceStopAndRestart may swap it for a composite
        /// with a stop command in front. Execute then reads the swapped command.
        /// </summary>
        private Task<DataResult<CommandResponse>> SendImpl(ref Command cmd, 
                                                           CancellationToken token, 
                                                           bool stopAppliance = false, 
                                                           Func<Command, bool> requestStop = null,
                                                           Func<Command, string> requestRestart = null, 
                                                           Action onReconnect = null)
        {
            try
            {
                Log.Write(LogLevel.DEBUG, "ClientConnection: SendImpl");
                // Prompt and stop errors come back as a completed DataResult here, not as a thrown
                // exception. OperationCanceledException maps to Cancelled, and anything else maps
                // to Failure.
                cmd = HandleApplianceStopAndRestart(cmd, ref stopAppliance, requestStop, requestRestart, onReconnect);
                Log.Write(LogLevel.DEBUG, "HandleApplianceStopAndRestart Complete");
            }
            catch (OperationCanceledException e)
            {
                return TaskUtility.GenerateTaskWithValue(new DataResult<CommandResponse>(StatusResult.Type.Cancelled, e.Message));
            }
            catch (Exception e)
            {
                return TaskUtility.GenerateTaskWithValue(new DataResult<CommandResponse>(StatusResult.Type.Failure, e.Message));
            }

            Log.Write(LogLevel.DEBUG, "ClientConnection: Sending command");
            Task<CommandResponse> sendTask = SendCommand(cmd, token);
            // A ref parameter cannot be captured in a lambda, so the final command is copied into
            // a local for the continuation.
            Command cmdCopy = cmd;
            return sendTask.ContinueWith((task) => { return HandleTaskResponse(task, stopAppliance, cmdCopy); });
        }

        /// <summary>
        /// Asks the caller or user about stopping or restarting, starts the reconnect when a
        /// restart follows, and returns the command to send. Throws OperationCanceledException when
        /// the user declines.
        /// </summary>
        private Command HandleApplianceStopAndRestart(Command cmd, 
                                                      ref bool stopAppliance, 
                                                      Func<Command, bool> requestStop, 
                                                      Func<Command, string> requestRestart, 
                                                      Action onReconnect)
        {
            Log.Write(LogLevel.DEBUG, "HandleApplianceStopAndRestart");
            // The default stop prompt is installed only when a stop was requested. requestStop is
            // only called under that same condition.
            if (stopAppliance && requestStop == null)
            {
                requestStop = DefaultStopRequest;
            }
            if (requestRestart == null)
            {
                requestRestart = DefaultRestartRequest;
            }

            // No stop is needed when the appliance is already Halted. Because stopAppliance is a
            // ref parameter, the caller also sees false, and HandleResponse then does not expect a
            // composite reply.
            stopAppliance = stopAppliance && m_appliance.Mode != ConfigBase.Mode.Halted;

            Log.Write(LogLevel.DEBUG, "HandleApplianceStopAndRestart before WillRequireRestart");
            int baseRestartDuration = cmd.WillRequireRestart(m_appliance.Config);
            Log.Write(LogLevel.DEBUG, "HandleApplianceStopAndRestart after WillRequireRestart");
            // A positive value means the command forces a restart. In that case the restart prompt
            // replaces the stop prompt, and the stop question is never asked.
            if (baseRestartDuration > 0)
            {
                Log.Write(LogLevel.DEBUG, "HandleApplianceStopAndRestart baseRestartDuration > 0");
                string confirm = requestRestart(cmd);
                Log.Write(LogLevel.DEBUG, "HandleApplianceStopAndRestart after invoke");
                if (!string.IsNullOrEmpty(confirm))
                {
                    // The value scales per unit of WillRequireRestart. For example, 30 seconds per
                    // unit and a result of 2 give a 60 second duration.
                    TimeSpan duration = TimeSpan.FromSeconds(SystemLimits.Instance.TimeReqdForRestartInSecs * baseRestartDuration);
                    Log.Write(LogLevel.DEBUG, "HandleApplianceStopAndRestart initiate reconnect");
                    // The reconnect starts before the command is even sent. Every later failure or
                    // cancellation path calls CancelReconnect to undo it.
                    m_appliance.InitiateReconnect(confirm, duration, ReconnectTime, onReconnect);
                    
                }
                else
                {
                    throw new OperationCanceledException("Operation was cancelled to avoid restart.");
                }
            }
            else
            {
                if (stopAppliance && !requestStop(cmd))
                {
                    throw new OperationCanceledException("Operation was cancelled to avoid stopping the appliance.");
                }
            }
            
            if (stopAppliance)
            {
                // An edit command gets its stop sent on its own, and the send is not awaited. Any
                // other command is wrapped as [stop, cmd], so the stop runs first on the
                // appliance.
                if (cmd is EditCommand)
                {
                    Command stopCmd = new AdminSetModeCommand(ConfigBase.Mode.Halted);
                    this.SendCommand(stopCmd);
                    stopAppliance = false;
                }
                else
                {
                    CompositeCommand stopCmd = new CompositeCommand();
                    stopCmd.AddCommand(new AdminSetModeCommand(ConfigBase.Mode.Halted));
                    stopCmd.AddCommand(cmd);
                    cmd = stopCmd;
                }
            }
            return cmd;
        }

        /// <summary>
        /// Runs as a continuation of the send. It turns cancellation, faults and replies into a
        /// DataResult, and cancels an initiated reconnect on every path that is not a success.
        /// </summary>
        private DataResult<CommandResponse> HandleTaskResponse(Task<CommandResponse> cmdTask, bool applianceStopped, Command cmd)
        {
            if (cmdTask.IsCanceled)
            {
                if (m_appliance.ReconnectInitiated)
                {
                    m_appliance.CancelReconnect();
                }
                return new DataResult<CommandResponse>(StatusResult.Type.Cancelled, "The operation was cancelled");
            }
            else if (cmdTask.IsFaulted)
            {
                var exception = cmdTask.Exception.Flatten();
                // An aborted request during an initiated reconnect means the link dropped because
                // the appliance is restarting. This is reported as success.
                if (m_appliance.ReconnectInitiated && exception.InnerExceptions.Any(ex => ex is RequestAbortedException))
                {
                    return new DataResult<CommandResponse>(StatusResult.Type.Success, "Appliance is restarting.");
                }

                if (m_appliance.ReconnectInitiated)
                {
                    m_appliance.CancelReconnect();
                }
                return new DataResult<CommandResponse>(StatusResult.Type.Failure, exception.GenerateMessage());
            }
            else
            {
                return HandleResponse(cmdTask.Result, applianceStopped, cmd);
            }
        }

        /// <summary>
        /// When the appliance was stopped, the reply must be the composite built in
        /// HandleApplianceStopAndRestart. Index 0 is the stop reply and index 1 is the caller's
        /// command reply.
        /// </summary>
        private DataResult<CommandResponse> HandleResponse(CommandResponse response, bool applianceStopped, Command cmd)
        {
            if (applianceStopped)
            {
                var compositeResp = response as CompositeCommandResponse;
                // The composite check comes first, so a reply that is not a composite fails
                // cleanly instead of throwing on Responses.
                if (compositeResp == null || !compositeResp.WasSuccessful())
                {
                    if (m_appliance.ReconnectInitiated)
                    {
                        m_appliance.CancelReconnect();
                    }
                    return new DataResult<CommandResponse>(StatusResult.Type.Failure, response.FailureReason, response);
                }
                var stopResp = compositeResp.Responses[0];
                if (!stopResp.WasSuccessful())
                {
                    if (m_appliance.ReconnectInitiated)
                    {
                        m_appliance.CancelReconnect();
                    }
                    return new DataResult<CommandResponse>(StatusResult.Type.Failure, "Couldn't stop the appliance. " + stopResp.FailureReason, response);
                }

                response = compositeResp.Responses[1];
            }

            if (!response.WasSuccessful())
            {
                if (m_appliance.ReconnectInitiated)
                {
                    m_appliance.CancelReconnect();
                }
                return new DataResult<CommandResponse>(StatusResult.Type.Failure, response.FailureReason, response);
            }
            return new DataResult<CommandResponse>(StatusResult.Type.Success, "Operation completed", response);
        }

        /// <summary>
        /// This will attempt to issue the given command on the connection and wait until a response is received.
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        public DataResult<CommandResponse> SendAndWait(Command cmd, bool stopAppliance = false, Func<Command, bool> requestStop = null, Func<Command, string> requestRestart = null, Action onReconnect = null)
        {
            return SendAndWait(cmd, CancellationToken.None, stopAppliance, requestStop, requestRestart, onReconnect);
        }

        /// <summary>
        /// This will attempt to issue the given command on the connection and wait until a response is received.
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="token">A cancellation token</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        public DataResult<CommandResponse> SendAndWait(Command cmd, CancellationToken token, 
                                                       bool stopAppliance = false, 
                                                       Func<Command, bool> requestStop = null, 
                                                       Func<Command, string> requestRestart = null, 
                                                       Action onReconnect = null)
        {
            // Only OperationCanceledException is caught here. Other errors from the prompts or
            // reconnect reach the caller, while SendImpl turns them into Failure.
            try
            {
                cmd = HandleApplianceStopAndRestart(cmd, ref stopAppliance, requestStop, requestRestart, onReconnect);
            }
            catch (OperationCanceledException e)
            {
                return new DataResult<CommandResponse>(StatusResult.Type.Cancelled, e.Message);
            }

            CommandResponse resp;
            try
            {
                // Result rethrows an abort from a lost link, so the restart rule below can see it;
                // SendCommandAndWait would turn it into a Failure reply.
                resp = SendCommand(cmd).Result;
                return HandleResponse(resp, applianceStopped: stopAppliance, cmd: cmd);
            }
            catch (AggregateException aex)
            {
                aex = aex.Flatten();
                // Same restart rule as HandleTaskResponse: an abort while a reconnect is initiated
                // counts as success.
                if (m_appliance.ReconnectInitiated && aex.InnerExceptions.Any(e => e is RequestAbortedException))
                {
                    return new DataResult<CommandResponse>(StatusResult.Type.Success, "Appliance restarting");
                }
                if (aex.InnerExceptions.All(e => e is OperationCanceledException))
                {
                    return new DataResult<CommandResponse>(StatusResult.Type.Cancelled, "Operation was cancelled");
                }
                else
                {
                    return new DataResult<CommandResponse>(StatusResult.Type.Failure, aex.GenerateMessage());
                }
            }
        }

        /// <summary>
        /// This will attempt to send the command and acquire any necessary locks on the connection.
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        public Task<DataResult<CommandResponse>> Execute(Command cmd, bool stopAppliance = false, 
                                                         Func<Command, bool> requestStop = null, 
                                                         Func<Command, string> requestRestart = null, 
                                                         Action onReconnect = null)
        {
            return Execute(cmd, CancellationToken.None, stopAppliance, requestStop, requestRestart, onReconnect);
        }

        /// <summary>
        /// This will attempt to send the command and acquire any necessary locks on the connection.
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="token">A cancellation token</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        public Task<DataResult<CommandResponse>> Execute(Command cmd, CancellationToken token, bool stopAppliance = false, 
                                                         Func<Command, bool> requestStop = null, 
                                                         Func<Command, string> requestRestart = null, 
                                                         Action onReconnect = null)
        {
            // After this call, cmd may be the composite stop wrapper. The restart check below and
            // ExecuteCommand both see that command.
            var sendTask = SendImpl(ref cmd, token, stopAppliance, requestStop, requestRestart, onReconnect);
            // If it will require restart, there is no reason to commit
            if (cmd.WillRequireRestart(m_appliance.Config) > 0)
            {
                return sendTask;
            }

            // task.Result is always a DataResult. SendImpl never lets the continuation fault on a
            // failed send.
            return sendTask.ContinueWith(task => ExecuteCommand(cmd, task.Result));
        }

        /// <summary>
        /// Applies a successfully sent command to the local config on the UI thread, then reports
        /// edits through CommandComplete. Failed results skip the local apply but are still
        /// reported.
        /// </summary>
        private DataResult<CommandResponse> ExecuteCommand(Command cmd, DataResult<CommandResponse> response)
        {
            // Only actually execute the command if the send was successful
            if (response.Successful)
            {
                var commandResponse = response.Data;
                try
                {
                    // The cleaned command built from the appliance command factories is what gets
                    // applied locally, not the command object that was sent.
                    Command cleanCmd = cmd.CleanCommand(m_appliance.CommandFactories);
                    MvvmPearls.Threading.Execute.OnUIThread(() =>
                    {
                        if (m_appliance.Config != null)
                        {
                            commandResponse = m_appliance.Config.ExecuteCommand("user", cleanCmd);
                        }
                    });
                }
                catch (Exception ex)
                {
                    // A local apply error is only logged. The result stays successful and keeps
                    // the appliance's reply as its data.
                    Log.Post(LogLevel.WARN, ex);
                }
                response = new DataResult<CommandResponse>(response, commandResponse);
            }

            // Edit commands are reported even when the send failed, so the callback must check the
            // result itself.
            if (this.CommandComplete != null && cmd is EditCommand)
            {
                var editCmd = cmd as EditCommand;
                CommandComplete(response.Data, editCmd);
            }
            return response;
        }


        #region Helpers

        /// <summary>
        /// Turns a lock request task into a StatusResult. Cancellation and faults are checked
        /// before Result is read, because reading Result on such a task throws.
        /// </summary>
        private static StatusResult HandleLockTaskResult(Task<CommandResponse> lockTask, IEnumerable<Lock> locks, Command cmd)
        {
            if (lockTask.IsCanceled)
            {
                return new StatusResult(StatusResult.Type.Cancelled, "Operation cancelled");
            }
            if (lockTask.IsFaulted)
            {
                return new StatusResult(StatusResult.Type.Failure, "Failed to acquire locks: " + lockTask.Exception.FlattenAndGenerateMessage());
            }
            return HandleLockResult(lockTask.Result, locks, cmd);
        }

        private static StatusResult HandleLockResult(CommandResponse lockResult, IEnumerable<Lock> locks, Command cmd)
        {
            if (lockResult.WasSuccessful())
            {
                var editCmd = cmd as EditCommand;
                if (editCmd != null)
                {
                    // On success, the acquired locks move onto the edit command so the UI manages
                    // their release.
                    locks.ForEach(l => editCmd.MoveLockToUIManagedLocks(l));
                }
                return new StatusResult(StatusResult.Type.Success, "Locks acquired");
            }
            else if (lockResult is LockFailedResponse)
            {
                var failed = (LockFailedResponse)lockResult;
                return new StatusResult(StatusResult.Type.Failure, "Failed to acquire locks: " + Environment.NewLine + GenerateLockError(failed.ConflictingLocks));
            }
            return new StatusResult(StatusResult.Type.Failure, "Failed while trying to acquire locks. " + lockResult.FailureReason);
        }

        private static string GenerateLockError(IEnumerable<LockConflict> conflicts)
        {
            var sb = new StringBuilder();
            foreach (var c in conflicts)
            {
                sb.AppendLine(string.Format("{0} is locked by {1}", c.Name, c.Owner));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Retries the unlock when the reply is not successful, up to the given number of sends.
        /// The default of 3 means at most three UnlockCommands. Zero or less sends nothing.
        /// </summary>
        public void ReleaseLocks(IEnumerable<Lock> locks, int attempts = 3)
        {
            if (attempts <= 0)
            {
                return;
            }
            var cmd = new UnlockCommand() { Locks = locks.ToList() };

            var resultTask = this.SendCommand(cmd);

            resultTask.ContinueWith((task) =>
            {
                // A task that faults or is cancelled throws when Result is read inside this
                // continuation, so no retry happens in that case.
                if (!task.IsCompleted || !task.Result.WasSuccessful())
                {
                    this.ReleaseLocks(locks, attempts - 1);
                }
            });
        }

        // IComm
        public Action<CommandResponse, EditCommand> CommandComplete { get; set; }
        public event EventHandler<UnsolicitedCommandEventArgs> CommandReceived;
        public event EventHandler ConnectionLost;


        public DataResult<CommandResponse> ExecuteAndWait(Command cmd, bool stopAppliance = false, 
                                                          Func<Command, bool> requestStop = null, 
                                                          Func<Command, string> requestRestart = null, 
                                                          Action onReconnect = null)
        {
            return ExecuteAndWait(cmd, CancellationToken.None, stopAppliance, requestStop, requestRestart, onReconnect);
        }

        public DataResult<CommandResponse> ExecuteAndWait(Command cmd, CancellationToken token, 
                                                          bool stopAppliance = false, 
                                                          Func<Command, bool> requestStop = null, 
                                                          Func<Command, string> requestRestart = null, 
                                                          Action onReconnect = null)
        {
            var response = SendAndWait(cmd, token, stopAppliance, requestStop, requestRestart, onReconnect);
            return ExecuteCommand(cmd, response);
        }

        /// <summary>
        /// This will send the command to resolve references, merge the command, and then send
        /// another command to resolve references.  The superfluous resolve references merges
        /// with a single no-op command, ensuring that the config will have the full list of
        /// references, and that those not needed can be removed.
        /// 
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// 
        /// This will attempt to send the command and acquire any necessary locks on the connection.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        public Task<DataResult<CommandResponse>> ExecuteWithResolveReferences(EditCommand cmd, bool stopAppliance = false, 
                                                                              Func<Command, bool> requestStop = null, 
                                                                              Func<Command, string> requestRestart = null, 
                                                                              Action onReconnect = null)
        {
            var compositeCmd = CreateResolveReferencesWrapperCommand(cmd);
            return Execute(compositeCmd, CancellationToken.None, stopAppliance, requestStop, requestRestart, onReconnect);
        }

        /// <summary>
        /// This will send the command to resolve references, merge the command, and then send
        /// another command to resolve references.  The superfluous resolve references merges
        /// with a single no-op command, ensuring that the config will have the full list of
        /// references, and that those not needed can be removed.
        /// 
        /// The optional parameters allow the user to be prompted for automatic 
        /// stopping or restarting of the appliance. If none of the optional parameters 
        /// are given, the operation will fail if stopping or restarting is required.
        /// 
        /// This will attempt to send the command and acquire any necessary locks on the connection.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <param name="stopAppliance">If true, the appliance must be stopped before performing the operation</param>
        /// <param name="requestStop">A delegate invoked to request if the appliance is safe to stop. If null, the user is prompted for whether to stop the appliance</param>
        /// <param name="requestRestart">A delegate invoked to request if the appliance is safe to restart. If null, the user is prompted for whether to restart the appliance</param>
        /// <param name="onReconnect">A delegate invoked when the appliance has reconnected</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        /// <exception cref="OperationCanceledException">The user cancelled one of the operations</exception>
        public DataResult<CommandResponse> ExecuteWithResolveReferencesAndWait(EditCommand cmd, bool stopAppliance = false, 
                                                                               Func<Command, bool> requestStop = null, 
                                                                               Func<Command, string> requestRestart = null, 
                                                                               Action onReconnect = null)
        {
            var compositeCmd = CreateResolveReferencesWrapperCommand(cmd);
            return ExecuteAndWait(compositeCmd, CancellationToken.None, stopAppliance, requestStop, requestRestart, onReconnect);
        }

        /// <summary>
        /// This will send the command to resolve references, merge the command, and then send
        /// another command to resolve references.  The superfluous resolve references merges
        /// with a single no-op command, ensuring that the config will have the full list of
        /// references, and that those not needed can be removed.
        /// </summary>
        /// <param name="cmd">The command to execute</param>
        /// <returns>If successful, the appropriate data structure, otherwise an error</returns>
        public static CompositeEditCommand CreateResolveReferencesWrapperCommand(EditCommand cmd)
        {
            // The order matters. References are resolved with true before the edit, the edit is
            // applied, and then they are resolved again with false. All three commands share the
            // edit's ConfigVersion.
            var compositeCmd = new CompositeEditCommand(cmd.ConfigVersion);
            var resolveReferencesCmd = new ResolveReferencesCommand(cmd.ConfigVersion, true);
            compositeCmd.AddCommand(resolveReferencesCmd);
            compositeCmd.AddCommand(cmd);

            var resolveReferencesCmd2 = new ResolveReferencesCommand(cmd.ConfigVersion, false);
            compositeCmd.AddCommand(resolveReferencesCmd2);

            return compositeCmd;
        }


        /// <summary>
        /// Blocks the calling thread. Any fault, including an abort from a lost connection, is
        /// returned as a Failure reply instead of being thrown.
        /// </summary>
        public CommandResponse SendCommandAndWait(Command cmd)
        {
            if (m_client == null)
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);

            TaskCompletionSource<CommandResponse> tcs;
            lock(m_pendingRequests)
            {
                tcs = new TaskCompletionSource<CommandResponse>();
                m_pendingRequests.Add(tcs);
                m_client.SendCommandAsync(cmd, tcs, OnCommandComplete, null);
            }
            try
            {
                tcs.Task.Wait();
            }
            catch (Exception)
            {
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
            }
            return tcs.Task.Result;
        }

        /// <summary>
        /// The token is not registered here, so cancellation does not end this wait. Only a reply,
        /// an abort or a lost connection does.
        /// </summary>
        public CommandResponse SendCommandAndWait(Command cmd, CancellationToken cancellation)
        {
            if (m_client == null)
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);

            TaskCompletionSource<CommandResponse> tcs;
            lock (m_pendingRequests)
            {
                tcs = new TaskCompletionSource<CommandResponse>();
                m_pendingRequests.Add(tcs);
                m_client.SendCommandAsync(cmd, tcs, OnCommandComplete, null);
            }
            try
            {
                tcs.Task.Wait();
            }
            catch (Exception)
            {
                return new CommandResponse(cmd.CmdId, CommandResponse.CommandStatus.Failure);
            }
            return tcs.Task.Result;
        }
        
        /// <summary>
        /// Follows the requestRestart contract: it returns reason when the user confirms and null
        /// otherwise. The query's default answer is false.
        /// </summary>
        public string RequestRestart(string reason, string request, string caption)
        {
            bool confirm = SELLELIN.AppliancePluginLibrary.ServicesContainer.MessageBox.Query(request, caption, false);
            if (confirm)
            {
                return reason;
            }
            return null;
        }

        public ICommClient GetCommClient()
        {
            return m_client;
        }

        #endregion
    }
}
