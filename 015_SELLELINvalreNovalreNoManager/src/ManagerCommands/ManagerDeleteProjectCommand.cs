/*
 * Delete-project edit command. It first stops the online handler's slow update for the project and
 * drops its permissions, then lets the base delete it. Undo recreates the permissions before the
 * base undo runs.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerDeleteProjectCommand : DeleteProjectCommand
	{
		public ManagerDeleteProjectCommand(Int32 configVersion, Project project) :
			base(configVersion, project)
		{

		}

		public ManagerDeleteProjectCommand(XmlElement elem) : base(elem)
		{

		}

		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			App.CurAppliance.OnlineHandler.StopSlowProjectUpdate(this.ProjectName);

			// Permissions are only touched when a security database is loaded, both here and in
			// UndoIt.
			if (App.CurAppliance.SecurityDatabase != null)
			{
				App.CurAppliance.SecurityDatabase.DeleteProjectPermissions(this.ProjectName);
			}

			return base.DoIt(username, config, redo);
		}

		protected override CommandResponse UndoIt(string username, Config config)
		{
			if (App.CurAppliance.SecurityDatabase != null)
			{
				App.CurAppliance.SecurityDatabase.CreateProjectPermissions(this.ProjectName);
			}

			return base.UndoIt(username, config);
		}
	}
}
