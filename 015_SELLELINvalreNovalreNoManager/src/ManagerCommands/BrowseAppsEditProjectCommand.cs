/*
 * Keeps the ApplianceImage status data in step with a project rename by moving the project's
 * status entry from the old name to the new one.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsEditProjectCommand : EditProjectCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsEditProjectCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            // Only a rename is handled. With no Context, or with identical old and new names,
            // nothing changes and Failure is returned.
            if (Context != null && OldSettings.Name != NewSettings.Name)
            {
                ProjectStatus status = Context.StatusData[OldSettings.Name];
                // The entry is removed under the old name before ProjectName changes, then added
                // again so it can be found under the new name.
                Context.StatusData.Remove(OldSettings.Name);
                status.ProjectName = NewSettings.Name;
                Context.StatusData.Add(status);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
