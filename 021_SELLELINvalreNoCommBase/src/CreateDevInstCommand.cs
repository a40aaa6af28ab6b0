using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    #region CreateDevInstCommand
    /// <summary>
    /// Undoable creation of a device in a slot of an HW object located by parentPath.
    /// </summary>
    public class CreateDevInstCommand : EditChildCommand
    {
        protected DevInst devInst;
        public DevInst DevInst { get { return devInst; } }

        /// <summary>
        /// Encapsulates creation of modules in inter-face module (HW objects) slots.
        /// </summary>
        /// <param name="configVersion">The configuration version the command applies to.</param>
        /// <param name="parentPath">The path of the inter-face module (HW Object) whose slot is going to be 
        /// allocated to this device.</param>
        /// <param name="devInst">The device to create.</param>
        public CreateDevInstCommand(int configVersion, string parentPath, DevInst devInst) : 
            base(configVersion, parentPath)
        {
            this.devInst = devInst; 
            // Locks the new device's path under the parent so concurrent edits to it conflict.
            this.locks.Add(new Lock(LockType.HWOBJECT, parentPath + '\\' + devInst.Name));
        }

        public CreateDevInstCommand(IDeviceConfigObjectFactory factory, IXmlElement elem)
            : base(elem)
        {
            this.CreateDevInst(factory, elem);
        }

        /// <summary>
        /// Virtual so subclasses can read a different child element or build a different device
        /// type.
        /// </summary>
        protected virtual void CreateDevInst(IDeviceConfigObjectFactory factory, IXmlElement elem)
        {
            IXmlElement childElem = (IXmlElement)elem.SelectSingleNode("DevInst");
            this.devInst = factory.CreateDevInst(childElem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateDevInstCommand");
            elem.AppendChild(devInst.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }        

        /// <summary>
        /// Called from Execute to actually do the work
        /// </summary>
        /// <param name="username">The username of the user requesting the command.</param>
        /// <param name="cfg">The current configuration.</param>
        /// <param name="redo">A flag indicating wether this function is called during a redo.</param>
        /// <returns>A CommandResponse indicating the result of executing this command.</returns>
        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            HWObject parent = cfg.ResolvePath(parentPath) as HWObject;
            if (parent == null)
            {
                systemLog.Warn("# CreateDevInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // The name must be unique among the parent's devices, checked before the physical
            // slot.
            if (parent.DevInsts.Contains(devInst.Name))
            {
                systemLog.Warn("# CreateDevInstCommand failed - " + devInst.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }
            // The physical location is checked separately, so two differently named devices can't
            // share one slot.
            string loc = parentPath + '\\' + devInst.GetLocation();

            if (cfg.ResolvePhysicalPath(loc) != null)
            {
                systemLog.Warn("# CreateDevInstCommand failed - a device at " + loc + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.DeviceAtPhycialLocation);
            }
            // The device is only added after all checks pass, so a failed DoIt leaves the
            // configuration unchanged.
            parent.DevInsts.Add(devInst);
            // Set after adding so path-based lookups from the device resolve through its new
            // parent.
            devInst.parent = parent;

            AuditLog(username + " created device " + parentPath + '\\' + devInst.Name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        /// <summary>
        /// Called from Undo to actually do the work
        /// </summary>
        /// <param name="username">The username of the user requesting the command.</param>
        /// <param name="cfg">The current configuration.</param>
        /// <returns>A CommandResponse indicating the result of executing this command.</returns>
        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // Assumes the parent still exists, as it did when DoIt succeeded; a cast failure would
            // throw.
            HWObject parent = (HWObject)cfg.ResolvePath(ParentPath);

        
            parent.DevInsts.Remove(devInst.Name);

            AuditLog(username + " undid creation of device " + parentPath + '\\' + devInst.Name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
    #endregion
}
