using System;

namespace SELLELIN.valreNo.EditModel.Services
{
    /// <summary>
    /// An offline configuration was loaded (or failed to load) into the appliance object.
    /// </summary>
    public class LoadedEventArgs : EventArgs
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }

        public LoadedEventArgs(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
