/*
 * Deletes a structure definition from a device instance. While the command is built, it collects
 * the triggers and endpoints that depend on tags typed by that structure, either directly or
 * through other structures that contain it as a member. These are queued on StopList, and
 * endpoints are also queued on UndoStopList. DoIt resolves the parent DevInst, saves the StructDef
 * and removes it. UndoIt re-adds the saved definition through AddStructDef. The parent path and
 * struct name are held by the base class.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteStructDefCommand : DeleteChildCommand
    {
        protected StructDef deletedStructDef;

        public DeleteStructDefCommand(Config config, string parentPath, string structName)
            : base(config.ConfigVersion, parentPath, structName)
        {
            locks.Add(new Lock(LockType.StructDef, parentPath + @"\" + structName));
            // This is a hard cast: the parent path must resolve to a DevInst when the command is
            // created, whereas DoIt handles a mismatch by using as.
            var parent = (DevInst)config.ResolvePath(parentPath);
            HandleStructDependencies(config, parent, structName);
        }

        /// <summary>
        /// Recurses outward through containing structs. For example, when deleting A, if struct B
        /// has a member of type A and tag T has type B, the call for A finds B and recurses, and
        /// the call for B queues T's dependents. A struct with several members of the deleted type
        /// is visited once per member, so entries can repeat.
        /// </summary>
        private void HandleStructDependencies(Config config, DevInst parent, string structName)
        {
            HandleDependentTags(config, parent, structName);
            foreach (StructDef structDef in parent.StructDefs)
            {
                foreach (StructMbr structMbr in structDef.StructMbrs)
                {
                    if (structMbr.Type.StructName == structName)
                        HandleStructDependencies(config, parent, structDef.Name);
                }
            }            
        }

        private void HandleDependentTags(Config config, DevInst parent, string structName)
        {
            foreach (TagInst tagInst in parent.TagInsts)
            {
                if (tagInst.Type.StructName == structName)
                {
                    // The visitor is run from the configuration root rather than from the parent
                    // device.
                    GetTagDependenciesVisitor tagVisitor = new GetTagDependenciesVisitor(tagInst);
                    config.accept(tagVisitor);
                    foreach (Trigger trigger in tagVisitor.DependentTriggers)
                    {
                        StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, trigger.Path));
                    }
                    foreach (Endpoint endpoint in tagVisitor.DependentEndpoints)
                    {
                        StopList.Add(new StopEntry(StopEntryType.Endpoint, endpoint.Path, endpoint.Path));
                        UndoStopList.Add(new StopEntry(StopEntryType.Endpoint, endpoint.Path, endpoint.Path));
                    }
                }
            }
        }

        public DeleteStructDefCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteStructDefCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            var parent = config.ResolvePath(parentPath) as DevInst;
            // A missing parent, or one that is not a DevInst, gives ParentMissing.
            if (parent == null)
            {
                SystemLog.Warn("# DeleteStructDefCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!parent.StructDefs.Contains(name))
            {
                SystemLog.Warn("# DeleteStructDefCommand failed - " + name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            deletedStructDef = parent.StructDefs[name];

            parent.StructDefs.Remove(name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            var parent = config.ResolvePath(parentPath) as DevInst;
            parent.AddStructDef(deletedStructDef);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }


}
