/*
 * Copies the command's State onto the status of the trigger at Path, then always runs the base
 * Execute.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerYFTriggerErrorCommand : YFTriggerErrorCommand
	{
		public ManagerYFTriggerErrorCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, Config config)
		{
			// The trigger is looked up in the current appliance's config, not in the config passed
			// in.
			Trigger trigger = App.CurAppliance.Config.ResolveTrigger(this.Path);
			if (trigger != null)
			{
				TriggerStatus status = trigger.ExtendedData as TriggerStatus;
				status.State = this.State;
			}
			return base.Execute(username, config);
		}
	}
}
