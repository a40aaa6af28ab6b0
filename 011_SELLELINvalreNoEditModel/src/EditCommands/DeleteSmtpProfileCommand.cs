/*
 * Deletes an SMTP profile from the configuration's profile collection and keeps the removed object
 * for undo. The lock key is the profile name under a leading backslash. Only the name is written
 * to and read from XML, under the SMTPProfileName attribute. DoIt checks that the name exists,
 * saves the profile, removes it and writes an audit line. UndoIt passes the saved profile back
 * through AddSMTPProfile.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteSmtpProfileCommand : EditCommand
    {
        private readonly string _smtpProfileName;
        protected SmtpProfile DeletedSmtpProfile;

        public string SmtpProfileName { get { return _smtpProfileName; } }

        /// <summary>
        /// Only the profile's name is kept from the object passed in; DoIt fetches the live object
        /// from config by that name.
        /// </summary>
        public DeleteSmtpProfileCommand(Config config, SmtpProfile smtpProfile)
            : base(config.ConfigVersion)
        {
            _smtpProfileName = smtpProfile.Name;

            locks.Add(new Lock(LockType.SMTPProfile, @"\" + _smtpProfileName));
        }

        public DeleteSmtpProfileCommand(XmlElement elem)
            : base(elem)
        {
            _smtpProfileName = elem.GetAttribute("SMTPProfileName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteSMTPProfileCommand");
            elem.SetAttribute("SMTPProfileName", _smtpProfileName);                        
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Only the global edit permission is accepted, since profiles sit directly on the
            // configuration and not under a project.
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            if (!config.SMTPProfiles.Contains(_smtpProfileName))
            {
                SystemLog.Warn("# DeleteSMTPProfileCommand failed - " + _smtpProfileName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            DeletedSmtpProfile = config.SMTPProfiles[_smtpProfileName];
            config.SMTPProfiles.Remove(_smtpProfileName);
            SysAuditLog(username + " deleted smtp profile \\" + _smtpProfileName);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {            
            config.AddSMTPProfile(DeletedSmtpProfile);
            SysAuditLog(username + " undeleted smtp profile \\" + _smtpProfileName);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
