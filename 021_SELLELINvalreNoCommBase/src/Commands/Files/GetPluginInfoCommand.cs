using System;
using System.IO;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase.Commands.Files {
	/// <summary>
	/// Requests the plugin information from the appliance.
	/// </summary>
	public class GetPluginInfoCommand : Command {
		/// <summary>
		/// A full path to the plugin directory.
		/// </summary>
		public readonly static string PLUGIN_DIRECTORY = CBUtil.MakePath("plugin");
		/// <summary>
		/// A full path to the plugin file.
		/// </summary>
		public readonly static string PLUGIN_FILE = Path.Combine(PLUGIN_DIRECTORY, "plugin.dll");


		public GetPluginInfoCommand() {
		}

		public GetPluginInfoCommand(IXmlElement elem)
			: base(elem) {
		}

		/// <summary>
		/// The command may be sent before login, and CheckPermissions also always returns true, so
		/// no user is needed at all.
		/// </summary>
		public override bool AllowBeforeLogin {
			get {
				return true;
			}
		}

		public override string URL {
			get {
				return "/runtime/appliance/plugininfo";
			}
		}

		public override IXmlElement Export(IXmlDocument doc) {
			IXmlElement elem = base.Export(doc);

			// The Type attribute records the concrete command class on the exported element.
			elem.SetAttribute("Type", "GetPluginInfoCommand");

			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg) {
			// always allow this command
			return true;
		}

	}
}
