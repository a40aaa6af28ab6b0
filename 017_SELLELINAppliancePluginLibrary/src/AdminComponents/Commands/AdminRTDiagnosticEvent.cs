using System;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Appliance;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Commands
{
    /// <summary>
    /// Diagnostic task on the SCU.
    /// </summary>
    public class AdminRTDiagnosticEvent : RTDiagnosticEvent
    {
        public AdminRTDiagnosticEvent(IXmlElement elem)
            : base(elem)
        {
        }

        /// <summary>
        /// Passes the diagnostic event on to the appliance.
        /// </summary>
        /// <param name="username">The user name.</param>
        /// <param name="config">The configuration.</param>
        /// <returns>The command response.</returns>
        public override CommandResponse Execute(string username, ConfigBase config)
        {
            // The event goes through only when the config exposes an appliance. Any other config,
            // or one with no appliance, is answered with Failure.
            if (config is IUIConfig && ((IUIConfig)config).Appliance != null)
            {
                ((IUIConfig)config).Appliance.NetworkDiagnosticEventReceived(this.CmdId, Type, Message);

                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure);
        }
    }
}
