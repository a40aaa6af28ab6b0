/*
 * Sends a username in a lock-listing command, written to and read from a Username attribute, and
 * CheckPermissions passes it for every caller.
 */
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase {
	public class ListLocksCommand : Command {
		public string Username;

		public ListLocksCommand(string username) {
			this.Username = username;
		}

		public ListLocksCommand(IXmlElement elem) : base(elem) {
			this.Username = elem.GetAttribute("Username");
		}

		public override IXmlElement Export(IXmlDocument doc) {
			IXmlElement elem = base.Export(doc);
			// RTListLocksCommand does not override Export, so its exported Type is also
			// ListLocksCommand.
			elem.SetAttribute("Type", "ListLocksCommand");
			elem.SetAttribute("Username", this.Username);
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg) {
			// always allow this command!
			return true;
		}
	}

	public class RTListLocksCommand : ListLocksCommand {
		public RTListLocksCommand(string username) : base(username) {
		}
		public RTListLocksCommand(IXmlElement elem) : base(elem) {
		}
	}
}
