/*
 * Variant of the appliance name change that works on the assigned ApplianceImage: Execute applies
 * no name itself, but calls Context.RequestReboot with a status message and the base command's
 * ExecuteTime and ReconnectTime, then returns Success.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class BrowseAppsChangeApplianceNameCommand : ChangeApplianceNameCommand, IBrowseAppsCommand
    {
        public ApplianceImage Context { get; set; }

        public BrowseAppsChangeApplianceNameCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            // Context is used without a null check here, so it must be assigned before Execute is
            // called.
            Context.RequestReboot("Changing appliance name...", ChangeApplianceNameCommand.ExecuteTime, ChangeApplianceNameCommand.ReconnectTime);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
