/*
 * Adds a schema under a named project as an undoable edit command. Export writes the project name
 * as an XML attribute and the schema as a child element, and the XML constructor reads both back.
 * DoIt needs the project to exist and the schema name to be free. UndoIt looks the project up
 * again and removes the schema by name.
 */
using System;
using System.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{

  public class CreateSchemaCommand : EditCommand
  {
    /// <summary>
    /// A public field, set by either constructor and written to the ProjectName attribute on
    /// export.
    /// </summary>
    public string ProjectName;

    private Schema schema;

    public Schema Schema
    {
      get { return schema; }
    }

    public CreateSchemaCommand(int configVersion, string projectName, Schema schema) : base(configVersion)
    {
      ProjectName = projectName;
      this.schema = schema;
      // The lock path joins project and schema, e.g. project "P1" and schema "S" give "\P1\S".
      locks.Add(new Lock(LockType.Schema, "\\" + projectName + "\\" + schema.Name));
    }

    public CreateSchemaCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
    {
      ProjectName = elem.GetAttribute("ProjectName");
      XmlElement sElem = (XmlElement)elem.SelectSingleNode("Schema");
      schema = factory.CreateSchema(sElem);
    }

    // Producces an XmlElement based on the data in this IConfigObject
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = base.Export(doc);
      elem.SetAttribute("Type", "CreateSchemaCommand");
      elem.SetAttribute("ProjectName", ProjectName);
      elem.AppendChild(schema.Export(doc));
      return elem;
    }


    // Check whether user has sufficient privs to execute this command, return true or false
    public override bool CheckPermissions (string username, ISecurityProvider provider, Config config)
    {
      // The global edit right is enough. Otherwise the user needs the edit right scoped to this
      // project, whose name BuildName forms from ProjectName.
      if (provider.CheckPermission(username, Permission.EDIT.Name))
        return true;
      return provider.CheckPermission(username, Permission.BuildName(this.ProjectName, Permission.EDIT.Name));
    }

    // Do the Command, return a CommandResponse
    protected override CommandResponse DoIt(string username, Config config, bool redo)
    {
      Project project;
      // A missing project yields ParentMissing before the duplicate check runs, so the two
      // failures are reported in that order.
      if (!config.Projects.TryGetValue(ProjectName, out project))
      {
        SystemLog.Warn("# CreateSchemaCommand failed - parent " + ProjectName + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }
      if (project.Schemas.Contains(schema.Name))
      {
        SystemLog.Warn("# CreateSchemaCommand failed - " + schema.Name + " already exists");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
      }

      project.AddSchema(schema);

      // log
      SysAuditLog(username + " created schema \\" + ProjectName + "\\" + schema.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    // Do the opposite of the Command, return a CommandResponse
    protected override CommandResponse UndoIt(string username, Config config)
    {
      Project project;
      if (!config.Projects.TryGetValue(ProjectName, out project))
      {
        SystemLog.Warn("# Undo of CreateSchemaCommand failed - parent " + ProjectName + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }

      // This is reached only when the project still exists; otherwise the undo returned
      // ParentMissing above.
      project.Schemas.Remove(schema.Name);

      // log
      SysAuditLog(username + " undid creation of schema \\" + ProjectName + "\\" + schema.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }
  }
}
