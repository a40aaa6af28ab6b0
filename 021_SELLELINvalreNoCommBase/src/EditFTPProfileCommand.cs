/*
 * An undoable edit of one FTP profile in the config, including a rename. It can be built from two
 * settings objects or read back from XML, and exports the old profile before the new one. It also
 * supplies a URL, an HTTP method code and a JSON body built from the new settings. Do and undo
 * share UpdateState with old and new swapped. Existence and clash checks run before any change,
 * and a rename keeps the same profile object, moved under its new name.
 */
using System;
using System.Collections.Generic;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    public class EditFTPProfileCommand : EditChildCommand
    {
        private FTPProfile oldSettings;
        private FTPProfile newSettings;
        public FTPProfile OldSettings
        {
            get { return oldSettings; }
        }
        public FTPProfile NewSettings
        {
            get { return newSettings; }
        }
        /// <summary>
        /// The path uses the old name, so a rename addresses the profile under the name it had
        /// before the edit.
        /// </summary>
        public override string URL
        { 
            get 
            { 
                return "/runtime/core/ftp-profile/" + oldSettings.Name; 
            } 
        }
        /// <summary>
        /// Returns the fixed code 1 for every instance.
        /// </summary>
        public override int HTTPMethod
        {
          get { return 1; } 
        }
        public override string HTTPPostData
        { 
            get 
            {
                // The JSON is built by plain concatenation, with the string values escaped.
                string json =
                    "{\"profileName\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.Name) + "\"," +
                     "\"host\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.Host) + "\"," +
                     "\"port\":" + newSettings.Port + "," +
                     "\"userName\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.User) + "\"," +
                     "\"ftpFolder\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.Folder) + '\"';
                // The password is sent only when it changed. With equal passwords the body looks
                // like {"profileName":"P2","host":"h","port":21,"userName":"u","ftpFolder":"/f"};
                // port is written unquoted.
                if (oldSettings.Password != newSettings.Password)
                    json += ",\"password\":\"" + CreateFTPProfileCommand.JsonEscape(newSettings.Password) + '\"';
                json += '}';
                return json;
            } 
        }
        /// <summary>
        /// Passes "\" as the parent path and locks "\" plus the profile name, for example
        /// "\Backup"; a rename also locks the new name.
        /// </summary>
        public EditFTPProfileCommand(ConfigBase cfg, FTPProfile oldSettings, FTPProfile newSettings)
            :base(cfg.ConfigVersion, "\\")
        {
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            locks.Add(new Lock(LockType.FTPPROFILE, '\\' + oldSettings.Name));
            if (newSettings.Name != oldSettings.Name)
                locks.Add(new Lock(LockType.FTPPROFILE, '\\' + newSettings.Name));
        }

        /// <summary>
        /// Reads two FTPProfile children: the first is the old settings, the second the new,
        /// matching Export's order.
        /// </summary>
        public EditFTPProfileCommand(IXmlElement elem)
            : base(elem)
        {
            IXmlNodeList nodes = elem.SelectNodes("FTPProfile");
            this.oldSettings = new FTPProfile((IXmlElement)nodes[0]);
            this.newSettings = new FTPProfile((IXmlElement)nodes[1]);
        }

        override public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            elem.SetAttribute("Type", "EditFTPProfileCommand");

            IXmlElement oldElem = oldSettings.Export(doc);
            elem.AppendChild(oldElem);

            IXmlElement newElem = newSettings.Export(doc);
            elem.AppendChild(newElem);

            return elem;
        }

        override public bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            return UpdateState(username, cfg, 
                oldSettings.Name, newSettings);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            return UpdateState(username, cfg, newSettings.Name, oldSettings);
        }

        /// <summary>
        /// Fails with ObjectNotFound if oldName is absent, or ObjectAlreadyExists if a rename
        /// targets a name already in use. Keeping the same name never clashes.
        /// </summary>
        private CommandResponse UpdateState(string username, ConfigBase cfg, string oldName, FTPProfile updatedSettings)
        {
            if (!cfg.FTPProfiles.Contains(oldName))
            {
                Command.systemLog.Warn("# EditFTPProfileCommand failed - " + oldName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            if (oldName != updatedSettings.Name && cfg.FTPProfiles.Contains(updatedSettings.Name))
            {
                Command.systemLog.Warn("# EditFTPProfileCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }
            FTPProfile existingProfile = cfg.FTPProfiles[oldName];
            string msg = username + " edited ftp profile " + oldName;
            // On a rename the profile is removed under its old name, given the new settings, and
            // re-added through AddFTPProfile, so it is stored under the new name.
            if (oldName != updatedSettings.Name)
            {
                cfg.FTPProfiles.Remove(oldName);
                existingProfile.CopySettings(updatedSettings);
                cfg.AddFTPProfile(existingProfile);
                msg = msg + " and renamed to " + updatedSettings.Name;
            }
            else
            {
                existingProfile.CopySettings(updatedSettings);
            }
            AuditLog(msg);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
