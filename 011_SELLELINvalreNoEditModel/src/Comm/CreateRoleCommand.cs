/*
 * Describes a new role by internal name and display name, both kept as XML attributes; only users
 * with the ADMIN permission pass its check.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class CreateRoleCommand : Command {
		public string Name;
		public string DisplayName;

		public CreateRoleCommand(string name, string displayName) {
			Name = name;
			DisplayName = displayName;
		}

		public CreateRoleCommand(XmlElement elem) : base(elem) {
			// Absent attributes read back as empty strings rather than null.
			Name = elem.GetAttribute("Name");
			DisplayName = elem.GetAttribute("DisplayName");
		}
		
		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CreateRoleCommand");
			elem.SetAttribute("Name", Name);
			elem.SetAttribute("DisplayName", DisplayName);
			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
			return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
