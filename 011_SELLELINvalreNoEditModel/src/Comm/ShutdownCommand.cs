using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	/// <summary>
	/// Shuts the system down, or restarts it when Restart is true; only ADMIN may send it.
	/// </summary>
	public class ShutdownCommand : Command
	{
		public ShutdownCommand(bool restart)
		{
			Restart = restart;
		}

		public ShutdownCommand(XmlElement elem) : base(elem)
		{
			// Boolean.Parse throws on a missing or empty Restart attribute, so the element must
			// carry it.
			Restart = Boolean.Parse(elem.GetAttribute("Restart"));
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "ShutdownCommand");
			elem.SetAttribute("Restart", Restart.ToString());
			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}

		public bool Restart;

		public static readonly TimeSpan ExecuteTime = TimeSpan.FromSeconds(30);          // any client with < 30 sec to find the end is treated as 'finished'
		public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5.0);		 // time to wait before attempting reconnect on shutdown/reboot
	}
}
