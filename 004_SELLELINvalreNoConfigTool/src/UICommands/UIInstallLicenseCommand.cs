/*
 * Starts a license-info request for the connected appliance's product code on the config window's
 * dispatcher and returns Success at once, without using username or config.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIInstallLicenseCommand : InstallLicenseCommand
    {
        public UIInstallLicenseCommand(XmlElement elem)
            : base (elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            LicenseActivation licActivate = AppContainer.LicenseActivation;
            licActivate.GetLicenseInfo (AppContainer.CurAppliance.DeviceDetails.ProductCode, AppContainer.configWindow.Dispatcher);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
