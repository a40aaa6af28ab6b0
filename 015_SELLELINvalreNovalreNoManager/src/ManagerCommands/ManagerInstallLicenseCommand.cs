/*
 * After a license install, refreshes license information on the manager side unless the command
 * allows a restart, then returns Success.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerInstallLicenseCommand : InstallLicenseCommand
	{
		public ManagerInstallLicenseCommand(byte[] licenseData, Boolean startGracePeriod, Boolean allowRestart)
			: base(licenseData, startGracePeriod, allowRestart)
		{
		}

		public ManagerInstallLicenseCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, Config config)
		{
            // With AllowRestart set, nothing is refreshed here. Otherwise it requests both the
            // appliance's license info, fetched via the main dispatcher, and the license
            // activation data for the appliance's product code.
            if (!AllowRestart)
			{
				App.CurAppliance.GetLicenseInfo(App.MainWindow.Dispatcher);
				App.LicenseActivation.GetLicenseInfoImmediate(App.CurAppliance.DeviceDetails.ProductCode);
			}

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
