using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.Comm
{
    /// <summary>
    /// Lists the tables and Routines in the specified adapter type and selected schemas.
    /// </summary>
    public class ListTablesAndRoutinesCommand : Command
    {
        /// <summary>
        /// The adapter type to get the tables and schemas from.
        /// </summary>
        public string AdapterPath;

        /// <summary>
        /// List of the schemas.
        /// </summary>
        public IList<string> Schemas;

        /// <summary>
        /// Create a ListTablesAndRoutinesCommand.
        /// </summary>
        /// <param name="adapterPath">The adapter type to get the tables and schemas from.</param>
        /// <param name="schemas">List of the schemas.</param>
        public ListTablesAndRoutinesCommand(string adapterPath, IList<string> schemas)
        {
            this.AdapterPath = adapterPath;
            this.Schemas = schemas;
        }

        /// <summary>
        /// Create a ListTablesAndRoutinesCommand from xml.
        /// </summary>
        /// <param name="elem">Element to load from.</param>
        public ListTablesAndRoutinesCommand(XmlElement elem) : base(elem)
        {
            AdapterPath = elem.GetAttribute("Adapter");
            // Schemas always gets a list, which is empty when there are no Schema children.
            Schemas = new List<string>();
            foreach (XmlElement schemaElem in elem.SelectNodes("Schema"))
            {
                Schemas.Add(schemaElem.GetAttribute("Name"));
            }
        }

        /// <summary>
        /// Export to xml.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "ListTablesAndRoutinesCommand");
            elem.SetAttribute("Adapter", AdapterPath);
            // Schemas must be non-null here. One Schema element is written per name, and the xml
            // constructor reads them back in the same order.
            foreach (string schemaName in Schemas)
            {
                XmlElement schemaElem = doc.CreateElement("Schema");
                schemaElem.SetAttribute("Name", schemaName);
                elem.AppendChild(schemaElem);
            }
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
                SystemLog.Warn("# ListTablesAndRoutinesCommand failed " + AdapterPath + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            try
            {
                // Tables are fetched before routines, using the same schema list. If either call
                // throws, only the error message is returned, not a partial result.
                IList<DBTableInfo> tables = adapter.GetTables(this.Schemas);
                IList<DBTableInfo> routines = adapter.GetRoutines(this.Schemas);
                return new ListTablesAndRoutinesResponse(CmdId, tables, routines);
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
