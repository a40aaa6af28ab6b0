/*
 * Prepares a new project before the base create logic runs. It gives the project a fresh status,
 * starts the online handler's slow project update for it on the main window's dispatcher, and
 * creates its permissions. Undo removes those permissions again.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerCreateProjectCommand : CreateProjectCommand
	{
		public ManagerCreateProjectCommand(Int32 configVersion, Project project) : base(configVersion, project)
		{
		}

		public ManagerCreateProjectCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
		{
		}

		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			// The status starts from the project's startup state bits. It is switched to Running
			// only when AllowedToRun holds; otherwise it keeps ProjectStatus's default State.
			ProjectStatus status = new ProjectStatus();
			status.StateBits = this.Project.StartupStateBits;
			if (status.AllowedToRun)
			{
				status.State = EditModel.ProjectState.Running;
			}
			this.Project.ExtendedData = status;

			App.CurAppliance.OnlineHandler.StartSlowProjectUpdate(this.Project, App.MainWindow.Dispatcher);

			// The permission step is skipped when no security database is loaded.
			if (App.CurAppliance.SecurityDatabase != null)
			{
				App.CurAppliance.SecurityDatabase.CreateProjectPermissions(this.Project.Name);
			}

			return base.DoIt(username, config, redo);
		}

		/// <summary>
		/// Undo reverses only the permission step before calling the base undo.
		/// </summary>
		protected override CommandResponse UndoIt(string username, Config config)
		{
			if (App.CurAppliance.SecurityDatabase != null)
			{
				App.CurAppliance.SecurityDatabase.DeleteProjectPermissions(this.Project.Name);
			}

			return base.UndoIt(username, config);
		}
	}
}
