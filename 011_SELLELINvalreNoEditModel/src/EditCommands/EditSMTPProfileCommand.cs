/*
 * Edits or renames an SMTP profile held directly by the configuration, as an undoable command. The
 * profile is treated as a child of the root path \, so its locks use \name. Export writes the old
 * then the new profile, and the XML constructor reads them back by position. DoIt and UndoIt call
 * UpdateState with names and settings swapped, so undo moves a renamed profile back.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands {
    public class EditSMTPProfileCommand : EditChildCommand {
        private SmtpProfile oldSettings;
        private SmtpProfile newSettings;

        public SmtpProfile OldSettings {
            get { return this.oldSettings; }
        }

        public SmtpProfile NewSettings {
            get { return this.newSettings; }
        }

        public EditSMTPProfileCommand(Config config, SmtpProfile oldSettings, SmtpProfile newSettings)
            : base(config.ConfigVersion, "\\") {
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            // Renaming Mail to Alerts locks both \Mail and \Alerts.
            this.locks.Add(new Lock(LockType.SMTPProfile, "\\" + oldSettings.Name));
            if (newSettings.Name != oldSettings.Name) {
                this.locks.Add(new Lock(LockType.SMTPProfile, "\\" + newSettings.Name));
            }
        }

        public EditSMTPProfileCommand(XmlElement elem)
            : base(elem) {
            XmlNodeList list = elem.SelectNodes("SMTPProfile");

            this.oldSettings = new SmtpProfile((XmlElement)list[0]);
            this.newSettings = new SmtpProfile((XmlElement)list[1]);
        }

        public override XmlElement Export(XmlDocument doc) {
            XmlElement parent = base.Export(doc);

            parent.SetAttribute("Type", "EditSMTPProfileCommand");

            XmlElement elem = this.oldSettings.Export(doc);
            parent.AppendChild(elem);

            elem = this.newSettings.Export(doc);
            parent.AppendChild(elem);

            return parent;
        }

        /// <summary>
        /// Only the global edit permission is checked; there is no narrower scope.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo) {
            return UpdateState(username, config, this.oldSettings.Name, this.newSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config) {
            return UpdateState(username, config, this.newSettings.Name, this.oldSettings);
        }

        /// <summary>
        /// oldName is the key that must exist now, and updatedSettings is the state to reach. Every
        /// check runs before any change, so a failure leaves the profiles as they were.
        /// </summary>
        private CommandResponse UpdateState(string username, Config config, string oldName,
            SmtpProfile updatedSettings) {
            if (!config.SMTPProfiles.Contains(oldName)) {
                SystemLog.Warn("# EditSMTPProfileCommand failed - " + oldName + " was not found");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // A name clash counts only when renaming, so keeping the same name never conflicts
            // with the profile itself.
            if (oldName != updatedSettings.Name && config.SMTPProfiles.Contains(updatedSettings.Name)) {
                SystemLog.Warn("# EditSMTPProfileCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            SmtpProfile oldInput = config.SMTPProfiles[oldName];

            string logStr = username + " edited smtp profile " + oldName;
            if (oldName != updatedSettings.Name) {
                // The profile is removed under its old key, the new settings are copied into the
                // existing object, and it is added back, so the same object survives the rename.
                config.SMTPProfiles.Remove(oldName);
                oldInput.CopySettings(updatedSettings);
                config.AddSMTPProfile(oldInput);
                logStr += " and renamed to " + updatedSettings.Name;
            }
            else {
                oldInput.CopySettings(updatedSettings);
            }

            SysAuditLog(logStr);

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
