/*
 * Reloads the appliance's online configuration after a reconfigure, rebinds the details view, and
 * tells the user the configuration was restored.
 */
using SELLELIN.valreNo.EditModel.Comm;
using System.Windows;
using System.Xml;

namespace SELLELIN.valreNo.valreNoManager.ManagerCommands
{
	class ManagerReconfigureCommand : ReconfigureCommand
	{

		public ManagerReconfigureCommand(XmlElement elem)
			: base(elem)
		{
		}

		public override CommandResponse Execute(string username, EditModel.Config config)
		{
			// Unload runs before load, so the freshly loaded online config replaces the old one.
			App.CurAppliance.UnloadConfig();
			App.CurAppliance.LoadOnlineConfig(App.MainWindow.Dispatcher);
			// Clearing Appliance first means the next assignment is a change from null rather than
			// setting the same object again.
			App.MainWindow.ApplianceDetails.Appliance = null;
			App.MainWindow.ApplianceDetails.Appliance = App.CurAppliance;

			App.ShowMessageBox("The transaction configuration was restored.",
									"Information",
									MessageBoxButton.OK,
									MessageBoxImage.Asterisk,
									MessageBoxResult.OK);

			return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
