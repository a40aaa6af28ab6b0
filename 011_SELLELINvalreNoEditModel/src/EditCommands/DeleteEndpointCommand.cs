/*
 * Deletes one endpoint from an adapter, identified by adapter path and endpoint name, as an
 * undoable command that can be written to and read from XML and that also carries a ClearSFQ flag.
 * The live constructor locks and stops the joined endpoint path. DoIt resolves the adapter, loads
 * the endpoint straight into deletedEndpoint with TryGetValue, and removes it only if the BFDoIt
 * hook succeeds. UndoIt runs BFUndoIt and, on Success, resolves the adapter again and adds the
 * kept endpoint back.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteEndpointCommand : EditCommand
    {
        public string AdapterPath;
        public string EndpointName;
        /// <summary>
        /// Only stored and serialised by the methods in this class; none of them reads it
        /// otherwise.
        /// </summary>
        public bool ClearSFQ;

        protected Endpoint deletedEndpoint;

        public override bool ExportLogConfig
        {
            get { return true; }
        }

        public DeleteEndpointCommand(int configVersion, string adapterPath, string endpointName, bool clearSFQ) : base(configVersion)
        {
            this.AdapterPath = adapterPath;
            this.EndpointName = endpointName;
            this.ClearSFQ = clearSFQ;

            // adapterPath "X" with endpointName "E" gives "X\E". The same string is used for both
            // the lock and the stop entry.
            string Path = adapterPath + "\\" + endpointName;
            locks.Add(new Lock(LockType.Endpoint, Path));
            StopList.Add(new StopEntry(StopEntryType.Endpoint, Path, ""));
        }

        public DeleteEndpointCommand(XmlElement elem) : base(elem)
        {
            AdapterPath = elem.GetAttribute("AdapterPath");
            EndpointName = elem.GetAttribute("EndpointName");
            // Boolean.Parse accepts the "True" or "False" that ToString writes in Export, ignoring
            // case. A missing attribute yields an empty string, and Parse then throws
            // FormatException.
            ClearSFQ = Boolean.Parse(elem.GetAttribute("ClearSFQ"));
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteEndpointCommand");
            root.SetAttribute("AdapterPath", AdapterPath);
            root.SetAttribute("EndpointName", EndpointName);
            root.SetAttribute("ClearSFQ", ClearSFQ.ToString());

            return root;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            // The scoped fallback is built from AdapterPath rather than from a project name.
            return provider.CheckPermission(username, Permission.BuildName(AdapterPath, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Adapter adapter = config.ResolveAdapter(AdapterPath);
            if (adapter == null)
            {
                SystemLog.Warn("# DeleteEndpointCommand failed - parent " + AdapterPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // TryGetValue writes the field even on failure, where it becomes null. On success it
            // holds the endpoint that UndoIt later restores.
            if (!adapter.Endpoints.TryGetValue(EndpointName, out deletedEndpoint))
            {
                SystemLog.Warn("# DeleteEndpoint failed - " + EndpointName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // Removal happens only if the hook reports Success. Any other response is returned
            // unchanged and the endpoint stays in the adapter.
            CommandResponse resp = BFDoIt(config);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                SysAuditLog(username + " deleted endpoint " + deletedEndpoint.Path);
                adapter.Endpoints.Remove(deletedEndpoint.Name);
            }

            return resp;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse resp = BFUndoIt(config);
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // The adapter is resolved again by path and the result is used directly, so this
                // step relies on the adapter still existing when undo runs.
                config.ResolveAdapter(AdapterPath).AddEndpoint(deletedEndpoint);
                SysAuditLog(username + " undeleted endpoint " + deletedEndpoint.Path);
            }

            return resp;
        }

        /// <summary>
        /// Overridable hook that runs before removal; here it always reports Success.
        /// </summary>
        protected virtual CommandResponse BFDoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Overridable hook that runs before the endpoint is re-added; here it always reports
        /// Success.
        /// </summary>
        protected virtual CommandResponse BFUndoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
