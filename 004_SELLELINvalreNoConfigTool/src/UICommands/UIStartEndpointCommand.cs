/*
 * Starts an endpoint. It resolves the endpoint by path and marks it Running locally for the
 * current appliance mode, then runs the base start command.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UIStartEndpointCommand : StartEndpointCommand
    {
        public UIStartEndpointCommand(string endpointPath) : base(endpointPath)
        {
        }

        public UIStartEndpointCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            Endpoint ep = config.ResolveEndpoint(this.EndpointPath);
            // If no endpoint matches the path, Failure is returned and the base command is not
            // run.
            if (ep != null)
            {
                OnlineCommandHandler.UpdateEndpointState(AppContainer.CurAppliance.Mode, ep, EndpointState.Running);
                return base.Execute(username, config);
            }
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
        }

    }
}
