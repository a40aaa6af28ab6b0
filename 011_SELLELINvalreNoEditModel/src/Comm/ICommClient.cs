/*
 * Client connection contract: connect, disconnect, send a command and wait for the response, or
 * send asynchronously with a callback and a Dispatcher.
 */
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public interface ICommClient
    {
        bool Connect();
        void Disconnect();
        CommandResponse SendCommand(Command cmd);
        void SendCommandAsync(Command cmd, object contextObj, CommCallback callback, Dispatcher dispatcher);
    }
}
