using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    #region DeleteFTPProfileCommand
    /// <summary>
    /// Undoable deletion of an FTP profile by name, with a lock on that profile's path.
    /// </summary>
    public class DeleteFTPProfileCommand : EditCommand
    {
        private string ftpProfileName;
        protected FTPProfile deletedFTPProfile;

        /// <summary>
        /// Encapsulates the deletion of an ftp profile
        /// </summary>
        /// <param name="cfg">The ConfigBase containing the config entities.</param>
        /// <param name="ftpProfile">The FTP profile to be deleted.</param>
        public DeleteFTPProfileCommand(ConfigBase cfg, FTPProfile ftpProfile) : base(cfg.ConfigVersion)
        {
            ftpProfileName = ftpProfile.Name;
            // The lock path is the profile name prefixed with a backslash, as in the audit
            // messages.
            locks.Add(new Lock(LockType.FTPPROFILE, @"\" + ftpProfileName));
        }

        /// <summary>
        /// Locks are not rebuilt from XML; only the profile name is read back.
        /// </summary>
        public DeleteFTPProfileCommand(IXmlElement elem)
            : base(elem)
        {
            ftpProfileName = elem.GetAttribute("FTPProfileName");
        }

        public string FTPProfileName { get { return ftpProfileName; } }

        public override string URL { get { return "/runtime/core/ftp-profile/" + ftpProfileName; } }

        public override int HTTPMethod { get { return 4; } }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteFTPProfileCommand");
            elem.SetAttribute("FTPProfileName", ftpProfileName);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        /// <summary>
        /// Called from Execute to actually do the work
        /// </summary>
        /// <param name="username">The username of the user requesting the command.</param>
        /// <param name="cfg">The current configuration.</param>
        /// <param name="redo">A flag indicating wether this function is called during a redo.</param>
        /// <returns>A CommandResponse indicating the result of executing this command.</returns>
        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // A missing profile returns ObjectNotFound without changing the configuration.
            if (!cfg.FTPProfiles.Contains(ftpProfileName))
            {
                systemLog.Warn("# DeleteFTPProfileCommand failed - " + ftpProfileName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // The removed object is kept so UndoIt can put the same instance back.
            deletedFTPProfile = cfg.FTPProfiles[ftpProfileName];
            cfg.FTPProfiles.Remove(ftpProfileName);

            AuditLog(username + " deleted ftp profile \\" + ftpProfileName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Called from Undo to actually do the work
        /// </summary>
        /// <param name="username">The username of the user requesting the command.</param>
        /// <param name="cfg">The current configuration.</param>
        /// <returns>A CommandResponse indicating the result of executing this command.</returns>
        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // Relies on DoIt having succeeded first; otherwise deletedFTPProfile is still null.
            cfg.AddFTPProfile(deletedFTPProfile);

            AuditLog(username + " undeleted ftp profile \\" + ftpProfileName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
    #endregion

}
