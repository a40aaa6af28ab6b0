using SELLELIN.valreNo.EditModel.Comm;
using System;
using SELLELIN.valreNo.EditModel;
using System.Xml;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerCreateUserCommand : CreateUserCommand
	{
		public ManagerCreateUserCommand(String user, String pass)
			: base(user, pass)
		{

		}

		public ManagerCreateUserCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, Config config)
		{
			// Only the user name is kept on the manager side. The password carried by the command
			// is not stored here.
			App.CurAppliance.CreateUser(new User(this.Username));

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
