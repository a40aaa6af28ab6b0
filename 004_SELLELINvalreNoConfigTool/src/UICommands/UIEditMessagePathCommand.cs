/*
 * Runs the base message-path edit or its undo, then notifies the application of message path
 * changes so dependent views reload.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditMessagePathCommand : EditMessagePathCommand
    {
        public UIEditMessagePathCommand(Config config, string projectName, MessagePath oldSettings, MessagePath newSettings)
            : base (config, projectName, oldSettings, newSettings)
        {

        }

        public UIEditMessagePathCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            // Notification is sent even when the response reports failure.
            AppContainer.NotifyMessagePathChanges();
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse response = base.UndoIt(username, config);
            AppContainer.NotifyMessagePathChanges();
            return response;
        }
    }
}
