using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;


namespace SELLELIN.valreNo.EditModel.Visitors
{
    /// <summary>
    /// This visitor is used when changing the name of a project from A to B.
    /// </summary>
    /// <remarks>
    /// In the configuration, references to A must be updated to refer to B, and we generate commands for doing that.
    /// </remarks>
    public class RenameProjectCmdsVisitor : Visitor
    {
        public readonly CompositeEditCommand CompositeCmd;
        public readonly string NewProjectName;
        private readonly int _configVersion;
        private readonly Config _config;

        public RenameProjectCmdsVisitor(Config config, string newProjectName)
        {
            _config = config;
            NewProjectName = newProjectName;
            _configVersion = config.ConfigVersion;
            CompositeCmd = new CompositeEditCommand(_configVersion); // save in member accessed outside class
        }

        /// <summary>
        /// Runs after the project's children have been visited, so their commands see the old
        /// project name through their own paths. The lookup by the old name must happen before the
        /// rename, or the config copy would not be found.
        /// </summary>
        public override void postVisit(Project project)
        {
            // so clone project at current config position
            var p = _config.Projects[project.Name];
            // Renaming the visited object in place makes it the new state of the edit command,
            // while p stays the current config object.
            project.Name = NewProjectName;
            var cmd = new EditProjectCommand(_configVersion,p, project);
            CompositeCmd.AddCommand(cmd);

            // clear all child object collections for consistency
            // note that removing project in cmd clears out old tag microDevice references 
            // and adding project in cmd reinitializes from new project path definition

            // clear generates no edit commands
            // note that adapters are in devtree and may be preserved
            project.Adapters.Clear();
            // Only the visited tree's collections are emptied; each child has already queued its
            // own edit command, so nothing is lost here.
            project.Maps.Clear();
            project.MessagePaths.Clear();
            project.Schemas.Clear();
            project.UISchemas.Clear();
            project.UITablesAndViews.Clear();
            project.UIPrototypes.Clear();

        }


        /// <summary>
        /// Runs before triggers and endpoints are visited, so the adapter command is queued ahead
        /// of theirs.
        /// </summary>
        public override void preVisit(Adapter adapter)
        {
            // get config adapter to clone and change project name
            var a = _config.ResolveAdapter(adapter.Path);
            // a is the adapter as it stands in the config; adapter is the copy being changed.
            var cmd = new EditAdapterCommand(_config, a.Project.Name, a, adapter);
            CompositeCmd.AddCommand(cmd);
        }

        /// <summary>
        /// Clearing here, after triggers and endpoints were visited, keeps their commands queued
        /// while the adapter copy carries no children of its own.
        /// </summary>
        public override void postVisit(Adapter adapter)
        {
            // so clear child object collections for consistency 
            // note that removing adapter in cmd clears out old tag microDevice references 
            // and adding it in cmd reinitializes from new adapter path definition
            // note that triggers and endpoints use child adapter reference path member for setting not adding
            adapter.Triggers.Clear();
            adapter.Endpoints.Clear();
        }


        public override void visit(Trigger trigger)
        {
            var t = _config.ResolveTrigger(trigger.Path);
            // Uses the trigger's adapter path rather than a project name, so the command places
            // the trigger under its adapter.
            var cmd = new EditTriggerCommand(_configVersion, trigger.Adapter.Path, t, trigger);
            CompositeCmd.AddCommand(cmd);
        }
        public override void visit(Endpoint endpoint)
        {
            var e = _config.ResolveEndpoint(endpoint.Path);
            var cmd = new EditEndpointCommand(_config, endpoint.Adapter.Path, e, endpoint);
            CompositeCmd.AddCommand(cmd);
        }


        public override void visit(Map map)
        {
            var m = _config.ResolveMap(map.Path);
            var cmd = new EditMapCommand(_configVersion, map.Project.Name, m, map);
            CompositeCmd.AddCommand(cmd);
        }


        public override void visit(MessagePath path)
        {
            var p = _config.ResolveMessagePath(path.Path);
            var cmd = new EditMessagePathCommand(_config, path.Project.Name, p, path);
            CompositeCmd.AddCommand(cmd);

        }
        public override void visit(UISchema uiSchema)
        {
            // Resolves by path and schema type because tables or views and prototypes sit in
            // different lists.
            var s = _config.ResolveUISchemaUsingType(uiSchema.Path, uiSchema.SchemaType);
            // skip orphans in dev tasks as their projects no longer exist
            if (s == null) return;
            // note that orphans are technically in UITablesAndViews lists and not in prototypes
            // a defensive reload will move them to the prototypes list instead
            var schemaType = ((uiSchema.SchemaType == SchemaType.Prototype) ? SchemaGroup.Prototype : SchemaGroup.TableOrView);
            // Prototype schemas go to the prototype group; every other schema type is treated as a
            // table or view.
            var cmd = new EditUISchemaCommand(_config, uiSchema.Project.Name, schemaType, s, uiSchema);
            CompositeCmd.AddCommand(cmd);
        }
    }
}
