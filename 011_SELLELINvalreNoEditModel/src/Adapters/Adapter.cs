/*
 * Models one configured adapter of a project: connection settings (host, port, timeouts), its
 * child triggers and endpoints, XML load and save, cloning and visitor traversal, plus static
 * checks that classify adapter type strings. Triggers and endpoints are each kept in name order by
 * AddTrigger and AddEndpoint. Change events from both collections feed a third, merged
 * name-ordered list, so the handler must be hooked by InitCollectionChangedNotifications before
 * children are added. A second group of virtual methods converts between SQL ORDER BY and WHERE
 * text and editable entry lists; the parsers tokenize through GetNextClauseElement, and the
 * generators act only when the instance is a DbAdapter. AdapterHelper builds table and prototype
 * UI schemas for a DbAdapter from a mixed list of objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.Adapters
{
    /// <summary>
    /// Base for all adapter kinds; subclasses override Type, Export, CopySettings and the virtual
    /// capability members below.
    /// </summary>
    public class Adapter : ConfigObject, IVisitable
    {
        /// <summary>
        /// Case-insensitive: true only when Type() lowercases to "plcadapter", which is what
        /// AutomationAdapter.Type returns.
        /// </summary>
        public static bool IsAutomationAdapter(Adapter a)
        {
            string type = a.Type().ToLower();
            return type == "plcadapter" ? true : false;
        }

        /// <summary>
        /// Delegates to the string overload with the adapter's Type() value.
        /// </summary>
        public static bool IsInputTriggerAdapter(Adapter a)
        {
            return IsInputTriggerAdapter(a.Type());
        }

        /// <summary>
        /// Case-insensitive membership test against a fixed set of eleven adapter type names; any
        /// other string, including an empty one, gives false, and a null argument throws at
        /// ToLower.
        /// </summary>
        public static bool IsInputTriggerAdapter(string a)
        {
            string type = a.ToLower();
            switch(type)
            {
                case "jmsadapter":
                case "wmqadapter":
                case "tcpadapter":
                case "ftpadapter":
                case "jmsowladapter":
                case "jmsamqadapter":
                case "restwsadapter":
                case "mqttadapter":
                case "msmqadapter":
                case "smtpadapter":
                case "wsadapter":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same pattern as IsInputTriggerAdapter for ten database adapter type names; unlisted
        /// names give false and null throws at ToLower.
        /// </summary>
        public static bool IsDBTriggerAdapter(string a)
        {
            string type = a.ToLower();
            switch (type)
            {
                case "oracleadapter":
                case "accessadapter":
                case "mssqladapter":
                case "mysqladapter":
                case "postgresqladapter":
                case "idb2adapter":
                case "zdb2adapter":
                case "db2adapter":
                case "couchdbadapter":
                case "mongodbadapter":
                return true;
                default:
                return false;
            }
        }

        public Project Project
        {
            get
            {
                return project;
            }
            set
            {
                project = value;
            }
        }

        /// <summary>
        /// Backslash-separated path from project to adapter; for example, project "P" and adapter
        /// "A" give "\P\A". It needs a non-null project, and endpoint paths are formed by appending
        /// "\" and the endpoint name to such a path.
        /// </summary>
        public string Path
        {
            get
            {
                return "\\" + project.Name + "\\" + Name;
            }
        }

        /// <summary>
        /// Dot-joined form of the same pair, so the example above gives "P.A".
        /// </summary>
        public string CleanPath
        {
            get
            {
                return project.Name + "." + Name;
            }
        }
        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }
        public int ConnectionTimeout
        {
            get { return connectionTimeout; }
            set { connectionTimeout = value; }
        }
        public int TXTimeout
        {
            get { return txTimeout; }
            set { txTimeout = value; }
        }

        /// <summary>
        /// These defaults match the values the XML constructor falls back to when the attribute is
        /// missing or empty.
        /// </summary>
        private int connectionTimeout = 10;
        private int txTimeout = 5; //transaction timeout in seconds

        /// <summary>
        /// Capability hook for subclasses; the base adapter needs no recordset parent, has no
        /// dynamic recordset and creates no parent entry (null).
        /// </summary>
        public virtual bool NeedsRecordsetParent()
        {
            return false;
        }

        public virtual bool DynamicRecordset
        {
            get
            {
                return false;
            }
        }

        public virtual StoredProcSchemaEntry CreateRecordsetParent()
        {
            return null;
        }
        /// <summary>
        /// Kept in name order as long as items go through AddEndpoint. The change handler is
        /// attached to the instance held when InitCollectionChangedNotifications ran, so a
        /// collection assigned here is not tracked by the merged list.
        /// </summary>
        public ObsConfigObjCollection<Endpoint> Endpoints
        {
            get
            {
                return endpoints;
            }
            set
            {
                endpoints = value;
            }
        }
        public ObsConfigObjCollection<Trigger> Triggers
        {
            get
            {
                return triggers;
            }
        }
        /// <summary>
        /// Merged, name-ordered view of triggers and endpoints, changed only by
        /// triggersOrEndpoints_CollectionChanged; it is not exported and Clone rebuilds it rather
        /// than copying it.
        /// </summary>
        public ObsConfigObjCollection<ConfigObject> TriggersAndEndpoints
        {
            get
            {
                return triggersAndEndpoints;
            }
        }

        /// <summary>
        /// Direction flags settable only by subclasses; AutomationAdapter sets both to true, while
        /// the base leaves both false.
        /// </summary>
        public bool InputAdapter
        {
            get
            {
                return inputAdapter;
            }
            protected set
            {
                inputAdapter = value;
            }
        }
        public bool OutputAdapter
        {
            get
            {
                return outputAdapter;
            }
            protected set
            {
                outputAdapter = value;
            }
        }
        public virtual bool HasBiDirectionalEndpoints
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Every constructor hooks the change handler, so children added afterwards also land in
        /// the merged list.
        /// </summary>
        public Adapter(Project project)
        {
            this.project = project;

            InitCollectionChangedNotifications();
        }

        public Adapter(Project project, string name)
        {
            this.project = project;
            this.Name = name;

            InitCollectionChangedNotifications();
        }

        /// <summary>
        /// All non-XML overloads leave both timeouts at their field defaults.
        /// </summary>
        public Adapter(Project project, string name, string initHost, int initPort)
        {
            this.project = project;

            this.host = initHost;
            this.port = initPort;

            this.Name = name;

            InitCollectionChangedNotifications();
        }
        /// <summary>
        /// Reads settings from an Adapter XML element, then builds children through the factory.
        /// The handler is hooked before any child is added, so the merged list fills while loading.
        /// Host reads as an empty string when the attribute is absent. Port stays 0 when absent or
        /// empty, and a non-numeric Port or timeout value makes int.Parse throw FormatException.
        /// </summary>
        public Adapter(Project project, IConfigObjectFactory factory, XmlElement elem)
                : base(elem)
        {
            this.project = project;

            InitCollectionChangedNotifications();

            host = elem.GetAttribute("Host");

            String p = elem.GetAttribute("Port");
            if (!String.IsNullOrEmpty(p))
            {
                // Parsed with the invariant culture to mirror Export, which writes with
                // NumberFormatInfo.InvariantInfo.
                port = int.Parse(p, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }

            String connTimeout = elem.GetAttribute("ConnectionTimeout");
            if (!String.IsNullOrEmpty(connTimeout))
            {
                connectionTimeout = int.Parse(connTimeout, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            else
            {
                connectionTimeout = 10;
            }

            String txTimeout = elem.GetAttribute("TxTimeout");
            if (!String.IsNullOrEmpty(txTimeout))
            {
                this.txTimeout = int.Parse(txTimeout, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            else
            {
                this.txTimeout = 5;
            }

            // Endpoints and triggers go through the sorted add methods, so their final order
            // depends on their names, not on document order.
            foreach (XmlElement ep in elem.SelectNodes("Endpoint"))
            {
                AddEndpoint(factory.CreateEndpoint(this, ep));
            }
            foreach (XmlElement tr in elem.SelectNodes("Trigger"))
            {
                AddTrigger(factory.CreateTrigger(this, tr));
            }

            foreach (XmlElement tr in elem.SelectNodes("ETrigger"))    //old ETrigger becomes new Trigger
            {
                AddTrigger(factory.CreateTrigger(this, tr));
            }
        }
        
        /// <summary> 
        /// Export this adapter and child objects to xml.
        /// </summary> 
        /// <param name="doc">Description: The xml document to serialze into.</param> 
        /// <returns>Description: This adapter as xml fragment.</returns> 
        public override XmlElement Export(XmlDocument doc)
        {
            // base.Export creates the element with tag "Adapter"; the attributes below are added
            // onto it.
            XmlElement elem = base.Export("Adapter", doc);
            // Host is written only when non-empty and Port only when non-zero; on reload a missing
            // Port becomes 0 again, so a port of 0 round-trips.
            if (!String.IsNullOrEmpty(host))
            {
                elem.SetAttribute("Host", host);
            }
            if (port != 0)
            {
                elem.SetAttribute("Port", port.ToString(NumberFormatInfo.InvariantInfo));
            }

            // Both timeouts are always written, so a reload restores them exactly instead of
            // falling back to 10 and 5.
            elem.SetAttribute("ConnectionTimeout", connectionTimeout.ToString(NumberFormatInfo.InvariantInfo));

            elem.SetAttribute("TxTimeout", this.txTimeout.ToString(NumberFormatInfo.InvariantInfo));

            // Triggers are emitted before endpoints; the loader selects them by tag name, so this
            // order does not affect reading back.
            foreach (Trigger t in Triggers)
            {
                elem.AppendChild(t.Export(doc));
            }
            foreach (Endpoint ep in Endpoints)
            {
                elem.AppendChild(ep.Export(doc));
            }
            return elem;
        }

        /// <summary>
        /// Deep copy: settings go through CopySettings, then freshly cloned triggers and endpoints
        /// go into new collections.
        /// </summary>
        public override Object Clone()
        {
            // MemberwiseClone leaves the clone referring to the original's collections; they are
            // replaced below before the clone's handler is attached, so the clone's adds do not
            // alter the original's lists.
            Adapter ad = MemberwiseClone() as Adapter;

            // CopySettings is virtual, so subclass settings such as AuthAdapter credentials are
            // copied too.
            ad.CopySettings(this);

            ad.triggersAndEndpoints = new ObsConfigObjCollection<ConfigObject>();

            if (triggers != null)
            {
                // The new collection has no handler yet, so these adds do not reach
                // triggersAndEndpoints. That list is filled once the handler is hooked up.
                ad.triggers = new ObsConfigObjCollection<Trigger>();
                foreach (Trigger t in triggers)
                {
                    ad.AddTrigger(t.Clone() as Trigger);
                }
            }
            if (endpoints != null)
            {
                ad.endpoints = new ObsConfigObjCollection<Endpoint>();
                foreach (Endpoint ep in endpoints)
                {
                    ad.AddEndpoint(ep.Clone() as Endpoint);
                }
            }

            // Runs after the rebuild and hooks the clone's handler onto the new collections. The
            // clone's own merged list is then filled from the cloned children.
            ad.InitCollectionChangedNotifications();
            // Each call passes a snapshot of a whole collection as one Add event; the handler
            // inserts its items one at a time, so the merged list ends up name-ordered across both
            // kinds.
            ad.triggersOrEndpoints_CollectionChanged(ad.triggers, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, ad.triggers.ToList()));
            ad.triggersOrEndpoints_CollectionChanged(ad.endpoints, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, ad.endpoints.ToList()));

            return ad;
        }

        /// <summary>
        /// Inserts before the first existing trigger whose name compares greater than or equal to
        /// the new one under StringUtility.CompareNumericStrings, otherwise appends, so an already
        /// ordered list stays ordered. An equal name goes in front of the existing one, and this
        /// method makes no duplicate check. The insert raises CollectionChanged, which also places
        /// the trigger in the merged list.
        /// </summary>
        public void AddTrigger(Trigger trig)
        {
            for (int count = 0; count < Triggers.Count; count++)
            {
                if (StringUtility.CompareNumericStrings(trig.Name, Triggers[count].Name, true) <= 0)
                {
                    Triggers.Insert(count, trig);
                    return;
                }
            }
            Triggers.Add(trig);
        }

        /// <summary>
        /// Same ordered insert as AddTrigger, applied to endpoints.
        /// </summary>
        public void AddEndpoint(Endpoint endpoint)
        {
            for (int count = 0; count < Endpoints.Count; count++)
            {
                if (StringUtility.CompareNumericStrings(endpoint.Name, Endpoints[count].Name, true) <= 0)
                {
                    Endpoints.Insert(count, endpoint);
                    return;
                }
            }
            Endpoints.Add(endpoint);
        }

        /// <summary> 
        /// Determines whether the name for an endpoint is already used in this adapter.
        /// </summary> 
        /// <param name="name">Description: The name of the endpoint.</param> 
        /// <returns>Description: true or false.</returns> 
        public bool CheckForEndpointNameUsed(string name)
        {
            // Looks the name up in both collections, so a trigger and an endpoint may not share a
            // name within one adapter; the merged list's Remove also works by name.
            return (Endpoints.Contains(name)) || (Triggers.Contains(name));
        }

        /// <summary> 
        /// Determines whether the name for a trigger is already used in this adapter.
        /// </summary> 
        /// <param name="name">Description: The name of the trigger.</param> 
        /// <returns>Description: true or false.</returns> 
        public bool CheckForTriggerNameUsed(string name)
        {
            return (Triggers.Contains(name)) || (Endpoints.Contains(name)); //check endpoints and trigger names are distinct
        }

        /// <summary>
        /// Sets each child's back-reference to this adapter before that child resolves its own
        /// references, triggers first and endpoints second.
        /// </summary>
        public void ResolveReferences(Config config)
        {
            foreach (Trigger tg in Triggers)
            {
                tg.Adapter = this;
                tg.ResolveReferences(config);
            }

            foreach (Endpoint ep in Endpoints)
            {
                ep.Adapter = this;
                ep.ResolveReferences(config);
            }
        }

        /// <summary>
        /// Copies name, host, port and both timeouts; children and the project reference are left
        /// as they are. Overrides call the base first and then copy their own fields.
        /// </summary>
        public virtual void CopySettings(Adapter adapter)
        {
            Name = adapter.Name;

            this.host = adapter.host;
            this.port = adapter.port;

            this.connectionTimeout = adapter.connectionTimeout;
            this.txTimeout = adapter.txTimeout;
        }

        /// <summary>
        /// Attaches one shared handler to both child collections; calling it twice on the same
        /// collections would attach it twice and insert each child twice into the merged list.
        /// </summary>
        private void InitCollectionChangedNotifications()
        {
            triggers.CollectionChanged += new NotifyCollectionChangedEventHandler(triggersOrEndpoints_CollectionChanged);
            endpoints.CollectionChanged += new NotifyCollectionChangedEventHandler(triggersOrEndpoints_CollectionChanged);
        }
        /// <summary>
        /// Keeps triggersAndEndpoints in step with the two child collections. Add events insert
        /// each Trigger or Endpoint at the first position whose name compares greater than or equal
        /// to it, using the same comparison as AddTrigger, so both kinds interleave by name. Remove
        /// events delete by name; other actions such as Replace or Reset leave the merged list
        /// unchanged.
        /// </summary>
        private void triggersOrEndpoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (Object o in e.NewItems)
                        {
                            if (o is Trigger || o is Endpoint)
                            {
                                ConfigObject cf = o as ConfigObject;
                                int i = 0;
                                bool added = false;
                                // The added flag ends the loop after one insert; otherwise the
                                // shifted element at the next index would match again and the item
                                // would be inserted twice.
                                for (; added == false && i < triggersAndEndpoints.Count; i++)
                                {
                                    if (StringUtility.CompareNumericStrings(cf.Name, triggersAndEndpoints[i].Name, true) <= 0)
                                    {
                                        added = true;
                                        triggersAndEndpoints.Insert(i, cf);
                                    }
                                }
                                // Reached when the list is empty or every existing name compares
                                // lower, so the item goes to the end.
                                if (!added)
                                {
                                    triggersAndEndpoints.Add(cf);
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (Object o in e.OldItems)
                        {
                            if (o is Trigger || o is Endpoint)
                            {
                                ConfigObject cf = o as ConfigObject;
                                // Removal by name relies on names being unique across triggers and
                                // endpoints.
                                triggersAndEndpoints.Remove(cf.Name);
                            }
                        }
                    }
                    break;
            }
        }


        #region IVisitable Members
        /// <summary> 
        /// Description: This method allows a visitor or selector to iterate over children of this object.
        /// </summary> 
        /// <param name="visitor">Description: The visitor or selector.</param> 
        public void accept(Visitor visitor)
        {
            // Depth-first traversal: preVisit on the adapter, then every trigger and every
            // endpoint through their own accept, then postVisit, so a visitor sees the adapter
            // wrapped around all its children.
            visitor.preVisit(this);
            foreach (Trigger t in triggers)
            {
                t.accept(visitor);
            }
            foreach (Endpoint e in endpoints)
            {
                e.accept(visitor);
            }
            visitor.postVisit(this);
        }

        #endregion

        private Project project;

        private string host;
        private int port;

        /// <summary>
        /// The child lists exist as soon as the object is created, so the constructors can attach
        /// handlers at once; the merged list is derived and changed only by the handler.
        /// </summary>
        private ObsConfigObjCollection<Endpoint> endpoints = new ObsConfigObjCollection<Endpoint>();
        private ObsConfigObjCollection<Trigger> triggers = new ObsConfigObjCollection<Trigger>();
        private ObsConfigObjCollection<ConfigObject> triggersAndEndpoints = new ObsConfigObjCollection<ConfigObject>();

        private bool inputAdapter;
        private bool outputAdapter;


        /// <summary>
        /// The base adapter has no connection test and throws NotSupportedException.
        /// </summary>
        public virtual String ValidateConnection()
        {
            throw new NotSupportedException();
        }

        /// <summary> 
        /// Determines whether an endpoint in this adapter has a new adapter.
        /// </summary> 
        /// <param name="config">Description: Configuration root.</param> 
        /// <param name="projectName">Description: The name of the project.</param> 
        /// <param name="newAdapterPath">Description: The new path for the adapter.</param> 
        /// <param name="newEndpoints">Description: The endpoints to check if an endpoint in this adapter has a new adapter.</param> 
        public void CheckForAdapterChangeInEndpoints(Config config, String projectName, String newAdapterPath, Dictionary<String, Endpoint> newEndpoints)
        {
            // For each endpoint, builds its would-be path under the new adapter path; for example,
            // newAdapterPath "\P\B" and endpoint "E" give "\P\B\E". It hands the current Path and
            // this new path to Config.CheckForEndpointChangeInEndpoints.
            foreach (Endpoint ep in Endpoints)
            {
                String newPath = newAdapterPath + "\\" + ep.Name;
                config.CheckForEndpointChangeInEndpoints(projectName, ep.Path, newPath, newEndpoints);
            }
        }

        /// <summary>
        /// The default returns an empty template schema named "MainClause".
        /// </summary>
        public virtual AsciiSchema GenerateSelectSQL(Map returnMap, UISchema uischema)
        {
            AsciiSchema resultClause = new AsciiSchema("MainClause", AsciiSchemaType.Template);
            return resultClause;
        }

        /// <summary>
        /// Parses the next element from the provided select clause for a database query.
        /// Method parses until the first space character it finds. If there is a
        /// parenthesis at the attribute, the whole parenthesised expression is taken into
        /// consideration. the index parameter is adjusted to the beginning of the next element.
        /// </summary>
        public virtual string GetNextClauseElement(string clause, ref int index)
        {
            // An index of -1 is the end marker that every caller's loop tests, so further calls
            // keep returning an empty string.
            if (index == -1)
            {
                return "";
            }
            // Name wrapping is considered only for a DbAdapter; for other adapters the
            // wrapped-name branch is never taken.
            bool isWrapped = false;
            char wrapChar1 = '\0';
            char wrapChar2 = '\0';
            DbAdapter dbadapter = this as DbAdapter;
            if (dbadapter != null)
            {
                isWrapped = dbadapter.IsNameWrapped();
                wrapChar1 = dbadapter.FirstWrapChar();
                wrapChar2 = dbadapter.LastWrapChar();
            }
            string element = "";
            // Parenthesised element: finds the closing ')' while skipping any ')' inside
            // single-quoted text. In "(a = ')') x" from index 0, the first ')' at 6 comes after a
            // quote at 5, so pos jumps to the closing quote at 7. The next ')' at 8 has no quote
            // before it, which gives "(a = ')')" and index 10.
            if (clause[index] == '(')
            {
                if (index < (clause.Length - 1))
                {
                    int index2 = -1;
                    bool finished = false;
                    int pos = index;
                    while (!finished)
                    {
                        index2 = clause.IndexOf(')', pos + 1);
                        int pos2 = clause.IndexOf('\'', pos + 1);
                        if (pos2 == -1 || index2 < pos2)
                        {
                            finished = true;
                        }
                        else
                        {
                            pos = clause.IndexOf('\'', pos2 + 1);
                            if (pos == -1)
                            {
                                finished = true;
                            }
                        }
                    }
                    if (index2 != -1)
                    {
                        element = clause.Substring(index, (index2 - index + 1));
                        // The +2 steps over the closing character and one separating space;
                        // reaching or passing the end turns index into the -1 end marker.
                        index = index2 + 2;
                        if (index >= clause.Length)
                        {
                            index = -1;
                        }
                        // Undoes the %% doubling that GenerateWhereSchemaAndWhereMap applies to
                        // constant expressions.
                        element = element.Replace("%%", "%");
                        return element;
                    }
                }
            }
            else if (clause[index] == '\'')
            {
                // Quoted element, returned with its quotes and inner spaces. In "= 'x y' AND",
                // starting at the quote at index 2, the closing quote is at 6, so the element is
                // "'x y'" and index becomes 8, the start of AND.
                if (index < (clause.Length - 1))
                {
                    int index2 = clause.IndexOf('\'', index + 1);
                    if (index2 != -1)
                    {
                        element = clause.Substring(index, (index2 - index + 1));
                        index = index2 + 2;
                        if (index >= clause.Length)
                        {
                            index = -1;
                        }
                        element = element.Replace("%%", "%");
                        return element;
                    }
                }
            }
            else if (isWrapped && clause[index] == wrapChar1)
            {
                // If the table/attribute names are wrapped wrap element is to be returned without the
                // wrap characters.
                if (index < (clause.Length - 1))
                {
                    // Steps past the opening wrap character so the result excludes both wrap
                    // characters; with '[' and ']' as wrap characters, "[col] x" would give "col"
                    // and index 6.
                    index++;
                    int index2 = clause.IndexOf(wrapChar2, index);
                    if (index2 != -1)
                    {
                        element = clause.Substring(index, (index2 - index));
                        index = index2 + 2;
                        if (index >= clause.Length)
                        {
                            index = -1;
                        }
                        return element;
                    }
                }
            }
            else
            {
                // Plain element: everything up to the next space, with index moved just past that
                // space; no %% unescaping happens here.
                int index2 = clause.IndexOf(' ', index);
                if (index2 != -1)
                {
                    element = clause.Substring(index, (index2 - index));
                    index = index2 + 1;
                    return element;
                }
            }
            // Reached for the last plain element, a quote, parenthesis or wrap without a closing
            // character, or a start on the last character. It returns the rest of the clause from
            // index and marks the end with -1.
            if (clause.Length > index)
            {
                element = clause.Substring(index);
            }
            index = -1;
            return element;
        }

        /// <summary>
        /// Converts an ORDER BY clause to an OrderByClauseEntry list so that it can
        /// be visualised in an OrderBy selector for the database adapter.
        /// </summary>
        public virtual IList<OrderByClauseEntry> ConvertOrderByClauseToOrderByEntries(string orderByClause, uint jsonOptions)
        {
            // Expects the layout written by GenerateOrderBySchema: "ORDER BY", then triples of
            // column, direction and a "," separator.
            IList<OrderByClauseEntry> entries = new List<OrderByClauseEntry>();

            // Ignore the ORDER BY -block in the front of the clause.
            int index = orderByClause.IndexOf(" ");
            // Skips the first two space-separated words; with fewer than two spaces index ends at
            // -1 and an empty list is returned.
            if (index != -1)
            {
                index++;
                index = orderByClause.IndexOf(" ", index);
                if (index != -1)
                {
                    index++;    // to the beginning of the 'real' block
                }
            }
            // For "ORDER BY x ASC , y DESC", parsing starts at index 9 and yields ("x", Ascending)
            // and ("y", Descending). The third call per loop consumes the "," and returns an empty
            // string after the last pair.
            while (index != -1)
            {
                string column = GetNextClauseElement(orderByClause, ref index);
                String so = GetNextClauseElement(orderByClause, ref index);
                // Any direction other than exactly "ASC", including a missing one, becomes
                // Descending.
                if (so == "ASC")
                {
                    so = "Ascending";
                }
                else
                {
                    so = "Descending";
                }
                OrderByClauseEntry entry = new OrderByClauseEntry(column, so);
                entries.Add(entry);
                GetNextClauseElement(orderByClause, ref index);
            }
            return entries;
        }

        /// <summary>
        /// Produces "ORDER BY a ASC , b DESC", with each column passed through WrapName; the " , "
        /// separator is what the parser's third element call consumes. Only DbAdapter instances
        /// produce text; other adapters get an empty string.
        /// </summary>
        public virtual string GenerateOrderBySchema(IList<OrderByClauseEntry> entries, uint jsonOptions, ref Operation operation)
        {
            DbAdapter dbadapter = this as DbAdapter;
            if (dbadapter == null)
            {
                return "";
            }
            // An empty list also clears operation.OrderBy when an operation is given; the ref
            // operation is not touched in any other case.
            if (entries.Count == 0)
            {
                if (operation != null)
                {
                    operation.OrderBy = "";
                }
                return "";
            }

            string orderByClause = "ORDER BY ";
            int i = 0;
            while (i < entries.Count)
            {
                OrderByClauseEntry entry = entries[i];
                if (entry.SortOrder == "Ascending")
                {
                    orderByClause += dbadapter.WrapName(entry.Column) + " ASC";
                }
                else
                {
                    orderByClause += dbadapter.WrapName(entry.Column) + " DESC";
                }

                i++;
                if (i < entries.Count)
                {
                    orderByClause += " , ";
                }
            }
            return orderByClause;
        }

        /// <summary>
        /// Converts an Ascii-Schema representation of a parameterized WHERE clause and
        /// a mapping which links the columns to the values of the parameters in Automation,
        /// into a list of WHERE clause entries.
        /// </summary>
        public virtual List<WhereClauseEntry> ConvertWhereSchemaToWhereEntries(AsciiSchema whereSchema, Map whereMap, uint jsonOptions)
        {
            // Parses the template written by GenerateWhereSchemaAndWhereMap back into entries; a
            // missing schema, map or template yields an empty list.
            List<WhereClauseEntry> retlist = new List<WhereClauseEntry>();
            if (whereSchema == null || whereMap == null || string.IsNullOrEmpty(whereSchema.Template))
            {
                return retlist;
            }

            bool firstclause = true;
            string whereTemplate = whereSchema.Template;

            // ignore the WHERE at the beginning, point to the next free clause component
            int index = whereTemplate.IndexOf(" ");
            int whereVarCount = 0;
            if (index != -1)
            {
                index++;
            }

            while (index != -1)  // index points to the first free character in the where template
            {
                // get the next clause component from the clause
                string conj = "AND";
                // The first clause has no conjunction in the text and defaults to "AND"; later
                // ones read it from the template.
                if (!firstclause)
                {
                    conj = GetNextClauseElement(whereTemplate, ref index);
                }
                string column = GetNextClauseElement(whereTemplate, ref index);
                bool isNotNull = false;
                string op = GetNextClauseElement(whereTemplate, ref index);
                // IS NULL and IS NOT NULL take no right-hand value: "IS" reads one more word and,
                // when that is NOT, a third, and isNotNull then suppresses reading an expression.
                // A leading "NOT" pairs with the next word, for example "NOT LIKE".
                if (op == "IS")
                {
                    isNotNull = true;
                    string anotherop = GetNextClauseElement(whereTemplate, ref index);
                    op += " " + anotherop;
                    if (anotherop == "NOT")
                    {
                        op += " " + GetNextClauseElement(whereTemplate, ref index);
                    }
                }
                else if (op == "NOT")
                {
                    string anotherop = GetNextClauseElement(whereTemplate, ref index);
                    op += " " + anotherop;
                }

                string expression = "";     // can be a constant or a parameter
                string mapDest = "";        // if parameter, the name used by the map destination, i.e. the variable name in the ascii schema view
                bool constExpr = true;
                if (!isNotNull)
                {
                    expression = GetNextClauseElement(whereTemplate, ref index);
                    if (!string.IsNullOrEmpty(expression))
                    {
                        // For non-LIKE operators, a quoted value beginning with "%" is unquoted.
                        // If the result starts with "%", it is taken as a parameter reference and
                        // replaced by the automation source name from the map.
                        if (!op.Contains("LIKE"))
                        {
                            // expression is contained in '%' if it is a string ... a bit naive, probably ok for this case ...
                            if (expression.IndexOf("'%") == 0)
                            {
                                expression = expression.Substring(1, expression.Length - 2);
                            }
                            // expression is contained in % if it is a map expression, though not if it is a subquery!
                            if (expression[0] == '%')
                            {
                                // map expression, check it in map
                                expression = MapWhereClauseName(expression, whereMap, out mapDest);
                                constExpr = false;
                            }
                        }
                        else    // LIKE operators
                        {
                            // LIKE values keep their quotes and wildcards unless they are a
                            // generated "where" parameter, so a constant pattern such as 'a%'
                            // stays a constant.
                            if (expression.IndexOf("'%where") == 0)
                            {
                                expression = expression.Substring(1, expression.Length - 2);
                            }
                            // the LIKE 'where' variables are handled slightly differently
                            if (expression.IndexOf("%where") == 0 && expression[expression.Length - 1] == '%')
                            {
                                expression = MapWhereClauseName(expression, whereMap, out mapDest);
                                constExpr = false;
                            }
                        }
                    }
                }

                // For example, "WHERE id = %where0_0%" yields column "id", op "=", mapDest
                // "where0_0" and, as expression, the SrcName of the map entry whose DestName is
                // "where0_0".
                WhereClauseEntry newEntry = new WhereClauseEntry(conj, column, op, expression, mapDest);
                newEntry.ConstExpression = constExpr;
                // The placeholder name comes from the entry's position, numbered the same way
                // GenerateWhereSchemaAndWhereMap numbers them, so SetWhereEntryTypes can find the
                // matching map entry.
                string whereVar = "where" + whereVarCount.ToString() + "_0";
                whereVarCount++;

                SetWhereEntryTypes(newEntry, whereVar, whereMap);

                if (firstclause)
                {
                    firstclause = false;
                    newEntry.FirstClause = true;
                }
                retlist.Add(newEntry);
            }
            return retlist;
        }

        /// <summary>
        /// Converts a list of WhereClauseEntries into an Ascii-Schema representation
        /// of a parameterized WHERE clause, along with a mapping that links the columns
        /// to parameters with certain values in the Automation.
        /// </summary>
        /// <param name="entries">A list of WhereClause entries to be marshalled into a SQL where clause.</param>
        /// <param name="whereMap">A map whose destination settings are kept; on return it holds the mapping that links the column values to automation.</param>
        /// <param name="whereSchema">On return, the ascii schema holding the where statement.</param>
        /// <param name="jsonOptions">Conversion options used for writing string values when converting a recordset to the ascii schema.</param>
        public virtual void GenerateWhereSchemaAndWhereMap(IList<WhereClauseEntry> entries, ref Map whereMap, ref Schema whereSchema, uint jsonOptions)
        {
            // Only DbAdapter instances produce output; other adapters return with both ref
            // arguments unchanged.
            DbAdapter dbadapter = this as DbAdapter;
            if (dbadapter == null)
            {
                return;
            }
            // No entries sets both outputs to null.
            if (entries.Count == 0)
            {
                whereMap = null;
                whereSchema = null;
                return;
            }

            {
                // A fresh map replaces the incoming one and keeps only its destination schema
                // settings, so whereMap must be non-null whenever entries exist; map elements and
                // entries are rebuilt from scratch below.
                Map map = new Map(Project, "whereMap");
                map.DestSchemaName = whereMap.DestSchemaName;
                map.DestSchemaPath = whereMap.DestSchemaPath;
                map.DestSchemaType = whereMap.DestSchemaType;
                whereMap = map;
            }

            // The source side is always the Automation schema.
            whereMap.SrcSchemaType = SchemaType.Automation;
            whereMap.SrcSchemaName = "Automation";
            whereMap.SrcSchemaPath = "\\" + whereMap.SrcSchemaName;

            string whereClause = "WHERE ";
            int whereVarCount = 0;
            bool firstclause = true;
            int i = 0;
            while (i < entries.Count)
            {

                WhereClauseEntry entry = entries[i];

                if (firstclause)
                {
                    firstclause = false;
                }
                else
                {
                    // Conj is written for every entry after the first, matching the parser, which
                    // reads no conjunction for the first clause.
                    whereClause += entry.Conj + " ";
                }

                // Operators containing "IS" are written without a value and map only the column.
                if (entry.Op.IndexOf("IS") == -1)
                {
                    string expression;
                    if (entry.ConstExpression)
                    {
                        // Constant values are written as given with % doubled, which the quote and
                        // parenthesis branches of GetNextClauseElement turn back. The column is
                        // recorded as a MapElement so SetWhereEntryTypes can recover its type.
                        expression = entry.Expression.Replace("%", "%%");
                        MapElement me = new MapElement(false, false, entry.Column, entry.ColumnType, whereVarCount, ItemValueType.SchemaEntry);
                        whereMap.MapElements.Add(me);
                    }
                    else
                    {
                        // Parameters become a "where<n>_0" placeholder numbered by the entry's
                        // position. A STRING value is written quoted, as in '%where1_0%', and
                        // other types bare, as in %where1_0%. The MapEntry links that placeholder
                        // to entry.Expression, the automation source.
                        string mapDest = "where" + whereVarCount.ToString() + "_0";
                        if (entry.ExpressionType.BaseType == Config.BaseType.STRING)
                        {
                            expression = "'%" + mapDest + "%'";
                        }
                        else
                        {
                            expression = "%" + mapDest + "%";
                        }

                        MapEntry me = new MapEntry(mapDest, entry.ColumnType, entry.Expression, entry.ExpressionType);
                        me.DestIndex = -1;
                        me.SrcIndex = -1;
                        MapElement mapel = new MapElement(true, false, entry.Expression, entry.ExpressionType, whereVarCount, ItemValueType.SchemaEntry);
                        whereMap.MapElements.Add(mapel);
                        whereMap.Entries.Add(me);
                    }
                    whereClause += dbadapter.WrapName(entry.Column) + " " + entry.Op + " " + expression;
                }
                else
                {
                    whereClause += dbadapter.WrapName(entry.Column) + " " + entry.Op;
                    MapElement me = new MapElement(false, false, entry.Column, entry.ColumnType, whereVarCount, ItemValueType.SchemaEntry);
                    whereMap.MapElements.Add(me);
                }
                // Incremented for every entry, IS clauses included, so the numbers stay aligned
                // with entry positions as the parser counts them.
                whereVarCount++;

                i++;
                if (i < entries.Count)
                {
                    whereClause += " ";
                }
            }

            // For example, a non-string parameter clause on id followed by a constant clause AND
            // name = 'x' gives "WHERE " + WrapName("id") + " = %where0_0% AND " + WrapName("name")
            // + " = 'x'".
            whereSchema = new AsciiSchema("whereSchema", whereClause);
        }

        /// <summary>
        /// Get the name of the map entry that maps to the given name, i.e. the name begins and ends with '%'.
        /// Returns the source name of the map entry whose destination is the name without the '%' characters.
        /// </summary>
        protected static string MapWhereClauseName(string whereMapName, Map whereMap, out string mapDestName)
        {
            // For example, "%where2_0%" is stripped to "where2_0", and the first map entry with
            // that DestName supplies the returned SrcName and mapDestName. No match returns ""
            // with mapDestName "", and so does an input of one character or less.
            mapDestName = "";

            if (whereMapName.Length <= 1)
            {
                return "";
            }

            string resultName = whereMapName.Substring(1, whereMapName.Length - 2);
            foreach (MapEntry me in whereMap.Entries)
            {
                if (me.DestName == resultName)
                {
                    mapDestName = resultName;
                    return me.SrcName;
                }
            }
            return "";
        }

        /// <summary>
        /// Extracts the data types of the elements in a where-clause entry from the given map, after the schema and the map has been regenerated and 
        /// saved without these types.
        /// </summary>
        protected static void SetWhereEntryTypes(WhereClauseEntry entry, string whereVar, Map whereMap)
        {
            // Constants take ColumnType from the first map element named like the column.
            // Parameters take ColumnType and ExpressionType from the map entry whose source is the
            // expression and whose destination is the placeholder. With no match, the entry keeps
            // its current types.
            if (entry.ConstExpression)
            {
                foreach (MapElement me in whereMap.MapElements)
                {
                    if (me.Name == entry.Column)
                    {
                        entry.ColumnType = me.Type;
                        break;
                    }
                }
            }
            else
            {
                foreach (MapEntry me in whereMap.Entries)
                {
                    if (me.SrcName == entry.Expression && me.DestName == whereVar)
                    {
                        entry.ColumnType = me.DestType;
                        entry.ExpressionType = me.SrcType;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Type identifier that IsAutomationAdapter tests and AutomationAdapter.Export writes; the
        /// base returns "Adapter".
        /// </summary>
        public virtual string Type()
        {
            return "Adapter";
        }

        /// <summary>
        /// Default capability answer for subclasses: no certificates.
        /// </summary>
        public virtual bool UsesCertificates()
        {
            return false;
        }

        /// <summary>
        /// Empty hook in the base adapter.
        /// </summary>
        public virtual void ConvertFormat(Config config)
        {

        }



    }

    static class AdapterHelper
    {
        /// <summary>
        /// Sorts parameters into tables and prototypes. A UISchema contributes each child as a
        /// TABLE; a DBTableInfo of type TABLE or VIEW is a table and PROCEDURE or FUNCTION a
        /// prototype; any other object or type is ignored. The result has two slots: the filled
        /// dbSchema at index 0 and the filled group at index 1, with null in a slot that got no
        /// items. Both passed-in containers take the adapter's name and receive their children
        /// through AddChild.
        /// </summary>
        public static IList<UISchema> GetDBSchemas(DbAdapter adapter, UIDBSchema dbSchema, UIPrototypeGroup group, params object[] parameters)
        {
            List<UISchema> ret = new List<UISchema>();
            IList<DBTableInfo> tableInfo = new List<DBTableInfo>();
            IList<DBTableInfo> protoInfo = new List<DBTableInfo>();

            if (parameters != null)
            {
                foreach (Object o in parameters)
                {
                    UISchema uischema = o as UISchema;
                    if (uischema != null)
                    {
                        if (uischema.Children != null)
                        {
                            foreach (UISchema s in uischema.Children)
                            {
                                DBTableInfo dbinfo = new DBTableInfo(s.SchemaName, s.ObjectName, "TABLE", "", "");
                                tableInfo.Add(dbinfo);
                            }
                        }
                    }
                    else
                    {
                        DBTableInfo dbinfo = o as DBTableInfo;
                        if (dbinfo != null)
                        {
                            switch (dbinfo.Type)
                            {
                                case "TABLE":
                                case "VIEW":
                                    tableInfo.Add(new DBTableInfo(dbinfo.SchemaName, dbinfo.ObjectName, dbinfo.Type, dbinfo.DataType, ""));
                                    break;

                                case "PROCEDURE":
                                case "FUNCTION":
                                    // Prototypes use the longer constructor, which also carries
                                    // SpecificName and both full names.
                                    protoInfo.Add(new DBTableInfo(dbinfo.SchemaName, dbinfo.ObjectName, dbinfo.SpecificName, dbinfo.FullName, dbinfo.FullSpecificName, dbinfo.Type, dbinfo.DataType));
                                    break;
                            }
                        }
                    }
                }
            }

            if (tableInfo.Count > 0)
            {
                dbSchema.Name = adapter.Name;
                dbSchema.HostAdapter = adapter;
                foreach (DBTableInfo info in tableInfo)
                {
                    dbSchema.AddChild(adapter.GetTableSchema(info));
                }
                ret.Add(dbSchema);
            }
            else
            {
                ret.Add(null);
            }

            if (protoInfo.Count > 0)
            {
                group.Name = adapter.Name;
                foreach (DBTableInfo info in protoInfo)
                {
                    group.AddChild(adapter.GetPrototypeSchema(info));
                }
                ret.Add(group);
            }
            else
            {
                ret.Add(null);
            }

            if (ret.Count > 0)
            {
                return ret;
            }
            return null;
        }
    }
}
