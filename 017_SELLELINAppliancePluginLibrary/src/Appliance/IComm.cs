namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using SELLELIN.Tools.DataStructures;
    using SELLELIN.valreNo.CommBase;


    /// <summary>
    /// Interaction with the appliance through the HTTP, FTP and SNMP protocols.
    /// </summary>
    public interface IComm
    {

        /// <summary>
        /// Forward a command to the appliance and expect the provided component to process any response.
        /// If requested, the appliance's connection will be stopped while the command is processed and 
        /// if the connection is not already stopped.
        /// </summary>
        /// <param name="cmd">Command to send to appliance</param>
        /// <param name="stopAppliance">True if the appliance's connection should be closed while processing the command</param>
        /// <param name="requestStop">Hook to stop a pending request</param>
        /// <param name="requestRestart">Hook to restart a pending restart, especially used when coming from a stopped state on configuration changes</param>
        /// <param name="onRestart">Action to perform following restart, such as sending a heartbeat command</param>		
        /// <returns>DataResult indicating status of action and any available data</returns>        
        Task<DataResult<CommandResponse>> Send(Command cmd, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);
        /// <summary>
        /// Same as Send with a token that cancels the wait for the response.
        /// </summary>
        Task<DataResult<CommandResponse>> Send(Command cmd, CancellationToken token, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);
        /// <summary>
        /// Blocking forms of Send; they hold the calling thread until the response arrives, so
        /// avoid them on the UI thread.
        /// </summary>
        DataResult<CommandResponse> SendAndWait(Command cmd, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);
        /// <summary>
        /// Blocking form that can also be cancelled through the token.
        /// </summary>
        DataResult<CommandResponse> SendAndWait(Command cmd, CancellationToken token, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);

        /// <summary>
        /// Forward a command to the appliance and expect the provided component to process any response.
        /// If requested, the appliance's connection will be stopped while the command is processed and 
        /// if the connection is not already stopped.
        /// </summary>
        /// <param name="cmd">Command to send to appliance</param>
        /// <param name="stopAppliance">True if the appliance's connection should be closed while processing the command</param>
        /// <param name="requestStop">Hook to stop a pending request</param>
        /// <param name="requestRestart">Hook to restart a pending restart, especially used when coming from a stopped state on configuration changes</param>
        /// <param name="onRestart">Action to perform following restart, such as sending a heartbeat command</param>		
        /// <returns>DataResult indicating status of action and any available data</returns>
        /// <remarks>Callers must call CommandComplete for the response to be returned with the status</remarks>
        Task<DataResult<CommandResponse>> Execute(Command cmd, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);
        /// <summary>
        /// Execute differs from Send in that the response reaches the caller only after
        /// CommandComplete is called.
        /// </summary>
        Task<DataResult<CommandResponse>> Execute(Command cmd, CancellationToken token, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);
        /// <summary>
        /// Blocking Execute; CommandComplete must still be called, or the wait does not end with a
        /// response.
        /// </summary>
        DataResult<CommandResponse> ExecuteAndWait(Command cmd, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);
        /// <summary>
        /// Blocking Execute that can be cancelled through the token.
        /// </summary>
        DataResult<CommandResponse> ExecuteAndWait(Command cmd, CancellationToken token, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onRestart = null);
        /// <summary>
        /// Execute the given command, first attempting to resolve any references in the command before sending
        /// </summary>
        /// <param name="cmd">Command TO BE SENT, unresolved references</param>
        /// <param name="stopAppliance">True if sending the command requires stopping the appliance</param>
        /// <param name="requestStop">Hook to stop a pending request</param>
        /// <param name="requestRestart">Hook to restart a pending restart, especially used when coming from a stopped state on configuration changes</param>
        /// <returns></returns>
        /// <remarks>The EditCommand data coming back will be a copy of the edit command with references </remarks>
        Task<DataResult<CommandResponse>> ExecuteWithResolveReferences(EditCommand cmd, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onReconnect = null);
        /// <summary>
        /// Blocking form of ExecuteWithResolveReferences; the data returned is a copy of the edit
        /// command with its references resolved.
        /// </summary>
        DataResult<CommandResponse> ExecuteWithResolveReferencesAndWait(EditCommand cmd, bool stopAppliance = false, Func<Command,bool> requestStop = null, Func<Command,string> requestRestart = null, Action onReconnect = null);

		
        /// <summary>
        /// Transmit a command to/from the appliance
        /// </summary>
        /// <param name="cmd">Command to be sent</param>
        /// <returns>Task containing the CommandResponse from the command sent</returns>
        /// <remarks>Will ignore stopping/restarting the appliance and may fail</remarks>
        Task<CommandResponse> SendCommand(Command cmd);
        /// <summary>
        /// Transmit a command to/from the appliance
        /// </summary>
        /// <param name="cmd">Command to be sent</param>
        /// <param name="cancellation">Cancellation token to allow the user to stop the wait</param>
        /// <returns>Task containing the CommandResponse from the command sent</returns>
        /// <remarks>Will ignore stopping/restarting the appliance and may fail</remarks>
        /// <exception cref="OperationCanceledException">Exception if the command or response gathering were canceled</exception>
        Task<CommandResponse> SendCommand(Command cmd, CancellationToken cancellation);
        /// <summary>
        /// Transmit a command to/from the appliance and wait on the command to complete
        /// </summary>
        /// <param name="cmd">Command to be sent</param>
        /// <returns>Task containing the CommandResponse from the command sent</returns>
        /// <remarks>Will ignore stopping/restarting the appliance and may fail</remarks>
        /// <exception cref="AggregateException">Exceptions that occurred sending the command</exception>
        CommandResponse SendCommandAndWait(Command cmd);
        /// <summary>
        /// Transmit a command to/from the appliance and wait on the command to complete
        /// </summary>
        /// <param name="cmd">Command to be sent</param>
        /// <param name="cancellation">Cancellation token to allow the user to stop the wait</param>
        /// <returns>Task containing the CommandResponse from the command sent</returns>
        /// <remarks>Will ignore stopping/restarting the appliance and may fail</remarks>
        /// <exception cref="OperationCanceledException">Exception if the command or response gathering were canceled</exception>
        /// <exception cref="AggregateException">Exceptions that occurred sending the command</exception>
        CommandResponse SendCommandAndWait(Command cmd, CancellationToken cancellation);

        /// <summary>
        /// Fires when a command sent from the appliance completes
        /// </summary>
        /// <param name="">CommandResponse from completed command sent</param>
        /// <param name="">Command that was sent</param>
        Action<CommandResponse,EditCommand> CommandComplete { get; set; }
	
        /// <summary>
        /// Asks for a restart of the appliance connection, giving a reason, the request text and a
        /// dialog caption, and returns a string result.
        /// </summary>
        string RequestRestart(string reason, string request, string caption);
		
		/// <summary>
		/// Underlying comm client; IsHTTPClient tells whether it talks to the appliance over HTTP.
		/// </summary>
		ICommClient GetCommClient();
        bool IsHTTPClient();


        /// <summary>
        /// Notification that the Appliance has sent a command.
        /// It is important to note that this method is not just for responses to the commands sent by the OTM, but it is also to 
        /// handle commands that are sent by the appliance.  All SNMP traps are an example of the latter.
        /// </summary>
        event EventHandler<UnsolicitedCommandEventArgs> CommandReceived;

        /// <summary>
        /// Raised when the connection to the appliance has been lost.
        /// </summary>
        event EventHandler ConnectionLost;

	}

}
