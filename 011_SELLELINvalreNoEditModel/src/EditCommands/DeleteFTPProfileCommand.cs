/*
 * Deletes a named FTP profile from the config's FTPProfiles as an undoable command that can be
 * written to and read from XML. The live constructor takes the name from the profile object and
 * locks it. DoIt checks that the name is present, keeps the profile object, removes it and writes
 * an audit entry. UndoIt re-adds the kept object through AddFTPProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteFTPProfileCommand : EditCommand
    {
        private string ftpProfileName;

        /// <summary>
        /// Filled by DoIt and not serialised; UndoIt passes it to AddFTPProfile as it is.
        /// </summary>
        protected FtpProfile deletedFTPProfile;

        public string FTPProfileName
        {
            get { return ftpProfileName; }
        }

        public DeleteFTPProfileCommand(Config config, FtpProfile ftpProfile) : base(config.ConfigVersion)
        {
            ftpProfileName = ftpProfile.Name;
            // The lock path is the name after a single backslash, so profile "F" gives "\F".
            locks.Add(new Lock(LockType.FTPProfile, "\\" + ftpProfileName));
        }

        public DeleteFTPProfileCommand(XmlElement elem) : base(elem)
        {
            this.ftpProfileName = elem.GetAttribute("FTPProfileName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteFTPProfileCommand");
            root.SetAttribute("FTPProfileName", ftpProfileName);

            return root;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Only the global EDIT permission applies; there is no scoped fallback.
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // A missing name returns ObjectNotFound before any change, which leaves
            // deletedFTPProfile untouched.
            if (!config.FTPProfiles.Contains(ftpProfileName))
            {
                SystemLog.Warn("# DeleteFTPProfileCommand failed - " + ftpProfileName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            deletedFTPProfile = config.FTPProfiles[ftpProfileName];

            config.FTPProfiles.Remove(ftpProfileName);
            SysAuditLog(username + " deleted ftp profile \\" + ftpProfileName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // Re-adds the object kept by DoIt without checking anything first, so it assumes DoIt
            // succeeded on this same instance.
            config.AddFTPProfile(deletedFTPProfile);
            SysAuditLog(username + " undeleted ftp profile \\" + ftpProfileName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
