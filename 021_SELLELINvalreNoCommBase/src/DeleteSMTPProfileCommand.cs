/*
 * Removes one named SMTP profile from a ConfigBase as an undoable edit command, and writes itself
 * to XML. The config-based constructor takes the profile's name and adds a lock on "\" plus that
 * name; the XML constructor restores only the name and adds no lock. DoIt keeps the removed
 * profile in deletedSMTPProfile before taking it out of the config, and UndoIt re-adds that same
 * object. UndoIt therefore depends on a successful DoIt having run earlier on the same instance.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
	public class DeleteSMTPProfileCommand : EditCommand
	{
		private string smtpProfileName;
		protected SMTPProfile deletedSMTPProfile;

		public string SMTPProfileName
		{
			get
			{
				return smtpProfileName;
			}
		}

		public override string URL
		{
			get
			{
				return "/runtime/core/smtp-profile/" + smtpProfileName;
			}
		}

		public override Int32 HTTPMethod
		{
			get
			{
				return 4;
			}
		}

		public DeleteSMTPProfileCommand(ConfigBase cfg, SMTPProfile smtpProfile)
			: base(cfg.ConfigVersion)
		{
			this.smtpProfileName = smtpProfile.Name;
			// The lock path is the name with a leading backslash, so a profile named "Mail1" locks
			// "\Mail1", matching the path text used in the audit messages.
			locks.Add(new Lock(LockType.SMTPPROFILE, "\\" + smtpProfileName));
		}

		public DeleteSMTPProfileCommand(IXmlElement elem)
			: base(elem)
		{
			this.smtpProfileName = elem.GetAttribute("SMTPProfileName");
		}

		public override IXmlElement Export(IXmlDocument doc)
		{
			IXmlElement elem = base.Export(doc);
			elem.SetAttribute("Type", "DeleteSMTPProfileCommand");
			elem.SetAttribute("SMTPProfileName", smtpProfileName);
			return elem;
		}

		public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
		{
			return provider.CheckPermission(username, Permission.EDIT.Name);
		}

		protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
		{
			// A missing name ends the command with ObjectNotFound before anything is removed, so
			// deletedSMTPProfile stays unset and the config is unchanged.
			if (!cfg.SMTPProfiles.Contains(smtpProfileName))
			{
				systemLog.Warn("# DeleteSMTPProfileCommand failed - " + smtpProfileName + " was not found");
				return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
			}

			// The profile must be read before Remove, because after removal the name no longer
			// resolves and UndoIt would have nothing to restore.
			deletedSMTPProfile = cfg.SMTPProfiles[smtpProfileName];
			cfg.SMTPProfiles.Remove(smtpProfileName);

			AuditLog(username + " deleted smtp profile \\" + smtpProfileName);

			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}

		protected override CommandResponse UndoIt(string username, ConfigBase cfg)
		{
			// The object kept by DoIt goes back through AddSMTPProfile rather than through direct
			// collection access, with no check that a profile of that name is absent.
			cfg.AddSMTPProfile(deletedSMTPProfile);

			AuditLog(username + " undeleted smtp profile \\" + smtpProfileName);

			return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
		}
	}
}
