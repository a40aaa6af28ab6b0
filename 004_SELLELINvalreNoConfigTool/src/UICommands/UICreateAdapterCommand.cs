/*
 * Adds UI follow-up to adapter creation. After a successful do or redo, it refreshes the
 * remaining-object count and notifies adapter listeners. After a successful undo, it does the same
 * and also closes panes tied to the removed adapter. A failed base response is returned with no UI
 * change.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	internal class UICreateAdapterCommand : CreateAdapterCommand
	{
		public UICreateAdapterCommand(int configVersion, string projectName, Adapter adapter) : base(configVersion, projectName, adapter) { }
		public UICreateAdapterCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) { }
		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			CommandResponse response = base.DoIt(username, config, redo);
			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				AppContainer.UpdateObjectsRemaining();
				AppContainer.NotifyAdapterChanges();
			}
			return response;
		}

		protected override CommandResponse UndoIt(string username, Config config)
		{
			CommandResponse response = base.UndoIt(username, config);
			if (response.Status == CommandResponse.CommandStatus.Success)
			{
				AppContainer.UpdateObjectsRemaining();
				// Panes are closed only when this command holds an adapter object. Closing happens
				// before adapter listeners are notified.
				if (this.adapter != null) AppContainer.layout.CloseRelevantPanes(this.adapter);
				AppContainer.NotifyAdapterChanges();
			}
			return response;
		}
	}
}
