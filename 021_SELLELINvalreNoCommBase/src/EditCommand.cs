using System;
using System.Collections.Generic;
using System.Linq;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Base for undoable edits that take locks and check stop and clear entries before they run,
    /// then release the locks afterwards.
    /// </summary>
    public abstract class EditCommand : UndoableCommand
    {
        /// <summary>
        /// Set of locks that are required to execute this command
        /// </summary>
        protected Set<Lock> locks = new Set<Lock>();
        
        /// <summary>
        /// Locks required by the plan belonging to this command
        /// Used only by UI side
        /// </summary>
        public Set<Lock> UIManagedLocks = new Set<Lock>();

        /// <summary>
        ///  StopList and ClearList define the list of triggers and clears belonging to this command.
        /// </summary>
        public Set<StopEntry> StopList = new Set<StopEntry>();
        /// <summary>
        /// Used by Undo in place of StopList, so an undo can be checked against a different set of
        /// stop entries.
        /// </summary>
        public Set<StopEntry> UndoStopList = new Set<StopEntry>();

        public Set<ClearEntry> ClearList = new Set<ClearEntry>();
        /// <summary>
        /// Used by Undo in place of ClearList.
        /// </summary>
        public Set<ClearEntry> UndoClearList = new Set<ClearEntry>();

        /// <summary>
        /// A stop Trigger should send a warning if the entry is in the list of stopEntries
        /// If more than three stopEntries are present warnings should wrap up to the next line
        /// </summary>
        private const int stopListRowCount = 3;

        /// <summary>
        /// Mainly for IHM use
        /// </summary>
        public Set<Lock> Locks
        {
            get { return locks; }
        }

        public override bool NotifyAllClients
        {
            get
            {
                return true;
            }
        }

        public override bool SaveState
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsYFCommand
        {
            get
            {
                return false;
            }
        }

        public EditCommand(int configVersion)
            : base(configVersion)
        {
            
        }

        public EditCommand(IXmlElement elem)
            : base(elem)
        {
            // Each list is read from its own wrapper element, and a missing wrapper gives an empty
            // set; Export leaves out the wrapper when a set is empty, so the two match.
            IXmlNodeList lockNodes = elem.SelectNodes("Locks/Lock");
            foreach (IXmlElement lockElement in lockNodes)
            {
                locks.Add(new Lock(lockElement));
            }

            lockNodes = elem.SelectNodes("UILocks/Lock");
            foreach (IXmlElement lockElement in lockNodes)
            {
                UIManagedLocks.Add(new Lock(lockElement));
            }

            IXmlNodeList stopNodes = elem.SelectNodes("StopEntries/StopEntry");

            foreach (IXmlElement stopElement in stopNodes)
            {
                StopList.Add(new StopEntry(stopElement));
            }

            stopNodes = elem.SelectNodes("UndoStopEntries/StopEntry");

            foreach (IXmlElement stopElement in stopNodes)
            {
                UndoStopList.Add(new StopEntry(stopElement));
            }

            IXmlNodeList clearNodes = elem.SelectNodes("ClearEntries/ClearEntry");

            foreach (IXmlElement clearElement in clearNodes)
            {
                ClearList.Add(new ClearEntry(clearElement));
            }

            clearNodes = elem.SelectNodes("UndoClearEntries/ClearEntry");

            foreach (IXmlElement clearElement in clearNodes)
            {
                UndoClearList.Add(new ClearEntry(clearElement));
            }
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);

            // Empty sets write no wrapper element at all, which keeps the exported XML small; the
            // constructor reads a missing wrapper back as empty.
            if (locks.Count > 0)
            {
                IXmlElement lElem = doc.CreateElement("Locks");
                elem.AppendChild(lElem);
                foreach (Lock l in locks)
                {
                    lElem.AppendChild(l.Export(doc));
                }
            }

            if (UIManagedLocks.Count > 0)
            {
                IXmlElement lElem = doc.CreateElement("UILocks");
                elem.AppendChild(lElem);
                foreach (Lock l in UIManagedLocks)
                {
                    lElem.AppendChild(l.Export(doc));
                }
            }

            if (StopList.Count > 0)
            {
                IXmlElement sElem = doc.CreateElement("StopEntries");
                elem.AppendChild(sElem);
                foreach (StopEntry se in StopList)
                {
                    sElem.AppendChild(se.Export(doc));
                }
            }

            if (UndoStopList.Count > 0)
            {
                IXmlElement sElem = doc.CreateElement("UndoStopEntries");
                elem.AppendChild(sElem);
                foreach (StopEntry se in UndoStopList)
                {
                    sElem.AppendChild(se.Export(doc));
                }
            }

            if (ClearList.Count > 0)
            {
                IXmlElement cElem = doc.CreateElement("ClearEntries");
                elem.AppendChild(cElem);
                foreach (ClearEntry ce in ClearList)
                {
                    cElem.AppendChild(ce.Export(doc));
                }
            }

            if (UndoClearList.Count > 0)
            {
                IXmlElement cElem = doc.CreateElement("UndoClearEntries");
                elem.AppendChild(cElem);
                foreach (ClearEntry ce in UndoClearList)
                {
                    cElem.AppendChild(ce.Export(doc));
                }
            }

            return elem;
        }

        /// <summary>
        /// Mainly for IHM use
        /// </summary>
        public void MoveLockToUIManagedLocks(Lock uiLock)
        {
            // Added to the UI set before it is removed from the command set, so the lock is in at
            // least one set at every point in between.
            this.UIManagedLocks.Add(uiLock);
            this.locks.Remove(uiLock);
        }

        /// <summary>
        /// Indicates of one running Stop Entry matches any of the entries in this Command between the start and plan/steady
        /// Called in the IHM
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool AnyRunningStopEntries(ConfigBase config)
        {
            if (null == config)
            {
                return false;
            }

            // A null config gives false here, whereas GetRunningStopEntries gives null for the
            // same input.
            IEnumerable<StopEntry> runningStopEntries = StopList.Where(entry => config.EntryWithState(entry, true));

            return runningStopEntries.Any();
        }

        /// <summary>
        /// Get a list of entries in the list that match any of the entries in this Command between the start and plan/steady
        /// Called in the IHM
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public List<StopEntry> GetRunningStopEntriesList(ConfigBase config)
        {
            IEnumerable<StopEntry> ret = GetRunningStopEntries(config);
            if (null != ret)
            {
                return ret.ToList();
            }
            return null;
        }

        /// <summary>
        ///  Get a list of entries in the list that match any of the entries in this Command between the start and plan/steady.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public IEnumerable<StopEntry> GetRunningStopEntries(ConfigBase config)
        {
            if (null == config)
            {
                return null;
            }

            // The query is lazy: EntryWithState is evaluated on each enumeration, so callers that
            // enumerate twice ask the config twice.
            return StopList.Where(entry => config.EntryWithState(entry, true));
        }

        /// <summary>
        /// Get a list of entries in the list that match any of the entries in this Command between the start and plan/steady;
        /// only the stopped entries
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public IEnumerable<StopEntry> StoppedStopEntries(ConfigBase config)
        {
            if (null == config)
            {
                return null;
            }

            return StopList.Where(entry => config.EntryWithState(entry, false));
        }

        public override CommandResponse Execute(string username, ConfigBase cfg)
        {
            // The locks, stop list and clear list are checked first, and any status other than OK
            // is returned as is, before DoIt runs.
            CommandResponse rsp = cfg.PrepareForEditCommand(username, this, locks, StopList, ClearList);

            if (CommandResponse.CommandStatus.Success != rsp.Status)
            {
                return rsp;
            }

            // If DoIt throws, the locks are released before the exception is passed on.
            try
            {
                rsp = DoIt(username, cfg, false);
            }
            catch
            {
                IList<Lock> unreleasedLocks;
                cfg.LockManager.ReleaseLocks(username, locks, out unreleasedLocks);
                throw;
            }

            IList<Lock> skippedLocks;
            // Locks are released whether DoIt succeeded or not; the result only matters when DoIt
            // returned OK.
            bool result = cfg.LockManager.ReleaseLocks(username, locks, out skippedLocks);

            if (rsp.Status == CommandResponse.CommandStatus.Success)
            {
                if (!result)
                {
                    // The edit has already been applied at this point, but the caller is told
                    // which locks could not be released.
                    return new ListLocksResponse(CmdId, skippedLocks, CommandResponse.CommandStatus.LocksRequired);
                }

                // move UI managed locks to the command locks after successful command execution
                foreach (Lock lck in UIManagedLocks)
                {
                    // UI-managed locks join the command locks only after a successful run, so Undo
                    // and Redo of this command take them too.
                    locks.Add(lck);
                }
                UIManagedLocks.Clear();
            }

            return rsp;
        }

        public override CommandResponse Undo(string username, ConfigBase cfg)
        {
            CommandResponse rsp = cfg.PrepareForEditCommand(username, this, locks, UndoStopList, UndoClearList);

            if (CommandResponse.CommandStatus.Success != rsp.Status)
            {
                return rsp;
            }

            try
            {
                // The finally block releases the locks even when UndoIt throws; the result of the
                // release is ignored here.
                return UndoIt(username, cfg);
            }
            finally
            {
                IList<Lock> skippedLocks;
                cfg.LockManager.ReleaseLocks(username, locks, out skippedLocks);
            }
        }

        public override CommandResponse Redo(string username, ConfigBase cfg)
        {
            CommandResponse rsp = cfg.PrepareForEditCommand(username, this, locks, StopList, ClearList);

            if (CommandResponse.CommandStatus.Success != rsp.Status)
            {
                return rsp;
            }

            try
            {
                // redo is true, so DoIt can tell a replay apart from a first execution.
                return DoIt(username, cfg, true);
            }
            finally
            {
                IList<Lock> skippedLocks;
                cfg.LockManager.ReleaseLocks(username, locks, out skippedLocks);
            }
        }

        protected abstract CommandResponse DoIt(string username, ConfigBase cfg, bool redo);

        protected abstract CommandResponse UndoIt(string username, ConfigBase cfg);

        public virtual void AddYFCommands(ConfigBase cfg, IXmlDocument doc, List<IXmlElement> yfCmds)
        {
            // By default the command contributes only its own export; overrides can add more
            // elements.
            yfCmds.Add(Export(doc));
        }

        public string GetStopTriggersWarningList(ConfigBase config)
        {
            IEnumerable<StopEntry> runningEntries = GetRunningStopEntries(config);
            if (null == runningEntries || !runningEntries.Any())
            {
                return "";
            }

            string warnings = "";
            int i = 0;
            // Count() and the foreach each re-run the lazy query against the config.
            int totalCount = runningEntries.Count();
            foreach (var entry in runningEntries)
            {
                warnings += entry.Name;
                i++;
                // Stops before adding a separator after the last name.
                if (i == totalCount)
                {
                    break;
                }

                // Starts a new line after every third name. Example: five names give "a, b, c,\nd,
                // e".
                if (0 == i % stopListRowCount)
                {
                    warnings += ",\n";
                }
                else
                {
                    warnings += ", ";
                }
            }

            return warnings;
        }
    }
}
