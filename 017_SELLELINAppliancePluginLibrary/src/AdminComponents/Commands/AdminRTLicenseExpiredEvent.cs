/*
 * Starts the appliance's license update operation when a license-expired command arrives,
 * answering Success once it has started and Failure otherwise; both responses carry this command's
 * CmdId.
 */
using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    public class AdminRTLicenseExpiredEvent : RTLicenseExpiredEvent
    {
        public AdminRTLicenseExpiredEvent(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            IUIConfig iuiconfig = cfg as IUIConfig;
            // If the config is not an IUIConfig, or it has no appliance, the result is Failure and
            // nothing is started.
            if (iuiconfig != null && iuiconfig.Appliance != null)
            {
                iuiconfig.Appliance.UpdateLicense.Start();
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
