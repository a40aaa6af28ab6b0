/*
 * Removes the role named by Rolename from the user Username on the current appliance and returns
 * Success.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System;
using SELLELIN.valreNo.EditModel;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerRemoveRoleCommand : RemoveRoleCommand
	{
		public ManagerRemoveRoleCommand(String user, String pass)
			: base(user, pass)
		{

		}

		public ManagerRemoveRoleCommand(XmlElement elem) : base(elem)
		{
		}

		public override CommandResponse Execute(string username, Config config)
		{
			App.CurAppliance.RemoveRole(Username, Rolename);

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
