/*
 * Answers a clear-SFQ command with a success response carrying its own command id, and changes no
 * UI or config state.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
	public class UIClearSFQCommand : ClearSFQCommand
	{
		public UIClearSFQCommand (XmlElement elem) : base(elem) {}

		public override CommandResponse Execute(string username, Config config)
		{
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
