/*
 * Log filter that decides whether an entry shows, based on its severity level and five per-level
 * switches. It also supplies fixed display text and no icons, so it can be listed as a selectable
 * item. Entries carrying no level are always hidden.
 */
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public class LevelFilter : ILogFilter, IDisplayItem
    {
        public bool ShowFatal { get; set; }
        public bool ShowError { get; set; }
        public bool ShowWarn { get; set; }
        public bool ShowInfo { get; set; }
        public bool ShowDebug { get; set; }

        /// <summary>
        /// The SystemLogEntry cast is tried first, and the second entry type is read only when that
        /// cast fails. Plain LogEntry objects, and any other type, return false. A level outside
        /// the five handled cases is also hidden, so a new level shows only after a case is added
        /// here.
        /// </summary>
        public bool Filter(LogEntry entry)
        {
            LogSettingsBase.Levels level;
            SystemLogEntry sysEntry = entry as SystemLogEntry;
            RavenSystemLogEntry rsEntry;
            if(sysEntry != null)
            {
                level = sysEntry.Level;
            }
            else if(entry is RavenSystemLogEntry)
            {
                rsEntry = entry as RavenSystemLogEntry;
                level = rsEntry.Level;
            }
            else
                return false;
            switch(level)
            {
                case LogSettingsBase.Levels.FATAL:
                    return ShowFatal;
                case LogSettingsBase.Levels.ERROR:
                    return ShowError;
                case LogSettingsBase.Levels.WARN:
                    return ShowWarn;
                case LogSettingsBase.Levels.INFO:
                    return ShowInfo;
                case LogSettingsBase.Levels.DEBUG:
                    return ShowDebug;
                default:
                    return false;
            }
        }

        public string Name
        {
            get { return "Log level filter"; }
        }

        public string Description
        {
            get { return "Filter log messages by message severity level"; }
        }

        public bool HasIcon
        {
            get { return false; }
        }

        public bool HasSmallIcon
        {
            get { return false; }
        }

        public object SmallIcon
        {
            get { return null; }
        }

        public bool HasLargeIcon
        {
            get { return false; }
        }

        public object LargeIcon
        {
            get { return null; }
        }
    }
}
