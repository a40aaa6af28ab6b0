/*
 * Finds the target project and pushes the new state into the tool's state through
 * OnlineCommandHandler, using the current appliance mode. It then runs the base set-project-mode
 * command.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UISetProjectModeCommand : SELLELIN.valreNo.EditModel.Comm.SetProjectModeCommand
    {
        public UISetProjectModeCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            Project proj;
            // An empty or null name means the project is looked up by ProjectID instead.
            if (string.IsNullOrEmpty(this.ProjectName))
            {
                proj = config.Projects.FirstOrDefault(p => p.Id == ProjectID);
            }
            else
            {
                proj = config.Projects[this.ProjectName];
            }

            var extdData = proj?.ExtendedData;

            // With no matching project the local update is skipped, but the base command still
            // runs.
            if (proj != null)
            {
                OnlineCommandHandler.UpdateProjectState(AppContainer.CurAppliance.Mode, proj, this.State, this.FromUI);
            }

            return base.Execute(username, config);
        }

    }
}
