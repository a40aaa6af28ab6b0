/*
 * Handles UI cleanup when the project being deleted is the one the application currently has open.
 * After a successful base delete, if deletedProject's name matches AppContainer.Project's name, it
 * closes panes for every trigger and endpoint of each adapter, every message path, every map and
 * the project itself, then disconnects the current appliance. Undo only delegates to the base.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteProjectCommand : DeleteProjectCommand
    {
        /// <summary>
        /// Only an XML constructor exists here, so this command is always built from a serialized
        /// element.
        /// </summary>
        public UIDeleteProjectCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                if (this.deletedProject != null
                    && string.Compare(this.deletedProject.Name, AppContainer.Project.Name, StringComparison.Ordinal) == 0)
                {
                    foreach (Adapter adapter in this.deletedProject.Adapters)
                    {
                        foreach (Trigger trigger in adapter.Triggers)
                        {
                            AppContainer.layout.CloseRelevantPanes(trigger);
                        }
                        foreach (Endpoint endp in adapter.Endpoints)
                        {
                            AppContainer.layout.CloseRelevantPanes(endp);
                        }
                    }
                    foreach (MessagePath msgPath in this.deletedProject.MessagePaths)
                    {
                        AppContainer.layout.CloseRelevantPanes(msgPath);
                    }
                    foreach (Map map in this.deletedProject.Maps)
                    {
                        AppContainer.layout.CloseRelevantPanes(map);
                    }
                    // The project's own panes are closed last, after the panes for all its
                    // children.
                    AppContainer.layout.CloseRelevantPanes(this.deletedProject);
                    AppContainer.CurAppliance.Disconnect();
                }
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            return retVal;
        }
    }
}
