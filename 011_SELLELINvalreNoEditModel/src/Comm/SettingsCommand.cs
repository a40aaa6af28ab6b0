/*
 * Base for commands that change system settings. It defaults permission to ADMIN and makes each
 * subclass supply its audit text. Static helpers collect a list of settings commands into one XML
 * document whose root is Commands and write it to a file. The single-command overload wraps its
 * argument in a one-item list.
 */
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public abstract class SettingsCommand : Command
	{
		public SettingsCommand() { }
		public SettingsCommand(XmlElement elem) : base(elem) { }

		public static void WriteCommandFile(string filename, LinkedList<SettingsCommand> cmds)
		{
			XmlDocument doc = BuildCommandDocument(cmds);
			Util.WriteXmlDocumentToFile(filename, doc, PowerMode.NoBackup);
		}

		public static void WriteCommandFile(string filename, SettingsCommand cmd)
		{
			var cList = new LinkedList<SettingsCommand>();
			cList.AddLast(cmd);
			WriteCommandFile(filename, cList);
		}

		//----------------------------------------------------------------------

		public static XmlDocument BuildCommandDocument(LinkedList<SettingsCommand> cmds)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement parentElem = doc.CreateElement("Commands");
			doc.AppendChild(parentElem);

			// Each command exports into the same document it is appended to, which XmlDocument
			// requires, and children follow the list's order; an empty list writes a bare Commands
			// root.
			foreach (var cmd in cmds)
			{
				XmlElement elem = cmd.Export(doc);
				parentElem.AppendChild(elem);
			}
			return doc;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}

		public abstract string GetAuditMessage(string username);
	}
}
