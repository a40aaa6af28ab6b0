/*
 * Execute only returns a Success response carrying the command's id; neither the user nor the
 * password is used on the manager side.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerChangePasswordCommand : ChangePasswordCommand
	{
		public ManagerChangePasswordCommand(String user, String pass)
			: base(user, pass)
		{

		}

		public ManagerChangePasswordCommand(XmlElement elem) : base(elem)
		{

		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
