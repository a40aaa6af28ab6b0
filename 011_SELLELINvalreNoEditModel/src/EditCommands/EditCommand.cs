/*
 * Base for configuration edits. Each command carries a config version, lock sets, and stop and
 * clear lists for both the forward and the undo direction. Execute, Undo and Redo each pass the
 * locks and the matching lists to PrepareForEditCommand, run DoIt or UndoIt only if that succeeds,
 * and then release the locks. Commands round-trip through XML, and a static diff turns two
 * exported objects into readable audit text. StopEntry and ClearEntry are the small records held
 * in those lists; they compare by value and serialize to their own XML elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Comm;


namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public abstract class EditCommand : Command
    {
        /// <summary>
        /// Number of names per line in the warning list built by GetStopTriggersWarningList.
        /// </summary>
        private const int stopListRowCount = 3;
        private int configVersion;
        /// <summary>
        /// Locks taken for each run and released afterwards. UIManagedLocks are kept apart and are
        /// only merged into this set after a successful Execute.
        /// </summary>
        protected Set<Lock> locks = new Set<Lock>();
        public Set<Lock> UIManagedLocks = new Set<Lock>();
        /// <summary>
        /// StopList and ClearList go to PrepareForEditCommand for Execute and Redo. The Undo lists
        /// are used for Undo.
        /// </summary>
        public Set<StopEntry> StopList = new Set<StopEntry>();
        public Set<StopEntry> UndoStopList = new Set<StopEntry>();
        public Set<ClearEntry> ClearList = new Set<ClearEntry>();
        public Set<ClearEntry> UndoClearList = new Set<ClearEntry>();

        #region Command overrides

        public override bool NotifyAllClients
        {
            get { return true; }
        }

        public override bool SaveState
        {
            get { return true; }
        }

        protected abstract CommandResponse DoIt(String username, Config config, bool redo);

        protected abstract CommandResponse UndoIt(String username, Config config);

        #endregion

        public virtual bool IsYFCommand
        {
            get { return false; }
        }

        public Set<Lock> Locks
        {
            get { return locks; }
        }

        public bool AnyRunningStopEntries(Config config)
        {
            return GetRunningStopEntries(config).Any();
        }

        public List<StopEntry> GetRunningStopEntriesList(Config config)
        {
            return GetRunningStopEntries(config).ToList();
        }

        public IEnumerable<StopEntry> GetRunningStopEntries(Config config)
        {
            // The query is lazy, so the state of each entry is read from the config every time the
            // result is enumerated.
            return StopList.Where(entry => EntryWithState(config, entry, true));
        }

        public IEnumerable<StopEntry> StoppedStopEntries(Config config)
        {
            return StopList.Where(entry => EntryWithState(config, entry, false));
        }

        /// <summary>
        /// Compares the live state of the object named by the entry. If any step of the lookup
        /// yields null, for example because ExtendedData is not the expected status type and `as`
        /// returns null, the NullReferenceException is caught. The entry then counts as neither
        /// running nor stopped.
        /// </summary>
        bool EntryWithState(Config config, StopEntry entry, bool isRunning)
        {
            try
            {
                switch (entry.Type)
                {
                    case StopEntryType.Project:
                        return (config.Projects[entry.Name].ExtendedData as ProjectStatus).State == (isRunning ? ProjectState.Running : ProjectState.Stopped);
                    case StopEntryType.Endpoint:
                        return (config.ResolveEndpoint(entry.Name).ExtendedData as EndpointSFQStatus).EndpointStatus.State == (isRunning ? Adapters.EndpointState.Running : Adapters.EndpointState.Stopped);
                    case StopEntryType.Trigger:
                        Trigger trigger = config.ResolveTrigger(entry.Name);
                        // A missing trigger is checked explicitly and gives false without relying
                        // on the exception.
                        if (trigger != null)
                            return (trigger.ExtendedData as TriggerStatus).State == (isRunning ? TriggerState.Running : TriggerState.Stopped);
                        return false;
                    default:
                        return false;
                }
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        public int ConfigVersion
        {
            get { return configVersion; }
            set { configVersion = value; }
        }

        public EditCommand(int configVersion)
        {
            this.configVersion = configVersion;
        }

        /// <summary>
        /// ConfigVersion is parsed with the invariant culture to match Export. Each list section is
        /// optional, and a missing wrapper element leaves that set empty.
        /// </summary>
        public EditCommand(XmlElement elem) : base(elem)
        {
            configVersion = int.Parse(elem.GetAttribute("ConfigVersion"), CultureInfo.InvariantCulture);
            foreach (XmlElement lock_ in elem.SelectNodes("Locks/Lock"))
                locks.Add(new Lock(lock_));

            foreach (XmlElement lock_ in elem.SelectNodes("UILocks/Lock"))
                UIManagedLocks.Add(new Lock(lock_));

            foreach (XmlElement stopEntry in elem.SelectNodes("StopEntries/StopEntry"))
                StopList.Add(new StopEntry(stopEntry));

            foreach (XmlElement stopEntry in elem.SelectNodes("UndoStopEntries/StopEntry"))
                UndoStopList.Add(new StopEntry(stopEntry));

            foreach (XmlElement clearEntry in elem.SelectNodes("ClearEntries/ClearEntry"))
                ClearList.Add(new ClearEntry(clearEntry));

            foreach (XmlElement clearEntry in elem.SelectNodes("UndoClearEntries/ClearEntry"))
                UndoClearList.Add(new ClearEntry(clearEntry));
        }

        /// <summary>
        /// An empty set writes no wrapper element, and the XML constructor reads that back as an
        /// empty set.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("ConfigVersion", configVersion.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (locks.Count > 0)
            {
                XmlElement locksElem = doc.CreateElement("Locks");
                elem.AppendChild(locksElem);
                foreach (Lock thisLock in locks)
                    locksElem.AppendChild(thisLock.Export(doc));
            }

            if (UIManagedLocks.Count > 0)
            {
                XmlElement locksElem = doc.CreateElement("UILocks");
                elem.AppendChild(locksElem);
                foreach (Lock thisLock in UIManagedLocks)
                    locksElem.AppendChild(thisLock.Export(doc));
            }

            if (StopList.Count > 0)
            {
                XmlElement stopListElem = doc.CreateElement("StopEntries");
                elem.AppendChild(stopListElem);
                foreach (StopEntry stopEntry in StopList)
                    stopListElem.AppendChild(stopEntry.Export(doc));
            }

            if (UndoStopList.Count > 0)
            {
                XmlElement undoStopListElem = doc.CreateElement("UndoStopEntries");
                elem.AppendChild(undoStopListElem);
                foreach (StopEntry stopEntry in UndoStopList)
                    undoStopListElem.AppendChild(stopEntry.Export(doc));
            }

            if (ClearList.Count > 0)
            {
                XmlElement clearListElem = doc.CreateElement("ClearEntries");
                elem.AppendChild(clearListElem);
                foreach (ClearEntry clearEntry in ClearList)
                    clearListElem.AppendChild(clearEntry.Export(doc));
            }

            if (UndoClearList.Count > 0)
            {
                XmlElement undoClearListElem = doc.CreateElement("UndoClearEntries");
                elem.AppendChild(undoClearListElem);
                foreach (ClearEntry clearEntry in UndoClearList)
                    undoClearListElem.AppendChild(clearEntry.Export(doc));
            }

            return elem;
        }

        /// <summary>
        /// Moves a lock out of the set released after each run. It stays in UIManagedLocks until a
        /// successful Execute merges it back.
        /// </summary>
        public void MoveLockToUIManagedLocks(Lock uiLock)
        {
            UIManagedLocks.Add(uiLock);
            locks.Remove(uiLock);
        }

        #region Apply Commands

        /// <summary>
        /// Executes a command.
        /// </summary>
        /// <param name="username">The current user</param>
        /// <param name="config">The current configuration</param>
        /// <returns>
        /// A command response indicating the status of the command. If there is a mismatch
        /// in versions of structures, one of these structures will have been upgraded
        /// to create a command that should work on the latest version.
        /// </returns>
        public override CommandResponse Execute(String username, Config config)
        {
            // Do the command
            CommandResponse response = config.PrepareForEditCommand(username, this, locks, StopList, ClearList);
            // If preparation does not succeed, its response is returned and DoIt never runs.
            if (response.Status != CommandResponse.CommandStatus.Success)
                return response;

            try
            {
                response = DoIt(username, config, false);
            }
            catch
            {
                // If DoIt throws, the locks are released before the exception is rethrown, and any
                // release conflicts are discarded.
                IList<Lock> releaseConflicts;
                config.LockManager.ReleaseLocks(username, locks, out releaseConflicts);
                throw;
            }

            IList<Lock> conflictLocks;
            // Locks are released whatever DoIt returned. Release conflicts only affect the result
            // when DoIt succeeded: the response then becomes LocksRequired, listing the
            // conflicting locks, even though the edit has already been applied.
            bool unlocked = config.LockManager.ReleaseLocks(username, locks, out conflictLocks);

            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                if (!unlocked)
                    return new ListLocksResponse(CmdId, conflictLocks, CommandResponse.CommandStatus.LocksRequired);

                // After a success, UI-managed locks join the normal set so later Undo and Redo
                // take and release them too. Clearing the set means Export no longer writes a
                // UILocks section.
                foreach (Lock uiLock in UIManagedLocks)
                    locks.Add(uiLock);

                UIManagedLocks.Clear();
            }

            return response;
        }

        /// <summary>
        /// Undoes or executes a command.
        /// </summary>
        /// <param name="username">The current user</param>
        /// <returns>
        /// A command response indicating the status of the command. If there is a mismatch
        /// in versions of structures, one of these structures will have been upgraded
        /// to create a command that should work on the latest version.
        /// </returns>
        public virtual CommandResponse Undo(String username, Config config)
        {
            // Undo prepares with the undo lists. The finally block releases the locks whether
            // UndoIt returns or throws, and the result of the release is not checked.
            CommandResponse response = config.PrepareForEditCommand(username, this, locks, UndoStopList, UndoClearList);
            if (response.Status != CommandResponse.CommandStatus.Success)
                return response;

            try
            {
                response = UndoIt(username, config);
                return response;
            }
            finally
            {
                IList<Lock> conflictLocks;
                config.LockManager.ReleaseLocks(username, locks, out conflictLocks);
            }
        }

        /// <summary>
        /// Redoes or executes a command.
        /// </summary>
        /// <param name="username">The current user</param>
        /// <returns>
        /// A command response indicating the status of the command. If there is a mismatch
        /// in versions of structures, one of these structures will have been upgraded
        /// to create a command that should work on the latest version.
        /// </returns>
        public virtual CommandResponse Redo(String username, Config config)
        {
            // Same preparation as Execute, but DoIt is told this is a redo and UI-managed locks
            // are not merged.
            CommandResponse response = config.PrepareForEditCommand(username, this, locks, StopList, ClearList);
            if (response.Status != CommandResponse.CommandStatus.Success)
                return response;
            try
            {
                response = DoIt(username, config, true);
                return response;
            }
            finally
            {
                IList<Lock> conflictLocks;
                config.LockManager.ReleaseLocks(username, locks, out conflictLocks);
            }
        }

        #endregion

        /// <summary>
        /// By default this adds a single exported element for the command itself.
        /// </summary>
        public virtual void AddYFCommands(Config config, XmlDocument doc, List<XmlElement> yfCmds)
        {
            yfCmds.Add(Export(doc));
        }

        /// <summary>
        /// Both values are exported into separate documents and then diffed, starting from the old
        /// root's name as the path.
        /// </summary>
        public static string GenerateAuditLogChanges(IXMLExportable oldValue, IXMLExportable newValue)
        {
            XmlDocument d1 = new XmlDocument();
            XmlElement e1 = oldValue.Export(d1);
            XmlDocument d2 = new XmlDocument();
            XmlElement e2 = newValue.Export(d2);

            StringBuilder buf = new StringBuilder();
            String path = e1.Name;
            DoXMLDiff(buf, e1, e2, path);
            return buf.ToString();
        }

        /// <summary>
        /// Compares attributes, then child elements matched by name and position, then CDATA
        /// sections, and recurses into matched children. If old has three Endpoint children and new
        /// has two, it reports "Removed element Adapter/Endpoint[3]" and diffs the first two under
        /// Adapter/Endpoint[1] and Adapter/Endpoint[2]. Positions are 1-based.
        /// </summary>
        public static void DoXMLDiff(StringBuilder buf, XmlElement oldElem, XmlElement newElem, String path)
        {
            // Loop through each attribute on the old element and see if the new element has a changed value
            foreach (XmlAttribute attr in oldElem.Attributes)
            {
                String newAttrValue = newElem.GetAttribute(attr.Name);
                // A missing attribute and an empty one are treated alike. Old Timeout="5" with no
                // Timeout in the new element is reported as removed, and "5" to "10" is reported
                // as changed.
                if (String.IsNullOrEmpty(newAttrValue) && !String.IsNullOrEmpty(attr.Value))
                {
                    buf.Append("Removed attr " + attr.Name + " from " + path + "\n");
                }
                else if (newAttrValue != attr.Value)
                {
                    buf.Append("Changed " + path + " " + attr.Name + " from " + attr.Value + " to " + newAttrValue + "\n");
                }
            }

            // Now loop through the new element's attributes and check for ones that were added
            foreach (XmlAttribute attr in newElem.Attributes)
            {
                // An attribute counts as added only if it is non-empty and the old element lacks
                // it or has it empty, so changes already reported above are not repeated.
                if (!String.IsNullOrEmpty(attr.Value) && String.IsNullOrEmpty(oldElem.GetAttribute(attr.Name)))
                {
                    buf.Append("Added attr " + attr.Name + "=" + attr.Value + " to " + path + "\n");
                }
            }

            // Get the unique element names of elements in each node
            Set<String> childNames = new Set<String>();
            List<XmlCDataSection> oldCElems = new List<XmlCDataSection>();
            List<XmlCDataSection> newCElems = new List<XmlCDataSection>();
            // Only CDATA sections and element children are collected. Text nodes and comments are
            // ignored.
            foreach (XmlNode node in oldElem.ChildNodes)
            {
                XmlCDataSection cData = node as XmlCDataSection;
                if (cData != null)
                    oldCElems.Add(cData);
                else
                {
                    XmlElement childElem = node as XmlElement;
                    if (childElem != null)
                        childNames.Add(childElem.Name);
                }
            }
            foreach (XmlNode node in newElem.ChildNodes)
            {
                XmlCDataSection cData = node as XmlCDataSection;
                if (cData != null)
                    newCElems.Add(cData);
                else
                {
                    XmlElement childElem = node as XmlElement;
                    if (childElem != null)
                        childNames.Add(childElem.Name);
                }
            }

            // Compare child elements with the same name
            foreach (String childName in childNames)
            {
                String childPath = path + "/" + childName;
                // SelectNodes with a bare name selects the direct children with that name, in
                // document order.
                XmlNodeList oldList = oldElem.SelectNodes(childName);
                XmlNodeList newList = newElem.SelectNodes(childName);
                // Old children at positions beyond the new count are reported as removed, and the
                // loop below reports the opposite case as added.
                for (int i = newList.Count; i < oldList.Count; i++)
                {
                    buf.Append("Removed element " + childPath + "[" + (i + 1).ToString() + "]:\n" + oldList[i].OuterXml + "\n");
                }
                for (int i = oldList.Count; i < newList.Count; i++)
                {
                    buf.Append("Added element " + childPath + "[" + (i + 1).ToString() + "]:\n" + newList[i].OuterXml + "\n");
                }
                int count = Math.Min(oldList.Count, newList.Count);
                for (int i = 0; i < count; i++)
                {
                    DoXMLDiff(buf, oldList[i] as XmlElement, newList[i] as XmlElement, childPath + "[" + (i + 1).ToString() + "]");
                }
            }

            // Compare CData elements
            if (oldCElems.Count > newCElems.Count)
                buf.Append("Deleted one or more CDATA elements");
            else if (oldCElems.Count < newCElems.Count)
                buf.Append("Added one or more CDATA element");
            else
            {
                for (int j = 0; j < oldCElems.Count; j++)
                {
                    XmlCDataSection oldCE = oldCElems[j];
                    XmlCDataSection newCE = newCElems[j];
                    if (oldCE.Value != newCE.Value)
                    {
                        buf.Append("CDATA element at " + path + " changed from " + oldCE.Value + " to " + newCE.Value + "\n");
                    }
                }
            }
        }

        /// <summary>
        /// Joins the names of running stop entries, with a line break after every third name. For
        /// five entries A to E this gives "A, B, C,\nD, E": the break condition stops after E, and
        /// i = 3 triggers ",\n". With no running entries it returns an empty string. Any, Count and
        /// the loop each re-run the lazy state query.
        /// </summary>
        public String GetStopTriggersWarningList(Config config)
        {
            IEnumerable<StopEntry> runningEntries = GetRunningStopEntries(config);
            if (!runningEntries.Any()) return "";

            String stopList = "";
            int i = 0;
            int count = runningEntries.Count();
            foreach (StopEntry runningEntry in runningEntries)
            {
                stopList += runningEntry.Name;

                i++;
                if (i == count) break;

                if ((i % stopListRowCount) == 0)
                {
                    stopList += ",\n";
                }
                else
                {
                    stopList += ", ";
                }
            }
            return stopList;
        }
    }

    /// <summary>
    /// Name is where the object is stopped, and RestartName is where it is started again after the
    /// edit; they differ when the edit renames the object. Equality compares all three fields. The
    /// hash uses only Type and Name, which still agrees with Equals because equal entries share
    /// both.
    /// </summary>
    public class StopEntry
    {
        public StopEntryType Type;
        public String Name;
        public String RestartName;

        public StopEntry(StopEntryType type, String name, String restartName)
        {
            Type = type;
            Name = name;
            RestartName = restartName;
        }

        public StopEntry(XmlElement elem)
        {
            // Type is read back by parsing the enum name that Export writes with Type.ToString().
            Type = (StopEntryType)Enum.Parse(typeof(StopEntryType), elem.GetAttribute("Type"));
            Name = elem.GetAttribute("Name");
            RestartName = elem.GetAttribute("RestartName");
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("StopEntry");
            elem.SetAttribute("Type", Type.ToString());
            elem.SetAttribute("Name", Name);
            elem.SetAttribute("RestartName", RestartName);
            return elem;
        }

        public override bool Equals(object obj)
        {
            StopEntry o = (StopEntry)obj;
            return Type == o.Type && Name == o.Name && RestartName == o.RestartName;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() + Name.GetHashCode();
        }
    }

    /// <summary>
    /// Equality and hash both use only MessagePath, so two entries for the same message path are
    /// equal.
    /// </summary>
    public class ClearEntry
    {
        public String MessagePath;

        public ClearEntry(String messagePath)
        {
            this.MessagePath = messagePath;
        }

        public ClearEntry(XmlElement elem)
        {
            MessagePath = elem.GetAttribute("MessagePath");
        }

        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("ClearEntry");
            elem.SetAttribute("MessagePath", MessagePath);
            return elem;
        }

        public override bool Equals(object obj)
        {
            ClearEntry other = (ClearEntry)obj;
            return (MessagePath == other.MessagePath);
        }

        public override int GetHashCode()
        {
            return MessagePath.GetHashCode();
        }
    }
}
