/*
 * Edits one message path inside a project as an undoable command. The first constructor prepares
 * the command from the live config. It locks the path under its old name, and also under its new
 * name on a rename. For each trigger that outputs the path, it queues trigger stop entries, plus
 * clear entries when renaming. The XML constructor and Export round-trip the old and new settings
 * as two child elements. DoIt and UndoIt share UpdateState with the two settings swapped, so undo
 * replays the edit in reverse.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using log4net;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands {
    public class EditMessagePathCommand : EditChildCommand {
        protected MessagePath oldSettings;
        protected MessagePath newSettings;

        public MessagePath OldSettings {
            get { return this.oldSettings; }
        }

        public MessagePath NewSettings {
            get { return this.newSettings; }
        }

        public EditMessagePathCommand(Config config, string projectName, MessagePath oldSettings, MessagePath newSettings)
            : base(config.ConfigVersion, projectName) {
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            // Lock paths take the form \project\name. Renaming In to Out in project P locks both
            // \P\In and \P\Out.
            this.locks.Add(new Lock(LockType.MessagePath, "\\" + projectName + "\\" + oldSettings.Name));
            if (newSettings.Name != oldSettings.Name) {
                this.locks.Add(new Lock(LockType.MessagePath, "\\" + projectName + "\\" + newSettings.Name));
            }

            // Triggers outputting this Message Path
            Dictionary<string, Trigger> triggers = config.GetMessagePathTriggers(new UIConfigObjectFactory(), String.Empty, oldSettings.Path, oldSettings);
            foreach (KeyValuePair<string, Trigger> keyPair in triggers) {
                this.StopList.Add(new StopEntry(StopEntryType.Trigger, keyPair.Key, keyPair.Key));
                this.UndoStopList.Add(new StopEntry(StopEntryType.Trigger, keyPair.Key, keyPair.Key));

                // Clear entries are added only inside this loop, so a renamed path with no
                // triggers gets none. Do clears the old path, and undo clears the new one.
                if (newSettings.Name != oldSettings.Name) {
                    this.ClearList.Add(new ClearEntry(this.oldSettings.Path));
                    this.UndoClearList.Add(new ClearEntry(this.newSettings.Path));
                }
            }
        }

        public EditMessagePathCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem) {
            // The two MessagePath elements are taken by position, first old then new, matching the
            // order Export writes them. Both are created with a null parent.
            XmlNodeList list = elem.SelectNodes("MessagePath");

            this.oldSettings = factory.CreateMessagePath(null, (XmlElement)list[0]);
            this.newSettings = factory.CreateMessagePath(null, (XmlElement)list[1]);
        }

        // Not a member function of MessagePath, because MessagePath is a multi-command-edited object
        public override XmlElement Export(XmlDocument doc) {
            XmlElement parent = base.Export(doc);

            parent.SetAttribute("Type", "EditMessagePathCommand");

            XmlElement elem = this.oldSettings.Export(doc);
            parent.AppendChild(elem);

            elem = this.newSettings.Export(doc);
            parent.AppendChild(elem);

            return parent;
        }

        /// <summary>
        /// A global edit permission is enough. Otherwise the user needs an edit permission scoped
        /// to the parent project, built from parentPath.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            if (provider.CheckPermission(username, Permission.EDIT.Name)) {
                return true;
            }

            return provider.CheckPermission(username, Permission.BuildName(this.parentPath, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo) {
            return UpdateState(username, config, this.oldSettings, this.newSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config) {
            return UpdateState(username, config, this.newSettings, this.oldSettings);
        }

        /// <summary>
        /// prevSettings names the entry expected in the project now, and updatedSettings is the
        /// state to reach; undo swaps the roles. Every failure returns its status before anything
        /// changes.
        /// </summary>
        private CommandResponse UpdateState(string username, Config config, MessagePath prevSettings, MessagePath updatedSettings) {
            Project proj;
            if (!config.Projects.TryGetValue(this.parentPath, out proj)) {
                SystemLog.Warn("# EditMessagePathCommand failed - parent " + this.parentPath + " is missing");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            MessagePath messagePath;
            if (!proj.MessagePaths.TryGetValue(prevSettings.Name, out messagePath)) {
                SystemLog.Warn("# EditMessagePathCommand failed - " + prevSettings.Name + " was not found");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // With the same name, the existing object is updated in place. The collection is not
            // touched and the message path hook is not called.
            if (updatedSettings.Name == prevSettings.Name) {
                messagePath.CopySettings(updatedSettings);
                SysAuditLog(username + " edited message path " + this.parentPath + "\\" + prevSettings.Name
                    + "\n" + EditCommand.GenerateAuditLogChanges(prevSettings, updatedSettings));
            }
            else {
                // A rename must not land on a name already in the project. For example, renaming
                // In to Out fails with ObjectAlreadyExists if Out exists.
                if (proj.MessagePaths.Contains(updatedSettings.Name)) {
                    SystemLog.Warn("# EditMessagePathCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }

                // The entry is removed under its previous name before CopySettings overwrites it
                // and it is added back. The same object therefore stays in the project, now
                // carrying the updated settings.
                proj.MessagePaths.Remove(prevSettings.Name);
                messagePath.CopySettings(updatedSettings);
                proj.AddMessagePath(messagePath);

                BFUpdateMessagePaths(config);

                SysAuditLog(username + " edited message path " + this.parentPath + "\\" + prevSettings.Name
                    + " and renamed to " + updatedSettings.Name
                    + "\n" + EditCommand.GenerateAuditLogChanges(prevSettings, updatedSettings));
            }

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Empty here, so a subclass can override it. In this class only the rename branch calls
        /// it.
        /// </summary>
        protected virtual void BFUpdateMessagePaths(Config config) {
        }
    }
}
