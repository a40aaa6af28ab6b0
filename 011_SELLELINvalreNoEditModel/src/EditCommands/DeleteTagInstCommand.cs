/*
 * Deletes one tag instance from a device instance, first gathering every trigger and endpoint that
 * depends on the tag and queuing each on StopList. The lock is keyed by the tag's own Path, while
 * DoIt finds the tag by its name under the parent path. DoIt saves and removes the tag, and UndoIt
 * adds the saved object back to the parent's TagInsts. The dependency scan runs only in the
 * constructor that receives the config and the tag.
 */
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Visitors;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class DeleteTagInstCommand : DeleteChildCommand
    {
        protected TagInst deletedTagInst;

        public DeleteTagInstCommand(Config config, string parentPath, TagInst tagInst)
            : base(config.ConfigVersion, parentPath, tagInst.Name)
        {

            locks.Add(new Lock(LockType.Tag, tagInst.Path));

            // Dependents are found from the configuration root when the command is built, so the
            // stop entries reflect the configuration at that moment rather than when DoIt runs.
            GetTagDependenciesVisitor tagVisitor = new GetTagDependenciesVisitor(tagInst);
            config.accept(tagVisitor);
            foreach (Trigger trigger in tagVisitor.DependentTriggers)
            {
                StopList.Add(new StopEntry(StopEntryType.Trigger, trigger.Path, trigger.Path));
            }
            foreach (Endpoint endpoint in tagVisitor.DependentEndpoints)
            {
                StopList.Add(new StopEntry(StopEntryType.Endpoint, endpoint.Path, endpoint.Path));
            }
        }

        public DeleteTagInstCommand(XmlElement elem)
            : base(elem)
        {
        }

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteTagInstCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // The as cast turns a path that resolves to something other than a DevInst into the
            // ParentMissing response.
            var parent = config.ResolvePath(parentPath) as DevInst;
            if (parent == null)
            {
                SystemLog.Warn("# DeleteTagInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!parent.TagInsts.Contains(name))
            {
                SystemLog.Warn("# DeleteTagInstCommand failed - " + name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // Saved before removal so that UndoIt can re-add the same object.
            deletedTagInst = parent.TagInsts[name];

            parent.TagInsts.Remove(name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            var parent = config.ResolvePath(parentPath) as DevInst;
            parent.TagInsts.Add(deletedTagInst);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
