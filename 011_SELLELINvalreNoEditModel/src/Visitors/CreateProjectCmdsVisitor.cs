using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.Visitors {
    /// <summary>
    /// This visitor visits all the objects in a configuration and creates the set of commands
    /// to replicate that configuration.
    /// </summary>
    public class CreateProjectCmdsVisitor : Visitor {
        private int configVersion;
        public CompositeEditCommand compositeCmd;
        public bool Invalid = false;

        private Config config;
        private string projectName;
        public string ProjectName {
            get { return projectName; }
            set { projectName = value; }
        }

        private Project m_project;

        private string adapterPath = null;      // holds path of adapter object is added to.
        /// <summary>
        /// Next candidate for event trigger message instance IDs; advances past every ID handed out
        /// or found taken, so IDs are never reused within one import.
        /// </summary>
        private int uniqueMsgInsg = 1024;
        /// <summary>
        /// This overload also queues an audit log command first, so it runs before any create
        /// command.
        /// </summary>
        public CreateProjectCmdsVisitor(Config config, string newProjectName) {
            this.config = config;
            this.configVersion = config.ConfigVersion;
            compositeCmd = new CompositeEditCommand(configVersion);
            compositeCmd.AddCommand(new LogMessageEditCommand(configVersion, LogType.AUDIT, "Importing project: " + newProjectName));
        }
        
        public CreateProjectCmdsVisitor(Config config) {
            this.config = config;
            this.configVersion = config.ConfigVersion;
            compositeCmd = new CompositeEditCommand(configVersion);
        }

        /// <summary>
        /// Called when V7 config was migrated to V8.  Must assign project to children that are processed in 
        /// this visitor
        /// </summary>
        /// <param name="project"></param>
        public void SetProject(Project project) {
            this.m_project = project;
        }

        public override void preVisit(Project project) {
            CreateProjectCommand cmd = new CreateProjectCommand(configVersion, project);
            compositeCmd.AddCommand(cmd);
            projectName = project.Name;
            // Adapters, maps, UI schemas and paths visited later take this reference, so the
            // project must be visited before its children.
            this.m_project = project; // need this in case others being created, they need project reference
        }

        /// <summary>
        /// Clearing after the visit keeps the create-project command from also carrying the
        /// children that get their own commands.
        /// </summary>
        public override void postVisit(Project project)
        {
            // The project has already gotten these children created so just clear them out
            // Clients of this visitor will use the commands to create the resources.
            project.Adapters.Clear();
            project.Maps.Clear();
            project.MessagePaths.Clear();
            project.Schemas.Clear();
            project.UISchemas.Clear();
            project.UITablesAndViews.Clear();
            project.UIPrototypes.Clear();
        }

        public override void preVisit(Adapter adapter) {
            adapter.Project = m_project;
            CreateAdapterCommand cmd = new CreateAdapterCommand(config.ConfigVersion, projectName, adapter);
            compositeCmd.AddCommand(cmd);
            // Triggers and endpoints are created under the most recently visited adapter, so they
            // must be visited between that adapter's pre and post visit.
            this.adapterPath = adapter.Path;
        }

        public override void postVisit(Adapter adapter)
        {
            // The adapter has already gotten these children created so just clear them out
            // Clients of this visitor will use the commands to create the resources.
            adapter.Triggers.Clear();
            adapter.Endpoints.Clear();
        }

		/// <summary>
		/// Derived from AGSCR-19.
		/// For Event triggers not managed by an Event Stream the MsgInstID needs to be unique
		/// across the entire Config, even when the trigger is deleted.
		/// The Add/Edit event triggers dialog seems to do this, but not the project import.
		/// This code base does not have access to the ConfigHash.
		/// Instead, select the first available ID from a starting value of 1024.
		/// Starting at 1024 and ending at 4095.  Values 4096 - 65535 are utilized by Event Streams
		/// </summary>
		/// <param name="trigger"></param>
		public override void visit(Trigger trigger) {
            GetUniqueEventMsgId(trigger);
            CreateTriggerCommand cmd = new CreateTriggerCommand(configVersion, adapterPath, trigger);
            compositeCmd.AddCommand(cmd);
        }

        /// <summary>
        /// Only event-type PLC triggers get a new ID; all others keep theirs.
        /// </summary>
        private void GetUniqueEventMsgId(Trigger trigger) {
            PLCTrigger plcTrigger = trigger as PLCTrigger;
            if (plcTrigger == null) return;
            if (plcTrigger.Type != TriggerType.Event)return;

            // Each candidate costs a full walk of the config. Once 4095 is passed the visitor is
            // marked invalid and the trigger keeps its old ID, though its create command is still
            // added.
            while (uniqueMsgInsg < 4096) {
                ValidateEventMsgInstIdVisitor msgIdVisitor = new ValidateEventMsgInstIdVisitor(null, uniqueMsgInsg);
                this.config.accept(msgIdVisitor);
                if (msgIdVisitor.IdIsUnique) {
                    plcTrigger.MsgInstID = uniqueMsgInsg;
                    uniqueMsgInsg++;
                    return;
                }
                uniqueMsgInsg++;
            }

            Invalid = true;
        }

        public override void visit(Endpoint endpoint) {
            CreateEndpointCommand cmd = new CreateEndpointCommand(configVersion, adapterPath, endpoint);
            compositeCmd.AddCommand(cmd);
        }

        public override void visit(Map map) {
            map.Project = m_project;
            CreateMapCommand cmd = new CreateMapCommand(configVersion, projectName, map);
            compositeCmd.AddCommand(cmd);
        }

        public override void visit(Schema schema) {
            CreateSchemaCommand cmd = new CreateSchemaCommand(configVersion, projectName, schema);
            compositeCmd.AddCommand(cmd);
        }

        public override void visit(UISchema uiSchema) {
            uiSchema.Project = m_project;
            SchemaGroup schemaGroup;
            // Prototype groups go to the prototype group, every other UI schema to the regular
            // schema group.
            if (uiSchema is UIPrototypeGroup)
                schemaGroup = SchemaGroup.Prototype;
            else
                schemaGroup = SchemaGroup.Schema;
            CreateUISchemaCommand cmd = new CreateUISchemaCommand(config, projectName, schemaGroup, uiSchema);
            compositeCmd.AddCommand(cmd);
        }

        public override void visit(MessagePath path) {
            path.Project = m_project;
            CreateMessagePathCommand cmd = new CreateMessagePathCommand(configVersion, projectName, path);
            compositeCmd.AddCommand(cmd);
        }
    }
}
