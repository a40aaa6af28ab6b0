/*
 * Removes a named adapter from a project's adapter dictionary as an undoable edit command that can
 * be written to and read from XML. The constructor that takes the live config records the
 * adapter's name and runtime class name. It also collects locks, stop entries and clear entries
 * for the adapter, for each of its endpoints, for the triggers on the message paths those
 * endpoints use, and for the adapter's own triggers. DoIt finds the project and then the adapter,
 * asks the overridable BFDoIt hook, and only on Success keeps the adapter object in deletedAdapter
 * and removes it. UndoIt asks BFUndoIt and re-adds that kept object, so it needs DoIt to have run
 * on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Comm;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteAdapterCommand : EditCommand
    {
        /// <summary>
        /// Public field holding the key looked up in config.Projects by DoIt and UndoIt, and the
        /// scope of the project-level permission check.
        /// </summary>
        public string ProjectName;
        private string adapterName;
        private string adapterType;

        /// <summary>
        /// Holds the removed adapter between DoIt and UndoIt. Export does not write it and the XML
        /// constructor does not read it, so it is null on any instance that has not run DoIt.
        /// </summary>
        protected Adapter deletedAdapter;

        public override bool ExportLogConfig
        {
            get { return true; }
        }

        public string AdapterName
        {
            get { return adapterName; }
        }

        public string AdapterType
        {
            get { return adapterType; }
        }

        public DeleteAdapterCommand(Config config, string projectName, Adapter adapter) : base(config.ConfigVersion)
        {
            this.ProjectName = projectName;
            this.adapterName = adapter.Name;
            // Stores the runtime class name from GetType().Name, so a subclass of Adapter records
            // its own class name rather than "Adapter".
            this.adapterType = adapter.GetType().Name;
            locks.Add(new Lock(LockType.Adapter, adapter.Path));

            // Each endpoint is locked and stopped. Then, for each message path the endpoint uses,
            // every trigger reported by GetMessagePathTriggers gets a stop entry. A clear entry
            // for that message path is also added once per trigger found, so a path with two
            // triggers adds two clear entries.
            foreach (Endpoint ep in adapter.Endpoints)
            {
                locks.Add(new Lock(LockType.Endpoint, ep.Path));
                StopList.Add(new StopEntry(StopEntryType.Endpoint, ep.Path, ""));

                foreach (MessagePath mp in ep.GetEndpointMessagePaths(config))
                {
                    foreach (KeyValuePair<string, Trigger> kv in config.GetMessagePathTriggers(new UIConfigObjectFactory(), "", mp.Path, mp))
                    {
                        StopList.Add(new StopEntry(StopEntryType.Trigger, kv.Value.Path, kv.Value.Path));
                        ClearList.Add(new ClearEntry(mp.Path));
                    }
                }
            }

            foreach (Trigger trigger in adapter.Triggers)
            {
                locks.Add(new Lock(LockType.Trigger, trigger.Path));
                StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, ""));
            }
        }

        /// <summary>
        /// Rebuilds only the three names from attributes and adds no locks, stop entries or clear
        /// entries itself. A missing attribute comes back from GetAttribute as an empty string.
        /// </summary>
        public DeleteAdapterCommand(XmlElement elem) : base(elem)
        {
            this.ProjectName = elem.GetAttribute("ProjectName");
            this.adapterName = elem.GetAttribute("AdapterName");
            this.adapterType = elem.GetAttribute("AdapterType");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteAdapterCommand");
            root.SetAttribute("ProjectName", ProjectName);
            root.SetAttribute("AdapterName", adapterName);
            root.SetAttribute("AdapterType", adapterType);

            return root;
        }

        /// <summary>
        /// A user with the global EDIT permission is allowed; otherwise the check falls back to
        /// EDIT scoped to ProjectName through Permission.BuildName.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# DeleteAdapterCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            Adapter adapter;
            if (!project.Adapters.TryGetValue(adapterName, out adapter))
            {
                SystemLog.Warn("# DeleteAdapterCommand failed - " + adapterName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // The hook runs before anything is removed. If it returns any status other than
            // Success, that response is passed back and the project's adapters stay unchanged.
            CommandResponse resp = BFDoIt(config, project, adapter);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // Reads the adapter again by name from the same dictionary, which gives the object
                // found above, and keeps it for UndoIt before it is removed.
                deletedAdapter = project.Adapters[adapterName];
                project.Adapters.Remove(adapterName);
                SysAuditLog(username + " deleted adapter \\" + ProjectName + "\\" + adapterName);
            }

            return resp;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# Undo of DeleteAdapterCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // Undo first checks that the project exists, then runs the hook, and re-adds the kept
            // adapter through AddAdapter only if the hook reports Success.
            CommandResponse resp = BFUndoIt(config);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                project.AddAdapter(deletedAdapter);
                SysAuditLog(username + " undeleted adapter \\" + ProjectName + "\\" + adapterName);
            }

            return resp;
        }

        /// <summary>
        /// Overridable hook that DoIt calls with the resolved project and adapter before removal.
        /// Here it always reports Success, so the removal goes ahead.
        /// </summary>
        protected virtual CommandResponse BFDoIt(Config config, Project project, Adapter adapter)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Overridable hook that UndoIt calls before re-adding the adapter; here it always reports
        /// Success.
        /// </summary>
        protected virtual CommandResponse BFUndoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
