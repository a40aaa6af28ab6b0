/*
 * Edits an SMTP profile, possibly renaming it, and can undo the change. It keeps the profile's old
 * and new settings. For the REST call it posts JSON built from the new values to a URL keyed by
 * the old name. For local execution, DoIt and UndoIt both run UpdateState with the roles of old
 * and new swapped. The constructor locks the old name and, on a rename, the new name too. Export
 * writes the old profile and then the new one, and the XML constructor reads them back in that
 * order.
 */
using System;
using System.Collections.Generic;


using SELLELIN.Tools;

using SELLELIN.valreNo.CommBase.Commands;

namespace SELLELIN.valreNo.CommBase
{
    public class EditSMTPProfileCommand : EditChildCommand
    {

        /// <summary>
        /// Both snapshots are needed because undo reapplies oldSettings under the name taken from
        /// newSettings.
        /// </summary>
        private SMTPProfile oldSettings;
        private SMTPProfile newSettings;

        public SMTPProfile OldSettings { get { return oldSettings; } }
        public SMTPProfile NewSettings { get { return newSettings; } }

        public override string URL    // HTTP calling params
        {
            // Keyed by the old name because that is the name the profile still has before the
            // edit; renaming "Ops" to "Alerts" posts to /runtime/core/smtp-profile/Ops.
            get { return "/runtime/core/smtp-profile/" + oldSettings.Name; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.Post; }
        }

        public override string HTTPPostData    // HTTP request data
        {
            get
            {
                // Build the JSON request data.

                string strReq = "{\"profileName\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.Name) + 
                                "\",\"host\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.SMTPHost) + 
                                "\",\"port\":" + newSettings.SMTPPort +
                                ",\"userName\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.SMTPUsername) +
                                "\",\"fromAddress\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.SMTPFromAddr) +
                                "\",\"toAddresses\":" + 
                                    StringUtility.FormatJSONArrayFromString(newSettings.SMTPToAddr, ';');
                                   
                // The password is sent only when it differs from the old one, so an unchanged
                // password is left out of the request.
                if (oldSettings.SMTPPassword != newSettings.SMTPPassword)
                    strReq += ",\"password\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.SMTPPassword) + "\"";

                // The ccAddresses key is omitted completely when there are no CC addresses.
                if (!string.IsNullOrEmpty(newSettings.SMTPCCAddr))
                    strReq += ",\"ccAddresses\":" + StringUtility.FormatJSONArrayFromString(newSettings.SMTPCCAddr, ';');

                strReq += "}";

                return strReq;
            }
        }

        // Edit constructor
        public EditSMTPProfileCommand(ConfigBase cfg, SMTPProfile oldSettings, SMTPProfile newSettings)
            : base(cfg.ConfigVersion, "\\")
        {
            // The constructor passes the config version and a backslash parent path to the base
            // class.
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            // Lock paths are the profile name prefixed with a backslash, such as "\Ops". On a
            // rename, the second lock on "\Alerts" also covers the target name.
            locks.Add(new Lock(LockType.SMTPPROFILE, '\\' + oldSettings.Name));

            if (newSettings.Name != oldSettings.Name)
            {
                locks.Add(new Lock(LockType.SMTPPROFILE, '\\' + newSettings.Name));
            }
        }

        public EditSMTPProfileCommand(IXmlElement elem)
            : base(elem)
        {

            IXmlNodeList profileNodeList = elem.SelectNodes("SMTPProfile");
            // Depends on the order used by Export: the first SMTPProfile child holds the old
            // settings and the second holds the new ones.
            oldSettings = new SMTPProfile((IXmlElement)profileNodeList[0]);
            newSettings = new SMTPProfile((IXmlElement)profileNodeList[1]);

        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "EditSMTPProfileCommand");

            IXmlElement profileNode = oldSettings.Export(doc);
            elem.AppendChild(profileNode);
            profileNode = newSettings.Export(doc);
            elem.AppendChild(profileNode);

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // Forward direction: find the profile under its old name and apply the new settings.
            return UpdateState(username, cfg, oldSettings.Name, newSettings);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // Reverse direction: the profile now sits under the new name and gets the old settings
            // back, which also undoes a rename.
            return UpdateState(username, cfg, newSettings.Name, oldSettings);
        }

        private CommandResponse UpdateState(string username, ConfigBase cfg, string oldName, SMTPProfile updatedSettings)
        {
            // Perform the SMTP Profile edit.
            if (!cfg.SMTPProfiles.Contains(oldName))
            {
                systemLog.Warn("# EditSMTPProfileCommand failed - " + oldName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            // The clash check runs only on a rename, so editing a profile without changing its
            // name never reports ObjectAlreadyExists.
            if (oldName != updatedSettings.Name &&
                cfg.SMTPProfiles.Contains(updatedSettings.Name))
            {
                systemLog.Warn("# EditSMTPProfileCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // The stored profile object is changed in place rather than replaced.
            SMTPProfile smtpProfile = cfg.SMTPProfiles[oldName];
            string auditMsg = username + " edited smtp profile " + oldName;

            if (oldName != updatedSettings.Name)
            {
                // The profile is removed under its old key, takes the new settings including the
                // new name, and is then added back so the collection stores it under the new name.
                cfg.SMTPProfiles.Remove(oldName);
                smtpProfile.CopySettings(updatedSettings);
                cfg.AddSMTPProfile(smtpProfile);
                auditMsg += " and renamed to " + updatedSettings.Name;
            }
            else
            {
                smtpProfile.CopySettings(updatedSettings);
            }

            // Log the successful command.
            AuditLog(auditMsg);
            // Only successful edits reach the audit log, because every failure returns earlier.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
