/*
 * Holds one project's configuration: its adapters, maps, schemas, message paths and three groups
 * of UI schemas, each kept in its own observable collection. Every child enters a collection
 * through an Add method that inserts it in name order, with an automation adapter placed first. A
 * project is built either directly or from an XML element whose children are created by an
 * IConfigObjectFactory, and Export writes the same attributes and children back. After loading,
 * ResolveReferences links the children to this project and resolves the status tag against the
 * Config. The other methods search the collections for users of a tag, map, endpoint, schema or
 * profile, or build changed clones that the caller collects in a supplied dictionary or list.
 */
using System ;
using System.Xml;
using System.Collections.Generic;

namespace SELLELIN.valreNo.EditModel
{
	/// <summary>
	/// The accept method at the end visits the children in the same collection order that Export
	/// writes them.
	/// </summary>
	public class Project : ConfigObject, SELLELIN.valreNo.EditModel.Visitors.IVisitable
	{
        /// <summary>
        /// These flags are combined in StartupStateBits, and ALL_STATE_BITS is their OR, 0x10003
        /// (65539).
        /// </summary>
        public static readonly uint UI_ENABLE_BIT = 0x0001;
        public static readonly uint PLC_ENABLE_BIT = 0x0002;
        public static readonly uint APPLIANCE_ENABLE_BIT = 0x10000;
        public static readonly uint ALL_STATE_BITS = UI_ENABLE_BIT | PLC_ENABLE_BIT | APPLIANCE_ENABLE_BIT;

        /// <summary>
        /// A project built in code, or loaded from XML without a StartupStateBits attribute, starts
        /// with only PLC_ENABLE_BIT set, which is the value 2.
        /// </summary>
        private uint startupStateBits = PLC_ENABLE_BIT;

