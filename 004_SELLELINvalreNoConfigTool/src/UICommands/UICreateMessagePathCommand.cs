/*
 * Adds UI refreshes to message path creation. After a successful do, redo or undo against
 * AppContainer.Config, it updates the remaining-object count and then notifies message path
 * listeners.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	internal class UICreateMessagePathCommand : CreateMessagePathCommand
	{
		public UICreateMessagePathCommand(int configVersion, string projectName, MessagePath messagePath) : base(configVersion, projectName, messagePath) { }
		public UICreateMessagePathCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) { }

		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			CommandResponse response = base.DoIt(username, config, redo);
			// A run against any other Config instance returns the base response with no UI side
			// effects.
			if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
			{
				AppContainer.UpdateObjectsRemaining();
				AppContainer.NotifyMessagePathChanges();
			}
			return response;
		}

		protected override CommandResponse UndoIt(string username, Config config)
		{
			CommandResponse response = base.UndoIt(username, config);
			// Undo uses the same two checks, applied after the base undo has removed the path.
			if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
			{
				AppContainer.UpdateObjectsRemaining();
				AppContainer.NotifyMessagePathChanges();
			}
			return response;
		}
	}
}
