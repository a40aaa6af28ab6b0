using SELLELIN.AppliancePluginLibrary.Navigation;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    /// <summary>
    /// Reusable unit of criteria to be applied against a single log entry, which will return true if the object is
    /// located within a desired grouping
    /// </summary>
    public interface ILogFilter : IDisplayItem
    {

        /// <summary>
        /// Apply filter
        /// </summary>
        /// <param name="entry">Entry to evalutate</param>
        /// <returns>True/false indicating if the desired log fits the criteria</returns>
        bool Filter(LogEntry entry);

    }

}
