/*
 * Hands the network settings carried by the command to the main window's UpdateNetworkSettings and
 * then reports success; the passed config is not used.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerConfigureNetworkSettingsCommand : ConfigureNetworkSettingsCommand
	{
		public ManagerConfigureNetworkSettingsCommand(XmlElement elem)
			: base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			App.MainWindow.UpdateNetworkSettings(Settings);

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
