/*
 * Base class for database adapters, marked output-only by every constructor. It builds INSERT,
 * UPDATE and SELECT command templates from a Map's entries and a UISchema. Quoting and
 * placeholders come from the virtual WrapName and GenerateValueTemplate hooks, which by default
 * leave names unchanged and emit "?". The discovery methods return null unless a subclass
 * overrides them, as CouchDBAdapter does for GetDBs and GetDBSchemas.
 */
using SELLELIN.valreNo.EditModel.Adapters;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class DbAdapter : AuthAdapter, ISchemaProvider
    {
        public virtual bool UsesSchemas
        {
            get { return true; }
        }

        public virtual string GetSchemaName(UISchema uiSchema)
        {
            // Takes the text before the first dot, e.g. "sales.orders" gives "sales". A name
            // without a dot gives "".
            int i = uiSchema.Name.IndexOf('.');
            if (i >= 0)
            {
                return uiSchema.Name.Substring(0, i);
            }

            return "";
        }

        /// <summary>
        /// False by default, meaning sort entries may mix directions.
        /// </summary>
        public virtual bool UniDirectionalSorting
        {
            get { return false; }
        }

        public DbAdapter(Project project): base(project)
        {
            CommonInit();
        }

        public DbAdapter(Project project, string name) : base(project, name)
        {
            CommonInit();
        }

        public DbAdapter(Project project, IConfigObjectFactory factory, XmlElement elem) : base(project, factory, elem)
        {
            CommonInit();
        }

        void CommonInit()
        {
            // Shared by every constructor, so each instance, including ones loaded from XML, is
            // set up as output-only.
            InputAdapter = false;
            OutputAdapter = true;
        }

        // Generic insert generation for RDB
        public DbOperationSchema GenerateInsertSchema(Map map, UISchema uischema)
        {
            DbOperationSchema dbSchema = new DbOperationSchema("MainClause");
            // INSERT INTO table
            string tableName = WrapTableName(uischema.SchemaName, uischema.ObjectName);

            string insertTemplate = "INSERT INTO " + tableName + " (";

            // Entries whose destination starts with "F#" are left out. The query is deferred and
            // enumerated by both loops below, so the column list and the value list walk the same
            // entries in the same order.
            var entries = from entry in map.Entries where !entry.DestName.StartsWith("F#") select new { Name = entry.DestName, Type = entry.DestType };

            // fields from MainClause
            bool firstTime = true;
            foreach (var entry in entries)
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    insertTemplate += ",";
                }

                insertTemplate += WrapName(entry.Name);
            }

            insertTemplate += ") VALUES (";

            // Values
            firstTime = true;
            // Placeholder numbers start at 1. With default hooks, columns a and b in schema s,
            // table t give "INSERT INTO s.t (a,b) VALUES (?,?)".
            int paramCount = 1;
            foreach (var entry in entries)
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    insertTemplate += ",";
                }

                UIColumnSchema colSchema = uischema.ParseChild(entry.Name) as UIColumnSchema;
                if (colSchema != null && !string.IsNullOrEmpty(colSchema.CharMaxLength))
                {
                    Math.Min(Int32.MaxValue, long.Parse(colSchema.CharMaxLength, CultureInfo.InvariantCulture));
                }
                if (!dbSchema.Entries.Contains(entry.Name))
                {
                    dbSchema.Entries.Add(new DBSchemaEntry(entry.Name, entry.Type));
                }
                
                insertTemplate += GenerateValueTemplate(entry.Name, entry.Type, paramCount);
                paramCount++;
            }

            insertTemplate += ")";

            dbSchema.SqlCommand = insertTemplate;

            return dbSchema;
        }

        // Generic update generation for RDB
        public DbOperationSchema GenerateUpdateSchema(Map map, UISchema uischema)
        {
            DbOperationSchema dbSchema = new DbOperationSchema("MainClause");
            // UPDATE table
            string tableName = WrapTableName(uischema.SchemaName, uischema.ObjectName);

            // Produces SET assignments only, e.g. "UPDATE s.t SET a=?,b=?" with default hooks; the
            // template contains no WHERE clause.
            string updateTemplate = "UPDATE " + tableName + " SET ";

            var entries = from entry in map.Entries where !entry.DestName.StartsWith("F#") select new { Name = entry.DestName, Type = entry.DestType };

            // fields from MainClause
            bool firstTime = true;
            int paramCount = 1;
            foreach (var entry in entries)
            {
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    updateTemplate += ",";
                }

                UIColumnSchema colSchema = uischema.ParseChild(entry.Name) as UIColumnSchema;
                if (colSchema != null && !string.IsNullOrEmpty(colSchema.CharMaxLength))
                {
                    Math.Min(Int32.MaxValue, long.Parse(colSchema.CharMaxLength, CultureInfo.InvariantCulture));
                }

                updateTemplate += WrapName(entry.Name) + "=" + GenerateValueTemplate(entry.Name, entry.Type, paramCount);
                paramCount++;
                if (!dbSchema.Entries.Contains(entry.Name))
                {
                    dbSchema.Entries.Add(new DBSchemaEntry(entry.Name, entry.Type));
                }
            }

            dbSchema.SqlCommand = updateTemplate;

            return dbSchema;
        }

        public override AsciiSchema GenerateSelectSQL(Map returnMap, UISchema uischema)
        {
            string selectTemplate = "SELECT ";

            // Keeps one entry per source name, skipping empty names and those starting with "F#".
            // Macro names are dropped in the loop, so columns a, a, b give "SELECT a,b FROM t".
            var entries = IEnumerableUtility.Distinct(
                from entry in returnMap.Entries where !string.IsNullOrEmpty(entry.SrcName) && !entry.SrcName.StartsWith("F#") select new { Name = entry.SrcName, Type = entry.SrcType },
                (item) => item.Name);

            // fields from MainClause
            bool firstTime = true;
            foreach (var entry in entries)
            {
                if (UITableSchema.IsNameMacro(entry.Name))
                {
                    continue;
                }
                if (firstTime)
                {
                    firstTime = false;
                }
                else
                {
                    selectTemplate += ",";
                }

                selectTemplate += WrapName(entry.Name);
            }
            selectTemplate += " FROM " + WrapTableName(uischema.SchemaName, uischema.ObjectName);

            return new AsciiSchema("MainClause", selectTemplate);
        }

        private string WrapTableName(string schemaName, string tableName)
        {
            // An empty or null schema name gives the wrapped table name alone; otherwise both
            // parts are wrapped and joined with a dot.
            return (String.IsNullOrEmpty(schemaName)) ? WrapName(tableName) : WrapName(schemaName) + '.' + WrapName(tableName);
        }

        /// <summary>
        /// Identity by default. Overrides add the quoting that the statement builders above apply
        /// to every column, schema and table name.
        /// </summary>
        public virtual string WrapName(string name)
        {
            return name;
        }

        public virtual bool IsNameWrapped()
        {
            return false;
        }

        /// <summary>
        /// With no wrapping these return '\0', matching IsNameWrapped returning false.
        /// </summary>
        public virtual char FirstWrapChar()
        {
            return '\0';
        }

        public virtual char LastWrapChar()
        {
            return '\0';
        }


        /// <summary>
        /// Returns "?" whatever the name, type or index; overrides can use index for numbered
        /// parameters.
        /// </summary>
        public virtual string GenerateValueTemplate(string name, DataType type, int index)
        {
            return "?";
        }

        private bool NeedsSQLQuotes(BaseType type)
        {
            if (type == BaseType.STRING || type==BaseType.RAW || type==BaseType.HEX)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The discovery methods from here on return null by default, so callers get null from any
        /// adapter that does not override them.
        /// </summary>
        public virtual IList<UISchema> GetUISchemas(params object[] parameters)
        {
            return null;
        }

        public virtual IList<string> GetDBSchemas(string dbName)
        {
            return null;
        }

        public virtual IList<DBTableInfo> GetRoutines(IList<string> schemas)
        {
            return null;
        }

        public virtual IList<DBTableInfo> GetTables(IList<string> schemas)
        {
            return null;
        }

        public virtual IList<string> GetDBs(string enumItem)
        {
            return null;
        }

        public virtual UITableSchema GetTableSchema(DBTableInfo tableInfo)
        {
            return null;
        }

        public virtual UIPrototypeSchema GetPrototypeSchema(DBTableInfo info)
        {
            return null;
        }

        public virtual UISchema GetUISchema()
        {
            return null;
        }

        public virtual UISchema GetUIPrototypeGroup()
        {
            return null;
        }
    }
}
