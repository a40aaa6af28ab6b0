/*
 * Command that replaces the configuration's time-sync settings with the ones it carries. Settings
 * travel as a nested "TimeSynch" child element. Execute first audits the differences between the
 * current and new settings, then stores the new ones. Running it requires ADMIN permission.
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class SetTimeSyncCommand : Command
    {
        public TimeSyncSettings TimeSyncSettings;

        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(3);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

        override public string URL { get { return "/runtime/appliance/settimesync"; } }
        override public int HTTPMethod { get { return 2; } }

        override public bool SaveState { get { return true; } }
        override public bool NotifyAllClients { get { return true; } }

        /// <summary>
        /// Uses the base's parameterless constructor; only the XML path passes an element to the
        /// base.
        /// </summary>
        public SetTimeSyncCommand(TimeSyncSettings settings)
        {
            this.TimeSyncSettings = settings;
        }

        public SetTimeSyncCommand(IXmlElement elem)
            : base(elem)
        {
            this.TimeSyncSettings = new TimeSyncSettings((IXmlElement)elem.SelectSingleNode("TimeSynch"));
        }

        override public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "SetTimeSyncCommand");
            elem.AppendChild(this.TimeSyncSettings.Export(doc));
            return elem;
        }

        override public bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            // The diff must be taken before the assignment below; afterwards both sides would be
            // the same object and nothing would be logged.
            string changes = GenerateAuditLogChanges(cfg.TimeSyncSettings, TimeSyncSettings);
            // Nothing is written to the audit log when no differences are reported.
            if (!String.IsNullOrEmpty(changes))
            {
                AuditLog(username + " edited time sync settings: " + changes);
            }
            // The config keeps a reference to this command's settings object rather than a copy.
            cfg.TimeSyncSettings = this.TimeSyncSettings;
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
