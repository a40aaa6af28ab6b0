using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using SELLELIN.Tools;
using StringUtility = SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility;

#pragma warning disable CA1303
#pragma warning disable CA1305
namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// This class extends the EditModel.Visitor class to collect references and usage information
    /// </summary>
    public class ReferenceVisitor : Visitor
    {
        /// <summary>
        /// Class used internally to store the "Used In" parent object and the "usage" string
        /// </summary>
        public class CUsage
        {
            public ConfigObject usedIn;
            public string usage;
            /// <summary>
            /// The object that is actually used
            /// </summary>
            public object UsedObject { get; set; }
            /// <summary>
            /// The object that is using the item
            /// </summary>
            public ConfigObject UsedIn
            {
                get { return usedIn; }
                set { usedIn = value; }
            }
            /// <summary>
            /// Path to the object that is using the item
            /// </summary>
            public string UsedInPath { get; set; }
            /// <summary>
            /// Type of the object that is using the item
            /// </summary>
            public string Type
            {
                get
                {
                    // Uses the runtime type name, so a subclass of a config object shows its own
                    // short name here, not the base name.
                    string name = usedIn.GetType().ToString();
                    // A CompoundMap is reported as "FunctionMap" rather than by its class name.
                    // This check compares the full namespace-qualified name, so moving or renaming
                    // CompoundMap makes it fall through to the generic case.
                    if (name == "SELLELIN.valreNo.EditModel.CompoundMap")
                    {
                        return "FunctionMap";
                    }
                    // Keeps only the text after the last dot. For example,
                    // "SELLELIN.valreNo.EditModel.Trigger" becomes "Trigger". If the name has no dot,
                    // LastIndexOf returns -1 and the whole name is returned.
                    return name.Substring(name.LastIndexOf('.') + 1);
                }
            }
            /// <summary>
            /// Type of the object that is using the item
            /// </summary>
            public ReferenceType UsedInType { get; set; }
            /// <summary>
            /// Description of how the olbject is using the item, e.g. "outbound endpoint"
            /// </summary>
            public string Usage
            {
                get { return usage; }
                set { usage = value; }
            }
            /// <summary>
            /// enum of how the item is being used
            /// </summary>
            public ReferenceUsage UsageType { get; set; }
            /// <summary>
            /// This is the other object related to the usage. 
            /// For instance, if an endpoint is the usage that means the endpoint is linked to the "UsedObject" 
            /// </summary>
            public object RelatedObject { get; set; }

            /// <summary>
            /// constructor to create a usage object
            /// </summary>
            /// <param name="obj">The object that is using the item</param>
            /// <param name="usage">Human readable string describing the usage</param>
            /// <param name="objPath">Path to the object that is using the item</param>
            public CUsage(ConfigObject obj, string usage, string objPath)
            {
                // Every usage starts as ReferenceUsage.Other. Callers set UsageType, UsedInType,
                // UsedObject and RelatedObject through object initializers after construction.
                UsedInPath = objPath;
                usedIn = obj;
                this.usage = usage;
                UsageType = ReferenceUsage.Other;
            }
        }
        /// <summary>
        /// All usage lists share the numeric comparer, so keys sort with embedded numbers in
        /// numeric order. Each key maps to a list of CUsage, so one item used in several places
        /// keeps every usage under the same key.
        /// </summary>
        private SortedListDictionary<string, CUsage> trigUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of trigger path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> TrigUses
        {
            get { return trigUses; }
            set { trigUses = value; }
        }
        private SortedListDictionary<string, CUsage> mapUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of map path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> MapUses
        {
            get { return mapUses; }
            set { mapUses = value; }
        }
        private SortedListDictionary<string, CUsage> messagePathUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of messagepath path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> MessagePathUses
        {
            get { return messagePathUses; }
            set { messagePathUses = value; }
        }
        private SortedListDictionary<string, CUsage> endpointUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of endpoint path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> EndpointUses
        {
            get { return endpointUses; }
            set { endpointUses = value; }
        }
        private SortedListDictionary<string, CUsage> tagUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of tag path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> TagUses
        {
            get { return tagUses; }
            set { tagUses = value; }
        }
        /// <summary>
        /// SchemaUses has no setter and is created on first read. Code inside this class must go
        /// through the property, not the field, or it can hit a null list.
        /// </summary>
        private SortedListDictionary<string, CUsage> schemaUses = null;
        /// <summary>
        /// This is a map of schema path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> SchemaUses
        {
            get
            {
                if (schemaUses == null)
                {
                    schemaUses = new SortedListDictionary<string, CUsage>(EvriRoUtils.StringUtility.NumericComparer);
                }
                return schemaUses;
            }
        }

        private SortedListDictionary<string, CUsage> dbColUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of database table/column fullpath to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> DBColUses
        {
            get { return dbColUses; }
            set { dbColUses = value; }
        }

        /// <summary>
        /// Like SchemaUses, this list is created lazily. AddSchemaRef reaches it through
        /// ParameterUses for that reason, while the other schema lists are used through their
        /// fields.
        /// </summary>
        private SortedListDictionary<string, CUsage> m_paramUses = null;
        /// <summary>
        /// This is a map of parameter fullpath to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> ParameterUses
        {
            get
            {
                if (m_paramUses == null)
                {
                    m_paramUses = new SortedListDictionary<string, CUsage>(EvriRoUtils.StringUtility.NumericComparer);
                }
                return m_paramUses;
            }
        }

        private SortedListDictionary<string, CUsage> xmlSchemaElementUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of xml schema element path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> XMLSchemaElementUses
        {
            get { return xmlSchemaElementUses; }
            set { xmlSchemaElementUses = value; }
        }

        private SortedListDictionary<string, CUsage> jsonSchemaElementUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of json schema element path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> JSONSchemaElementUses
        {
            get { return jsonSchemaElementUses; }
            set { jsonSchemaElementUses = value; }
        }

        private SortedListDictionary<string, CUsage> asciiSchemaEntryUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of ascii schema entity path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> AsciiSchemaEntryUses
        {
            get { return asciiSchemaEntryUses; }
            set { asciiSchemaEntryUses = value; }
        }

        private SortedListDictionary<string, CUsage> binarySchemaEntryUses = new SortedListDictionary<string, CUsage>(SELLELIN.valreNo.EditModel.EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of binary schema entry path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> BinarySchemaEntryUses
        {
            get { return binarySchemaEntryUses; }
            set { binarySchemaEntryUses = value; }
        }

        private SortedListDictionary<string, CUsage> prototypeUses = new SortedListDictionary<string, CUsage>(EvriRoUtils.StringUtility.NumericComparer);
        /// <summary>
        /// This is a map of prototype/function path to CUsage object
        /// </summary>
        public SortedListDictionary<string, CUsage> PrototypeUses
        {
            get { return prototypeUses; }
            set { prototypeUses = value; }
        }

        /// <summary>
        /// This keeps a reference to the top level config object passed to start()
        /// </summary>
        private Config m_config = null;
        private UIConfig m_uiConfig = null;
        /// <summary>
        /// overload to extract information from the config object
        /// </summary>
        /// <param name="config">'Config' object to extract configuration data from</param>
        public override void preVisit(Config config)
        {
            // Kept so that later visits can resolve paths. preVisit(Config) has to run before any
            // visit below, because GetSchema and the trigger and message path visits read
            // m_config.
            m_config = config;
            // Null when the config is a plain Config. GetSchema then falls back to the Config
            // lookup.
            m_uiConfig = config as UIConfig;
        }

        /// <summary>
        /// overload to extract information from the project object
        /// </summary>
        /// <param name="proj">'Project' object to extract configuration data from</param>
        public override void preVisit(Project proj)
        {
            // Projects with no status tag path are skipped, so an empty key never enters TagUses.
            if (!string.IsNullOrEmpty(proj.StatusTagPath))
            {
                TagUses.AddItem(proj.StatusTagPath, new CUsage(proj, "Project status tag", proj.Name) { UsedObject = proj.StatusTag, UsageType = ReferenceUsage.ProjectStatusTag, UsedInType = ReferenceType.Project });
            }
        }

        /// <summary>
        /// overload to extract information from a map object, and check for cross-references
        /// </summary>
        /// <param name="map">'Map' object to extract configuration data from</param>
        public override void visit(Map map)
        {
            // A CompoundMap carries its schemas on separate outgoing and return sub-maps, so it is
            // handled apart from a plain map, which carries them directly.
            CompoundMap cmap = map as CompoundMap;
            if (cmap != null)
            {
                /* Add outgoing map xrefs */
                if (cmap.OutgoingMap != null)
                {
                    UISchema srcSchema = GetSchema(cmap.OutgoingMap.SrcSchemaPath, cmap.OutgoingMap.SrcSchemaType);
                    UISchema destSchema = GetSchema(cmap.OutgoingMap.DestSchemaPath, cmap.OutgoingMap.DestSchemaType);
                    // Element links are recorded against the whole cmap, so each usage reports the
                    // function map, not the sub-map.
                    GetMapXRef(cmap.OutgoingMap, cmap, srcSchema, destSchema);
                    // When the outgoing destination is a prototype, its path goes into both
                    // PrototypeUses and SchemaUses. In PrototypeUses the user is the map; in
                    // SchemaUses it is the cmap. Both are the same object, added under different
                    // descriptions.
                    if (cmap.OutgoingMap.DestSchemaType == SchemaType.Prototype)
                    {
                        // This repeats the lookup already stored in destSchema with the same
                        // arguments.
                        UISchema proto = GetSchema(cmap.OutgoingMap.DestSchemaPath, cmap.OutgoingMap.DestSchemaType);
                        PrototypeUses.AddItem(cmap.OutgoingMap.DestSchemaPath, new CUsage(map, "Used in map", map.Path) { UsedObject = proto, UsageType = ReferenceUsage.MapFunctionSchema, UsedInType = ReferenceType.Map });
                        SchemaUses.AddItem(cmap.OutgoingMap.DestSchemaPath, new CUsage(cmap, "Procedure/function schema in function map", cmap.Path) { UsedObject = destSchema, UsageType = ReferenceUsage.MapFunctionSchema, UsedInType = ReferenceType.Map });
                    }
                    // Automation schemas are not added to SchemaUses; their elements are recorded
                    // as tags in GetMapXRef instead. The same rule applies to every schema-side
                    // check below.
                    if (cmap.OutgoingMap.SrcSchemaType != SchemaType.Automation)
                    {
                        SchemaUses.AddItem(cmap.OutgoingMap.SrcSchemaPath, new CUsage(cmap, "Source schema in function map", cmap.Path) { UsedObject = srcSchema, UsageType = ReferenceUsage.MapSourceSchema, UsedInType = ReferenceType.Map });
                    }
                }
                // For the return map, only the destination schema is recorded as a schema use. Its
                // source schema still gets element links through GetMapXRef.
                if (cmap.ReturnMap != null)
                {
                    UISchema srcSchema = GetSchema(cmap.ReturnMap.SrcSchemaPath, cmap.ReturnMap.SrcSchemaType);
                    UISchema destSchema = GetSchema(cmap.ReturnMap.DestSchemaPath, cmap.ReturnMap.DestSchemaType);
                    GetMapXRef(cmap.ReturnMap, cmap, srcSchema, destSchema);
                    /* Add return map xrefs */
                    if (cmap.ReturnMap.DestSchemaType != SchemaType.Automation)
                    {
                        SchemaUses.AddItem(cmap.ReturnMap.DestSchemaPath, new CUsage(cmap, "Destination schema in function map", cmap.Path) { UsedObject = destSchema, UsageType = ReferenceUsage.MapDestSchema, UsedInType = ReferenceType.Map });
                    }
                }
            }
            else
            {
                // Either lookup can return null for a path that does not resolve. The null passes
                // into GetMapXRef, where the macro checks guard against it.
                UISchema srcSchema = GetSchema(map.SrcSchemaPath, map.SrcSchemaType);
                UISchema destSchema = GetSchema(map.DestSchemaPath, map.DestSchemaType);
                GetMapXRef(map, map, srcSchema, destSchema);
                if (map.SrcSchemaType != SchemaType.Automation)
                {
                    SchemaUses.AddItem(map.SrcSchemaPath, new CUsage(map, "Source schema in map", map.Path) { UsedObject = srcSchema, UsageType = ReferenceUsage.MapSourceSchema, UsedInType = ReferenceType.Map });
                }
                if (map.DestSchemaType != SchemaType.Automation)
                {
                    SchemaUses.AddItem(map.DestSchemaPath, new CUsage(map, "Destination schema in map", map.Path) { UsedObject = destSchema, UsageType = ReferenceUsage.MapDestSchema, UsedInType = ReferenceType.Map });
                }
            }
        }

        /// <summary>
        /// Wrapper to do a UISchema lookup using either the UIConfig or the Config
        /// </summary>
        /// <param name="path">Schema fullpath</param>
        /// <param name="type">Type of schema to resolve</param>
        /// <returns>UISchema object for supplied string</returns>
        private UISchema GetSchema(string path, SchemaType type)
        {
            // The UIConfig resolver is preferred whenever preVisit saw a UIConfig. Otherwise
            // m_config must be set, or this throws a NullReferenceException.
            if (m_uiConfig != null)
            {
                return m_uiConfig.ResolveUISchema(path, type);
            }
            return m_config.ResolveUISchemaUsingType(path, type);
        }

        /// <summary>
        /// Common code for both maps and functionmaps (CompoundMap). Link up Map and function map to schemas
        /// </summary>
        /// <param name="map">Map sub-object to use</param>
        /// <param name="refMap">Map object in full</param>
        /// <param name="uiSrcSchema">UISchema object for source schema</param>
        /// <param name="uiDestSchema">UISchema object for destination schema</param>
        private void GetMapXRef(Map map, Map refMap, UISchema uiSrcSchema, UISchema uiDestSchema)
        {
            string srcSchemaPath;
            string destSchemaPath;

            // Each element is recorded once for every map entry that links it. An element with no
            // entries is still recorded once, as unlinked, so unused elements show up in the
            // lists.
            foreach (MapElement me in map.MapElements)
            {
                IEnumerable<MapEntry> entries = map.GetEntries(me);
                // Input elements are keyed by the source side, and output elements by the
                // destination side. The link text points to the other side.
                if (me.Input) /* Input means it comes from the schema, otherwise it goes to the schema */
                {
                    /* Map is GCU -> TagInst */
                    if (map.SrcSchemaType == SchemaType.Automation)
                    {
                        // Only Item elements are recorded; every other value type is passed over
                        // on both sides.
                        if (me.ValueType == ItemValueType.Item)
                        {
                            if (entries.AnyExist())
                            {
                                foreach (MapEntry entry in entries)
                                {
                                    // The two out arguments land in variables named the other way
                                    // round: destSchemaPath gets the path, and srcSchemaPath gets
                                    // the bare name. The name is then used as RelatedObject when
                                    // no element resolves.
                                    GetDestElementInfo(map, uiDestSchema, entry, out destSchemaPath, out srcSchemaPath, out MapElement dest_me);
                                    // For automation sources, the element name itself is the tag
                                    // key, with no schema path prefix.
                                    TagUses.AddItem(me.Name, new CUsage(refMap, "Linked to " + destSchemaPath, refMap.Path) { UsedObject = me, UsageType = ReferenceUsage.LinkedTo, UsedInType = ReferenceType.Map, RelatedObject = dest_me == null ? srcSchemaPath : dest_me as object });
                                }
                            }
                            else
                            {
                                TagUses.AddItem(me.Name, new CUsage(refMap, "Unlinked in map", refMap.Path) { UsedObject = me, UsageType = ReferenceUsage.UnlinkedInputMapElement, UsedInType = ReferenceType.Map });
                            }
                        }
                    }
                    /* Map is xml, ascii, binary or database, and source of map */
                    else if (me.ValueType == ItemValueType.Item)
                    {
                        // Schema element keys take the form "<schema path>\<element name>". For
                        // example, schema "\S1" with element "A" gives "\S1\A".
                        srcSchemaPath = map.SrcSchemaPath + "\\" + me.Name;
                        if (entries.AnyExist())
                        {
                            foreach (MapEntry entry in entries)
                            {
                                GetDestElementInfo(map, uiDestSchema, entry, out string path, out string name, out MapElement dest_me);
                                AddSchemaRef(srcSchemaPath, map.SrcSchemaType, refMap, "Linked to " + path, ReferenceUsage.LinkedTo, me, dest_me == null ? name : dest_me as object);
                            }
                        }
                        else
                        {
                            AddSchemaRef(srcSchemaPath, map.SrcSchemaType, refMap, "Unlinked in map", ReferenceUsage.UnlinkedInputMapElement, me, null);
                        }
                    }
                }
                else
                {
                    /* Map is TagInst -> GCU */
                    if (map.DestSchemaType == SchemaType.Automation)
                    {
                        if (me.ValueType == ItemValueType.Item)
                        {
                            if (entries.AnyExist())
                            {
                                foreach (MapEntry entry in entries)
                                {
                                    // As above, destSchemaPath gets the path and srcSchemaPath
                                    // gets the name of the source side.
                                    GetSrcElementInfo(map, uiSrcSchema, entry, out destSchemaPath, out srcSchemaPath, out MapElement src_me);
                                    TagUses.AddItem(me.Name, new CUsage(refMap, "Linked from " + destSchemaPath, refMap.Path) { UsedObject = me, UsageType = ReferenceUsage.LinkedFrom, UsedInType = ReferenceType.Map, RelatedObject = src_me == null ? srcSchemaPath : src_me as object });
                                }
                            }
                            else
                            {
                                TagUses.AddItem(me.Name, new CUsage(refMap, "Unlinked in map", refMap.Path) { UsedObject = me, UsageType = ReferenceUsage.UnlinkedOutputMapElement, UsedInType = ReferenceType.Map });
                            }
                        }
                    }
                    /* Map is xml, ascii, binary or database, and destination of map */
                    else if (me.ValueType == ItemValueType.Item)
                    {
                        destSchemaPath = map.DestSchemaPath + "\\" + me.Name;
                        if (entries.AnyExist())
                        {
                            foreach (MapEntry entry in entries)
                            {
                                GetSrcElementInfo(map, uiSrcSchema, entry, out string path, out string name, out MapElement src_me);
                                AddSchemaRef(destSchemaPath, map.DestSchemaType, refMap, "Linked from " + path, ReferenceUsage.LinkedFrom, me, src_me == null ? name : src_me as object);
                            }
                        }
                        else
                        {
                            AddSchemaRef(destSchemaPath, map.DestSchemaType, refMap, "Unlinked in map", ReferenceUsage.UnlinkedOutputMapElement, me, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a usage to the list that matches the schema type of a map
        /// </summary>
        /// <param name="fullName">Full path of the schema object</param>
        /// <param name="schemaType">Type of the full path</param>
        /// <param name="refMap">Map to use in for referencing the SortedListDictionary containing the type</param>
        /// <param name="usageText">Usage text, generally "linked to ..."</param>
        /// <param name="usage">Enum for the usage</param>
        /// <param name="me">MapElement involved with the usage</param>
        /// <param name="other">The other object that references the primary object, like the MapElement object referencing the type</param>
        private void AddSchemaRef(string fullName, SchemaType schemaType, Map refMap, string usageText, ReferenceUsage usage, MapElement me, object other)
        {
            // Automation and any other schema type fall through with nothing recorded.
            switch (schemaType)
            {
                case SchemaType.XML:
                    xmlSchemaElementUses.AddItem(fullName, new CUsage(refMap, usageText, refMap.Path) { UsedObject = me, UsageType = usage, UsedInType = ReferenceType.Map, RelatedObject = other });
                    break;
                case SchemaType.JSON:
                    jsonSchemaElementUses.AddItem(fullName, new CUsage(refMap, usageText, refMap.Path) { UsedObject = me, UsageType = usage, UsedInType = ReferenceType.Map, RelatedObject = other });
                    break;
                case SchemaType.ASCII:
                    asciiSchemaEntryUses.AddItem(fullName, new CUsage(refMap, usageText, refMap.Path) { UsedObject = me, UsageType = usage, UsedInType = ReferenceType.Map, RelatedObject = other });
                    break;
                case SchemaType.Binary:
                    binarySchemaEntryUses.AddItem(fullName, new CUsage(refMap, usageText, refMap.Path) { UsedObject = me, UsageType = usage, UsedInType = ReferenceType.Map, RelatedObject = other });
                    break;
                case SchemaType.Database:
                    dbColUses.AddItem(fullName, new CUsage(refMap, usageText, refMap.Path) { UsedObject = me, UsageType = usage, UsedInType = ReferenceType.Map, RelatedObject = other });
                    break;
                case SchemaType.Prototype:
                    // For prototype parameters, both unlinked kinds are reported as UnlinkedParam.
                    // Linked usages keep their own kind.
                    if (usage == ReferenceUsage.UnlinkedInputMapElement || usage == ReferenceUsage.UnlinkedOutputMapElement)
                    {
                        usage = ReferenceUsage.UnlinkedParam;
                    }

                    ParameterUses.AddItem(fullName, new CUsage(refMap, usageText, refMap.Path) { UsedObject = me, UsageType = usage, UsedInType = ReferenceType.Map, RelatedObject = other });
                    break;
            }
        }

        /// <summary>
        /// Common place to get destination element information
        /// </summary>
        /// <param name="map">Map the entry is contained in</param>
        /// <param name="schema">Schema of the destination</param>
        /// <param name="entry">Entry from the map to get information from</param>
        /// <param name="path">[Out] Full path of the element using any functoids</param>
        /// <param name="name">[Out] Name of the element using any functoids</param>
        /// <param name="elem">[Out] MapElement for the entry, taking into account functoids</param>
        private void GetDestElementInfo(Map map, UISchema schema, MapEntry entry, out string path, out string name, out MapElement elem)
        {
            // Entry is a functoid like F#BoolToString.InputValue
            if (!StringUtility.IsEmpty(entry.DestName) && entry.DestName.StartsWith("F#"))
            {
                // The split is limited to two parts, so only the first dot separates the functoid
                // id from the parameter. "F#BoolToString.InputValue" gives "F#BoolToString" and
                // "InputValue". With no dot, parts[1] does not exist and the indexing throws.
                string[] parts = entry.DestName.Split(new char[] { '.' }, 2);
                // A functoid id that does not resolve leaves fe null, and the next line throws.
                FunctoidEntry fe = map.GetFunctoidEntry(parts[0]);
                // An unknown functoid type gives a null elem, but the name and path are still set.
                IFunctoidType functoidType = fe.LookUpType();
                FunctoidParm funcParm = functoidType == null ? null : functoidType.Inputs.FirstOrDefault(p => p.Name == parts[1]);
                // The name uses the functoid's type name instead of the instance id. The path is
                // placed under the map, for example "<map path>\BoolToString.InputValue" when
                // TypeName is "BoolToString".
                name = $"{fe.TypeName}.{parts[1]}";
                path = $"{map.Path}\\{name}";
                if (funcParm != null)
                {
                    /* return a fake element */
                    elem = new MapElement(true, false, name, funcParm.Type, ItemValueType.Parameter);
                }
                else
                {
                    elem = null;
                }
            }
            // Entry refers to an element
            else
            {
                elem = map.GetElement(entry, inElement: false);
                // Automation names and schema macros are already complete keys, so no schema path
                // is put in front of them.
                if ((map.DestSchemaType == SchemaType.Automation) || ((schema != null) && (schema.IsMacro(entry.DestName))))
                {
                    name = entry.DestName;
                    path = name;
                }
                else
                {
                    name = entry.DestName;
                    path = map.DestSchemaPath + "\\" + name;
                }
            }

        }

        /// <summary>
        /// Mirror of GetDestElementInfo for the source side. It reads functoid Outputs instead of
        /// Inputs, and it also handles constants.
        /// </summary>
        private void GetSrcElementInfo(Map map, UISchema schema, MapEntry entry, out string path, out string name, out MapElement elem)
        {
            // Entry is a functoid like F#BoolToString.OutputValue
            if (!StringUtility.IsEmpty(entry.SrcName) && entry.SrcName.StartsWith("F#"))
            {
                string[] parts = entry.SrcName.Split(new char[] { '.' }, 2);
                FunctoidEntry fe = map.GetFunctoidEntry(parts[0]);
                IFunctoidType functoidType = fe.LookUpType();
                FunctoidParm funcParm = functoidType == null ? null : functoidType.Outputs.FirstOrDefault(p => p.Name == parts[1]);
                name = $"{fe.TypeName}.{parts[1]}";
                path = $"{map.Path}\\{name}";
                if (funcParm != null)
                {
                    /* return a fake element */
                    elem = new MapElement(true, false, name, funcParm.Type, ItemValueType.Parameter);
                }
                else
                {
                    elem = null;
                }
            }
            // Entry refers to an element
            else
            {
                elem = map.GetElement(entry, inElement: true);
                // A constant source is reported by its literal text, both as the name and as the
                // path.
                if (!string.IsNullOrEmpty(entry.ConstString))
                {
                    name = entry.ConstString;
                    path = name;
                }
                else
                {
                    if ((map.SrcSchemaType == SchemaType.Automation) || ((schema != null) && (schema.IsMacro(entry.SrcName))))
                    {
                        name = entry.SrcName;
                        path = name;
                    }
                    else
                    {
                        name = entry.SrcName;
                        path = map.SrcSchemaPath + "\\" + name;
                    }
                }
            }
        }
        /// <summary>
        /// overload to extract information from a endpoint object and extract the tags
        /// </summary>
        /// <param name="endpt">'Endpoint' object to extract configuration data from</param>
        public override void visit(Endpoint endpt)
        {
            // Only PLC endpoints carry request and response tags. The status tags below apply to
            // every endpoint.
            PLCEndpoint pep = endpt as PLCEndpoint;
            if (pep != null)
            {
                if (!string.IsNullOrEmpty(pep.PLCRequestTagPath))
                {
                    TagUses.AddItem(pep.PLCRequestTagPath, new CUsage(endpt, "Request tag", endpt.Path) { UsedObject = pep.RequestTag, UsageType = ReferenceUsage.EndpointRequestTag, UsedInType = ReferenceType.Endpoint });
                }
                if (!string.IsNullOrEmpty(pep.ResponseTagPath))
                {
                    TagUses.AddItem(pep.ResponseTagPath, new CUsage(endpt, "Resonse tag", endpt.Path) { UsedObject = pep.ResponseTag, UsageType = ReferenceUsage.EndpointResponseTag, UsedInType = ReferenceType.Endpoint });
                }
            }
            if (!string.IsNullOrEmpty(endpt.StatusTagPath))
            {
                TagUses.AddItem(endpt.StatusTagPath, new CUsage(endpt, "Status tag", endpt.Path) { UsedObject = endpt.StatusTag, UsageType = ReferenceUsage.EndpointStatusTag, UsedInType = ReferenceType.Endpoint });
            }
            if (!string.IsNullOrEmpty(endpt.AdvStatusTagPath))
            {
                TagUses.AddItem(endpt.AdvStatusTagPath, new CUsage(endpt, "Advanced status tag", endpt.Path) { UsedObject = endpt.AdvStatusTag, UsageType = ReferenceUsage.EndpointAdvStatusTag, UsedInType = ReferenceType.Endpoint });
            }
            if (!string.IsNullOrEmpty(endpt.ResetStatsTagPath))
            {
                TagUses.AddItem(endpt.ResetStatsTagPath, new CUsage(endpt, "Reset stats tag", endpt.Path) { UsedObject = endpt.ResetStatsTag, UsageType = ReferenceUsage.EndpointResetStatsTag, UsedInType = ReferenceType.Endpoint });
            }
        }

        /// <summary>
        /// overload to extract information from a trigger object and look for usages such as extracting the conditional tag usage
        /// </summary>
        /// <param name="trig">'Trigger' object to extract configuration data from</param>
        public override void visit(Trigger trig)
        {
            PLCTrigger pt = trig as PLCTrigger;
            if (pt != null)
            {
                string computedValue;
                try
                {
                    // Constants are not tag uses. Only a non-constant variable is resolved and
                    // recorded.
                    if (!UIConfig.CheckForConstant(pt.Variable, true, true, out computedValue))
                    {
                        // If the path resolves to something other than a TagInst, t is null, but
                        // the usage is still recorded under the variable text.
                        TagInst t = m_config.ResolvePath(pt.Variable) as TagInst;
                        TagUses.AddItem(pt.Variable, new CUsage(trig, "Condition variable", trig.Path) { UsedObject = t, UsageType = ReferenceUsage.TriggerConditionVar, UsedInType = ReferenceType.Trigger });
                    }
                } catch (ValidationException) { /* do nothing */ }

                try 
                {
                    if (!UIConfig.CheckForConstant(pt.Reference, true, true, out computedValue))
                    {
                        // The empty check runs before resolving, so an empty reference is not
                        // passed to ResolvePath.
                        TagInst t = StringUtility.IsEmpty(pt.Reference) ? null : m_config.ResolvePath(pt.Reference) as TagInst;
                        TagUses.AddItem(pt.Reference, new CUsage(trig, "Condition reference", trig.Path) { UsedObject = t, UsageType = ReferenceUsage.TriggerConditionRef, UsedInType = ReferenceType.Trigger });
                    }
                } catch (ValidationException) { /* do nothing */ }
            }

            // Each link is recorded in both directions. The message path is recorded as used by
            // the trigger, and the trigger as used by the message path, keyed by the trigger's own
            // path.
            foreach (CMessagePathLink pl in trig.MessagePathLinks)
            {
                if (!string.IsNullOrEmpty(pl.StatusTagName))
                {
                    TagUses.AddItem(pl.StatusTagName, new CUsage(trig, "Handshake status for " + pl.MessagePathPath, trig.Path) { UsedObject = pl.StatusTag, UsageType = ReferenceUsage.HandshakeStatusTag, UsedInType = ReferenceType.Trigger, RelatedObject = pl.MessagePath });
                }
                // This is added with no empty check, so a link with no message path path is still
                // recorded under its key.
                MessagePathUses.AddItem(pl.MessagePathPath, new CUsage(trig, "Linked to trigger", trig.Path) { UsedObject = pl.MessagePath, UsageType = ReferenceUsage.MessagePathLink, UsedInType = ReferenceType.Trigger });
                // pl.MessagePath must not be null here, because its Path is read directly.
                TrigUses.AddItem(trig.Path, new CUsage(pl.MessagePath, "Linked to message path", pl.MessagePath.Path) { UsedObject = trig, UsageType = ReferenceUsage.MessagePathLink, UsedInType = ReferenceType.MessagePath });
            }
            if (!string.IsNullOrEmpty(trig.AdvStatusTagPath))
            {
                TagUses.AddItem(trig.AdvStatusTagPath, new CUsage(trig, "Advanced status tag", trig.Path) { UsedObject = trig.AdvStatusTag, UsageType = ReferenceUsage.TriggerAdvStatusTag, UsedInType = ReferenceType.Trigger });
            }
            if (!string.IsNullOrEmpty(trig.ResetStatsTagPath))
            {
                TagUses.AddItem(trig.ResetStatsTagPath, new CUsage(trig, "Reset stats status tag", trig.Path) { UsedObject = trig.ResetStatsTag, UsageType = ReferenceUsage.TriggerResetStatsTag, UsedInType = ReferenceType.Trigger });
            }
        }

        /// <summary>
        /// overload to extract information from a messagepath object and look for usages such as map, endpoint usage
        /// </summary>
        /// <param name="path">'MessagePath' object to extract configuration data from</param>
        public override void visit(MessagePath path)
        {
            // For a function call, the map recorded is the parent of path.Map, keyed by that
            // parent's path. path.Map must be set, or this throws.
            if (path.Type == MessagePathType.FunctionCall)
            {
                Map p = path.Map.Parent;
                MapUses.AddItem(p.Path, new CUsage(path, "Outbound map", path.Path) { UsedObject = p, UsageType = ReferenceUsage.MessagePathMap, UsedInType = ReferenceType.MessagePath });
            }
            else
            {
                if (!string.IsNullOrEmpty(path.MapPath))
                {
                    MapUses.AddItem(path.MapPath, new CUsage(path, "Outbound map", path.Path) { UsedObject = path.Map, UsageType = ReferenceUsage.MessagePathMap, UsedInType = ReferenceType.MessagePath });
                }
                if (!string.IsNullOrEmpty(path.ReturnMapPath))
                {
                    MapUses.AddItem(path.ReturnMapPath, new CUsage(path, "Inbound map", path.Path) { UsedObject = path.ReturnMap, UsageType = ReferenceUsage.MessagePathReturnMap, UsedInType = ReferenceType.MessagePath });
                }
            }

            if (!string.IsNullOrEmpty(path.ReturnEndpointPath))
            {
                EndpointUses.AddItem(path.ReturnEndpointPath, new CUsage(path, "Inbound endpoint", path.Path) { UsedObject = path.ReturnEndpoint, UsageType = ReferenceUsage.MessagePathEndpoint, UsedInType = ReferenceType.MessagePath });
            }
            // The outbound endpoint is always recorded, even when its path is empty, unlike the
            // inbound one.
            EndpointUses.AddItem(path.DestEndpointPath, new CUsage(path, "Outbound endpoint", path.Path) { UsedObject = path.DestEndpoint, UsageType = ReferenceUsage.MessagePathEndpoint, UsedInType = ReferenceType.MessagePath });

            if (path.WhereMap != null)
            {
                string schemaPath;
                // The database side of a where map gives the schema path. If the destination is
                // not a database, the source side is used.
                if (path.WhereMap.DestSchemaType == SchemaType.Database)
                {
                    schemaPath = path.WhereMap.DestSchemaPath;
                }
                else
                {
                    schemaPath = path.WhereMap.SrcSchemaPath;
                }

                foreach (WhereClauseEntry wce in path.ConvertWhereSchemaToWhereEntries())
                {
                    // Column keys take the form "<schema path>\<column>". For example,
                    // "\DB\Orders" with column "Id" gives "\DB\Orders\Id".
                    string fullpath = schemaPath + "\\" + wce.Column;
                    UISchema us = m_config.ResolveUITablesAndViews(fullpath);
                    DBColUses.AddItem(fullpath, new CUsage(path, "WHERE CLAUSE", path.Path) { UsedObject = us, UsageType = ReferenceUsage.WHEREClause, UsedInType = ReferenceType.MessagePath, RelatedObject = wce.Expression });
                }

                foreach (MapEntry me in path.WhereMap.Entries)
                {
                    // Where-map tags are taken from whichever side is automation. An entry whose
                    // automation-side name is null is skipped.
                    if ((path.WhereMap.SrcSchemaType == SchemaType.Automation) && (me.SrcName != null))
                    {
                        TagUses.AddItem(me.SrcName, new CUsage(path, "WHERE CLAUSE", path.Path) { UsedObject = path.WhereMap.GetElement(me.SrcName, inElement: true), UsageType = ReferenceUsage.WHEREClause, UsedInType = ReferenceType.MessagePath, RelatedObject = me.DestName });
                    }
                    else if ((path.WhereMap.DestSchemaType == SchemaType.Automation) && (me.DestName != null))
                    {
                        TagUses.AddItem(me.DestName, new CUsage(path, "WHERE CLAUSE", path.Path) { UsedObject = path.WhereMap.GetElement(me.DestName, inElement: false), UsageType = ReferenceUsage.WHEREClause, UsedInType = ReferenceType.MessagePath, RelatedObject = me.SrcName });
                    }
                }
            }

            // Order-by columns are recorded only when an operation with an OrderBy is present. The
            // schema path comes from GetDbSchemaInfo, not from the where map.
            if (path.Operation != null && path.Operation.OrderBy != null)
            {
                var orderByEntries = path.ConvertOrderByClauseToOrderByEntries();
                path.GetDbSchemaInfo(out string schemaPath, out SchemaType schemaType);
                foreach (OrderByClauseEntry obce in orderByEntries)
                {
                    string fullpath = schemaPath + "\\" + obce.Column;
                    UISchema us = m_config.ResolveUITablesAndViews(fullpath);
                    DBColUses.AddItem(fullpath, new CUsage(path, "ORDER BY CLAUSE", path.Path) { UsedObject = us, UsageType = ReferenceUsage.ORDERBYClause, UsedInType = ReferenceType.MessagePath, RelatedObject = obce.SortOrder });
                }
            }
        }

        /// <summary>
        /// Writes every usage list as a CSV block with its own header line, followed by a blank
        /// line between blocks.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(useListToString("Tag"));
            sb.AppendLine(useListToString("Database Column"));
            sb.AppendLine(useListToString("XML Schema Element"));
            sb.AppendLine(useListToString("JSON Schema Element"));
            sb.AppendLine(useListToString("Ascii Schema Entry"));
            sb.AppendLine(useListToString("Binary Schema Entry"));
            sb.AppendLine(useListToString("Prototype"));
            sb.AppendLine(useListToString("Schema"));
            sb.AppendLine(useListToString("Trigger"));
            sb.AppendLine(useListToString("Map"));
            sb.AppendLine(useListToString("Message Path"));
            sb.AppendLine(useListToString("Endpoint"));
            return sb.ToString();
        }

        public string useListToString(string item)
        {
            StringBuilder sb = new StringBuilder();
            SortedListDictionary<string, CUsage> uses = null;
            if (item == "Tag")
            {
                uses = TagUses;
            }
            else if (item == "Schema")
            {
                uses = SchemaUses;
            }
            else if (item == "Trigger")
            {
                uses = TrigUses;
            }
            else if (item == "Map")
            {
                uses = MapUses;
            }
            else if (item == "Message Path")
            {
                uses = MessagePathUses;
            }
            else if (item == "Database Column")
            {
                uses = DBColUses;
            }
            else if (item == "XML Schema Element")
            {
                uses = XMLSchemaElementUses;
            }
            else if (item == "JSON Schema Element")
            {
                uses = JSONSchemaElementUses;
            }
            else if (item == "Ascii Schema Entry")
            {
                uses = AsciiSchemaEntryUses;
            }
            else if (item == "Binary Schema Entry")
            {
                uses = BinarySchemaEntryUses;
            }
            else if (item == "Prototype")
            {
                uses = PrototypeUses;
            }
            else
            {
                // Any label not matched above falls through to EndpointUses, so a misspelt label
                // prints endpoint rows under that label.
                uses = EndpointUses;
            }
            if (uses != null)
            {
                // Values are wrapped in quotes but not escaped, so a quote inside a key or usage
                // text breaks the field.
                sb.AppendLine($"\"{item}\",\"Used in\",\"Type\",\"Usage\"");
                foreach (KeyValuePair<string, IList<CUsage>> kvp in uses)
                {
                    foreach (CUsage usage in kvp.Value)
                    {
                        sb.Append($"\"{kvp.Key}\",");
                        // A usage whose user is none of the listed types still writes its key with
                        // a trailing comma and no line break, so it merges with the next row.
                        if (usage.usedIn is TagInst)
                        {
                            sb.AppendLine($"\"{(usage.usedIn as TagInst).Path}\",\"TagInst\",\"{usage.usage}\"");
                        }
                        else if (usage.usedIn is Trigger)
                        {
                            sb.AppendLine($"\"{(usage.usedIn as Trigger).Path}\",\"Trigger\",\"{usage.usage}\"");
                        }
                        else if (usage.usedIn is Map)
                        {
                            sb.AppendLine($"\"{(usage.usedIn as Map).Path}\",\"Map\",\"{usage.usage}\"");
                        }
                        else if (usage.usedIn is MessagePath)
                        {
                            sb.AppendLine($"\"{(usage.usedIn as MessagePath).Path}\",\"Message Path\",\"{usage.usage}\"");
                        }
                        else if (usage.usedIn is Endpoint)
                        {
                            sb.AppendLine($"\"{(usage.usedIn as Endpoint).Path}\",\"Endpoint\",\"{usage.usage}\"");
                        }
                        else if (usage.usedIn is Project)
                        {
                            // Project rows print the project name with a leading backslash, so
                            // they read like the other paths.
                            sb.AppendLine($"\"{"\\" + (usage.usedIn as Project).Name}\",\"Project Status\",\"{usage.usage}\"");
                        }
                    }
                }
            }
            return sb.ToString();
        }
    }
}
