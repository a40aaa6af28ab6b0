/*
 * Adds a struct definition to a device instance found by path, as an undoable edit command; its
 * EditChildCommand base holds the parent path. The only permission checked is the device-tree edit
 * right. DoIt checks that the path resolves to a DevInst and that the name is free, then adds the
 * definition. UndoIt resolves the same path and removes it by name. Neither step writes an audit
 * entry.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{

  public class CreateStructDefCommand : EditChildCommand
  {
    private StructDef structDef;

    public StructDef StructDef
    {
      get { return structDef; }
    }

    public CreateStructDefCommand(int configVersion, string parentPath, StructDef structDef) : base(configVersion, parentPath)
    {
      this.structDef = structDef;
      // The lock path extends the parent path, so a parent path P and a struct "Point" lock P +
      // "\Point".
      locks.Add(new Lock(LockType.StructDef, parentPath + "\\" + structDef.Name));
    }

    public CreateStructDefCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem)
    {
      XmlElement sElem = (XmlElement)elem.SelectSingleNode("StructDef");
      // The definition is built by the StructDef constructor with the factory passed along, not by
      // a factory method.
      structDef = new StructDef(sElem, factory);
    }

    // Producces an XmlElement based on the data in this IConfigObject
    public override XmlElement Export(XmlDocument doc)
    {
      XmlElement elem = base.Export(doc);
      elem.SetAttribute("Type", "CreateStructDefCommand");
      elem.AppendChild(structDef.Export(doc));
      return elem;
    }


    // Check whether user has sufficient privs to execute this command, return true or false
    public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
    {
      return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
    }
    
    // Do the Command, return a CommandResponse
    protected override CommandResponse DoIt(string username, Config config, bool redo)
    {
      // The as-cast turns both an unresolved path and a path to some other object type into null,
      // and either one is reported as ParentMissing.
      DevInst devInst = config.ResolvePath(parentPath) as DevInst;
      if (devInst == null)
      {
        SystemLog.Warn("# CreateStructDefCommand failed - parent " + parentPath + " is missing");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
      }
      if (devInst.StructDefs.Contains(structDef.Name))
      {
        SystemLog.Warn("# CreateStructDefCommand failed - " + structDef.Name + " already exists");
        return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
      }

      devInst.AddStructDef(structDef);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }

    // Do the opposite of the Command, return a CommandResponse
    protected override CommandResponse UndoIt(string username, Config config)
    {
      // Uses the ParentPath property where DoIt uses the parentPath field; both come from the base
      // class.
      DevInst devInst = config.ResolvePath(ParentPath) as DevInst;
      devInst.StructDefs.Remove(structDef.Name);

      return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
    }
  }
}
