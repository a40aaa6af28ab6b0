/*
 * Callback signatures for command responses, each with the caller's context object passed back,
 * and for a lost connection.
 */
namespace SELLELIN.valreNo.EditModel.Comm
{
    public delegate void CommCallback(CommandResponse resp, object contextObj);

    public delegate void CommandCallback(Command cmd, CommandResponse response, object contextObj);

    public delegate void ConnectionLostCallback();
}
