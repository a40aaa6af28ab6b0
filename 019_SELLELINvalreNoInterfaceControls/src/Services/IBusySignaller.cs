using System;

namespace SELLELIN.valreNo.InterfaceControls.Services
{
    /// <summary>
    /// Signals busyness state (begin and end).
    /// </summary>
    public interface IBusySignaller
    {
        /// <summary>
        /// Carries a message describing the operation that started.
        /// </summary>
        event Action<string> Busy;
        /// <summary>
        /// Raised once the operation started by Busy ends, whatever the outcome.
        /// </summary>
        event Action Finished;
    }
}
