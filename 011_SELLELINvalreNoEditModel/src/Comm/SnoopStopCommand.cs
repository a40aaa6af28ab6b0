/*
 * Asks to stop the snoop listener on one port, restricted to ADMIN. The port travels as a
 * ListenPort attribute in decimal text, and Int32.Parse throws if the attribute is missing or not
 * a number.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class SnoopStopCommand : Command
	{
		public int ListenPort;

		public SnoopStopCommand(int listenPort)
		{
			ListenPort = listenPort;
		}

		public SnoopStopCommand(XmlElement elem) : base(elem)
		{
			ListenPort = Int32.Parse(elem.GetAttribute("ListenPort"));
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SnoopStopCommand");
			elem.SetAttribute("ListenPort", ListenPort.ToString());
			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}
	}
}
