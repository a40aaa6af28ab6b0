/*
 * Wraps a file copy as a command that round-trips through XML: the XmlElement constructor reads
 * the three attributes that Export writes, CheckPermissions accepts either of two permissions, and
 * Execute copies between paths resolved by Util.MakePath.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class CopyFileCommand : Command {
		public string srcFilename;
		public string destFilename;
		public bool overwrite;

		public CopyFileCommand(string srcFilename, string destFilename, bool overwrite) {
			this.srcFilename = srcFilename;
			this.destFilename = destFilename;
			this.overwrite = overwrite;
		}

		public CopyFileCommand(XmlElement elem) : base(elem) {
			this.srcFilename = elem.GetAttribute("SrcFilename");
			this.destFilename = elem.GetAttribute("DestFilename");
			// A missing attribute reads as an empty string, which Boolean.Parse rejects with a
			// FormatException; the "True" or "False" that Export writes parses back.
			this.overwrite = Boolean.Parse(elem.GetAttribute("Overwrite"));
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "CopyFileCommand");
			elem.SetAttribute("SrcFilename", srcFilename);
			elem.SetAttribute("DestFilename", destFilename);
			elem.SetAttribute("Overwrite", overwrite.ToString());
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
			// The administration screens and the automation tag list update copy files.
			return provider.CheckPermission(username, Permission.ADMIN.Name)
				|| provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
		}

		public override CommandResponse Execute(string username, Config config) {
			// If either path fails this check, the command returns Failure before touching the
			// disk.
			if (!Util.IsInsideAppFolder(srcFilename) || !Util.IsInsideAppFolder(destFilename)) {
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
			}
			// With overwrite false, an existing destination makes File.Copy throw, and that
			// exception propagates instead of becoming a Failure response.
			System.IO.File.Copy(Util.MakePath(srcFilename), Util.MakePath(destFilename), overwrite);
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
