/*
 * Handles a license-expired event on the manager side. It clears the current appliance's license
 * info, tells the user with a message box, and reports success.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Windows;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerBFLicenseExpiredEvent : BFLicenseExpiredEvent
	{
		public ManagerBFLicenseExpiredEvent() : base()
		{
		}

		public ManagerBFLicenseExpiredEvent(XmlElement elem)
			: base(elem)
		{
		}

		/// <summary>
		/// Static, so it is shared by all instances; it is true only while the message box below is
		/// open.
		/// </summary>
		static bool bMessageActive = false;

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			// If Execute is entered again before the box closes, this skips both the clearing and
			// a second box, but Success is still returned.
			if (!bMessageActive)
			{
				bMessageActive = true;
				App.CurAppliance.ClearLicenseInfo();

				App.ShowMessageBox("eATM appliance license expired",
									"Information",
									MessageBoxButton.OK,
									MessageBoxImage.Asterisk,
									MessageBoxResult.OK);
				bMessageActive = false;
			}

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
