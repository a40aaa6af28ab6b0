/*
 * Names a user account to delete, carried as a Username attribute. Only ADMIN users pass its
 * check, and it asks for all clients to be notified.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.EvriRoUtils;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class DeleteUserCommand : Command {
		public string Username;

		public override bool NotifyAllClients {
			get {
				return true;
			}
		}

		public DeleteUserCommand(string username) {
			Username = username;
		}

		public DeleteUserCommand(XmlElement elem) : base(elem) {
			// A missing attribute reads back as an empty string.
			Username = elem.GetAttribute("Username");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DeleteUserCommand");
			elem.SetAttribute("Username", Username);
			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
			return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
	}
    
}
