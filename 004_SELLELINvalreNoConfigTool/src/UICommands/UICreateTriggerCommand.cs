/*
 * Adds UI refreshes to trigger creation. On a successful do, redo or undo against
 * AppContainer.Config, it updates the remaining-object count and then notifies trigger listeners.
 * Failed responses, and runs against another Config, return the base response untouched.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	internal class UICreateTriggerCommand : CreateTriggerCommand
	{
		public UICreateTriggerCommand(int configVersion, string adapterPath, Trigger trigger) : base(configVersion, adapterPath, trigger) { }
		public UICreateTriggerCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) { }

		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			CommandResponse response = base.DoIt(username, config, redo);
			if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
			{
				AppContainer.UpdateObjectsRemaining();

				AppContainer.NotifyTriggerChanges();
			}
			return response;
		}

		protected override CommandResponse UndoIt(string username, Config config)
		{
            CommandResponse response = base.UndoIt(username, config);
            // Undo applies the same status and config checks as DoIt, after the base undo has run.
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
				AppContainer.UpdateObjectsRemaining();

				AppContainer.NotifyTriggerChanges();
			}
			return response;
		}
	}
}
