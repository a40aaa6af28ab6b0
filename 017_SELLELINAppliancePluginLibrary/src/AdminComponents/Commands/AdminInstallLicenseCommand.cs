/*
 * Handles an install-license command on the UI side: the appliance's license update operation is
 * started only when a restart is not allowed, and success is reported.
 */
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    public class AdminInstallLicenseCommand : InstallLicenseCommand
    {
        public AdminInstallLicenseCommand(byte[] licenseData, bool startGracePeriod, bool allowRestart)
            : base(licenseData, startGracePeriod, allowRestart) { }

        public AdminInstallLicenseCommand(IXmlElement elem)
            : base(elem) { }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            var uiConfig = cfg as IUIConfig;
            // When AllowRestart is true nothing is started here, yet the response is still
            // Success.
            if (!AllowRestart)
            {
                uiConfig.Appliance.UpdateLicense.Start();
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
