/*
 * Replaces either the system or the audit log settings on the Config, chosen by the settings' own
 * Type, and can restore the previous settings. DoIt stores a clone of the new settings, keeps the
 * replaced object for UndoIt, and calls BFApplyLogSettings with a "SystemLog" or "AuditLog"
 * prefix. A change of the system log level also triggers state saving, log-config export and an
 * appliance restart through virtual hooks that are empty in this class.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
	public class EditLogSettingsCommand : EditCommand
	{
		/// <summary>
		/// 0.5 minutes is 30 seconds.
		/// </summary>
		public readonly static TimeSpan ExecuteTime = TimeSpan.FromMinutes(0.5);
		public readonly static TimeSpan ReconnectTime = TimeSpan.FromMinutes(5);

		public readonly LogSettings LogSettings;
		private LogSettings oldSettings;

		public override bool ExportLogConfig { get { return true; } }

		public EditLogSettingsCommand(int configVersion, LogSettings settings)
			: base(configVersion)
		{
			LogSettings = settings;
		}

		public EditLogSettingsCommand(XmlElement elem)
			: base(elem)
		{
			// Enum.Parse throws if the LogType attribute is missing or names no LogType member.
			LogType type = (LogType)Enum.Parse(typeof(LogType), elem.GetAttribute("LogType"));
			LogSettings = new LogSettings(type, (XmlElement)elem.SelectSingleNode("LogSettings"));
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "EditLogSettingsCommand");
			elem.SetAttribute("LogType", LogSettings.Type.ToString());

			XmlElement elem_settings = LogSettings.Export(doc);
			elem.AppendChild(elem_settings);

			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}

		protected override Comm.CommandResponse  DoIt(string username, Config config, bool redo)
		{
			switch (LogSettings.Type)
			{
				case LogType.SYSTEM:
					oldSettings = config.SystemLogSettings;
					// The config receives the result of Clone rather than this command's own
					// LogSettings instance.
					config.SystemLogSettings = (LogSettings)LogSettings.Clone();

					BFApplyLogSettings(config, config.SystemLogSettings, "SystemLog");

					bool restart = false;
					string auditMessage = username + " edited system log settings";
					// Only a level change asks for a restart; editing other fields with the level
					// unchanged applies the settings and writes the audit entry without
					// restarting.
					if (config.SystemLogSettings.Level != oldSettings.Level)
					{
						auditMessage = auditMessage + " and changed log level to " + config.SystemLogSettings.Level.ToString();
						restart = true;
					}
					SysAuditLog(auditMessage);

					if (restart)
					{
						// The save and export steps run before BFRestartAppliance, each gated by
						// its flag; ExportLogConfig is always true in this class, so
						// BFExportLogConfig runs on every restart.
						if (SaveState)
						{
							BFSaveState();
						}
						if (SaveStartStates)
						{
							BFSaveStartStates();
						}
						if (ExportLogConfig)
						{
							BFExportLogConfig();
						}
						BFRestartAppliance(username);
					}
					break;
				case LogType.AUDIT:
					oldSettings = config.AuditLogSettings;
					config.AuditLogSettings = (LogSettings)LogSettings.Clone();

					BFApplyLogSettings(config, config.AuditLogSettings, "AuditLog");

					SysAuditLog(username + " edited audit log settings");
					break;
				// Any LogType other than SYSTEM or AUDIT fails without touching the config.
				default:
					SystemLog.Error("# EditLogSettingsCommand failed - unknown log type: " + LogSettings.Type.ToString());
					return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Failure);
			}

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}

		protected override Comm.CommandResponse  UndoIt(string username, Config config)
		{
			// Undo puts back the stored object and reapplies it, but it never restarts, even when
			// DoIt changed the level.
			if (LogSettings.Type == LogType.SYSTEM)
			{
				config.SystemLogSettings = oldSettings;
				BFApplyLogSettings(config, config.SystemLogSettings, "SystemLog");
				SysAuditLog(username + " edited system log settings");
			}
			else if (LogSettings.Type == LogType.AUDIT)
			{
				config.AuditLogSettings = oldSettings;
				BFApplyLogSettings(config, config.AuditLogSettings, "AuditLog");
				SysAuditLog(username + " edited audit log settings");
			}
			else
			{
				SystemLog.Error("# EditLogSettingsCommand failed - unknown log type: " + LogSettings.Type.ToString());
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Failure);
			}

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}

		protected virtual void BFApplyLogSettings(Config config, LogSettings settings, string prefix)
		{
		}

		protected virtual void BFSaveState()
		{
		}

		protected virtual void BFSaveStartStates()
		{
		}

		protected virtual void BFExportLogConfig()
		{
		}

		protected virtual void BFRestartAppliance(string username)
		{
		}
	}
}
