/*
 * Server connection control and unsolicited responses; ISecurityProvider checks a user's named
 * permission, returning true or false.
 */
namespace SELLELIN.valreNo.CommBase
{
    public interface ICommandServer
    {
        void SendUnsolicitedResponses(Command cmd, object client);
        void CloseAllConnections();
        void Terminate();
        void TerminateForRestart();
    }

    public interface ISecurityProvider
    {
        bool CheckPermission(string username, string permission);
    }
}
