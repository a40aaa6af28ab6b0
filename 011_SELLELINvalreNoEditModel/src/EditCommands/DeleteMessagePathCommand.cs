/*
 * Deletes a message path from a project as an undoable command that can be written to and read
 * from XML. When built from the live config it locks the path, adds a clear entry for it, and adds
 * a stop entry for every trigger that GetMessagePathTriggers reports for it. DoIt resolves the
 * project and name, keeps the object, removes it and then calls the BFUpdateMessagePaths hook.
 * UndoIt re-adds the kept object through AddMessagePath and calls the same hook, so the hook
 * always sees the collection after the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteMessagePathCommand : EditCommand
    {
        public string ProjectName;
        private string messagePathName;

        /// <summary>
        /// Set by DoIt before removal and not exported; UndoIt depends on it.
        /// </summary>
        protected MessagePath deletedMessagePath;

        public string MessagePathName
        {
            get { return messagePathName; }
        }

        public DeleteMessagePathCommand(Config config, string projectName, MessagePath path) : base(config.ConfigVersion)
        {
            ProjectName = projectName;
            messagePathName = path.Name;
            // The lock and clear entry use the message path's full Path, while only its Name is
            // stored for the lookup in DoIt.
            locks.Add(new Lock(LockType.MessagePath, path.Path));

            ClearList.Add(new ClearEntry(path.Path));

            // All triggers that subscribed to this messge path need to be stopped before deleting the message path
            foreach (KeyValuePair<string, Trigger> kv in config.GetMessagePathTriggers(new UIConfigObjectFactory(), "", path.Path, path))
                StopList.Add(new StopEntry(StopEntryType.Trigger, kv.Key, kv.Key));
        }

        /// <summary>
        /// Only the two names are read back; this constructor rebuilds no locks, clear entries or
        /// stop entries.
        /// </summary>
        public DeleteMessagePathCommand(XmlElement elem) : base(elem)
        {
            ProjectName = elem.GetAttribute("ProjectName");
            messagePathName = elem.GetAttribute("MessagePathName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteMessagePathCommand");
            root.SetAttribute("ProjectName", ProjectName);
            root.SetAttribute("MessagePathName", messagePathName);

            return root;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# DeleteMessagePathCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // The project must exist (otherwise ParentMissing) and must hold the name (otherwise
            // ObjectNotFound) before anything is removed.
            if (!project.MessagePaths.Contains(messagePathName))
            {
                SystemLog.Warn("# DeleteMessagePathCommand failed - " + messagePathName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            deletedMessagePath = project.MessagePaths[messagePathName];

            project.MessagePaths.Remove(messagePathName);

            // We need to force an update in some cases, since we could have
            // removed the message path while triggers had them as inputs
            BFUpdateMessagePaths(config);

            SysAuditLog(username + " deleted message path \\" + ProjectName + "\\" + messagePathName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# Undo of DeleteMessagePathCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // The path is re-added before the hook runs, in the same order as DoIt, where removal
            // comes before the hook. The hook returns nothing, so undo reports Success whenever
            // the project exists.
            project.AddMessagePath(deletedMessagePath);

            BFUpdateMessagePaths(config);

            SysAuditLog(username + " undeleted message path \\" + ProjectName + "\\" + messagePathName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Empty by default, so in this class deleting or restoring a path only changes the
        /// project's collection. Overrides receive the config after each change.
        /// </summary>
        protected virtual void BFUpdateMessagePaths(Config config) { }
    }
}
