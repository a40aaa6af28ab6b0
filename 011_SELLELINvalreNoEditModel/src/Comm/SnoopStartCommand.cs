/*
 * Asks to start snooping with the given server settings, restricted to ADMIN. Export nests the
 * SnoopServerInfo element under the command element, and the XML constructor reads back the first
 * such element it finds.
 */
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class SnoopStartCommand : Command
	{
		public SnoopServerInfo ServerInfo;

		public SnoopStartCommand(SnoopServerInfo serverInfo)
		{
			ServerInfo = serverInfo;
		}

		public SnoopStartCommand(XmlElement elem) : base(elem)
		{
			// Item(0) takes the first SnoopServerInfo anywhere beneath the element, matching the
			// single child Export writes.
			XmlElement serverInfoElem = (XmlElement)(elem.GetElementsByTagName("SnoopServerInfo").Item(0));
			ServerInfo = new SnoopServerInfo(serverInfoElem);
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SnoopStartCommand");
			elem.AppendChild(ServerInfo.Export(doc));
			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}
	}
}
