using System.Windows.Threading;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// In-process client that runs commands through a handler directly, yet passes them through the
    /// same XML round trip a remote client would.
    /// </summary>
    public class LocalCommClient:ICommClient
    {
        public string Username;

        CommandFactorySet commandFactories;
        ICommandHandler commandHandler;

        public LocalCommClient(string username, CommandFactorySet commandFactories, ICommandHandler commandHandler)
        {
            Username = username;
            this.commandFactories = commandFactories;
            this.commandHandler = commandHandler;
        }

        public bool Connect()
        {
            // There is no connection to set up, so connecting always succeeds and Disconnect does
            // nothing.
            return true;
        }

        public void Disconnect()
        {
        }

        /// <summary>
        /// Blocks the calling thread until the handler invokes the callback; a handler that never
        /// calls back leaves this waiting forever.
        /// </summary>
        public CommandResponse SendCommand(Command cmd)
        {
            // Write out the command to XML and then read it back.  This will
            // ensure that the command processor only sees what is supported in
            // the XML format.
            cmd = cmd.CleanCommand(commandFactories);

            CommandInfo info = new CommandInfo(cmd);
            commandHandler.ExecuteCommand(Username, cmd, new CommandCallback(SyncCommandComplete), info);

            // Wait until command is completed
            info.CompleteEvent.WaitOne();

            return info.Response;
        }

        public void SyncCommandComplete(Command cmd, CommandResponse response, object contextObj)
        {
            CommandInfo info = (CommandInfo)contextObj;
            info.NotifyClient(response);
        }

        /// <summary>
        /// Returns without waiting; the result reaches the caller through the callback and
        /// dispatcher stored in CommandInfo.
        /// </summary>
        public void SendCommandAsync(Command cmd, object contextObj, CommCallback callback, Dispatcher dispatcher)
        {
            // Write out the command to XML and then read it back.  This will
            // ensure that the command processor only sees what is supported in
            // the XML format.
            cmd = cmd.CleanCommand(commandFactories);

            CommandInfo info = new CommandInfo(cmd, contextObj, callback, dispatcher);
            commandHandler.ExecuteCommand(Username, cmd, new CommandCallback(AsyncCommandComplete), info);
        }

        public void AsyncCommandComplete(Command cmd, CommandResponse response, object contextObj)
        {
            CommandInfo info = (CommandInfo)contextObj;
            info.NotifyClient(response);
        }
    }
}
