/*
 * Deletes a whole project from config.Projects as an undoable command that can be written to and
 * read from XML. The live constructor walks the project and locks it along with each adapter,
 * trigger, endpoint, map and message path inside it. It adds stop entries for the project and for
 * each endpoint, and a clear entry for each message path link of each trigger. DoIt removes the
 * project only if the BFDoIt hook succeeds. UndoIt re-adds the project first, runs BFUndoIt, and
 * takes the project back out if the hook fails, so a failed undo leaves it absent.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteProjectCommand : EditCommand
    {
        private string projectName;

        /// <summary>
        /// Set by DoIt from the dictionary before removal and not serialised, so undo needs the
        /// same instance that ran DoIt.
        /// </summary>
        protected Project deletedProject;

        public override bool ExportLogConfig
        {
            get { return true; }
        }

        public string ProjectName
        {
            get { return projectName; }
        }

        public DeleteProjectCommand(int configVersion, Project project) : base(configVersion)
        {
            projectName = project.Name;
            // The project lock and stop entry use the bare project name, whereas adapters,
            // endpoints, maps and message paths are locked by their Path.
            locks.Add(new Lock(LockType.Project, projectName));
            StopList.Add(new StopEntry(StopEntryType.Project, projectName, ""));

            foreach (SELLELIN.valreNo.EditModel.Adapters.Adapter adapter in project.Adapters)
            {
                locks.Add(new Lock(LockType.Adapter, adapter.Path));

                // Triggers get a lock and, for each message path link, a clear entry, but no stop
                // entry of their own; stop entries are added only for the project and for each
                // endpoint.
                foreach (SELLELIN.valreNo.EditModel.Trigger trigger in adapter.Triggers)
                {
                    locks.Add(new Lock(LockType.Trigger, trigger.Path));

                    foreach (SELLELIN.valreNo.EditModel.CMessagePathLink link in trigger.MessagePathLinks)
                    {
                        // Entries are keyed by the link's MessagePathPath, so a message path
                        // linked by several triggers appears once per link.
                        ClearList.Add(new ClearEntry(link.MessagePathPath));
                    }
                }
                foreach (SELLELIN.valreNo.EditModel.Adapters.Endpoint endpoint in adapter.Endpoints)
                {
                    locks.Add(new Lock(LockType.Endpoint, endpoint.Path));
                    StopList.Add(new StopEntry(StopEntryType.Endpoint, endpoint.Path, ""));
                }
            }
            foreach (SELLELIN.valreNo.EditModel.Map map in project.Maps)
            {
                locks.Add(new Lock(LockType.Map, map.Path));
            }
            foreach (SELLELIN.valreNo.EditModel.MessagePath msgPath in project.MessagePaths)
            {
                locks.Add(new Lock(LockType.MessagePath, msgPath.Path));
            }
        }

        public DeleteProjectCommand(XmlElement elem) : base(elem)
        {
            projectName = elem.GetAttribute("ProjectName");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteProjectCommand");
            root.SetAttribute("ProjectName", projectName);

            return root;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(projectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Project project;

            // A missing project is reported as ObjectNotFound rather than ParentMissing, because
            // the project itself is the target.
            if (!config.Projects.TryGetValue(projectName, out project))
            {
                SystemLog.Warn("# DeleteProjectCommand failed - " + projectName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // Nothing is removed unless the hook returns Success; otherwise its response is
            // returned as it is.
            CommandResponse resp = BFDoIt(config, project);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                deletedProject = config.Projects[projectName];
                config.Projects.Remove(projectName);
                SysAuditLog(username + " deleted project " + projectName);
            }

            return resp;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // The project is re-added before the hook runs, so BFUndoIt finds it in the config.
            config.AddProject(deletedProject);

            CommandResponse resp = BFUndoIt(config);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                SysAuditLog(username + " undeleted project " + projectName);
                return resp;
            }

            // Rolls back the re-add when the hook fails, passing the kept project object rather
            // than its name to Remove.
            config.Projects.Remove(deletedProject);
            return resp;
        }

        /// <summary>
        /// Overridable hook called with the resolved project before removal; here it always reports
        /// Success.
        /// </summary>
        protected virtual CommandResponse BFDoIt(Config config, Project project)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Overridable hook called after the project has been re-added; here it always reports
        /// Success, so the rollback below never runs in this class.
        /// </summary>
        protected virtual CommandResponse BFUndoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
