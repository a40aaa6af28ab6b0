/*
 * Runs commands in-process by handing them straight to an ICommandHandler under a fixed username,
 * with no network connection. Both send paths first pass the command through CleanCommand with the
 * factory and wrap it in a CommandInfo. They then give the handler a completion callback that
 * forwards the response to that CommandInfo through NotifyClient. SendCommand blocks on the
 * CommandInfo's CompleteEvent until the callback has run. SendCommandAsync returns at once and
 * leaves delivery to the callback and dispatcher stored in the CommandInfo.
 */
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>Client side object used for executing a command locally without
    /// the overhead of an XML RPC call.  This class is intentended for use 
    /// in integration testing.</summary>
    public class LocalCommClient : ICommClient
    {
        public string Username;

        private ICommandFactory commandFactory;
        private ICommandHandler commandHandler;

        public LocalCommClient(string username, ICommandFactory commandFactory, ICommandHandler commandHandler)
        {
            Username = username;
            this.commandFactory = commandFactory;
            this.commandHandler = commandHandler;
        }

        /// <summary>
        /// There is no connection to open, so Connect always reports success and Disconnect does
        /// nothing.
        /// </summary>
        public bool Connect()
        {
            return true;
        }

        public void Disconnect()
        {
        }

        public CommandResponse SendCommand(Command cmd)
        {
            // The cleaned command replaces the caller's object, and it is the cleaned one that the
            // handler executes.
            cmd = cmd.CleanCommand(commandFactory);
            CommandInfo cmdInfo = new CommandInfo(cmd);
            commandHandler.ExecuteCommand(Username, cmd, SyncCommandComplete, cmdInfo);
            // WaitOne has no timeout, so this call returns only after CompleteEvent has been
            // signalled.
            cmdInfo.CompleteEvent.WaitOne();
            return cmdInfo.Response;
        }

        public void SyncCommandComplete(Command cmd, CommandResponse response, object contextObj)
        {
            CommandInfo cmdInfo = (CommandInfo)contextObj;
            cmdInfo.NotifyClient(response);
        }

        public void SendCommandAsync(Command cmd, object contextObj, CommCallback callback, Dispatcher dispatcher)
        {
            cmd = cmd.CleanCommand(commandFactory);
            CommandInfo cmdInfo = new CommandInfo(cmd, contextObj, callback, dispatcher);
            commandHandler.ExecuteCommand(Username, cmd, AsyncCommandComplete, cmdInfo);
        }

        public void AsyncCommandComplete(Command cmd, CommandResponse response, object contextObj)
        {
            CommandInfo cmdInfo = (CommandInfo)contextObj;
            cmdInfo.NotifyClient(response);
        }
    }
}
