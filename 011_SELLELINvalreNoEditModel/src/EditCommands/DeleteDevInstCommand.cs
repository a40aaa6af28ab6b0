/*
 * Removes a device instance from the DevInsts collection of a hardware object found by path, as an
 * undoable command. The live constructor locks the child path made from the parent path and the
 * device name. DoIt resolves the parent, requires it to be an HWObject that holds the name, keeps
 * the instance and removes it. UndoIt resolves the parent again and adds the kept instance back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteDevInstCommand : DeleteChildCommand
    {
        protected DevInst deletedDevInst;

        public DeleteDevInstCommand(int configVersion, string parentPath, string devName) : base(configVersion, parentPath, devName)
        {
            // The lock path joins the two parts with a single backslash: parentPath "X" and
            // devName "D" give "X\D".
            locks.Add(new Lock(LockType.HWObject, parentPath + "\\" + devName));
        }

        public DeleteDevInstCommand(XmlElement elem) : base(elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement root = base.Export(doc);
            root.SetAttribute("Type", "DeleteDevInstCommand");

            return root;
        }

        /// <summary>
        /// Requires EDIT_DEVTREE specifically; the general EDIT permission is not consulted here.
        /// </summary>
        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            object parent = config.ResolvePath(parentPath);
            // The as cast turns both an unresolved path and an object that is not an HWObject into
            // null, and both cases are reported as ParentMissing.
            HWObject parentHW = parent as HWObject;
            if (parentHW == null)
            {
                SystemLog.Warn("# DeleteDevInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!parentHW.DevInsts.Contains(name))
            {
                SystemLog.Warn("# DeleteDevInstCommand failed - " + name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }
            // The instance is read before removal so that UndoIt can add back the same object.
            deletedDevInst = parentHW.DevInsts[name];

            parentHW.DevInsts.Remove(name);
            SysAuditLog(username + " deleted device " + parentPath + "\\" + name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // The parent is resolved again by path on each undo rather than kept from DoIt.
            HWObject parent = config.ResolvePath(parentPath) as HWObject;
            parent.DevInsts.Add(deletedDevInst);

            SysAuditLog(username + " undeleted device " + parentPath + "\\" + name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
