/*
 * Wraps endpoint creation so that each successful do, redo or undo notifies endpoint listeners. A
 * failed response is returned unchanged with no notification. Unlike the message path and trigger
 * commands, this class notifies no matter which Config instance the command ran against.
 */
using System.Windows.Threading;
using System.Windows;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	internal class UICreateEndpointCommand : CreateEndpointCommand
	{
        public UICreateEndpointCommand(int configVersion, string adapterPath, Endpoint endpoint) : base(configVersion, adapterPath, endpoint) { }
		public UICreateEndpointCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) { }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            // The base command has already run, so listeners see the endpoint already added or
            // removed.
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.NotifyEndpointChanges();
            }
            return response;
        }

		protected override CommandResponse UndoIt(string username, Config config)
		{
			CommandResponse response = base.UndoIt(username, config);
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                AppContainer.NotifyEndpointChanges();
            }
            return response;
        }
	}
}
