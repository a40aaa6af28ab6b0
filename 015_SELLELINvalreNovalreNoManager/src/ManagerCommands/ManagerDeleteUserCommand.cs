/*
 * Deletes the user named by the command's Username from the current appliance and returns Success;
 * the passed config is not touched.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System;
using SELLELIN.valreNo.EditModel;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerDeleteUserCommand : DeleteUserCommand
	{
		public ManagerDeleteUserCommand(String user)
			: base(user)
		{

		}

		public ManagerDeleteUserCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, Config config)
		{
			App.CurAppliance.DeleteUser(Username);

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
