/*
 * A payload-free request for the list of snoop servers, restricted to ADMIN, whose XML holds only
 * the base fields and its Type.
 */
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class SnoopListServersCommand : Command
	{
		public SnoopListServersCommand()
		{
		}

		public SnoopListServersCommand(XmlElement elem) : base(elem)
		{
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SnoopListServersCommand");
			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}
	}
}
