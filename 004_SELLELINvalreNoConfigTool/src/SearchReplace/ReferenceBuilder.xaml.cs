/*
 * Turns the usages that a ReferenceVisitor collects from a UIConfig into reference view models,
 * with one builder each for tags, database columns, schema entries, parameters, schemas and maps.
 * LoadReferences must run first because it creates the visitor that every Build method reads, and
 * calling it again replaces the results of the earlier walk. The tag, column, schema entry and
 * parameter builders follow one pattern: they flatten path-to-usages dictionaries into (path,
 * usage) pairs, then split them into usages inside maps and all other usages. Map usages of the
 * same item at the same map element are merged into one map view model, which hosts a list of
 * connected items. Every other usage becomes its own view model, with the type chosen by usage
 * kind, while schema references are filtered by schema type through a shared predicate and map
 * references are built one per usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Visitors;

using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public class ReferenceBuilder : IReferenceBuilder
    {
        /// <summary>
        /// Link to configuration the references are built for.
        /// </summary>
        private UIConfig m_config;

        /// <summary>
        /// Set only by LoadReferences and read by every Build method, so it stays null until the
        /// first load, and each load swaps in a fresh walk.
        /// </summary>
        private ReferenceVisitor m_visitor;

        /// <summary>
        /// Only stores the configuration; nothing is collected until LoadReferences is called.
        /// </summary>
        public ReferenceBuilder(UIConfig config)
        {
            m_config = config;
        }

        /// <summary>
        /// Creates a new visitor and lets the configuration drive it through accept, so the
        /// collected usages reflect the configuration at the time of this call; after edits, it
        /// must be called again before building.
        /// </summary>
        public void LoadReferences()
        {
            m_visitor = new ReferenceVisitor();

            m_config.accept(m_visitor);
        }

        /// <summary>
        /// Fills a new list eagerly, so the returned references do not change if LoadReferences
        /// later replaces the visitor.
        /// </summary>
        public IEnumerable<ReferenceViewModel> BuildTagReferences()
        {
            IList<ReferenceViewModel> result = new List<ReferenceViewModel>();

            // Flattens every path's usages into (path, usage) pairs and splits them into at most
            // two groups: true for usages inside a map that are not WHERE clause usages, false for
            // all others. Either group may be absent.
            foreach (var usage in from p in m_visitor.TagUses
                                  from entry in p.Value
                                  let pUsage = new { path = p.Key, usage = entry }
                                  group pUsage by pUsage.usage.UsedInType == ReferenceType.Map && pUsage.usage.UsageType != ReferenceUsage.WHEREClause && pUsage.usage.UsageType != ReferenceUsage.WHEREClause)
            {
                if (usage.Key)
                {
                    // Assumes every usage in this group has a MapElement as UsedObject, because
                    // its Index is read directly. Example: two usages of tag path A in map parent
                    // P at element index 3 with the same usage type become one group, and a third
                    // at index 4 becomes a second group.
                    var grouped = from r in usage let index = (r.usage.UsedObject as MapElement).Index select new { r, index } into a group a.r by new { path = a.r.path, parent = a.r.usage.UsedInPath, index = a.index, type = a.r.usage.UsageType };

                    foreach (var item in grouped)
                    {
                        // Collects one connected item per usage in the group; these are the map
                        // elements linked to the used element.
                        List<ConnectedItem> connectedItems = new List<ConnectedItem>();
                        bool isOutput = item.Key.type == ReferenceUsage.WHEREClause;
                        foreach (var reference in item)
                        {
                            var u = reference.usage;

                            // This map element needs to be part of the connecting item.
                            MapElement element = u.RelatedObject as MapElement;

                            ConnectedItem connection;
                            // If the related object is not a MapElement, an invalid placeholder
                            // keeps the connection visible with the reason "MapElement missing".
                            // Its name comes from the object's ToString, so RelatedObject is
                            // expected to be non-null.
                            if (element != null)
                            {
                                connection = ConnectedItem.Create(element);
                            }
                            else
                            {
                                connection = new ConnectedItem()
                                {
                                    Name = u.RelatedObject.ToString(),
                                    IsValid = false,
                                    ReasonInvalid = "MapElement missing",
                                    ValueType = ItemValueType.Item,
                                    Output = !isOutput
                                };
                            }
                            connectedItems.Add(connection);
                        }

                        // The used map element and the hosting UI object are taken from the first
                        // usage only, because every member of the group shares its path, parent
                        // path, index and type.
                        var current = item.First();
                        MapElement usedMapElem = current.usage.UsedObject as MapElement;

                        var cUI = current.usage.UsedIn;
                        
                        TagMapReferenceVM tag = new TagMapReferenceVM(m_config, usedMapElem, item.Key.parent, cUI, isOutput, connectedItems);
                        // Each connected item gets a back-reference to its owning view model. This
                        // can only be set after construction, because the view model takes the
                        // finished list.
                        connectedItems.ForEach(r => r.Host = tag);
                        result.Add(tag);
                    }
                    // Map groups are fully handled above, so continue skips the per-usage
                    // handling, which applies only to the non-map group.
                    continue;
                }

                {
                    foreach (var reference in usage)
                    {
                        var usage2 = reference.usage;

                        // Each non-map usage becomes at most one view model, chosen by its usage
                        // type.
                        switch (usage2.UsageType)
                        {
                            case ReferenceUsage.MessagePathLink:
                                {
                                    TagInst ti = usage2.UsedObject as TagInst;
                                    MessagePath mp = usage2.RelatedObject as MessagePath;

                                    // A link usage without a MessagePath as related object adds
                                    // nothing; break leaves only the switch, so the loop goes on
                                    // with the next usage.
                                    if (mp == null)
                                        break;

                                    // The tag instance is passed when available; otherwise the
                                    // view model is built from the tag path alone.
                                    if (ti != null)
                                    {
                                        result.Add(new TagHandshakingReferenceVM(m_config, ti, usage2.UsedInPath, usage2.UsedIn, mp.Name));
                                    }
                                    else
                                    {
                                        result.Add(new TagHandshakingReferenceVM(m_config, reference.path, usage2.UsedInPath, usage2.UsedIn, mp.Name));
                                    }
                                }
                                break;
                            case ReferenceUsage.WHEREClause:
                                {
                                    MapElement me = usage2.UsedObject as MapElement;
                                    
                                    // Looks up the WHERE entry of the hosting message path whose
                                    // expression is this tag path and whose map destination name
                                    // equals the related object. Its operator and column feed the
                                    // view model, so a matching entry is expected to exist.
                                    WhereClauseEntry entry = (usage2.UsedIn as MessagePath).ConvertWhereSchemaToWhereEntries().FirstOrDefault((rc) => rc.Expression == reference.path && rc.MapDestName == usage2.RelatedObject as string);

                                    result.Add(new TagWhereReferenceVM(m_config, me, usage2.UsedInPath, usage2.UsedIn, entry.Op, entry.Column));
                                }
                                break;
                            default:
                                {
                                    // Falls back in three steps: a TagInst with its usage text,
                                    // then a MapElement without usage text, then only the path
                                    // with usage text.
                                    TagInst ti = usage2.UsedObject as TagInst;
                                    if (ti != null)
                                    {
                                        result.Add(new TagReferenceViewModel(m_config, ti, usage2.UsedInPath, usage2.UsedIn, usage2.UsedInType, usage2.Usage, usage2.UsageType));
                                    }
                                    else
                                    {
                                        MapElement me = usage2.UsedObject as MapElement;
                                        if (me != null)
                                        {
                                            result.Add(new TagReferenceViewModel(m_config, me, usage2.UsedInPath, usage2.UsedIn, usage2.UsedInType, usage2.UsageType));
                                        }
                                        else
                                        {
                                            result.Add(new TagReferenceViewModel(m_config, reference.path, usage2.UsedInPath, usage2.UsedIn, usage2.UsedInType, usage2.Usage, usage2.UsageType));
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            return result;
        }

        public IEnumerable<ReferenceViewModel> BuildColumnReferences()
        {
            IList<ReferenceViewModel> result = new List<ReferenceViewModel>();
            // Uses the same split and grouping as the tag builder, applied to DBColUses.
            foreach (var usage in from p in m_visitor.DBColUses
                                  from entry in p.Value
                                  let pUsage = new { path = p.Key, usage = entry }
                                  group pUsage by pUsage.usage.UsedInType == ReferenceType.Map && pUsage.usage.UsageType != ReferenceUsage.WHEREClause && pUsage.usage.UsageType != ReferenceUsage.WHEREClause)
            {
                if (usage.Key)
                {
                    // Groups by path, parent path, element index and usage type, exactly as for
                    // tags, so each column used at one map element gives one view model.
                    var grouped = from r in usage
                                  let index = (r.usage.UsedObject as MapElement).Index
                                  select new { r, index } into a
                                  group a.r by new
                                  {
                                      path = a.r.path,
                                      parent = a.r.usage.UsedInPath,
                                      index = a.index,
                                      type = a.r.usage.UsageType
                                  };

                    foreach (var item in grouped)
                    {
                        List<ConnectedItem> connectedItems = new List<ConnectedItem>();
                        bool isOutput = item.Key.type == ReferenceUsage.WHEREClause;
                        foreach (var reference in item)
                        {
                            var u = reference.usage;

                            // This map element needs to be part of the connecting item.
                            MapElement element = u.RelatedObject as MapElement;

                            // Same placeholder rule as for tags: a non-MapElement related object
                            // becomes an invalid connected item named by its ToString.
                            ConnectedItem connection;
                            if (element != null)
                            {
                                connection = ConnectedItem.Create(element);
                            }
                            else
                            {
                                connection = new ConnectedItem()
                                {
                                    Name = u.RelatedObject.ToString(),
                                    IsValid = false,
                                    ReasonInvalid = "MapElement missing",
                                    ValueType = ItemValueType.Item,
                                    Output = !isOutput
                                };
                            }
                            connectedItems.Add(connection);
                        }

                        var current = item.First();
                        MapElement usedMapElem = current.usage.UsedObject as MapElement;

                        var cUI = current.usage.UsedIn;

                        // Unlike the tag view model, the column view model also receives the
                        // column path from the group key.
                        ColumnMapReferenceVM col = new ColumnMapReferenceVM(m_config, item.Key.path, usedMapElem, item.Key.parent, cUI, isOutput, connectedItems);
                        connectedItems.ForEach(r => r.Host = col);
                        result.Add(col);
                    }
                    continue;
                }
                foreach (var reference in usage)
                {
                    var usage2 = reference.usage;
                    switch (usage2.UsageType)
                    {
                        case ReferenceUsage.WHEREClause:
                            {
                                // The referenced schema may be null. Whether it exists is passed
                                // to the view model, and the column type comes from the WHERE
                                // entry instead.
                                UISchema referencedSchema = usage2.UsedObject as UISchema;
                                MessagePath mp = usage2.UsedIn as MessagePath;

                                // Takes the part of the column path that StringUtility.Last
                                // returns for the backslash separator. It is matched against each
                                // WHERE entry's Column.
                                string colName = StringUtility.Last(reference.path, "\\");

                                // Selects the WHERE entry for this column whose expression equals
                                // the related object. Its column type, destination name, operator
                                // and expression are all read, so a match is expected.
                                WhereClauseEntry entry = mp.ConvertWhereSchemaToWhereEntries().FirstOrDefault((rc) => rc.Column == colName && rc.Expression == usage2.RelatedObject as string);

                                var col = new ColumnWhereReferenceVM(m_config, reference.path, entry.ColumnType, entry.MapDestName, referencedSchema != null, usage2.UsedInPath, usage2.UsedIn, entry.Op, entry.Expression);

                                result.Add(col);
                            }
                            break;
                        case ReferenceUsage.ORDERBYClause:
                            {
                                UISchema referencedSchema = usage2.UsedObject as UISchema;
                                MessagePath mp = usage2.UsedIn as MessagePath;

                                string colName = StringUtility.Last(reference.path, "\\");

                                // The data type is null when no schema is referenced, because of
                                // the null-conditional access.
                                DataType dataType = referencedSchema?.Data.Type;

                                // The related object is passed as a string, which is null if it is
                                // not one.
                                var col = new ColumnOrderByReferenceVM(m_config, reference.path, dataType, referencedSchema != null, usage2.UsedInPath, mp, usage2.RelatedObject as string);
                                result.Add(col);
                            }
                            break;
                            {
                                MapElement me = usage2.UsedObject as MapElement;

                                var col = new ColumnReferenceVM(m_config, reference.path, me, usage2.UsedInPath, usage2.UsedIn, usage2.Usage, usage2.UsageType);
                                result.Add(col);
                            }
                            break;
                    }
                }
            }

            return result;
        }

        public IEnumerable<ReferenceViewModel> BuildSchemaEntryReferences()
        {
            IList<ReferenceViewModel> result = new List<ReferenceViewModel>();
            // Ascii, binary and XML schema entry usages are concatenated and treated as one
            // source, so the same path can appear once per dictionary.
            foreach (var usage in from p in m_visitor.AsciiSchemaEntryUses.Concat(m_visitor.BinarySchemaEntryUses).Concat(m_visitor.XMLSchemaElementUses)
                                  from entry in p.Value
                                  let pUsage = new { path = p.Key, usage = entry }
                                  group pUsage by pUsage.usage.UsedInType == ReferenceType.Map && pUsage.usage.UsageType != ReferenceUsage.WHEREClause && pUsage.usage.UsageType != ReferenceUsage.WHEREClause)
            {
                if (usage.Key)
                {
                    // Groups map usages exactly as the tag and column builders do.
                    var grouped = from r in usage
                                  let index = (r.usage.UsedObject as MapElement).Index
                                  select new { r, index } into a
                                  group a.r by new
                                  {
                                      path = a.r.path,
                                      parent = a.r.usage.UsedInPath,
                                      index = a.index,
                                      type = a.r.usage.UsageType
                                  };

                    foreach (var item in grouped)
                    {
                        List<ConnectedItem> connectedItems = new List<ConnectedItem>();
                        bool isOutput = item.Key.type == ReferenceUsage.WHEREClause;
                        foreach (var reference in item)
                        {
                            var u = reference.usage;
                            
                            // This map element needs to be part of the connecting item.
                            MapElement element = u.RelatedObject as MapElement;

                            ConnectedItem connection;
                            if (element != null)
                            {
                                connection = ConnectedItem.Create(element);
                            }
                            else
                            {
                                connection = new ConnectedItem()
                                {
                                    Name = u.RelatedObject.ToString(),
                                    IsValid = false,
                                    ReasonInvalid = "MapElement missing",
                                    ValueType = ItemValueType.Item,
                                    Output = !isOutput
                                };
                            }
                            connectedItems.Add(connection);
                        }

                        var current = item.First();
                        MapElement usedMapElem = current.usage.UsedObject as MapElement;

                        var cUI = current.usage.UsedIn;

                        // One view model per path, parent, index and type, with the connected
                        // items as its connections.
                        SchemaEntryMapReferenceVM entry = new SchemaEntryMapReferenceVM(m_config, item.Key.path, usedMapElem, item.Key.parent, cUI, isOutput, connectedItems);
                        connectedItems.ForEach(r => r.Host = entry);
                        result.Add(entry);
                    }
                    continue;
                }
                foreach (var reference in usage)
                {
                    var usage2 = reference.usage;

                    // In the non-map group, only WHERE clause usages produce a view model; all
                    // other usage types are ignored.
                    switch (usage2.UsageType)
                    {
                        case ReferenceUsage.WHEREClause:
                            {
                                MapElement me = usage2.UsedObject as MapElement;

                                var entry = new SchemaEntryReferenceVM(m_config, reference.path, me, usage2.UsedInPath, usage2.UsedIn, usage2.Usage, usage2.UsageType);
                                result.Add(entry);
                            }
                            break;
                    }
                }
            }

            return result;
        }

        public IEnumerable<ReferenceViewModel> BuildParameterReferences()
        {
            IList<ReferenceViewModel> result = new List<ReferenceViewModel>();
            // For parameters, the non-map group is defined by EndpointResponseTag instead of WHERE
            // clause usages.
            foreach (var usage in from p in m_visitor.ParameterUses
                                  from entry in p.Value
                                  let pUsage = new { path = p.Key, usage = entry }
                                  group pUsage by pUsage.usage.UsedInType == ReferenceType.Map && pUsage.usage.UsageType != ReferenceUsage.EndpointResponseTag)
            {
                if (usage.Key)
                {
                    // Unlike the other builders, usage type is not part of the group key, so
                    // different usage types at the same path, parent and index share one view
                    // model.
                    var grouped = from r in usage
                                  let index = (r.usage.UsedObject as MapElement).Index
                                  select new { r, index } into a
                                  group a.r by new
                                  {
                                      path = a.r.path,
                                      parent = a.r.usage.UsedInPath,
                                      index = a.index
                                  };

                    foreach (var item in grouped)
                    {
                        List<ConnectedItem> connectedItems = new List<ConnectedItem>();
                        foreach (var reference in item)
                        {
                            var u = reference.usage;

                            // This map element needs to be part of the connecting item.
                            MapElement element = u.RelatedObject as MapElement;
                            // Output is decided per usage here, because one group can mix usage
                            // types.
                            bool isOutput = reference.usage.UsageType == ReferenceUsage.WHEREClause;

                            ConnectedItem connection;
                            if (element != null)
                            {
                                // A real map element is wrapped through the constructor instead of
                                // ConnectedItem.Create, with Output set explicitly.
                                connection = new ConnectedItem(element) { Output = isOutput };
                            }
                            else
                            {
                                connection = new ConnectedItem()
                                {
                                    Name = u.RelatedObject.ToString(),
                                    IsValid = false,
                                    ReasonInvalid = "MapElement missing",
                                    ValueType = ItemValueType.Item,
                                    Output = isOutput
                                };
                            }
                            connectedItems.Add(connection);
                        }

                        var current = item.First();
                        MapElement usedMapElem = current.usage.UsedObject as MapElement;
                        
                        var cUI = current.usage.UsedIn;
                        
                        // The parameter map view model takes no output flag; direction is carried
                        // only by each connected item.
                        Parameters.ParameterMapReferenceVM entry = new Parameters.ParameterMapReferenceVM(m_config, item.Key.path, usedMapElem, item.Key.parent, cUI, connectedItems);
                        connectedItems.ForEach(r => r.Host = entry);
                        result.Add(entry);
                    }
                    continue;
                }

                foreach (var reference in usage)
                {
                    var usage2 = reference.usage;
                    // Only endpoint response usages produce a view model in the non-map group.
                    if (usage2.UsageType == ReferenceUsage.EndpointResponseTag)
                    {
                        MapElement me = usage2.UsedObject as MapElement;

                        var entry = new Parameters.ParameterReferenceVM(m_config, reference.path, me, usage2.UsedInPath, usage2.UsedIn, usage2.Usage, usage2.UsageType);
                        result.Add(entry);
                    }
                }
            }

            return result;
        }

        public IEnumerable<ReferenceViewModel> BuildAllSchemaReferences()
        {
            // A predicate that always returns true keeps every schema usage whose used object is a
            // UISchema.
            return _BuildSchemaReferences((schema) => true);
        }

        public IEnumerable<ReferenceViewModel> BuildSchemaReferences()
        {
            // Keeps schemas that are neither database tables nor procedures.
            return _BuildSchemaReferences((schema) => schema.SchemaType != SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Database && schema.SchemaType != SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Prototype);
        }
        public IEnumerable<ReferenceViewModel> BuildTableReferences()
        {
            // Database tables and views.
            return _BuildSchemaReferences((schema) => schema.SchemaType == SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Database);
        }
        public IEnumerable<ReferenceViewModel> BuildProcedureReferences()
        {
            // Database procedures (prototypes).
            return _BuildSchemaReferences((schema) => schema.SchemaType == SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Prototype);
        }

        /// <summary>
        /// Flattens SchemaUses into (path, usage) pairs, keeps those that pass the filter, and
        /// builds one view model each. ToArray evaluates the query right away against the current
        /// visitor.
        /// </summary>
        private IEnumerable<ReferenceViewModel> _BuildSchemaReferences(Func<UISchema, bool> condition)
        {
            ReferenceViewModel[] topLevel = (from s in m_visitor.SchemaUses
                                             from entry in s.Value
                                             let use = new Pair<string, ReferenceVisitor.CUsage>(s.Key, entry)
                                             where _IncludeSchemaReference(use, condition)
                                             select _BuildSchemaReference(use)).ToArray();

            return topLevel;
        }
        
        /// <summary>
        /// The type check runs first, and because &amp;&amp; short-circuits, the predicate only
        /// ever receives a non-null UISchema.
        /// </summary>
        private bool _IncludeSchemaReference(Pair<string, ReferenceVisitor.CUsage> usage, Func<UISchema, bool> condition)
        {
            return (usage.Second.UsedObject is UISchema) && condition.Invoke(usage.Second.UsedObject as UISchema);
        }

        /// <summary>
        /// Only called for usages that passed _IncludeSchemaReference, so the cast here yields a
        /// schema. The path key is passed as the schema path together with its schema type.
        /// </summary>
        private ReferenceViewModel _BuildSchemaReference(Pair<string, ReferenceVisitor.CUsage> usage)
        {
            UISchema schema = usage.Second.UsedObject as UISchema;

            ReferenceViewModel tag = new Schemas.SchemaReferenceVM(m_config, usage.First, schema.SchemaType, usage.Second.UsedInPath, usage.Second.UsedIn, usage.Second.Usage, usage.Second.UsageType);
            return tag;
        }

        /// <summary>
        /// Builds one map view model per map usage, with no grouping or filtering.
        /// </summary>
        public IEnumerable<ReferenceViewModel> BuildMapReferences()
        {
            IList<ReferenceViewModel> result = new List<ReferenceViewModel>();
            foreach (var usage in from s in m_visitor.MapUses from entry in s.Value select new { s, entry })
            {
                
                var u = usage.entry;
                
                // The used object is passed as a Map, which is null if the usage refers to some
                // other object.
                Map map = u.UsedObject as Map;

                Maps.MapReferenceVM tag = new Maps.MapReferenceVM(m_config, usage.s.Key, map, u.UsedInPath, u.UsedIn, u.Usage, u.UsageType);
                result.Add(tag);
            }
            return result;
        }
    }
}
