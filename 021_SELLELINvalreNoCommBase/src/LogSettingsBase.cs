/*
 * Holds settings for one log type: level, file count, file size, layout pattern, byte limit, and
 * optional FTP, SMTP and notification settings. These convert to and from a LogSettings element,
 * but the type string comes from the caller and is never written to XML. Static helpers prune
 * rotated files in ConfigBase.LOG_DIRECTORY by the number after the last dot. The ProfileInUse
 * methods append a readable line to a caller's list for each reference to a named profile.
 */
using System;
using System.Globalization;
using log4net;
using System.IO;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
	public class LogSettingsBase : IXMLExportable, ICloneable
	{
		private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");
		
		/// <summary>
		/// Keeps the numFilesToKeep highest generations for the prefix. Example: files numbered 1
		/// to 25 with 20 to keep give maxNum 25 and cutoff 5, so files 1 to 5 are deleted and 6 to
		/// 25 remain.
		/// </summary>
		public static void DeleteExtraLogFiles (string prefix, int numFilesToKeep)
		{
			string[] filenames = Directory.GetFiles(ConfigBase.LOG_DIRECTORY, prefix + "*.*");
			int maxNum = 0;
			foreach (string filename in filenames) {
				int num;
				if (GetFileNumber(filename, out num))
					maxNum = Math.Max(maxNum, num);
			}
			// If no file has a numeric extension, maxNum stays 0 and the cutoff is zero or
			// negative, so nothing numbered above it is removed. Files without a number are never
			// deleted, though they are warned about in both loops.
			int cutoff = maxNum - numFilesToKeep;
			foreach (string filename in filenames) {
				int num;
				if (!GetFileNumber(filename, out num) || num > cutoff)
					continue;

				// A failed delete is logged, and the loop goes on with the remaining files.
				try {
					// delete file
					File.Delete(filename);
				} catch (Exception e) {
					systemLog.Warn("Failed to delete log file: " + filename, e);
				}
			}
		}

		/// <summary>
		/// The generation is the text after the last dot, so "system.log.7" gives 7. "system.log"
		/// yields "log", which fails to parse, logs a warning and returns false with num set to -1.
		/// </summary>
		public static bool GetFileNumber (string filename, out int num)
		{
			int pos = filename.LastIndexOf('.');
			if (pos == -1) {
				systemLog.Warn("Unexpected file in log directory: " + filename);
				num = -1;
				return false;
			}

			// parse file gen number
			try {
				num = Int32.Parse(filename.Substring(pos + 1), CultureInfo.InvariantCulture);
				return true;
			} catch (Exception) {
				systemLog.Warn("Unexpected file in log directory: " + filename);
				num = -1;
				return false;
			}
		}
		
		public const string SYSTEM_LOG_TYPE = "SYSTEM";
		public const string AUDIT_LOG_TYPE  = "AUDIT";

		public enum Levels { DEBUG, INFO, WARN, ERROR, FATAL };
		
		private static readonly Levels DEF_LEVEL = Levels.INFO;
		private static readonly int DEF_NUMFILES = 20;
		private static readonly int DEF_FILESIZE = 1;
		private static readonly string DEF_SYSTEM_PATTERN = "%d [%t] %X{eventId} %-5p - %m%n";
		private static readonly string DEF_AUDIT_PATTERN = "%d %m%n";
		private static readonly int DEF_BYTESTOLOG = Int32.MaxValue;

		private string type;
		private int numFiles;
		private int fileSize;
		
		public string  Type { get { return type; } }
		public Levels  Level { get; set; }
		public int     NumFiles { get { return numFiles; } set { numFiles = value; } }
		public int     FileSize { get { return fileSize; } set { fileSize = value; } }
		public string  Pattern;
		public int     BytesToLog;

		public FTPSettings FTPSettings;
		public SMTPSettings SMTPSettings;
		public LogNotificationSettings NotificationSettings;

		public LogSettingsBase (string type)
		{
			this.type = type;
			this.Level = DEF_LEVEL;
			this.NumFiles = DEF_NUMFILES;
			this.FileSize = DEF_FILESIZE;
			// Any type other than SYSTEM_LOG_TYPE gets the audit pattern.
			this.Pattern = type == SYSTEM_LOG_TYPE ? DEF_SYSTEM_PATTERN : DEF_AUDIT_PATTERN;
			this.BytesToLog = DEF_BYTESTOLOG;
		}

		public LogSettingsBase (string type, Levels level, int numFiles, int fileSize, string pattern, int bytesToLog)
		{
			this.type = type;
			this.Level = level;
			this.NumFiles = numFiles;
			this.FileSize = fileSize;
			this.Pattern = pattern;
			this.BytesToLog = bytesToLog;
		}

		public LogSettingsBase (string type, IXmlElement elem)
		{
			this.type = type;
			NumFiles = Int32.Parse(elem.GetAttribute("NumFiles"), CultureInfo.InvariantCulture);
			FileSize = Int32.Parse(elem.GetAttribute("FileSize"), CultureInfo.InvariantCulture);
			// Enum.Parse accepts only names of Levels members, as Export writes them, and throws
			// on anything else.
			Level = (Levels) Enum.Parse(typeof(Levels), elem.GetAttribute("Level"));
			Pattern = elem.GetAttribute("Pattern");
			if (string.IsNullOrEmpty(Pattern))
				throw new ConfigException("Pattern is required");

			// An absent BytesToLog leaves the field at 0, not at DEF_BYTESTOLOG.
			string bytesToLogStr = elem.GetAttribute("BytesToLog");
			if (!string.IsNullOrEmpty(bytesToLogStr))
				BytesToLog = Int32.Parse(bytesToLogStr, CultureInfo.InvariantCulture);

			IXmlElement ftpSettingsElem = (IXmlElement) elem.SelectSingleNode("FTPSettings");
			if (ftpSettingsElem != null)
				FTPSettings = new FTPSettings(ftpSettingsElem);

			IXmlElement smtpSettingsElem = (IXmlElement) elem.SelectSingleNode("SMTPSettings");
			if (smtpSettingsElem != null)
				SMTPSettings = new SMTPSettings(smtpSettingsElem);

			IXmlElement notifSettingsElem = (IXmlElement) elem.SelectSingleNode("LogNotificationSettings");
			if (notifSettingsElem != null)
				NotificationSettings = new LogNotificationSettings(notifSettingsElem);
		}

		public IXmlElement Export (IXmlDocument doc)
		{
			IXmlElement settingsElem = doc.CreateElement("LogSettings");
			settingsElem.SetAttribute("NumFiles", NumFiles.ToString(CultureInfo.InvariantCulture.NumberFormat));
			settingsElem.SetAttribute("FileSize", FileSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
			settingsElem.SetAttribute("Level", Level.ToString());
			settingsElem.SetAttribute("Pattern", Pattern);
			// Written only when positive, so a value of 0 is omitted and reads back as 0.
			if (BytesToLog > 0)
				settingsElem.SetAttribute("BytesToLog", BytesToLog.ToString(CultureInfo.InvariantCulture.NumberFormat));

			if (FTPSettings != null)
				settingsElem.AppendChild(FTPSettings.Export(doc));

			if (SMTPSettings != null)
				settingsElem.AppendChild(SMTPSettings.Export(doc));

			if (NotificationSettings != null)
				settingsElem.AppendChild(NotificationSettings.Export(doc));

			return settingsElem;
		}

		public object Clone()
		{
			// MemberwiseClone shares the nested settings objects. The lines below replace each
			// non-null one with its own Clone, so the copy does not hold the original's
			// references.
			LogSettingsBase clone = (LogSettingsBase) MemberwiseClone();
			if (SMTPSettings != null)
				clone.SMTPSettings = (SMTPSettings) SMTPSettings.Clone();
			if (FTPSettings != null)
				clone.FTPSettings = (FTPSettings) FTPSettings.Clone();
			if (NotificationSettings != null)
				clone.NotificationSettings = (LogNotificationSettings) NotificationSettings.Clone();
			return clone;
		}

		/// <summary>
		/// Converts only the SMTP and FTP settings; NotificationSettings is left unchanged.
		/// </summary>
		public void MakeProfilesLocal ()
		{
			if (SMTPSettings != null)
				SMTPSettings.MakeProfileLocal();
			if (FTPSettings != null)
				FTPSettings.MakeProfileLocal();
		}

		/// <summary>
		/// Passes the config to each nested setting that is present.
		/// </summary>
		public void ResolveReferences (ConfigBase cfg)
		{
			if (SMTPSettings != null)
				SMTPSettings.ResolveReferences(cfg);
			if (FTPSettings != null)
				FTPSettings.ResolveReferences(cfg);
			if (NotificationSettings != null)
				NotificationSettings.ResolveReferences(cfg);
		}

		/// <summary>
		/// Checks both the direct SMTP export and the notification's SMTP settings, so it can add
		/// two lines. It returns true if either matches, and the added text names logDesc rather
		/// than the profile.
		/// </summary>
		public bool SMTPProfileInUse (string profileName, System.Collections.Generic.List<string> usedByList, string logDesc)
		{
			bool inUse = false;
			if (SMTPSettings != null && SMTPSettings.ProfileName == profileName) {
				string banner = string.Format("- Used by {1} for SMTP export.", profileName, logDesc);
				usedByList.Add(banner);
				inUse = true;
			}
			if (NotificationSettings != null && NotificationSettings.SMTPSettings != null && NotificationSettings.SMTPSettings.ProfileName == profileName) {
				string banner = string.Format("- Used by {1} for SMTP notification.", profileName, logDesc);
				usedByList.Add(banner);
				inUse = true;
			}
			return inUse;
		}

		/// <summary>
		/// Only the direct FTP export is checked; notification settings are not consulted here.
		/// </summary>
		public bool FTPProfileInUse (string profileName, System.Collections.Generic.List<string> usedByList, string logDesc)
		{
			bool inUse = false;
			if (FTPSettings != null && FTPSettings.ProfileName == profileName) {
				string banner = string.Format("- Used by {1} for FTP export.", profileName, logDesc);
				usedByList.Add(banner);
				inUse = true;
			}
			return inUse;
		}
	}
}
