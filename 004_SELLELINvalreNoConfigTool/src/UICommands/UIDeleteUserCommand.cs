/*
 * Deletes a user by handing this.Username to the current appliance's DeleteUser; the username and
 * config passed to Execute are not used.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using static SELLELIN.valreNo.EditModel.Util;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteUserCommand : DeleteUserCommand
    {
        public UIDeleteUserCommand(string user)
            : base(user)
        {
        }

        public UIDeleteUserCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            AppContainer.CurAppliance.DeleteUser(this.Username);
            // The response is always Success; no result from DeleteUser is checked.
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
