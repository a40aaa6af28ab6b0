/*
 * Sets a trigger's state through the online command handler and then runs the base Execute.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerSetTriggerModeCommand : SetTriggerModeCommand
	{
		public ManagerSetTriggerModeCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			Trigger trigger = config.ResolveTrigger(this.TriggerPath);
			// An unresolved path returns ObjectNotFound and skips the base Execute entirely,
			// unlike the project-mode command.
			if (trigger != null)
			{
				OnlineCommandHandler.UpdateTriggerState(trigger, this.State);
                return base.Execute(username, config);
			}
			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
		}
	}
}
