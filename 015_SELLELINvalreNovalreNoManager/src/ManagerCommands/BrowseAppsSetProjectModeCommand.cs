/*
 * Applies a per-project enable change to the matching status entry of an ApplianceImage, then
 * recomputes that entry's State from its updated bits.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsSetProjectModeCommand : SetProjectModeCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsSetProjectModeCommand(ProjectState state, string name)
            : base(state, name)
        { }

        public BrowseAppsSetProjectModeCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            ProjectStatus status;
            // When Context is null, or no entry exists for ProjectName, nothing changes and
            // Failure is returned.
            if (Context != null && Context.StatusData.TryGetValue(ProjectName, out status))
            {
                // FromUI chooses the bit to write: UI_ENABLE_BIT when it is set, PLC_ENABLE_BIT
                // otherwise. AllowedToRun is read after the write, so the entry becomes Stopped or
                // Disabled according to the new bits.
                status.SetStateBit(FromUI ? Project.UI_ENABLE_BIT : Project.PLC_ENABLE_BIT, State);
                if (status.AllowedToRun)
                {
                    status.State = ProjectState.Stopped;
                }
                else
                {
                    status.State = ProjectState.Disabled;
                }
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
