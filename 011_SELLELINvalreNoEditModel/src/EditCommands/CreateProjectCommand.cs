/*
 * Adds a new project to the config as an undoable edit command, and can be rebuilt from an XML
 * element or written back to one. DoIt rejects a project whose name or Id is already present.
 * Otherwise it lets subclass hooks set up state bits and permissions, then adds a clone. UndoIt
 * removes the project by name and calls the permission-removal hook. Only the constructor that
 * receives the project directly registers a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.EditModel.EditCommands
{

  public class CreateProjectCommand : EditCommand
  {
    private Project project;

    public Project Project
    {
      get { return project; }
    }

    public CreateProjectCommand(int configVersion, Project project) : base(configVersion)
    {
      this.project = project;
      // The lock key is the bare project name, e.g. "Alpha", where the other create commands
      // prefix a backslash path.
      locks.Add(new Lock(LockType.Project, project.Name));
    }

    public CreateProjectCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
    {
      // Expects a child element named Project and lets the factory build the project from it.
      XmlElement pElem = (XmlElement)elem.SelectSingleNode("Project");
      project = factory.CreateProject(pElem);
    }

    // Producces an XmlElement based on the data in this IConfigObject
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = base.Export(doc);
      elem.SetAttribute("Type", "CreateProjectCommand");
      elem.AppendChild(project.Export(doc));
      return elem;
    }


    // Check whether user has sufficient privs to execute this command, return true or false
    public override bool CheckPermissions (string username, ISecurityProvider provider, Config config)
    {
      return provider.CheckPermission(username, Permission.EDIT.Name);
    }
    
    // Do the Command, return a CommandResponse
    protected override CommandResponse DoIt(string username, Config config, bool redo)
    {
      if (config.Projects.Contains(project.Name))
      {
        SystemLog.Warn("# CreateProjectCommand failed - " + project.Name + " already exists");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
      }

      // has this project been renamed and the name replaced by something else?
      Project existing = config.Projects.FirstOrDefault(p => p.Id == project.Id);
      if (existing != null)
      {
        SystemLog.Warn("# CreateProjectCommand failed - Project with id " + project.Id + " already exists");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
      }

      // Runs before Clone, so any state the hook sets on the project is carried into the copy that
      // enters the config.
      BFInitStateBits(project, config);

      // The config receives a copy, so later changes to the command's own project object do not
      // reach the config.
      config.AddProject(project.Clone() as Project);

      BFCreateProjectPerms();

      // log
      SysAuditLog(username + " created project " + project.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    // Do the opposite of the Command, return a CommandResponse
    protected override CommandResponse UndoIt(string username, Config config)
    {
      config.Projects.Remove(project.Name);

      BFDeleteProjectPerms();


      // log
      SysAuditLog(username + " undid creation of project " + project.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    protected virtual void BFInitStateBits(Project proj, Config config)
    {
    }

    protected virtual void BFCreateProjectPerms()
    {
    }

    protected virtual void BFDeleteProjectPerms()
    {

    }
  }
}
