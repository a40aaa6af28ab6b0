/*
 * Records an incoming needs-attention event in the current appliance's event list. For fatal
 * events it also opens a red, notify-style warning dialog on the main window, and Success is
 * returned either way.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.InterfaceControls;
using System.Windows.Media;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	public class ManagerBFNeedsAttentionEvent : BFNeedsAttentionEvent
	{
		public ManagerBFNeedsAttentionEvent(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			// The entry is always added at Info level, whatever this event's Level says.
			App.CurAppliance.Events.Add(new EventEntry(eventId, Message, log4net.Core.Level.Info));

			// This is an exact, case-sensitive match, so any other Level, such as "fatal" or
			// "ERROR", only gets the event-list entry.
			if (Level == "FATAL")
			{
				WarningDlg fatalDlg = new WarningDlg(App.MainWindow, App.CurAppliance.Config, App.CurAppliance.EditHandler);
				fatalDlg.SetBackgroundColor(Brushes.Red);
				fatalDlg.SetWarningText("Contact Brightwave Support", this.Message, null);
				fatalDlg.SetWarningStyleToNotify();
				fatalDlg.TurnCopyOptionOn();
				fatalDlg.SetTextFont(1, 14);
				fatalDlg.SetTextFont(2, 10);
				App.MainWindow.OpenDialog("Fatal Error", fatalDlg);
			}

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
