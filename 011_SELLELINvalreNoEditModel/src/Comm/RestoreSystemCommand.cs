using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.Comm
{
	/// <summary>
	/// Restores system default settings; the timings below tell a callback client how long to wait.
	/// </summary>
	public class RestoreSystemCommand : SettingsCommand
	{
		public RestoreSystemCommand() : base() { }
		public RestoreSystemCommand(XmlElement elem) : base(elem) { }

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "RestoreSystemCommand");
			return elem;
		}

		public override string GetAuditMessage(string username)
		{
			return username + " restored system default settings";
		}

		/// <summary>
		/// 330 s is 5.5 minutes, so ReconnectTime of 7 minutes is reached after the estimated reset
		/// has finished.
		/// </summary>
		public static readonly TimeSpan ExecuteTime = TimeSpan.FromSeconds(330.0);       // estimated time for callback client to reset settings and refresh SImg
		public static readonly TimeSpan ReconnectTime = TimeSpan.FromMinutes(7.0);        // time to wait before attempting reconnect on new settings
	}
}
