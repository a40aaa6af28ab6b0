/*
 * Holds one data map: a source schema, a destination schema and three lists that link them. Map
 * elements are named endpoints flagged as input or output and carrying an index. Map entries
 * connect a source name or a constant to a destination name. Functoid entries are transform nodes
 * whose pins appear in entry names as "functoid name.pin name". The XML constructor and Export
 * round-trip these lists and the schema attributes, and ResolveReferences validates them against
 * the configuration. The remaining methods keep the lists consistent when devices, tags, schemas
 * or adapters are renamed or retyped, and report whether anything changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// A map node that can be serialized, cloned, validated and visited. Its three lists are always
    /// created by the constructors, so later loops never see them as null.
    /// </summary>
    public class Map : ConfigObject, IVisitable
    {
        /// <summary>
        /// Backing field for Project. Path reads its Name when the map has no Parent, so a
        /// top-level map needs it set before Path is read.
        /// </summary>
        private Project project;
        /// <summary>
        /// When non-null, the map is treated as nested: VisibleName shows the parent's name and
        /// Path is built under the parent's path.
        /// </summary>
        public Map Parent;

        // JSON options for JSON datatypes in the map.
        public uint jsonOptions;

        // List of Functoids
        public List<FunctoidEntry> functoidEntries;

        public bool CaptureData;

        public Project Project
        {
            get { return project; }
            set { project = value; }
        }

        /// <summary>
        /// A nested map shows its parent's Name rather than its own. Only a map without a Parent
        /// shows its own Name.
        /// </summary>
        public string VisibleName
        {
            get
            {
                if (Parent == null)
                {
                    return Name;
                }
                return Parent.Name;
            }
        }

        /// <summary>
        /// Built recursively up the Parent chain, with the project name at the root. Example:
        /// project "P" and map "M" give "\P\M". A child map "C" whose Parent is that map gives
        /// "\P\M\C".
        /// </summary>
        public string Path
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.Path + @"\" + Name;
                }
                return @"\" + project.Name + @"\" + Name;
            }
        }

        private SchemaType m_srcSchemaType;
        /// <summary>
        /// The setter raises a property-changed notification. The XML constructor and CopySettings
        /// write the backing field directly, so loading or copying raises no notification.
        /// </summary>
        public SchemaType SrcSchemaType {
            get { return m_srcSchemaType; }
            set { m_srcSchemaType = value; OnPropertyChanged("SrcSchemaType"); }
        }

        private string m_srcSchemaName;
        public string SrcSchemaName {
            get { return m_srcSchemaName; }
            set { m_srcSchemaName = value; OnPropertyChanged("SrcSchemaName"); }
        }

        /// <summary>
        /// Plain auto-property with no change notification, unlike SrcSchemaType and SrcSchemaName.
        /// </summary>
        public string SrcSchemaPath { get; set; }

        /// <summary>
        /// The base implementation returns SrcSchemaPath unchanged. It is virtual, so a derived map
        /// can report a different path.
        /// </summary>
        public virtual string LogicalSrcSchemaPath
        {
            get { return SrcSchemaPath; }
        }

        private SchemaType m_destSchemaType;
        public SchemaType DestSchemaType
        {
            get { return m_destSchemaType; }
            // Notifies listeners the same way as the source-side setters.
            set { m_destSchemaType = value; OnPropertyChanged("DestSchemaType"); }
        }

        private string m_destSchemaName;
        public string DestSchemaName {
            get { return m_destSchemaName; }
            set { m_destSchemaName = value; OnPropertyChanged("DestSchemaName"); }
        }

        /// <summary>
        /// Plain auto-property with no change notification. It is compared against schema and
        /// adapter paths by several methods below.
        /// </summary>
        public string DestSchemaPath { get; set; }

        public virtual string LogicalDestSchemaPath
        {
            get { return DestSchemaPath; }
        }

        private IList<MapElement> mapElements;
        /// <summary>
        /// The protected setter lets Clone give the copy its own list instead of sharing the
        /// original's.
        /// </summary>
        public IList<MapElement> MapElements
        {
            get { return mapElements; }
            protected set { mapElements = value; }
        }

        private IList<MapEntry> entries;
        public IList<MapEntry> Entries
        {
            get
            {
                return entries;
            }
            protected set { entries = value; }
        }

        public List<FunctoidEntry> FunctoidEntries
        {
            get { return functoidEntries; }
            protected set { functoidEntries = value; }
        }

        /// <summary>
        /// Starts with empty lists and no name set here. The other constructors build the same
        /// three empty lists.
        /// </summary>
        public Map(Project project)
        {
            this.project = project;
            mapElements = new List<MapElement>();
            entries = new List<MapEntry>();
            functoidEntries = new List<FunctoidEntry>();
        }

        /// <summary>
        /// Same as the project-only constructor, but also sets the Name inherited from the base
        /// class.
        /// </summary>
        public Map(Project project, string name)
        {
            this.project = project;
            Name = name;
            mapElements = new List<MapElement>();
            entries = new List<MapEntry>();
            functoidEntries = new List<FunctoidEntry>();
        }

        /// <summary>
        /// Rebuilds a map from a "Map" element. The base constructor reads the common attributes
        /// from the same element.
        /// </summary>
        public Map(IConfigObjectFactory factory, Project project, XmlElement elem)
            : base(elem)
        {
            this.project = project;

            // uint.TryParse sets jsonOptions to 0 when the attribute is missing or not a valid
            // unsigned number, so loading never fails on it.
            uint.TryParse(elem.GetAttribute("JSONOptions"), out jsonOptions);

            // Attributes
            if (string.IsNullOrEmpty(elem.GetAttribute("SrcSchemaType")))
            {
                m_srcSchemaType = SchemaType.Generic;
            }
            else
            {
                m_srcSchemaType = (SchemaType)Enum.Parse(typeof(SchemaType), elem.GetAttribute("SrcSchemaType"));
            }

            // GetAttribute returns an empty string, not null, for a missing attribute. After
            // loading, the name and path strings are therefore never null.
            m_srcSchemaName = elem.GetAttribute("SrcSchemaName");
            SrcSchemaPath = elem.GetAttribute("SrcSchemaPath");

            if (string.IsNullOrEmpty(elem.GetAttribute("DestSchemaType")))
            {
                m_destSchemaType = SchemaType.Generic;
            }
            else
            {
                m_destSchemaType = (SchemaType)Enum.Parse(typeof(SchemaType), elem.GetAttribute("DestSchemaType"));
            }

            m_destSchemaName = elem.GetAttribute("DestSchemaName");
            DestSchemaPath = elem.GetAttribute("DestSchemaPath");

            // MapElements
            mapElements = new List<MapElement>();
            // SelectNodes with a bare name matches only direct children, so MapElement nodes
            // nested deeper are not loaded.
            foreach (XmlElement node in elem.SelectNodes("MapElement"))
            {
                mapElements.Add(new MapElement(factory, node));
            }

            // Entries
            entries = new List<MapEntry>();
            foreach (XmlElement node in elem.SelectNodes("MapEntry"))
            {
                // Entries and functoid entries receive this map as their owner. Map elements are
                // built from the factory alone.
                entries.Add(new MapEntry(this, factory, node));
            }

            // FunctoidEntries
            functoidEntries = new List<FunctoidEntry>();
            foreach (XmlElement node in elem.SelectNodes("FunctoidEntry"))
            {
                // Functoid entries are loaded last, after elements and entries. Each one is owned
                // by this map.
                functoidEntries.Add(new FunctoidEntry(this, node));
            }

        }

        // Serialization function.
        public override XmlElement Export(XmlDocument doc)
        {
            // Writes the inverse of the XML constructor. Enum values are written with ToString,
            // which Enum.Parse reads back. Children are appended in the order elements, entries,
            // functoids. The constructor selects them by element name, so reading does not depend
            // on that order.
            XmlElement elem = base.Export("Map", doc);

            // Attributes
            elem.SetAttribute("JSONOptions", jsonOptions.ToString());
            elem.SetAttribute("SrcSchemaType", m_srcSchemaType.ToString());
            elem.SetAttribute("SrcSchemaName", m_srcSchemaName);
            elem.SetAttribute("SrcSchemaPath", SrcSchemaPath);
            elem.SetAttribute("DestSchemaType", m_destSchemaType.ToString());
            elem.SetAttribute("DestSchemaName", m_destSchemaName);
            elem.SetAttribute("DestSchemaPath", DestSchemaPath);

            // MapElements
            foreach (MapElement mapElem in MapElements)
            {
                elem.AppendChild(mapElem.Export(doc));
            }

            // Entries
            foreach (MapEntry entry in Entries)
            {
                elem.AppendChild(entry.Export(doc));
            }

            // FunctoidEntries
            foreach (FunctoidEntry functoid in functoidEntries)
            {
                elem.AppendChild(functoid.Export(doc));
            }

            return elem;
        }

        // Runtime Helper Functions
        public MapEntry GetEntry(string destName)
        {
            // Linear scan that returns the first entry whose DestName matches, or null.
            // ResolveReferences uses it to check whether a functoid input pin has any connection.
            foreach (MapEntry entry in Entries)
            {
                if (entry.DestName == destName)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every entry with this DestName in list order. The list is empty, never null,
        /// when none match.
        /// </summary>
        public List<MapEntry> GetEntries(string destName)
        {
            List<MapEntry> retEntries = new List<MapEntry>();
            foreach (MapEntry entry in Entries)
            {
                if (entry.DestName == destName)
                {
                    retEntries.Add(entry);
                }
            }
            return retEntries;
        }

        /// <summary>
        /// Returns a lazy LINQ query. It is evaluated when enumerated, so it reflects the entries
        /// at that moment. Constant elements are matched on input against ConstString, and member
        /// elements against SrcName. An entry index of -1 acts as a wildcard. For constants it
        /// matches any element index. For members it matches only element index 0. Example: an
        /// entry with SrcName "A" and SrcIndex -1 matches the input member element "A" at index 0,
        /// but not the one at index 2.
        /// </summary>
        public IEnumerable<MapEntry> GetEntries(MapElement element)
        {
            if (element.ValueType == ItemValueType.Constant)
            {
                return entries.Where(delegate(MapEntry entry)
                {
                    // Input-side constants compare ConstString and SrcIndex, while output-side
                    // constants compare DestName and DestIndex. The same pattern applies to
                    // members below.
                    return (element.Input && entry.ConstString == element.Name && (entry.SrcIndex == element.Index || entry.SrcIndex == -1)) ||
                        (!element.Input && entry.DestName == element.Name && (entry.DestIndex == element.Index || entry.DestIndex == -1));
                });
            }
            else
            {
                return entries.Where(delegate(MapEntry entry)
                {
                    return (element.Input && entry.SrcName == element.Name && (entry.SrcIndex == element.Index || (entry.SrcIndex == -1 && element.Index == 0))) ||
                        (!element.Input && entry.DestName == element.Name && (entry.DestIndex == element.Index || (entry.DestIndex == -1 && element.Index == 0)));
                });
            }
        }

        /// <summary>
        /// Finds the element at one end of an entry, or null if none exists. Here a negative entry
        /// index matches any element index, which is looser than GetEntries, where -1 matches a
        /// member only at index 0.
        /// </summary>
        public MapElement GetElement(MapEntry entry, bool inElement)
        {
            if (inElement)
            {
                // The delegate returns elem1.Input, so an output element with the same name and
                // index is passed over rather than returned.
                MapElement elem = MapElements.FirstOrDefault(delegate(MapElement elem1)
                {
                    if (elem1.Name == entry.SrcName)
                    {
                        if (entry.SrcIndex < 0 || elem1.Index == entry.SrcIndex)
                        {
                            return elem1.Input;
                        }
                    }

                    return false;
                });

                // If nothing matches by SrcName, the entry may be fed by a constant, so the search
                // is repeated using ConstString as the element name.
                if (elem == null)
                {
                    elem = MapElements.FirstOrDefault(delegate(MapElement elem1)
                    {
                        if (elem1.Name == entry.ConstString)
                        {
                            if (entry.SrcIndex < 0 || elem1.Index == entry.SrcIndex)
                            {
                                return elem1.Input;
                            }
                        }
                        return false;
                    });
                }
                return elem;
            }
            else
            {
                // Destination side: matches DestName and DestIndex, and accepts only output
                // elements.
                return MapElements.FirstOrDefault(delegate(MapElement elem1)
                {
                    if (elem1.Name == entry.DestName)
                    {
                        if (entry.DestIndex < 0 || elem1.Index == entry.DestIndex)
                        {
                            return !elem1.Input;
                        }
                    }

                    return false;
                });
            }
        }

        /// <summary>
        /// Looks up by name and direction only, ignoring the index. When several elements share a
        /// name, the first one in list order is returned.
        /// </summary>
        public MapElement GetElement(string name, bool inElement)
        {
            if (inElement)
            {
                return MapElements.FirstOrDefault(delegate(MapElement elem)
                {
                    return elem.Name == name && elem.Input;
                });
            }
            else
            {
                return MapElements.FirstOrDefault(delegate(MapElement elem)
                {
                    return elem.Name == name && !elem.Input;
                });
            }
        }

        /// <summary>
        /// Returns the first functoid entry with this exact name, or null. GetUniqueFunctoidName
        /// keeps new names distinct so this lookup stays unambiguous.
        /// </summary>
        public FunctoidEntry GetFunctoidEntry(string name)
        {
            foreach (FunctoidEntry functoid in functoidEntries)
            {
                if (functoid.Name == name)
                {
                    return functoid;
                }
            }
            return null;
        }

        /// <summary>
        /// Validates the whole map after loading or editing. It first clears the validity flags.
        /// Each failing check then sets IsValid to false and overwrites ReasonInvalid. The reason
        /// left at the end is the last failure found, in this order: functoid types, functoid input
        /// connections, member elements, type compatibility, functoid entries.
        /// </summary>
        public virtual void ResolveReferences(Config config, bool isRightSideOfCompoundMap)
        {
            IsValid = true;
            ReasonInvalid = null;

            string reason;

            // Check Functoids
            foreach (FunctoidEntry functoidEntry in functoidEntries)
            {
                // The functoid type is looked up by its stored type name in the FunctoidManager
                // singleton. An unknown name invalidates the map, and the pin check for that
                // functoid is skipped.
                IFunctoidType type = FunctoidManager.Instance.GetType(functoidEntry.TypeName);
                if (type == null)
                {
                    IsValid = false;
                    ReasonInvalid = "Functoid type " + functoidEntry.TypeName + " not found";
                }
                else
                {
                    // Check Inputs To Functoid
                    foreach (FunctoidParm input in type.Inputs)
                    {
                        // An input pin counts as connected when some entry's DestName equals
                        // "functoid name.input name". For example, the pin "In" on functoid
                        // "F#DATETIME_TO_STR_1" needs an entry with DestName
                        // "F#DATETIME_TO_STR_1.In".
                        if (GetEntry(functoidEntry.Name + "." + input.Name) == null)
                        {
                            IsValid = false;
                            ReasonInvalid = "Input " + input.Name + " on functoid " + functoidEntry.Name + " is not connected";
                        }
                    }
                }
            }

            // Check MapElements.
            foreach (MapElement element in mapElements)
            {
                // Only member elements are resolved against a schema. Constant elements have no
                // schema field to look up.
                if (element.ValueType == ItemValueType.Member)
                {
                    SchemaType schemaType;
                    string schemaPath;

                    // In a compound map, the right side map's source and destination element types
                    // are made to be swapped.

                    if (!isRightSideOfCompoundMap)
                    {
                        // In a normal map, only input elements that are not two-way resolve
                        // against the source schema. Outputs and two-way inputs resolve against
                        // the destination schema. On the right side of a compound map, the TwoWay
                        // flag is ignored and only Input decides.
                        if (element.Input && !element.TwoWay)
                        {
                            schemaType = SrcSchemaType;
                            schemaPath = SrcSchemaPath;
                        }
                        else
                        {
                            schemaType = DestSchemaType;
                            schemaPath = DestSchemaPath;
                        }
                    }
                    else
                    {
                        if (element.Input)
                        {
                            schemaType = SrcSchemaType;
                            schemaPath = SrcSchemaPath;
                        }
                        else
                        {
                            schemaType = DestSchemaType;
                            schemaPath = DestSchemaPath;
                        }

                    }

                    // The element resolves its own type from the chosen schema. On failure, its
                    // reason becomes the map's current ReasonInvalid.
                    if (!element.ResolveReferences(config, schemaType, schemaPath, out reason))
                    {
                        IsValid = false;
                        ReasonInvalid = reason;
                    }
                }
            }

            // Check MapEntries

            foreach (MapEntry entry in Entries)
            {
                // The reason reported here is not copied to the map. Entries affect the map's
                // validity only through the compatibility check that follows.
                entry.ResolveReferences(config, SrcSchemaType, DestSchemaType, SrcSchemaPath, out reason);
            }

            // Check Compatibility
            foreach (MapEntry entry in entries)
            {
                string conversionReason;

                DataType srcType = entry.SrcType;
                // A null SrcType marks an entry fed by a constant. In that case a source type is
                // derived from the constant text before the conversion check.
                if (entry.SrcType == null)
                {
                    Util.checkConst(entry.ConstString, true, out srcType);
                }

                bool isIllegal;
                // Any exception thrown while checking the conversion is treated as illegal. This
                // lets validation finish instead of aborting part-way through.
                try
                {
                    isIllegal = Util.CanConvert(srcType, entry.DestType, out conversionReason) == ConversionType.Illegal;
                }
                catch (Exception)
                {
                    isIllegal = true;
                }

                if (isIllegal)
                {
                    // Invalidate Map
                    entry.IsValid = false;
                    IsValid = false;
                    // The chained assignment gives the entry and the map the same reason text.
                    entry.ReasonInvalid = ReasonInvalid = "Illegal type conversion";
                }
            }

            // Check FunctoidEntries
            foreach (FunctoidEntry functoidEntry in functoidEntries)
            {
                string memberReason;
                // Each functoid entry then checks its own references. A failure overwrites the
                // map's reason with the functoid's.
                if (!functoidEntry.ResolveReferences(config, out memberReason))
                {
                    IsValid = false;
                    ReasonInvalid = memberReason;
                }
            }
        }

        // Overrides ConfigObject.Clone(). 
        public override object Clone()
        {
            // MemberwiseClone copies every field shallowly, including project, Parent and the
            // schema settings. The three lists are then replaced, so the clone and the original do
            // not share list objects.
            Map clone = MemberwiseClone() as Map;

            clone.MapElements = new List<MapElement>();
            foreach (MapElement element in MapElements)
            {
                clone.MapElements.Add((MapElement)element.Clone());
            }

            clone.Entries = new List<MapEntry>();
            foreach (MapEntry entry in Entries)
            {
                // Each entry is copied through the MapEntry copy constructor rather than a Clone
                // call.
                clone.Entries.Add(new MapEntry(entry));
            }

            clone.FunctoidEntries = new List<FunctoidEntry>();
            foreach (FunctoidEntry functoid in FunctoidEntries)
            {
                FunctoidEntry functoidClone = (FunctoidEntry)functoid.Clone();
                // Cloned functoid entries are re-parented to the clone so that they refer to the
                // new map and not the original.
                functoidClone.Parent = clone;
                clone.FunctoidEntries.Add(functoidClone);
            }

            return clone;
        }

        /// <summary>
        /// Creates device tag instances for elements whose side uses the Automation schema. Tags
        /// and any needed struct definitions are collected into the two dictionaries passed in.
        /// Returns true if at least one struct definition was created for any element. With
        /// bIgnoreErrors set, an element whose creation throws is skipped silently, and processing
        /// continues with the next one.
        /// </summary>
        public virtual bool CreateTagInsts(UIConfig config, Dictionary<string, StructDef> newStructs, Dictionary<string, TagInst> newTags, bool bForceWritable, bool bIgnoreErrors)
        {
            bool structsCreated = false;

            // A source schema of type Automation means input element names are treated as
            // automation names here. The destination flag works the same way for outputs.
            bool srcIsAMacroName;
            if (SrcSchemaType == SchemaType.Automation)
            {
                srcIsAMacroName = true;
            }
            else
            {
                srcIsAMacroName = false;
            }

            bool destIsAMacroName;
            if (DestSchemaType == SchemaType.Automation)
            {
                destIsAMacroName = true;
            }
            else
            {
                destIsAMacroName = false;
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (element.Name != null)
                {
                    // An element is processed only when it is not two-way and its side is
                    // Automation. Example: an output element with DestSchemaType Automation and
                    // TwoWay false is processed. The same element with TwoWay true is skipped.
                    if (!(element.Input && !element.TwoWay && srcIsAMacroName) &&
                        !(!element.Input && !element.TwoWay && destIsAMacroName))
                    {
                        continue;
                    }

                    // A non-null macro entry means the name is a known macro, so no tag instance
                    // is created for it.
                    if (UIAutomationSchema.GetTagMacroEntry(element.Name) == null)
                    {
                        bool bStructsCreated = false;
                        TagInst tagInst = null;

                        // Try to create the TagInst by path. This will create Structs if necessary.
                        try
                        {
                            // Creation is done by path and can add new struct definitions to
                            // newStructs, which bStructsCreated reports back.
                            tagInst = config.CreateDeviceTagInst(newStructs, newTags, element.Name, true, true, out bStructsCreated);
                        }
                        catch (Exception ex)
                        {
                            // When errors are not ignored, the exception propagates out of the
                            // method, and the remaining elements are not processed.
                            if (!bIgnoreErrors)
                            {
                                throw ex;
                            }
                        }

                        if (tagInst != null)
                        {
                            if (bStructsCreated)
                            {
                                structsCreated = true;
                            }

                            // Output elements are made writable when requested.
                            if (!element.Input && bForceWritable)
                            {
                                tagInst.Writeable = true;
                            }
                        }
                    }
                }
            }

            return structsCreated;
        }

        /// <summary>
        /// Fills the dictionaries through CreateTagInsts, with errors propagating and without
        /// forcing outputs writable. It then queues commands into the composite without executing
        /// them. All struct commands are queued before any tag command. Each item that already
        /// exists by name gets a delete command queued before its create command, so running the
        /// composite replaces it.
        /// </summary>
        public void GetTagInstCommands(CompositeEditCommand compositeCmd, UIConfig config, Dictionary<string, TagInst> newTags, Dictionary<string, StructDef> newStructs)
        {
            CreateTagInsts(config, newStructs, newTags, false, false);

            // Create Struct Defs
            foreach (KeyValuePair<string, StructDef> entry in newStructs)
            {
                // Existence is checked by name in the parent's StructDefs collection. Only an
                // existing name triggers the preceding delete.
                if (entry.Value.Parent.StructDefs.Contains(entry.Value.Name))
                {
                    // If the StructDef (and by proxy, all the TagInst referencing it) already exists, delete them all and reproduce.
                    DeleteStructDefCommand delStructDefCommand = new DeleteStructDefCommand(config, entry.Value.Parent.Name, entry.Value.Name);
                    compositeCmd.AddCommand(delStructDefCommand);
                }

                CreateStructDefCommand createStructDefCommand = new CreateStructDefCommand(config.ConfigVersion, entry.Value.Parent.Name, entry.Value);
                compositeCmd.AddCommand(createStructDefCommand);
            }

            // Create Tags
            foreach (KeyValuePair<string, TagInst> entry in newTags)
            {
                // Same replace pattern for tags, checked by name in the parent's TagInsts
                // collection.
                if (entry.Value.Parent.TagInsts.Contains(entry.Value.Name))
                {
                    // If the TagInst already exists, delete it and reproduce.
                    DeleteTagInstCommand delTagInstCommand = new DeleteTagInstCommand(config, entry.Value.Parent.Name, entry.Value);
                    compositeCmd.AddCommand(delTagInstCommand);
                }

                CreateTagInstCommand createTagInstCommand = new CreateTagInstCommand(config.ConfigVersion, entry.Value.Parent.Name, entry.Value);
                compositeCmd.AddCommand(createTagInstCommand);
            }
        }

        /// <summary>
        /// Returns true as soon as any entry source, entry destination or element name refers to
        /// the device. Null or empty entry names are skipped. Element names are passed to the check
        /// as they are.
        /// </summary>
        public virtual bool CheckForDeviceUsed(string devName)
        {
            // Check MapEntries
            foreach (MapEntry entry in Entries)
            {
                if (!string.IsNullOrEmpty(entry.SrcName) && Util.PathContainsDeviceName(devName, entry.SrcName))
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(entry.DestName) && Util.PathContainsDeviceName(devName, entry.DestName))
                {
                    return true;
                }
            }

            // Check MapElements.
            foreach (MapElement mapEel in MapElements)
            {
                if (Util.PathContainsDeviceName(devName, mapEel.Name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as CheckForDeviceUsed, but for a tag path. bExactMatch is passed through to
        /// decide how the path is compared.
        /// </summary>
        public virtual bool CheckForTagUsed(string tagPath, bool bExactMatch)
        {
            foreach (MapEntry entry in Entries)
            {
                if (!string.IsNullOrEmpty(entry.SrcName) && Util.PathContainsTagName(tagPath, entry.SrcName, bExactMatch))
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(entry.DestName) && Util.PathContainsTagName(tagPath, entry.DestName, bExactMatch))
                {
                    return true;
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (Util.PathContainsTagName(tagPath, element.Name, bExactMatch))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rewrites the device part of every matching entry source, entry destination and element
        /// name. There is no early exit, so every match is renamed. The return value is true if
        /// anything changed.
        /// </summary>
        public virtual bool ChangeElementNames(string oldDevName, string newDevName)
        {
            bool returnVal = false;

            foreach (MapEntry entry in Entries)
            {
                // Handle Src and Dest
                string tempNewName;
                string tempNewSrcName;
                if (entry.SrcName != null && entry.SrcName != null && Util.ChangePathDeviceName(oldDevName, newDevName, entry.SrcName, out tempNewSrcName))
                {
                    returnVal = true;
                    entry.SrcName = tempNewSrcName;
                }

                // DestName is passed without the null or empty guard used on the source side.
                if (Util.ChangePathDeviceName(oldDevName, newDevName, entry.DestName, out tempNewName))
                {
                    returnVal = true;
                    entry.DestName = tempNewName;
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                string tempNewName;
                if (Util.ChangePathDeviceName(oldDevName, newDevName, element.Name, out tempNewName))
                {
                    returnVal = true;
                    element.Name = tempNewName;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Delegates to ChangeElementNames. The config and factory arguments are not used by this
        /// method.
        /// </summary>
        public bool ChangeDeviceName(Config config, UIConfigObjectFactory factory, string oldDevName, string newDevName)
        {
            return ChangeElementNames(oldDevName, newDevName);
        }

        /// <summary>
        /// Double dispatch: the visitor's overload for Map receives this instance.
        /// </summary>
        public void accept(Visitor visitor)
        {
            visitor.visit(this);
        }

        /// <summary>
        /// A schema counts as used if it is the map's source or destination schema. It also counts
        /// if any entry type or element type is XML or XMLFRAGMENT and points at that schema path.
        /// The first hit returns true.
        /// </summary>
        public virtual bool IsSchemaUsedInMap(string uiSchemaPath)
        {
            if (SrcSchemaPath == uiSchemaPath || DestSchemaPath == uiSchemaPath)
            {
                return true;
            }

            foreach (MapEntry entry in Entries)
            {
                if ((entry.SrcType != null && (entry.SrcType.BaseType == Config.BaseType.XML || entry.SrcType.BaseType == Config.BaseType.XMLFRAGMENT) && entry.SrcType.XmlSchemaPath == uiSchemaPath) ||
                    (entry.DestType != null && (entry.DestType.BaseType == Config.BaseType.XML || entry.DestType.BaseType == Config.BaseType.XMLFRAGMENT) && entry.DestType.XmlSchemaPath == uiSchemaPath))
                {
                    return true;
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (element.Type != null)
                {
                    if (element.Type.BaseType == Config.BaseType.XML || element.Type.BaseType == Config.BaseType.XMLFRAGMENT)
                    {
                        if (element.Type.XmlSchemaPath == uiSchemaPath)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Syncs types after a source-schema field changes. Names are matched with string.Compare,
        /// which is culture-sensitive and case-sensitive. When the schema says to ignore array and
        /// struct details, only BaseType is copied onto the existing DataType object. Otherwise, if
        /// the type, struct name or struct members differ, the schema's DataType object itself is
        /// assigned, so the entry then shares it.
        /// </summary>
        public virtual bool UpdateSrcSchemaMapEntries(UISchema schemaEntry)
        {
            bool returnVal = false;

            foreach (MapEntry entry in Entries)
            {
                if (!string.IsNullOrEmpty(entry.SrcName) && schemaEntry.Data != null && string.Compare(entry.SrcName, schemaEntry.Data.Name) == 0)
                {
                    if(schemaEntry.IgnoreArrayAndStructInSrcCompare())
                    {
                        // Mutates the DataType instance the entry already holds, so anything else
                        // holding that same instance sees the new BaseType too.
                        if (entry.SrcType.BaseType != schemaEntry.Data.Type.BaseType)
                        {
                            entry.SrcType.BaseType = schemaEntry.Data.Type.BaseType;
                            returnVal = true;
                        }
                    }
                    else if (!DataType.compareDataTypes(entry.SrcType, schemaEntry.Data.Type) ||
                        entry.SrcType.StructName != schemaEntry.Data.Type.StructName ||
                        (entry.SrcType.StructDef != null && schemaEntry.Data.Type.StructDef != null &&
                            !StructDef.compareMbrs(entry.SrcType.StructDef.StructMbrs, schemaEntry.Data.Type.StructDef.StructMbrs)))
                    {
                        entry.SrcType = schemaEntry.Data.Type;
                        returnVal = true;
                    }
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                // Only input elements are touched, since a source-schema field can only feed
                // inputs.
                if (element.Input && schemaEntry.Data != null && string.Compare(element.Name, schemaEntry.Data.Name) == 0)
                {
                    if(schemaEntry.IgnoreArrayAndStructInSrcCompare())
                    {
                        if (element.Type.BaseType != schemaEntry.Data.Type.BaseType)
                        {
                            element.Type.BaseType = schemaEntry.Data.Type.BaseType;
                            returnVal = true;
                        }
                    }
                    else if (!DataType.compareDataTypes(element.Type, schemaEntry.Data.Type) ||
                        element.Type.StructName != schemaEntry.Data.Type.StructName ||
                        (element.Type.StructDef != null && schemaEntry.Data.Type.StructDef != null &&
                            !StructDef.compareMbrs(element.Type.StructDef.StructMbrs, schemaEntry.Data.Type.StructDef.StructMbrs)))
                    {
                        element.Type = schemaEntry.Data.Type;
                        returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Destination-side counterpart for entry destinations and output elements. It has no
        /// BaseType-only branch, so any difference replaces the whole type reference.
        /// </summary>
        public virtual bool UpdateDestSchemaMapEntries(UISchema schemaEntry)
        {
            bool returnVal = false;

            foreach (MapEntry entry in Entries)
            {
                if (!string.IsNullOrEmpty(entry.DestName) && schemaEntry.Data != null && string.Compare(entry.DestName, schemaEntry.Data.Name) == 0)
                {
                    if (!DataType.compareDataTypes(entry.DestType, schemaEntry.Data.Type) ||
                        entry.DestType.StructName != schemaEntry.Data.Type.StructName ||
                        (entry.DestType.StructDef != null && schemaEntry.Data.Type.StructDef != null &&
                            !StructDef.compareMbrs(entry.DestType.StructDef.StructMbrs, schemaEntry.Data.Type.StructDef.StructMbrs)))
                    {
                        entry.DestType = schemaEntry.Data.Type;
                        returnVal = true;
                    }
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (!element.Input && schemaEntry.Data != null && string.Compare(element.Name, schemaEntry.Data.Name) == 0)
                {
                    if (!DataType.compareDataTypes(element.Type, schemaEntry.Data.Type) ||
                        element.Type.StructName != schemaEntry.Data.Type.StructName ||
                        (element.Type.StructDef != null && schemaEntry.Data.Type.StructDef != null &&
                            !StructDef.compareMbrs(element.Type.StructDef.StructMbrs, schemaEntry.Data.Type.StructDef.StructMbrs)))
                    {
                        element.Type = schemaEntry.Data.Type;
                        returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Syncs source types after a tag instance changes, matching names against the tag's
        /// ShortPath. Besides the general type and struct-name comparison, two binary types of
        /// different ElementSize also count as different. The ElementSize check applies only when
        /// both sides are BinaryDataType.
        /// </summary>
        public virtual bool UpdateSrcSchemaMapEntries(TagInst tagInst)
        {
            bool returnVal = false;

            foreach (MapEntry entry in Entries)
            {
                if (!string.IsNullOrEmpty(entry.SrcName) && string.Compare(entry.SrcName, tagInst.ShortPath) == 0)
                {
                    BinaryDataType bdtype = entry.SrcType as BinaryDataType;
                    BinaryDataType tagInstType = tagInst.Type;
                    if (!DataType.compareDataTypes(entry.SrcType, tagInst.Type) ||
                        entry.SrcType.StructName != tagInst.Type.StructName ||
                        (bdtype != null && tagInstType != null && bdtype.ElementSize != tagInstType.ElementSize))
                    {
                        entry.SrcType = tagInst.Type;
                        returnVal = true;
                    }
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (element.Input && string.Compare(element.Name, tagInst.ShortPath) == 0)
                {
                    BinaryDataType bdtype = element.Type as BinaryDataType;
                    BinaryDataType tagInstType = tagInst.Type;
                    if (!DataType.compareDataTypes(element.Type, tagInst.Type) ||
                        element.Type.StructName != tagInst.Type.StructName ||
                        (bdtype != null && tagInstType != null && bdtype.ElementSize != tagInstType.ElementSize))
                    {
                        element.Type = tagInst.Type;
                        returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Same type sync as UpdateSrcSchemaMapEntries for tags, plus a rewiring step. When an
        /// entry's type before the update was DATETIME and its destination is STRING, a
        /// DATETIME_TO_STR functoid is inserted between them. The entry is redirected into the
        /// functoid's "In" pin. A second entry is created carrying the original destination name
        /// and type together with the functoid's "Out" name.
        /// </summary>
        public virtual bool UpdateLogixSrcSchemaMapEntries(TagInst tagInst)
        {
            bool returnVal = false;

            IList<MapEntry> newEntries = new List<MapEntry>();
            foreach (MapEntry entry in Entries)
            {
                if (!string.IsNullOrEmpty(entry.SrcName) && string.Compare(entry.SrcName, tagInst.ShortPath) == 0)
                {
                    DataType oldType = entry.SrcType;
                    BinaryDataType bdtype = entry.SrcType as BinaryDataType;
                    BinaryDataType tagInstType = tagInst.Type;
                    if (!DataType.compareDataTypes(entry.SrcType, tagInst.Type) ||
                        entry.SrcType.StructName != tagInst.Type.StructName ||
                        (bdtype != null && tagInstType != null && bdtype.ElementSize != tagInstType.ElementSize))
                    {
                        entry.SrcType = tagInst.Type;
                        returnVal = true;
                    }

                    // The test uses oldType, the type before this update, so the rewiring is
                    // driven by what the entry carried previously.
                    if (oldType.BaseType == Config.BaseType.DATETIME && entry.DestType.BaseType == Config.BaseType.STRING)
                    {
                        string typename = "DATETIME_TO_STR";
                        string functoidname = GetUniqueFunctoidName(typename);
                        FunctoidEntry functoidEntry = new FunctoidEntry(this, functoidname, typename);
                        // Shifts indexes to open a slot at the source element's index, and returns
                        // that index. Example: with the source element at index 2, everything at 2
                        // or above moves up by one. The functoid gets index 2, and the rewired
                        // ends use index 3.
                        int newindex = IncrementIndexes(entry);
                        functoidEntry.Index = newindex;
                        functoidEntry.X = 10;
                        functoidEntry.StaticParms.Add("Format", "yyyy-MM-dd HH:mm:ss.fff");
                        functoidEntries.Add(functoidEntry);
                               
                        MapEntry newEntry = new MapEntry(entry.DestName, entry.DestType, functoidEntry.Name + ".Out", entry.DestType);
                        newEntry.SrcIndex = newindex + 1;
                        // Read after IncrementIndexes, so the new entry keeps the destination
                        // index as already shifted.
                        newEntry.DestIndex = entry.DestIndex;

                        newEntries.Add(newEntry);
                        entry.DestName = functoidEntry.Name + ".In";
                        entry.DestType = new DataType(Config.BaseType.DATETIME);
                        // The original entry now ends at the functoid input with a DATETIME type.
                        // Its old destination name and type were copied to the new entry above.
                        entry.DestIndex = newindex + 1;
                    }
                }
            }
            // New entries are added only after the loop, because adding to the list while
            // enumerating it with foreach would throw InvalidOperationException.
            foreach (MapEntry entry in newEntries)
            {
                Entries.Add(entry);
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (element.Input && string.Compare(element.Name, tagInst.ShortPath) == 0)
                {
                    BinaryDataType bdtype = element.Type as BinaryDataType;
                    BinaryDataType tagInstType = tagInst.Type;
                    if (!DataType.compareDataTypes(element.Type, tagInst.Type) ||
                        element.Type.StructName != tagInst.Type.StructName ||
                        (bdtype != null && tagInstType != null && bdtype.ElementSize != tagInstType.ElementSize))
                    {
                        element.Type = tagInst.Type;
                        returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Makes room in the index sequence by incrementing every element, entry source, entry
        /// destination and functoid index that is at or above the source element's index. It
        /// requires an input element matching the entry, because the Index of the GetElement result
        /// is read directly. Entry indexes of -1 are below any element index here, so they keep
        /// acting as wildcards.
        /// </summary>
        private int IncrementIndexes(MapEntry entry)
        {
            int incrementIndex = GetElement(entry, true).Index;

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (element.Index >= incrementIndex)
                {
                    element.Index += 1;
                }
            }

            // Handle equilevel functoids and other entries that connect to/from the same destination.
            foreach (MapEntry item in Entries)
            {
                if (item.SrcIndex >= incrementIndex)
                {
                    item.SrcIndex += 1;
                }
                if (item.DestIndex >= incrementIndex)
                {
                    item.DestIndex += 1;
                }
            }

            foreach (FunctoidEntry functoidEntry in FunctoidEntries)
            {
                if(functoidEntry.Index >= incrementIndex)
                {
                    functoidEntry.Index += 1;
                }
            }

            return incrementIndex;
        }

        /// <summary>
        /// Tries "F#typename_1", then "_2" and so on, until no functoid entry uses the name.
        /// Example: if "F#DATETIME_TO_STR_1" and "_2" exist, "F#DATETIME_TO_STR_3" is returned.
        /// Each attempt rescans the functoid list.
        /// </summary>
        public string GetUniqueFunctoidName(string typename)
        {
            int counter = 1;
            string functoidName = string.Format("F#{0}_{1}", typename, counter);

            bool unique = false;
            while (!unique)
            {
                if (functoidEntries.Any(functoid => functoid.Name == functoidName))
                {
                    counter++;
                    functoidName = string.Format("F#{0}_{1}", typename, counter);
                }
                else
                {
                    unique = true;
                }
            }
            return functoidName;
        }

        /// <summary>
        /// Destination-side counterpart of the tag sync, for entry destinations and output
        /// elements. It uses the same rule that a different ElementSize between binary types counts
        /// as a change.
        /// </summary>
        public virtual bool UpdateDestSchemaMapEntries(TagInst tagInst)
        {
            bool returnVal = false;

            foreach (MapEntry entry in Entries)
            {
                if (!string.IsNullOrEmpty(entry.DestName) && string.Compare(entry.DestName, tagInst.ShortPath) == 0)
                {
                    BinaryDataType bdtype = entry.DestType as BinaryDataType;
                    BinaryDataType tagInstType = tagInst.Type;
                    if (!DataType.compareDataTypes(entry.DestType, tagInst.Type) ||
                        entry.DestType.StructName != tagInst.Type.StructName ||
                        (bdtype != null && tagInstType != null && bdtype.ElementSize != tagInstType.ElementSize))
                    {
                        entry.DestType = tagInst.Type;
                        returnVal = true;
                    }
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (!element.Input && string.Compare(element.Name, tagInst.ShortPath) == 0)
                {
                    BinaryDataType bdtype = element.Type as BinaryDataType;
                    BinaryDataType tagInstType = tagInst.Type;
                    if (!DataType.compareDataTypes(element.Type, tagInst.Type) ||
                        element.Type.StructName != tagInst.Type.StructName ||
                        (bdtype != null && tagInstType != null && bdtype.ElementSize != tagInstType.ElementSize))
                    {
                        element.Type = tagInst.Type;
                        returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Applies a tag rename to entry sources and input elements. The array and struct flags are
        /// passed to Util.ChangePathTagName, which decides whether a name matches and produces the
        /// new name. Every match is renamed.
        /// </summary>
        public virtual bool RenameSrcSchemaMapEntries(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
        {
            bool returnVal = false;

            // Handle Src and Dest
            foreach (MapEntry entry in Entries)
            {
                string tempNewName;
                if (!string.IsNullOrEmpty(entry.SrcName) && Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, entry.SrcName, out tempNewName))
                {
                    // Update the name.
                    entry.SrcName = tempNewName;
                    returnVal = true;
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                string tempNewName;
                if (element.Input && Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, element.Name, out tempNewName))
                {
                    returnVal = true;
                    element.Name = tempNewName;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Destination-side counterpart: renames entry destinations and output elements, using the
        /// same rules.
        /// </summary>
        public virtual bool RenameDestSchemaMapEntries(string oldTagPath, string newTagPath, bool isArray, bool isStruct)
        {
            bool returnVal = false;

            // Handle Src and Dest
            foreach (MapEntry entry in Entries)
            {
                string tempNewName;
                if (!string.IsNullOrEmpty(entry.DestName) && Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, entry.DestName, out tempNewName))
                {
                    // Update the name.
                    entry.DestName = tempNewName;
                    returnVal = true;
                }
            }

            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                string tempNewName;
                if (!element.Input && Util.ChangePathTagName(oldTagPath, newTagPath, isArray, isStruct, element.Name, out tempNewName))
                {
                    returnVal = true;
                    element.Name = tempNewName;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Repoints XML-typed source or destination fields named colName to a new XML schema. A
        /// side is handled only when its schema path equals schemaPath, and both sides are handled
        /// when both match. Only BaseType XML is updated, not XMLFRAGMENT. The DataType objects are
        /// changed in place, and both the schema object and its path are set.
        /// </summary>
        public virtual bool UpdateDBColumnXMLSchemaReferences(string schemaPath, string colName, string oldXMLSchemaPath, UIRootXMLSchema newXmlSchema)
        {
            bool returnVal = false;

            if (SrcSchemaPath == schemaPath)
            {
                foreach (MapEntry entry in Entries)
                {
                    if (!string.IsNullOrEmpty(entry.SrcName) && string.Compare(entry.SrcName, colName) == 0 && entry.SrcType.BaseType == Config.BaseType.XML)
                    {
                        entry.SrcType.XmlSchema = newXmlSchema;
                        entry.SrcType.XmlSchemaPath = newXmlSchema.Path;
                        returnVal = true;
                    }
                }

                // Check MapElements.
                foreach (MapElement element in MapElements)
                {
                    if (element.Input && string.Compare(element.Name, colName) == 0 && element.Type.BaseType == Config.BaseType.XML)
                    {
                        element.Type.XmlSchema = newXmlSchema;
                        element.Type.XmlSchemaPath = newXmlSchema.Path;
                        returnVal = true;
                    }
                }
            }

            if (DestSchemaPath == schemaPath)
            {
                foreach (MapEntry entry in Entries)
                {
                    if (!string.IsNullOrEmpty(entry.DestName) && string.Compare(entry.DestName, colName) == 0 && entry.DestType.BaseType == Config.BaseType.XML)
                    {
                        entry.DestType.XmlSchema = newXmlSchema;
                        entry.DestType.XmlSchemaPath = newXmlSchema.Path;
                        returnVal = true;
                    }
                }

                // Check MapElements.
                foreach (MapElement element in MapElements)
                {
                    if (!element.Input && string.Compare(element.Name, colName) == 0 && element.Type.BaseType == Config.BaseType.XML)
                    {
                        element.Type.XmlSchema = newXmlSchema;
                        element.Type.XmlSchemaPath = newXmlSchema.Path;
                        returnVal = true;
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Moves the map's schema references when an adapter path changes. Each schema path is
        /// split at its last backslash into an adapter path and a schema name. Example:
        /// "\Proj\AdA\Sch" with old "\Proj\AdA" and new "\Proj\AdB" becomes the path
        /// "\Proj\AdB\Sch" and the name "AdB\Sch". The paths must not be null.
        /// </summary>
        public virtual bool CheckForAdapterChange(string oldAdapterPath, string newAdapterPath)
        {
            bool returnVal = false;

            string schemaName;

            // Src
            int slashIndex = SrcSchemaPath.LastIndexOf('\\');
            // A schema path with no backslash has no adapter part and is left unchanged.
            if (slashIndex != -1)
            {
                string chkAdapterPath = SrcSchemaPath.Substring(0, slashIndex);
                schemaName = SrcSchemaPath.Substring(slashIndex + 1);

                if (chkAdapterPath == oldAdapterPath)
                {
                    string adapterName = "";
                    // If the new adapter path has no backslash, adapterName stays empty, and the
                    // schema name becomes "\" followed by the schema name.
                    slashIndex = newAdapterPath.LastIndexOf('\\');
                    if (slashIndex != -1)
                    {
                        adapterName = newAdapterPath.Substring(slashIndex + 1);
                    }

                    returnVal = true;
                    // Assigned through the properties, so the name change raises a
                    // property-changed notification.
                    SrcSchemaPath = newAdapterPath + @"\" + schemaName;
                    SrcSchemaName = adapterName + @"\" + schemaName;
                }
            }

            // Dest
            slashIndex = DestSchemaPath.LastIndexOf('\\');
            if (slashIndex != -1)
            {
                string chkAdapterPath = DestSchemaPath.Substring(0, slashIndex);
                schemaName = DestSchemaPath.Substring(slashIndex + 1);

                if (chkAdapterPath == oldAdapterPath)
                {
                    string adapterName = "";
                    slashIndex = newAdapterPath.LastIndexOf('\\');
                    if (slashIndex != -1)
                    {
                        adapterName = newAdapterPath.Substring(slashIndex + 1);
                    }

                    returnVal = true;
                    DestSchemaPath = newAdapterPath + @"\" + schemaName;
                    DestSchemaName = adapterName + @"\" + schemaName;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Overwrites this map's settings with another map's, writing backing fields so no
        /// notifications are raised. The lists keep their identity but are refilled with the other
        /// map's element, entry and functoid objects themselves. After the call, both maps hold the
        /// same item instances, unlike the copies Clone makes.
        /// </summary>
        public virtual void CopySettings(Map other)
        {
            Name = other.Name;
            project = other.project;
            Parent = other.Parent;

            jsonOptions = other.jsonOptions;

            // Attributes
            m_srcSchemaName = other.m_srcSchemaName;
            m_srcSchemaType = other.m_srcSchemaType;
            SrcSchemaPath = other.SrcSchemaPath;

            m_destSchemaName = other.m_destSchemaName;
            m_destSchemaType = other.m_destSchemaType;
            DestSchemaPath = other.DestSchemaPath;

            // MapElements
            mapElements.Clear();
            other.mapElements.ForEach(elem => mapElements.Add(elem));

            // Entries
            entries.Clear();
            other.entries.ForEach(entry => entries.Add(entry));

            // FunctoidEntries
            FunctoidEntries.Clear();
            other.FunctoidEntries.ForEach(functoid => FunctoidEntries.Add(functoid));
        }

        /// <summary>
        /// Renames and retypes the first input element with this name and index. The connected
        /// entries are updated first, while the element still has its old name. GetEntries matches
        /// on element.Name, so renaming the element first would find none of them.
        /// </summary>
        public virtual void RenameSrcSchemaMapEntry(string oldSrcPath, string newSrcPath, DataType newType, int index)
        {
            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (element.Input && string.Compare(element.Name, oldSrcPath) == 0 && element.Index == index)
                {
                    // Update MapEntries
                    foreach (MapEntry entry in GetEntries(element))
                    {
                        entry.SrcName = newSrcPath;
                        entry.SrcType = newType;
                    }

                    element.Name = newSrcPath;
                    element.Type = newType;
                    // Stops after the first matching element, so only one element and its entries
                    // are changed.
                    break;
                }
            }
        }

        /// <summary>
        /// Destination-side counterpart: the first output element with this name and index, plus
        /// the entries that reach it, are renamed and retyped.
        /// </summary>
        public virtual void RenameDestSchemaMapEntry(string oldDestPath, string newDestPath, DataType newType, int index)
        {
            // Check MapElements.
            foreach (MapElement element in MapElements)
            {
                if (!element.Input && string.Compare(element.Name, oldDestPath) == 0 && element.Index == index)
                {
                    // Update MapEntries
                    foreach (MapEntry entry in GetEntries(element))
                    {
                        entry.DestName = newDestPath;
                        entry.DestType = newType;
                    }

                    element.Name = newDestPath;
                    element.Type = newType;
                    break;
                }
            }
        }

        /// <summary>
        /// Renames and retypes only the first element matching name, index and direction. Connected
        /// entries are left unchanged.
        /// </summary>
        public virtual void RenameMapElement(string oldPath, string newPath, DataType newType, int index, bool input)
        {
            foreach (MapElement element in MapElements)
            {
                if (string.Compare(oldPath, element.Name) == 0 && element.Index == index && element.Input == input)
                {
                    element.Name = newPath;
                    element.Type = newType;
                    break;
                }
            }
        }

        public virtual void RenameParamElement(string oldPath, string newPath, DataType newType, int index)
        {
        }
    }
}
