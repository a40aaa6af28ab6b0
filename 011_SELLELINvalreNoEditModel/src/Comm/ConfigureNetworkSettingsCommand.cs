/*
 * Carries new network settings plus a username and password, written as attributes and a
 * NetworkSettings child element. Users with either the ADMIN or the ITADMIN permission may run it.
 * It asks for all clients to be notified and supplies a line for the audit log.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class ConfigureNetworkSettingsCommand : SettingsCommand {
		public NetworkSettings Settings;
		public string Username;
		public string Password;

		public override bool NotifyAllClients {
			get {
				return true;
			}
		}

		public ConfigureNetworkSettingsCommand(NetworkSettings settings, string username, string password) {
			Settings = settings;
			Username = username;
			Password = password;
		}

		/// <summary>
		/// Settings are rebuilt from the first NetworkSettings child. Username and Password read
		/// back as empty strings when their attributes are absent.
		/// </summary>
		public ConfigureNetworkSettingsCommand(XmlElement elem) : base(elem) {
			Username = elem.GetAttribute("Username");
			Password = elem.GetAttribute("Password");
			XmlElement settingsElem = (XmlElement)elem.SelectSingleNode("NetworkSettings");
			Settings = new NetworkSettings(settingsElem);
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "ConfigureNetworkSettingsCommand");
			elem.SetAttribute("Username", Username);
			elem.SetAttribute("Password", Password);
			elem.AppendChild(Settings.Export(doc));
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
			// Either permission alone is enough; ITADMIN is looked up only when ADMIN is refused.
			return provider.CheckPermission(username, Permission.ADMIN.Name) ||
					provider.CheckPermission(username, Permission.ITADMIN.Name);
		}

		public override string GetAuditMessage(string username) {
			return username + " configured network settings";
		}
	}
}
