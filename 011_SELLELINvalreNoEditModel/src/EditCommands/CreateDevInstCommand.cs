/*
 * Adds a device instance under a hardware object resolved by path and removes it on undo. DoIt
 * fails with ParentMissing if the path does not resolve to an HWObject. It fails with
 * ObjectAlreadyExists if the name is taken, and with DeviceAtPhycialLocation if anything already
 * resolves at the device's physical location. Otherwise the command's own DevInst object is added.
 * Only the EDIT_DEVTREE permission is accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using System.Xml;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class CreateDevInstCommand : EditChildCommand
    {
        protected DevInst devInst;

        public DevInst DevInst { get { return this.devInst; } }

        public CreateDevInstCommand(int configVersion, string parentPath, DevInst devInst)
            : base(configVersion, parentPath)
        {
            this.devInst = devInst;
            // parentPath is used unchanged as the lock prefix. For example, "\H" and device "D"
            // give "\H\D".
            locks.Add(new Lock(LockType.HWObject, parentPath + "\\" + devInst.Name));
        }

        public CreateDevInstCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            // The device is built by a virtual method called from this constructor. An override
            // therefore runs before the constructor body of any subclass has executed.
            CreateDevInst(factory, elem);
        }

        protected virtual void CreateDevInst(IConfigObjectFactory factory, XmlElement elem)
        {
            XmlElement devInstElem = (XmlElement)elem.SelectSingleNode("DevInst");
            this.devInst = factory.CreateDevInst(devInstElem);
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateDevInstCommand");

            elem.AppendChild(this.devInst.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            if (provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name))
                return true;

            return false;
        }

        protected override CommandResponse DoIt(string username, Config config, Boolean redo)
        {
            // The as cast gives null both when the path does not resolve and when it resolves to
            // something that is not an HWObject, so both cases return ParentMissing.
            HWObject parent = config.ResolvePath(this.parentPath) as HWObject;
            if (parent == null)
            {
                SystemLog.Warn("# CreateDevInstCommand failed - parent " + this.parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (parent.DevInsts.Contains(this.devInst.Name))
            {
                SystemLog.Warn("# CreateDevInstCommand failed - " + this.devInst.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // Example: parentPath "\H" and location "L" give "\H\L". Any object already resolving
            // at that path blocks creation, whatever its name.
            string physPath = parentPath + "\\" + devInst.GetLocation();
            if (config.ResolvePhysicalPath(physPath) != null)
            {
                SystemLog.Warn("# CreateDevInstCommand failed - a device at " + physPath + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.DeviceAtPhycialLocation);
            }

            // this.devInst is added directly, not a clone.
            parent.DevInsts.Add(this.devInst);
            SysAuditLog(username + " created device " + parentPath + "\\" + this.devInst.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Expects the parent path to still resolve to an HWObject. The direct cast throws instead
        /// of returning a failure response.
        /// </summary>
        protected override CommandResponse UndoIt(string username, Config config)
        {
            ((HWObject)config.ResolvePath(ParentPath)).DevInsts.Remove(this.devInst.Name);
            SysAuditLog(username + " undid creation of device " + parentPath + "\\" + this.devInst.Name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
