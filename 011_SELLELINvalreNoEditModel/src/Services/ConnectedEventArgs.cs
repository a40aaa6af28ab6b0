using System;

using SELLELIN.valreNo.EditModel.ManagerObjects;


namespace SELLELIN.valreNo.EditModel.Services
{

    /// <summary>
    /// Carries the outcome of a connection attempt to event handlers: the result code, the address
    /// and port involved, and a message. All of these are fixed once the constructor sets them.
    /// </summary>
    public class ConnectedEventArgs : EventArgs
    {
        public ConnectionResults Result { get; private set; }
        public string Message { get; private set; }
        public string Address { get; private set; }
        public int Port { get; private set; }


        public ConnectedEventArgs(ConnectionResults result, string addr, int port, string message)
            : base()
        {
            this.Result = result;
            this.Address = addr;
            this.Message = message;
            this.Port = port;
        }
    }
}
