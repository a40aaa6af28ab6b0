/*
 * Applies an appliance mode change to an ApplianceImage. Execute stores the new mode on Context,
 * then recomputes the appliance enable bit and the State of every project status entry. Without a
 * Context nothing changes and Failure is returned.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsSetModeCommand : SetModeCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsSetModeCommand(Config.Mode mode)
            : base(mode)
        { }

        public BrowseAppsSetModeCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (Context != null)
            {
                Context.Mode = Mode;
                foreach (ProjectStatus s in Context.StatusData)
                {
                    // The bit is set for Running and cleared for any other mode. AllowedToRun is
                    // read after this update, so it reflects the new mode, and every entry ends up
                    // either Stopped or Disabled.
                    s.SetStateBit(Project.APPLIANCE_ENABLE_BIT, Mode == Config.Mode.Running);
                    if (s.AllowedToRun)
                    {
                        s.State = ProjectState.Stopped;
                    }
                    else
                    {
                        s.State = ProjectState.Disabled;
                    }
                }
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
