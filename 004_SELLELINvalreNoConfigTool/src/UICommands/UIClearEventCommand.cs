/*
 * Applies a clear-events command to the current appliance's event list. It either empties the
 * whole list or removes each listed id in turn, and always reports success.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	public class UIClearEventCommand : ClearEventCommand
	{
		public UIClearEventCommand(XmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, Config config)
		{
			// When ClearAllEvents is set, EventIds is never read.
			if (this.ClearAllEvents)
			{
				AppContainer.CurAppliance.Events.Clear();
			}
			else
			{
				foreach (int eventId in this.EventIds)
				{
					AppContainer.CurAppliance.Events.Remove(eventId);
				}
			}

			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
