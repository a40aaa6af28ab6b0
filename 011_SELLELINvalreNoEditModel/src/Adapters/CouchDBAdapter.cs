/*
 * Talks to a CouchDB server over HTTP or HTTPS and converts the editor's flat sort and filter
 * entries to and from CouchDB's JSON query syntax. Every network call builds its address with
 * CreateURL from useSSL, Host and Port, and opens it through GetWebClient, which also sets
 * process-wide TLS and certificate settings. GenerateOrderBySchema and
 * ConvertOrderByClauseToOrderByEntries form a pair, as do GenerateWhereSchemaAndWhereMap and
 * ConvertWhereSchemaToWhereEntries: the first of each writes JSON, and the second reads the same
 * shape back. In both pairs the BaseObjAdded bit in jsonOptions strips the prefix up to the first
 * dot on output and prepends BaseObjName on input.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELLELIN.valreNo.EditModel.Schemas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    public class CouchDBAdapter : DbAdapter
    {
        private const string httpPrefix = "http://";
        private const string httpsPrefix = "https://";

        /// <summary>
        /// Chooses the URL scheme in CreateURL. It is stored as the UseSSL attribute by Export and
        /// copied by CopySettings.
        /// </summary>
        bool useSSL = true;

        public override string Type()
        {
            return "CouchDBAdapter";
        }

        public bool UseSSL
        {
            get { return useSSL; } set { useSSL = value; }
        }

        /// <summary>
        /// Returning true tells callers that every sort entry must use one direction, which
        /// GenerateOrderBySchema enforces by throwing.
        /// </summary>
        public override bool UniDirectionalSorting
        {
            get { return true; }
        }

        public CouchDBAdapter(Project project): base(project)
        {
        }

        public CouchDBAdapter(Project project, string name) : base(project, name)
        {
        }

        public CouchDBAdapter(Project project, IConfigObjectFactory factory, XmlElement elem): base(project, factory, elem)
        {
            // bool.TryParse sets useSSL to false when the attribute is missing or unparsable, so
            // such an element loads as plain HTTP even though the field starts as true.
            bool.TryParse(elem.GetAttribute("UseSSL"), out useSSL);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", Type());
            elem.SetAttribute("UseSSL", useSSL.ToString());
            return elem;
        }

        public override void CopySettings(Adapter adapter)
        {
            base.CopySettings(adapter);
            // The cast throws InvalidCastException unless the argument is a CouchDBAdapter.
            CouchDBAdapter a = (CouchDBAdapter)adapter;
            useSSL = a.useSSL;
        }

        public string CreateURL(string strParams)
        {
            string url;

            if (useSSL)
            {
                url = "https://";
            }
            else
            {
                url = "http://";
            }

            url += Host;
            if (Port != 0)
            {
                url += ":" + string.Format("{0}", Port);
            }
            url += strParams;

            return url;
        }

        public WebClient GetWebClient()
        {
            // The handler is removed before it is added to the process-wide callback, so repeated
            // calls keep a single copy; it affects every HTTPS request in the process. Protocol is
            // forced to TLS 1.2 for all connections as well.
            ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var request = new WebClient();

            // A Basic Authorization header is added only when Username is non-empty:
            // "user:password" is ASCII-encoded and then Base64-encoded. Otherwise the request goes
            // out without credentials.
            if (!string.IsNullOrEmpty(Username)) {
                string credentials = Convert.ToBase64String(
                    Encoding.ASCII.GetBytes(Username + ":" + Password));
                request.Headers[HttpRequestHeader.Authorization] = string.Format("Basic {0}", credentials);
            }

            return request;
        }

        public override string ValidateConnection()
        {
            try
            {
                var wc = GetWebClient();
                // A GET on the server root returns a JSON object whose "version" field is reported
                // below.
                Stream data = wc.OpenRead(CreateURL(""));

                StreamReader reader = new StreamReader(data);
                string dataText = reader.ReadToEnd();

                string strInfo = "The connection is valid.";

                // Parse throws if the body is not a JSON object. The catch turns that, like any
                // network error, into a returned message, so this method reports failure as text
                // rather than by throwing.
                var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(dataText);
                var version = (string)jsonObj.SelectToken("version");
                if (!string.IsNullOrEmpty(version))
                {
                    strInfo += "\nCouchDB v " + version;
                }
                data.Close();
                reader.Close();

                return strInfo;
            }
            catch (Exception ex)
            {
                return "Connection error: " + ex.Message;
            }
        }

        public static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // The certificate is accepted only when no SSL policy errors were reported. Because
            // the method is static, every delegate made from it compares equal, which is what lets
            // the -= in GetWebClient remove an earlier registration.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /*
         * Returns the list if DBs
         */
        public override IList<string> GetDBs(string enumItem)
        {
            try
            {
                var wc = GetWebClient();
                // The /_all_dbs endpoint answers with a JSON array of database names. Only scalar
                // items are kept, so a non-string element is skipped.
                Stream data = wc.OpenRead(CreateURL("/_all_dbs"));
                StreamReader reader = new StreamReader(data);
                string dataText = reader.ReadToEnd();

                data.Close();
                reader.Close();

                var jArray = JArray.Parse(dataText);

                List<string> strList = new List<string>();

                foreach (var item in jArray)
                {
                    if (item is JValue obj)
                    {
                        strList.Add(obj.ToString());
                    }
                }

                return strList;
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error, is rethrown as a plain Exception that
                // carries only the original message.
                throw new Exception("Connection error: " + ex.Message);
            }
        }

        /*
        * Gets the schemas from the dbName passed as parameter.
        */
        public override IList<string> GetDBSchemas(string dbName)
        {
            try
            {
                var wc = GetWebClient();
                // include_docs=true makes each row carry the full document under "doc", which is
                // what the schema is built from.
                Stream data = wc.OpenRead(CreateURL("/" + dbName + "/_all_docs?include_docs=true"));

                StreamReader reader = new StreamReader(data);
                string dataText = reader.ReadToEnd();

                data.Close();
                reader.Close();

                var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(dataText);

                List<string> strSchemas = new List<string>();

                // A response without a "rows" array yields an empty list rather than an error.
                if (!(jsonObj.SelectToken("rows") is JArray rows))
                {
                    return strSchemas;
                }

                // Used only as a set, with counts always left at 0, so documents of identical
                // structure produce a single schema string.
                Dictionary<string, int> dictSchemaStrToCntMap = new Dictionary<string, int>();

                foreach (var item in rows)
                {
                    // Sanity check
                    if (!(item is JObject))
                    {
                        continue;
                    }

                    JObject rowItem = (JObject)item;
                    if (!(rowItem.SelectToken("doc") is JObject doc))
                    {
                        continue;
                    }

                    // Remove query document(s)
                    JValue lang = doc.SelectToken("language") as JValue;
                    // Documents whose "language" is "query" are skipped, so they contribute no
                    // schema.
                    if (lang != null && lang.Value.ToString() == "query")
                    {
                        continue;
                    }

                    // If we have really some content then create a schema
                    doc.Remove("_id");
                    doc.Remove("_rev");
                    string s = JSONSchema.CreateJsonSchema(doc).ToString();

                    if (!dictSchemaStrToCntMap.ContainsKey(s))
                    {
                        dictSchemaStrToCntMap.Add(s, 0);
                    }
                }

                strSchemas = dictSchemaStrToCntMap.Keys.ToList<string>();

                return strSchemas;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a sort JSON such as [{"name":"asc"},{"age":"desc"}] into entries (name, Ascending)
        /// and (age, Descending). Text that does not parse yields an empty list. Each element must
        /// be an object, or the cast throws. With BaseObjAdded, "name" becomes BaseObjName +
        /// ".name".
        /// </summary>
        public override IList<OrderByClauseEntry> ConvertOrderByClauseToOrderByEntries(string orderByClause, uint jsonOptions)
        {
            IList<OrderByClauseEntry> entries = new List<OrderByClauseEntry>();

            JArray orderByArr = null;
            try
            {
                orderByArr = JArray.Parse(orderByClause);
            }
            catch (Exception)
            {
                return entries;
            }

            foreach (var orderItem in orderByArr)
            {
                JObject orderObj = (JObject)orderItem;

                foreach (JProperty property in orderObj.Children())
                {
                    string strSortOrder;
                    // The comparison is case-sensitive: any value other than exactly "asc", for
                    // example "ASC", becomes Descending.
                    if (property.Value.ToString() == "asc")
                    {
                        strSortOrder = "Ascending";
                    }
                    else
                    {
                        strSortOrder = "Descending";
                    }

                    string strAcsii = ((JProperty)property).Name;

                    if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                    {
                        strAcsii = JSONSchema.BaseObjName + "." + strAcsii;
                    }

                    entries.Add(new OrderByClauseEntry(strAcsii, strSortOrder));
                    // Only the first property of each array element is read; further keys in the
                    // same object are ignored.
                    break;
                }
            }

            return entries;
        }

        /// <summary>
        /// Writes entries as an indented array of one-key objects, for example (B.name, Ascending),
        /// (B.age, Ascending) with BaseObjAdded gives [{"name":"asc"},{"age":"asc"}]. The operation
        /// argument is touched only for an empty list, where its OrderBy is cleared and "" is
        /// returned.
        /// </summary>
        public override string GenerateOrderBySchema(IList<OrderByClauseEntry> entries, uint jsonOptions, ref Operation operation)
        {
            if (entries.Count == 0)
            {
                if (operation != null)
                {
                    operation.OrderBy = "";
                }

                return "";
            }

            // For CouchDB all sort orders must be in the same direction,
            // ascending or descending. If mixed sort orders are found
            // then the indexes won't be properly created and FDP
            // will fail.

            string strSortOrder = "";

            JArray jArray = new JArray();
            foreach (OrderByClauseEntry entry in entries)
            {
                string strCol = entry.Column;

                if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                {
                    int i = strCol.IndexOf('.');
                    if (i != -1)
                    {
                        strCol = strCol.Substring(i + 1);
                    }
                }

                // The first entry fixes the direction. A later entry with a different SortOrder
                // string throws ValidationException.
                if (string.IsNullOrEmpty(strSortOrder))
                {
                    strSortOrder = entry.SortOrder;
                }
                else
                {
                    if (strSortOrder != entry.SortOrder)
                    {
                        throw new ValidationException("For CouchDB sort orders must all be either ascending or descending.");
                    }
                }

                JProperty jProperty;
                // Any SortOrder other than "Ascending" is written as "desc".
                if (entry.SortOrder == "Ascending")
                {
                    jProperty = new JProperty(strCol, "asc");
                }
                else
                {
                    jProperty = new JProperty(strCol, "desc");
                }

                JObject jObj = new JObject();
                jObj.Add(jProperty);
                jArray.Add(jObj);
            }

            // Generate the result JSON
            string strJson = JsonConvert.SerializeObject(jArray, Newtonsoft.Json.Formatting.Indented);

            return strJson;
        }

        /// <summary>
        /// Reverses GenerateWhereSchemaAndWhereMap. A null schema, a null map or an empty template
        /// yields no entries, as does a template that still fails to parse after the macros are
        /// quoted.
        /// </summary>
        public override List<WhereClauseEntry> ConvertWhereSchemaToWhereEntries(AsciiSchema whereSchema, Map whereMap, uint jsonOptions)
        {
            // On output there where clause is a template. We handle the
            // "%whereXXX" macros in the template where we construct a JSON from the values of these macros.
            // On input we have a JSON object which we would like to convert back to a
            // flat where clause expression.

            List<WhereClauseEntry> entries = new List<WhereClauseEntry>();

            if (whereSchema == null || whereMap == null || string.IsNullOrEmpty(whereSchema.Template))
            {
                return entries;
            }

            JObject root = null;
            try
            {
                // Prepare the JSON parsing so replace the whereXXX macros with quoted ones
                string whereTemplate = whereSchema.Template;
                string modWhereTemplate = "";
                int pos = 0;
                // Non-string macros appear bare in the template, e.g. "$eq": %where1_0%, which is
                // not valid JSON, so they are quoted here. The unquoted branch drops the one
                // character before the macro and the one after it; in the indented output of
                // GenerateWhereSchemaAndWhereMap these are the space after the colon and a
                // line-break character. Macros already in quotes are copied through their closing
                // %.
                int idx0 = whereTemplate.IndexOf("%where", pos);
                while (idx0 != -1)
                {
                    if (whereTemplate[idx0 - 1] != '\"' && whereTemplate[idx0 - 1] != '\'')
                    {
                        int idx1 = whereTemplate.IndexOf('%', idx0 + 1);
                        string strMacro = whereTemplate.Substring(idx0, idx1 - idx0 + 1);
                        modWhereTemplate += whereTemplate.Substring(pos, idx0 - 1 - pos) + "\"" + strMacro + "\"";
                        pos = idx1 + 2;
                    }
                    else
                    {
                        int idx1 = whereTemplate.IndexOf('%', idx0 + 1);
                        modWhereTemplate += whereTemplate.Substring(pos, idx1 - pos + 1);
                        pos = idx1 + 1;
                    }
                    idx0 = whereTemplate.IndexOf("%where", pos);
                }
                modWhereTemplate += whereTemplate.Substring(pos);

                // Because of the positioning of the generated %where expressions
                // and the fact that the template where clause parser only
                // supports AND and OR the parsed JSON is always an array
                // which represents a top level OR disjunction of AND conjunctions
                root = JObject.Parse(modWhereTemplate);
            }
            catch (Exception)
            {
                return entries;
            }

            JArray orArr = null;

            // Only the top-level "$or" property is looked at. If it is absent or not an array, the
            // result is empty.
            foreach (var item in root.Children())
            {
                JProperty prop = (JProperty)item;

                if (prop.Name == "$or")
                {
                    orArr = prop.Value as JArray;
                    break;
                }
            }

            if (orArr == null)
            {
                return entries;
            }

            // Entries after the first inside an "$and" group get AND. The first entry after a
            // group, and each bare element, gets OR. For {"$or":[{"$and":[a,b]},c]} the result is
            // a (AND, FirstClause), b AND, c OR.
            string conj = "AND";

            bool firstEntry = true;
            // Counts every entry created, so the macro name "where{n}_0" looked up for the n-th
            // entry matches the phraseNo numbering used when the JSON was generated.
            int phraseIndex = 0;
            foreach (var item in orArr)
            {
                JObject orItemObj = (JObject)item;

                foreach (JProperty prop in orItemObj.Children())
                {
                    if (prop.Name == "$and")
                    {
                        // Introduce an AND conjunction
                        foreach (var item1 in prop.Value as JArray)
                        {
                            JObject andItemObj = (JObject)item1;

                            foreach (JProperty andProp in andItemObj.Children())
                            {
                                WhereClauseEntry entry = CreateWhereEntryFromJObject(conj, andProp, whereMap, jsonOptions, ref phraseIndex);
                                if (firstEntry)
                                {
                                    firstEntry = false;
                                    entry.FirstClause = true;
                                }
                                entries.Add(entry);
                                conj = "AND";
                                // Only the first property of each AND item is converted.
                                break;
                            }
                        }

                        conj = "OR";
                    }
                    else
                    {
                        // An OR conjunction embedded into
                        WhereClauseEntry entry = CreateWhereEntryFromJObject(conj, prop, whereMap, jsonOptions, ref phraseIndex);
                        if (firstEntry)
                        {
                            firstEntry = false;
                            entry.FirstClause = true;
                        }
                        entries.Add(entry);
                        conj = "OR";
                    }
                }
            }

            return entries;
        }

        /// <summary>
        /// Builds {"$or":[...]}, where runs of AND-joined entries are grouped under {"$and":[...]}.
        /// When entries is non-empty the incoming whereMap must not be null, because its
        /// destination settings are copied into a fresh Map that replaces it. An empty list sets
        /// both outputs to null.
        /// </summary>
        public override void GenerateWhereSchemaAndWhereMap(IList<WhereClauseEntry> entries, ref Map whereMap, ref Schema whereSchema, uint jsonOptions)
        {
            if (entries.Count == 0)
            {
                whereMap = null;
                whereSchema = null;
                return;
            }

            // Create and initialize the Map

            Map destMap = new Map(this.Project, "whereMap");
            destMap.DestSchemaName = whereMap.DestSchemaName;
            destMap.DestSchemaPath = whereMap.DestSchemaPath;
            destMap.DestSchemaType = whereMap.DestSchemaType;
            whereMap = destMap;
            whereMap.SrcSchemaType = UISchemas.SchemaType.Automation;
            whereMap.SrcSchemaName = "Automation";
            whereMap.SrcSchemaPath = "\\Automation";

            // Parameterize the where clause and create the where schema
            // We need to parameterize only non-constant expressions.

            List<string> names = new List<string>();

            JObject root = new JObject();
            JArray jOrArr = new JArray();
            root.Add("$or", jOrArr);

            JArray jAndArr = null;
            JObject jAndObj = null;

            bool firstEntry = true;
            int phraseNo = 0;
            string lastConj = "";
            for (int i = 0; i < entries.Count; i++)
            {
                WhereClauseEntry wEntry = entries[i];

                // Each entry's JSON object is held in jAndObj and placed one step later, once the
                // next entry's conjunction shows whether it belongs to an AND group. For a, b AND,
                // c OR: a joins a new $and array, b closes that group, and c is placed after the
                // loop, giving {"$or":[{"$and":[a,b]},c]}.
                if (!firstEntry)
                {
                    lastConj = wEntry.Conj;
                    if (wEntry.Conj == "AND")
                    {
                        if (jAndArr == null)
                        {
                            JObject o = new JObject();
                            jAndArr = new JArray();
                            o.Add("$and", jAndArr);
                            jOrArr.Add(o);
                        }
                        jAndArr.Add(jAndObj);
                    }
                    else
                    {
                        if (jAndArr != null)
                        {
                            jAndArr.Add(jAndObj);
                            jAndArr = null;
                        }
                        else
                        {
                            jOrArr.Add(jAndObj);
                        }
                    }
                }
                else
                {
                    firstEntry = false;
                }

                string whereExpr;
                if (wEntry.ConstExpression)
                {
                    // Doubling % stops a literal percent sign in a constant from being read as the
                    // start of a %...% macro in the template.
                    whereExpr = wEntry.Expression.Replace("%", "%%");

                    // Create constant Map element
                    MapElement mapElement = new MapElement(false, false, wEntry.Column, wEntry.ColumnType, phraseNo, ItemValueType.SchemaEntry);
                    whereMap.MapElements.Add(mapElement);
                }
                else
                {
                    // Create parametrized Map element
                    string strMacro = "where" + phraseNo.ToString() + "_0";
                    whereExpr = "%" + strMacro + "%";
                    if (wEntry.ExpressionType.BaseType != Config.BaseType.STRING)
                    {
                        // Quotes will be added when the undelying JSON is transformed into string. We remove them however here.
                        names.Add(whereExpr);
                    }
                    MapEntry mapEntry = new MapEntry(strMacro, wEntry.ColumnType, wEntry.Expression, wEntry.ExpressionType);
                    mapEntry.DestIndex = -1;
                    mapEntry.SrcIndex = -1;
                    MapElement mapElement = new MapElement(true, false, wEntry.Expression, wEntry.ExpressionType, phraseNo, ItemValueType.SchemaEntry);
                    whereMap.MapElements.Add(mapElement);
                    whereMap.Entries.Add(mapEntry);
                }

                JObject namedProp = new JObject();
                JObject opExpr = new JObject();
                opExpr.Add(WhereOpToCouchDBOp(wEntry.Op), GetExprJValue(wEntry, whereExpr));
                string colName = wEntry.Column;
                // With BaseObjAdded, the column loses everything up to its first dot, e.g. B.price
                // becomes price.
                if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                {
                    int dotIndex = colName.IndexOf('.');
                    if (dotIndex != -1)
                    {
                        colName = colName.Substring(dotIndex + 1);
                    }
                }
                namedProp.Add(colName, opExpr);

                jAndObj = namedProp;

                phraseNo++;
            }

            // Places the last held object. With a single entry lastConj stays "", so it goes
            // straight into the $or array.
            if (lastConj == "AND")
            {
                if (jAndArr == null)
                {
                    JObject o = new JObject();
                    jAndArr = new JArray();
                    o.Add("$and", jAndArr);
                    jOrArr.Add(o);
                }
                jAndArr.Add(jAndObj);
            }
            else
            {
                if (jAndArr != null)
                {
                    jAndArr.Add(jAndObj);
                    jAndArr = null;
                }
                else
                {
                    jOrArr.Add(jAndObj);
                }
            }

            // Generate the result JSON
            string strJson = root.ToString();
            // Removes the quotes around each recorded non-string macro across the whole text, e.g.
            // "%where1_0%" becomes %where1_0%, so a numeric or boolean value can be substituted
            // bare.
            foreach (string strName in names)
            {
                string xx = "\"" + strName + "\"";
                strJson = strJson.Replace(xx, strName);
            }

            whereSchema = new AsciiSchema("whereSchema", strJson);
        }

        /// <summary>
        /// Inverse of WhereOpToCouchDBOp. An unknown operator gives "".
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

        /// <summary>
        /// Converts a constant into a typed JSON value. Unparsable numbers become 0. Integers are
        /// parsed as Int64.
        /// </summary>
        private JValue GetExprJValue(WhereClauseEntry entry, string expr)
        {
            if (entry.ConstExpression)
            {
                switch (entry.ColumnType.BaseType)
                {
                    case Config.BaseType.BOOL:
                        {
                            // The match is case-insensitive after ToUpper: "true", "'True'" and
                            // "1" give true; anything else, e.g. "yes", gives false.
                            string exp = expr.ToUpper();
                            if (exp == "TRUE" || exp == "'TRUE'" || exp == "1")
                            {
                                return new JValue(true);
                            }
                            return new JValue(false);
                        }
                    case Config.BaseType.INT8:
                    case Config.BaseType.INT16:
                    case Config.BaseType.INT32:
                    case Config.BaseType.INT64:
                        {
                            // TryParse leaves 0 when parsing fails, so "12a" becomes 0.
                            long val = 0;
                            long.TryParse(expr, out val);
                            return new JValue(val);
                        }
                    case Config.BaseType.FLOAT32:
                    case Config.BaseType.FLOAT64:
                        {
                            double val = 0;
                            double.TryParse(expr, out val);
                            return new JValue(val);
                        }
                    default:
                        {
                            // A quoted string
                            if (expr[0] == '\'')
                            {
                                expr = expr.Substring(1, expr.Length - 2);
                            }
                            return new JValue(expr);
                        }
                }
            }

            // A parameterized entry keeps its %whereN_0% macro as a string value; for non-string
            // types the surrounding quotes are removed later in GenerateWhereSchemaAndWhereMap.
            return new JValue(expr);
        }

        /// <summary>
        /// Any operator not listed maps to "", which then becomes an empty operator key in the
        /// JSON.
        /// </summary>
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
        /// Converts one property such as "price": {"$gt": %where2_0%} into a WhereClauseEntry,
        /// using only the first operator inside the value object. The value must be a JSON object,
        /// or the foreach cast throws. Returns null when that object is empty.
        /// </summary>
        private WhereClauseEntry CreateWhereEntryFromJObject(string conj, JProperty prop, Map whereMap, uint jsonOptions, ref int phraseIndex)
        {
            string strName;
            string opStr;
            string strExpr;
            string strType = "";
            bool constExpr;

            strName = prop.Name;
            foreach (JObject jObj in prop.Children())
            {
                foreach (var item in jObj.Children())
                {
                    JProperty namedProp = (JProperty)item;

                    opStr = CouchDBOpToWhereOp(namedProp.Name);
                    strExpr = namedProp.Value.ToString();
                    constExpr = true;

                    // We sometimes put the macro in ''s. Remove them now.
                    if (strExpr.IndexOf("'%") == 0)
                    {
                        strExpr = strExpr.Substring(1, strExpr.Length - 2);
                    }
                   
                    if (strExpr.Length > 0 && strExpr[0] == '%')
                    {
                        // A macro. We need to find the macro definition in the whereMap
                        strExpr = MapWhereClauseName(strExpr, whereMap, out strType);
                        constExpr = false;
                    }

                    if ((jsonOptions & JSONSchema.BaseObjAdded) != 0)
                    {
                        strName = JSONSchema.BaseObjName + "." + strName;
                    }

                    WhereClauseEntry entry = new WhereClauseEntry(conj, strName, opStr, strExpr, strType);
                    entry.ConstExpression = constExpr;
                    SetWhereEntryTypes(entry, "where" + phraseIndex + "_0", whereMap);
                    // Advances once per entry, keeping the where{n}_0 names aligned with the
                    // phraseNo numbering used when the JSON was generated.
                    phraseIndex += 1;

                    if (entry.ColumnType != null && entry.ColumnType.BaseType == Config.BaseType.STRING)
                    {
                        if (entry.ConstExpression)
                        {
                            // String constants are re-wrapped in single quotes, e.g. abc becomes
                            // 'abc', which GetExprJValue strips again on output.
                            entry.Expression = "'" + entry.Expression + "'";
                        }
                    }

                    return entry;
                }
            }

            return null;
        }
    }
}
