/*
 * A command that carries new network settings plus a username and password and posts them as XML
 * to the appliance network endpoint. It round-trips through XML with the credentials as attributes
 * and the settings as a NetworkSettings child element. It is announced to all clients, reports a
 * restart requirement of 3 whatever the config is, and can be run by ADMIN or ITADMIN.
 */
using SELLELIN.valreNo.CommBase.Commands;

namespace SELLELIN.valreNo.CommBase
{
    public class ConfigureNetworkSettingsCommand : SettingsCommand
    {
        public NetworkSettings Settings;
        public string Username;
        public string Password;

        public override string URL
        {
            get { return "/runtime/appliance/configurenetworksettings"; }
        }

        public override int HTTPMethod
        {
            get { return (int)HTTPCommandMethod.PostXml; }
        }

        public override bool NotifyAllClients { get { return true; } }

        public override int WillRequireRestart(ConfigBase config)
        {
            // The config argument is ignored, so the value is fixed.
            return 3;
        }

        /// <summary>
        /// This constructor uses the base default constructor, whereas the XML constructor passes
        /// the element to the base.
        /// </summary>
        public ConfigureNetworkSettingsCommand(NetworkSettings settings, string username, string password)
        {
            this.Settings = settings;
            this.Username = username;
            this.Password = password;
        }

        public ConfigureNetworkSettingsCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
            Username = elem.GetAttribute("Username");
            Password = elem.GetAttribute("Password");

            // Reads the same NetworkSettings child element that Export appends.
            SELLELIN.Tools.IXmlElement settingsNode = (SELLELIN.Tools.IXmlElement)elem.SelectSingleNode("NetworkSettings");
            Settings = new NetworkSettings(settingsNode);
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ConfigureNetworkSettingsCommand");
            elem.SetAttribute("Username", Username);
            elem.SetAttribute("Password", Password);

            elem.AppendChild(Settings.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Either permission is enough, and ITADMIN is checked only when ADMIN is missing.
            return provider.CheckPermission(username, Security.Permission.ADMIN.Name) ||
                   provider.CheckPermission(username, Security.Permission.ITADMIN.Name);
        }

        public override string GetAuditMessage(string username)
        {
            // The message names only the acting user, not the settings themselves.
            return username + " configured network settings";
        }
    }
}
