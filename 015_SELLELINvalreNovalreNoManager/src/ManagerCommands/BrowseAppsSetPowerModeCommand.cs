/*
 * Maps a power mode change onto an ApplianceImage. Execute always calls Context.RequestReboot with
 * a power-mode message and the base command's ExecuteTime and ReconnectTime, then returns Success.
 * Context must be assigned beforehand.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsSetPowerModeCommand : SetPowerModeCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsSetPowerModeCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            Context.RequestReboot("Changing power mode...", SetPowerModeCommand.ExecuteTime, SetPowerModeCommand.ReconnectTime);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
