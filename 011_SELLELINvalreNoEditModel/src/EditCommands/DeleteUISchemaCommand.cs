/*
 * Deletes a UI schema from a project and keeps the removed object for undo. It picks one of three
 * project collections based on the schema group and the schema's type. Unlike the other delete
 * commands, this one serializes the whole schema: Export writes the project name, the group enum
 * name and the schema as a child element, and the XML constructor rebuilds the schema through the
 * supplied factory. DoIt and UndoIt use the same branch test, so a schema is restored into the
 * collection it was removed from. UndoIt also sets the schema's Project to the project found at
 * undo time.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteUISchemaCommand : EditCommand
    {
        public string ProjectName;
        private SchemaGroup group;
        /// <summary>
        /// This is the caller's schema object; DoIt and UndoIt read only its Name and SchemaType,
        /// while the instance actually removed and restored comes from the project.
        /// </summary>
        private UISchema schema;
        protected UISchema deletedSchema;

        public UISchema Schema { get { return schema; } }

        /// <summary>
        /// The schema and group are stored for execution and export; for project P and schema S the
        /// lock key is \P\S.
        /// </summary>
        public DeleteUISchemaCommand(Config config, string projectName, UISchema schema, SchemaGroup group)
            : base(config.ConfigVersion)
        {
            ProjectName = projectName;
            this.schema = schema;
            this.group = group;

            locks.Add(new Lock(LockType.UISchema, @"\" + projectName + @"\" + schema.Name));
        }

        public DeleteUISchemaCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            ProjectName = elem.GetAttribute("ProjectName");
            // A missing or unknown SchemaGroup attribute makes Enum.Parse throw, so the element
            // must carry a valid enum name as written by Export.
            group = (SchemaGroup)System.Enum.Parse(typeof(SchemaGroup), elem.GetAttribute("SchemaGroup"));

            // Reads the first child named UISchema; the element written by schema.Export must
            // carry that name for the round trip to work.
            var schemaElem = (XmlElement) elem.SelectSingleNode("UISchema");
            schema = factory.CreateUISchema(schemaElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteUISchemaCommand");
            elem.SetAttribute("ProjectName", ProjectName);
            elem.SetAttribute("SchemaGroup", group.ToString());
            elem.AppendChild(schema.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT.Name))
                return true;

            return provider.CheckPermission(username, Permission.BuildName(ProjectName, Permission.EDIT.Name));
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# DeleteUISchemaCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // Branch order matters: the Prototype group wins regardless of SchemaType, a Database
            // type goes to tables and views, and every other case goes to UISchemas. For example,
            // group Prototype with type Database removes the schema from UIPrototypes.
            if (group == SchemaGroup.Prototype)
            {
                if (!project.UIPrototypes.Contains(schema.Name))
                {
                    SystemLog.Warn("# DeleteUISchemaCommand failed - " + schema.Name + " was not found");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
                }

                // Saves the project's instance rather than the schema passed in, so undo restores
                // exactly what was removed.
                deletedSchema = project.UIPrototypes[schema.Name];

                project.UIPrototypes.Remove(schema.Name);

                SysAuditLog(username + " deleted ui procedures/functions for \\" + ProjectName + @"\" + schema.Name);
            }
            else if (schema.SchemaType == SchemaType.Database)
            {
                if (!project.UITablesAndViews.Contains(schema.Name))
                {
                    SystemLog.Warn("# DeleteUISchemaCommand failed - " + schema.Name + " was not found");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
                }

                deletedSchema = project.UITablesAndViews[schema.Name];

                project.UITablesAndViews.Remove(schema.Name);

                SysAuditLog(username + " deleted ui tables/views for \\" + ProjectName + @"\" + schema.Name);
            }
            else
            {
                if (!project.UISchemas.Contains(schema.Name))
                {
                    SystemLog.Warn("# DeleteUISchemaCommand failed - " + schema.Name + " was not found");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
                }

                deletedSchema = project.UISchemas[schema.Name];

                project.UISchemas.Remove(schema.Name);

                SysAuditLog(username + " deleted ui schema \\" + ProjectName + @"\" + schema.Name);
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            Project project;
            if (!config.Projects.TryGetValue(ProjectName, out project))
            {
                SystemLog.Warn("# Undo of DeleteUISchemaCommand failed - parent " + ProjectName + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // Re-attaches the saved schema to the project looked up now, before adding it to a
            // collection.
            deletedSchema.Project = project;

            // Uses the same test as DoIt, so the schema returns to the collection it came from.
            if (group == SchemaGroup.Prototype)
            {
                project.AddUIPrototype(deletedSchema);

                SysAuditLog(username + " undeleted ui procedures/functions for \\" + ProjectName + @"\" + schema.Name);
            }
            else if (schema.SchemaType == SchemaType.Database)
            {
                project.AddUITablesAndViews(deletedSchema);

                SysAuditLog(username + " undeleted ui tables/views for \\" + ProjectName + @"\" + schema.Name);
            }
            else
            {
                project.AddUISchema(deletedSchema);

                SysAuditLog(username + " undeleted ui schema \\" + ProjectName + @"\" + schema.Name);
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
