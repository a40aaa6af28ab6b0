/*
 * Adds a status entry for a newly created project to the assigned ApplianceImage. When Context is
 * null, nothing is changed and Failure is returned.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsCreateProjectCommand : CreateProjectCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsCreateProjectCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (Context != null)
            {
                ProjectStatus status = new ProjectStatus();
                status.ProjectName = Project.Name;
                // The entry starts from the project's startup state bits. Only if those bits allow
                // running is State set to Stopped; otherwise it keeps the State that a new
                // ProjectStatus starts with.
                status.StateBits = Project.StartupStateBits;
                if (status.AllowedToRun)
                {
                    status.State = ProjectState.Stopped;
                }

                Context.StatusData.Add(status);
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
