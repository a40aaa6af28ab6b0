/*
 * Applies a mode change on the UI side: the appliance's mode is set, and each project's enable bit
 * is set only for Running.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UISetModeCommand : SetModeCommand
    {
        public UISetModeCommand(Config.Mode mode)
            : base(mode)
        {

        }

        public UISetModeCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            AppContainer.CurAppliance.Mode = this.Mode;
            foreach (Project project in config.Projects)
            {
                // Projects without a ProjectStatus in ExtendedData get a fresh one named after the
                // project before the bit is set.
                ProjectStatus status = project.ExtendedData as ProjectStatus;
                if (status == null)
                    status = new ProjectStatus (project.Name);
                status.SetStateBit (SELLELIN.valreNo.EditModel.Project.APPLIANCE_ENABLE_BIT, Mode == Config.Mode.Running);
            }

            // The StateVisitor walks the appliance's own config, not the config argument.
            StateVisitor visitor = new StateVisitor(this.Mode);
            AppContainer.CurAppliance.Config.accept(visitor);
            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
