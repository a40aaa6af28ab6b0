/*
 * Removes the deleted project's status entry from the assigned ApplianceImage, looking it up by
 * ProjectName. Failure is returned only when no Context is assigned.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Collections.Generic;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsDeleteProjectCommand : DeleteProjectCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsDeleteProjectCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (Context != null)
            {
                // The result of Remove is ignored, so deleting a name that has no entry still
                // returns Success.
                Context.StatusData.Remove(ProjectName);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
