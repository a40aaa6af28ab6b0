/*
 * Adds UI follow-up to trigger deletion. On success it refreshes the remaining-object count,
 * notifies trigger listeners and then closes panes for the trigger the base recorded. On a
 * successful undo it refreshes the count and notifies again, reopening no panes.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteTriggerCommand : DeleteTriggerCommand
    {
        public UIDeleteTriggerCommand(int configVersion, string adapterPath, Trigger trigger)
            : base(configVersion, adapterPath, trigger)
        {
        }

        public UIDeleteTriggerCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.UpdateObjectsRemaining();
                AppContainer.NotifyTriggerChanges();
                // Here panes are closed after the notification, the reverse of the order used by
                // the adapter and message path delete commands.
                if (this.deletedTrigger != null)
                {
                    AppContainer.layout.CloseRelevantPanes(deletedTrigger);
                }
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            // A failed undo skips both updates.
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.UpdateObjectsRemaining();
                AppContainer.NotifyTriggerChanges();
            }

            return retVal;
        }
    }
}
