/*
 * Adds an SMTP profile to the configuration. The command is built either from a profile and the
 * current config, which records a lock on the profile name, or from XML written by Export.
 * HTTPPutData turns the profile into the JSON body sent to the server. DoIt refuses a name that
 * already exists and otherwise adds the profile; UndoIt removes it by name. Both write an audit
 * line.
 */
using System.Collections.Generic;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    public class CreateSMTPProfileCommand : EditCommand
    {
        private SMTPProfile smtpProfile;

        public SMTPProfile SMTPProfile
        {
            get
            {
                return smtpProfile;
            }
        }

        public override string URL
        {
            get { return "/runtime/core/smtp-profile"; }
        }

        public override int HTTPMethod
        {
            get { return 3; }
        }

        public override string HTTPPutData
        {
            get
            {
                // The JSON is built by hand. Each string value passes through EscapeJSON, the port
                // goes in unquoted as a number, and toAddresses is formed from the
                // semicolon-separated SMTPToAddr list.
                string putData = "{\"profileName\":\"" + EscapeJSON(smtpProfile.Name) + "\",\"host\":\""
                                    + EscapeJSON(smtpProfile.SMTPHost) + "\",\"port\":" + smtpProfile.SMTPPort + ",\"userName\":\""
                                    + EscapeJSON(smtpProfile.SMTPUsername) + "\",\"password\":\"" + EscapeJSON(smtpProfile.SMTPPassword) + "\",\"fromAddress\":\""
                                    + EscapeJSON(smtpProfile.SMTPFromAddr) + "\",\"toAddresses\":" + StringUtility.FormatJSONArrayFromString(smtpProfile.SMTPToAddr, ';');

                // When there is no CC list, the ccAddresses key is left out of the body entirely.
                if(!string.IsNullOrEmpty(smtpProfile.SMTPCCAddr))
                    putData += ",\"ccAddresses\":" + StringUtility.FormatJSONArrayFromString(smtpProfile.SMTPCCAddr, ';');

                putData += "}";

                return putData;
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added for a quote is
        /// not doubled again: a"b\ becomes a\"b\\. A null result is written as nothing by string
        /// concatenation, so the JSON gets an empty string.
        /// </summary>
        private static string EscapeJSON(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        public CreateSMTPProfileCommand(ConfigBase cfg, SMTPProfile smtpProfile)
            : base(cfg.ConfigVersion)
        {
            this.smtpProfile = smtpProfile;
            // The lock name is the profile name with a leading backslash, the same form the audit
            // lines use.
            locks.Add(new Lock(LockType.SMTPPROFILE, "\\" + smtpProfile.Name));
        }

        public CreateSMTPProfileCommand(IXmlElement elem)
            : base(elem)
        {
            // Expects a child SMTPProfile element like the one Export appends.
            IXmlElement smtpProfileElem = (IXmlElement)elem.SelectSingleNode("SMTPProfile");
            smtpProfile = new SMTPProfile(smtpProfileElem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateSMTPProfileCommand");
            elem.AppendChild(smtpProfile.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // A duplicate name leaves cfg unchanged and returns ObjectAlreadyExists rather than
            // Success.
            if (cfg.SMTPProfiles.Contains(smtpProfile.Name))
            {
                systemLog.Warn("# CreateSMTPProfileCommand failed - " + smtpProfile.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            cfg.AddSMTPProfile(smtpProfile);
            AuditLog(username + " created smtp profile \\" + smtpProfile.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // Removes by name only, so it undoes a DoIt that returned Success.
            cfg.SMTPProfiles.Remove(smtpProfile.Name);
            AuditLog(username + " undid creation of smtp profile \\" + smtpProfile.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
