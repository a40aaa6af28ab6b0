/*
 * Removes events from the current appliance's event list, either all at once or by id, and then
 * reports success.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerClearEventCommand : ClearEventCommand
	{
		public ManagerClearEventCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			// ClearAllEvents takes priority: when it is set, EventIds is never consulted.
			if (this.ClearAllEvents)
			{
				App.CurAppliance.Events.Clear();
			}
			else
			{
				foreach (int id in this.EventIds)
				{
					App.CurAppliance.Events.Remove(id);
				}
			}
			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
