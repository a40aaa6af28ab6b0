/*
 * Asks a database adapter for the full schemas of chosen tables and routines. The client fills
 * Tables and Routines with DBTableInfo entries; Export writes them under Tables and Routines child
 * elements, and the XML constructor reads them back from the same paths. Execute resolves the
 * adapter, fetches one table schema per table and one prototype schema per routine, and returns
 * both lists in an EnumerateTablesAndRoutinesResponse. Permissions follow the EnumDBsCommand rule:
 * global EDIT, or EDIT on this adapter.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Comm
{
    public class EnumerateTablesAndRoutinesCommand : Command
    {
        public string AdapterPath;
        /// <summary>
        /// Both lists start empty so the XML constructor can add to them; the direct constructor
        /// replaces them with the caller's lists as given.
        /// </summary>
        public IList<DBTableInfo> Tables = new List<DBTableInfo>();
        public IList<DBTableInfo> Routines = new List<DBTableInfo>();

        public EnumerateTablesAndRoutinesCommand(string adapterPath, IList<DBTableInfo> tables, IList<DBTableInfo> routines)
        {
            this.AdapterPath = adapterPath;
            this.Tables = tables;
            this.Routines = routines;
        }

        public EnumerateTablesAndRoutinesCommand(XmlElement elem) :
            base(elem)
        {
            this.AdapterPath = elem.GetAttribute("Adapter");
            // Only DBTableInfo elements directly under Tables are taken; a missing Tables element
            // gives an empty list rather than an error.
            foreach (XmlElement enumElem in elem.SelectNodes("Tables/DBTableInfo"))
            {
                this.Tables.Add(new DBTableInfo(enumElem));
            }
            foreach (XmlElement enumElem in elem.SelectNodes("Routines/DBTableInfo"))
            {
                this.Routines.Add(new DBTableInfo(enumElem));
            }
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement cmd = base.Export(doc);
            cmd.SetAttribute("Type", "EnumerateTablesAndRoutinesCommand");
            cmd.SetAttribute("Adapter", this.AdapterPath);
            XmlElement tables = doc.CreateElement("Tables");
            // The Tables and Routines containers are written even when empty, so the paths the XML
            // constructor selects always exist.
            cmd.AppendChild(tables);
            foreach (DBTableInfo item in this.Tables)
            {
                tables.AppendChild(item.Export(doc));
            }
            XmlElement routines = doc.CreateElement("Routines");
            cmd.AppendChild(routines);
            foreach (DBTableInfo item in this.Routines)
            {
                routines.AppendChild(item.Export(doc));
            }
            return cmd;
        }


        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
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
            // As in EnumDBsCommand, a resolved adapter that is not a DbAdapter makes this cast
            // throw outside the try block.
            DbAdapter adapter = (DbAdapter)config.ResolveAdapter(this.AdapterPath);
            if (adapter == null)
            {
                // Adapter wasn't there..
                SystemLog.Warn("# EnumerateTablesAndRoutinesCommand failed - adapter " + this.AdapterPath + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            try
            {
                // Schemas are collected in request order, so the i-th table schema answers the
                // i-th requested table, and likewise for routines.
                IList<UITableSchema> tableSchemas = new List<UITableSchema>();
                foreach (DBTableInfo tableInfo in this.Tables)
                {
                    tableSchemas.Add(adapter.GetTableSchema(tableInfo));
                }
                IList<UIPrototypeSchema> routineSchemas = new List<UIPrototypeSchema>();
                foreach (DBTableInfo tableInfo in this.Routines)
                {
                    routineSchemas.Add(adapter.GetPrototypeSchema(tableInfo));
                }

                return new EnumerateTablesAndRoutinesResponse(this.CmdId, tableSchemas, routineSchemas);
            }
            catch (Exception ex)
            {
                SystemLog.Info("# Exception while enumerating tables and procedures for adapter " + adapter.Path, ex);
                // One failing table or routine abandons the whole batch and drops any schemas
                // already fetched. The reply is then a StringListResponse holding only the
                // exception message, not a Failure status.
                return new StringListResponse(this.CmdId, new string[] { ex.Message });
            }
        }
    }
}
