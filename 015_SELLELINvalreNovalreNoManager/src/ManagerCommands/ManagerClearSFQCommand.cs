/*
 * Fires a single CLEARSFQ status event for the command's endpoint path through the current
 * appliance, then returns Success.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerClearSFQCommand : ClearSFQCommand
	{
		public ManagerClearSFQCommand(string path) : base(path)
		{
		}

		public ManagerClearSFQCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			// No endpoint lookup is done here, so the event fires for whatever path the command
			// carries.
			App.CurAppliance.FireEndpointEvent(new BFEndpointStatusEvent(this.EndpointPath, EndpointEventType.CLEARSFQ, 0));
			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
