/*
 * Edits an adapter inside a named project, optionally renaming it, and keeps both the old and the
 * new adapter so the change can be applied, undone and saved as XML. The first constructor works
 * out, before anything runs, which locks to take and which endpoints and triggers must be stopped
 * and then restarted under their new paths. DoIt and UndoIt both call UpdateState, with the two
 * settings objects in opposite order. On a rename, UpdateState takes the adapter out under its old
 * name, copies the new settings into it and adds it back. Around that step it calls empty virtual
 * hooks, so a subclass can move queues, log watchers and certificate paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class EditAdapterCommand : EditCommand
    {
        public String ProjectName;
        protected Adapter oldSettings, newSettings;

        /// <summary>
        /// True only when the adapter's name changes, for example "A" renamed to "B".
        /// </summary>
        public override bool ExportLogConfig
        {
            get { return oldSettings.Name != newSettings.Name; }
        }

        public Adapter OldSettings
        {
            get {return oldSettings; }
        }

        public Adapter NewSettings
        {
            get { return newSettings; }
        }

        /// <summary>
        /// Paths have the form \project\adapter\child. For project P with adapter A renamed to B,
        /// endpoint E is stopped at its current Path and restarted as \P\B\E. The undo list holds
        /// the same pair reversed.
        /// </summary>
        public EditAdapterCommand(Config config, string projectName, Adapter oldSettings, Adapter newSettings)
            : base(config.ConfigVersion)
        {
            ProjectName = projectName;
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;
            // The current adapter path is always locked, and on a rename the target path is locked
            // as well.
            locks.Add(new Lock(LockType.Adapter, @"\" + projectName + @"\" + oldSettings.Name));
            if (newSettings.Name != oldSettings.Name)
            {
                locks.Add(new Lock(LockType.Adapter, @"\" + projectName + @"\" + newSettings.Name));
            }
            foreach (Endpoint endpoint in oldSettings.Endpoints)
            {
                // The path is built from the new adapter name, so when the name is unchanged it
                // points to the same place under the same adapter.
                String endpointPath = @"\" + projectName + @"\" + newSettings.Name + @"\" + endpoint.Name;
                StopList.Add(new StopEntry(StopEntryType.Endpoint, endpoint.Path, endpointPath));
                UndoStopList.Add(new StopEntry(StopEntryType.Endpoint, endpointPath, endpoint.Path));

                // Only on a rename are triggers that are reached through this endpoint's message
                // paths collected too.
                if (newSettings.Name != oldSettings.Name)
                {
                    IList<MessagePath> endpointMsgPaths = endpoint.GetEndpointMessagePaths(config);
                    foreach (MessagePath messagePath in endpointMsgPaths)
                    {
                        IEnumerable<KeyValuePair<String, Trigger>> triggers = config.GetMessagePathTriggers(new UIConfigObjectFactory(), "", messagePath.Path, messagePath);
                        foreach (KeyValuePair<String, Trigger> trigger in triggers)
                        {
                            // Triggers owned by this adapter restart under the new adapter name.
                            // Other triggers are stopped and restarted under their unchanged Path.
                            // In both cases the message path goes into both clear lists, which get
                            // identical entries.
                            if (trigger.Value.Adapter == oldSettings)
                            {
                                String triggerPath = @"\" + projectName + @"\" + newSettings.Name + @"\" + trigger.Value.Name;
                                StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Value.Path, triggerPath));
                                UndoStopList.Add(new StopEntry(StopEntryType.Trigger, triggerPath, trigger.Value.Path));
                                ClearList.Add(new ClearEntry(messagePath.Path));
                                UndoClearList.Add(new ClearEntry(messagePath.Path));
                            }
                            else
                            {
                                StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Value.Path, trigger.Value.Path));
                                UndoStopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Value.Path, trigger.Value.Path));
                                ClearList.Add(new ClearEntry(messagePath.Path));
                                UndoClearList.Add(new ClearEntry(messagePath.Path));
                            }
                        }
                    }
                }
            }

            // Every trigger owned directly by the adapter is stopped and restarted under the new
            // adapter name, whether or not the name changes.
            foreach (Trigger trigger in oldSettings.Triggers)
            {
                String triggerPath = @"\" + projectName + @"\" + newSettings.Name + @"\" + trigger.Name;
                StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, triggerPath));
                UndoStopList.Add(new StopEntry(StopEntryType.Trigger, triggerPath, trigger.Path));
            }
        }

        /// <summary>
        /// Reads the XML written by Export. The first Adapter child is taken as the old settings
        /// and the second as the new ones, so the order of the children matters.
        /// </summary>
        public EditAdapterCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            ProjectName = elem.GetAttribute("ProjectName");
            XmlNodeList adapterElems = elem.SelectNodes("Adapter");
            oldSettings = factory.CreateAdapter(null, adapterElems[0] as XmlElement);
            newSettings = factory.CreateAdapter(null, adapterElems[1] as XmlElement);
        }

        /// <summary>
        /// Old settings are appended before new settings, which is the order the XML constructor
        /// expects.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditAdapterCommand");
            elem.SetAttribute("ProjectName", ProjectName);
            XmlElement oldElem = oldSettings.Export(doc);
            elem.AppendChild(oldElem);
            XmlElement newElem = newSettings.Export(doc);
            elem.AppendChild(newElem);

            return elem;
        }

        #region Command overrides

        /// <summary>
        /// The global edit permission is enough on its own. Otherwise the project-scoped edit
        /// permission built from ProjectName is checked.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            return UpdateState(username, config, oldSettings, newSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // The arguments are swapped, so UpdateState turns the new adapter back into the old
            // one, including reversing a rename.
            return UpdateState(username, config, newSettings, oldSettings);
        }

        #endregion

        /// <summary>
        /// prevSettings names the adapter currently in the project, and updatedSettings is what it
        /// becomes. It returns ParentMissing if the project is absent, ObjectNotFound if no adapter
        /// has prevSettings.Name, and ObjectAlreadyExists if the rename target is taken. Each of
        /// these returns before anything is changed.
        /// </summary>
        CommandResponse UpdateState(String username, Config config, Adapter prevSettings, Adapter updatedSettings)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                Command.SystemLog.Warn("# EditAdapterCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            Adapter curAdapter;
            if (!project.Adapters.TryGetValue(prevSettings.Name, out curAdapter))
            {
                Command.SystemLog.Warn("# EditAdapterCommand failed - " + prevSettings.Name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            String auditAction = username + " edited adapter \\" + ProjectName + @"\" + prevSettings.Name;
            // Same name: the settings are copied in place and no hooks run.
            if (updatedSettings.Name == prevSettings.Name)
            {
                curAdapter.CopySettings(updatedSettings);
            }
            else
            {
                // Checked before any hook or removal, so a name collision leaves the project as it
                // was.
                if (project.Adapters.Contains(updatedSettings.Name))
                {
                    Command.SystemLog.Warn("# EditAdapterCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }

                // Queues are removed and log watching stops while the endpoints and triggers still
                // carry their old paths, so this has to come before the rename.
                foreach (Endpoint endpoint in curAdapter.Endpoints)
                    BFRemoveSFQ(endpoint.Path);
                foreach (Endpoint endpoint in curAdapter.Endpoints)
                    BFStopWatchingLogFiles(endpoint, true);
                foreach (Trigger trigger in curAdapter.Triggers)
                    BFStopWatchingLogFiles(trigger, true);

                // Rename OldAdapter to NewAdapter
                project.Adapters.Remove(prevSettings.Name);
                // Removal uses the old name and must come before CopySettings changes the name.
                // AddAdapter then receives the adapter already carrying the new name.
                curAdapter.CopySettings(updatedSettings);
                project.AddAdapter(curAdapter);

                // Queues are created again after the rename, from the endpoints as they now stand.
                foreach (Endpoint endpoint in curAdapter.Endpoints)
                    BFCreateSFQ(endpoint);

                auditAction += " and renamed to " + updatedSettings.Name;
            }

            // Status and certificate-path hooks run only on a rename, after the project already
            // holds the renamed adapter.
            if (updatedSettings.Name != prevSettings.Name)
            {
                BFUpdateAdvancedStatus(config, prevSettings, updatedSettings);
                BFEditCertsPath(prevSettings.Name, updatedSettings.Name);
            }

            // The audit text is the action followed by an attribute and element diff of the two
            // adapters' XML, such as a changed Name from A to B.
            SysAuditLog(auditAction + "\n" + GenerateAuditLogChanges(prevSettings, updatedSettings));
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// This and the hooks below do nothing here. They only take effect when a subclass
        /// overrides them.
        /// </summary>
        protected virtual void BFRemoveSFQ(String endpointPath)
        {
        }

        protected virtual void BFCreateSFQ(Endpoint endpoint)
        {
        }

        protected virtual void BFUpdateAdvancedStatus(Config config, Adapter prevSettings, Adapter updatedSettings)
        {
        }

        protected virtual void BFEditCertsPath(String prevName, String updatedName)
        {
        }

        protected virtual void BFStopWatchingLogFiles(Endpoint endpoint, bool deleteFiles)
        {
        }

        protected virtual void BFStopWatchingLogFiles(Trigger trigger, bool deleteFiles)
        {
        }

    }
}
