/*
 * Accepts a network settings command for an ApplianceImage without changing anything. Execute
 * ignores Context, username and config and always returns Success, so inside a composite this
 * command never causes a failure.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsConfigureNetworkSettingsCommand : ConfigureNetworkSettingsCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsConfigureNetworkSettingsCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
