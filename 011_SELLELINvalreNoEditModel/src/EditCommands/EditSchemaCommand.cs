/*
 * Edits or renames a schema within a named project, as an undoable command. The project name sits
 * in a public field that Export writes as an attribute and the XML constructor reads back. That
 * name builds both the \project\schema lock paths and the scoped permission. Export writes the old
 * then the new schema element, and the factory reads them back by position. DoIt and UndoIt share
 * UpdateState with names and settings swapped.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands {
    public class EditSchemaCommand : EditCommand {
        public string ProjectName;
        private Schema oldSettings;
        private Schema newSettings;

        public Schema OldSettings {
            get { return this.oldSettings; }
        }

        public Schema NewSettings {
            get { return this.newSettings; }
        }

        public EditSchemaCommand(int configVersion, string projectName, Schema oldSettings, Schema newSettings)
            : base(configVersion) {
            this.ProjectName = projectName;
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            // Renaming S1 to S2 in project P locks both \P\S1 and \P\S2.
            this.locks.Add(new Lock(LockType.Schema, "\\" + projectName + "\\" + oldSettings.Name));
            if (newSettings.Name != oldSettings.Name) {
                this.locks.Add(new Lock(LockType.Schema, "\\" + projectName + "\\" + newSettings.Name));
            }
        }

        public EditSchemaCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem) {
            // This reads the attribute Export sets on the parent element.
            this.ProjectName = elem.GetAttribute("ProjectName");

            XmlNodeList list = elem.SelectNodes("Schema");

            this.oldSettings = factory.CreateSchema((XmlElement)list[0]);
            this.newSettings = factory.CreateSchema((XmlElement)list[1]);
        }

        // Not a member function of Schema, because Schema is a multi-command-edited object
        public override XmlElement Export(XmlDocument doc) {
            XmlElement parent = base.Export(doc);

            parent.SetAttribute("Type", "EditSchemaCommand");
            parent.SetAttribute("ProjectName", this.ProjectName);

            XmlElement elem = this.oldSettings.Export(doc);
            parent.AppendChild(elem);

            elem = this.newSettings.Export(doc);
            parent.AppendChild(elem);

            return parent;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            if (provider.CheckPermission(username, Permission.EDIT.Name)) {
                return true;
            }

            // Without the global edit permission, the user needs one scoped to ProjectName.
            return provider.CheckPermission(username, Permission.BuildName(this.ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo) {
            return UpdateState(username, config, this.oldSettings.Name, this.newSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config) {
            return UpdateState(username, config, this.newSettings.Name, this.oldSettings);
        }

        /// <summary>
        /// Looks up the project, then the schema by oldName, then checks the new name for a clash.
        /// Any failure returns its status before anything changes.
        /// </summary>
        private CommandResponse UpdateState(string username, Config config, string oldName,
            Schema updatedSettings) {
            Project proj;
            if (!config.Projects.TryGetValue(this.ProjectName, out proj)) {
                SystemLog.Warn("# EditSchemaCommand failed - parent " + this.ProjectName + " is missing");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!proj.Schemas.Contains(oldName)) {
                SystemLog.Warn("# EditSchemaCommand failed - " + oldName + " was not found");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            if (oldName != updatedSettings.Name && proj.Schemas.Contains(updatedSettings.Name)) {
                SystemLog.Warn("# EditSchemaCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // Unlike the SMTP and project commands, which copy settings into the existing object,
            // this replaces the entry: it removes oldName and adds updatedSettings. It does so
            // even when the name is unchanged.
            proj.Schemas.Remove(oldName);
            proj.AddSchema(updatedSettings);

            // Renaming S1 to S2 in project P logs "edited schema \P\S1 and renamed to S2".
            string logStr = username + " edited schema \\" + this.ProjectName + "\\" + oldName;
            if (oldName != updatedSettings.Name) {
                logStr += " and renamed to " + updatedSettings.Name;
            }
            SysAuditLog(logStr);

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
