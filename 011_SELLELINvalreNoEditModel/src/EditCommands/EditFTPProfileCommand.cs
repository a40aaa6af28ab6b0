/*
 * Records an edit of a named FTP profile held directly on the Config, which may also rename it,
 * and applies or reverses that edit. The parent path is "\\", and the locks are "\\" plus the old
 * name, plus "\\" plus the new name on a rename. DoIt and UndoIt share UpdateState with the names
 * and snapshots swapped. UpdateState copies the settings into the live profile and files it again
 * under the new name when it was renamed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
	public class EditFTPProfileCommand : EditChildCommand
	{
		private FtpProfile oldSettings;
		private FtpProfile newSettings;

		public FtpProfile OldSettings { get { return oldSettings; } }
		public FtpProfile NewSettings { get { return newSettings; } }

		public EditFTPProfileCommand(Config config, FtpProfile oldSettings, FtpProfile newSettings)
			: base(config.ConfigVersion, "\\")
		{
			this.oldSettings = oldSettings;
			this.newSettings = newSettings;

			locks.Add(new Lock(LockType.FTPProfile, "\\" + oldSettings.Name));
			if (newSettings.Name != oldSettings.Name)
			{
				locks.Add(new Lock(LockType.FTPProfile, "\\" + newSettings.Name));
			}
		}

		public EditFTPProfileCommand(XmlElement elem)
			: base(elem)
		{
			XmlNodeList settingsList = elem.SelectNodes("FTPProfile");
			// The first FTPProfile child is the old snapshot and the second is the new one,
			// matching the order Export appends them in.
			oldSettings = new FtpProfile((XmlElement)settingsList[0]);
			newSettings = new FtpProfile((XmlElement)settingsList[1]);
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "EditFTPProfileCommand");

			XmlElement elem_oldSettings = oldSettings.Export(doc);
			elem.AppendChild(elem_oldSettings);
			XmlElement elem_newSettings = newSettings.Export(doc);
			elem.AppendChild(elem_newSettings);

			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			// Only the global EDIT permission is checked; there is no per-path fallback here.
			return provider.CheckPermission(username, Security.Permission.EDIT.Name);
		}

		protected override Comm.CommandResponse DoIt(string username, Config config, bool redo)
		{
			return UpdateState(username, config, oldSettings.Name, newSettings);
		}

		protected override Comm.CommandResponse  UndoIt(string username, Config config)
		{
			return UpdateState(username, config, newSettings.Name, oldSettings);
		}

		private Comm.CommandResponse  UpdateState(string username, Config config, string oldName, FtpProfile updatedSettings)
		{
			// Both checks come before any change, so a failure leaves FTPProfiles as it was.
			if (!config.FTPProfiles.Contains(oldName))
			{
				SystemLog.Warn("# EditFTPProfileCommand failed - " + oldName + " was not found");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectNotFound);
			}

			// A name clash is tested only on a rename, so keeping the same name never fails this
			// check.
			if (oldName != updatedSettings.Name && config.FTPProfiles.Contains(updatedSettings.Name))
			{
				SystemLog.Warn("# EditFTPProfileCommand failed - " + updatedSettings.Name + " already exists");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectAlreadyExists);
			}

			FtpProfile updatedProfile = config.FTPProfiles[oldName];

			string logMessage = username + " edited ftp profile " + oldName;

			if (oldName != updatedSettings.Name)
			{
				// Add with new name
				config.FTPProfiles.Remove(oldName);

				updatedProfile.CopySettings(updatedSettings);
				config.AddFTPProfile(updatedProfile);

				logMessage = logMessage + " and renamed to " + updatedSettings.Name;
			}
			else
			{
				// Unchanged name
				updatedProfile.CopySettings(updatedSettings);
			}

			SysAuditLog(logMessage);

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}
	}
}
