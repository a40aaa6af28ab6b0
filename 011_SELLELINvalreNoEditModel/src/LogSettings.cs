/*
 * Holds one log's settings (level, rollover count and size, layout pattern, and optional FTP, SMTP
 * and notification sub-settings), reads them from and writes them to an XML element, and
 * deep-copies them. The static CreateLog4NetConfig walks a Config and builds one appender and one
 * matching logger element for the system log, the audit log and each running endpoint or trigger
 * log. While doing so it may also prune surplus rolled files on disk. ResolveReferences,
 * MakeProfilesLocal and the two ProfileInUse checks pass through to whichever sub-settings are
 * present. Appenders and loggers are tied together only by the name plus "Appender" convention.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel {
    /// <summary>
    /// Class for handling logging info. 
    /// </summary>
    public class LogSettings : IXMLExportable, ICloneable
    {
        /// <summary>
        /// Named "SystemLog", the same logger name CreateLog4NetConfig configures for the system
        /// log, so the pruning warnings below land in the system log once that configuration is
        /// loaded.
        /// </summary>
        protected static readonly log4net.ILog systemLog =
                          log4net.LogManager.GetLogger("SystemLog");

        /// <summary>
        /// Member names are written as text by Export and CreateLoggerConfig and read back with
        /// Enum.Parse, so renaming one breaks saved configurations and the level value handed to
        /// log4net.
        /// </summary>
        public enum Levels
        {
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL
        };


        /// <summary>
        /// Type of Log
        /// </summary>
        private LogType type;

        /// <summary>
        /// Number of Log Files
        /// </summary>
        private int numFiles;

        /// <summary>
        /// Size of Log Files
        /// </summary>
        private int fileSize;


        /// <summary>
        /// Type of Log
        /// </summary>
        public LogType Type
        {
            // Set only through a constructor; there is no setter.
            get { return type; }
        }

        /// <summary>
        /// Logging levels
        /// </summary>
        public LogSettings.Levels Level { get; set; }

        /// <summary>
        /// Number of Log Files
        /// </summary>
        public int NumFiles
        {
            // Used as the appender's maxSizeRollBackups and as the number of rolled files
            // DeleteExtraLogFiles keeps.
            get { return numFiles; }
            set { numFiles = value; }
        }

        /// <summary>
        /// Size of Log Files
        /// </summary>
        public int FileSize
        {
            // Taken as megabytes: CreateAppenderConfig appends "MB", so 10 becomes a
            // maximumFileSize of "10MB".
            get { return fileSize; }
            set { fileSize = value; }
        }

        /// <summary>
        /// log4net conversion pattern copied into the appender layout; the XML constructor rejects
        /// a missing or empty value.
        /// </summary>
        public string Pattern;

        /// <summary>
        /// Zero means unset: the XML constructor leaves it at 0 when the attribute is absent or
        /// empty, and Export writes it only when positive, so the two round-trip.
        /// </summary>
        public int BytesToLog;

        /// <summary>
        /// FTP Settings for export
        /// </summary>
        public FtpSettings FTPSettings;

        /// <summary>
        /// SMTP Settings for export
        /// </summary>
        public SMTPSettings SmtpSettings;

        /// <summary>
        /// Log Notification Settings
        /// </summary>
        public LogNotificationSettings NotificationSettings;

        /// <summary>
        /// Constructor for New Settings
        /// </summary>
        public LogSettings(LogType type)
        {
            // All other values keep their defaults: Level is DEBUG, the first member, the counts
            // are 0, and Pattern and the sub-settings are null.
            this.type = type;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogSettings(LogType type, Levels level, int numFiles, int fileSize,
                             string pattern, int bytesToLog)
        {
            this.type = type;
            this.Level = level;
            this.NumFiles = numFiles;
            this.FileSize = fileSize;
            this.Pattern = pattern;
            this.BytesToLog = bytesToLog;
        }

        /// <summary>
        /// Reads an element shaped like the one Export writes. NumFiles, FileSize and Level are
        /// required in practice: GetAttribute returns an empty string for a missing attribute, and
        /// int.Parse or Enum.Parse then throws. Level must match a member name's case exactly.
        /// </summary>
        public LogSettings(LogType type, XmlElement elem)
        {
            this.type = type;
            // Invariant culture makes digits parse the same under any machine locale, matching the
            // invariant formatting in Export.
            this.NumFiles = int.Parse(elem.GetAttribute("NumFiles"),
                                    CultureInfo.InvariantCulture);
            this.FileSize = int.Parse(elem.GetAttribute("FileSize"),
                                    CultureInfo.InvariantCulture);
            this.Level = (LogSettings.Levels)Enum.Parse(
                                typeof(LogSettings.Levels), elem.GetAttribute("Level"));
            this.Pattern = elem.GetAttribute("Pattern");
            // Checked after the numeric attributes, so a bad number surfaces as a parse exception
            // before this ConfigException is reached.
            if (string.IsNullOrEmpty(this.Pattern))
            {
                throw new ConfigException("Pattern is required");
            }

            string bytesToLogString = elem.GetAttribute("BytesToLog");
            if (!string.IsNullOrEmpty(bytesToLogString))
            {
                this.BytesToLog = int.Parse(bytesToLogString,
                                        CultureInfo.InvariantCulture);
            }

            // Handle FtpSettings
            XmlElement ftpSettings = (XmlElement)elem.SelectSingleNode("FTPSettings");

            // SelectSingleNode looks only at direct children with this name; an absent child
            // leaves its field null, which Export, Clone and the profile methods treat as not
            // configured.
            if (ftpSettings != null)
            {
                this.FTPSettings = new FtpSettings(ftpSettings);
            }

            // Handle SmtpSettings
            XmlElement smtpSettings = (XmlElement)elem.SelectSingleNode(
                                                            "SMTPSettings");
            if (smtpSettings != null)
            {
                this.SmtpSettings = new SMTPSettings(smtpSettings);
            }

            // Handle NotificationSettings
            XmlElement notificationSettings = (XmlElement)elem.SelectSingleNode(
                                                    "LogNotificationSettings");
            if (notificationSettings != null)
            {
                this.NotificationSettings = new LogNotificationSettings(
                                                notificationSettings);
            }
        }


        /// <summary>
        /// Writes the element the XML constructor reads: attributes first, then one child per
        /// present sub-setting in FTP, SMTP, notification order.
        /// </summary>
        public XmlElement Export(XmlDocument doc)
        {
            XmlElement logSettingsElem = doc.CreateElement("LogSettings");

            logSettingsElem.SetAttribute("NumFiles",
                        NumFiles.ToString(CultureInfo.InvariantCulture.NumberFormat));
            logSettingsElem.SetAttribute("FileSize",
                        FileSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            logSettingsElem.SetAttribute("Level", this.Level.ToString());
            logSettingsElem.SetAttribute("Pattern", this.Pattern);
            if (this.BytesToLog > 0)
            {
                logSettingsElem.SetAttribute("BytesToLog",
                    BytesToLog.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }

            if (this.FTPSettings != null)
            {
                logSettingsElem.AppendChild(this.FTPSettings.Export(doc));
            }
            if (this.SmtpSettings != null)
            {
                logSettingsElem.AppendChild(this.SmtpSettings.Export(doc));
            }
            if (this.NotificationSettings != null)
            {
                logSettingsElem.AppendChild(this.NotificationSettings.Export(doc));
            }

            return logSettingsElem;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies the value fields and the Pattern reference, which is harmless
            // for an immutable string, but it would leave the three sub-settings shared with the
            // original; each present one is replaced below by its own clone so the copy holds
            // separate instances.
            LogSettings logSettings = (LogSettings)this.MemberwiseClone();

            // Clone SmtpSettings if there are any
            if (this.SmtpSettings != null)
            {
                logSettings.SmtpSettings = (SMTPSettings)this.SmtpSettings.Clone();
            }

            // Clone FTPSettings if there are any
            if (this.FTPSettings != null)
            {
                logSettings.FTPSettings = (FtpSettings)this.FTPSettings.Clone();
            }

            // Clone NotificationSettings if there are any
            if (this.NotificationSettings != null)
            {
                logSettings.NotificationSettings =
                    (LogNotificationSettings)this.NotificationSettings.Clone();
            }

            return logSettings;
        }


        /// <summary>
        /// Ensures that all SMTP and FTP settings are "local", which means they do
        /// not reference one of the global profiles.
        /// </summary>
        public void MakeProfilesLocal()
        {
            if (this.SmtpSettings != null)
            {
                this.SmtpSettings.MakeProfileLocal();
            }

            if (this.FTPSettings != null)
            {
                this.FTPSettings.MakeProfileLocal();
            }
        }

        /// <summary>
        /// Creates log4net configuration file in memory for this config. Individual appenders
        /// are created for each logging config object which is enabled.
        /// </summary>
        /// <param name="powerMode">Indicate if failsafe or shared safe logging mode should be used</param>
        /// <param name="config">Current configuration</param>
        /// <param name="includeTxLogs">Indicate if the transaction log files should be generated</param>
        /// <param name="deleteOldFiles">Indicate if old log files should be deleted</param>
        /// <returns>xml document containing new configuration</returns>
        public static XmlDocument CreateLog4NetConfig(PowerMode powerMode,
            Config config, bool includeTxLogs, bool deleteOldFiles)
        {
            // Create master document
            XmlDocument doc = new XmlDocument();
            // Built in two passes over the same selection: first every appender, then the INFO
            // root and every logger. Both passes must apply identical filters, because each logger
            // refers to its appender only by name. For example, one running endpoint with prefix
            // "EpA" yields appender "EpAAppender" writing EpA.log and a logger "EpA" that
            // references it.
            XmlElement rootElem = doc.CreateElement("log4net");
            // Overwrite makes log4net replace the configuration it already holds instead of
            // merging into it.
            rootElem.SetAttribute("update", "Overwrite");
            doc.AppendChild(rootElem);

            // Create appender for system and audit logs if enabled
            if (config.SystemLogSettings != null)
            {
                // The system log is the only appender flagged isSystemLog true; the audit and
                // transaction logs pass false.
                rootElem.AppendChild(CreateAppenderConfig(doc, config.SystemLogSettings,
                                                          powerMode, "SystemLog", true, deleteOldFiles));
            }
            if (config.AuditLogSettings != null)
            {
                rootElem.AppendChild(CreateAppenderConfig(doc, config.AuditLogSettings,
                                                         powerMode, "AuditLog", false, deleteOldFiles));
            }

            // If we want to make transaction logs, we need to create an appender for each
            // adapter endpoint and trigger which is to be log enabled.
            if (includeTxLogs)
            {
                foreach (Project project in config.Projects)
                {
                    foreach (Adapters.Adapter adapter in project.Adapters)
                    {
                        foreach (Adapters.Endpoint e in adapter.Endpoints)
                        {
                            // Endpoints whose StartupState is not Running get no appender, and so
                            // no file, even when they have LogSettings. Each LogPrefix becomes
                            // both the file name and the logger name, so prefixes must be distinct
                            // across all projects.
                            if (e.StartupState == Adapters.EndpointState.Running && e.LogSettings != null)
                            {
                                rootElem.AppendChild(CreateAppenderConfig(doc, e.LogSettings,
                                                powerMode, e.LogPrefix, false, deleteOldFiles));
                            }
                        }

                        foreach (Trigger trigger in adapter.Triggers)
                        {
                            if (trigger.StartupState == TriggerState.Running && trigger.LogSettings != null)
                            {
                                rootElem.AppendChild(CreateAppenderConfig(doc, trigger.LogSettings,
                                                powerMode, trigger.LogPrefix, false, deleteOldFiles));
                            }
                        }
                    }
                }
            }

            // Create root
            XmlElement rootLogger = doc.CreateElement("root");
            // The root gets only a level and no appender-ref, so output reaches files only through
            // the named loggers added below.
            rootElem.AppendChild(rootLogger);

            // Root should have Info level
            XmlElement levelElem = doc.CreateElement("level");
            levelElem.SetAttribute("value", Levels.INFO.ToString());
            rootLogger.AppendChild(levelElem);

            // Appended after root, so the finished document lists all appenders first, then root,
            // then the loggers.
            if (config.SystemLogSettings != null)
            {
                rootElem.AppendChild(CreateLoggerConfig(doc, config.SystemLogSettings, "SystemLog"));
            }
            if (config.AuditLogSettings != null)
            {
                rootElem.AppendChild(CreateLoggerConfig(doc, config.AuditLogSettings, "AuditLog"));
            }

            if (includeTxLogs)
            {
                foreach (Project project in config.Projects)
                {
                    foreach (Adapters.Adapter adapter in project.Adapters)
                    {
                        foreach (Adapters.Endpoint e in adapter.Endpoints)
                        {
                            if (e.StartupState == Adapters.EndpointState.Running && e.LogSettings != null)
                            {
                                rootElem.AppendChild(CreateLoggerConfig(doc, e.LogSettings, e.LogPrefix));
                            }
                        }

                        foreach (Trigger trigger in adapter.Triggers)
                        {
                            if (trigger.StartupState == TriggerState.Running && trigger.LogSettings != null)
                            {
                                rootElem.AppendChild(
                                    CreateLoggerConfig(doc, trigger.LogSettings, trigger.LogPrefix));
                            }
                        }
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Returns an appender named name + "Appender" that writes to LOG_DIRECTORY/name.log;
        /// "AuditLog" gives "AuditLogAppender" and AuditLog.log. PowerMode NoBackup selects the
        /// Safe class and any other mode the Unsafe one, and only the latter receives the log4net
        /// rolling options. When deleteOldFiles is set, building the XML also deletes files on
        /// disk.
        /// </summary>
        private static XmlElement CreateAppenderConfig(XmlDocument doc, LogSettings s,
                        PowerMode powerMode, string name, bool isSystemLog, bool deleteOldFiles)
        {
            bool isFailSafe = powerMode == PowerMode.NoBackup;

            // Appender
            XmlElement appender = doc.CreateElement("appender");
            appender.SetAttribute("name", name + "Appender");
            XmlElement isSystemLogElem = doc.CreateElement("isSystemLog");
            // bool.ToString writes "True" or "False".
            isSystemLogElem.SetAttribute("value", isSystemLog.ToString());
            appender.AppendChild(isSystemLogElem);

            appender.SetAttribute("type", isFailSafe ?
                "SELLELIN.valreNo.Runtime.Logging.SafeRollingFileAppender" :
                "SELLELIN.valreNo.Runtime.Logging.UnsafeRollingFileAppender");

            // File
            XmlElement file = doc.CreateElement("file");
            file.SetAttribute("value", Path.Combine(Config.LOG_DIRECTORY, name + ".log"));
            appender.AppendChild(file);

            if (deleteOldFiles)
            {
                // Pruning uses the same NumFiles count that is written below as
                // maxSizeRollBackups, so the files left on disk match the rollover limit.
                DeleteExtraLogFiles(name, s.numFiles);
            }

            if (!isFailSafe)
            {
                // Append
                file = doc.CreateElement("appendToFile");
                file.SetAttribute("value", "true");
                appender.AppendChild(file);
                file = doc.CreateElement("rollingStyle");
                file.SetAttribute("value", "Size");
                appender.AppendChild(file);
                file = doc.CreateElement("staticLogFileName");
                file.SetAttribute("value", "false");
                appender.AppendChild(file);
                file = doc.CreateElement("countDirection");
                // A countDirection of 0 or more makes log4net give newer backups higher numbers,
                // which is why DeleteExtraLogFiles keeps the highest-numbered files.
                file.SetAttribute("value", "1");
                appender.AppendChild(file);
                file = doc.CreateElement("lockingModel");
                // MinimalLock holds the file lock only while each event is written.
                file.SetAttribute("type", "log4net.Appender.FileAppender+MinimalLock");
                appender.AppendChild(file);
            }

            // Max num files
            file = doc.CreateElement("maxSizeRollBackups");
            file.SetAttribute("value", s.NumFiles.ToString());
            appender.AppendChild(file);

            // Max file size
            file = doc.CreateElement("maximumFileSize");
            file.SetAttribute("value", s.FileSize.ToString() + "MB");
            appender.AppendChild(file);

            // Pattern layout
            XmlElement layout = doc.CreateElement("layout");
            layout.SetAttribute("type", "log4net.Layout.PatternLayout");
            appender.AppendChild(layout);
            XmlElement conversionPattern = doc.CreateElement("conversionPattern");
            conversionPattern.SetAttribute("value", s.Pattern);
            layout.AppendChild(conversionPattern);

            return appender;
        }

        /// <summary>
        /// Its appender-ref must equal the name CreateAppenderConfig gave the matching appender, so
        /// both sides build it as name + "Appender". The logger named "SystemLog" here is the one
        /// the systemLog field obtains.
        /// </summary>
        private static XmlElement CreateLoggerConfig(XmlDocument doc, LogSettings s,
                                                     string name)
        {
            XmlElement logger = doc.CreateElement("logger");
            logger.SetAttribute("name", name);
            XmlElement level = doc.CreateElement("level");
            level.SetAttribute("value", s.Level.ToString());
            logger.AppendChild(level);
            level = doc.CreateElement("appender-ref");
            level.SetAttribute("ref", name + "Appender");
            logger.AppendChild(level);
            return logger;
        }

        /// <summary>
        /// Keeps the numFilesToKeep highest-numbered rolled files. With SystemLog.log.1 to .7 and
        /// numFilesToKeep 5, the cutoff is 7 - 5 = 2, so .1 and .2 are deleted and .3 to .7 kept.
        /// With numFilesToKeep 0 the cutoff equals the highest number and every numbered file is
        /// deleted.
        /// </summary>
        private static void DeleteExtraLogFiles(string prefix, int numFilesToKeep)
        {
            // Only files named prefix + ".log" followed by a suffix are scanned, so a log named
            // with a longer prefix that begins the same way is not counted or pruned here.
            string[] logFiles = Directory.GetFiles(Config.LOG_DIRECTORY, prefix + ".log.*");

            // Files whose suffix is not a number are skipped by both loops, neither counted nor
            // deleted.
            int maxFileNumFound = 0;
            foreach (string f in logFiles)
            {
                int fileNum;
                if (GetFileNumber(f, out fileNum))
                {
                    maxFileNumFound = Math.Max(maxFileNumFound, fileNum);
                }
            }

            int minNumberToKeep = maxFileNumFound - numFilesToKeep;
            foreach (string f in logFiles)
            {
                int fileNum;
                if (GetFileNumber(f, out fileNum) &&
                   fileNum <= minNumberToKeep)
                {
                    // OK, we should delete this file, no longer needed
                    try
                    {
                        // A failed delete, such as a file still held open, is logged and the loop
                        // carries on with the rest.
                        File.Delete(f);
                    }
                    catch (Exception ex)
                    {
                        systemLog.Warn("Failed to delete log file: " + f, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the text after the last dot as an invariant integer: "AuditLog.log.12" gives 12.
        /// A name with no dot, or a non-numeric suffix such as "AuditLog.log.old", logs a warning
        /// and returns false with num set to -1.
        /// </summary>
        private static bool GetFileNumber(string filename, out int num)
        {
            int idx = filename.LastIndexOf('.');
            if (idx == -1)
            {
                systemLog.Warn("Unexpected file in log directory: " + filename);
                num = -1;
                return false;
            }
            else
            {
                try
                {
                    num = int.Parse(filename.Substring(idx + 1), CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    systemLog.Warn("Unexpected file in log directory: " + filename);
                    num = -1;
                    return false;
                }
            }
        }

        /// <summary>
        /// Passes the Config to each present sub-setting in SMTP, FTP, notification order; absent
        /// ones are skipped.
        /// </summary>
        public void ResolveReferences(Config config)
        {
            if (this.SmtpSettings != null)
            {
                this.SmtpSettings.ResolveReferences(config);
            }

            if (this.FTPSettings != null)
            {
                this.FTPSettings.ResolveReferences(config);
            }

            if (this.NotificationSettings != null)
            {
                this.NotificationSettings.ResolveReferences(config);
            }
        }

        /// <summary>
        /// Determines if specified SMTP profile is in use by this configured object,
        /// or one of its children.
        /// </summary>
        /// <returns></returns>
        public bool SMTPProfileInUse(string profileName, List<string> usedByList, string logDesc)
        {
            // Both checks run without short-circuit, so one log can add two descriptions, one for
            // export and one for notification, and the result is true if either matched.
            // usedByList is written only when a match is found.
            bool retVal = false;

            if ((this.SmtpSettings != null) &&
                (this.SmtpSettings.ProfileName == profileName))
            {
                string description = string.Format(
                    "The SMTP Profile '{0}' is used by {1} for SMTP export.",
                    profileName, logDesc);
                usedByList.Add(description);
                retVal = true;
            }

            if ((this.NotificationSettings != null) &&
                (this.NotificationSettings.SMTPSettings != null) &&
                (this.NotificationSettings.SMTPSettings.ProfileName == profileName))
            {
                string description = string.Format(
                    "The SMTP Profile '{0}' is used by {1} for SMTP notification.",
                    profileName, logDesc);
                usedByList.Add(description);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Determines if specified FTP profile is in use by this configured object,
        /// or one of its children.
        /// </summary>
        /// <returns></returns>
        public bool FTPProfileInUse(string profileName, List<string> usedByList, string logDesc)
        {
            // Only the export FTP settings are checked, so the result is true exactly when one
            // description was added.
            bool retVal = false;

            if ((this.FTPSettings != null) && (this.FTPSettings.ProfileName == profileName))
            {
                string description = string.Format(
                    "The FTP Profile '{0}' is used by {1} for FTP export.",
                    profileName, logDesc);
                usedByList.Add(description);
                retVal = true;
            }

            return retVal;
        }
    }
}
