/*
 * Replaces the configuration's ControlStatus with new settings and writes an audit line describing
 * them. DoIt saves the current ControlStatus in oldSettings just before replacing it, and UndoIt
 * puts that saved object back, so undo restores whatever DoIt captured on this same instance. Only
 * NewSettings is written to and read from XML. Editing needs the EDIT_DEVTREE permission.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
	public class EditControlStatusCommand : EditCommand
	{
		protected ControlStatus oldSettings;
		public ControlStatus NewSettings;

		public EditControlStatusCommand(Config config, ControlStatus newSettings)
			: base(config.ConfigVersion)
		{
			this.NewSettings = newSettings;
		}

		public EditControlStatusCommand(XmlElement elem)
			: base(elem)
		{
			XmlElement newControlStatus = elem.SelectSingleNode("ControlStatus") as XmlElement;
			NewSettings = new ControlStatus(newControlStatus);
		}

		public override XmlElement Export(XmlDocument doc)
		{
			XmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "EditControlStatusCommand");

			elem.AppendChild(NewSettings.Export(doc));

			return elem;
		}

		#region Command overrides

		public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
		{
			return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
		}

		protected override CommandResponse DoIt(string username, Config config, bool redo)
		{
			oldSettings = config.ControlStatus;
			return UpdateState(username, config, NewSettings);
		}

		protected override CommandResponse UndoIt(string username, Config config)
		{
			return UpdateState(username, config, oldSettings);
		}

		#endregion


		/// <summary>
		/// The audit text always names the method. Scan period and the status and control tag paths
		/// are added only when the method is TAG.
		/// </summary>
		CommandResponse UpdateState(String username, Config config, ControlStatus updatedSettings)
		{
			config.ControlStatus = updatedSettings;

			String auditAction = username + " edited supervisory controller settings (Method = " + updatedSettings.Method.ToString();
			if (updatedSettings.Method == ControlStatus.ControlMethod.TAG)
					auditAction += ", ScanPeriod=" + updatedSettings.ScanPeriod + ", StatusTag=" + updatedSettings.StatusTagPath + ", ControlTag=" + updatedSettings.ControlTagPath;
			SysAuditLog(auditAction + ")");
			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}

	}

}
