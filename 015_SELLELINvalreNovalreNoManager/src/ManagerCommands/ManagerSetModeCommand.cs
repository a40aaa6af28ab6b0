/*
 * Applies an appliance-wide mode. It stores the mode on the current appliance, sets or clears each
 * project's appliance-enable bit in the passed config, then runs a StateVisitor for that mode over
 * the appliance's config.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerSetModeCommand : SetModeCommand
	{
		public ManagerSetModeCommand(Config.Mode mode) : base(mode)
		{
		}

		public ManagerSetModeCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, Config config)
		{
			App.CurAppliance.Mode = this.Mode;

			foreach (Project project in config.Projects)
			{
				ProjectStatus status = project.ExtendedData as ProjectStatus ?? new ProjectStatus(project.Name);
				// The enable bit is set only when Mode is Running and cleared for every other
				// mode.
				status.SetStateBit(Project.APPLIANCE_ENABLE_BIT, this.Mode == Config.Mode.Running);
			}

			StateVisitor visitor = new StateVisitor(this.Mode);
			App.CurAppliance.Config.accept(visitor);

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
