/*
 * Log filter that keeps entries whose message contains Text, matching case by default, and
 * describes itself with a fixed name and description and no icons.
 */
using SELLELIN.AppliancePluginLibrary.Navigation;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    public class MessageFilter : ILogFilter, IDisplayItem
    {
        public MessageFilter()
        {
            CaseSensitive = true;
        }

        public bool CaseSensitive { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// When CaseSensitive is false both strings are lowercased first, so Text "Error" matches
        /// "disk error"; with the default true it does not. An empty Text matches every message.
        /// </summary>
        public bool Filter(LogEntry entry)
        {
            string filter = Text;
            string message = entry.Message;

            if (!CaseSensitive)
            {
                filter = filter.ToLower();
                message = message.ToLower();
            }

            return message.Contains(filter);
        }


        public string Name
        {
            get { return "Log message filter"; }
        }

        public string Description
        {
            get { return "Filter log messages by searching for matching phrases in the message"; }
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
