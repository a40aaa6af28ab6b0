using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{

  /// <summary>
  /// Adds a TagInst to the DevInst found at parentPath. Permission depends on whether the tag is
  /// writeable.
  /// </summary>
  public class CreateTagInstCommand : EditChildCommand
  {
    /// <summary>
    /// Protected so that subclasses can reach the tag.
    /// </summary>
    protected TagInst tagInst;

    public TagInst TagInst
    {
      get { return tagInst; }
    }

    public CreateTagInstCommand(int configVersion, string parentPath, TagInst tagInst) : base(configVersion, parentPath)
    {
      this.tagInst = tagInst;
      // The lock key is parentPath + "\\" + tag name.
      locks.Add(new Lock(LockType.Tag, parentPath + "\\" + tagInst.Name));
    }

    public CreateTagInstCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
    {
      XmlElement tElem = (XmlElement)elem.SelectSingleNode("TagInst");
      tagInst = factory.CreateTagInst(tElem);
    }

    // Producces an XmlElement based on the data in this IConfigObject
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = base.Export(doc);
      elem.SetAttribute("Type", "CreateTagInstCommand");
      elem.AppendChild(tagInst.Export(doc));
      return elem;
    }


    // Check whether user has sufficient privs to execute this command, return true or false
    public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
    {
      // A writeable tag needs the automation right; any other tag needs an edit right, global or
      // on a project, since project edits (message paths, triggers) create the tags they read.
      if (provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name))
        return true;
      // Without the device-tree right, a writeable tag is refused before any edit right is
      // consulted.
      if (tagInst.Writeable)
        return false;
      if (provider.CheckPermission(username, Permission.EDIT.Name))
        return true;
      // Makes one permission check per project and stops at the first match. With no projects, and
      // no global EDIT right, the result is false.
      foreach (Project proj in config.Projects)
      {
        if (provider.CheckPermission(username, Permission.BuildName(proj, Permission.EDIT)))
          return true;
      }
      return false;
    }
    
    // Do the Command, return a CommandResponse
    protected override CommandResponse DoIt(string username, Config config, bool redo)
    {
      // As with StructDefs, an unresolved path and a non-DevInst target both report ParentMissing.
      DevInst devInst = config.ResolvePath(parentPath) as DevInst;
      if (devInst == null)
      {
        SystemLog.Warn("# CreateTagInstCommand failed - parent " + parentPath + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }
      if (devInst.TagInsts.Contains(tagInst.Name))
      {
        SystemLog.Warn("# CreateTagInstCommand failed - " + tagInst.Name + " already exists");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
      }

      // The tag is added straight into TagInsts, not through an Add method on DevInst.
      devInst.TagInsts.Add(tagInst);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    // Do the opposite of the Command, return a CommandResponse
    protected override CommandResponse UndoIt(string username, Config config)
    {
      DevInst devInst = config.ResolvePath(ParentPath) as DevInst;
      devInst.TagInsts.Remove(tagInst.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }
  }
}
