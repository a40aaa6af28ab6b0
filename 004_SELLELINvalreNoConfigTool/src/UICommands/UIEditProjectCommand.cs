/*
 * Handles project edits, treating a rename of the currently open project as a case of its own.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Comm;
using System;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditProjectCommand : EditProjectCommand
    {
        public UIEditProjectCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        }


        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // When the open project is renamed (ordinal name match), online updates are stopped
            // across the old project with StopUpdateVisitor and the appliance is disconnected.
            // Success is then returned without calling base.DoIt.
            if (OldSettings.Name != NewSettings.Name && string.Compare(OldSettings.Name, AppContainer.Project.Name, StringComparison.Ordinal) == 0)
            {
                StopUpdateVisitor visitor = new SELLELIN.valreNo.EditModel.Visitors.StopUpdateVisitor (AppContainer.onlineCommandHandler);
                OldSettings.accept(visitor);

                AppContainer.CurAppliance.Disconnect();
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }

            return base.DoIt(username, config, redo);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse response = base.UndoIt(username, config);
            // After a successful undo of a rename that touched the open project's name, the
            // appliance is disconnected.
            if (response.Status == CommandResponse.CommandStatus.Success && OldSettings.Name != NewSettings.Name && string.Compare(NewSettings.Name, AppContainer.Project.Name, StringComparison.Ordinal) == 0)
            {
                AppContainer.CurAppliance.Disconnect();
            }
            return response;
        }
    }
}
