/*
 * Adds UI follow-up to adapter deletion. After the base command succeeds, it refreshes the
 * remaining-object count, closes panes tied to the removed adapter and notifies adapter-change
 * listeners. Undo repeats the count refresh and the notification but reopens no panes.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteAdapterCommand : DeleteAdapterCommand
    {
        public UIDeleteAdapterCommand(Config config, string projectName, Adapter adapter)
            : base(config, projectName, adapter)
        {
        }

        public UIDeleteAdapterCommand(XmlElement elem) 
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.UpdateObjectsRemaining();
                // deletedAdapter comes from the base class. When it is null no panes are closed,
                // but the notification below still runs.
                if (this.deletedAdapter != null)
                {
                    AppContainer.layout.CloseRelevantPanes(deletedAdapter);
                }
                AppContainer.NotifyAdapterChanges();
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // On a failed undo neither the count nor the listeners are touched, so the UI keeps
            // its post-delete state.
            CommandResponse retVal = base.UndoIt(username, config);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.UpdateObjectsRemaining();
                AppContainer.NotifyAdapterChanges();
            }

            return retVal;
        }
    }
}
