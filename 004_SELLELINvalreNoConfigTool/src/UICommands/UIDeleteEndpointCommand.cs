/*
 * Adds UI follow-up to endpoint deletion. On a successful delete it closes panes for the endpoint
 * the base command recorded and notifies endpoint listeners. Undo notifies even when the base undo
 * does not succeed.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteEndpointCommand : DeleteEndpointCommand
    {
        public UIDeleteEndpointCommand(int configVersion, string adapterPath, string endpointName, bool clearSFQ)
            : base(configVersion, adapterPath, endpointName, clearSFQ)
        {
        }

        public UIDeleteEndpointCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // A null deletedEndpoint skips only the pane closing; the notification still runs.
                if (this.deletedEndpoint != null)
                {
                    AppContainer.layout.CloseRelevantPanes(deletedEndpoint);
                }
                AppContainer.NotifyEndpointChanges();
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            // Unlike in DoIt, this notification does not depend on the returned status.
            AppContainer.NotifyEndpointChanges();
            return retVal;
        }
    }
}
