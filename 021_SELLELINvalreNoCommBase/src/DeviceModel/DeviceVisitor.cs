using System;

namespace SELLELIN.valreNo.CommBase.DeviceModel {
    /// <summary>
    /// The DeviceVisitor class implements the visitor pattern for device configurations.
    /// The ConfigObject hierarchy is traversed in a depth-first manner, and calls to
    /// preVisit and postVisit are made around visiting a node's children. Calls to visit()
    /// are made when visiting a leaf node.
    /// </summary>
    public abstract class DeviceVisitor {
        /// <summary>
        /// Every hook defaults to a no-op, so a subclass overrides only the node kinds it handles.
        /// </summary>
        public virtual void preVisit(DrvInst drvInst) { }
        public virtual void postVisit(DrvInst drvInst) { }

        public virtual void preVisit(DevInst devInst) { }
        public virtual void postVisit(DevInst devInst) { }

        public virtual void preVisit(StructDef structDef) { }
        public virtual void postVisit(StructDef structDef) { }

        public virtual void visit(StructMbr structMbr) { }
        public virtual void visit(TagInst tagInst) { }
    }

    /// <summary>
    /// Data describing a module a driver can create; GetSubModuleInfo fills it and CreateSubModule
    /// consumes it.
    /// </summary>
    public class ModuleInfo
    {
        public int moduleType;
        public String moduleName;
        public HWObject parent;
        public bool isIPNetwork;
        public bool isInRack;
        public String networkAddressPrefix;
        public String networkAddressText;
        public ModuleInfo() { }
    }
}
