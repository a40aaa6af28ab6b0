namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    /// <summary>
    /// One line of the Raven user action log; the line has the Raven audit log's layout
    /// (timestamp "yyyy.MM.dd HH:mm:ss.fff", then the message).
    /// </summary>
    public class RavenUserActionLogEntry : RavenAuditLogEntry
    {
        public RavenUserActionLogEntry(string line)
            : base(new[] { line })
        {
        }
    }
}
