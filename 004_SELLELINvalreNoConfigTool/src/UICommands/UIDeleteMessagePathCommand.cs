/*
 * Follows message path deletion with UI updates. After a successful base delete it refreshes the
 * remaining-object count, closes panes for the removed path and notifies message-path listeners.
 * After a successful undo it refreshes the count and notifies again, but reopens no panes.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteMessagePathCommand : DeleteMessagePathCommand
    {
        public UIDeleteMessagePathCommand(Config config, string projectName, MessagePath path)
            : base(config, projectName, path)
        {
        }

        public UIDeleteMessagePathCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // The count refresh comes before the pane closing and the notification, so it runs
                // even when deletedMessagePath is null.
                AppContainer.UpdateObjectsRemaining();
                if (this.deletedMessagePath != null)
                {
                    AppContainer.layout.CloseRelevantPanes(deletedMessagePath);
                }
                AppContainer.NotifyMessagePathChanges();
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // A failed undo leaves the count and the listeners untouched.
            CommandResponse retVal = base.UndoIt(username, config);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.UpdateObjectsRemaining();
                AppContainer.NotifyMessagePathChanges();
            }

            return retVal;
        }
    }
}
