/*
 * Runs commands for a named user, reports through CommandCallback, and can terminate.
 */
namespace SELLELIN.valreNo.EditModel.Comm
{
    public interface ICommandHandler
    {
        void ExecuteCommand(string username, Command cmd, CommandCallback callback, object contextObj);
        void Terminate();
    }
}
