using System.IO;
using System.Collections.Generic;
using System.ComponentModel;

using SELLELIN.AppliancePluginLibrary.Navigation;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances
{
    /// <summary>
    /// Plugin definition to represent how to interact with a particular log, limiting the view for
    /// file access to the API, and allowing the use of forcing the use of the API to access the
    /// file, minimizing code duplication
    /// </summary>
    public interface ILogInstance
    {
        /// <summary>
        /// Pattern of log file names, the folder they are in, and the prefix they start with.
        /// </summary>
        string LogPattern { get; }
        string LogLocation { get; }
        string LogPrefix { get; }

        /// <summary>
        /// Parses the stream into entries; the IEnumerable may be read lazily, so keep the stream
        /// open until the entries are used.
        /// </summary>
        IEnumerable<LogEntry> Import(Stream log);

        /// <summary>
        /// Filters offered for this log, and the default sort order.
        /// </summary>
        IEnumerable<ILogFilter> SupportedFilters { get; }

        IEnumerable<SortDescription> SortDescriptions { get; }

    }

}
