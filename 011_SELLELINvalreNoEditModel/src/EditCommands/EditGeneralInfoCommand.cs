/*
 * Swaps the Config's GeneralInfo object for a new one, and can put the previous one back; both
 * directions need the ADMIN permission.
 */
using System;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
	public class EditGeneralInfoCommand : EditCommand
	{
		public GeneralInfo Info;
		private GeneralInfo oldInfo;

		public EditGeneralInfoCommand(int configVersion, GeneralInfo info)
			: base(configVersion)
		{
			Info = info;
		}

		public EditGeneralInfoCommand(XmlElement elem)
			: base(elem)
		{
			Info = new GeneralInfo((XmlElement)elem.SelectSingleNode("GeneralInfo"));
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "EditGeneralInfoCommand");

			// Only the new info is written out, so oldInfo is not part of the XML form.
			XmlElement elem_info = Info.Export(doc);
			elem.AppendChild(elem_info);

			return elem;
		}

		public override bool CheckPermissions(string username, Security.ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Security.Permission.ADMIN.Name);
		}

		protected override Comm.CommandResponse DoIt(string username, Config config, bool redo)
		{
			// The replaced object is kept in oldInfo and UndoIt restores it from there, so undo
			// depends on DoIt having run on this same instance.
			oldInfo = config.GeneralInfo;
			config.GeneralInfo = Info;

			SysAuditLog(username + " edited general appliance information");

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}

		protected override Comm.CommandResponse  UndoIt(string username, Config config)
		{
			config.GeneralInfo = oldInfo;

			SysAuditLog(username + " undid edit of general appliance information");

			return new Comm.CommandResponse(CmdId, Comm.CommandResponse.CommandStatus.Success);
		}
	}
}
