/*
 * Applies a role assignment to the current appliance through App.CurAppliance.AddRole and reports
 * Success.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
    class ManagerAddRoleCommand : AddRoleCommand
    {
        public ManagerAddRoleCommand(string user, string role)
            : base(user, role)
        { }

        public ManagerAddRoleCommand(XmlElement elem)
            : base(elem)
        { }

        public override CommandResponse Execute(string username, Config config)
        {
            // The user comes from the command's own Username property, not from the username
            // argument of Execute.
            App.CurAppliance.AddRole(Username, Rolename);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
