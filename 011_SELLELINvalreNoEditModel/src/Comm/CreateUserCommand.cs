/*
 * Describes a new user account by username and password, written and read as XML attributes. Only
 * ADMIN users pass its permission check, and it asks for all clients to be notified.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class CreateUserCommand : Command {
		public string Username;
		public string Password;

		public override bool NotifyAllClients {
			get {
				return true;
			}
		}

		public CreateUserCommand(string username, string password) {
			Username = username;
			Password = password;
		}

		public CreateUserCommand(XmlElement elem) : base(elem) {
			// Missing attributes come back as empty strings.
			Username = elem.GetAttribute("Username");
			Password = elem.GetAttribute("Password");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CreateUserCommand");
			elem.SetAttribute("Username", Username);
			elem.SetAttribute("Password", Password);
			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
			return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
	}
    
}
