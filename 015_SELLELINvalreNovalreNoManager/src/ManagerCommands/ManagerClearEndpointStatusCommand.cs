/*
 * Turns a clear-endpoint-status command into one CLEAR endpoint status event per path, fired
 * through the current appliance.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerClearEndpointStatusCommand : ClearEndpointStatusCommand
	{
		public ManagerClearEndpointStatusCommand(IList<string> paths) : base(paths)
		{
		}

		public ManagerClearEndpointStatusCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			// Events fire in list order. An empty Paths list fires nothing and still returns
			// Success.
			foreach (var path in Paths)
			{
				App.CurAppliance.FireEndpointEvent(new BFEndpointStatusEvent(path, EndpointEventType.CLEAR));
			}

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
