using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Editable node in a schema tree. Each node owns its children twice: m_children holds every
    /// child keyed by name, and m_filteredChildren holds the subset currently shown. Every add,
    /// insert and remove must update both lists and the separator sets.
    /// </summary>
    public abstract class UISchema : ConfigObject, IVisitable
    {
        /// <summary>
        /// Creates a runtime Schema-derived object.
        /// </summary>
        protected abstract Schema GenerateRuntimeSchema();

        /// <summary>
        /// Creates a default type of child Schema object.
        /// </summary>
        protected abstract UISchema GenerateChild();

        /// <summary>
        /// Creates a copy of another type of child Schema object.
        /// </summary>
        protected abstract UISchema GenerateChild(UISchema other);

        /// <summary>
        /// Supplies a runtime version of the schema, used for validating incoming messages to the system.
        /// </summary>
        protected Schema m_schema;

        /// <summary>
        /// The actual internal collection of child schema entries.
        /// </summary>
        private ObsConfigObjCollection<UISchema> m_children;

        /// <summary>
        /// A separate collection of the child entries that is exported for external use.
        /// </summary>
        private SortableObservableCollection<UISchema> m_filteredChildren;

        /// <summary>
        /// The parent schema of this entry.
        /// </summary>
        private UISchema m_parent;

        /// <summary>
        /// A string containing a path separator if this one shouldn't have one at the end, null otherwise.
        /// </summary>
        private string m_pathSeparator;

        /// <summary>
        /// A string containing the closing separator if this one has one, null otherwise.
        /// </summary>
        private string m_closeSeparator;

        /// <summary>
        /// A collection of distinct path separators used in the child schema entries.
        /// </summary>
        protected HashSet<string> m_childPathSeparators;

        /// <summary>
        /// A collection of distinct close separators used in the child schema entries.
        /// </summary>
        protected HashSet<string> m_childCloseSeparators;

        /// <summary>
        /// Default comparer for children that do not have one specified.
        /// </summary>
        private IComparer<UISchema> m_defComparer;

        /// <summary>
        /// Filtered indicator for search purposes.
        /// </summary>
        private bool m_isFiltered;

        /// <summary>
        /// The adapter hosting this schema.
        /// </summary>
        private ISchemaProvider m_hostAdapter;

        /// <summary>
        /// The path of the adapter hosting this schema.
        /// </summary>
        protected string m_hostPath;

        /// <summary>
        /// The filter tests currently applied.
        /// </summary>
        private FilterTest[] m_filters;

        /// <summary>
        /// Whether this entry itself matched the current filter.
        /// </summary>
        private bool m_filteredMatch;

        /// <summary>
        /// Public fields that Import and Export never read or write, so they are not saved with the
        /// schema.
        /// </summary>
        public string SchemaName;

        public string ObjectName;

        /// <summary>
        /// Data entry schema type.
        /// </summary>
        public SchemaType SchemaType { get; protected set; }

        /// <summary>
        /// With cascade set, the whole subtree gets the same project. Without it, only this node
        /// changes.
        /// </summary>
        public void SetProject(Project proj, bool cascade)
        {
            this.Project = proj;
            if (cascade && this.Children != null)
            {
                this.Children.ForEach((child) => child.SetProject(proj, cascade));
            }
        }

        private Project project;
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
        /// Rooted path that starts with a backslash. For example, project "P" and schema path "A.B"
        /// give "\P\A.B". With no project the result is "\A.B".
        /// </summary>
        public string Path
        {
            get
            {
                if (project == null)
                {
                    return @"\" + SchemaPath;
                }
                else
                {
                    return @"\" + project.Name + @"\" + SchemaPath;
                }
            }
        }

        /// <summary>
        /// For an active project, the leading "\project\" part is removed, so "\P\A.B" is shown as
        /// "A.B". An inactive project keeps the full path. With no project, only the bare name is
        /// returned.
        /// </summary>
        public string DisplayPath
        {
            get
            {
                if (project != null)
                {
                    // if loaded from file
                    if (project.IsActive)
                    {
                        string path = Path;
                        int index = path.IndexOf('\\', 1);
                        if (index != -1)
                        {
                            return path.Substring(index + 1);
                        }
                        else
                        {
                            return path;
                        }
                    }
                    else
                    {
                        return Path;
                    }
                }
                else
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Path of this node plus its own close separator. For example, "Arr" with close "]" under
        /// parent path "Root" and separator "[" gives "Root[Arr]".
        /// </summary>
        public string SchemaPath
        {
            get
            {
                if (this.CloseSeparator != null)
                {
                    return this.GetPath() + this.CloseSeparator;
                }
                else
                {
                    return this.GetPath();
                }
            }
        }

        /// <summary>
        /// SchemaPath with the close separator cut off again. Children build their paths from this
        /// value, so a parent's closer never appears in the middle of a child path.
        /// </summary>
        public string OpenEndedSchemaPath
        {
            get
            {
                if (this.CloseSeparator != null)
                {
                    return this.SchemaPath.Substring(0, this.SchemaPath.Length - this.CloseSeparator.Length);
                }
                else
                {
                    return this.SchemaPath;
                }
            }
        }

        /// <summary>
        /// Built recursively from the root. A null parent separator counts as "" through the
        /// PathSeparator getter, so the parent path and the name are joined directly.
        /// </summary>
        private string GetPath()
        {
            if (this.Parent != null)
            {
                return this.Parent.OpenEndedSchemaPath + this.Parent.PathSeparator + this.Name;
            }
            else
            {
                return this.Name;
            }
        }

        #region Constructors

        /// <summary>
        /// Default schema constructor.
        /// </summary>
        public UISchema()
        {
            // The parameterless and copy constructors do not set the project. It is set later by
            // ResolveReferences or SetProject.
            Init();
        }

        /// <summary>
        /// Constructs a schema with the given name.
        /// </summary>
        /// <param name="name"> The schema name / key. </param>
        public UISchema(Project project, string name)
            : base(name)
        {
            this.project = project;
            Init();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other"> The schema to copy. </param>
        public UISchema(UISchema other)
        {
            // Init must run before CopySettings, because AddChild inside CopySettings reads
            // m_defComparer. Children copied here are appended unsorted, in the source order.
            Init();
            CopySettings(other);
        }

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="factory"> The factory to use to create object instances. </param>
        /// <param name="elem"> The source XML element to use to create the schema. </param>
        public UISchema(IConfigObjectFactory factory, XmlElement elem)
        {
            Init();
            Import(factory, elem);
        }
        #endregion

        /// <summary>
        /// Common object initializations. Created so that a new constructor need not be defined to avoid code duplication.
        /// </summary>
        private void Init()
        {
            // Every instance starts with the shared NumNameComparer. AddChild(child) then keeps
            // children in that order until SetDefaultSort replaces the comparer.
            m_defComparer = m_staticDefComparer;
            SchemaType = SchemaType.Generic;
        }

        #region IConfigObject methods
        /// <summary>
        /// Importer for this Schema.
        /// </summary>
        /// <param name="factory"> The factory to use to create object instances. </param>
        /// <param name="elem"> The source Schema element to use to create the schema. </param>
        public virtual void Import(IConfigObjectFactory factory, XmlElement elem)
        {
            Name = elem.GetAttribute("Name");
            if (elem.HasAttribute("Host"))
            {
                m_hostPath = elem.GetAttribute("Host");
            }

            XmlElement dataElem = (XmlElement)elem.SelectSingleNode("SchemaEntry");
            if (dataElem != null)
            {
                Data = factory.CreateSchemaEntry(dataElem);
            }

            // Children are added unsorted so the order in the file is kept. A duplicate child name
            // in the file throws InvalidOperationException.
            foreach (XmlElement e in elem.SelectNodes("UISchema"))
            {
                UISchema child = factory.CreateUISchema(e);
                AddChild(child, false);
            }
            // Separators are read after the children have been added. Changing them here fires
            // PropertyChanged on this node, not on the children.
            if (elem.HasAttribute("PathSeparator"))
            {
                PathSeparator = elem.GetAttribute("PathSeparator");
            }

            // A missing CloseSeparator attribute sets the value to null. Null means "no closer",
            // which is different from an empty string.
            CloseSeparator = elem.HasAttribute("CloseSeparator") ? elem.GetAttribute("CloseSeparator") : null;
        }

        /// <summary>
        /// Exporter for this UISchema.
        /// </summary>
        /// <param name="doc"> The XmlDocument to export this schema into. </param>
        /// <returns> The XML Element representing this schema entry. </returns>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement ret = base.Export("UISchema", doc);

            // An empty host path is not written. On reload, m_hostPath then stays null and no
            // adapter is resolved.
            if (!string.IsNullOrEmpty(m_hostPath))
            {
                ret.SetAttribute("Host", m_hostPath);
            }

            if (Data != null)
            {
                ret.AppendChild(Data.Export(doc));
            }

            if (Children != null)
            {
                foreach (UISchema child in Children)
                {
                    ret.AppendChild(child.Export(doc));
                }
            }

            if (PathSeparator != null)
            {
                ret.SetAttribute("PathSeparator", PathSeparator);
            }
            if (CloseSeparator != null)
            {
                ret.SetAttribute("CloseSeparator", CloseSeparator);
            }

            return ret;
        }

        /// <summary>
        /// Performs reference resolution for all system references of this UISchema.
        /// If this schema has children, call resolveReferences on them too.
        /// </summary>
        /// <param name="config"> The current list of configurations objects being used by the system. </param>
        public virtual void ResolveReferences(Config config, Project project)
        {
            // Project and host references are resolved for the whole subtree. This must run after
            // Import, because Import leaves m_hostAdapter unset.
            this.project = project;
            if (Children != null)
            {
                foreach (UISchema child in Children)
                {
                    child.ResolveReferences(config, project);
                }
            }

            //Resolve host reference
            if (!string.IsNullOrEmpty(m_hostPath))
            {
                // If the resolved adapter does not implement ISchemaProvider, the cast returns
                // null and HostAdapter stays null.
                m_hostAdapter = config.ResolveAdapter(m_hostPath) as ISchemaProvider;
            }
        }

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns> An object that is a copy of this object. </returns>
        public override object Clone()
        {
            // The base clone shares the collection references, so fresh collections are made
            // first. Without this, adding the cloned children would change the original's lists.
            UISchema clone = base.Clone() as UISchema;

            if (m_children != null)
            {
                clone.m_children = new ObsConfigObjCollection<UISchema>();
            }

            if (m_filteredChildren != null)
            {
                clone.m_filteredChildren = new SortableObservableCollection<UISchema>();
            }

            if (m_childPathSeparators != null)
            {
                clone.m_childPathSeparators = new HashSet<string>(m_childPathSeparators);
            }

            if (m_childCloseSeparators != null)
            {
                clone.m_childCloseSeparators = new HashSet<string>(m_childCloseSeparators);
            }

            if (Children != null)
            {
                foreach (UISchema child in Children)
                {
                    UISchema childClone = child.Clone() as UISchema;
                    // Cloned children are appended unsorted, so the order matches the source.
                    // AddChild also sets each clone's parent to the new node.
                    clone.AddChild(childClone, false);
                }
            }

            return clone;
        }
        #endregion

        /// <summary>
        /// Copies the content of another schema into this one.
        /// </summary>
        /// <param name="other"> The UISchema to copy. </param>
        public virtual void CopySettings(UISchema other)
        {
            // Filters and the host adapter are copied by reference and shared with the source.
            m_filters = other.m_filters;
            m_pathSeparator = other.m_pathSeparator;
            m_closeSeparator = other.m_closeSeparator;
            m_filteredMatch = other.m_filteredMatch;
            m_name = other.m_name;
            Data = other.Data;

            if (other.m_children != null)
            {
                m_children = new ObsConfigObjCollection<UISchema>();
            }

            if (other.m_filteredChildren != null)
            {
                m_filteredChildren = new SortableObservableCollection<UISchema>();
            }

            if (other.Children != null)
            {
                foreach (UISchema child in other.Children)
                {
                    // Each child is rebuilt through GenerateChild(other), so a derived class can
                    // choose the concrete child type.
                    UISchema childClone = CreateChild(child);
                    AddChild(childClone, false);
                }
            }

            // The filtered list is rebuilt from this node's own children, matched by name. This
            // only works because the copied children keep their source names.
            if (other.FilteredChildren != null)
            {
                // AddChild has already placed every child in m_filteredChildren, so the list is
                // started afresh before it is rebuilt.
                m_filteredChildren = new SortableObservableCollection<UISchema>();
                foreach (UISchema child in other.FilteredChildren)
                {
                    UISchema clrChild = m_children[child.Name];
                    m_filteredChildren.Add(clrChild);
                }
            }

            m_hostAdapter = other.m_hostAdapter;
            m_hostPath = other.m_hostPath;
        }
        #region Schema Runtime Generation

        /// <summary>
        /// Gets the outermost schema.
        /// </summary>
        /// <returns> The topmost schema. </returns>
        public UISchema GetTop()
        {
            if (Parent == null)
                return this;
            else
                return Parent.GetTop();
        }

        /// <summary>
        /// The function that gets the lowest level of children schemas to be referenced in beginning message maps.
        /// </summary>
        /// <returns> An enumerable of items to be contained in a topmost map. </returns>
        public virtual IEnumerable<UISchema> GetItemsForMap()
        {
            return Children;
        }

        /// <summary>
        /// Initializes the schema to generate.
        /// </summary>
        public virtual void StartBuildingSchema()
        {
            // Any schema that was already being built is discarded. Only one build can run per
            // node at a time.
            m_schema = GenerateRuntimeSchema();
        }

        /// <summary>
        /// Initializes the schema to generate with the given entries.
        /// </summary>
        /// <param name="keys"> The list of entries. </param>
        public void StartBuildingSchema(IEnumerable<UISchema> keys)
        {
            StartBuildingSchema();
            foreach (UISchema entry in keys)
            {
                AddEntryToSchema(entry);
            }
        }

        /// <summary>
        /// Initializes the schema to generate with the given entries.
        /// </summary>
        /// <param name="paths"> The list of paths. </param>
        public void StartBuildingSchema(IEnumerable<string> paths)
        {
            List<UISchema> entries = new List<UISchema>();
            foreach (string path in paths)
            {
                // Paths are resolved relative to this node. Paths that do not resolve are dropped
                // silently instead of throwing.
                UISchema entry = ResolvePath(path, true);
                if (entry != null)
                {
                    entries.Add(entry);
                }
            }
            StartBuildingSchema(entries);
        }

        /// <summary>
        /// Checks to see if a given path is contained in the schema being built.
        /// </summary>
        /// <param name="name"> The schema path. </param>
        /// <returns> True if the entry is in the schema. </returns>
        public bool IsInRuntimeSchema(string name)
        {
            // Only valid between StartBuildingSchema and FinishBuildingSchema. Outside that window
            // m_schema is null.
            return m_schema.Entries.Contains(name);
        }

        /// <summary>
        /// Explicit version of AddEntryToSchema used with generics.
        /// </summary>
        /// <param name="entry"> The schema entry to add. </param>
        /// <param name="dataEntry"> The data entry to add. </param>
        protected void AddDataEntryToSchema(UISchema entry, SchemaEntry dataEntry)
        {
            if (m_schema == null)
                throw new ConfigException("No schema is currently being built!");
            // Only strict descendants pass this check. Passing the node itself throws.
            if (ValidateEntry(entry))
                m_schema.Entries.Add(dataEntry);
            else
                throw new ConfigException("Attempted to add an entry that is not contained within this schema.");
        }

        /// <summary>
        /// Generic version of AddEntryToSchema. Should be overridden in base classes to call AddDataEntryToSchema with the correct generic argument type.
        /// </summary>
        /// <param name="entry"> The entry to add. </param>
        public virtual void AddEntryToSchema(UISchema entry)
        {
            // Data is cloned so the runtime schema never shares entries with the edit tree. An
            // entry with null Data throws here.
            AddDataEntryToSchema(entry, entry.Data.Clone() as SchemaEntry);
        }

        /// <summary>
        /// Adds a given schema entry to the schema being built from a given path.
        /// </summary>
        /// <param name="path"> The path of the entry to add. </param>
        public void AddEntryToSchema(string path)
        {
            UISchema entry = ResolvePath(path, true);
            if (entry != null)
            {
                AddEntryToSchema(entry);
            }
        }

        /// <summary>
        /// Generic version of AddMacroToSchema. Simply adds it to the runtime MacroEntries automatically. Override if another behavior is needed.
        /// </summary>
        /// <param name="macroEntry"> The macro entry to add. </param>
        public virtual void AddMacroToSchema(MacroEntry macroEntry)
        {
            // Macros are deduplicated by name, so adding the same macro twice is a no-op.
            if (!m_schema.MacroEntries.Contains(macroEntry.Name))
            {
                m_schema.MacroEntries.Add(macroEntry);
            }
        }

        /// <summary>
        /// Signal that the schema is done being built.
        /// Returns the complete schema that was being built.
        /// </summary>
        /// <returns> The runtime version of the schema built with the ADD calls. </returns>
        public virtual Schema FinishBuildingSchema()
        {
            // m_schema is cleared so that later Add calls fail with ConfigException instead of
            // changing a schema that has already been returned.
            Schema retval = m_schema;
            m_schema = null;
            return retval;
        }

        /// <summary>
        /// Checks to see an entry was constructed within this schema.
        /// </summary>
        /// <param name="entry"> The schema entry to check. </param>
        /// <returns> True if the entry is valid for this schema. </returns>
        public bool ValidateEntry(UISchema entry)
        {
            // Walks up the ancestors and returns true as soon as this node is found. The root, or
            // an entry from another tree, gives false.
            while (entry.Parent != null)
            {
                if (entry.Parent == this)
                {
                    return true;
                }
                entry = entry.Parent;
            }
            return false;
        }

        #endregion

        #region Filtering
        /// <summary>
        /// Filters the children of the schema via the given tests and stores the filtered version in a separate list.
        /// </summary>
        /// <param name="filters"> An array of tests to determine if the schema child should be shown. </param>
        public void Filter(params FilterTest[] filters)
        {
            // Only the direct children are tested here. Each child's PerformFilter recurses
            // further down, while this node itself is never tested.
            m_isFiltered = true;
            m_filters = filters;

            if (m_children != null)
            {

                if (m_filteredChildren == null)
                {
                    m_filteredChildren = new SortableObservableCollection<UISchema>();
                }
                else
                {
                    m_filteredChildren.Clear();
                }

                foreach (UISchema child in m_children)
                {
                    if (child.PerformFilter(filters))
                    {
                        m_filteredChildren.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Filters all of this schema's children.
        /// </summary>
        protected virtual bool PerformFilter(FilterTest[] filters)
        {
            m_isFiltered = true;
            m_filters = filters;

            FilterResult result = FilterEntry();
            // A null result means no filters were set, which counts as a match. A matching node
            // clears its own subtree filter, so all of its descendants are shown.
            if (result == null || result.Match)
            {
                // entry match OR no test OR some test passed
                m_filteredMatch = true;
                ClearFilter();  // clear any lower filters as this one is about to be exported
                return true;
            }
            else if (result.SearchChildren && m_filteredChildren != null)
            {
                // entry doesn't match, check children
                m_filteredMatch = false;
                m_filteredChildren.Clear();
                bool childmatch = false;
                if (Children != null)
                {
                    foreach (UISchema child in Children)
                    {
                        if (child.PerformFilter(filters))
                        {
                            m_filteredChildren.Add(child);
                            childmatch = true;
                        }
                    }
                }
                return childmatch;
            }
            else
            {
                // no matches, end here
                m_filteredMatch = false;
                return false;
            }
        }

        /// <summary>
        /// Clears the filtered children collection.
        /// </summary>
        public void ClearFilter()
        {
            m_isFiltered = false;
            m_filters = null;

            if (m_children != null)
            {

                if (m_filteredChildren == null)
                {
                    m_filteredChildren = new SortableObservableCollection<UISchema>();
                }
                else
                {
                    m_filteredChildren.Clear();
                }

                // Recursively resets the whole subtree and puts every child back into the shown
                // list in m_children order. Any custom sort is lost.
                foreach (UISchema child in m_children)
                {
                    child.ClearFilter();
                    m_filteredChildren.Add(child);
                }
            }
        }

        /// <summary>
        /// Runs each filter in turn and folds the results into the first non-null result with
        /// Combine. No filters gives null. A null first result is replaced by a later one.
        /// </summary>
        private FilterResult FilterEntry()
        {
            FilterResult result = null;

            if (m_filters != null)
            {
                foreach (FilterTest filter in m_filters)
                {
                    FilterResult extraResult = filter(this);

                    if (result == null)
                    {
                        result = extraResult;
                    }
                    else
                    {
                        result.Combine(extraResult);
                    }
                }
            }

            return result;
        }
        #endregion

        #region Sorting
        /// <summary>
        /// Performs a custom sort on a list of filtered schema objects.
        /// </summary>
        /// <param name="comparer"> The object comparer to sort with. </param>
        public void Sort(IComparer<UISchema> comparer)
        {
            // Sorts only the visible lists, recursively. m_children keeps its insertion order.
            if (m_filteredChildren != null && m_filteredChildren.Count > 0)
            {
                m_filteredChildren.Sort(comparer);

                foreach (UISchema child in m_filteredChildren)
                {
                    child.Sort(comparer);
                }
            }
        }
        #endregion

        #region Edit Management
        /// <summary>
        /// Creates a new child appropriate to the derived class.
        /// </summary>
        /// <returns> The created schema child. </returns>
        public UISchema CreateChild()
        {
            UISchema child = GenerateChild();
            child.m_parent = this;
            return child;
        }

        /// <summary>
        /// Creates a new child appropriate to the derived class and sets the given key for it.
        /// </summary>
        /// <param name="key"> The key to set. </param>
        /// <returns> The created schema child. </returns>
        public UISchema CreateChild(string key)
        {
            // CreateChild has already set the parent. The child is not added to this node's
            // collections; the caller must add it.
            UISchema child = CreateChild();
            child.m_parent = this;
            child.Name = key;
            return child;
        }

        /// <summary>
        /// Creates a new schema child of the desired type and copies the properties of the given object.
        /// </summary>
        /// <param name="other"> The schema to copy. </param>
        /// <returns> The newly created and filled in child schema. </returns>
        public UISchema CreateChild(UISchema other)
        {
            UISchema child = GenerateChild(other);
            child.m_parent = this;
            return child;
        }

        /// <summary>
        /// Accessor method for the IComparer<UISchema> to use on child inserts.
        /// </summary>
        /// <param name="comparer"> The comparer to set. </param>
        public void SetDefaultSort(IComparer<UISchema> comparer)
        {
            // Setting the comparer to null only stops sorting on later adds. A non-null comparer
            // re-adds every child, so the existing list is re-sorted.
            m_defComparer = comparer;
            if ((m_defComparer != null) && (m_children != null))
            {
                UISchema[] children = new UISchema[m_children.Count];
                m_children.CopyTo(children, 0);
                // EmptyChildren leaves each child's parent and PropertyChanged subscription in
                // place. AddChild then subscribes again, so each re-added child fires the handler
                // twice.
                EmptyChildren();

                foreach (UISchema child in children)
                {
                    AddChild(child);
                }
            }
        }

        /// <summary>
        /// Inserts a child at a given index.
        /// </summary>
        /// <param name="child"> The schema child to insert. </param>
        /// <param name="index"> The index to insert it at. </param>
        /// <returns> The inserted child's index. </returns>
        public int InsertChild(UISchema child, int index)
        {
            // Names are not checked for duplicates here, unlike AddChild. The filtered index is
            // worked out from the shown children that come before the given index.
            child.m_parent = this;
            if (m_children == null)
            {
                m_children = new ObsConfigObjCollection<UISchema>();
            }
            m_children.Insert(index, child);

            if (m_filteredChildren == null)
            {
                m_filteredChildren = new SortableObservableCollection<UISchema>();
            }
            if (!IsFiltered || child.PerformFilter(m_filters))
            {
                m_filteredChildren.Insert(m_children.Take(index).Count(c => m_filteredChildren.Contains(c)), child);
            }

            InitSeparators(child);
            child.PropertyChanged += child_PropertyChanged;
            return index;
        }


        /// <summary>
        /// Adds the given child at the end of the schema child collection. Ensures children are added in default sort order.
        /// </summary>
        /// <param name="child"> The UISchema child to add. </param>
        /// <returns> The index to find the added child at. </returns>
        public int AddChild(UISchema child)
        {
            return AddChild(child, true);
        }

        /// <summary>
        /// Adds the given child at the end of the schema child collection.
        /// </summary>
        /// <param name="child"> The UISchema child to add. </param>
        /// <returns> The index to find the added child at. </returns>
        public int AddChildUnsorted(UISchema child)
        {
            return AddChild(child, false);
        }

        /// <summary>
        /// Throws if the name is already used. With sorting, the scan runs backwards and inserts
        /// after the last child that is not greater, which keeps insertion stable. For example,
        /// comparer order [1,3,5] plus 4 gives index 2.
        /// </summary>
        protected virtual int AddChild(UISchema child, bool sort)
        {
            child.m_parent = this;
            if (m_children == null)
            {
                m_children = new ObsConfigObjCollection<UISchema>();
            }
            if (m_children.Contains(child.Name))
            {
                throw new InvalidOperationException("A schema entry with the name '" + child.Name + "' is defined twice in this schema.");
            }

            int index;
            if (m_defComparer != null && sort)
            {
                index = m_children.Count-1;
                while ((index >= 0) && (m_defComparer.Compare(child,  m_children[index]) < 0))
                {
                    index--;
                }

                // The index in the filtered list is computed separately, because hidden children
                // make the two lists differ.
                m_children.Insert((index = index + 1), child);
                InsertFilteredChild(child);
            }
            else
            {
                index = m_children.Count;
                m_children.Add(child);
                AddFilteredChild(child);
            }
            InitSeparators(child);
            child.PropertyChanged += child_PropertyChanged;
        
            return index;
        }

        /// <summary>
        /// Records the child's separators so that ParseChild knows which tokens split child paths.
        /// A null raw separator adds nothing.
        /// </summary>
        private void InitSeparators(UISchema child)
        {
            if (child.m_pathSeparator != null)
            {
                if (m_childPathSeparators == null)
                {
                    m_childPathSeparators = new HashSet<string>();
                }
                m_childPathSeparators.Add(child.PathSeparator);
            }
            if (child.m_closeSeparator != null)
            {
                if (m_childCloseSeparators == null)
                {
                    m_childCloseSeparators = new HashSet<string>();
                }
                m_childCloseSeparators.Add(child.CloseSeparator);
            }
        }

        /// <summary>
        /// Handles the filtered list of children in addition to the normal list.
        /// </summary>
        /// <param name="child"> The UISchema to add. </param>
        private void AddFilteredChild(UISchema child)
        {
            // While a filter is active, a new child is shown only if it passes the current
            // filters.
            if(!IsFiltered || child.PerformFilter(m_filters))
            {
                if (m_filteredChildren == null)
                {
                    m_filteredChildren = new SortableObservableCollection<UISchema>();
                }
                m_filteredChildren.Add(child);
            }
        }

        /// <summary>
        /// Handles the filtered list of children in addition to the normal list sorted in default sort order.
        /// </summary>
        /// <param name="child"> The UISchema to add. </param>
        private void InsertFilteredChild(UISchema child)
        {
            if(!IsFiltered || child.PerformFilter(m_filters))
            {
                if (m_filteredChildren == null)
                {
                    m_filteredChildren = new SortableObservableCollection<UISchema>();
                }
                int index = m_filteredChildren.Count - 1;

                while ((index >= 0) && (m_defComparer.Compare(child, m_filteredChildren[index]) < 0))
                {
                    index--;
                }

                m_filteredChildren.Insert((index = index + 1), child);
            }
        }

        /// <summary>
        /// Any separator change on a child triggers a full rebuild of the matching set. This
        /// handles a value being replaced as well as one removed.
        /// </summary>
        void child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PathSeparator")
            {
                PathSeparatorChanged();
            }
            else if (e.PropertyName == "CloseSeparator")
            {
                CloseSeparatorChanged();
            }
        }

        protected virtual void PathSeparatorChanged()
        {
            if (m_childPathSeparators == null)
            {
                m_childPathSeparators = new HashSet<string>();
            }
            else
            {
                m_childPathSeparators.Clear();
            }
            if (m_children != null)
            {
                foreach (UISchema child in m_children)
                {
                    if (child.m_pathSeparator != null)
                    {
                        m_childPathSeparators.Add(child.PathSeparator);
                    }
                }
            }
        }

        private void CloseSeparatorChanged()
        {
            if (m_childCloseSeparators == null)
            {
                m_childCloseSeparators = new HashSet<string>();
            }
            else
            {
                m_childCloseSeparators.Clear();
            }
            if (m_children != null)
            {
                foreach (UISchema child in m_children)
                {
                    if (child.CloseSeparator != null)
                    {
                        m_childCloseSeparators.Add(child.CloseSeparator);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of non-filtered children on this UISchema.
        /// </summary>
        /// <returns> The number of children. </returns>
        public int GetChildCount()
        {
            if (m_children == null)
            {
                return 0;
            }
            return m_children.Count;
        }

        /// <summary>
        /// Gets the number of hand-terminated children on this UISchema.
        /// </summary>
        /// <returns> The number of children. </returns>
        public int GetLeafCount()
        {
            int count = 0;
            if (GetChildCount() > 0)
            {
                foreach (UISchema child in m_children)
                {
                    count += child.GetLeafCount();
                }
                return count;
            }
            // Leaves count as 1, so an empty node counts as one leaf and not zero.
            return 1;       // a childless entry counts 1
        }

        /// <summary>
        /// Gets a non-filtered child by its index.
        /// </summary>
        /// <param name="index"> The index of the child in the list. </param>
        /// <returns> The child, or null if the list is empty or the index is invalid. </returns>
        public UISchema GetChild(int index)
        {
            if (m_children == null)
            {
                return null;
            }
            // An out-of-range index throws from the collection instead of returning null.
            return m_children[index];
        }

        /// <summary>
        /// Gets a non-filtered child by its name.
        /// </summary>
        /// <param name="name"> The name of the child. </param>
        /// <returns> The child, or null if the name is invalid. </returns>
        public UISchema GetChild(string name)
        {
            if (m_children == null)
            {
                return null;
            }
            return m_children[name];
        }

        /// <summary>
        /// Collection of all non-filtered child schemas on this UISchema.
        /// </summary>
        public IEnumerable<UISchema> Children
        {
            // Never returns null, because the collection is created on first access. The null
            // checks around it in other members are therefore always true.
            get
            {
                if (m_children == null)
                {
                    m_children = new ObsConfigObjCollection<UISchema>();
                }
                return m_children;
            }
        }

        /// <summary>
        /// Removes a child at the given index.
        /// </summary>
        /// <param name="index"> The index of the child to remove. </param>
        /// <returns> True if the operation succeeded. </returns>
        public bool RemoveChild(int index)
        {
            if (m_children == null)
            {
                return false;
            }

            if ((index >= 0) && (index < m_children.Count))
            {
                UISchema child = m_children[index];
                child.m_parent = null;
                child.PropertyChanged -= child_PropertyChanged;

                // The child is removed from both lists before RemoveSeparators looks for other
                // children still using the same separators.
                m_filteredChildren.Remove(child);
                m_children.RemoveAt(index);
                // Passes the raw path separator, not the getter's "" fallback. A child without a
                // separator then triggers no removal.
                RemoveSeparators(child.m_pathSeparator, child.CloseSeparator);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes a child by its key.
        /// </summary>
        /// <param name="key"> The key of the child to remove. </param>
        /// <returns> True if the removal succeeded. </returns>
        public bool RemoveChild(string key)
        {
            if (m_children == null)
            {
                return false;
            }

            if (m_children.Contains(key))
            {
                UISchema child = m_children[key];
                child.m_parent = null;
                child.PropertyChanged -= child_PropertyChanged;

                m_filteredChildren.Remove(child);
                m_children.Remove(key);
                RemoveSeparators(child.m_pathSeparator, child.CloseSeparator);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A separator is dropped only when no remaining child still uses it. The path match uses
        /// the getter, so a null argument matches children that have no separator.
        /// </summary>
        private void RemoveSeparators(string path, string close)
        {
            bool foundPath = false;
            bool foundClose = false;
            if (Children != null)
            {
                foreach (UISchema child in Children)
                {
                    if (child.PathSeparator == path)
                    {
                        foundPath = true;
                    }
                    if (child.CloseSeparator == close)
                    {
                        foundClose = true;
                    }
                }
            }

            if ((path != null) && (!foundPath) && (m_childPathSeparators != null))
            {
                m_childPathSeparators.Remove(path);
            }
            if ((close != null) && (!foundClose) && (m_childCloseSeparators != null))
            {
                m_childCloseSeparators.Remove(close);
            }
        }

        /// <summary>
        /// Clears the list of all current children.
        /// </summary>
        public void EmptyChildren()
        {
            // Children keep their parent link and event subscription. Callers that re-add them
            // must not expect a detach.
            if (m_children != null)
            {
                m_children.Clear();
                if (m_childPathSeparators != null)
                {
                    m_childPathSeparators.Clear();
                }
                if (m_childCloseSeparators != null)
                {
                    m_childCloseSeparators.Clear();
                }
                if (m_filteredChildren != null)
                {
                    m_filteredChildren.Clear();
                }
            }
        }

        /// <summary>
        /// Gets the number of filtered children on this UISchema.
        /// </summary>
        /// <returns> The number of children. </returns>
        public int GetFilteredChildCount()
        {
            if (m_filteredChildren == null)
            {
                return 0;
            }
            return m_filteredChildren.Count;
        }

        /// <summary>
        /// Gets a filtered child by its index.
        /// </summary>
        /// <param name="index"> The index of the filtered child in the list. </param>
        /// <returns> The child, or null if the list is empty or the index is invalid. </returns>
        public UISchema GetFilteredChild(int index)
        {
            if (m_filteredChildren == null)
            {
                m_filteredChildren = new SortableObservableCollection<UISchema>();
            }
            return m_filteredChildren[index];
        }

        /// <summary>
        /// Collection of all hand filtered child schemas on this UISchema.
        /// </summary>
        public IEnumerable<UISchema> FilteredChildren
        {
            get
            {
                if (m_filteredChildren == null)
                {
                    m_filteredChildren = new SortableObservableCollection<UISchema>();
                }
                return m_filteredChildren;
            }
        }

        /// <summary>
        /// Finds a child based on its exact unqualified name.
        /// </summary>
        /// <param name="name"> The name to find a child with. </param>
        /// <returns> The found child or null if not found. </returns>
        public virtual UISchema FindChild(string name)
        {
            if (m_children == null)
            {
                return null;
            }
            UISchema child;
            if (m_children.TryGetValue(name, out child))
            {
                return child;
            }
            return null;
        }

        /// <summary>
        /// Finds an appropriate child on this schema entry that fits a partial name.
        /// </summary>
        /// <param name="path"> The partial name to search for. </param>
        /// <returns> The child that the path matches. </returns>
        public virtual UISchema ParseChild(string path)
        {
            UISchema child;
            // don't even need to look for the parent string as this can only be called on the parent by convention
            int index = 0;
            string newName, remainder;
            int separatorIndex;

            // Tries every split point at each child separator. For example, with separator "." the
            // path "A.B.C" tries "A" with rest "B.C" and descends into the child "A".
            if (ChildPathSeparators != null)
            {
                while (GetParts(path, out newName, out remainder, ref index, out separatorIndex, ChildPathSeparators))
                {
                    if (remainder == string.Empty)
                    {
                        // search for indexed array closer
                        break;
                    }

                    // When a matching child cannot resolve the rest, the split loop stops. The
                    // code then falls back to closer and exact-name matches for the whole path.
                    if (m_children != null && m_children.TryGetValue(newName, out child))
                    {
                        UISchema match = child.ParseChild(remainder);
                        if (match == null)
                        {
                            // try again in case an unmatched full path
                            break;
                        }
                        else
                        {
                            return match;
                        }
                    }
                }
            }

            if (ChildCloseSeparators != null)
            {
                foreach (string close in ChildCloseSeparators)
                {
                    // Matches a child whose name is the path without a trailing closer. For
                    // example, the path "X]" with closer "]" finds the child "X".
                    if (path.EndsWith(close) && m_children != null && m_children.TryGetValue(
                                    path.Substring(0, path.Length - close.Length), out child))
                    {
                        return child;
                    }
                }
            }

            // try it without any path separators in case this was a request for a terminal array name
            if (m_children != null && m_children.TryGetValue(path, out child) && child.CloseSeparator == null)
            {
                return child;
            }
            return null;
        }
        /// <summary>
        /// This function iterates until it finds a match.
        /// </summary>
        /// <param name="path"> The path to try and resolve. </param>
        /// <param name="pathIsRelative"> Whether or not the path is relative to this node (or absolute otherwise). </param>
        /// <returns> The node specified by the path, or null if none exists. </returns>
        public virtual UISchema ResolvePath(string path, bool pathIsRelative)
        {
            int index = 0, separator;
            string start, remainder;
            // A relative path starts with this node's name, an absolute path with its full
            // open-ended path.
            string checkedString = pathIsRelative ? Name : OpenEndedSchemaPath;

            if (m_pathSeparator != null)
            {
                while (GetParts(path, out start, out remainder, ref index, out separator, PathSeparator))
                {
                    if (string.IsNullOrEmpty(remainder))
                    {
                        // trailing separator
                        break;
                    }

                    if (start == checkedString)
                    {
                        UISchema indexedChild = ParseChild(remainder);
                        if (indexedChild == null)
                        {
                            // Second attempt after rewriting the remainder to bracketed form, so
                            // the same entry can be found under either index notation.
                            remainder = remainder.convertToBracketedSchemaName();
                            indexedChild = ParseChild(remainder);
                            if (indexedChild == null)
                            {
                                break;
                            }
                            return indexedChild;
                        }
                        return indexedChild;
                    }
                }
            }

            if (CloseSeparator != null)
            {
                // Fallback: the path names this node itself, including its closer when it has one.
                if (path.EndsWith(CloseSeparator) && Name == path.Substring(0, path.Length - CloseSeparator.Length))
                {
                    return this;
                }
            }
            else if (path == Name)
            {
                return this;
            }
            return null;
        }

        internal virtual bool GetParts(string whole, out string first, out string second, ref int startIndex, out int usedSeparator, params string[] separators)
        {
            // IndexOfAny with a string array is an extension, not the char overload. usedSeparator
            // indexes into separators.
            int index = whole.IndexOfAny(separators, startIndex, out usedSeparator);
            if (index >= 0)
            {
                // startIndex moves past the separator just found, so the next call splits at a
                // later occurrence.
                startIndex = index + separators[usedSeparator].Length;
                return SeparateParts(whole, index, separators[usedSeparator].Length, out first, out second);
            }
            else
            {
                first = null;
                second = null;
                return false;
            }
        }

        internal bool SeparateParts(string whole, int index, int length, out string first, out string second)
        {
            if (index >= 0)
            {
                // first is everything before the separator and second everything after it. For
                // example, "A.B" at index 1 with length 1 gives "A" and "B".
                first = whole.Substring(0, index);
                second = whole.Substring(index + length);
                return true;
            }
            else
            {
                first = null;
                second = null;
                return false;
            }
        }
        #endregion

        #region accessors

        /// <summary>
        /// The parent schema of this entry.
        /// </summary>
        public UISchema Parent
        {
            get
            {
                return m_parent;
            }
        }

        /// <summary>
        /// If true, this schema is currently filtered for searching.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                return m_isFiltered;
            }
        }

        /// <summary>
        /// A string containing a path separator if this one shouldn't have one at the end, empty otherwise.
        /// </summary>
        public string PathSeparator
        {
            // The getter returns "" instead of null so that path concatenation works. Code that
            // needs to know whether a separator is really set must read m_pathSeparator.
            get
            {
                if (m_pathSeparator != null)
                {
                    return m_pathSeparator;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                m_pathSeparator = value;
                OnPropertyChanged("PathSeparator");
            }
        }

        public string CloseSeparator
        {
            get
            {
                return m_closeSeparator;
            }
            set
            {
                m_closeSeparator = value;
                OnPropertyChanged("CloseSeparator");
            }
        }

        public string[] ChildPathSeparators
        {
            get
            {
                if (m_childPathSeparators == null)
                {
                    return new string[0];
                }
                string[] seps = new string[m_childPathSeparators.Count];
                m_childPathSeparators.CopyTo(seps);
                return seps;
            }
        }

        public void AddChildPathSeparator(string sep)
        {
            if (m_childPathSeparators == null)
            {
                m_childPathSeparators = new HashSet<string>();
            }
            m_childPathSeparators.Add(sep);
        }

        /// <summary>
        /// Unlike ChildPathSeparators, this can return null. Callers must check for null.
        /// </summary>
        public IEnumerable<string> ChildCloseSeparators
        {
            get
            {
                return m_childCloseSeparators;
            }
        }

        /// <summary>
        /// Property for accessing the host adapter.
        /// </summary>
        public ISchemaProvider HostAdapter
        {
            get
            {
                return m_hostAdapter;
            }

            // A null adapter throws here when value.Path is read.
            set
            {
                m_hostAdapter = value;
                m_hostPath = value.Path;
            }
        }

        /// <summary>
        /// Storage for the runtime data entry corresponding to this UISchema.
        /// </summary>
        public virtual SchemaEntry Data
        {
            get;
            set;
        }

        public bool FilteredMatch
        {
            get
            {
                return m_filteredMatch;
            }
        }

        /// <summary>
        /// Appropriatedness to serve as input map determination.
        /// </summary>
        public virtual bool IsInputSchema
        {
            get { return true; }
        }

        /// <summary>
        /// Appropriatedness to serve as output map determination.
        /// </summary>
        public virtual bool IsOutputSchema
        {
            get { return true; }
        }

        /// <summary>
        /// Tells if this schema is a macro.
        /// </summary>
        /// <param name="macroName"> The name to look for in the collection.</param>
        /// <returns> Whether or not the name exists in the collection.</returns>
        public virtual bool IsMacro(string macroName)
        {
            return Macro.IsMacro(macroName);
        }

        /// <summary>
        /// Tells if this schema is valid as an input macro.
        /// </summary>
        /// <returns> The list of entries that are valid input macros.</returns>
        public virtual ObsConfigObjCollection<MacroEntry> GetInputMacros()
        {
            return Macro.GetInputMacros();
        }

        /// <summary>
        /// Tells if this schema is valid as an input or output macro.
        /// </summary>
        /// <returns> The list of entries that are valid input or output macros.</returns>
        public virtual ObsConfigObjCollection<MacroEntry> GetInputOutputMacros()
        {
            return Macro.GetInputOutputMacros();
        }

        /// <summary>
        /// Tells if this schema is valid as an output macro.
        /// </summary>
        /// <returns> The list of entries that are valid output macros.</returns>
        public virtual ObsConfigObjCollection<MacroEntry> GetOutputMacros()
        {
            return Macro.GetOutputMacros();
        }
        #endregion

        /// <summary>
        /// Accept method for the visitor pattern.
        /// </summary>
        /// <param name="visitor"> The visitor that wants a visit. </param>
        public void accept(Visitor visitor)
        {
            visitor.visit(this);
        }

        /// <summary>
        /// Tells whether this schema is being used in any of the configs being validated.
        /// </summary>
        /// <param name="config"> The UIConfig to use in determination.</param>
        /// <returns> True if this schema is being used, false otherwise.</returns>
        public virtual bool InUse(UIConfig config, List<NeedsEditInfo> usedByList)
        {
            // Project must be set, otherwise Project.Name throws.
            return config.UISchemaInUse(Project.Name, Path, usedByList);
        }

        /// <summary>
        /// Tells whether this schema is being used in any of the configs being validated.
        /// </summary>
        /// <param name="uiSchemaPath"> The UISchemaPath to use in determination.</param>
        /// <returns> True if this schema is being used, false otherwise.</returns>
        public virtual bool UISchemaInUse(string uiSchemaPath, List<NeedsEditInfo> usedByList)
        {
            return false;
        }


        public virtual bool IgnoreArrayAndStructInSrcCompare()
        {
            return false;
        }

        /// <summary>
        /// Updates schema entry references within maps.
        /// </summary>
        public virtual bool UpdateSchemaEntriesInMap(Map map)
        {
            // Children is never null, so the first check always passes. Both the source and
            // destination sides run, because a map can use this schema for both.
            bool change = false;
            if (this.Children != null)
            {
                if (map.LogicalSrcSchemaPath == Path)
                {
                    if (map.UpdateSrcSchemaMapEntries(this))
                    {
                        change = true;
                    }
                    foreach (UISchema schema in Children)
                    {
                        if (schema.UpdateSrcSchemaMapEntries(map))
                        {
                            change = true;
                        }
                    }
                }

                if (map.LogicalDestSchemaPath == Path)
                {
                    if (map.UpdateDestSchemaMapEntries(this))
                    {
                        change = true;
                    }
                    foreach (UISchema schema in Children)
                    {
                        if (schema.UpdateDestSchemaMapEntries(map))
                        {
                            change = true;
                        }
                    }
                }
            }
            return change;
        }

        public virtual bool UpdateSrcSchemaMapEntries(Map map)
        {
            bool change = false;
            if (map.UpdateSrcSchemaMapEntries(this))
            {
                change = true;
            }
            if (Children != null)
            {
                foreach (UISchema schema in Children)
                {
                    if (schema.UpdateSrcSchemaMapEntries(map))
                    {
                        change = true;
                    }
                }
            }
            return change;
        }

        public virtual bool UpdateDestSchemaMapEntries(Map map)
        {
            bool change = false;
            if (map.UpdateDestSchemaMapEntries(this))
            {
                change = true;
            }
            if (Children != null)
            {
                foreach (UISchema schema in Children)
                {
                    if (schema.UpdateDestSchemaMapEntries(map))
                    {
                        change = true;
                    }
                }
            }
            return change;
        }


        public virtual CompositeEditCommand GetSchemaUpdateEdits(UIConfig config)
        {
            SchemaReconfigureVisitor srv = new SchemaReconfigureVisitor(config, this);
            config.accept(srv);
            return srv.compositeCmd;
        }

        /// <summary>
        /// Runs the pending fix against a copy made by exporting and re-importing the config. The
        /// follow-up edits can then be worked out without changing the live config.
        /// </summary>
        public bool GetSchemaUpdateCommands(UIConfig config, ICommandFactory commandFactory, CompositeEditCommand compositeCmd, out string err)
        {
            // first, clone the config
            XmlDocument doc = new XmlDocument();
            config.Export(doc);
            UIConfigObjectFactory factory = new UIConfigObjectFactory();
            UIConfig clonedConfig = new UIConfig(doc.DocumentElement, factory);
            // These two are not part of the export and are shared by reference with the live
            // config.
            clonedConfig.AutomationSchema = config.AutomationSchema;
            clonedConfig.TagLists = config.TagLists;
            // now clone the reverse commands from the active fix and resolve references
            // to get the active config to the point it was in before we got here for a warning
            CompositeEditCommand resolveWrappedCommands = EditCommandHandler.CreateResolveReferencesWrapperCommand((EditCommand)compositeCmd.CleanCommand(commandFactory));
            CommandResponse resp = clonedConfig.ExecuteCommand("user", resolveWrappedCommands);
            // Reverses the version bump caused by ExecuteCommand, so later edits generated against
            // the clone are accepted.
            clonedConfig.ConfigVersion--;   // decrement version so that edit code will work

            // now, if the active command fix was successful, apply it to the clone and figure
            // out what other changes would happen if the map fix were committed
            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
            {
                CompositeEditCommand postfixWrappedCommands = GetSchemaUpdateEdits(clonedConfig);

                // Only non-empty follow-up edits are appended to the caller's composite command.
                if (postfixWrappedCommands.Count > 0)
                {
                    compositeCmd.AddCommand(postfixWrappedCommands);
                }
                err = "";
                return true;
            }
            err = "Error in schema update.";
            return false;
        }

        private static IComparer<UISchema> m_staticDefComparer = new NumNameComparer();
    }
}
