/*
 * Records an edit of a map inside a project, which may also rename it, and applies or reverses
 * that edit. The parent path set through EditChildCommand is the project name, which serves as the
 * key into config.Projects and in the lock paths. Rather than copying settings into the existing
 * map, UpdateState removes it and adds the snapshot object itself. After DoIt the project
 * therefore holds newSettings, and after UndoIt it holds oldSettings.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
	public class EditMapCommand : EditChildCommand
	{
		protected Map oldSettings;
		protected Map newSettings;

		public Map OldSettings { get { return oldSettings; } }
		public Map NewSettings { get { return newSettings; } }

		public EditMapCommand(int configVersion, string projectName, Map oldSettings, Map newSettings)
			: base(configVersion, projectName)
		{
			this.oldSettings = oldSettings;
			this.newSettings = newSettings;

			// For project "P" and map "m1" the lock is "\\P\\m1"; a rename to "m2" adds "\\P\\m2".
			locks.Add(new Lock(LockType.Map, "\\" + projectName + "\\" + oldSettings.Name));
			if (newSettings.Name != oldSettings.Name)
			{
				locks.Add(new Lock(LockType.Map, "\\" + projectName + "\\" + newSettings.Name));
			}
		}

		public EditMapCommand(IConfigObjectFactory factory, XmlElement elem)
			: base(elem)
		{
			XmlNodeList settingsList = elem.SelectNodes("Map");
			// Maps are built with a null first argument; the first Map child is the old snapshot
			// and the second is the new one.
			oldSettings = factory.CreateMap(null, (XmlElement)settingsList[0]);
			newSettings = factory.CreateMap(null, (XmlElement)settingsList[1]);
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "EditMapCommand");

			XmlElement elem_oldSettings = oldSettings.Export(doc);
			elem.AppendChild(elem_oldSettings);
			XmlElement elem_newSettings = newSettings.Export(doc);
			elem.AppendChild(elem_newSettings);

			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			// The global EDIT permission is enough; otherwise an EDIT permission scoped to the
			// project is checked.
			if (provider.CheckPermission(username, Security.Permission.EDIT.Name))
			{
				return true;
			}

			return provider.CheckPermission(username,
				Security.Permission.BuildName(parentPath, Security.Permission.EDIT.Name));
		}

		protected override Comm.CommandResponse DoIt(string username, Config config, bool redo)
		{
			return UpdateState(username, config, oldSettings, newSettings);
		}

		protected override Comm.CommandResponse UndoIt(string username, Config config)
		{
			return UpdateState(username, config, newSettings, oldSettings);
		}

		private Comm.CommandResponse UpdateState(string username, Config config, Map prevSettings, Map updatedSettings)
		{
			Project parent;
			// The project name is used directly as the dictionary key, with no backslash prefix.
			if (!config.Projects.TryGetValue(parentPath, out parent))
			{
				SystemLog.Warn("# EditMapCommand failed - parent " + parentPath + " is missing");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ParentMissing);
			}
			if (!parent.Maps.Contains(prevSettings.Name))
			{
				SystemLog.Warn("# EditMapCommand failed - " + prevSettings.Name + " was not found");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectNotFound);
			}

			// A name clash is tested only on a rename; all checks come before any change.
			if (updatedSettings.Name != prevSettings.Name && parent.Maps.Contains(updatedSettings.Name))
			{
				SystemLog.Warn("# EditMapCommand failed - " + updatedSettings.Name + " already exists");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectAlreadyExists);
			}

			// The remove and add happen even when the name is unchanged, replacing the stored map
			// with the snapshot object under the same name.
			parent.Maps.Remove(prevSettings.Name);
			parent.AddMap(updatedSettings);

			string logMessage = username + " edited map " + parentPath + "\\" + prevSettings.Name;
			if (prevSettings.Name != updatedSettings.Name)
			{
				logMessage = logMessage + " and renamed to " + updatedSettings.Name;
			}
			// The audit entry is the summary line followed by GenerateAuditLogChanges for the two
			// snapshots.
			SysAuditLog(logMessage + "\n" +
				EditCommand.GenerateAuditLogChanges(prevSettings, updatedSettings));

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}
	}
}
