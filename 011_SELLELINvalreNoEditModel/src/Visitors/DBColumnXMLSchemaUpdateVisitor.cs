using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// DB XML columns are typically of type UIRootXMLSchema, and can not be both a Text column and XML
    /// column.  This visitor modifies the type of XML schema for references to this type that already
    /// exist.  Checks all maps, prototypes, mappath templates, and triggers that have dependencies
    /// to this schema.
    /// </summary>
    public class DBColumnXMLSchemaUpdateVisitor : Visitor {
        protected UIConfig config;
        protected string schemaPath;   // path of the schema the xml column resides in
        protected string colName;      // column name from the schema
        protected string oldXMLSchemaPath;   // type of the root Schema under which the XMLRoot() functions associated with this column are found

        protected UIRootXMLSchema newXmlSchema;     // type of the schema associated with the XMLRoot functions in conversions.

        private Dictionary<string, Trigger> dependentTriggers = new Dictionary<string, Trigger>();
        protected Dictionary<string, MessagePath> modifiedPaths = new Dictionary<string, MessagePath>();

        public CompositeEditCommand compositeCmd;

        public DBColumnXMLSchemaUpdateVisitor(UIConfig config, string schemaPath, string colName, string oldXMLSchemaPath, UIRootXMLSchema newXmlSchema) {
            this.config = config;
            this.compositeCmd = new CompositeEditCommand(this.config.ConfigVersion);
            this.schemaPath = schemaPath;
            this.colName = colName;
            this.oldXMLSchemaPath = oldXMLSchemaPath;
            this.newXmlSchema = newXmlSchema;
        }

        public override void visit(Map map)
        {
            // The clone is taken before the update so the edit command carries both the new and
            // the original state.
            Map orgMap = map.Clone() as Map;
            if(map.UpdateDBColumnXMLSchemaReferences(schemaPath, colName, oldXMLSchemaPath, newXmlSchema))
            {
                EditMapCommand cmd = new EditMapCommand(config.ConfigVersion, orgMap.Project.Name, map, orgMap);
                this.compositeCmd.AddCommand(cmd);

                // Get any messagepath templates that are associated with this map,
                //    this could cause referenced schemas to no longer be valid (e.g. don't support some XML conversions anymore)
                Dictionary<string, MessagePath> usedPaths = new Dictionary<string, MessagePath>();
                // Only maps that actually changed pull in their message path templates and
                // triggers.
                config.GenerateDependentMessagePathSchemas(orgMap.Project.Name, orgMap.Path, orgMap, usedPaths, false);

                // Get any triggers that are associated those messagepath templates
                foreach(KeyValuePair<string, MessagePath> usedPath in usedPaths)
                {
                    foreach(KeyValuePair<string, Trigger> trigAndPath in config.GetMessagePathTriggers(new UIConfigObjectFactory(), orgMap.Project.Name, usedPath.Value.Path, usedPath.Value))
                    {
                        // The check uses the key returned with the trigger but stores under the
                        // trigger's own path, so the two are assumed to match for duplicates to be
                        // skipped.
                        if(!this.dependentTriggers.ContainsKey(trigAndPath.Key))
                        {
                            this.dependentTriggers.Add(trigAndPath.Value.Path, trigAndPath.Value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Trigger edits are queued after all map edits; the trigger is passed as both new and old
        /// since only its dependent schemas need regenerating.
        /// </summary>
        public override void postVisit(Config config)
        {
            // Once the visitor has completed visiting all maps, then update any triggers associated with those maps.
            foreach(KeyValuePair<string, Trigger> trigAndPath in this.dependentTriggers)
            {
                EditTriggerCommand cmd = new EditTriggerCommand(this.config.ConfigVersion, trigAndPath.Value.Adapter.Path, trigAndPath.Value, trigAndPath.Value);
                this.compositeCmd.AddCommand(cmd);
            }
        }
    }
}
