/*
 * Adds a trigger to an adapter found by path as an undoable edit command. Its empty virtual hooks
 * are left for subclasses to fill with side effects. DoIt links the trigger to its adapter and
 * adds it, starts log watching when the trigger has log settings, then calls BFDoIt. UndoIt
 * reverses this: it clears transaction records and stops log watching while the trigger is still
 * attached, then removes it and runs BFUndoIt. ExportLogConfig reports whether log settings exist.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.EditCommands
{

  public class CreateTriggerCommand : EditChildCommand
  {
    private Trigger trigger;

    public override bool ExportLogConfig
    {
      // True only when the trigger carries log settings; the same test decides whether DoIt and
      // UndoIt touch log watching.
      get { return trigger.LogSettings != null; }
    }

    public Trigger Trigger
    {
      get { return trigger; }
    }

    public CreateTriggerCommand(int configVersion, string adapterPath, Trigger trigger) : base(configVersion, adapterPath)
    {
      this.trigger = trigger;
      string path = adapterPath + "\\" + trigger.Name;
      locks.Add(new Lock(LockType.Trigger, path));
      // Besides the lock, this constructor registers an undo stop entry for the same trigger path,
      // with an empty third value.
      UndoStopList.Add(new StopEntry(StopEntryType.Trigger, path, ""));
    }

    public CreateTriggerCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
    {
      XmlElement tElem = (XmlElement)elem.SelectSingleNode("Trigger");
      if (tElem == null)
      {
        // Accepts either a Trigger or an ETrigger child element, and tries Trigger first.
        tElem = (XmlElement)elem.SelectSingleNode("ETrigger");
      }

      // No adapter is passed here; DoIt sets trigger.Adapter once the adapter path resolves.
      trigger = factory.CreateTrigger(null, tElem);
    }

    // Producces an XmlElement based on the data in this IConfigObject
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = base.Export(doc);
      elem.SetAttribute("Type", "CreateTriggerCommand");
      elem.AppendChild(trigger.Export(doc));
      return elem;
    }


    // Check whether user has sufficient privs to execute this command, return true or false
    public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
    {
      if (provider.CheckPermission(username, Permission.EDIT.Name))
        return true;
      // Without the global edit right, the user needs an edit right scoped by BuildName to the
      // adapter path.
      return provider.CheckPermission(username, Permission.BuildName(parentPath, Permission.EDIT.Name));
    }
    
    // Do the Command, return a CommandResponse
    protected override CommandResponse DoIt(string username, Config config, bool redo)
    {
      Adapter adapter = config.ResolveAdapter(parentPath);
      if (adapter == null)
      {
        SystemLog.Warn("# CreateTriggerCommand failed - parent " + parentPath + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }
      if (adapter.Triggers.Contains(trigger.Name))
      {
        SystemLog.Warn("# CreateTriggerCommand failed - " + trigger.Name + " already exists");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
      }

      // Set before AddTrigger, so the trigger already refers to its adapter when it joins the
      // collection and when the hooks run.
      trigger.Adapter = adapter;

      adapter.AddTrigger(trigger);

      if (trigger.LogSettings != null)
      {
        BFStartWatchingLogFile(config, trigger);
      }

      BFDoIt(config);

      // log
      SysAuditLog(username + " created trigger " + parentPath + "\\" + trigger.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    // Do the opposite of the Command, return a CommandResponse
    protected override CommandResponse UndoIt(string username, Config config)
    {
      Adapter adapter = config.ResolveAdapter(parentPath);
      if (adapter == null)
      {
        SystemLog.Warn("# Undo of CreateTriggerCommand failed - parent " + parentPath + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }

      // Runs before the trigger is removed from the adapter, mirroring the DoIt steps in reverse
      // order.
      BFClearXactRecords(trigger);

      if (trigger.LogSettings != null)
      {
        BFStopWatchingAndDeleteLogFiles(trigger);
      }

      adapter.Triggers.Remove(trigger.Name);
      
      BFUndoIt(config);

      // log
      SysAuditLog(username + " undid creation of trigger " + parentPath + "\\" + trigger.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    protected virtual void BFStartWatchingLogFile(Config config, Trigger trigger)
    {
      
    }

    protected virtual void BFStopWatchingAndDeleteLogFiles(Trigger trigger)
    {
      
    }

    protected virtual void BFClearXactRecords(Trigger trigger)
    {
      
    }

    protected virtual void BFDoIt(Config config)
    {
      
    }

    protected virtual void BFUndoIt(Config config)
    {
      
    }
  }
}
