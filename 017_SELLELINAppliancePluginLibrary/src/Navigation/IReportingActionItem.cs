using System;

namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    /// <summary>
    /// An item that fires off events when specific points are reached in an operation, like when a command is 
    /// executed and when it has completed.  The functionality is less than background worker, but involves some
    /// commanding operations that turn some advice requirements into actual rules
    /// </summary>
    public interface IReportingActionItem : IActionItem
    {

        /// <summary>
        /// The action has started
        /// </summary>
        event EventHandler CommandExecuting;

        /// <summary>
        /// The action has completed
        /// </summary>
        event EventHandler CommandExecuted;
    }

}
