/*
 * Holds two small commands serialized to XML. One names a certificate backup file and needs the
 * ADMIN permission. The other names a path for a license bundle, and its check lets any user
 * through.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
	public class CreateCertsBackupCommand : Command {
		public string Filename;

		public CreateCertsBackupCommand(string filename) {
			Filename = filename;
		}

		public CreateCertsBackupCommand(XmlElement elem) : base(elem) {
			Filename = elem.GetAttribute("Filename");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CreateCertsBackupCommand");
			elem.SetAttribute("Filename", Filename);
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
			return provider.CheckPermission(username, Permission.ADMIN.Name);
		}
	}

	public class CreateLicenseBundleCommand : Command {
		public string Path;

		public CreateLicenseBundleCommand(string path) {
			Path = path;
		}

		public CreateLicenseBundleCommand(XmlElement elem) : base(elem) {
			// A missing Path attribute reads back as an empty string.
			Path = elem.GetAttribute("Path");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CreateLicenseBundleCommand");
			elem.SetAttribute("Path", Path);
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
			// Returns true for every user, so no permission is looked up for this command.
			return true;
		}
	}
}
