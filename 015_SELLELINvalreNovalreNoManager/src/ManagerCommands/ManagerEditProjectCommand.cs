/*
 * Edit-project command for renames. When a project is renamed, it moves the online handler's slow
 * update and the security permissions from the old name to the new one before the base applies the
 * edit. Undo renames the permissions back.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerEditProjectCommand : EditProjectCommand
	{
		public ManagerEditProjectCommand(Int32 configVersion, Project oldSettings, Project newSettings)
			: base(configVersion, oldSettings, newSettings)
		{
		}

		public ManagerEditProjectCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem)
		{
		}

		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			// A name change is the only trigger, so edits that keep the name touch neither the
			// update nor the permissions. For example, renaming A to B stops the update for A and
			// starts one for the NewSettings project named B.
			if (this.NewSettings.Name != this.OldSettings.Name)
			{
				App.CurAppliance.OnlineHandler.StopSlowProjectUpdate(this.OldSettings.Name);
				App.CurAppliance.OnlineHandler.StartSlowProjectUpdate(this.NewSettings, App.MainWindow.Dispatcher);
			}

			if (App.CurAppliance.SecurityDatabase != null && this.NewSettings.Name != this.OldSettings.Name)
			{
				App.CurAppliance.SecurityDatabase.RenameProjectPermissions(this.OldSettings.Name, this.NewSettings.Name);
			}

			return base.DoIt(username, config, redo);
		}

		protected override CommandResponse UndoIt(string username, Config config)
		{
			// Mirrors DoIt for permissions only: with the same A-to-B rename, this renames B back
			// to A.
			if (App.CurAppliance.SecurityDatabase != null && this.NewSettings.Name != this.OldSettings.Name)
			{
				App.CurAppliance.SecurityDatabase.RenameProjectPermissions(this.NewSettings.Name, this.OldSettings.Name);
			}

			return base.UndoIt(username, config);
		}
	}
}
