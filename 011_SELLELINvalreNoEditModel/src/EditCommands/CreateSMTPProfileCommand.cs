/*
 * Creates an SMTP profile in the config as an undoable edit command, and round-trips it through an
 * XML element that holds an SMTPProfile child. DoIt refuses a name that is already present and
 * otherwise adds the profile object itself. UndoIt removes it by name. Only the constructor taking
 * a Config reads its version and registers a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.EditCommands
{

  public class CreateSMTPProfileCommand : EditCommand
  {
    private SmtpProfile smtpProfile;

    public SmtpProfile SMTPProfile
    {
      get { return smtpProfile; }
    }

    public CreateSMTPProfileCommand(Config config, SmtpProfile smtpProfile) : base (config.ConfigVersion)
    {
      this.smtpProfile = smtpProfile;
      // The lock key is the name behind a backslash, so a profile "Mail" locks "\Mail", the same
      // form used in the audit text.
      locks.Add(new Lock(LockType.SMTPProfile, "\\" + smtpProfile.Name));
    }

    public CreateSMTPProfileCommand(XmlElement elem) : base(elem)
    {
      XmlElement p = (XmlElement) elem.SelectSingleNode("SMTPProfile");
      // The profile is built by its own XML constructor, not through a factory as in the project
      // and schema commands.
      smtpProfile = new SmtpProfile(p);
    }

    // Producces an XmlElement based on the data in this IConfigObject
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = base.Export(doc);
      elem.SetAttribute("Type", "CreateSMTPProfileCommand");
      elem.AppendChild(smtpProfile.Export(doc));
      return elem;
    }


    // Check whether user has sufficient privs to execute this command, return true or false
    public override bool CheckPermissions (string username, ISecurityProvider provider, Config config)
    {
      return provider.CheckPermission(username, Permission.EDIT.Name);
    }
    
    // Do the Command, return a CommandResponse
    protected override CommandResponse DoIt(string username, Config config, bool redo)
    {
      // Only the name is checked; a duplicate returns ObjectAlreadyExists and writes a warning but
      // no audit entry.
      if (config.SMTPProfiles.Contains(smtpProfile.Name))
      {
        SystemLog.Warn("# CreateSMTPProfileCommand failed - " + smtpProfile.Name + " already exists");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
      }

      // The instance held by the command is added directly, not cloned, so the command and the
      // config share it.
      config.AddSMTPProfile(smtpProfile);

      // log
      SysAuditLog(username + " created smtp profile \\" + smtpProfile.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    // Do the opposite of the Command, return a CommandResponse
    protected override CommandResponse UndoIt(string username, Config config)
    {
      config.SMTPProfiles.Remove(smtpProfile.Name);

      // log
      SysAuditLog(username + " undid creation of smtp profile \\" + smtpProfile.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }
  }
}
