/*
 * Applies a set-mode command to the local appliance model. The requested mode is copied onto the
 * appliance unless its communication runs as an HTTP client, and success is returned in every
 * case.
 */
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.Threading;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    public class AdminSetModeCommand : SetModeCommand
    {
        public AdminSetModeCommand(ConfigBase.Mode mode)
            : base(mode) { }
        public AdminSetModeCommand(IXmlElement elem)
            : base(elem) { }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            var uiConfig = cfg as IUIConfig;
            if (uiConfig != null && uiConfig.Appliance != null)
            {
                // HTTP-client connections leave the local mode untouched.
                if (!uiConfig.Appliance.Comm.IsHTTPClient())
                {
                    uiConfig.Appliance.Mode = Mode;
                }
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
