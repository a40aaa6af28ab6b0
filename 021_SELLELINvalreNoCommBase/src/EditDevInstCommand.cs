/*
 * An undoable edit of one DevInst in the hardware tree that can change its settings, rename it, or
 * move it to another parent path. The command holds old and new settings plus source and
 * destination parent paths. DoIt and UndoIt both run UpdateState with these roles swapped. Every
 * existence and name-clash check runs before any change, so a failing response leaves the config
 * untouched. The command locks the device's old path, and its new path when that differs. Export
 * and the XML constructor write and read the old settings before the new ones.
 */
using System;
using System.Collections.Generic;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    public class EditDevInstCommand : EditCommand
    {
        protected string srcParentPath = null;
        public string SrcParentPath
        {
            get { return srcParentPath; }
        }
        protected string destParentPath = null;
        public string DestParentPath
        {
            get { return destParentPath; }
        }
        protected DevInst oldSettings = null;
        public DevInst OldSettings
        {
            get { return oldSettings; }
        }
        protected DevInst newSettings = null;
        public DevInst NewSettings
        {
            get { return newSettings; }
        }

        /// <summary>
        /// The device object changed by the latest UpdateState call.
        /// </summary>
        protected DevInst updatedDev;

        public EditDevInstCommand(int configVersion,
            string srcParentPath, 
            string destParentPath,
            DevInst oldSettings, 
            DevInst newSettings)
            : base(configVersion)
        {
            this.srcParentPath = srcParentPath;
            this.destParentPath = destParentPath;
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            // Lock names join the parent path and device name with a backslash, for example "A\B"
            // and "D1" give "A\B\D1". A second lock is taken only when the path or name changes,
            // so a plain edit holds one lock.
            string oldLock = srcParentPath + '\\' + oldSettings.Name;
            locks.Add(new Lock(LockType.HWOBJECT, oldLock));

            if (srcParentPath != destParentPath || newSettings.Name != oldSettings.Name)
            {
                string newLock = destParentPath + '\\' + newSettings.Name;
                locks.Add(new Lock(LockType.HWOBJECT, newLock));
            }
        }
        /// <summary>
        /// An empty "SrcParentPath" or "DestParentPath" attribute raises ConfigException before any
        /// device is read.
        /// </summary>
        public EditDevInstCommand(IDeviceConfigObjectFactory factory, IXmlElement elem)
            : base(elem)
        {
            this.srcParentPath = elem.GetAttribute("SrcParentPath");
            if (srcParentPath.Length == 0)
                throw new ConfigException("SrcParentPath is required");

            this.destParentPath = elem.GetAttribute("DestParentPath");
            if (destParentPath.Length == 0)
                throw new ConfigException("DestParentPath is required");

            CreateDevInsts(factory, elem);
        }

        /// <summary>
        /// Expects at least two DevInst children in Export's order: the first is the old settings,
        /// the second the new.
        /// </summary>
        protected virtual void CreateDevInsts(IDeviceConfigObjectFactory factory, IXmlElement elem)
        {
            IXmlNodeList nodes = elem.SelectNodes("DevInst");
            this.oldSettings = factory.CreateDevInst((IXmlElement)nodes[0]);
            this.newSettings = factory.CreateDevInst((IXmlElement)nodes[1]);
        }

        override public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "EditDevInstCommand");
            elem.SetAttribute("SrcParentPath", this.srcParentPath);
            elem.SetAttribute("DestParentPath", this.destParentPath);

            IXmlElement oldElem = oldSettings.Export(doc);
            elem.AppendChild(oldElem);

            IXmlElement newElem = newSettings.Export(doc);
            elem.AppendChild(newElem);

            return elem;
        }

        override public bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            return UpdateState(username, cfg, 
                srcParentPath, destParentPath, 
                oldSettings.Name, newSettings);
        }

        /// <summary>
        /// Swaps paths and names relative to DoIt. If DoIt moved "D1" from P to Q as "D2", UndoIt
        /// looks up "D2" under Q and moves it back to P as "D1" with the old settings.
        /// </summary>
        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            return UpdateState(username, cfg, 
                destParentPath, srcParentPath, 
                newSettings.Name, oldSettings);
        }

        /// <summary>
        /// Works on the existing device object rather than a copy, so it is the same object before
        /// and after a move; only its settings and parent collection change.
        /// </summary>
        private CommandResponse UpdateState(string username, ConfigBase config,
            string oldParentPath, string newParentPath, string oldName, DevInst updatedSettings)
        {
            HWObject oldParentObj = config.ResolvePath(oldParentPath) as HWObject;
            if (oldParentObj == null)
            {
                Command.systemLog.Warn("# EditDevInstCommand failed - parent "
                         + oldParentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            if (!oldParentObj.DevInsts.Contains(oldName))
            {
                Command.systemLog.Warn("# EditDevInstCommand failed - " + oldName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            DevInst dev = oldParentObj.DevInsts[oldName];
			HWObject newParentObj;
            if (oldParentPath == newParentPath)
            {
                newParentObj = oldParentObj;    // rename
                // Within one parent, a clash counts only when the name actually changes, because
                // the device itself already holds the old name.
                if (oldName != updatedSettings.Name && newParentObj.DevInsts.Contains(updatedSettings.Name))
                {
                    Command.systemLog.Warn("# EditDevInstCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }
            }
            else
            {
                newParentObj = config.ResolvePath(newParentPath) as HWObject;
                if (newParentObj == null)
                {
                    Command.systemLog.Warn("# EditDevInstCommand failed - parent "
                             + newParentPath + " is missing");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
                }
                // The name clash is checked here for a move to another parent; a rename within the
                // same parent is checked above.
                if (newParentObj.DevInsts.Contains(updatedSettings.Name))
                {
                    Command.systemLog.Warn("# EditDevInstCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }
            }
            // The same path and same name means settings only; the device stays in its collection.
            if (oldParentPath == newParentPath && oldName == updatedSettings.Name)
            {       // not rename - just edit
                dev.CopySettings(updatedSettings);
                AuditLog(username + " edited device " + oldParentPath + "\\" + oldName);
            }
            else
            {
                // The device is removed under its old name before its settings change, and added
                // to the new parent only after CopySettings, so it enters the new collection with
                // the updated settings.
                oldParentObj.DevInsts.Remove(oldName);
                dev.CopySettings(updatedSettings);
                newParentObj.DevInsts.Add(dev);
                AuditLog(username + " edited device " + oldParentPath + "\\" + oldName + " and renamed to "
                    + newParentPath + "\\" + updatedSettings.Name);
            }
            updatedDev = dev;
            // Uses the command's own old and new settings, not updatedSettings, so the same result
            // applies on undo. When any of the three flags differ, the device's tag list is
            // emptied.
            if (oldSettings.Compatible != newSettings.Compatible
                || oldSettings.Hierarchical != newSettings.Hierarchical
                || oldSettings.CompanionSpec != newSettings.CompanionSpec)
            {
                ObsConfigObjCollection<TagInst> coll = dev.TagInsts;
                coll.Clear();
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
