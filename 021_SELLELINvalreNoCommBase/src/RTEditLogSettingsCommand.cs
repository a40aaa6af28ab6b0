using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This command is used to edit the runtime verbosity settings for log4net
    /// </summary>
    public class RTEditLogSettingsCommand : EditCommand
    {
        /// <summary>
        /// The Type of these settings picks the target log: "SYSTEM" or "AUDIT", compared
        /// case-sensitively.
        /// </summary>
        public LogSettingsBase LogSettings;

        /// <summary>
        /// Saved state so edit can be undone
        /// </summary>
        private LogSettingsBase oldSettings;

        public override bool NotifyAllClients
        {
            get { return true; }
        }

        public override bool SaveState
        {
            get { return true; }
        }

        /// <summary>
        /// After success the handler saves state and exports the log config, so the change survives
        /// a restart.
        /// </summary>
        public override bool ExportLogConfig
        {
            get { return true; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configVersion">Version of config files that might be impacted by the command execution</param>
        /// <param name="settings">New settings to use for the sub-system</param>
        public RTEditLogSettingsCommand(int configVersion, LogSettingsBase settings)
            : base(configVersion)
        {
            this.LogSettings = settings;
        }

        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public RTEditLogSettingsCommand(IXmlElement elem)
            : base(elem)
        {
            string type = elem.GetAttribute("LogType");

            LogSettings = new LogSettingsBase(type, (IXmlElement)elem.SelectSingleNode("LogSettings"));
        }

        /// <summary>
        /// Exports the configuration as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            // The exported Type is "EditLogSettingsCommand", not the class name, so the reader
            // maps that tag back to this class.
            elem.SetAttribute("Type", "EditLogSettingsCommand"); 
            elem.SetAttribute("LogType", LogSettings.Type);

            elem.AppendChild(LogSettings.Export(doc));

            return elem;
        }

        /// <summary>
        /// This method is used to see if this command can be executed by the specified user
        /// </summary>
        /// <param name="username">Name of the user to authenticate</param>
        /// <param name="provider">Provider that could test credentials for validity and permissions</param>
        /// <param name="cfg">Configuration that might be interrogated to check permissions</param>
        /// <returns>true if the command can be executed</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        /// <summary>
        /// This method is used to execute a command on a subsystem.
        /// </summary>
        /// <param name="username">Name of the user executing the command</param>
        /// <param name="cfg">Configuration with which the command executes</param>
        /// <returns>Success if the command executed properly</returns>	
        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            return DoIt(username, cfg, false);
        }


        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {

            if (LogSettings.Type.Equals("SYSTEM"))
            {
                oldSettings = cfg.SystemLogSettings;
                // A clone is stored, so later changes to LogSettings do not reach the live config.
                cfg.SystemLogSettings = (LogSettingsBase)LogSettings.Clone();

                ApplyLogSettings(cfg, cfg.SystemLogSettings, "SystemLog");

                string message = username + " edited system log settings";
                // Compares against the settings that were active before the edit, to say in the
                // audit log whether the level changed.
                if (cfg.SystemLogSettings.Level != oldSettings.Level)
                    message = message + " and changed log level to " + cfg.SystemLogSettings.Level;

                AuditLog(message);
            }
            else if (LogSettings.Type.Equals("AUDIT"))
            {
                oldSettings = cfg.AuditLogSettings;
                cfg.AuditLogSettings = (LogSettingsBase)LogSettings.Clone();

                ApplyLogSettings(cfg, cfg.AuditLogSettings, "AuditLog");

                AuditLog(username + " edited audit log settings");
            }
            else
            {
                // An unknown type changes nothing and returns Failure, so nothing is saved.
                SystemLog("# EditLogSettingsCommand failed - unknown log type: " + LogSettings.Type);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            if (LogSettings.Type.Equals("SYSTEM"))
            {
                cfg.SystemLogSettings = oldSettings;
                ApplyLogSettings(cfg, cfg.SystemLogSettings, "SystemLog");

                AuditLog(username + " edited system log settings");
            }
            else if (LogSettings.Type.Equals("AUDIT"))
            {
                cfg.AuditLogSettings = oldSettings;
                ApplyLogSettings(cfg, cfg.AuditLogSettings, "AuditLog");

                AuditLog(username + " edited audit log settings");
            }
            else
            {
                SystemLog("# EditLogSettingsCommand failed - unknown log type: " + LogSettings.Type);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Does nothing here; subclasses push the settings into the running logger named by prefix.
        /// </summary>
        protected virtual void ApplyLogSettings(ConfigBase config, LogSettingsBase settings, string prefix)
        {

        }
    }


}
