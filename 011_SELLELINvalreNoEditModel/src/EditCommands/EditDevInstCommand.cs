/*
 * Records an edit of a device instance under a hardware-object parent, which may also rename it or
 * move it to another parent, and can apply or reverse that edit against a Config. The first
 * constructor takes both settings snapshots and locks the source path, plus the destination path
 * when the name or the parent differs. The XML constructor and Export round-trip the two parent
 * paths and the two DevInst elements, old first and new second. DoIt and UndoIt both call
 * UpdateState with the arguments swapped, so one routine checks parents and names, copies settings
 * into the existing live object and files it again where needed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
	public class EditDevInstCommand : EditCommand
	{
		protected string srcParentPath;
		protected string destParentPath;
		protected DevInst oldSettings;
		protected DevInst newSettings;

		protected DevInst updatedDev;

		public string SrcParentPath { get { return srcParentPath; } }
		public string DestParentPath { get { return destParentPath; } }
		public DevInst OldSettings { get { return oldSettings; } }
		public DevInst NewSettings { get { return newSettings; } }

		public EditDevInstCommand(int configVersion, string srcParentPath, string destParentPath,
			DevInst oldSettings, DevInst newSettings)
			: base(configVersion)
		{
			this.srcParentPath = srcParentPath;
			this.destParentPath = destParentPath;
			this.oldSettings = oldSettings;
			this.newSettings = newSettings;

			// Paths are the parent path, a backslash and the name, so parent "\\A" with name "d1"
			// gives "\\A\\d1".
			string srcPath = srcParentPath + "\\" + oldSettings.Name;
			locks.Add(new Lock(LockType.HWObject, srcPath));

			// A second lock is taken only when the object ends up at a different path; parent
			// "\\A", old name "d1" and new name "d2" give the locks "\\A\\d1" and "\\A\\d2".
			if (srcParentPath != destParentPath || newSettings.Name != oldSettings.Name)
			{
				string dstPath = destParentPath + "\\" + newSettings.Name;
				locks.Add(new Lock(LockType.HWObject, dstPath));
			}
		}

		public EditDevInstCommand(IConfigObjectFactory factory, XmlElement elem)
			: base(elem)
		{
			// GetAttribute returns an empty string for a missing attribute, so this length test
			// rejects both an absent path and an empty one.
			srcParentPath = elem.GetAttribute("SrcParentPath");
			if (srcParentPath.Length == 0)
			{
				throw new ConfigException("SrcParentPath is required");
			}
			destParentPath = elem.GetAttribute("DestParentPath");
			if (destParentPath.Length == 0)
			{
				throw new ConfigException("DestParentPath is required");
			}
			CreateDevInsts(factory, elem);
		}

		protected virtual void CreateDevInsts(IConfigObjectFactory factory, XmlElement elem)
		{
			// Relies on document order: the first DevInst child is the old snapshot and the second
			// is the new one, which is the order Export appends them in.
			XmlNodeList devList = elem.SelectNodes("DevInst");
			oldSettings = factory.CreateDevInst((XmlElement)devList[0]);
			newSettings = factory.CreateDevInst((XmlElement)devList[1]);
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "EditDevInstCommand");
			elem.SetAttribute("SrcParentPath", srcParentPath);
			elem.SetAttribute("DestParentPath", destParentPath);

			XmlElement elem_oldSettings = oldSettings.Export(doc);
			elem.AppendChild(elem_oldSettings);
			XmlElement elem_newSettings = newSettings.Export(doc);
			elem.AppendChild(elem_newSettings);

			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name);
		}

		protected override Comm.CommandResponse DoIt(string username, Config config, bool redo)
		{
			return UpdateState(username, config, srcParentPath, destParentPath, oldSettings.Name, newSettings);
		}

		protected override Comm.CommandResponse  UndoIt(string username, Config config)
		{
			// Undo swaps the parents and looks the object up by its new name, so an edit that
			// moved "\\A\\d1" to "\\B\\d2" is reversed by finding d2 under \\B and filing it as d1
			// under \\A with the old settings.
			return UpdateState(username, config, destParentPath, srcParentPath, newSettings.Name, oldSettings);
		}

		private Comm.CommandResponse  UpdateState(string username, Config config, string oldParentPath, string newParentPath,
			string oldName, DevInst updatedSettings)
		{
			HWObject oldParent = config.ResolvePath(oldParentPath) as HWObject;
			if (oldParent == null)
			{
				SystemLog.Warn("# EditDevInstCommand failed - parent " + oldParentPath + " is missing");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ParentMissing);
			}
			if (!oldParent.DevInsts.Contains(oldName))
			{
				SystemLog.Warn("# EditDevInstCommand failed - " + oldName + " was not found");
				return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectNotFound);
			}

			// The live object found here is edited in place rather than replaced by the snapshot,
			// so references to it held elsewhere still point at the edited device.
			DevInst updatedDev = oldParent.DevInsts[oldName];
			oldSettings.parent = oldParent;

			HWObject newParent = null;
			if (oldParentPath != newParentPath)
			{
				newParent = config.ResolvePath(newParentPath) as HWObject;
				if (newParent == null)
				{
					SystemLog.Warn("# EditDevInstCommand failed - parent " + newParentPath + " is missing");
					return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ParentMissing);
				}

				// A duplicate name is checked here when the parent changes; a rename within the
				// same parent is checked in the else branch below.
				if (newParent.DevInsts.Contains(updatedSettings.Name))
				{
					SystemLog.Warn("# EditDevInstCommand failed - " + updatedSettings.Name + " already exists");
					return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectAlreadyExists);
				}
			}
			else
			{
				newParent = oldParent;
				// Within the same parent, a clash counts only when the new name is held by a
				// different object than the one being edited.
				if (oldName != updatedSettings.Name && newParent.DevInsts.Contains(updatedSettings.Name) &&
					newParent.DevInsts[updatedSettings.Name] != updatedDev)
				{
					SystemLog.Warn("# EditDevInstCommand failed - " + updatedSettings.Name + " already exists");
					return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.ObjectAlreadyExists);
				}
			}

			// Every failing check above returns before anything is changed, so a rejected edit
			// leaves the parents' collections as they were.
			if (oldParentPath == newParentPath && oldName == updatedSettings.Name)
			{
				// Unchanged name
				updatedDev.CopySettings(updatedSettings);
				SysAuditLog(username + " edited device " + oldParentPath + "\\" + oldName);
			}
			else
			{
				// Add with new name
				oldParent.DevInsts.Remove(oldName);

				// The object was removed under its old name before CopySettings changes that name;
				// Add takes no key, so it is filed again under whatever name the copied settings
				// give it.
				updatedDev.CopySettings(updatedSettings);
				newParent.DevInsts.Add(updatedDev);

				SysAuditLog(username + " edited device " + oldParentPath + "\\" + oldName +
					" and renamed to " + newParentPath + "\\" + updatedSettings.Name);
			}

			this.updatedDev = updatedDev;

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}
	}
}
