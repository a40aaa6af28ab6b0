/*
 * Creates an adapter inside the project named by parentPath and removes it again on undo. DoIt
 * checks that the project exists and that the adapter name is free. It then sets the adapter's
 * Project, adds a clone of it to the project, and calls the BFDoIt hook on that clone. UndoIt
 * finds the adapter in the project by name and runs BFUndoIt on it. It removes the adapter only if
 * the hook returns Success. Both hooks return Success here, and subclasses can override them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel.Comm;
using System.Security;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateAdapterCommand : EditChildCommand
    {
        protected Adapter adapter;

        public Adapter Adapter { get { return this.adapter; } }

        public CreateAdapterCommand(int configVersion, string projectName, Adapter adapter)
            : base(configVersion, projectName)
        {
            this.adapter = adapter;

            // Example: project "P" and adapter "A" give the lock path "\P\A".
            locks.Add(new Lock(LockType.Adapter, "\\" + projectName + "\\" + adapter.Name));
        }

        /// <summary>
        /// This constructor adds no lock itself; only the code-built constructor above does. The
        /// factory is given null as its first argument.
        /// </summary>
        public CreateAdapterCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
        {
            XmlElement adaptElem = (XmlElement)elem.SelectSingleNode("Adapter");
            this.adapter = factory.CreateAdapter(null, adaptElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateAdapterCommand");

            elem.AppendChild(this.adapter.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // The global EDIT permission is enough; otherwise EDIT scoped to the project is
            // checked.
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(parentPath, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, Boolean redo)
        {
            Project parent;
            // parentPath is used as a key into config.Projects, so here it holds a project name.
            if (!config.Projects.TryGetValue(this.parentPath, out parent))
            {
                SystemLog.Warn("# CreateAdapterCommand failed - parent " + this.parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (parent.Adapters.Contains(this.adapter.Name))
            {
                SystemLog.Warn("# CreateAdapterCommand failed - " + this.adapter.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }
            this.adapter.Project = parent;
            // The object added to the project is the one returned by Clone, not this.adapter.
            // BFDoIt therefore works on the instance that lives in config.
            Adapter parentClone = this.adapter.Clone() as Adapter;
            parent.AddAdapter(parentClone);

            CommandResponse cmdRes = BFDoIt(parentClone);
            // The audit entry is written only when the hook succeeds.
            if (cmdRes.Status == CommandResponse.CommandStatus.Success)
                SysAuditLog(username + " created adapter " + parentPath + "\\" + this.adapter.Name);
            return cmdRes;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project parent;
            if (!config.Projects.TryGetValue(this.parentPath, out parent))
            {
                SystemLog.Warn("# Undo of CreateAdapterCommand failed - parent " + this.parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            Adapter adapter = parent.Adapters[this.adapter.Name];
            CommandResponse cmdRes = BFUndoIt(adapter);
            if (cmdRes.Status == CommandResponse.CommandStatus.Success)
            {
                SysAuditLog(username + " undid creation of adapter " + parentPath + "\\" + this.adapter.Name);
                // The adapter is removed only after BFUndoIt succeeds, so a failed hook leaves it
                // in the project.
                parent.Adapters.Remove(this.adapter.Name);
            }
            return cmdRes;
        }

        protected virtual CommandResponse BFDoIt(Adapter adapter)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected virtual CommandResponse BFUndoIt(Adapter adapter)
        {
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
