/*
 * Requests a change of power mode. The mode round-trips through a PowerMode attribute holding the
 * enum's name, and Enum.Parse throws if that name is missing or unknown. The command asks for
 * SaveState, requires ADMIN, and supplies an audit line naming the new mode.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	public class SetPowerModeCommand : SettingsCommand
	{
		public SetPowerModeCommand(PowerMode mode)
		{
			Mode = mode;
		}

		public SetPowerModeCommand(XmlElement elem) : base(elem)
		{
			Mode = (PowerMode)Enum.Parse(typeof(PowerMode), elem.GetAttribute("PowerMode"));
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "SetPowerModeCommand");
			elem.SetAttribute("PowerMode", Mode.ToString());
			return elem;
		}

		public override bool SaveState { get { return true; } }

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}

		public override string GetAuditMessage(string username)
		{
			return username + " changed the power mode to " + Mode.ToString();
		}

		public PowerMode Mode;
		public static readonly TimeSpan ExecuteTime = TimeSpan.FromMinutes(1.0);        // estimated time for callback client to wait and refresh SImg
		public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(5.0);		// time to wait before attempting reconnect on power down
	}
}
