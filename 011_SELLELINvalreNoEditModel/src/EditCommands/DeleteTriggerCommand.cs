/*
 * Removes a trigger from an adapter and defines hook methods, all empty here, that subclasses
 * override to clear transaction records, stop or restart log watching, and run extra work on do
 * and undo. The constructor locks the trigger path and queues the trigger itself on StopList. DoIt
 * resolves the adapter, saves the trigger and calls the hooks around its removal. UndoIt re-adds
 * the trigger and calls the matching restart and undo hooks. The log-file hooks run only for
 * triggers whose LogSettings is set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteTriggerCommand : DeleteChildCommand
    {
        protected Trigger deletedTrigger;

        /// <summary>
        /// Overridden to report true for every delete-trigger command.
        /// </summary>
        public override bool ExportLogConfig { get { return true; } }

        public DeleteTriggerCommand(int configVersion, string adapterPath, Trigger trigger)
            : base(configVersion, adapterPath, trigger.Name)
        {

            locks.Add(new Lock(LockType.Trigger, trigger.Path));
            StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, ""));
        }

        public DeleteTriggerCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteTriggerCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Accepts global edit permission, or the edit permission scoped to the adapter path
            // through Permission.BuildName.
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(parentPath, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Adapter parent = config.ResolveAdapter(parentPath);
            if (parent == null)
            {
                SystemLog.Warn("# DeleteTriggerCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!parent.Triggers.Contains(name))
            {
                SystemLog.Warn("# DeleteTriggerCommand failed - " + name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            deletedTrigger = parent.Triggers[name];

            // Records are cleared while the trigger is still in the adapter, before it is removed;
            // the log hook runs after removal.
            BFClearXactRecords(deletedTrigger);
            parent.Triggers.Remove(name);
            if (deletedTrigger.LogSettings != null)
                BFStopWatchingAndDeleteLogFiles(deletedTrigger);

            // The path passed to BFDoIt is the adapter path plus the trigger name; for example,
            // adapter \A and trigger T give \A\T.
            String triggerPath = parentPath + @"\" + name;
            BFDoIt(config, triggerPath);

            SysAuditLog(username + " deleted trigger " + parentPath + @"\" + name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // Undo checks the parent again because it resolves the adapter afresh from config.
            Adapter parent = config.ResolveAdapter(parentPath);
            if (parent == null)
            {
                SystemLog.Warn("# Undo of DeleteTriggerCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // Restores the same object that DoIt saved, so its LogSettings decide whether log
            // watching restarts.
            parent.AddTrigger(deletedTrigger);
            if (deletedTrigger.LogSettings != null)
                BFStartWatchingLogFile(config, deletedTrigger);

            BFUndoIt(config);

            SysAuditLog(username + " undeleted trigger " + parentPath + @"\" + name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// The hooks below do nothing in this class; a subclass overrides only the ones it needs.
        /// </summary>
        protected virtual void BFStartWatchingLogFile(Config config, Trigger trigger)
        {
            // empty body - override if needed
        }

        protected virtual void BFStopWatchingAndDeleteLogFiles(Trigger trigger)
        {
            // empty body - override if needed
        }

        protected virtual void BFClearXactRecords(Trigger trigger)
        {
            // empty body - override if needed
        }

        protected virtual void BFDoIt(Config config, String path)
        {
            // empty body - override if needed
        }

        protected virtual void BFUndoIt(Config config)
        {
            // empty body - override if needed
        }
    }
}
