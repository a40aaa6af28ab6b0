/*
 * Disconnects from the appliance, tells the user the transaction configuration was restored, and
 * returns Success; neither argument is used.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    internal class UIReconfigureCommand : ReconfigureCommand
    {
        public UIReconfigureCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override CommandResponse Execute(string username, Config config)
        {
            AppContainer.CurAppliance.Disconnect();
            AppContainer.ShowMessageBox ("The transaction configuration was restored.", "Information");
            return new CommandResponse (CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
