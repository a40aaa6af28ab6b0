/*
 * Creates an endpoint under an adapter resolved by path and undoes that creation. The constructor
 * locks the endpoint path and registers it in UndoStopList. When the command is added to a
 * composite, both move to the composite. DoIt resolves the adapter, rejects a duplicate name, and
 * asks BFCheckSpace before changing anything. It then adds the endpoint and runs BFDoIt, removing
 * the endpoint again if that hook fails. ExportLogConfig is true when the endpoint carries log
 * settings, and a composite ORs that value in when the command is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System.Security;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateEndpointCommand : EditCommand
    {
        /// <summary>
        /// Full adapter path. It is passed to ResolveAdapter and used as the lock prefix and the
        /// scoped permission name.
        /// </summary>
        protected string adapterPath;
        protected Endpoint endpoint;

        /// <summary>
        /// Computed from the endpoint on every read; CompositeEditCommand.AddCommand reads it once,
        /// when the command is added.
        /// </summary>
        public override bool ExportLogConfig { get { return this.endpoint.LogSettings != null; } }

        public string AdapterPath { get { return this.adapterPath; } }
        public Endpoint Endpoint { get { return this.endpoint; } }

        public CreateEndpointCommand(int configVersion, string adapterPath, Endpoint endpoint)
            : base(configVersion)
        {
            this.adapterPath = adapterPath;
            this.endpoint = endpoint;

            // Example: adapter path "\P\A" and endpoint "E" give "\P\A\E", which is used for both
            // the lock and the stop entry.
            string endpointPath = adapterPath + "\\" + endpoint.Name;
            locks.Add(new Lock(LockType.Endpoint, endpointPath));

            UndoStopList.Add(new StopEntry(StopEntryType.Endpoint, endpointPath, ""));
        }

        /// <summary>
        /// Reads back the AdapterPath attribute that Export writes. This constructor adds neither a
        /// lock nor a stop entry.
        /// </summary>
        public CreateEndpointCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
        {
            this.adapterPath = elem.GetAttribute("AdapterPath");
            XmlElement epElem = (XmlElement)elem.SelectSingleNode("Endpoint");
            this.endpoint = factory.CreateEndpoint(null, epElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateEndpointCommand");
            elem.SetAttribute("AdapterPath", this.adapterPath);

            elem.AppendChild(this.endpoint.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // The global EDIT permission is enough; otherwise EDIT scoped to the adapter path is
            // checked.
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(adapterPath, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, Boolean redo)
        {
            Adapter parent = config.ResolveAdapter(this.adapterPath);
            if (parent == null)
            {
                SystemLog.Warn("# CreateEndpointCommand failed - parent " + this.adapterPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (parent.Endpoints.Contains(this.endpoint.Name))
            {
                SystemLog.Warn("# CreateEndpointCommand failed - " + this.endpoint.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // The space check runs before the adapter is modified, so a failure here leaves the
            // adapter unchanged.
            if (!BFCheckSpace())
            {
                SystemLog.Warn("# CreateEndpointCommand failed - insufficient disk space for SFQ");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.Failure, "Insufficient disk space");
            }
            
            this.endpoint.Adapter = parent;
            // The command's own endpoint object is added, not a clone.
            parent.AddEndpoint(this.endpoint);
            CommandResponse cmdRes = BFDoIt(config);
            if (cmdRes.Status == CommandResponse.CommandStatus.Success)
            {
                SysAuditLog(username + " created endpoint " + this.endpoint.Path);
                return cmdRes;
            }
            // Removes the endpoint when BFDoIt fails, so a failed DoIt leaves the adapter's
            // endpoint collection as it was.
            parent.Endpoints.Remove(this.endpoint.Name);
            return cmdRes;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // BFUndoIt runs first; the endpoint stays on the adapter if it fails. If the adapter
            // no longer resolves, the undo ends with ParentMissing.
            Adapter parent = config.ResolveAdapter(this.adapterPath);
            if (parent == null)
            {
                SystemLog.Warn("# CreateEndpointCommand undo failed - parent " + this.adapterPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            CommandResponse cmdRes = BFUndoIt(config);
            if (cmdRes.Status == CommandResponse.CommandStatus.Success)
            {
                parent.Endpoints.Remove(this.endpoint.Name);
                SysAuditLog(username + " undid creation of endpoint " + this.endpoint.Name);
            }
            return cmdRes;
        }

        /// <summary>
        /// The default hooks report enough space and Success, so the base class only changes the
        /// in-memory model.
        /// </summary>
        protected virtual bool BFCheckSpace()
        {
            return true;
        }

        protected virtual CommandResponse BFDoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected virtual CommandResponse BFUndoIt(Config config)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
