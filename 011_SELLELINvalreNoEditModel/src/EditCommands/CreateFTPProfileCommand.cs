/*
 * Adds an FTP profile to the config-wide profile collection and removes it on undo. The profile is
 * locked at "\" plus its name, for example "\F". Only the global EDIT permission is accepted. DoIt
 * rejects a name that is already present. UndoIt removes by name without checking that the profile
 * exists and always reports Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateFTPProfileCommand : EditCommand
    {
        private FtpProfile ftpProfile;

        public FtpProfile FTPProfile { get { return this.ftpProfile; } }

        /// <summary>
        /// The config is used only to read its ConfigVersion.
        /// </summary>
        public CreateFTPProfileCommand(Config config, FtpProfile ftpProfile)
            : base(config.ConfigVersion)
        {
            this.ftpProfile = ftpProfile;
            locks.Add(new Lock(LockType.FTPProfile, "\\" + ftpProfile.Name));
        }

        /// <summary>
        /// The profile is built directly from the "FTPProfile" child element, without a factory. No
        /// lock is added here.
        /// </summary>
        public CreateFTPProfileCommand(XmlElement elem)
            : base(elem)
        {
            XmlElement cmdElem = (XmlElement)elem.SelectSingleNode("FTPProfile");
            this.ftpProfile = new FtpProfile(cmdElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateFTPProfileCommand");

            elem.AppendChild(this.ftpProfile.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, Boolean redo)
        {
            if (config.FTPProfiles.Contains(this.ftpProfile.Name))
            {
                SystemLog.Warn("# CreateFTPProfileCommand failed - " + this.ftpProfile.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // The command's own profile object is added, not a clone.
            config.AddFTPProfile(this.ftpProfile);
            SysAuditLog(username + " created ftp profile " + "\\" + this.ftpProfile.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // The result of Remove is not checked.
            config.FTPProfiles.Remove(this.ftpProfile.Name);
            SysAuditLog(username + " undid creation of ftp profile " + "\\" + this.ftpProfile.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
