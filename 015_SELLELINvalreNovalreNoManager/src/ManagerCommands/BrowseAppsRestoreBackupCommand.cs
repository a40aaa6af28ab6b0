/*
 * Maps a backup restore onto an ApplianceImage. Only when RestartNow is set does Execute call
 * Context.RequestReboot with the base command's ExecuteTime and ReconnectTime. It returns Success
 * whether or not a reboot was requested.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsRestoreBackupCommand : RestoreBackupCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsRestoreBackupCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (RestartNow)
            {
                Context.RequestReboot("Restoring backup...", RestoreBackupCommand.ExecuteTime, RestoreBackupCommand.ReconnectTime);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
