namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Controls
{
    using System;

    /// <summary>
    /// Indicates that something should provide events when it is occupied.
    /// </summary>
    public interface IBusySignaller
    {
        /// <summary>
        /// Raised when the event source is occupied and what its activity is.
        /// </summary>
        event Action<string> Busy;
        /// <summary>
        /// Raised when the event source is now free.
        /// </summary>
        event Action Finished;
    }
}
