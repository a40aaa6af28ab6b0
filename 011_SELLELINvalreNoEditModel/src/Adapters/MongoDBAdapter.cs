/*
 * Connects to a MongoDB server through the MongoDB driver and translates between the editor's
 * order-by and where-clause entries and MongoDB JSON query documents. GetMongoClient builds a
 * connection string from the inherited host, port and credential settings plus the UseSSL flag,
 * and every server call (validation, database and collection listing, schema sampling) starts from
 * it. The two where-clause methods are inverses. GenerateWhereSchemaAndWhereMap turns entries into
 * an {"$or": [...]} template with %whereN_0% placeholders and a Map binding each placeholder.
 * ConvertWhereSchemaToWhereEntries parses such a template back and numbers the phrases in the same
 * order, so the placeholder names line up. The order-by pair likewise converts between a
 * one-property sort document and entries, adding or stripping the base object name when the
 * BaseObjAdded bit is set in jsonOptions.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using MongoDB.Driver;
using MongoDB.Bson;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class MongoDBAdapter : DbAdapter
    {
        public override string Type()
        {
            return "MongoDBAdapter";
        }

        public bool UseSSL
        {
            get { return useSSL; }
            set { useSSL = value; }
        }

        /// <summary>
        /// Defaults to true for adapters built in code; the XML constructor overrides it.
        /// </summary>
        private bool useSSL = true;

        public MongoDBAdapter(Project project) : base(project)
        {
        }

        public MongoDBAdapter(Project project, string name) : base(project, name)
        {
        }

        public MongoDBAdapter(Project project, IConfigObjectFactory factory, XmlElement elem) : base(project, factory, elem)
        {
            // bool.TryParse sets the out value to false when parsing fails, so a missing or
            // unreadable UseSSL attribute turns SSL off instead of keeping the true default.
            bool.TryParse(elem.GetAttribute("UseSSL"), out useSSL);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement element = base.Export(doc);
            element.SetAttribute("Type", Type());
            // Writes "True" or "False"; bool.TryParse accepts either case, so the value
            // round-trips through the XML constructor.
            element.SetAttribute("UseSSL", useSSL.ToString());
            return element;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            // The cast throws if the source adapter is not a MongoDBAdapter.
            MongoDBAdapter ep = (MongoDBAdapter)adapter;
            useSSL = ep.useSSL;
        }

        public MongoClient GetMongoClient()
        {
            string url = "mongodb://";

            // Credentials are added only when a user name is set. Both parts are percent-escaped,
            // so a ':' or '@' inside them cannot break the URL, and a null password becomes empty.
            if (!string.IsNullOrEmpty(this.Username))
            {
                url += Uri.EscapeDataString(this.Username) + ":" + Uri.EscapeDataString(this.Password ?? "") + "@";
            }

            url += this.Host;
            // A port of 0 writes no port, leaving the port to the driver's default.
            if (this.Port != 0)
            {
                url += ":" + string.Format("{0}", this.Port);
            }

            if (useSSL)
            {
                url += "/?ssl=true";
            }

            return new MongoClient(url);
        }

        public override string ValidateConnection()
        {
            MongoClient client;
            IAsyncCursor<BsonDocument> list;
            try
            {
                client = GetMongoClient();
                // Listing the databases and draining the cursor through GetDBList makes the check
                // contact the server; any failure is returned as a message string instead of being
                // thrown.
                list = client.ListDatabases();
                GetDBList(list);
                return "The connection is valid.";
            }
            catch (Exception ex)
            {
                return "Connection error: " + ex.Message;
            }
        }

        public override IList<string> GetDBs(string enumItem)
        {
            try
            {
                MongoClient client = GetMongoClient();
                // An empty or null enumItem lists database names; otherwise enumItem is taken as a
                // database name and its collection names are listed.
                if (string.IsNullOrEmpty(enumItem))
                {
                    var list = client.ListDatabases();
                    return GetDBList(list);
                }
                else
                {
                    var database = client.GetDatabase(enumItem);
                    return GetCollectionList(database);
                }
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception carrying only the original message, prefixed with
                // "GetDBs error: ".
                throw new Exception("GetDBs error: " + e.Message);
            }
        }

        public IList<string> GetDBList(IAsyncCursor<BsonDocument> list)
        {
            IList<string> dbList = new List<string>();
            // Drains the cursor one batch at a time; each name comes from a document's "name"
            // element, and documents without one are skipped.
            while (list.MoveNext())
            {
                BsonDocument[] docs = list.Current.ToArray();
                for (int i = 0; i < docs.Count(); i++)
                {
                    BsonDocument doc = docs[i];
                    string dbName = GetDocName(doc);
                    if (!string.IsNullOrEmpty(dbName))
                    {
                        dbList.Add(dbName);
                    }
                }
            }
            return dbList;
        }

        /// <summary>
        /// Returns the first element named "name" as text, or an empty string when there is none;
        /// the database and collection listings both use it.
        /// </summary>
        public string GetDocName(BsonDocument doc)
        {
            foreach (var item in doc.Elements)
            {
                var value = item.Value;
                if (item.Name == "name")
                {
                    return value.ToString();
                }
            }
            return "";
        }

        public IList<string> GetCollectionList(IMongoDatabase database)
        {
            IList<string> collectionList = new List<string>();
            var list = database.ListCollections();
            while (list.MoveNext())
            {
                BsonDocument[] docs = list.Current.ToArray();
                for (int i = 0; i < docs.Count(); i++)
                {
                    BsonDocument doc = docs[i];
                    string collectionName = GetDocName(doc);
                    if (!string.IsNullOrEmpty(collectionName))
                    {
                        collectionList.Add(collectionName);
                    }
                }
            }
            return collectionList;
        }

        public override IList<string> GetDBSchemas(string collectionPath)
        {
            try
            {
                // collectionPath = database.collection
                int l = collectionPath.IndexOf('.');
                // Without a dot there is no database part, so no schemas are returned.
                if (l == -1)
                {
                    return new List<string>();
                }

                // Splits at the first dot only, so "shop.orders.archive" gives database "shop" and
                // collection "orders.archive".
                string dbName = collectionPath.Substring(0, l);
                string cName = collectionPath.Substring(l + 1, collectionPath.Length - l - 1);

                MongoClient client = GetMongoClient();
                var collection = client.GetDatabase(dbName).GetCollection<BsonDocument>(cName);

                // get all documents in the collection
                var filter = Builders<BsonDocument>.Filter.Empty;
                var documents = collection.Find(filter).ToList();

                // Used as a set: keys are distinct schema strings and the values are never read,
                // so documents with the same shape yield one schema.
                Dictionary<string, int> schemaStrings = new Dictionary<string, int>();
                // create schemas for all documents
                foreach (BsonDocument doc in documents)
                {
                    // Removing _id keeps the identifier out of the generated schema; only the
                    // loaded copy is changed, not the stored document.
                    doc.Remove("_id");
                    JObject obj = JObject.Parse(doc.ToJson());
                    if (obj != null)
                    {
                        // create JSON schema from document
                        string jsonS = JSONSchema.CreateJsonSchema(obj).ToString();
                        if (!schemaStrings.ContainsKey(jsonS))
                        {
                            schemaStrings.Add(jsonS, 0);
                        }
                    }
                }
                return schemaStrings.Keys.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Expects a sort document such as {"price": -1}; text that is not a JSON object gives an
        /// empty list.
        /// </summary>
        public override IList<OrderByClauseEntry> ConvertOrderByClauseToOrderByEntries(string orderByClause, uint jsonOptions)
        {
            IList<OrderByClauseEntry> entries = new List<OrderByClauseEntry>();

            JObject orderByObject = null;

            try
            {
                orderByObject = JObject.Parse(orderByClause);
            }
            catch(Exception)
            {
                return entries;
            }

            foreach (JProperty item in orderByObject.Children())
            {
                string order;
                // A value of 1 means Ascending and any other integer means Descending; a
                // non-numeric value makes ToObject throw, and that is not caught here.
                int num = item.Value.ToObject<int>();
                if (num == 1)
                {
                    order = "Ascending";
                }
                else
                {
                    order = "Descending";
                }
                string name = item.Name;
                // With the BaseObjAdded bit set, the field gets the base object name in front, as
                // in BaseObjName + ".price"; GenerateOrderBySchema strips it again.
                if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                {
                    name = JSONSchema.BaseObjName + "." + name;
                }

                entries.Add(new OrderByClauseEntry(name, order));
                // Only one property per order by clause
                break;
            }

            return entries;
        }

        public override string GenerateOrderBySchema(IList<OrderByClauseEntry> entries, uint jsonOptions, ref Operation operation)
        {
            // No entries clears the operation's OrderBy (when an operation is given) and yields an
            // empty string; in every other case the operation is left untouched.
            if (entries.Count == 0)
            {
                if (operation != null)
                {
                    operation.OrderBy = "";
                }
                return "";
            }

            JObject orderByObject = new JObject();
            foreach (OrderByClauseEntry entry in entries)
            {
                string columnName = entry.Column;
                if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                {
                    // remove outer object object name if it exists AND base object added
                    int index = columnName.IndexOf('.');
                    // Only the part up to the first dot is dropped, so "Base.items.qty" becomes
                    // "items.qty".
                    if (index != -1)
                    {
                        // found at least one '.' 
                        columnName = columnName.Substring(index + 1);
                    }
                }
                JProperty jprop;
                // Only the exact string "Ascending" maps to 1; every other sort order becomes -1.
                if (entry.SortOrder == "Ascending")
                {
                    jprop = new JProperty(columnName, 1);
                }
                else
                {
                    jprop = new JProperty(columnName, -1);
                }
                // JObject.Add throws for a property name that is already present, so two entries
                // for the same column fail here.
                orderByObject.Add(jprop);
            }

            return JsonConvert.SerializeObject(orderByObject, Newtonsoft.Json.Formatting.Indented);
        }

        public override List<WhereClauseEntry> ConvertWhereSchemaToWhereEntries(AsciiSchema whereSchema, Map whereMap, uint jsonOptions)
        {
            List<WhereClauseEntry> entries = new List<WhereClauseEntry>();
            // A missing schema, a missing map or an empty template yields no entries.
            if (whereSchema == null || whereMap == null || string.IsNullOrEmpty(whereSchema.Template))
            {
                return entries;
            }

            JObject mainObject = null;
            try
            {
                string whereStr = whereSchema.Template;

                string newStr = "";

                int start = 0;
                // The template can hold bare placeholders such as %where0_0%, because
                // GenerateWhereSchemaAndWhereMap strips the quotes from non-string variables.
                // Those are not valid JSON, so each one is quoted before parsing.
                int index = whereStr.IndexOf("%where", start);
                while (index != -1)
                {
                    // For an unquoted placeholder, the one character before it and the one after
                    // it are replaced by double quotes. With the indented output of
                    // GenerateWhereSchemaAndWhereMap these are the space after the colon and the
                    // first line-break character, so "$gt": %where0_0% becomes "$gt":"%where0_0%".
                    if (whereStr[index - 1] != '"' && whereStr[index - 1] != '\'')
                    {
                        // expression needs to be in quotes
                        int end2 = whereStr.IndexOf('%', index + 1);
                        string where = whereStr.Substring(index, end2 - index + 1);
                        newStr += whereStr.Substring(start, index - 1 - start) + "\"" + where + "\"";
                        start = end2 + 2;    // move past the expression + quotes 
                    }
                    else
                    {
                        // this where phrase has the expression in quotes already
                        int end2 = whereStr.IndexOf('%', index + 1);
                        // Copies through the closing '%', so the existing closing quote starts the
                        // next copied segment.
                        newStr += whereStr.Substring(start, end2 - start + 1);
                        start = end2 + 1;    // move past the expression 
                    }
                    index = whereStr.IndexOf("%where", start);
                }
                newStr += whereStr.Substring(start);
                mainObject = JObject.Parse(newStr);
            }
            catch (Exception)
            {
                // Any failure, including a placeholder with no closing '%' or JSON that still does
                // not parse, ends in an empty list.
                return entries;
            }

            JArray orObject = null;

            // Only the top-level "$or" property is read; a template without it gives no entries.
            foreach (var item in mainObject.Children())
            {
                JProperty orProp = (JProperty)item;
                //is this an "$or" token
                if (orProp.Name == "$or")
                {
                    orObject = orProp.Value as JArray;
                    break;
                }
            }

            if (orObject == null)
            {
                return entries;
            }

            // conj holds each entry's link to the previous one. A plain $or item and the first
            // item of an $and group take the current value, later $and items take AND, and after
            // each item or group it becomes OR. Example:
            // {"$or":[{"a":..},{"$and":[{"b":..},{"c":..}]}]} gives a (AND, FirstClause), b (OR),
            // c (AND).
            string conj = "AND";
            bool first = true;
            // phraseIndex is advanced once per created entry, so the entries get where0_0,
            // where1_0 and so on in the same order GenerateWhereSchemaAndWhereMap assigns them.
            int phraseIndex = 0;
            foreach (var orArrayItem in orObject)
            {
                // This is supposed to represent an "Or" clause
                foreach (JProperty item in ((JObject)orArrayItem).Children())
                {
                    if (item.Name == "$and")
                    {
                        // There are multiple "And" clauses
                        var andObject = item.Value as JArray;
                        foreach (var andArrayItem in andObject)
                        {
                            foreach (var andItem in ((JObject)andArrayItem).Children())
                            {
                                // This is an "And" clause
                                WhereClauseEntry entry = CreateWhereEntryFromJObject(conj, (JProperty)andItem, whereMap, jsonOptions, ref phraseIndex);
                                // Only the very first entry created is flagged as FirstClause.
                                if (first)
                                {
                                    first = false;
                                    entry.FirstClause = true;
                                }
                                entries.Add(entry);
                                conj = "AND";
                                // Only one clause item per set
                                break;
                            }
                        }

                        conj = "OR";
                    }
                    else
                    {
                        // This is an "Or" clause
                        WhereClauseEntry entry = CreateWhereEntryFromJObject(conj, item, whereMap, jsonOptions, ref phraseIndex);
                        if (first)
                        {
                            first = false;
                            entry.FirstClause = true;
                        }
                        entries.Add(entry);
                        conj = "OR";
                    }
                }
            }

            return entries;
        }

        public override void GenerateWhereSchemaAndWhereMap(IList<WhereClauseEntry> entries, ref Map whereMap, ref Schema whereSchema, uint jsonOptions)
        {
            // entries = { (||&&column=expr) | (||&&column=table.column) | (||&&column<> expr) | (||&&column<> table.column) ]+
            if (entries.Count == 0)
            {
                // With no entries both outputs become null, meaning there is no where clause.
                whereMap = null;
                whereSchema = null;
                return;
            }

            // A new map replaces the caller's and carries over only the destination schema
            // settings, so whereMap must be non-null when entries exist; its source side is set to
            // the Automation schema.
            Map tmpM = new Map(this.Project, "whereMap");
            tmpM.DestSchemaName = whereMap.DestSchemaName;
            tmpM.DestSchemaPath = whereMap.DestSchemaPath;
            tmpM.DestSchemaType = whereMap.DestSchemaType;
            whereMap = tmpM;
            whereMap.SrcSchemaType = SchemaType.Automation;
            whereMap.SrcSchemaName = "Automation";
            whereMap.SrcSchemaPath = "\\Automation";

            // Collects the placeholders of non-string variables, whose surrounding quotes are
            // removed from the final JSON.
            List<string> varReplStrings = new List<string>();

            JObject mainObject = new JObject();

            JArray orArray = new JArray(); // array of 'or' clauses

            mainObject.Add("$or", orArray);

            JArray andArray = null;    // current 'and' object

            JObject element = null; // element for the current where phrase

            bool first = true;

            int phraseIndex = 0;

            // Each entry's JSON element is placed one iteration late, when the next entry's
            // conjunction shows whether it belongs in an $and group; lastConj keeps the final
            // conjunction so the last element can be placed after the loop.
            string lastConj = "";
            for (int i = 0; i < entries.Count; i++)
            {
                WhereClauseEntry entry = entries[i];
                string expr;

                // detect changes in 'or' and 'and' objects
                if (first)
                {
                    first = false;
                    // there is no previous element to add yet
                }
                else
                {
                    lastConj = entry.Conj;
                    // AND puts the previous element into the open $and array, first creating one
                    // and appending it to $or if none is open. OR closes an open $and array with
                    // the previous element or, if none is open, adds that element straight to $or.
                    // Example: a, b (OR), c (AND) gives
                    // {"$or":[{"a":..},{"$and":[{"b":..},{"c":..}]}]}.
                    if (entry.Conj == "AND")
                    {
                        if (andArray == null)
                        {
                            // create a new and object
                            JObject andObject = new JObject();
                            andArray = new JArray();
                            andObject.Add("$and", andArray);
                            orArray.Add(andObject);
                        }
                        andArray.Add(element);
                    } else
                    {
                        if (andArray != null)
                        {
                            andArray.Add(element);
                            andArray = null;
                        } else
                        {
                            orArray.Add(element);
                        }
                    }
                }


                // Doubling each '%' in a constant sets a literal percent sign apart from the
                // single '%' that delimits placeholders.
                if (entry.ConstExpression)
                {
                    // Constant expressions have a value, like 3 or 'string'
                    expr = entry.Expression.Replace("%", "%%");

                    MapElement me = new MapElement(false, false, entry.Column, entry.ColumnType, phraseIndex, ItemValueType.SchemaEntry);
                    whereMap.MapElements.Add(me);
                }
                else
                {
                    // Variables are written between '%' characters

                    // create a new map entry for the variable
                    string mapName = "where" + phraseIndex + "_0";
                    // Example: phraseIndex 2 gives map name where2_0 and placeholder %where2_0%,
                    // the same name CreateWhereEntryFromJObject derives when it reads the template
                    // back.
                    expr = "%" + mapName + "%";
                    if (entry.ExpressionType.BaseType != Config.BaseType.STRING)
                    {
                        // update the schema template to remove the '"' characters around the expression in whereSchemaClause for
                        // this entry
                        varReplStrings.Add(expr);
                    }

                    // Each variable phrase adds one MapEntry and one MapElement, while a constant
                    // phrase adds only a MapElement.
                    MapEntry mapEntry = new MapEntry(mapName, entry.ColumnType, entry.Expression, entry.ExpressionType);
                    mapEntry.DestIndex = -1;
                    mapEntry.SrcIndex = -1;
                    MapElement mapElem = new MapElement(true, false, entry.Expression, entry.ExpressionType, phraseIndex, ItemValueType.SchemaEntry);
                    whereMap.MapElements.Add(mapElem);
                    whereMap.Entries.Add(mapEntry);
                }




                JObject columnObject = new JObject();
                JObject valueObject = new JObject();
                // The operator key comes from WhereOpToCouchDBOp, so an unrecognised operator
                // gives an empty key; the value is typed for constants and is the placeholder
                // string for variables.
                valueObject.Add(WhereOpToCouchDBOp(entry.Op), GetExprJValue(entry, expr));

                string column = entry.Column;

                // remove outer object name if exists AND base object added
                if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                {
                    // Drops everything up to the first dot, which reverses the prefix that is
                    // added when entries are read back.
                    int index = column.IndexOf('.');
                    if (index != -1)
                    {
                        // found at least one '.' in the expression
                        column = column.Substring(index + 1);
                    }
                }

                columnObject.Add(column, valueObject);
                element = columnObject;


                // Advanced once per entry, so the placeholder names follow entry order.
                phraseIndex++;
            }

            // add the last element
            if (lastConj == "AND")
            {
                if (andArray == null)
                {
                    // create a new and object
                    JObject andObject = new JObject();
                    andArray = new JArray();
                    andObject.Add("$and", andArray);
                    orArray.Add(andObject);
                }
                andArray.Add(element);
            }
            else
            {
                if (andArray != null)
                {
                    andArray.Add(element);
                    andArray = null;
                }
                else
                {
                    orArray.Add(element);
                }
            }
            string json = mainObject.ToString();
            // loop through the replacement strings to remove the double quotes
            foreach (string replStr in varReplStrings)
            {
                // replace replStr (with double quotes) with replStr (without double quotes)
                string str = "\"" + replStr + "\"";
                // Example: "%where0_0%" with its quotes becomes %where0_0%, so the template holds
                // the bare placeholder for non-string types.
                json = json.Replace(str, replStr);
            }
            // create the whereSchema
            whereSchema = new AsciiSchema("whereSchema", json);
        }

        /// <summary>
        /// The reverse of WhereOpToCouchDBOp; any other operator gives an empty string.
        /// </summary>
        private string CouchDBOpToWhereOp(string whereOp)
        {
            switch (whereOp)
            {
                case "$eq":
                    return "=";
                case "$ne":
                    return "<>";
                case "$lte":
                    return "<=";
                case "$gte":
                    return ">=";
                case "$gt":
                    return ">";
                case "$lt":
                    return "<";
                default:
                    return "";
            }
        }

        private JValue GetExprJValue(WhereClauseEntry entry, string expr)
        {
            // Variables pass through as the placeholder string; only constants are converted to
            // the column's type.
            if(entry.ConstExpression)
            {
                switch (entry.ColumnType.BaseType)
                {
                    case Config.BaseType.BOOL:
                        // Case-insensitive: "true", "'true'" and "1" give true, and anything else
                        // gives false.
                        string tmp = expr.ToUpper();
                        if (tmp == "TRUE" || tmp == "'TRUE'" || tmp == "1")
                        {
                            return new JValue(true);
                        }
                        else
                        {
                            return new JValue(false);
                        }
                    case Config.BaseType.INT8:
                    case Config.BaseType.INT16:
                    case Config.BaseType.INT32:
                    case Config.BaseType.INT64:
                        long intValue = 0;
                        // A value that does not parse, such as "'12'" or "3.5", becomes 0.
                        long.TryParse(expr, out intValue);
                        return new JValue(intValue);
                    case Config.BaseType.FLOAT32:
                    case Config.BaseType.FLOAT64:
                        double doubleValue = 0;
                        // A value that does not parse becomes 0.
                        double.TryParse(expr, out doubleValue);
                        return new JValue(doubleValue);
                    default:
                        // Strips the first and last character when the value starts with a single
                        // quote, so "'abc'" becomes "abc"; the '%' signs the caller doubled stay
                        // doubled.
                        if(expr.Length > 1 && expr[0] == '\'')
                        {
                            expr = expr.Substring(1, expr.Length - 2);
                        }
                        // element type is string
                        return new JValue(expr);
                }
            } else
            {
                return new JValue(expr);
            }
        }

        // convert where op to the MongoDB comparison operator
        private string WhereOpToCouchDBOp(string whereOp)
        {
            switch (whereOp)
            {
                case "=":
                    return "$eq";
                case "<>":
                    return "$ne";
                case "<=":
                    return "$lte";
                case ">=":
                    return "$gte";
                case ">":
                    return "$gt";
                case "<":
                    return "$lt";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds one entry from a property such as "age": {"$gt": "%where0_0%"}. Only the first
        /// operator inside the value object is used, and null is returned when that object has no
        /// properties.
        /// </summary>
        private WhereClauseEntry CreateWhereEntryFromJObject(string conj, JProperty prop, Map whereMap, uint jsonOptions, ref int phraseIndex)
        {
            string expression;
            string whereOp;
            string columnType = "";
            bool constExpression;

            string column = prop.Name;
            foreach (var propObject in prop.Children())
            {
                foreach (var propItem in ((JObject)propObject).Children())
                {
                    JProperty opValue = (JProperty)propItem;
                    // convert operand to where op
                    whereOp = CouchDBOpToWhereOp(opValue.Name);

                    // ToString on a string value yields the raw text without JSON quotes.
                    expression = opValue.Value.ToString();

                    constExpression = true;
                    // A placeholder wrapped in single quotes, such as '%where0_0%', loses its
                    // first and last character.
                    if (expression.IndexOf("'%") == 0)
                    {
                        expression = expression.Substring(1, expression.Length - 2);

                    }
                    // A leading '%' marks a variable, which MapWhereClauseName resolves through
                    // the where map while also supplying the column type; everything else is a
                    // constant.
                    if (expression.Length > 0 && expression[0] == '%')
                    {
                        // variable
                        expression = MapWhereClauseName(expression, whereMap, out columnType);
                        constExpression = false;
                    }

                    // prepend the base object name if the base object was added
                    if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                    {
                        column = JSONSchema.BaseObjName + "." + column;
                    }

                    WhereClauseEntry entry = new WhereClauseEntry(conj, column, whereOp, expression, columnType);
                    entry.ConstExpression = constExpression;
                    // Uses the current phraseIndex and then advances the caller's counter, so the
                    // next call gets the next name.
                    string mapName = "where" + phraseIndex++ + "_0";
                    SetWhereEntryTypes(entry, mapName, whereMap); // this also handles the table.column
                    // String constants are wrapped back in single quotes, the form GetExprJValue
                    // strips when it generates JSON.
                    if (entry.ColumnType != null && entry.ColumnType.BaseType == Config.BaseType.STRING && entry.ConstExpression)
                    {
                        entry.Expression = "'" + entry.Expression + "'";
                    }
                    return entry;
                }
            }
            
            return null;
        }
    }
}
