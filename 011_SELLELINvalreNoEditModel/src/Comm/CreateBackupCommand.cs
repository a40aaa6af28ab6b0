/*
 * Names a backup file and travels as XML with a Filename attribute; only users holding the ADMIN
 * permission pass its check.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class CreateBackupCommand : Command {
		public string Filename;

		public CreateBackupCommand(string filename) {
			Filename = filename;
		}

		public CreateBackupCommand(XmlElement elem) : base(elem) {
			// A missing Filename attribute reads back as an empty string.
			Filename = elem.GetAttribute("Filename");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CreateBackupCommand");
			elem.SetAttribute("Filename", Filename);
            return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
			return provider.CheckPermission(username, Permission.ADMIN.Name);
        }
    }
}
