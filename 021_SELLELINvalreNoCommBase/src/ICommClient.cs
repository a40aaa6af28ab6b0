/*
 * Client connection: connect, disconnect, and send Commands synchronously, or asynchronously with
 * a context object, a callback and a WPF Dispatcher.
 */
namespace SELLELIN.valreNo.CommBase
{
    public interface ICommClient
    {
        bool Connect();
        void Disconnect();
        CommandResponse SendCommand(Command cmd);
        void SendCommandAsync(Command cmd,
                              object contextObj,
                              CommCallback callback,
                              System.Windows.Threading.Dispatcher dispatcher);
   }
}
