/*
 * Adds UI side effects to trigger edits. On a rename, the trigger being replaced has its online
 * update stopped and its status panes closed; this is the old one on do and the new one on undo.
 * The base command runs next, and then trigger listeners are notified. SetTriggerAdapter attaches
 * the adapter resolved from ParentPath first; if it doesn't resolve, the stop step is skipped.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditTriggerCommand : EditTriggerCommand
    {
        public UIEditTriggerCommand(int configVersion, string adapterPath, Trigger oldSettings, Trigger newSettings)
            : base (configVersion, adapterPath, oldSettings, newSettings)
        {

        }

        public UIEditTriggerCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {    }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // Stop the update in a eventtrigger adapter
            if (OldSettings.Name != NewSettings.Name && SetTriggerAdapter(config, OldSettings))
            {
                // Reached only on a rename with a resolved adapter, which has already been
                // assigned to OldSettings by the condition.
                AppContainer.onlineCommandHandler.StopUpdate(OldSettings);
                AppContainer.layout.CloseStatusPanes(OldSettings);
            }

            CommandResponse response = base.DoIt(username, config, redo);
            // Notification is sent whatever status the base command returned.
            AppContainer.NotifyTriggerChanges();
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // Stop the update in a eventtrigger adapter
            if (OldSettings.Name != NewSettings.Name && SetTriggerAdapter(config, NewSettings))
            {
                // On undo the new-named trigger is the live one, so it is stopped and its panes
                // are closed.
                AppContainer.onlineCommandHandler.StopUpdate(NewSettings);
                AppContainer.layout.CloseStatusPanes(NewSettings);
            }

            CommandResponse response = base.UndoIt(username, config);
            AppContainer.NotifyTriggerChanges();
            return response;
        }

        /// <summary>
        /// Returns false and leaves the trigger untouched when ParentPath isn't an adapter.
        /// </summary>
        private bool SetTriggerAdapter(Config config, Trigger trigger)
        {
            Adapter parentAdapter = config.ResolveAdapter(ParentPath);
            if (parentAdapter == null)
                return false;

            trigger.Adapter = parentAdapter;
            return true;
        }
    }
}
