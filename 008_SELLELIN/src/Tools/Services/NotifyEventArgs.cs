using System;

namespace SELLELIN.Tools.Services
{
    /// <summary>
    /// Notify event args
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Get the message
        /// </summary>
        public string Message { get; private set; }
        /// <summary>
        /// Get the fail reason
        /// </summary>
        public string Reason { get; private set; }
        /// <summary>
        /// Get if the operation was successful
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Create a new NotifyEventArgs
        /// </summary>
        /// <param name="success">Operation success</param>
        /// <param name="reason">Fail reason</param>
        /// <param name="message">Message</param>
        public NotifyEventArgs(bool success, string reason, string message)
        {
            // These values are set once in the constructor and cannot be changed afterwards.
            Success = success;
            Reason = reason;
            Message = message;
        }
    }
}
