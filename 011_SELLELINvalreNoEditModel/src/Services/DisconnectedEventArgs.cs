using System;


namespace SELLELIN.valreNo.EditModel.Services
{

    /// <summary>
    /// Event data for a disconnect, holding a message and a flag that tells whether the connection
    /// was lost; both are read-only after construction.
    /// </summary>
    public class DisconnectedEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public bool LostConnection { get; private set; }


        public DisconnectedEventArgs(string message, bool lostConnection)
            : base()
        {
            this.Message = message;
            this.LostConnection = lostConnection;
        }
    }
}
