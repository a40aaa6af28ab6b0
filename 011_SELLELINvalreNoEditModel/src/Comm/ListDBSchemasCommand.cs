using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Lists the available database schemas on the specified adapter's server.
    /// </summary>
    public class ListDBSchemasCommand : Command
    {
        /// <summary>
        /// The adapter to get the schemas from.
        /// </summary>
        public string AdapterPath;
        /// <summary>
        /// Database name.
        /// </summary>
        public string dbName;

        /// <summary>
        /// Create a ListDBSchemasCommand.
        /// </summary>
        /// <param name="adapterPath">The adapter to get the schemas from.</param>
        /// <param name="dbName">Database Name.</param>
        public ListDBSchemasCommand(string adapterPath, string dbName)
        {
            this.AdapterPath = adapterPath;
            this.dbName = dbName;
        }

        /// <summary>
        /// Create a ListDBSchemasCommand from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListDBSchemasCommand(XmlElement elem) : base(elem)
        {
            AdapterPath = elem.GetAttribute("Adapter");
            // The attribute names Adapter and dbName must match Export. A missing attribute loads
            // as an empty string.
            this.dbName = elem.GetAttribute("dbName");
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListDBSchemasCommand");
            elem.SetAttribute("Adapter", AdapterPath);
            elem.SetAttribute("dbName", dbName);
            return elem;
        }

        //Docs from base class.
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            //If they can edit the config, they can access this command.
            if (provider.CheckPermission(username, Permission.EDIT.Name)) return true;

            //They can access this adapter.
            return provider.CheckPermission(username, Permission.BuildName(AdapterPath, Permission.EDIT.Name));
        }

        //Docs from base class.
        //Executes the command.
        public override CommandResponse Execute(string username, Config config)
        {
            // The cast throws if the path resolves to an adapter that is not a DbAdapter. That
            // happens outside the try, so it is not turned into a response.
            DbAdapter adapter = (DbAdapter)config.ResolveAdapter(AdapterPath);

            // A path that resolves to nothing gives ObjectNotFound rather than Failure.
            if (adapter == null)
            {
                SystemLog.Warn("# ListDBSchemasCommand failed " + AdapterPath + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            try
            {
                // dbName is passed exactly as loaded, and it may be empty.
                IList<string> schemas = adapter.GetDBSchemas(dbName);
                return new ListDBSchemasResponse(CmdId, schemas);
            }
            catch (System.Exception e)
            {
                SystemLog.Info("# Exception while enumerating database for adapter " + adapter.Path, e);
                // Errors come back as a StringListResponse holding one message, not as a Failure
                // status, so callers have to check the response type.
                return new StringListResponse(CmdId, new List<string>() { "Enumeration failed due to exception: " + e.Message });
            }
        }
    }
}
