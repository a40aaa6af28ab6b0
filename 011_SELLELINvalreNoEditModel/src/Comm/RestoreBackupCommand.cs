/*
 * Describes restoring the server from a backup file, along with credentials and two flags: whether
 * to keep the current license and whether to start a grace period. RestartNow defaults to true and
 * is written to XML only when false, so an element without it reads back as true. Only users
 * holding ADMIN pass CheckPermissions. GetAuditMessage supplies the line recorded for the audit.
 */
using System;
using System.Xml;

using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class RestoreBackupCommand : SettingsCommand
    {
        public readonly string Filename;
        public readonly string Username;
        public readonly string Password;
        public readonly bool StartGracePeriod;
        public bool PreserveLicense;
        /// <summary>If true, restart the server as soon as this command is successfully executed.</summary>
        public readonly bool RestartNow = true;

        /// <summary>
        /// 1.5 minutes is 90 seconds; both durations are static and shared by every instance.
        /// </summary>
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(1.5);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5.0);

        public RestoreBackupCommand(string filename, string username, string password, bool preserveLicense, bool startGracePeriod) 
        { 
            Filename = filename;
            Username = username;
            Password = password;
            PreserveLicense = preserveLicense;
            StartGracePeriod = startGracePeriod;
        }

        public RestoreBackupCommand(XmlElement elem) : base(elem) 
        {
            Filename = elem.GetAttribute("Filename");
            Username = elem.GetAttribute("Username");
            Password = elem.GetAttribute("Password");
            // bool.Parse accepts "True" or "False" in any case and throws FormatException on a
            // missing attribute, so both flags are required in the XML.
            StartGracePeriod = bool.Parse(elem.GetAttribute("StartGracePeriod"));
            PreserveLicense = bool.Parse(elem.GetAttribute("PreserveLicense"));
            var sAttr = elem.GetAttribute("RestartNow");
            // An absent or empty attribute leaves the initializer's true in place; a readonly
            // field may still be assigned here because this is a constructor.
            if (!string.IsNullOrEmpty(sAttr))
            {
                RestartNow = bool.Parse(sAttr);
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "RestoreBackupCommand");
            elem.SetAttribute("Filename", Filename);
            elem.SetAttribute("Password", Password);
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("StartGracePeriod", StartGracePeriod.ToString());
            elem.SetAttribute("PreserveLicense", PreserveLicense.ToString());
            // A true value writes nothing and a false one writes "False", which the XML
            // constructor reads back with bool.Parse.
            if (!RestartNow)
            {
                elem.SetAttribute("RestartNow", RestartNow.ToString());
            }
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        public override string GetAuditMessage(string username)
        {
            // For a caller "admin" this gives "admin restored from backup".
            return username + " restored from backup";
        }
    }
}
