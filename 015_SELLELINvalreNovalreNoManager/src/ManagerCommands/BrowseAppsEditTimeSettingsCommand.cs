/*
 * Applies a time settings edit to an ApplianceImage only when it needs a restart. If
 * RequiresRestart is set, Execute calls Context.RequestReboot with a timezone message and the base
 * command's ExecuteTime and ReconnectTime; otherwise it does nothing. Either way it returns
 * Success.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsEditTimeSettingsCommand : EditTimeSettingsCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsEditTimeSettingsCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            if (RequiresRestart)
            {
                Context.RequestReboot("Changing appliance timezone...", EditTimeSettingsCommand.ExecuteTime, EditTimeSettingsCommand.ReconnectTime);
            }
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
