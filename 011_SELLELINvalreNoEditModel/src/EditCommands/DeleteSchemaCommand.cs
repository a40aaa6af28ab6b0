/*
 * Removes a named schema from a project in the configuration and keeps the removed object so the
 * deletion can be undone. The constructor that takes names registers a schema lock on a path built
 * from the project and schema names. The XML constructor and Export round-trip the two names as
 * attributes. DoIt looks up the project and the schema, saves the schema in deletedSchema, removes
 * it and writes an audit line. UndoIt re-adds the saved object to the same project, so it relies
 * on an earlier successful DoIt having filled deletedSchema.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteSchemaCommand : EditCommand
    {
        public string ProjectName;
        private string schemaName;
        /// <summary>
        /// Set only by DoIt; UndoIt hands this object back to the project, so it stays unset on a
        /// command that has not run.
        /// </summary>
        protected Schema deletedSchema;

        public string SchemaName { get { return schemaName; } }

        public DeleteSchemaCommand(int configVersion, string projectName, string schemaName)
            : base(configVersion)
        {
            ProjectName = projectName;
            this.schemaName = schemaName;

            // For project P and schema S the lock key is \P\S, the same path shape used in the
            // audit messages.
            locks.Add(new Lock(LockType.Schema, @"\" + ProjectName + @"\" + schemaName));
        }

        public DeleteSchemaCommand(XmlElement elem)
            : base(elem)
        {
            ProjectName = elem.GetAttribute("ProjectName");
            schemaName = elem.GetAttribute("SchemaName");

        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteSchemaCommand");
            elem.SetAttribute("ProjectName", ProjectName);
            elem.SetAttribute("SchemaName", schemaName);
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            // Global edit permission is enough; otherwise the user needs the edit permission
            // scoped to this project's name.
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Project project;
            // A missing project returns ParentMissing before the schema lookup, so the two failure
            // codes show which level was absent.
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# DeleteSchemaCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!project.Schemas.Contains(schemaName))
            {
                SystemLog.Warn("# DeleteSchemaCommand failed - " + schemaName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            deletedSchema = project.Schemas[schemaName];

            project.Schemas.Remove(schemaName);

            SysAuditLog(username + " deleted schema \\" + ProjectName + @"\" + schemaName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# Undo of DeleteSchemaCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            project.AddSchema(deletedSchema);

            SysAuditLog(username + " undeleted schema \\" + ProjectName + @"\" + schemaName);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
