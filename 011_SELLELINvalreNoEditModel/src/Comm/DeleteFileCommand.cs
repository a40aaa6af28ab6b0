/*
 * Wraps the deletion of a file, a file inside a directory, or a whole directory as a command that
 * round-trips through XML. Export and the XmlElement constructor share the Filename and Directory
 * attributes, and Execute chooses what to delete from which of those two fields is empty.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;
using System.IO;

namespace SELLELIN.valreNo.EditModel.Comm {
    public class DeleteFileCommand : Command {
		public string Filename;
        public string DirectoryName;

		/// <summary>
		/// DirectoryName stays null, so Execute takes the single-file branch.
		/// </summary>
		public DeleteFileCommand(string filename) {
			Filename = filename;
		}

        public DeleteFileCommand(string filename, string directory) {
            Filename = filename;
            DirectoryName = directory;
        }

		public DeleteFileCommand(XmlElement elem) : base(elem) {
			Filename = elem.GetAttribute("Filename");
            // A missing Directory attribute reads as an empty string, which Execute treats the
            // same as null.
            DirectoryName = elem.GetAttribute("Directory");
		}

		public override XmlElement Export(XmlDocument doc) {
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DeleteFileCommand");
			elem.SetAttribute("Filename", Filename);
			elem.SetAttribute("Directory", DirectoryName);
			return elem;
		}

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // The administration screens and the automation tag list update delete files.
            return provider.CheckPermission(username, Permission.ADMIN.Name)
                || provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // Both names are checked before any branch runs, and if either fails nothing is
            // deleted.
            if (!Util.IsInsideAppFolder(Filename) || !Util.IsInsideAppFolder(DirectoryName)) {
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
            }
            if (String.IsNullOrEmpty(DirectoryName)) {
                File.Delete(Util.MakePath(Filename));
            } else if(String.IsNullOrEmpty(Filename)) {
                // the file name is empty, so the DirectoryName is actually the filename
                Directory.Delete(Util.MakePath(DirectoryName), true);
            } else {
                // For example, DirectoryName "logs" and Filename "a.txt" join to "logs\a.txt"
                // before MakePath resolves it.
                File.Delete(Util.MakePath(DirectoryName + @"\" + Filename));
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
