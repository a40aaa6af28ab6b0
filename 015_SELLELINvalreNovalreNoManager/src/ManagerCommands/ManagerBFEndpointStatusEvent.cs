/*
 * Handles endpoint status events for the current appliance. Sfq events update the state stored on
 * the endpoint itself, and every other event type is passed on to
 * App.CurAppliance.FireEndpointEvent.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    [Serializable]
    public class ManagerBFEndpointStatusEvent : BFEndpointStatusEvent
    {
        public ManagerBFEndpointStatusEvent(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (EventType == EndpointEventType.Sfq)
            {
                // The endpoint is resolved from the event's Path. Its ExtendedData is read as an
                // EndpointSFQStatus, whose EndpointStatus.State receives the event's State.
                Endpoint e = App.CurAppliance.Config.ResolveEndpoint(Path);
                EndpointSFQStatus status = e.ExtendedData as EndpointSFQStatus;
                status.EndpointStatus.State = State;
            }
            else
            {
                App.CurAppliance.FireEndpointEvent(this);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