        private int id;
        public int Id {
            get { return id; }
            set { 
                // The change notification is raised only when the value really changes. The
                // constructors assign the field directly, so building a project raises no
                // notifications.
                if (id != value) { 
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        private string statusTagPath;
        public string StatusTagPath {
            get { return statusTagPath; }
            set { 
                if (statusTagPath != value) {
                    statusTagPath = value; 
                    OnPropertyChanged("StatusTagPath");
                }
            }
        }

        /// <summary>
        /// This is never filled by a constructor. ResolveReferences sets it from statusTagPath, and
        /// sets it to null when that path is empty. Unlike Id and StatusTagPath, this setter raises
        /// no property change.
        /// </summary>
        private TagInst statusTag;
        public TagInst StatusTag {
            get { return statusTag; }
            set { statusTag = value; }
        }

        /// <summary>
        /// The XML constructor uses 20000 when the attribute is absent, and the three-argument
        /// constructor leaves 0. Export writes the TTL only together with a non-empty status tag
        /// path, so a TTL without a path is not saved and reloads as 20000.
        /// </summary>
        private int statusTagTTLMs;
        public int StatusTagTTLMs {
            get { return statusTagTTLMs; }
            set { statusTagTTLMs = value; }
        }

        /// <summary>
        /// Each collection is created with the object and has no setter. Clone is the only place
        /// that replaces one, and it does so on the copy.
        /// </summary>
        private ObsConfigObjCollection<Map> maps = new ObsConfigObjCollection<Map>();
        public ObsConfigObjCollection<Map> Maps { 
            get { return maps; }
        }

        private ObsConfigObjCollection<Adapters.Adapter> adapters = new ObsConfigObjCollection<Adapters.Adapter>();
        public ObsConfigObjCollection<Adapters.Adapter> Adapters { 
            get { return adapters; }
        }

        private ObsConfigObjCollection<MessagePath> messagePaths = new ObsConfigObjCollection<MessagePath>();
        public ObsConfigObjCollection<MessagePath> MessagePaths { 
            get { return messagePaths; }
        }

        private ObsConfigObjCollection<Schema> schemas = new ObsConfigObjCollection<Schema>();
        public ObsConfigObjCollection<Schema> Schemas { 
            get { return schemas; }
        }

        private ObsConfigObjCollection<UISchemas.UISchema> uiSchemas = new ObsConfigObjCollection<UISchemas.UISchema>();
        public ObsConfigObjCollection<UISchemas.UISchema> UISchemas { 
            get { return uiSchemas; }
        }

        /// <summary>
        /// When a project is loaded from XML, UI schemas of SchemaType Database land here,
        /// Prototype schemas go to UIPrototypes, and every other type goes to UISchemas.
        /// </summary>
        private ObsConfigObjCollection<UISchemas.UISchema> uiTablesAndViews = new ObsConfigObjCollection<UISchemas.UISchema>();
        public ObsConfigObjCollection<UISchemas.UISchema> UITablesAndViews {
            get { return uiTablesAndViews; }
        }

        private ObsConfigObjCollection<UISchemas.UISchema> uiPrototypes = new ObsConfigObjCollection<UISchemas.UISchema>();
        public ObsConfigObjCollection<UISchemas.UISchema> UIPrototypes {
            get { return uiPrototypes; }
        }

        /// <summary>
        /// IsActive is neither written by Export nor copied by CopySettings. A Clone still carries
        /// it over, because MemberwiseClone copies every field.
        /// </summary>
        private bool isActive;
        public bool IsActive {
            get { return isActive; }
            set { isActive = value; }
        }

        public uint StartupStateBits {
            get { return startupStateBits; }
            set { startupStateBits = value; }
        }

        /// <summary>
        /// Leaves id at 0, statusTagPath null and statusTagTTLMs 0, with the name left to the base
        /// class default.
        /// </summary>
        public Project() {
        }

        public Project(String name)
            : base(name) {
        }

        /// <summary>
        /// The fields are assigned directly, so no change notifications fire. statusTagTTLMs stays
        /// 0 here, unlike the XML constructor's default.
        /// </summary>
        public Project(String name, int id, String statusTagPath)
            : base(name) {
            this.id = id;
            this.statusTagPath = statusTagPath;
        }

        public Project(XmlElement elem, IConfigObjectFactory configObjectFactory)
            : base(elem) {
            // The name comes from the _ProjectName attribute and replaces whatever base(elem) set.
            // This matches Export, which removes Name and writes _ProjectName instead.
            m_name = elem.GetAttribute("_ProjectName");

            // The value is parsed as an unsigned decimal in the invariant culture, and a
            // non-numeric value makes uint.Parse throw. Because Export clears
            // APPLIANCE_ENABLE_BIT, a saved file holds 3 for an in-memory value of 65539, and it
            // reloads as 3.
            string text = elem.GetAttribute("StartupStateBits");
            if (!string.IsNullOrEmpty(text)) {
                startupStateBits = uint.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }

			// A missing or empty _ProjectID gives 0. This mirrors Export, which omits the
			// attribute when id is 0, so a project with id 0 round-trips.
			string sid = elem.GetAttribute("_ProjectID");
			if (string.IsNullOrEmpty(sid)) {
				this.id = 0;
			} else {
				this.id = int.Parse(sid, System.Globalization.CultureInfo.InvariantCulture);
			}
			statusTagPath = elem.GetAttribute("_StatusTag");
			string statusTagTTL = elem.GetAttribute("_StatusTagTTL");
			if (string.IsNullOrEmpty(statusTagTTL)) {
				statusTagTTLMs = 20000; // default value
			} else {
				statusTagTTLMs = int.Parse(statusTagTTL, System.Globalization.CultureInfo.InvariantCulture);
			}
			// SelectNodes with a bare name selects only direct children with that element name.
			// Each child goes through its Add method, so the collections end up name-ordered
			// whatever order the XML uses. The factory receives this project for adapters, maps
			// and message paths, but not for schemas or UI schemas.
			foreach (XmlElement e in elem.SelectNodes("Adapter")) {
				Adapters.Adapter adapter = configObjectFactory.CreateAdapter(this, e);
				AddAdapter(adapter);
			}

			foreach (XmlElement e in elem.SelectNodes("Map")) {
				Map map = configObjectFactory.CreateMap(this, e);
				AddMap(map);
			}

			foreach (XmlElement e in elem.SelectNodes("Schema")) {
				Schema schema = configObjectFactory.CreateSchema(e);
				AddSchema(schema);
			}

			foreach (XmlElement e in elem.SelectNodes("UISchema")) {
				UISchemas.UISchema uiSchema = configObjectFactory.CreateUISchema(e);
				// The UI schema factory method is not given the project, so the back reference is
				// set here before the schema is routed.
				uiSchema.Project = this;
                // The routing key is the schema's own SchemaType, which ResolveUISchemaUsingType
                // uses later to pick the collection to search.
                switch (uiSchema.SchemaType) {
                    case SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Prototype:
                        AddUIPrototype(uiSchema);
                        break;
                    case SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Database:
                        AddUITablesAndViews(uiSchema);
                        break;
                    default:
				        AddUISchema(uiSchema);
                        break;
                }
			}

            // Message paths are created last, after the adapters, maps and schemas in the same
            // element have been created.
            foreach (XmlElement e in elem.SelectNodes("MessagePath")) {
                MessagePath path = configObjectFactory.CreateMessagePath(this, e);
                AddMessagePath(path);
            }
		}

		/// <summary>
		/// MemberwiseClone copies every field, including the collection references, so each
		/// collection is replaced with a new one before the child clones go in. Without that step,
		/// the copy and the original would share and modify the same lists. The statusTag reference
		/// is still shared. CopySettings reassigns values that are already equal, so the Id and
		/// StatusTagPath setters raise no notification.
		/// </summary>
		public override Object Clone() {
			Project newProject = MemberwiseClone() as Project;
			newProject.CopySettings(this);
			if (adapters != null) {
				newProject.adapters = new ObsConfigObjCollection<Adapters.Adapter>();
                // Each child is cloned through its own Clone and inserted through the Add method.
                // The source is already ordered, so the copy ends up in the same order.
                foreach (Adapters.Adapter adapter in adapters) {
					newProject.AddAdapter(adapter.Clone() as Adapters.Adapter);
                }
			}
			if (maps != null) {
				newProject.maps = new ObsConfigObjCollection<Map>();
                foreach (Map map in maps) {
					newProject.AddMap(map.Clone() as Map);
                }
			}
			if (messagePaths != null) {
				newProject.messagePaths = new ObsConfigObjCollection<MessagePath>();
                foreach (MessagePath path in messagePaths) {
					newProject.AddMessagePath(path.Clone() as MessagePath);
                }
			}
			if (schemas != null) {
				newProject.schemas = new ObsConfigObjCollection<Schema>();
                foreach (Schema schema in schemas) {
					newProject.AddSchema(schema.Clone() as Schema);
                }
			}
			if (uiSchemas != null) {
				newProject.uiSchemas = new ObsConfigObjCollection<UISchemas.UISchema>();
                foreach (UISchemas.UISchema schema in uiSchemas) {
					newProject.AddUISchema(schema.Clone() as UISchemas.UISchema);
                }
			}
			if (uiTablesAndViews != null) {
				newProject.uiTablesAndViews = new ObsConfigObjCollection<UISchemas.UISchema>();
                foreach (UISchemas.UISchema schema in uiTablesAndViews) {
					newProject.AddUITablesAndViews(schema.Clone() as UISchemas.UISchema);
                }
			}
			if (uiPrototypes != null) {
				newProject.uiPrototypes = new ObsConfigObjCollection<UISchemas.UISchema>();
                foreach (UISchemas.UISchema schema in uiPrototypes) {
					newProject.AddUIPrototype(schema.Clone() as UISchemas.UISchema);
                }
			}
			return newProject;
		}

        /// <summary>
        /// Add an adapter, placing AutomationAdapter first, then sorted by adapter name.
        /// </summary>
        /// <param name="adapter"></param>
        public void AddAdapter(Adapters.Adapter adapter) 
		{ 
            // handle case of Automation adapter being added.  Always put it first.
            if (adapter is Adapters.AutomationAdapter) {
                // The automation adapter goes to index 0 without a name comparison. The loop below
                // skips it, so named adapters can never be placed ahead of it.
                Adapters.Insert(0, adapter);
                return;
            }

			// This is a linear ordered insertion: the adapter goes before the first non-automation
			// adapter whose name compares greater or equal, or at the end if none does. For
			// example, if the comparer places B between A and C, inserting B into [A, C] gives a
			// result above 0 at index 0 and inserts at index 1. Equal names go before the existing
			// entry, so duplicates are kept.
			bool foundIt = false;
            // The foundIt test stops the loop right after the insert. Without it, the next index
            // would hold the item that was just shifted, whose name still compares greater or
            // equal, and the adapter would be inserted again.
            for (int nI = 0; (foundIt == false) && (nI < Adapters.Count); ++nI) {
                // always skip the Automation adapter, because it will always be first in the list.
                if ((Adapters[nI] is Adapters.AutomationAdapter) == false) {
					if (EvriRoUtils.StringUtility.CompareNumericStrings(adapter.Name, Adapters[nI].Name, true) <= 0) {
                        foundIt = true;
                        Adapters.Insert(nI, adapter);
                    }
                }
            }
            if (foundIt == false) {
                Adapters.Add(adapter);
            }
        }

		/// <summary>
		/// Uses the same ordered insertion as AddAdapter without the automation special case.
		/// Loading n maps costs O(n²) comparisons, because each insert scans from the start.
		/// </summary>
		public void AddMap(Map map)
		{
			bool foundIt = false;
			for (int nI = 0; (foundIt == false) && (nI < Maps.Count); ++nI) {
				if (EvriRoUtils.StringUtility.CompareNumericStrings(map.Name, Maps[nI].Name, true) <= 0) {
					foundIt = true;
					Maps.Insert(nI, map);
				}
			}
			if (foundIt == false) {
				Maps.Add(map);
			}
		}

		/// <summary>
		/// Schemas, UI schemas, tables and views, prototypes and message paths all use this same
		/// scan. Each inserts before the first name that compares greater or equal, or appends when
		/// the collection is empty or every name sorts lower.
		/// </summary>
		public void AddSchema(Schema schema)
		{ 
			bool foundIt = false;
			for (int nI = 0; (foundIt == false) && (nI < Schemas.Count); ++nI) {
				if (EvriRoUtils.StringUtility.CompareNumericStrings(schema.Name, Schemas[nI].Name, true) <= 0) {
					foundIt = true;
					Schemas.Insert(nI, schema);
				}
			}
			if (foundIt == false) {
				Schemas.Add(schema);
			}
		}

		public void AddUISchema(UISchemas.UISchema uiSchema)
		{
			bool foundIt = false;
			for (int nI = 0; (foundIt == false) && (nI < UISchemas.Count); ++nI) {
				if (EvriRoUtils.StringUtility.CompareNumericStrings(uiSchema.Name, UISchemas[nI].Name, true) <= 0) {
					foundIt = true;
					UISchemas.Insert(nI, uiSchema);
				}
			}
			if (foundIt == false) {
				UISchemas.Add(uiSchema);
			}
		}

        public void AddUITablesAndViews(UISchemas.UISchema uiTablesAndViews)
        {
            bool foundIt = false;
            for (int nI = 0; (foundIt == false) && (nI < UITablesAndViews.Count); ++nI) {
                if (EvriRoUtils.StringUtility.CompareNumericStrings(uiTablesAndViews.Name, UITablesAndViews[nI].Name, true) <= 0) {
                    foundIt = true;
                    UITablesAndViews.Insert(nI, uiTablesAndViews);
                }
            }
            if (foundIt == false) {
                UITablesAndViews.Add(uiTablesAndViews);
            }
        }

        public void AddUIPrototype(UISchemas.UISchema uiPrototype)
        {
            bool foundIt = false;
            for (int nI = 0; (foundIt == false) && (nI < UIPrototypes.Count); ++nI) {
                if (EvriRoUtils.StringUtility.CompareNumericStrings(uiPrototype.Name, UIPrototypes[nI].Name, true) <= 0) {
                    foundIt = true;
                    UIPrototypes.Insert(nI, uiPrototype);
                }
            }
            if (foundIt == false) {
                UIPrototypes.Add(uiPrototype);
            }
        }

        /// <summary>
        /// Message paths are ordered by Name with the same comparer, not by their Path or by
        /// endpoint.
        /// </summary>
        public void AddMessagePath(MessagePath path)
		{ 
			bool foundIt = false;
			for (int nI = 0; (foundIt == false) && (nI < MessagePaths.Count); ++nI) {
				if (EvriRoUtils.StringUtility.CompareNumericStrings(path.Name, MessagePaths[nI].Name, true) <= 0) {
					foundIt = true;
					MessagePaths.Insert(nI, path);
				}
			}
			if (foundIt == false) {
				MessagePaths.Add(path);
			}
		}

		/// <summary>
		/// A valid name must pass Config.IsNameValid and must not match any other entry in
		/// UISchemas; UITablesAndViews and UIPrototypes are not checked. thisObject is the schema
		/// being edited and is skipped, so it can keep its own name. A non-UISchema thisObject
		/// becomes null and excludes nothing. String.Compare here is case-sensitive, so "Abc" and
		/// "abc" count as different names.
		/// </summary>
		public bool ValidateSchemaName(string name, object thisObject, out string errorMessage)
		{ 
			UISchemas.UISchema schema = thisObject as UISchemas.UISchema;
			errorMessage = "";
			if (!Config.IsNameValid(name, out errorMessage)) {
				return false;
			}
            foreach (UISchemas.UISchema uiSchema in UISchemas) {
                if (uiSchema != schema && String.Compare(uiSchema.Name, name) == 0) {
					errorMessage = "Schema name: '" + name + "' is not unique in this Project.";
					return false;
                }
            }
			return true;
		}

        /// <summary>
        /// Follows the same rules as ValidateSchemaName, but checks uniqueness only within
        /// UIPrototypes.
        /// </summary>
        public bool ValidatePrototypeName(string name, object thisObject, out string errorMessage) {
			UISchemas.UISchema schema = thisObject as UISchemas.UISchema;
			errorMessage = "";
			if (!Config.IsNameValid(name, out errorMessage)) {
				return false;
			}
            foreach (UISchemas.UISchema uiSchema in UIPrototypes) {
                if (uiSchema != schema && String.Compare(uiSchema.Name, name) == 0) {
					errorMessage = "Prototype name: '" + name + "' is not unique in this Project.";
					return false;
                }
            }
			return true;
		}

        /// <summary>
        /// These checks defer to the collection's name-based Contains, so they follow its matching
        /// rule rather than the case-sensitive comparison used by the Validate methods.
        /// </summary>
        public bool CheckForMapNameUsed(string name) {
            return (Maps.Contains(name));
        }

        public bool CheckForMessagePathNameUsed(string name) {
            return (MessagePaths.Contains(name));
        }

        public bool CheckForAdapterNameUsed(string name) {
            return (Adapters.Contains(name));
        }

        public bool CheckForUISchemaNameUsed(string name) {
            return (UISchemas.Contains(name));
        }

        public bool CheckForUIPrototypeNameUsed(string name) {
            return (UIPrototypes.Contains(name));
        }

		public override XmlElement Export(XmlDocument doc)
		{
            // base.Export creates the element named Project with the base attributes. Name is then
            // swapped for _ProjectName, which the XML constructor reads back.
            XmlElement e = base.Export("Project", doc);
			// Project names should match the PLC project names, which start with a '_'.
			// The name must be stored in an attribute, since XML element names cannot start with an underscore.
			e.RemoveAttribute("Name");
			e.SetAttribute("_ProjectName", this.Name);

            // the UI should NOT be auto-started on each reboot
            uint exportBits = startupStateBits & ~APPLIANCE_ENABLE_BIT;
            e.SetAttribute("StartupStateBits", exportBits.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));

			// An id of 0 is omitted, and the loader turns a missing _ProjectID back into 0.
			if (id != 0) {
				e.SetAttribute("_ProjectID", id.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			}
			// The TTL is tied to the status tag. A project with no status tag path saves neither
			// attribute and reloads with the 20000 default TTL.
			if (!string.IsNullOrEmpty(statusTagPath)) {
				e.SetAttribute("_StatusTag", statusTagPath);
				e.SetAttribute("_StatusTagTTL", statusTagTTLMs.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			}
			// The constructor selects children by element name and re-sorts them through the Add
			// methods, so reloading does not depend on the order written here. The order only
			// matches accept and the collection layout.
			foreach (Adapters.Adapter adapter in adapters) {
                e.AppendChild(adapter.Export(doc));
			}
			foreach (Map map in maps) {
                e.AppendChild(map.Export(doc));
            }
			foreach (Schema schema in schemas) {
                e.AppendChild(schema.Export(doc));
            }
			foreach (UISchemas.UISchema schema in uiSchemas) {
                e.AppendChild(schema.Export(doc));
            }
			foreach (UISchemas.UISchema schema in uiTablesAndViews) {
                e.AppendChild(schema.Export(doc));
            }
            foreach (UISchemas.UISchema prototype in uiPrototypes) {
                e.AppendChild(prototype.Export(doc));
            }
            foreach (MessagePath path in messagePaths) {
                e.AppendChild(path.Export(doc));
            }
			return e;
		}

		/// <summary>
		/// Only the scalar settings are copied, and they go through the property setters; the
		/// collections, StatusTag and IsActive are left alone. Id and StatusTagPath raise property
		/// changes here when the values differ.
		/// </summary>
		public void CopySettings(Project p) 
		{
			Name = p.Name;
			Id = p.Id;
			StatusTagPath = p.StatusTagPath;
			StatusTagTTLMs = p.StatusTagTTLMs;
            StartupStateBits = p.StartupStateBits;
		}

        /// <summary>
        /// Validity is reset before the children resolve. Adapters, maps and message paths get
        /// their Project set here because they can be created or cloned elsewhere, while UI schemas
        /// receive the project as an argument. The order is adapters, the three UI schema groups,
        /// maps, message paths, and finally the status tag.
        /// </summary>
        public void ResolveReferences(Config config) {
            IsValid = true;
            ReasonInvalid = null;
            foreach (Adapters.Adapter adapter in adapters) {
                adapter.Project = this;
                adapter.ResolveReferences(config);
            }
            foreach (UISchemas.UISchema uiSchema in UISchemas) {
                uiSchema.ResolveReferences(config, this);
            }
            foreach (UISchemas.UISchema uiTablesAndView in UITablesAndViews) {
                uiTablesAndView.ResolveReferences(config, this);
            }
            foreach (UISchemas.UISchema uiPrototype in UIPrototypes) {
                uiPrototype.ResolveReferences(config, this);
            }
            foreach (Map map in Maps) {
                map.Project = this;
                map.ResolveReferences(config, false);
            }
            foreach (MessagePath path in MessagePaths) {
                path.Project = this;
                path.ResolveReferences(config);
            }
            if (string.IsNullOrEmpty(statusTagPath)) {
                statusTag = null;
            } else {
                // A null from ResolvePath becomes a null StatusTag. A resolved object that is not
                // a TagInst makes the cast throw InvalidCastException.
                statusTag = (TagInst)config.ResolvePath(statusTagPath);
            }
        }

        ///
        /// methods to find configuration objects that need to change, when something else changes
        /// 

        public void CheckForAdapterChangeInMessagePaths(string oldAdapterPath, string newAdapterPath, Dictionary<string, MessagePath> newPaths) {
            // Each destination path is split at its last backslash into an adapter path and an
            // endpoint name. For example, with DestEndpointPath "A1\E1", oldAdapterPath "A1" and
            // newAdapterPath "A2", the clone gets "A2\E1". The originals stay untouched, and only
            // the destination endpoint is rewritten, not the return endpoint. Dictionary.Add
            // throws if the caller's dictionary already holds the same path key.
            foreach (MessagePath path in this.MessagePaths) {
                // A destination path with no backslash has no adapter part, so that message path
                // is skipped.
                int idx = path.DestEndpointPath.LastIndexOf('\\');
                if (idx != -1) {
                    string adapterPath, endpointName;
                    adapterPath = path.DestEndpointPath.Substring(0, idx);
                    endpointName = path.DestEndpointPath.Substring(idx + 1);
                    if (adapterPath == oldAdapterPath) {
                        MessagePath newPath = path.Clone() as MessagePath;
                        newPath.DestEndpointPath = newAdapterPath + "\\" + endpointName;
                        newPaths.Add(newPath.Path, newPath);
                    }
                }
            }
        }

        public void CheckForAdapterChangeInMaps(string oldAdapterPath, string newAdapterPath, Dictionary<string, Map> newMaps) {
            // Every map is cloned first and the clone decides whether it refers to the old
            // adapter. Only clones that report a change are kept, keyed by the clone's Path, and
            // the rest are discarded.
            foreach (Map map in this.Maps) {
                Map clonedMap = map.Clone() as Map;
                if (clonedMap.CheckForAdapterChange(oldAdapterPath, newAdapterPath)) {
                    newMaps.Add(clonedMap.Path, clonedMap);
                }
            }
        }

        public void CheckForEndpointChangeInEndpoints(string oldEndpointPath, string newEndpointPath, Dictionary<string, Adapters.Endpoint> newEndpoints) {
            foreach (Adapters.Adapter adapter in this.Adapters) {
                foreach (Adapters.Endpoint endpoint in adapter.Endpoints) {
                    // Only endpoints with failover settings can refer to another endpoint. The
                    // clone is edited entry by entry at the matching indexes, which assumes its
                    // EndpointList holds the same entries in the same order as the original's. It
                    // is recorded under the original endpoint's Path only if at least one entry
                    // matched.
                    if (endpoint.FailoverSettings != null) {
                        bool changed = false;
                        Adapters.Endpoint newEndpoint = endpoint.Clone() as Adapters.Endpoint;
                        for (int nI = 0; nI < endpoint.FailoverSettings.EndpointList.Count; ++nI) {
                            if (endpoint.FailoverSettings.EndpointList[nI] == oldEndpointPath) {
                                changed = true;
                                newEndpoint.FailoverSettings.EndpointList[nI] = newEndpointPath;
                            }
                        }
                        if (changed) {
                            newEndpoints.Add(endpoint.Path, newEndpoint);
                        }
                    }
                }
            }
        }

        public void CheckForEndpointChangeInMessagePaths(string oldEndpointPath, string newEndpointPath, Dictionary<string, MessagePath> newPaths) {
            // A message path that uses the old endpoint both as destination and as return yields a
            // single clone with both fields changed. The else-if branch handles paths that match
            // only on the return side, so no path is added twice by this loop.
            foreach (MessagePath path in this.MessagePaths) {
                if (path.DestEndpointPath == oldEndpointPath) {
                    MessagePath newPath = path.Clone() as MessagePath;
                    newPath.DestEndpointPath = newEndpointPath;
                    if (path.ReturnEndpointPath == oldEndpointPath) {
                        newPath.ReturnEndpointPath = newEndpointPath;
                    }
                    newPaths.Add(newPath.Path, newPath);
                } else if (path.ReturnEndpointPath == oldEndpointPath) {
                    MessagePath newPath = path.Clone() as MessagePath;
                    newPath.ReturnEndpointPath = newEndpointPath;
                    newPaths.Add(newPath.Path, newPath);
                }
            }
        }

        public void GetMessagePathTriggers(Config config, UIConfigObjectFactory factory, string oldPath, MessagePath path, Dictionary<string, Trigger> triggers) {
            // Triggers of every adapter are searched. For each link that points at oldPath, a
            // fresh trigger of the same type is built through the factory, given the old trigger's
            // settings, and switched to the new message path. The results go to the caller's
            // dictionary keyed by the new trigger's Path, and the existing trigger is not
            // modified.
            foreach (Adapters.Adapter adapter in this.Adapters) {
                foreach (Trigger trigger in adapter.Triggers) {
                    foreach (CMessagePathLink link in trigger.MessagePathLinks) {
                        if (link.MessagePathPath == oldPath) {
                            Trigger newTrigger = factory.CreateTrigger(trigger.Adapter, trigger.GetTriggerType());
                            newTrigger.CopySettings(trigger);
                            newTrigger.ReplaceMessagePathReference(oldPath, path);
                            triggers.Add(newTrigger.Path, newTrigger);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every message path that depends on the map being replaced and regenerates its
        /// output schema. Paths whose object is already a value in paths are skipped; that check is
        /// ContainsValue, a linear scan. Each rebuilt path is a new MessagePath that is given the
        /// old settings and has its references resolved before the map fields are overwritten.
        /// </summary>
        public void GenerateDependentMessagePathSchemas(Config config, string oldMapPath, Map newMap, Dictionary<string, MessagePath> paths, bool validateMaxRows) {
            foreach (MessagePath path in this.MessagePaths) {
                if (!paths.ContainsValue(path)) {
                    CompoundMap newCompoundMap = newMap as CompoundMap;
                    if (newCompoundMap != null) {
                        // For a compound replacement, the message path's MapPath is compared after
                        // dropping its last segment. For example, with oldMapPath "C1", a MapPath
                        // of "C1\Out" matches and becomes newCompoundMap.Path + "\" +
                        // OutgoingMap.Name, and ReturnMapPath is built the same way.
                        string pathToCheck = path.MapPath;
                        int idx = pathToCheck.LastIndexOf('\\');
                        if (idx != -1) {
                            pathToCheck = pathToCheck.Substring(0, idx);
                            if (pathToCheck == oldMapPath) {
                                MessagePath newPath = new MessagePath(this);
                                newPath.CopySettings(path);
                                newPath.ResolveReferences(config);
                                newPath.Map = newCompoundMap.OutgoingMap;
                                newPath.MapPath = newCompoundMap.Path + "\\" + newCompoundMap.OutgoingMap.Name;
                                newPath.ReturnMap = newCompoundMap.ReturnMap;
                                newPath.ReturnMapPath = newCompoundMap.Path + "\\" + newCompoundMap.ReturnMap.Name;
                                // A value of -1 is passed on the outgoing side. Only the
                                // return-map branch below reads a MaxRows limit.
                                int maximumRows = -1;
                                // Any exception other than SchemaValidationException is ignored,
                                // and the path is still added to paths below with whatever schema
                                // state it reached.
                                try {
                                    newPath.CreateOutputSchema(maximumRows, config as UIConfig, validateMaxRows);
                                } catch (Exception e) {
                                    // only schema validation failures stop the evaluation of the other message paths
                                    if (e is SchemaValidationException) {
                                        throw e;
                                    }
                                }
                                paths.Add(newPath.Path, newPath);
                            }
                        }
                    } else {
                        // A plain map replaces the forward map when MapPath matches exactly.
                        // Otherwise it replaces the return map when ReturnMapPath matches.
                        if (path.MapPath == oldMapPath) {
                            MessagePath newPath = new MessagePath(this);
                            newPath.CopySettings(path);
                            newPath.ResolveReferences(config);
                            newPath.Map = newMap;
                            newPath.MapPath = newMap.Path;
                            int maximumRows = -1;
                            try {
                                newPath.CreateOutputSchema(maximumRows, config as UIConfig, validateMaxRows);
                            } catch (Exception e) {
                                // only schema validation failures stop the evaluation of the other message paths
                                if (e is SchemaValidationException) {
                                    throw e;
                                }
                            }
                            paths.Add(newPath.Path, newPath);
                        } else if (path.ReturnMapPath == oldMapPath) {
                            MessagePath newPath = new MessagePath(this);
                            newPath.CopySettings(path);
                            newPath.ResolveReferences(config);
                            newPath.ReturnMap = newMap;
                            newPath.ReturnMapPath = newMap.Path;
                            int maximumRows = -1;
                            // For SQLSelect paths, the row limit comes from the return schema:
                            // MaxRows of a DBSchema, or of a JSONSchema when the destination
                            // endpoint is a NoSQL database. In every other case it stays -1.
                            if (newPath.Type == MessagePathType.SQLSelect) {
                                if (newPath.ReturnFromDestSchema is DBSchema) {
                                    maximumRows = (newPath.ReturnFromDestSchema as DBSchema).MaxRows;
                                } else if (newPath.DestEndpoint != null && newPath.DestEndpoint.IsNoSQLDB && newPath.ReturnFromDestSchema is JSONSchema) {
                                    maximumRows = (newPath.ReturnFromDestSchema as JSONSchema).MaxRows;
                                }
                            }
        
                            try {
                                newPath.CreateOutputSchema(maximumRows, config as UIConfig, validateMaxRows);
                            } catch (Exception e) {
                                // only schema validation failures stop the evaluation of the other message paths
                                if (e is SchemaValidationException) {
                                    throw e;
                                }
                            }
                            paths.Add(newPath.Path, newPath);
                        }
                    }
                }
            }
        }

        public bool AdapterInUse(Adapters.Adapter adapter, List<NeedsEditInfo> usedByList) {
            // A null adapter counts as unused. Otherwise every endpoint is checked without
            // stopping early, so usedByList collects all uses. EndpointInUse excludes only the
            // endpoint's own failover list, so endpoints of the same adapter that fail over to
            // each other still count as in use.
            if (adapter == null) {
                return false;
            }

            bool wasInUse = false;
            foreach (Adapters.Endpoint endpoint in adapter.Endpoints) {
                if (EndpointInUse(endpoint.Path, usedByList)) {
                    wasInUse = true;
                }
            }
            return wasInUse;
        }

        public bool MapInUse(string mapPath, List<NeedsEditInfo> usedByList) {
            // Which map field is checked depends on the path type. FunctionCall compares MapPath
            // without its last segment, so "C1\Out" matches "C1", while a path with no backslash
            // is compared whole. SQLInsert, SQLUpdate and UniDirectional check only MapPath.
            // BiDirectional checks either field and adds one entry per path. SQLSelect checks only
            // ReturnMapPath. Any other type is never reported.
            bool wasInUse = false;
            foreach (MessagePath path in this.MessagePaths) {
                switch(path.Type) {
                    case MessagePathType.FunctionCall:
                        string mapPathToUse;
                        int idx = path.MapPath.LastIndexOf('\\');
                        if (idx != -1) {
                            mapPathToUse = path.MapPath.Substring(0, idx);
                        } else {
                            mapPathToUse = path.MapPath;
                        }
                        if (mapPathToUse == mapPath) {
                            string reason = "The map '" + mapPath + "' is used in this message path.";
                            NeedsEditInfo needsEditInfo = new NeedsEditInfo(path, reason);
                            usedByList.Add(needsEditInfo);
                            wasInUse = true;
                        }
                        break;
                    case MessagePathType.SQLInsert:
                    case MessagePathType.SQLUpdate:
                    case MessagePathType.UniDirectional:
                        if (path.MapPath == mapPath) {
                            string reason = "The map '" + mapPath + "' is used in this message path.";
                            NeedsEditInfo needsEditInfo = new NeedsEditInfo(path, reason);
                            usedByList.Add(needsEditInfo);
                            wasInUse = true;
                        }
                        break;
                    case MessagePathType.BiDirectional:
                        if (path.MapPath == mapPath) {
                            string reason = "The map '" + mapPath + "' is used in this message path.";
                            NeedsEditInfo needsEditInfo = new NeedsEditInfo(path, reason);
                            usedByList.Add(needsEditInfo);
                            wasInUse = true;
                        } else if (path.ReturnMapPath == mapPath) {
                            string reason = "The map '" + mapPath + "' is used in this message path.";
                            NeedsEditInfo needsEditInfo = new NeedsEditInfo(path, reason);
                            usedByList.Add(needsEditInfo);
                            wasInUse = true;
                        }
                        break;
                    case MessagePathType.SQLSelect:
                        if (path.ReturnMapPath == mapPath) {
                            string reason = "The map '" + mapPath + "' is used in this message path.";
                            NeedsEditInfo needsEditInfo = new NeedsEditInfo(path, reason);
                            usedByList.Add(needsEditInfo);
                            wasInUse = true;
                        }
                        break;
                }
            }
            return wasInUse;
        }

        public bool EndpointInUse(string endpointPath, List<NeedsEditInfo> usedByList) {
            // A message path that uses the endpoint as both destination and return gets one entry.
            // Failover lists are then scanned on every endpoint except the one whose path is being
            // checked. Each matching failover entry adds its own NeedsEditInfo.
            bool wasInUse = false;
            foreach (MessagePath path in this.MessagePaths) {
                if (path.DestEndpointPath == endpointPath || path.ReturnEndpointPath == endpointPath) {
                    string reason = "The endpoint '" + endpointPath + "' is used in this message path.";
                    NeedsEditInfo needsEditInfo = new NeedsEditInfo(path, reason);
                    usedByList.Add(needsEditInfo);
                    wasInUse = true;
                }
            }
            foreach (Adapters.Adapter adapter in this.Adapters) {
                foreach (Adapters.Endpoint endpoint in adapter.Endpoints) {
                    if (endpoint.Path != endpointPath && endpoint.FailoverSettings != null) {
                        foreach (string failoverPath in endpoint.FailoverSettings.EndpointList) {
                            if (failoverPath == endpointPath) {
                                string reason = "The endpoint '" + endpointPath + "' is used as a failover in this endpoint.";
                                NeedsEditInfo needsEditInfo = new NeedsEditInfo(endpoint, reason);
                                usedByList.Add(needsEditInfo);
                                wasInUse = true;
                            }
                        }
                    }
                }
            }
            return wasInUse;
        }

        public bool UISchemaInUse(string uiSchemaPath, List<NeedsEditInfo> usedByList) {
            // Maps are asked directly, while each UI schema appends its own entries to usedByList.
            // Only the UISchemas collection is searched, not tables and views or prototypes.
            bool wasInUse = false;
            foreach (Map map in this.Maps) {
                if (map.IsSchemaUsedInMap(uiSchemaPath) == true) {
                    string reason = "The schema '" + uiSchemaPath + "' is used in this map.";
                    NeedsEditInfo needsEditInfo = new NeedsEditInfo(map, reason);
                    usedByList.Add(needsEditInfo);
                    wasInUse = true;
                }
            }
            foreach (UISchemas.UISchema schema in this.UISchemas) {
                if (schema.UISchemaInUse(uiSchemaPath, usedByList) == true) {
                    wasInUse = true;
                }
            }
            return wasInUse;
        }

        public bool UIPrototypeInUse(string uiSchemaPath, List<NeedsEditInfo> usedByList) {
            // Only compound maps can use a prototype, and only through the outgoing map's
            // destination schema path, which must match exactly.
            bool wasInUse = false;
            foreach (Map map in this.Maps) {
                CompoundMap cMap = map as CompoundMap;
                if (cMap != null && cMap.OutgoingMap.DestSchemaPath == uiSchemaPath) {
                    string reason = "The prototype '" + uiSchemaPath + "' is used in this map.";
                    NeedsEditInfo needsEditInfo = new NeedsEditInfo(map, reason);
                    usedByList.Add(needsEditInfo);
                    wasInUse = true;
                }
            }
            return wasInUse;
        }

        public bool SMTPProfileInUse(string profileName, List<string> usedByList) {
            // Trigger log settings are checked with a label of the form "<trigger path> tx log".
            // Endpoints run their own check and add their own labels. Every match is collected,
            // and the result is true if any of them used the profile.
            bool wasInUse = false;
            //loop thru adapters
            foreach (Adapters.Adapter adapter in this.Adapters) {
                //loop thru triggers
                foreach (Trigger trigger in adapter.Triggers) {
                    if (trigger.LogSettings != null) {
                        if (trigger.LogSettings.SMTPProfileInUse(profileName, usedByList, string.Format("{0} tx log", trigger.Path)) == true) {
                            wasInUse = true;
                        }
                    }
                }

                //loop thru endpoints
                foreach (Adapters.Endpoint endpoint in adapter.Endpoints) {
                    if (endpoint.SMTPProfileInUse(profileName, usedByList) == true) {
                        wasInUse = true;
                    }
                }
            }

            return wasInUse;
        }

        public bool FTPProfileInUse(string profileName, List<string> usedByList) {
            // Unlike the SMTP check, endpoints are checked here through their LogSettings, using
            // the same "<path> tx log" label, and only when LogSettings is not null.
            bool wasInUse = false;
            //loop thru adapters
            foreach (Adapters.Adapter adapter in this.Adapters) {
                //loop thru triggers
                foreach (Trigger trigger in adapter.Triggers) {
                    if (trigger.LogSettings != null) {
                        if (trigger.LogSettings.FTPProfileInUse(profileName, usedByList, string.Format("{0} tx log", trigger.Path)) == true) {
                            wasInUse = true;
                        }
                    }
                }

                //loop thru endpoints
                foreach (Adapters.Endpoint endpoint in adapter.Endpoints) {
                    if (endpoint.LogSettings != null) {
                        if (endpoint.LogSettings.FTPProfileInUse(profileName, usedByList, string.Format("{0} tx log", endpoint.Path)) == true) {
                            wasInUse = true;
                        }
                    }
                }
            }

            return wasInUse;
        }

        /// <summary>
        /// The switch matches the routing used by the XML constructor, so a schema is looked up in
        /// the collection it was placed in.
        /// </summary>
        public UISchemas.UISchema ResolveUISchemaUsingType(string path, UISchemas.SchemaType type) {
            switch(type) {
                case SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Database:
                    return ResolveUITablesAndViews(path);
                case SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Prototype:
                    return ResolveUIPrototype(path);
                default:
                    return ResolveUISchema(path);
            }
        }

        public UISchemas.UISchema ResolveUISchema(string path) {
            // The text before the first backslash is the schema name used for the lookup, and the
            // full path goes to the schema's ResolvePath. For example, "Orders\Row\Id" looks up
            // "Orders", and a path with no backslash is the name itself. A null path throws at
            // IndexOf, and an unknown name returns null.
            int idx = path.IndexOf('\\');
            string schemaName;
            if (idx < 0) {
                schemaName = path;
            } else {
                schemaName = path.Substring(0, idx);
            }
            UISchemas.UISchema schema;
            if (UISchemas.TryGetValue(schemaName, out schema)) {
                return schema.ResolvePath(path, true);
            }
            return null;
        }

        public UISchemas.UISchema ResolveUITablesAndViews(string path) {
            int idx = path.IndexOf('\\');
            string schemaName;
            if (idx < 0) {
                schemaName = path;
            } else {
                schemaName = path.Substring(0, idx);
            }
            UISchemas.UISchema schema;
            if (UITablesAndViews.TryGetValue(schemaName, out schema)) {
                return schema.ResolvePath(path, true);
            }
            return null;
        }

        public UISchemas.UISchema ResolveUIPrototype(string path) {
            int idx = path.IndexOf('\\');
            string schemaName;
            if (idx < 0) {
                schemaName = path;
            } else {
                schemaName = path.Substring(0, idx);
            }
            UISchemas.UISchema schema;
            if (UIPrototypes.TryGetValue(schemaName, out schema)) {
                return schema.ResolvePath(path, true);
            }
            return null;
        }

        /// <summary>
        /// With makeList false, the search stops at the first use and returns true. With makeList
        /// true, every source is searched and every user is collected. The sources are searched in
        /// this order: the status tag, maps, message-path where maps, automation triggers, and
        /// automation endpoints. Tags are matched by comparing their Path strings.
        /// </summary>
        public bool FindTagUses(TagInst tag, List<ConfigObject> objectList, bool makeList, bool checkChange, Config config) {
            bool ret = ((this.StatusTag != null) && this.StatusTag.Path == tag.Path);
            if (ret) {
                objectList.Add(this);
                if (!makeList) {
                    return ret;
                }
            }
            // When makeList is false, a sub-search returns true only on a hit, because each one
            // exits immediately when it finds one. So reaching the next step means nothing has
            // been found yet.
            ret |= this.searchMaps(tag, objectList, makeList, checkChange, config);
            if (ret) {
                if (!makeList) {
                    return ret;
                }
            }
            ret |= this.searchMessagePaths(tag, objectList, makeList, checkChange, config);
            if (ret) {
                if (!makeList) {
                    return ret;
                }
            }
            ret |= this.searchTriggers(tag, objectList, makeList, checkChange, config);
            if (ret) {
                if (!makeList) {
                    return ret;
                }
            }
            ret |= this.searchEndpoints(tag, objectList, makeList, checkChange, config);
            return ret;
        }

        /// <summary>
        /// Compound maps are searched in their outgoing and return parts. Any part that ends up in
        /// the list is then replaced by the compound map itself, which is added at most once. ret
        /// accumulates across maps, so once makeList is true, later maps are still searched after a
        /// hit.
        /// </summary>
        public bool searchMaps(TagInst tag, List<ConfigObject> mapList, bool makeList, bool checkChange, Config config) {
            bool ret = false;
            foreach (Map cmpdmap in this.Maps) {
                CompoundMap cmpmap = cmpdmap as CompoundMap;
                if (cmpmap != null) {
                    ret |= this.searchMapEntries(tag, cmpmap.OutgoingMap, mapList, makeList, checkChange, config, false);
                    if (ret) {
                        if (!makeList) {
                            return true;
                        }
                    }
                    ret |= this.searchMapEntries(tag, cmpmap.ReturnMap, mapList, makeList, checkChange, config, false);
                    if (ret) {
                        if (!makeList) {
                            return true;
                        }
                    }
                    if (mapList.Contains(cmpmap.ReturnMap)) {
                        mapList.Remove(cmpmap.ReturnMap);
                        if (!mapList.Contains(cmpmap)) {
                            mapList.Add(cmpmap);
                        }
                    }
                    if (mapList.Contains(cmpmap.OutgoingMap)) {
                        mapList.Remove(cmpmap.OutgoingMap);
                        if (!mapList.Contains(cmpmap)) {
                            mapList.Add(cmpmap);
                        }
                    }
                } else {
                    ret |= this.searchMapEntries(tag, cmpdmap, mapList, makeList, checkChange, config, false);
                    if (ret) {
                        if (!makeList) {
                            return true;
                        }
                    }
                }
            }
            // When makeList is false, every hit has already returned true, so this line yields
            // false. When makeList is true, it yields ret.
            return makeList & ret;
        }

        public bool searchMessagePaths(TagInst tag, List<ConfigObject> pathList, bool makeList, bool checkChange, Config config) {
            bool ret = false;
            foreach (MessagePath path in this.MessagePaths) {
                // Only the where map of a message path is searched. If it is recorded, it is
                // swapped for the message path itself.
                if (path.WhereMap != null) {
                    ret |= this.searchMapEntries(tag, path.WhereMap, pathList, makeList, checkChange, config, false);
                    if (ret) {
                        if (!makeList) {
                            return ret;
                        }
                    }
                    if (pathList.Contains(path.WhereMap)) {
                        pathList.Remove(path.WhereMap);
                        pathList.Add(path);
                    }
                }
            }
            return makeList & ret;
        }

        public bool searchTriggers(TagInst tag, List<ConfigObject> triggerList, bool makeList, bool checkChange, Config config) {
            bool ret = false;
            // Only the adapter keyed "Automation" is searched, and foreach casts each of its
            // triggers to PLCTrigger, so a trigger of any other type would throw
            // InvalidCastException. A tag matches when devInst.Path + "\" + the returned remainder
            // equals tag.Path.
            Adapters.Adapter PLCAdapter = this.Adapters["Automation"];
            foreach (PLCTrigger trigger in PLCAdapter.Triggers) {
                DevInst devInst;
                // A match in the schema entries adds the trigger without any type check.
                foreach (SchemaEntry entry in trigger.Schema.Entries) {
                    string path = config.GetDevInstFromTagPathIgnoreError(entry.Name, out devInst);
                    if ((devInst != null) && (tag.Path == (devInst.Path + "\\" + path))) {
        				if (!makeList) {
        					return true;
        				}
                        if (!triggerList.Contains(trigger)) {
                            triggerList.Add(trigger);
                        }
        				ret = true;
                    }
                }

                if (!string.IsNullOrEmpty(trigger.Variable)) {
                    string path = config.GetDevInstFromTagPathIgnoreError(trigger.Variable, out devInst);
                    if ((devInst != null) && (tag.Path == (devInst.Path + "\\" + path))) {
        				if (!makeList) {
        				    return true;
        				}
                        if (!triggerList.Contains(trigger)) {
                            try {
                                // When checkChange is true, the trigger is added only if
                                // validateTriggerTag throws a ConfigException, meaning it no
                                // longer accepts the tag. When checkChange is false, a
                                // ValidationException is thrown on purpose so the catch adds the
                                // trigger. This relies on ValidationException being a
                                // ConfigException; otherwise it would escape this method.
                                if (checkChange == true) {
                                    trigger.validateTriggerTag(tag);
                                } else {
                                    throw new ValidationException();
                                }
                            } catch (ConfigException) {
                                triggerList.Add(trigger);
                            }
                        }
                        ret = true;
                    }
                }

                if (!string.IsNullOrEmpty(trigger.Reference)) {
                    string path = config.GetDevInstFromTagPathIgnoreError(trigger.Reference, out devInst);
                    if ((devInst != null) && (tag.Path == (devInst.Path + "\\" + path))) {
        				if (!makeList) {
        				    return true;
        				}
                        if (!triggerList.Contains(trigger)) {
                            try {
                                if (checkChange == true) {
                                    trigger.validateTriggerTag(tag);
                                } else {
                                    throw new ValidationException();
                                }
                            } catch (ConfigException) {
                                triggerList.Add(trigger);
                            }
                        }
                        ret = true;
                    }
                }

                foreach (CMessagePathLink link in trigger.MessagePathLinks) {
                    if (!string.IsNullOrEmpty(link.StatusTagName)) {
                        string path =
                            config.GetDevInstFromTagPathIgnoreError(link.StatusTagName, out devInst);
                        if ((devInst != null) && (tag.Path == (devInst.Path + "\\" + path))) {
        				    if (!makeList) {
        				        return true;
        				    }
                            if (!triggerList.Contains(trigger)) {
                                // A status tag on a message-path link is kept out of the list only
                                // when change checking is on and the tag is still INT32.
                                if (checkChange == true && tag.Type.BaseType == Config.BaseType.INT32) {
                                    // do nothing - tag already matches type
                                } else {
                                    triggerList.Add(trigger);
                                }
                            }
                            ret = true;
                        }
                    }
                }
            }
            return makeList & ret;
        }

        public bool searchEndpoints(TagInst tag, List<ConfigObject> endpointList, bool makeList, bool checkChange, Config config) {
            bool ret = false;
            // Only the automation adapter's endpoints are searched, and only those that report
            // tags in use. This method returns ret rather than makeList & ret: a break with
            // makeList false still returns true.
            Adapters.Adapter PLCAdapter = this.Adapters["Automation"];
            foreach (Adapters.Endpoint endpoint in PLCAdapter.Endpoints) {
                if (endpoint.tagsInUse() == true && endpoint.compareTagPaths(tag.Path, config)) {
                    ret = true;
                    if (!makeList) {
                        break;
                    } else {
                        endpointList.Add(endpoint);
                    }
                }
            }
            return ret;
        }

        public bool searchMapEntries(TagInst tag, Map map, List<ConfigObject> mapList, bool makeList, bool checkChange, Config config, bool outputOnly) {
            // Returns at the first matching entry, so each map is recorded at most once per call.
            // A match stops the search even when examineMapItem decides not to add the map. When
            // outputOnly is true, the source side is skipped and only destination names are
            // checked.
            foreach (MapEntry eIO in map.Entries) {
                if (outputOnly == false) {
                    if (!String.IsNullOrEmpty(eIO.SrcName)) {
                        if (examineMapItem(config, map, tag, eIO.SrcName, eIO.SrcType, mapList, makeList, checkChange, true)) {
                            return true;
                        }
                    }
                }
                if (examineMapItem(config, map, tag, eIO.DestName, eIO.DestType, mapList, makeList, checkChange, false)) {
                    return true;
                }
            }
            return false;
        }

        private bool examineMapItem(Config config, Map map, TagInst tag, string dataName, DataType currentData, List<ConfigObject> mapList, bool makeList, bool checkChange, bool isInput) {
            // The schema type of the side being checked decides whether the name refers to a tag.
            // Only Automation and Binary schemas are examined.
            UISchemas.SchemaType schemaType = isInput ? map.SrcSchemaType : map.DestSchemaType;
            string tentativeSchemaName = isInput ? map.SrcSchemaName : map.DestSchemaName;
            if (schemaType == SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Automation || schemaType == SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Binary) {
                DevInst devInst = null;
                // A name with no backslash is not resolved, so devInst stays null and that name
                // never matches.
                if (dataName.Contains("\\")) {
                    dataName = config.GetDevInstFromTagPathIgnoreError(dataName, out devInst);
                }
                if (devInst != null && (devInst.Path + "\\" + dataName) == tag.Path) {
                    if (!makeList) {
                        return true;
                    } else {
                        string errorMessage;
                        // When checkChange is true, the map is listed only if the tag's type no
                        // longer converts validly to the entry's data type. When checkChange is
                        // false, every matching map is listed.
                        ConversionType conversionType = Util.CanConvert(tag.Type, currentData, out errorMessage);
                        if (checkChange == false || conversionType != ConversionType.Valid) {
                            mapList.Add(map);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every map that writes the tag on its destination side. Unlike searchMaps,
        /// compound maps are not collapsed, so the outgoing or return part itself is added.
        /// </summary>
        public bool searchMapsForTagUsedAsOutput(TagInst tag, List<ConfigObject> mapList, Config config) {
            bool ret = false;
            foreach (Map mapObj in this.Maps) {
                CompoundMap cmpdmap = mapObj as CompoundMap;
                if (cmpdmap != null) {
                    ret |= this.searchMapEntries(tag, cmpdmap.OutgoingMap, mapList, true, false, config, true);
                    ret |= this.searchMapEntries(tag, cmpdmap.ReturnMap, mapList, true, false, config, true);
                } else {
                    ret |= this.searchMapEntries(tag, mapObj, mapList, true, false, config, true);
                }
            }
            return ret;
        }

        /// <summary>
        /// All adapters are searched here, not only the automation adapter that searchEndpoints
        /// uses.
        /// </summary>
        public bool searchEndpointsForTagUsedAsOutput(TagInst tag, List<ConfigObject> endpointList, Config config) {
            bool ret = false;
            foreach (Adapters.Adapter adapter in this.Adapters) {
                foreach (Adapters.Endpoint endpoint in adapter.Endpoints) {
                    if (endpoint.tagsInUse() == true && endpoint.checkForTagUsedAsOutput(tag.Path, config)) {
                        ret = true;
                        endpointList.Add(endpoint);
                    }
                }
            }
            return ret;
        }

        public bool searchTriggersForTagUsedAsOutput(TagInst tag, List<ConfigObject> triggerList, Config config) {
            bool ret = false;
            foreach (Adapters.Adapter adapter in this.Adapters) {
                foreach (Trigger trigger in adapter.Triggers) {
                    // Triggers are given the tag's ShortPath, not its full Path.
                    if (trigger.checkForTagUsedAsOutput(tag.ShortPath, config)) {
                        ret = true;
                        triggerList.Add(trigger);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Rewrites every quoted value that begins with a backslash and the old name, for example
        /// "\P1\A" to "\P2\A". The match is a plain text prefix, so a value beginning with the old
        /// name followed by more characters is rewritten too. _ProjectName itself has no backslash
        /// after its quote and is left unchanged.
        /// </summary>
        public static string ChangeProjectNameInPaths(string projectText, string oldProjName, string newProjName) {
            string newText = projectText.Replace("\"\\" + oldProjName, "\"\\" + newProjName);
            return newText;
        }

        public static string ChangeProjectNameInPaths(string projectText, string newProjName) {
            // Nothing is changed when the text has no _ProjectName or the name is already
            // newProjName.
            string oldProjName = GetProjectNameFromText(projectText);
            if (!string.IsNullOrEmpty(oldProjName) && oldProjName != newProjName) {
                projectText = projectText.Replace("\"\\" + oldProjName, "\"\\" + newProjName);
            }
            return projectText;
        }

        public static string ChangeProjectNameInPaths(string projectText, out string newProjName, Config config) {
            string oldProjName = GetProjectNameFromText(projectText);
            newProjName = "";
            if (!string.IsNullOrEmpty(oldProjName)) {
                // The new name is derived from the old one through GetUniqueName, which checks
                // candidates against the Config's project names. When the text has no project
                // name, newProjName is "" and the text is returned unchanged.
                newProjName = EvriRoUtils.StringUtility.GetUniqueName(oldProjName, new EvriRoUtils.StringUtility.CheckForNameUsed(config.CheckForProjectNameUsed));
                projectText = projectText.Replace("\"\\" + oldProjName, "\"\\" + newProjName);
            }
            return projectText;
        }

        public static string GetProjectNameFromText(string projectText) {
            // Takes the text between the first _ProjectName=" and the next quote, so <Project
            // _ProjectName="P1"> gives "P1". With no closing quote, IndexOf returns -1, the length
            // becomes negative and Substring throws ArgumentOutOfRangeException.
            string sseachStr = "_ProjectName=\"";
            int idx = projectText.IndexOf(sseachStr);
            string projName = "";
            if (idx >= 0) {
                idx += sseachStr.Length;
                projName = projectText.Substring(idx, projectText.IndexOf('\"', idx) - idx);
            }
            return projName;
        }

        public void ReplaceStatusTag(string newStatusTagPath) {
            // The field is set directly, so no property change is raised. StatusTag keeps its old
            // object until ResolveReferences runs again.
            statusTagPath = newStatusTagPath;
        }

        public void accept(SELLELIN.valreNo.EditModel.Visitors.Visitor visitor)
		{
			// preVisit and postVisit bracket the children, which are visited in the order
			// adapters, maps, schemas, the three UI schema groups, then message paths.
			visitor.preVisit(this);
			foreach(SELLELIN.valreNo.EditModel.Adapters.Adapter adapter in adapters){
				adapter.accept(visitor);
			}
			foreach(SELLELIN.valreNo.EditModel.Map map in maps){
				map.accept(visitor);
			}
			foreach(Schema schema in schemas){
				schema.accept(visitor);
			}
			foreach(UISchemas.UISchema uiSchema in uiSchemas){
				uiSchema.accept(visitor);
			}
			foreach(UISchemas.UISchema uiSchema in uiTablesAndViews){
				uiSchema.accept(visitor);
			}
			foreach(UISchemas.UISchema uiSchema in uiPrototypes){
				uiSchema.accept(visitor);
			}
			foreach(MessagePath path in messagePaths){
				path.accept(visitor);
			}
			visitor.postVisit(this);
		}
	}
}
