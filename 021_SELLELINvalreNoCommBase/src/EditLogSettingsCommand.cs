/*
 * Replaces either the system or the audit log settings in a configuration, with undo restoring the
 * previous settings object. It also expresses the same settings as a series of HTTP requests, one
 * URL and one JSON body per index. AUDIT settings take two requests: file settings, then export.
 * Every other type is treated as trace and takes four: file settings, level, export and error
 * notification. DoIt and UndoIt accept only "SYSTEM" and "AUDIT". After each swap they call the
 * empty virtual ApplyLogSettings with the installed settings and the prefix "SystemLog" or
 * "AuditLog".
 */
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class EditLogSettingsCommand : EditCommand
    {
        /// <summary>
        /// The requested settings; its Type selects both the configuration slot and the HTTP
        /// request sequence, and every member below reads it.
        /// </summary>
        public LogSettingsBase LogSettings;

        /// <summary>
        /// Holds a reference to the settings object that DoIt replaced, for UndoIt; it stays empty
        /// until DoIt succeeds for a known type.
        /// </summary>
        private LogSettingsBase oldSettings;

        /// <summary>
        /// This count bounds the indices passed to the URL and post-data methods: 0..1 for AUDIT
        /// and 0..3 otherwise.
        /// </summary>
        public override int HTTPMultiCmdNum //Command numbers
        {
            get
            {
                if (LogSettings.Type == "AUDIT")
                    return 2;
                return 4;
            }
        }

        /// <summary>
        /// Every request in the sequence uses method code 1, whatever the index.
        /// </summary>
        public override int GetHTTPMultiCmdMethod(int index)
        {
            return 1;
        }

        public override string GetHTTPMultiCmdURL(int index)
        {
            // An index outside the type's range falls through the switch and returns an empty URL.
            if (LogSettings.Type == "AUDIT")
            {
                switch (index)
                {
                    case 0:
                        return "/runtime/core/audit";
                    case 1:
                        return "/runtime/core/audit/export";
                }
            }
            else
            {
                switch (index)
                {
                    case 0:
                        return "/runtime/core/trace";
                    case 1:
                        return "/runtime/core/trace/level";
                    case 2:
                        return "/runtime/core/trace/export";
                    case 3:
                        return "/runtime/core/trace/error-notification";
                }
            }
            return "";
        }

        public override string GetHTTPMultiPostData(int index)
        {

            // The JSON is built by string concatenation; text values pass through
            // CreateFTPProfileCommand.JsonEscape, while numbers and booleans are inserted as
            // literals.
            if (LogSettings.Type == "AUDIT")
            {
                switch (index)
                {
                    case 0: //audit file settings
                        {
                            string tmp = "{\n";
                            tmp += "\"auditFileNumber\":" + LogSettings.NumFiles.ToString() + ",\n";
                            // FileSize is scaled by 1024*1024, so a FileSize of 5 is sent as
                            // 5242880.
                            tmp += "\"auditFileSize\":" + (LogSettings.FileSize*1024*1024).ToString() + ",\n";
                            tmp += "\"auditToFile\":true\n";
                            tmp += "}";
                            return tmp;
                        }
                    case 1://audit export (e-mail/ftp)
                        {
                            string tmp = "{\n";

                            // Without SMTP settings, mail export is disabled and the profile,
                            // subject and content are sent empty, so both branches emit the same
                            // four keys.
                            if (LogSettings.SMTPSettings == null)
                            {
                                tmp += "\"smtpExportEnabled\":false";
                                tmp += ",\n\"smtpProfile\":\"\"";
                                tmp += ",\n\"smtpMailSubject\":\"\"";
                                tmp += ",\n\"smtpMailContent\":\"\"";
                            }
                            else
                            {
                                tmp += "\"smtpExportEnabled\":true";
                                tmp += ",\n\"smtpProfile\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.SMTPSettings.ProfileName) + "\"";
                                tmp += ",\n\"smtpMailSubject\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.SMTPSettings.SMTPSubject) + "\"";
                                tmp += ",\n\"smtpMailContent\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.SMTPSettings.SMTPMessagePrefix) + "\"";
                            }

                            // The FTP keys start with ",\n" because the SMTP block before them
                            // always writes at least one key.
                            if (LogSettings.FTPSettings == null)
                            {
                                tmp += ",\n\"ftpExportEnabled\":false";
                                tmp += ",\n\"ftpProfile\":\"\"";
                            }
                            else
                            {
                                tmp += ",\n\"ftpExportEnabled\":true";
                                tmp += ",\n\"ftpProfile\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.FTPSettings.ProfileName) + "\"";
                            }

                            tmp += "\n}";
                            return tmp;
                        }
                }
            }
            else
            {
                switch (index)
                {
                    case 0: //trace file settings
                        {
                            string tmp = "{\n";
                            tmp += "\"traceFileNumber\":" + LogSettings.NumFiles.ToString() + ",\n";
                            tmp += "\"traceFileSize\":" + (LogSettings.FileSize*1024*1024).ToString() + ",\n";
                            // Only the file count and size come from the settings; the TCP port 0,
                            // file output on and TCP output off are fixed.
                            tmp += "\"traceTCPPort\":0,\n";
                            tmp += "\"traceToFile\":true,\n";
                            tmp += "\"traceToTCP\":false\n";
                            tmp += "}";
                            return tmp;
                        }
                    case 1:// trace level
                        {
                            string level;
                            // Each level maps to its capitalised name, and any value outside the
                            // five cases falls back to "Info".
                            switch (LogSettings.Level)
                            {
                                case LogSettingsBase.Levels.DEBUG:
                                    level = "Debug";
                                    break;
                                case LogSettingsBase.Levels.INFO:
                                    level = "Info";
                                    break;
                                case LogSettingsBase.Levels.WARN:
                                    level = "Warn";
                                    break;
                                case LogSettingsBase.Levels.ERROR:
                                    level = "Error";
                                    break;
                                case LogSettingsBase.Levels.FATAL:
                                    level = "Fatal";
                                    break;
                                default:
                                    level = "Info";
                                    break;
                            }
                            // Produces a one-line body such as {"level":"Warn"}.
                            string tmp = "{";
                            tmp += "\"level\":" + "\"" + level + "\"";
                            tmp += "}";
                            return tmp;
                        }
                    // This body has the same shape as the audit export body, so the two blocks
                    // must change together.
                    case 2://trace export (e-mail/ftp)
                        {
                            string tmp = "{\n";

                            if (LogSettings.SMTPSettings == null)
                            {
                                tmp += "\"smtpExportEnabled\":false";
                                tmp += ",\n\"smtpProfile\":\"\"";
                                tmp += ",\n\"smtpMailSubject\":\"\"";
                                tmp += ",\n\"smtpMailContent\":\"\"";
                            }
                            else
                            {
                                tmp += "\"smtpExportEnabled\":true";
                                tmp += ",\n\"smtpProfile\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.SMTPSettings.ProfileName) + "\"";
                                tmp += ",\n\"smtpMailSubject\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.SMTPSettings.SMTPSubject) + "\"";
                                tmp += ",\n\"smtpMailContent\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.SMTPSettings.SMTPMessagePrefix) + "\"";
                            }

                            if (LogSettings.FTPSettings == null)
                            {
                                tmp += ",\n\"ftpExportEnabled\":false";
                                tmp += ",\n\"ftpProfile\":\"\"";
                            }
                            else
                            {
                                tmp += ",\n\"ftpExportEnabled\":true";
                                tmp += ",\n\"ftpProfile\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.FTPSettings.ProfileName) + "\"";
                            }

                            tmp += "\n}";
                            return tmp;
                        }
                    case 3: // trace error e-mail notifications
                        {
                            string tmp = "{\n";

                            // Without notification settings, notifications are disabled and the
                            // mail fields and both limits are sent empty or zero.
                            if (LogSettings.NotificationSettings == null)
                            {
                                tmp += "\"enabled\":false";
                                tmp += ",\n\"smtpProfile\":\"\"";
                                tmp += ",\n\"smtpMailSubject\":\"\"";
                                tmp += ",\n\"smtpMailContent\":\"\"";
                                tmp += ",\n\"maximumMessages\":0";
                                tmp += ",\n\"minimumMinutes\":0";
                            }
                            else
                            {
                                tmp += "\"enabled\":true";

                                // Notification settings that have no SMTP part are still sent as
                                // enabled, just with empty mail fields.
                                if (LogSettings.NotificationSettings.SMTPSettings != null)
                                {
                                    tmp += ",\n\"smtpProfile\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.NotificationSettings.SMTPSettings.ProfileName) + "\"";
                                    tmp += ",\n\"smtpMailSubject\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.NotificationSettings.SMTPSettings.SMTPSubject) + "\"";
                                    tmp += ",\n\"smtpMailContent\":\"" + CreateFTPProfileCommand.JsonEscape(LogSettings.NotificationSettings.SMTPSettings.SMTPMessagePrefix) + "\"";
                                }
                                else
                                {
                                    tmp += ",\n\"smtpProfile\":\"\"";
                                    tmp += ",\n\"smtpMailSubject\":\"\"";
                                    tmp += ",\n\"smtpMailContent\":\"\"";
                                }

                                // MaxMessages and Period are appended unquoted using their default
                                // string form.
                                tmp += ",\n\"maximumMessages\":" + LogSettings.NotificationSettings.MaxMessages;
                                tmp += ",\n\"minimumMinutes\":" + LogSettings.NotificationSettings.Period;
                            }

                            tmp += "\n}";
                            return tmp;
                        }
                }
            }
            // Reached for an out-of-range index, including AUDIT indices 2 and 3.
            return "";
        }

        /// <summary>
        /// Always true for this command, whatever the log type.
        /// </summary>
        public override bool ExportLogConfig
        {
            get
            {
                return true;
            }
        }

        public EditLogSettingsCommand(int configVersion, LogSettingsBase settings) : base(configVersion)
        {
            this.LogSettings = settings;
        }

        /// <summary>
        /// Reads the same "LogType" attribute and "LogSettings" child that Export writes, so the
        /// type is known before the settings are built.
        /// </summary>
        public EditLogSettingsCommand(IXmlElement elem)
            : base(elem)
        {
            string type = elem.GetAttribute("LogType");
            LogSettings = new LogSettingsBase(type, elem.SelectSingleNode("LogSettings") as IXmlElement);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditLogSettingsCommand");
            elem.SetAttribute("LogType", LogSettings.Type);
            elem.AppendChild(LogSettings.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // The comparison is exact and case-sensitive, so "system" takes the failure branch.
            if (LogSettings.Type.Equals("SYSTEM"))
            {
                oldSettings = cfg.SystemLogSettings;
                // The configuration receives a clone, not the command's own LogSettings object,
                // and the replaced object is kept for undo.
                cfg.SystemLogSettings = (LogSettingsBase)LogSettings.Clone();
                ApplyLogSettings(cfg, cfg.SystemLogSettings, "SystemLog");

                string auditString = username + " edited system log settings";
                // The enum is concatenated by name, so a change from INFO to DEBUG appends "and
                // changed log level to DEBUG".
                if (cfg.SystemLogSettings.Level != oldSettings.Level)
                    auditString += " and changed log level to " + cfg.SystemLogSettings.Level;
                AuditLog(auditString);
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
                // An unknown type fails without touching the configuration or oldSettings.
                systemLog.Error("# EditLogSettingsCommand failed - unknown log type: " + LogSettings.Type);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            if (LogSettings.Type.Equals("SYSTEM"))
            {
                // Undo reinstalls the exact object DoIt removed and reapplies it; its audit text
                // carries no level detail.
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
                systemLog.Error("# EditLogSettingsCommand failed - unknown log type: " + LogSettings.Type);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Empty virtual hook; an override receives the settings just installed in cfg together
        /// with the "SystemLog" or "AuditLog" prefix.
        /// </summary>
        protected virtual void ApplyLogSettings(ConfigBase cfg, LogSettingsBase settings, String prefix)
        {
        }
    }
}
