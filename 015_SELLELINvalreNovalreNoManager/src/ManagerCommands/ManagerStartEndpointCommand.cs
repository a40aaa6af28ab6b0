/*
 * Marks the endpoint at EndpointPath as Running through the online command handler, using the
 * appliance's current mode, and then runs the base Execute.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerStartEndpointCommand : StartEndpointCommand
	{
		public ManagerStartEndpointCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
            Endpoint endpoint = config.ResolveEndpoint(this.EndpointPath);
			// When the path resolves to no endpoint, neither the state update nor the base Execute
			// runs, and ObjectNotFound is returned.
			if (endpoint != null)
			{
				OnlineCommandHandler.UpdateEndpointState(App.CurAppliance.Mode, endpoint, EndpointState.Running);
				
				return base.Execute(username, config);
			}
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
		}
	}
}
