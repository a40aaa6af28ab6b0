/*
 * Removes a named SMTP profile from a Config as an edit command that can be undone, and writes
 * itself to and reads itself from XML. The constructor records only the profile's name and adds a
 * lock on it. DoIt looks the name up, keeps the removed profile object in a field and removes it
 * from the config. UndoIt adds that saved object back. The XML form carries only the name, so a
 * command rebuilt from XML holds no saved profile until DoIt runs on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;


namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteSMTPProfileCommand : EditCommand
    {
        private string smtpProfileName;
        public string SMTPProfileName { get { return this.smtpProfileName; } }

        protected SMTPProfile deletedSMTPProfile;

        public DeleteSMTPProfileCommand(Config config, SMTPProfile smtpProfile)
            : base(config.ConfigVersion)
        {
            this.smtpProfileName = smtpProfile.Name;
            // The lock key is a backslash followed by the profile name, the same "\name" form used
            // in the audit log lines.
            this.locks.Add(new Lock(LockType.SMTPProfile, @"\" + this.smtpProfileName));
        }

        /// <summary>
        /// Creates a command from the XML serialization of a DeleteSMTPProfileCommand.
        /// </summary>
        /// <param name="doc">The XML representation of a DeleteSMTPProfileCommand</param>
        public DeleteSMTPProfileCommand(XmlElement elem)
            : base(elem)
        {
            // Only the name is restored here; deletedSMTPProfile stays null until DoIt runs on
            // this instance.
            this.smtpProfileName = elem.GetAttribute("SMTPProfileName");
        }


        #region IXMLExportable overrides

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteSMTPProfileCommand");

            elem.SetAttribute("SMTPProfileName", this.smtpProfileName);
            return elem;
        }
        #endregion

        #region EditCommand overrides

        public override bool CheckPermissions(string username,
            ISecurityProvider provider, Config config)
        {
            // Deleting needs only the general EDIT permission; no permission tied to the
            // particular profile is checked.
            return provider.CheckPermission(username, Security.Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // An unknown name returns ObjectNotFound without touching the config or the audit log,
            // so deletedSMTPProfile keeps whatever it held before.
            if (!config.SMTPProfiles.Contains(this.smtpProfileName))
            {
                // Invalid SMTP Profile name
                SELLELIN.valreNo.EditModel.Comm.Command.systemLog.Warn("# DeleteSMTPProfileCommand failed - " + this.smtpProfileName + " was not found");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // delete the smtp profile
            this.deletedSMTPProfile = config.SMTPProfiles[this.smtpProfileName];
            // The profile is read out before Remove so that UndoIt can re-add this same instance.
            config.SMTPProfiles.Remove(this.smtpProfileName);

            // add to audit log
            this.AuditLog(username + " deleted smtp profile \\" + this.smtpProfileName);

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // Precondition: DoIt must have succeeded, because deletedSMTPProfile is the only
            // reference to the removed profile that this command keeps.
            config.AddSMTPProfile(this.deletedSMTPProfile);

            // add to audit log
            this.AuditLog(username + " undeleted smtp profile \\" + this.smtpProfileName);

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
        #endregion
    }
}
