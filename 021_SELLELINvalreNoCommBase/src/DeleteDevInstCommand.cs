/*
 * Removes a named device instance from the hardware object found at a path and keeps the removed
 * instance so that undo can add it back. Both steps are written to the audit log. A newly built
 * command also registers a HWOBJECT lock on the device's full path.
 */
using System;
using System.Collections.Generic;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    public class DeleteDevInstCommand : DeleteChildCommand
    {
        /// <summary>
        /// DoIt sets this field and UndoIt reads it, so undo depends on a successful DoIt having
        /// run first.
        /// </summary>
        protected DevInst deletedDevInst;

        public DeleteDevInstCommand(int configVersion, string parentPath, string devName)
            : base(configVersion, parentPath, devName)
        {
            // The lock key joins the parent path and device name with a backslash, so parent
            // "Root\PLC1" and device "Dev3" give "Root\PLC1\Dev3", the same form used in the audit
            // text.
            locks.Add(new Lock(LockType.HWOBJECT, parentPath + "\\" + devName));
        }

        public DeleteDevInstCommand(IXmlElement elem)
            : base(elem)
        {
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteDevInstCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // The "as" cast means an unresolvable path and a path to a non-HWObject both end in
            // ParentMissing.
            HWObject parent = cfg.ResolvePath(parentPath) as HWObject;

            if (parent == null)
            {
                systemLog.Warn("# DeleteDevInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            if (!parent.DevInsts.Contains(name))
            {
                    systemLog.Warn("# DeleteDevInstCommand failed - " + name + " was not found");
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // The instance is taken before removal so that UndoIt re-adds this same object rather
            // than a new one.
            deletedDevInst = parent.DevInsts[name];
            parent.DevInsts.Remove(name);
            AuditLog(username + " deleted device " + parentPath + "\\" + name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // UndoIt expects the parent that DoIt resolved to exist again at the same path.
            HWObject parent = cfg.ResolvePath(parentPath) as HWObject;

            parent.DevInsts.Add(deletedDevInst);
            AuditLog(username + " undeleted device " + parentPath + "\\" + name);


            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
