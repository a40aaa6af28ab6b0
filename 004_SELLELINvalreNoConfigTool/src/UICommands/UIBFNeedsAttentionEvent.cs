using System.Xml;
using System.Windows.Media;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.InterfaceControls;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	/// <summary>
	/// Records the appliance event if its id is not listed yet, and for a FATAL level opens a red
	/// fatal-error dialog.
	/// </summary>
	public class UIBFNeedsAttentionEvent : BFNeedsAttentionEvent
	{
		public UIBFNeedsAttentionEvent(XmlElement elem) :
			base(elem)
		{
		}

		/// <summary>
		/// Handles the actual execution of the event.
		/// </summary>
		public override CommandResponse Execute(string username, Config config)
		{
			// An entry is added only when the event list holds none with this id, so existing
			// entries are never duplicated by this event.
			if (!AppContainer.CurAppliance.Events.Contains(this.eventId)) AppContainer.CurAppliance.Events.Add(new EventEntry(this.eventId, this.Message, log4net.Core.Level.Info));

			// The level is compared as an exact, case-sensitive string; any other value only
			// records the event.
			if (this.Level == "FATAL")
			{
				var warning = new WarningDlg(AppContainer.configWindow, AppContainer.Config, AppContainer.CurAppliance.EditHandler);
				// The main window is switched to its fatal-error display before the dialog opens.
				AppContainer.configWindow.SetFatalErrorDisplay();
				warning.SetBackgroundColor(Brushes.Red);
				warning.SetWarningText("Contact Technical Support", this.Message, null);
				warning.SetWarningStyleToNotify();
				warning.TurnCopyOptionOn();
				warning.SetTextFont(1, 14);
				warning.SetTextFont(2, 10);

				AppContainer.configWindow.OpenDialog("Fatal Error", warning);
			}
			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
