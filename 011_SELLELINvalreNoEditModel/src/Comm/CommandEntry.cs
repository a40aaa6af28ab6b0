/*
 * Holds what CommandHandler queues for one request: the requesting user, the command, the callback
 * that gets the response, and a context object that is returned unchanged.
 */
namespace SELLELIN.valreNo.EditModel.Comm
{
    internal class CommandEntry
    {
        public string username;
        public Command cmd;
        public CommandCallback callback;
        public object contextObj;

        public CommandEntry(string username, Command cmd, CommandCallback callback, object contextObj)
        {
            this.username = username;
            this.cmd = cmd;
            this.callback = callback;
            this.contextObj = contextObj;
        }
    }
}
