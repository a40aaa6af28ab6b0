/*
 * Handles a license-expired event from the appliance. It shows an information message box, clears
 * the stored license info, and always returns success.
 */
using System.Windows;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using static SELLELIN.valreNo.EditModel.Util;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	class UIBFLicenseExpiredEvent : BFLicenseExpiredEvent
	{
		static bool bMessageActive = false;
		public UIBFLicenseExpiredEvent() : base() { }
		public UIBFLicenseExpiredEvent(XmlElement elem) : base(elem) { }

		public override CommandResponse Execute(string username, Config config)
		{
			// The flag is static, so every instance shares it. A call that arrives while it is set
			// skips the box and the clear, and only returns success.
			if (!bMessageActive)
			{
				bMessageActive = true;
				AppContainer.ShowMessageBox("eATM appliance license expired", "Information");
				AppContainer.LicenseActivation.ClearLicenseInfo();
				bMessageActive = false;
			}
			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
