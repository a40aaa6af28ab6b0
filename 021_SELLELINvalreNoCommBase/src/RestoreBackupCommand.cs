/*
 * Builds the settings command that asks the appliance to restore itself from a backup file that
 * has already been uploaded, sent as an XML POST to a fixed runtime path. A client creates it from
 * arguments, and the receiving side rebuilds it from its XML element. Export writes the same
 * attributes that the reading constructor parses, so the two must stay in step. Only users holding
 * the ADMIN permission pass the check, and every run reports an appliance restart whatever the
 * configuration holds.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Restores the appliance from an uploaded backup file; the appliance restarts afterwards.
    /// ConfigRestore marks a configuration-only restore.
    /// </summary>
    public class RestoreBackupCommand : SettingsCommand
    {
        public readonly string Filename;
        public readonly string Username;
        public readonly string Password;
        public readonly bool StartGracePeriod;
        public bool PreserveLicense;
        public readonly bool ConfigRestore;

        /// <summary>
        /// Fixed spans shared by every instance: 1.5 minutes is 90 seconds, and the reconnect span
        /// is 5 minutes.
        /// </summary>
        public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(1.5);
        public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5.0);

        public override string URL
        {
            get { return "/runtime/appliance/restorebackup"; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.PostXml; }
        }

        public RestoreBackupCommand(string filename, string username, string password, bool preserveLicense, bool startGracePeriod, bool configRestore)
        {
            Filename = filename;
            Username = username;
            Password = password;
            PreserveLicense = preserveLicense;
            StartGracePeriod = startGracePeriod;
            ConfigRestore = configRestore;
        }

        /// <summary>
        /// The base constructor reads the common attributes first. An absent or non-boolean flag
        /// attribute makes bool.Parse throw, so the element must carry all three flags.
        /// </summary>
        public RestoreBackupCommand(IXmlElement elem) : base(elem)
        {
            Filename = elem.GetAttribute("Filename");
            Username = elem.GetAttribute("Username");
            Password = elem.GetAttribute("Password");
            StartGracePeriod = bool.Parse(elem.GetAttribute("StartGracePeriod"));
            PreserveLicense = bool.Parse(elem.GetAttribute("PreserveLicense"));
            ConfigRestore = bool.Parse(elem.GetAttribute("ConfigRestore"));
        }

        public override int WillRequireRestart(ConfigBase config)
        {
            return (int)RestartType.RestartAppliance;
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            // The factories choose the class to rebuild by this Type value. bool.ToString writes
            // "True" or "False", which bool.Parse reads back.
            elem.SetAttribute("Type", "RestoreBackupCommand");
            elem.SetAttribute("Filename", Filename);
            elem.SetAttribute("Password", Password);
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("StartGracePeriod", StartGracePeriod.ToString());
            elem.SetAttribute("PreserveLicense", PreserveLicense.ToString());
            elem.SetAttribute("ConfigRestore", ConfigRestore.ToString());
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Only the user's ADMIN permission decides; the configuration is not consulted.
            return provider.CheckPermission(username, Permission.ADMIN.Name);
        }

        public override string GetAuditMessage(string username)
        {
            return username + " restored from backup";
        }
    }
}
