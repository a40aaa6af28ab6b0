/*
 * Adds or replaces a UI schema in a named project as an undoable edit command. The schema goes
 * into one of three project collections: prototypes when the group is Prototype, tables and views
 * when its type is Database, and UI schemas otherwise. A schema of the same name already in that
 * collection is replaced and kept in previous. UndoIt removes the new schema and puts previous
 * back. previous lives only on the instance that ran DoIt, because Export does not write it and
 * the XML constructor does not read it.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.EditCommands
{

  public class CreateUISchemaCommand : EditCommand
  {
    public string ProjectName;

    private SchemaGroup group;
    private UISchema schema;

    /// <summary>
    /// Holds the schema that DoIt replaced, or nothing when none existed. UndoIt reads it, and
    /// PreviousSchema exposes it.
    /// </summary>
    private UISchema previous;

    public UISchema Schema
    {
      get { return schema; }
    }

    public UISchema PreviousSchema
    {
      get { return previous; }
    }

    public CreateUISchemaCommand(Config config, string projectName, SchemaGroup group, UISchema schema) : base (config.ConfigVersion)
    {
      ProjectName = projectName;
      this.group = group;
      this.schema = schema;
      locks.Add(new Lock(LockType.UISchema, "\\" + projectName + "\\" + schema.Name));

      // try to resolve the uischema early in case it needs a UIDataSet (which needs a schema!)
      if (!config.Projects.TryGetValue(projectName, out var project))
        return;
      project.ResolveUISchemaUsingType(schema.Name, schema.SchemaType);
    }

    public CreateUISchemaCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
    {
      ProjectName = elem.GetAttribute("ProjectName");

      // Enum.Parse throws if the attribute is missing or is not a SchemaGroup name; Export writes
      // it with group.ToString(), so the two match.
      group = (SchemaGroup)Enum.Parse(typeof(SchemaGroup), elem.GetAttribute("SchemaGroup"));

      XmlElement sElem = (XmlElement) elem.SelectSingleNode("UISchema");
      schema = factory.CreateUISchema(sElem);
    }


    /// <summary>
    /// Writes ProjectName and SchemaGroup as attributes beside the UISchema child, so the XML
    /// constructor can rebuild all three.
    /// </summary>
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = base.Export(doc);
      elem.SetAttribute("Type", "CreateUISchemaCommand");
      elem.SetAttribute("ProjectName", ProjectName);
      elem.SetAttribute("SchemaGroup", group.ToString());
      elem.AppendChild(schema.Export(doc));
      return elem;
    }


    public override bool CheckPermissions (string username, ISecurityProvider provider, Config config)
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
        SystemLog.Warn("# CreateUISchemaCommand failed - parent " + ProjectName + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }


      // let schema know what its parent project is
      schema.SetProject(project, true);


      // keep track of any previous schemas with the same name

      if (group == SchemaGroup.Prototype)
      {

        // TryGetValue assigns previous each time DoIt runs, so it reflects what this run replaced.
        // The old entry is removed before the new one is added under the same name.
        if (project.UIPrototypes.TryGetValue(schema.Name, out previous))
          project.UIPrototypes.Remove(schema.Name);

        project.AddUIPrototype(schema);

        if (previous == null)
          SysAuditLog(username + " created ui procedures/functions for \\" + ProjectName + "\\" + schema.Name);
        else
          SysAuditLog(username + " replaced ui procedures/functions for \\" + ProjectName + "\\" + schema.Name +
                      " with new prototype of same name\n" + GenerateAuditLogChanges(previous, schema));

      }
      else if (schema.SchemaType == SchemaType.Database)
      {

        // The group is tested before the schema type, so a Prototype-group schema of Database type
        // still goes to UIPrototypes.
        if (project.UITablesAndViews.TryGetValue(schema.Name, out previous))
          project.UITablesAndViews.Remove(schema.Name);

        project.AddUITablesAndViews(schema);

        if (previous == null)
          SysAuditLog(username + " created ui tables/views for \\" + ProjectName + "\\" + schema.Name);
        else
          SysAuditLog(username + " replaced ui tables/views for \\" + ProjectName + "\\" + schema.Name + " with new schema of same name\n" + GenerateAuditLogChanges(previous, schema));

      }
      else
      {

        // Every remaining case, a non-Prototype group with a non-Database type, lands in
        // UISchemas.
        if (project.UISchemas.TryGetValue(schema.Name, out previous))
          project.UISchemas.Remove(schema.Name);

        project.AddUISchema(schema);

        if (previous == null)
          SysAuditLog(username + " created ui schema \\" + ProjectName + "\\" + schema.Name);
        else
          SysAuditLog(username + " replaced ui schema \\" + ProjectName + "\\" + schema.Name + " with new schema of same name\n" + GenerateAuditLogChanges(previous, schema));
      }


      // Success is returned from every branch, because a name already in use is replaced here
      // rather than rejected as in the other create commands.
      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    protected override CommandResponse UndoIt(string username, Config config)
    {
      Project project;
      if (!config.Projects.TryGetValue(ProjectName, out project))
      {
        SystemLog.Warn("# Undo of CreateUISchemaCommand failed - parent " + ProjectName + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }

      // Undo branches on the same tests in the same order as DoIt, so it clears the collection
      // that DoIt filled.
      if (group == SchemaGroup.Prototype)
      {

        project.UIPrototypes.Remove(schema.Name);

        // A non-null previous means DoIt replaced an entry, so that entry is restored; otherwise
        // the name is left empty.
        if (previous != null)
        {
          project.AddUIPrototype(previous);
          SysAuditLog(username + " undid replacement of ui procedures/functions for \\" + ProjectName + "\\" + schema.Name);
        }
        else
          SysAuditLog(username + " undid creation of ui procedures/functions \\" + ProjectName + "\\" + schema.Name);

      }
      else if (schema.SchemaType == SchemaType.Database)
      {

        project.UITablesAndViews.Remove(schema.Name);

        if (previous != null)
        {
          project.AddUITablesAndViews(previous);
          SysAuditLog(username + " undid replacement of ui tables/views \\" + ProjectName + "\\" + schema.Name);
        }
        else
          SysAuditLog(username + " undid creation of ui tables/views \\" + ProjectName + "\\" + schema.Name);

      }
      else
      {

        project.UISchemas.Remove(schema.Name);

        if (previous != null)
        {
          project.AddUISchema(previous);
          SysAuditLog(username + " undid replacement of ui schema \\" + ProjectName + "\\" + schema.Name);
        }
        else
          SysAuditLog(username + " undid creation of ui schema \\" + ProjectName + "\\" + schema.Name);

      }

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }
  }
}
