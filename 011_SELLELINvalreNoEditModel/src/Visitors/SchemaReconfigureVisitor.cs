using System.Collections.Generic;

using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;

using log4net;
using System;
using SELLELIN.valreNo.EditModel.EvriRoUtils;


namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// Collects map and message path edits that follow from a change to one UI schema. The caller
    /// runs compositeCmd afterwards; this visitor changes nothing itself.
    /// </summary>
    public class SchemaReconfigureVisitor : Visitor
    {
        protected UISchema schema = null;
        protected UIConfig config;

        /// <summary>
        /// Add all the commands that result from doing schema reconfigure here
        /// The calling routine can then do EditCommands.DoCommand(cmd) to perform all the tasks
        /// </summary>
        public CompositeEditCommand compositeCmd;

        /// <summary>
        /// We keep a memory of all the modified paths so that multiple visits to the same path
        /// does not result is multiple copies of the same path being added to the command list
        /// </summary>
        protected Dictionary<string, MessagePath> modifiedPaths = new Dictionary<string, MessagePath>();

        /// <summary>
        /// The command carries the config version taken at construction, so later config edits
        /// before running it give a stale version.
        /// </summary>
        public SchemaReconfigureVisitor(UIConfig config, UISchema schema)
        {
            this.config = config;
            this.compositeCmd = new CompositeEditCommand(config.ConfigVersion);
            this.schema = schema;
        }
        public override void visit(Map map)
        {
            // Works on a clone so the live map stays unchanged until the command runs.
            Map cloneMap = map.Clone() as Map;
            if (schema.UpdateSchemaEntriesInMap(cloneMap)) // new map created because it has changed
            {
                EditMapCommand cmd = new EditMapCommand(this.config.ConfigVersion, cloneMap.Project.Name, map, cloneMap);
                this.compositeCmd.AddCommand(cmd);

                // note that Schema changed cascades to message path changes because Schema in Map used in SQL
                try
                {
                    // Fills modifiedPaths, which is keyed by path, so several maps feeding one
                    // message path give one entry rather than duplicates.
                    this.config.GenerateDependentMessagePathSchemas(cloneMap.Project.Name, cloneMap.Path, cloneMap,
                     modifiedPaths, false);
                }
                catch (Exception)
                {
                    // do nothing -- this will be accounted for later in UpdateProjectSchemasVisitor
                  
                }

            }
        }

        /// <summary>
        /// Must run after every map has been visited, so each message path gets one command holding
        /// all of its changes, queued after the map commands.
        /// </summary>
        public override void postVisit(Config config)
        {
            // now we add all of the message path modifications :-- these need to be done after the fact
            // because they may depend on map schema type changes, for an in-place schema update
            foreach (KeyValuePair<string, MessagePath> kp in modifiedPaths)
            {
                MessagePath newPath = kp.Value;
                // The config's current path is the old state; the collected clone is the new
                // state.
                MessagePath path = this.config.ResolveMessagePath(newPath.Path);
                EditMessagePathCommand editPathCmd = new EditMessagePathCommand(this.config, newPath.Project.Name, path, newPath);
                compositeCmd.AddCommand(editPathCmd);
            }
        }
    }
}
