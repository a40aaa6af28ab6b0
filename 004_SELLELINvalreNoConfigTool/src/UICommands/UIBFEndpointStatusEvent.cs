/*
 * Applies an endpoint status event from the event stream to the UI's endpoint model. For a
 * BFEndpointStatus event it resolves Path in the application configuration and passes State,
 * together with the current appliance mode, to OnlineCommandHandler. Each response echoes the
 * event's CmdId.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel;
using System.Xml;
using SELLELIN.valreNo.ConfigTool;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UIBFEndpointStatusEvent : BFEndpointStatusEvent
    {
        public UIBFEndpointStatusEvent(XmlElement elem) : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            // process request
            if (this.EventType == EndpointEventType.BFEndpointStatus)
            {
                Endpoint endpoint = AppContainer.Config.ResolveEndpoint(Path);
                if (endpoint != null)
                {
                    OnlineCommandHandler.UpdateEndpointState(AppContainer.CurAppliance.Mode, endpoint, State);
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
                }
                else
                {
                    // An unresolved path reports Failure and leaves every endpoint's state
                    // unchanged.
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
                }
            }
            // Other event types are acknowledged as Success without any state change.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
