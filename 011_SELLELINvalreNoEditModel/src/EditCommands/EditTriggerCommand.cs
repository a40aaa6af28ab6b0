/*
 * Changes one trigger under an adapter as an undoable command, updating its settings in place and
 * optionally renaming it. The constructor stores the adapter path and both settings snapshots,
 * takes locks and fills the stop lists; the XML constructor and Export round-trip the path and the
 * snapshots. DoIt and UndoIt both call UpdateState with the snapshots in opposite order, so undo
 * renames back and restores the old settings. UpdateState resolves the adapter, checks names, then
 * calls the empty BF hooks around CopySettings so a subclass can stop and restart log watching and
 * clear records.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class EditTriggerCommand : EditCommand
    {
        #region Private members

        private string parentPath;
        private Trigger oldSettings;
        private Trigger newSettings;
        /// <summary>
        /// Set by UpdateState to the live trigger found in the adapter once the parent and name
        /// checks pass; a call that fails early leaves it unchanged.
        /// </summary>
        public Trigger editedTrigger;

        #endregion

        #region Public properties

        public override bool ExportLogConfig
        {
            get { return true; }
        }
        
        public Trigger OldSettings
        {
            get { return oldSettings; }
        }

        public Trigger NewSettings
        {
            get { return newSettings; }
        }

        public string ParentPath
        {
            get { return parentPath; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Each path is adapterPath, a backslash and the trigger name. With adapterPath \P\A, old
        /// name T1 and new name T2, it locks \P\A\T1 and \P\A\T2, the stop entry maps \P\A\T1 to
        /// \P\A\T2, and the undo entry maps them back. Without a rename only one lock is added, and
        /// both stop entries carry the same path twice.
        /// </summary>
        public EditTriggerCommand(int configVersion, string adapterPath, Trigger oldSettings, Trigger newSettings) : base(configVersion)
        {
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;
            this.parentPath = adapterPath;

            string prefix = adapterPath + "\\";
            string oldPath = prefix + oldSettings.Name;
            string newPath = prefix + newSettings.Name;

            this.locks.Add(new Lock(LockType.Trigger, oldPath));

            if (newSettings.Name != oldSettings.Name)
            {
                this.locks.Add(new Lock(LockType.Trigger, newPath));
            }

            StopList.Add(new StopEntry(StopEntryType.Trigger, oldPath, newPath));
            UndoStopList.Add(new StopEntry(StopEntryType.Trigger, newPath, oldPath));
        }

        /// <summary>
        /// Reads child elements named Trigger, or ETrigger when there are none. The first element
        /// is the old settings and the second the new, matching the order in which Export appends
        /// them.
        /// </summary>
        public EditTriggerCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
        {
            parentPath = elem.GetAttribute("ParentPath");

            XmlNodeList triggerElems = elem.SelectNodes("Trigger");
            if (triggerElems.Count == 0)
                triggerElems = elem.SelectNodes("ETrigger");

            oldSettings = factory.CreateTrigger(null, (XmlElement)triggerElems[0]);
            newSettings = factory.CreateTrigger(null, (XmlElement)triggerElems[1]);
        }

        #endregion

        #region Public functions

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditTriggerCommand");
            elem.SetAttribute("ParentPath", parentPath);
            XmlElement oldElem = oldSettings.Export(doc);
            elem.AppendChild(oldElem);
            XmlElement newElem = newSettings.Export(doc);
            elem.AppendChild(newElem);
            return elem;
        }

        /// <summary>
        /// Allows the user with either the global edit permission or an edit permission built from
        /// the adapter path.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
            {
                return true;
            }
            else if (provider.CheckPermission(username, Permission.BuildName(parentPath, Permission.EDIT.Name)))
            {
                return true;
            }

            return false;
        }

        #endregion


        #region Protected functions

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            return UpdateState(username, config, oldSettings, newSettings);
        }


        /// <summary>
        /// Swaps the snapshots, so UpdateState looks the trigger up under the new name and copies
        /// the old settings back onto it.
        /// </summary>
        protected override CommandResponse UndoIt(string username, Config config)
        {
            return UpdateState(username, config, newSettings, oldSettings);
        }

        #endregion

        #region Private functions

        private CommandResponse UpdateState(string username, Config config, Trigger prevSettings, Trigger updatedSettings)
        {
            // A missing adapter, a missing trigger or, on rename, a taken target name each return
            // a failure status before anything is changed, so a failed call leaves the config as
            // it was.
            Adapter adapter = config.ResolveAdapter(parentPath);
            if (adapter == null)
            {
                Command.SystemLog.Warn("# EditTriggerCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            else if (!adapter.Triggers.Contains(prevSettings.Name))
            {
                Command.SystemLog.Warn("# EditTriggerCommand failed - " + prevSettings.Name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            Trigger trig = adapter.Triggers[prevSettings.Name];
            editedTrigger = trig;
            // For a same-name edit, log watching stops and files are deleted when logging is
            // turned off entirely. Watching stops without deleting when logging stays on but
            // neither SMTP nor FTP settings remain. Records are cleared and settings copied before
            // watching restarts for any new log settings.
            if (prevSettings.Name == updatedSettings.Name)
            {
                // stop watching files if logging has been turned off
                if (prevSettings.LogSettings != null)
                {
                    if (updatedSettings.LogSettings == null)
                    {
                        BFStopWatchingLogFiles(trig, true);
                    }
                    else if (updatedSettings.LogSettings.SmtpSettings == null && updatedSettings.LogSettings.FTPSettings == null)
                    {
                        BFStopWatchingLogFiles(trig, false);
                    }
                }

                BFClearXactRecords(trig);

                trig.CopySettings(updatedSettings);

                if (updatedSettings.LogSettings != null)
                {
                    BFStartWatchingLogFile(config, trig);
                }
            }
            else
            {
                if (adapter.Triggers.Contains(updatedSettings.Name))
                {
                    Command.SystemLog.Warn("# EditTriggerCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }

                BFClearXactRecords(trig);

                // disconnect background watchers from existing object
                if (prevSettings.LogSettings != null)
                {
                    BFStopWatchingLogFiles(trig, true);
                }

                // remove and rename the existing object
                adapter.Triggers.Remove(prevSettings.Name);
                // The removal uses prevSettings.Name, and AddTrigger receives the trigger only
                // after CopySettings has applied updatedSettings.
                trig.CopySettings(updatedSettings);

                // reinsert the object
                adapter.AddTrigger(trig);

                if (updatedSettings.LogSettings != null)
                {
                    BFStartWatchingLogFile(config, trig);
                }
            }

            // The trigger is named by its previous name, with the new one appended on rename, e.g.
            // "edited trigger \P\A\T1 and renamed to T2", followed by the field changes.
            String auditMsg = username + " edited trigger " + parentPath + "\\" + prevSettings.Name;
            if (prevSettings.Name != updatedSettings.Name)
                auditMsg += " and renamed to " + updatedSettings.Name;
            
            BFUpdateAdvancedStatus(config, prevSettings, updatedSettings);

            SysAuditLog(auditMsg + "\n" + GenerateAuditLogChanges(prevSettings, updatedSettings));

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// These hooks do nothing here. UpdateState calls them at fixed points so a subclass can
        /// add log watching, record clearing and status updates.
        /// </summary>
        protected virtual void BFStartWatchingLogFile(Config config, Trigger trigger) { }

        protected virtual void BFStopWatchingLogFiles(Trigger trigger, bool deleteFiles) { }

        protected virtual void BFClearXactRecords(Trigger trigger) { }

        protected virtual void BFUpdateAdvancedStatus(Config config, Trigger prevSettings, Trigger updatedSettings) { }

        #endregion
    }
}
