/*
 * Edits a project's settings, including its name and Id, as an undoable command. The first
 * constructor gathers locks, stop entries and clear entries from the project as it stands before
 * the edit. On a rename these cover adapters, triggers, endpoints, maps and message paths under
 * both their old and new paths. The XML constructor and Export round-trip the old and new Project
 * as two child elements in that order. DoIt and UndoIt share UpdateState with the settings
 * swapped, and UpdateState calls empty virtual BF hooks at fixed points that subclasses can
 * override.
 */
using System;
using System.Linq;
using System.Xml;
using log4net;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands {
    public class EditProjectCommand : EditCommand {
        private Project oldSettings;
        private Project newSettings;

        /// <summary>
        /// True only when the old and new project names differ.
        /// </summary>
        public override bool ExportLogConfig {
            get { return this.oldSettings.Name != this.newSettings.Name; }
        }

        public Project OldSettings {
            get { return this.oldSettings; }
        }

        public Project NewSettings {
            get { return this.newSettings; }
        }

        public EditProjectCommand(int configVersion, Project oldSettings, Project newSettings)
            : base(configVersion) {
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;

            bool renaming = newSettings.Name != oldSettings.Name;
            // Project locks use the bare name, unlike the child locks below, which use full
            // backslash paths.
            this.locks.Add(new Lock(LockType.Project, oldSettings.Name));
            if (renaming) {
                this.locks.Add(new Lock(LockType.Project, newSettings.Name));
            }

            // The project stop entry maps the old name to the new one, and the undo entry maps
            // them back.
            this.StopList.Add(new StopEntry(StopEntryType.Project, oldSettings.Name, newSettings.Name));
            this.UndoStopList.Add(new StopEntry(StopEntryType.Project, newSettings.Name, oldSettings.Name));

            foreach (Adapter adapter in oldSettings.Adapters) {
                // This is the path the adapter will have under the new name. For example, project
                // Old renamed to New with adapter A gives \New\A, and its trigger T then gives
                // \New\A\T. The path is built on every pass but used only when renaming.
                string newPath = @"\" + newSettings.Name + @"\" + adapter.Name;
                if (renaming) {
                    this.locks.Add(new Lock(LockType.Adapter, adapter.Path));
                    this.locks.Add(new Lock(LockType.Adapter, newPath));
                }

                foreach (Trigger trigger in adapter.Triggers) {
                    if (renaming) {
                        string newTriggerPath = newPath + @"\" + trigger.Name;
                        this.locks.Add(new Lock(LockType.Trigger, trigger.Path));
                        this.locks.Add(new Lock(LockType.Trigger, newTriggerPath));

                        // On a rename, each trigger link that resolves to a message path queues a
                        // clear of its current path. It also queues an undo clear of that message
                        // path under the new project name. Links with a null MessagePath are
                        // skipped.
                        foreach (CMessagePathLink link in trigger.MessagePathLinks) {
                            if (link.MessagePath != null) {
                                this.ClearList.Add(new ClearEntry(link.MessagePathPath));
                                this.UndoClearList.Add(new ClearEntry(@"\" + newSettings.Name
                                    + @"\" + link.MessagePath.Name));
                            }
                        }
                    }
                }

                foreach (Endpoint endpoint in adapter.Endpoints) {
                    if (renaming) {
                        string endpointPath = newPath + @"\" + endpoint.Name;
                        this.locks.Add(new Lock(LockType.Endpoint, endpoint.Path));
                        this.locks.Add(new Lock(LockType.Endpoint, endpointPath));

                        // Endpoints get stop entries only on a rename, mapping the old endpoint
                        // path to the new one, and the reverse for undo.
                        this.StopList.Add(new StopEntry(StopEntryType.Endpoint, endpoint.Path, endpointPath));
                        this.UndoStopList.Add(new StopEntry(StopEntryType.Endpoint, endpointPath, endpoint.Path));
                    }
                }
            }

            // Maps and message paths are only locked, under both their current path and their path
            // under the new project name.
            foreach (Map item in oldSettings.Maps) {
                if (renaming) {
                    string oldMapPath = @"\" + newSettings.Name + @"\" + item.Name;
                    this.locks.Add(new Lock(LockType.Map, item.Path));
                    this.locks.Add(new Lock(LockType.Map, oldMapPath));
                }
            }

            foreach (MessagePath item in oldSettings.MessagePaths) {
                if (renaming) {
                    string oldMPPath = @"\" + newSettings.Name + @"\" + item.Name;
                    this.locks.Add(new Lock(LockType.MessagePath, item.Path));
                    this.locks.Add(new Lock(LockType.MessagePath, oldMPPath));
                }
            }
        }

        public EditProjectCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem) {
            // The two Project elements are read by position, old first, matching the order Export
            // appends them.
            XmlNodeList list = elem.SelectNodes("Project");

            this.oldSettings = new Project((XmlElement)list[0], factory);
            this.newSettings = new Project((XmlElement)list[1], factory);
        }

        // Not a member function of Project, because Project is a multi-command-edited object
        public override XmlElement Export(XmlDocument doc) {
            XmlElement parent = base.Export(doc);

            parent.SetAttribute("Type", "EditProjectCommand");

            XmlElement elem = this.oldSettings.Export(doc);
            parent.AppendChild(elem);

            elem = this.newSettings.Export(doc);
            parent.AppendChild(elem);

            return parent;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            if (provider.CheckPermission(username, Permission.EDIT.Name)) {
                return true;
            }

            // The scoped permission is always built from the old project name, for do and undo
            // alike.
            return provider.CheckPermission(username, Permission.BuildName(this.oldSettings.Name, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo) {
            return UpdateState(username, config, this.oldSettings, this.newSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config) {
            return UpdateState(username, config, this.newSettings, this.oldSettings);
        }

        /// <summary>
        /// All checks run before any mutation, so a failing check returns its status with the
        /// config untouched.
        /// </summary>
        private CommandResponse UpdateState(string username, Config config, Project prevSettings, Project updatedSettings) {
            if (!config.Projects.Contains(prevSettings.Name)) {
                SystemLog.Warn("# EditProjectCommand failed - " + prevSettings.Name + " was not found");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            Project oldProj = config.Projects[prevSettings.Name];

            if (prevSettings.Name == updatedSettings.Name) {
                // Keeping the name but changing the Id requires that no project already has the
                // new Id. For example, moving P from Id 5 to Id 7 fails if any project has Id 7.
                if (prevSettings.Id != updatedSettings.Id && config.Projects.Any(p => p.Id == updatedSettings.Id)) {
                    SystemLog.Warn($"# EditProjectCommand failed - Project with id {updatedSettings.Id} already exists");
                    return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }
                oldProj.CopySettings(updatedSettings);
            }
            else {
                // A rename checks the new name for a clash first, then the new Id if it changed.
                if (config.Projects.Contains(updatedSettings.Name)) {
                    SystemLog.Warn("# EditProjectCommand failed - " + updatedSettings.Name + " already exists");
                    return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                }

                if (prevSettings.Id != updatedSettings.Id) {
                    // Check if Project.Id is already in use by another project.
                    Project existedProject = config.Projects.FirstOrDefault(p => p.Id == updatedSettings.Id);
                    // If Project.Id has been changed to the one which is already in use then Error message has to be displayed.
                    if (existedProject != null) {
                        SystemLog.Warn($"# EditProjectCommand failed - Project with id {updatedSettings.Id} already exists");
                        return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
                    }
                }

                // The queue-removal hook runs for each endpoint before the project is removed and
                // its settings overwritten, so it receives the paths as they were before the
                // rename.
                foreach (Adapter adapter in oldProj.Adapters) {
                    foreach (Endpoint endpoint in adapter.Endpoints) {
                        this.BFRemoveSFQ(endpoint.Path);
                    }
                }

                this.BFRenameProjectPermissions(prevSettings.Name, updatedSettings.Name);

                // The project is removed under its old name, its settings are overwritten, and the
                // same object is added back so it is registered under the updated settings.
                config.Projects.Remove(prevSettings.Name);

                oldProj.CopySettings(updatedSettings);
                config.AddProject(oldProj);

                // After the rename, each endpoint's queue is recreated, and log file watching
                // stops with deleteFiles true for every endpoint and trigger in the project.
                foreach (Adapter adapter in oldProj.Adapters) {
                    foreach (Endpoint endpoint in adapter.Endpoints) {
                        this.BFCreateSFQ(endpoint);
                    }
                    // Stop watching anything attached to endpoints in this project
                    foreach (Endpoint endpoint in adapter.Endpoints) {
                        this.BFStopWatchingLogFiles(endpoint, true);
                    }
                    // Stop watching anything attached to triggers in this project
                    foreach (Trigger trigger in adapter.Triggers) {
                        this.BFStopWatchingLogFiles(trigger, true);
                    }
                }
            }

            // Runs after every successful edit, rename or not. The message path command calls its
            // own hook only on a rename.
            this.BFUpdateMessagePaths(config);

            // The audit line names the project and any rename, not the other changed settings.
            string logStr = username + " edited project " + prevSettings.Name;
            if (prevSettings.Name != updatedSettings.Name) {
                logStr += " and renamed to " + updatedSettings.Name;
            }
            SysAuditLog(logStr);

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Create Service File Queue used for the renamed project. The parameter is for the new name of the project, no need for it here
        /// </summary>
        /// <param name="endpoint">renamed endpoint</param>
        protected virtual void BFCreateSFQ(Endpoint endpoint) {
        }

        /// <summary>
        /// Remove Service File Queue used for the renamed project. The parameter is for the prev name of the project
        /// </summary>
        /// <param name="endpointPath">Prev endpoint path</param>
        protected virtual void BFRemoveSFQ(string endpointPath) {
        }

        /// <summary>
        /// Like the other BF hooks here, this is empty, and in this class only UpdateState calls
        /// it.
        /// </summary>
        protected virtual void BFUpdateMessagePaths(Config config) {
        }

        protected virtual void BFRenameProjectPermissions(string oldName, string newName) {
        }

        protected virtual void BFStopWatchingLogFiles(Endpoint endpoint, bool deleteFiles) {
        }

        protected virtual void BFStopWatchingLogFiles(Trigger trigger, bool deleteFiles) {
        }
    }
}
