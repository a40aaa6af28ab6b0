/*
 * Creates a message path inside the project named by ProjectName and removes it on undo. The lock
 * path is "\project\name", for example "\P\MP". Project lookup, the duplicate check and
 * permissions follow the same pattern as the map command. After both adding and removing, the
 * BFUpdateMessagePaths hook is called. The hook returns nothing and is empty here, so it cannot
 * turn the command into a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel.Comm;
using System.Security;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateMessagePathCommand : EditCommand
    {
        /// <summary>
        /// Exported as an attribute and read back on import. It is also the key into
        /// config.Projects and the scoped permission name.
        /// </summary>
        public string ProjectName;
        protected MessagePath messagePath;

        public MessagePath MessagePath { get { return this.messagePath; } }

        public CreateMessagePathCommand(int configVersion, string projectName, MessagePath messagePath)
            : base(configVersion)
        {
            this.ProjectName = projectName;
            this.messagePath = messagePath;
            locks.Add(new Lock(LockType.MessagePath, "\\" + projectName + "\\" + messagePath.Name));
        }

        /// <summary>
        /// This constructor adds no lock. The factory is given null as its first argument.
        /// </summary>
        public CreateMessagePathCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            this.ProjectName = elem.GetAttribute("ProjectName");
            XmlElement elemMessagePath = (XmlElement)elem.SelectSingleNode("MessagePath");
            this.messagePath = factory.CreateMessagePath(null, elemMessagePath);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateMessagePathCommand");
            elem.SetAttribute("ProjectName", ProjectName);

            elem.AppendChild(this.messagePath.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, Boolean redo)
        {
            Project parent;
            if (!config.Projects.TryGetValue(this.ProjectName, out parent))
            {
                SystemLog.Warn("# CreateMessagePathCommand failed - parent " + this.ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (parent.MessagePaths.Contains(this.messagePath.Name))
            {
                SystemLog.Warn("# CreateMessagePathCommand failed - " + this.messagePath.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // Project is set before the message path is added, and the object added is
            // this.messagePath itself.
            this.messagePath.Project = parent;
            parent.AddMessagePath(this.messagePath);
            // Called only after the project's collection already holds the new path, so the hook
            // sees the updated set.
            BFUpdateMessagePaths(config);
            SysAuditLog(username + " created message path " + ProjectName + "\\" + this.messagePath.Name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project parent;
            if (!config.Projects.TryGetValue(this.ProjectName, out parent))
            {
                SystemLog.Warn("# Undo of CreateMessagePathCommand failed - parent " + this.ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // The hook runs after removal, so it sees the set without this path. The result of
            // Remove is not checked.
            parent.MessagePaths.Remove(this.messagePath.Name);
            BFUpdateMessagePaths(config);
            SysAuditLog(username + " undid creation of message path " + ProjectName + "\\" + this.messagePath.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Empty in this class; overrides run after each add and each remove.
        /// </summary>
        protected virtual void BFUpdateMessagePaths(Config config)
        {
        }
    }
}
