/*
 * Maps a shutdown command onto an ApplianceImage. Only when Restart is set does Execute call
 * Context.RequestReboot with the base command's ExecuteTime and ReconnectTime; a plain shutdown
 * changes nothing. Success is returned in both cases.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsShutdownCommand : ShutdownCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsShutdownCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (Restart)
            {
                Context.RequestReboot("Appliance restarting...", ShutdownCommand.ExecuteTime, ShutdownCommand.ReconnectTime);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
