/*
 * Asks a database adapter, found by its path in the configuration, for a list of names through
 * GetDBs, optionally narrowed by EnumItem, and returns them as a StringListResponse. The request
 * round-trips through XML as the Adapter and EnumItem attributes. A missing adapter gives
 * ObjectNotFound, and an exception from GetDBs is logged and turned into Failure.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class EnumDBsCommand : Command
    {
        public string AdapterPath;
        public string EnumItem;

        public EnumDBsCommand(string adapterPath)
        {
            this.AdapterPath = adapterPath;
        }
        public EnumDBsCommand(string adapterPath, string enumItem)
        {
            this.AdapterPath = adapterPath;
            this.EnumItem = enumItem;
        }

        public EnumDBsCommand(XmlElement elem) :
            base(elem)
        {
            this.AdapterPath = elem.GetAttribute("Adapter");
            // An absent attribute reads back as an empty string, so the single-argument
            // constructor's unset EnumItem cannot be told apart from an empty one after transport.
            this.EnumItem = elem.GetAttribute("EnumItem");
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            cmd.SetAttribute("Type", "EnumDBsCommand");
            cmd.SetAttribute("Adapter", this.AdapterPath);
            cmd.SetAttribute("EnumItem", this.EnumItem);
            return cmd;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Global EDIT permission is enough; otherwise the user needs EDIT scoped to this
            // adapter, named by Permission.BuildName from the adapter path.
            if (provider.CheckPermission(username, Permission.EDIT.Name))
            {
                return true;
            }
            return provider.CheckPermission(username, Permission.BuildName(this.AdapterPath, Permission.EDIT.Name));
        }

        /// <summary>
        /// Execute this command and return a response.
        /// </summary>
        public override CommandResponse Execute(string username, Config config)
        {
            // The direct cast throws InvalidCastException if the path resolves to an adapter that
            // is not a DbAdapter; that happens before the try, so it does not become a Failure
            // response.
            DbAdapter adapter = (DbAdapter)config.ResolveAdapter(this.AdapterPath);
            if (adapter == null)
            {
                // Adapter wasn't there..
                SystemLog.Warn("# EnumDBsCommand failed " + this.AdapterPath + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            try
            {
                IList<string> schemas = adapter.GetDBs(this.EnumItem);
                return new StringListResponse(this.CmdId, schemas);
            }
            catch (Exception ex)
            {
                SystemLog.Info("# Exception while enumerating databases for adapter " + adapter.Path, ex);
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Failure);
            }
        }
    }
}
