/*
 * Finds a project by name or id in the passed config, updates its state through the online command
 * handler, then runs the base Execute.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System;
using System.Linq;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerSetProjectModeCommand : SetProjectModeCommand
	{
		public ManagerSetProjectModeCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			Project project = null;
			// The name takes precedence; the id is used only when ProjectName is null or empty.
			// FirstOrDefault gives null when no project has that id.
			if (String.IsNullOrEmpty(this.ProjectName))
			{
				project = config.Projects.FirstOrDefault(p => p.Id == this.ProjectID);
			}
			else
			{
				project = config.Projects[this.ProjectName];
			}
			// When no project is found the state update is skipped, but base.Execute still runs.
			if (project != null)
			{
				OnlineCommandHandler.UpdateProjectState(App.CurAppliance.Mode, project, this.State, this.FromUI);
			}
            
            return base.Execute(username, config);
		}
	}
}
