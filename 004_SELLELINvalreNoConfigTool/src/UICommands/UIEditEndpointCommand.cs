/*
 * Adds UI side effects to endpoint edits. On a rename, the endpoint being replaced first has its
 * online update stopped and its status panes closed; this is the old one on do and the new one on
 * undo. The base command runs next, and then endpoint listeners are notified. SetEndpointAdapter
 * attaches the adapter resolved from adapterPath before those calls, and if the adapter can't be
 * resolved the stop step is skipped.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Comm;
using System.Windows;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditEndpointCommand : EditEndpointCommand
    {
        public UIEditEndpointCommand(Config config, string adapterPath, Endpoint oldSettings, Endpoint newSettings)
            : base (config, adapterPath, oldSettings, newSettings)
        {

        }

        public UIEditEndpointCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {
        
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // The && order matters: the adapter is assigned only on a rename, and before
            // StopUpdate and CloseStatusPanes use the endpoint.
            if (oldSettings.Name != newSettings.Name && SetEndpointAdapter(config, oldSettings))
            {
                AppContainer.onlineCommandHandler.StopUpdate(oldSettings);
                AppContainer.layout.CloseStatusPanes(oldSettings);
            }

            CommandResponse response = base.DoIt(username, config, redo);
            // Notification is sent whatever status the base command returned.
            AppContainer.NotifyEndpointChanges();
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // Stop the update in a endpoint adapter
            if (oldSettings.Name != newSettings.Name && SetEndpointAdapter(config, newSettings))
            {
                // On undo the new-named endpoint is the live one, so that is the one stopped and
                // whose panes are closed.
                AppContainer.onlineCommandHandler.StopUpdate(newSettings);
                AppContainer.layout.CloseStatusPanes(newSettings);
            }

            CommandResponse response = base.UndoIt(username, config);
            AppContainer.NotifyEndpointChanges();
            return response;
        }

        /// <summary>
        /// Returns false and leaves the endpoint untouched when adapterPath doesn't resolve to an
        /// adapter.
        /// </summary>
        private bool SetEndpointAdapter(Config config, Endpoint endpoint)
        {
            Adapter parentAdapter = config.ResolveAdapter(adapterPath);
            if (parentAdapter == null)
                return false;

            endpoint.Adapter = parentAdapter;
            return true;
        }
    }
}
