/*
 * Maps a factory reset onto an ApplianceImage. Execute always calls Context.RequestReboot with a
 * reset message and the base command's ExecuteTime and ReconnectTime, then returns Success. It
 * does not check Context for null, so Context must be assigned first.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsRestoreSystemCommand : RestoreSystemCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsRestoreSystemCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            Context.RequestReboot("Resetting to factory defaults...", RestoreSystemCommand.ExecuteTime, RestoreSystemCommand.ReconnectTime);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
