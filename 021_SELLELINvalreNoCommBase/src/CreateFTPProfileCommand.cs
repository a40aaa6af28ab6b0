/*
 * Represents creating one FTP profile as an undoable edit command. It can be built from a config
 * and a profile, which also takes a lock on the profile's name, or rebuilt from XML, which takes
 * no lock. It can be exported back to XML and sent over HTTP with a JSON body assembled by hand.
 * DoIt adds the profile to a ConfigBase unless the name is already used, and UndoIt removes it by
 * the same name. Only users holding the EDIT permission pass the permission check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;


namespace SELLELIN.valreNo.CommBase
{
    public class CreateFTPProfileCommand : EditCommand
    {
        private FTPProfile ftpProfile;
        public FTPProfile FTPProfile { get { return ftpProfile; } }
        public override string URL { get { return "/runtime/core/ftp-profile"; } }
        public override int HTTPMethod { get { return 3; } }

        /// <summary>
        /// The JSON is built by concatenation. Each string field goes through JsonEscape, while
        /// Port is written bare as a number. A null field concatenates as an empty string, so a
        /// null Folder yields "ftpFolder":"".
        /// </summary>
        public override string HTTPPutData
        {
            get
            {
                return "{\"profileName\":\"" + JsonEscape(ftpProfile.Name) +
                    "\",\"host\":\"" + JsonEscape(ftpProfile.Host) +
                    "\",\"port\":" + ftpProfile.Port +
                    ",\"userName\":\"" + JsonEscape(ftpProfile.User) +
                    "\",\"password\":\"" + JsonEscape(ftpProfile.Password) +
                    "\",\"ftpFolder\":\"" + JsonEscape(ftpProfile.Folder) +
                "\"}";

            }
        }

        /// <summary>
        /// Serializes the value as a JSON string literal and then strips the surrounding quotes,
        /// leaving only the escaped content. For example, the input a"b serializes to "a\"b", and
        /// the result is a\"b. Null returns null without calling the serializer.
        /// </summary>
        internal static string JsonEscape(string value)
        {
            if (value == null)
                return null;
            string quoted = new JavaScriptSerializer().Serialize(value);
            return quoted.Substring(1, quoted.Length - 2);
        }

        public CreateFTPProfileCommand(ConfigBase cfg, FTPProfile ftpProfile) : base(cfg.ConfigVersion)
        {
            this.ftpProfile = ftpProfile;
            // The lock key is the profile name prefixed with a backslash, the same form the audit
            // log messages use.
            this.locks.Add(new Lock(LockType.FTPPROFILE, "\\" + ftpProfile.Name));
        }

        public CreateFTPProfileCommand(IXmlElement elem) : base(elem)
        {
            // Reads only the FTPProfile child element; the remaining command state is restored by
            // the base constructor.
            IXmlElement ftpElem = (IXmlElement)elem.SelectSingleNode("FTPProfile");
            this.ftpProfile = new FTPProfile(ftpElem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateFTPProfileCommand");
            elem.AppendChild(ftpProfile.Export(doc));

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        /// <summary>
        /// A name already present in cfg.FTPProfiles ends the command with ObjectAlreadyExists, and
        /// the config is left untouched. Only a new name is added and written to the audit log.
        /// </summary>
        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            if (cfg.FTPProfiles.Contains(ftpProfile.Name))
            {
                systemLog.Warn("# CreateFTPProfileCommand failed - " + ftpProfile.Name + " already exists");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }
            cfg.AddFTPProfile(ftpProfile);
            this.AuditLog(username + " created ftp profile \\" + ftpProfile.Name);
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // Removes by name, with no check that the profile is still present.
            cfg.FTPProfiles.Remove(ftpProfile.Name);
            this.AuditLog(username + " undid creation of ftp profile \\" + ftpProfile.Name);
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
