/*
 * Names a role to delete, carried as a Name attribute; only users with the ADMIN permission pass
 * its check.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class DeleteRoleCommand : Command {
		public string Name;

		public DeleteRoleCommand(string name) {
			Name = name;
		}

		public DeleteRoleCommand(XmlElement elem) : base(elem) {
			// A missing Name attribute reads back as an empty string.
			Name = elem.GetAttribute("Name");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DeleteRoleCommand");
			elem.SetAttribute("Name", Name);
			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
			return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
