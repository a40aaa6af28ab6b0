/*
 * Provides a base class for commands that delete a named child under a parent path, plus one such
 * command that removes a tag instance from a device instance. DeleteChildCommand adds the child
 * name to the parent-path handling of EditChildCommand and rejects XML whose Name is empty.
 * DeleteTagInstCommand locks the tag's path and collects dependency stop entries when it is built.
 * Its DoIt checks that the parent and the tag exist, removes the tag and keeps the removed object
 * so that UndoIt can add the same instance back.
 */
using System;

using SELLELIN.valreNo.CommBase.Commands;

namespace SELLELIN.valreNo.CommBase
{
    using DeviceModel;

    public abstract class DeleteChildCommand : EditChildCommand
    {
        protected string name;

        public string Name { get { return name; } }

        public DeleteChildCommand(int configVersion, string parentPath, string name)
            : base(configVersion, parentPath)
        {
            this.name = name;
        }

        public DeleteChildCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
            name = elem.GetAttribute("Name");
            // An empty Name attribute is rejected with a ConfigException, because a delete needs a
            // target.
            if (name.Length == 0)
                throw new ConfigException("Name is required");
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Name", name);
            return elem;
        }
    }

    public class DeleteTagInstCommand : DeleteChildCommand
    {
        protected TagInst deletedTagInst;

        public DeleteTagInstCommand(ConfigBase config, string parentPath, TagInst tagInst)
            : base(config.ConfigVersion, parentPath, tagInst.Name)
        {
            // Locks the full tag path, whereas the command itself stores only the parent path and
            // the tag name.
            this.locks.Add(new Lock(LockType.TAG, tagInst.Path));

            // The config fills this command's StopList with the entries it finds for this tag.
            config.GetTagDependencyStopEntries(tagInst, this.StopList);
        }

        public DeleteTagInstCommand(SELLELIN.Tools.IXmlElement elem)
            : base(elem)
        {
        }

        public override SELLELIN.Tools.IXmlElement Export(SELLELIN.Tools.IXmlDocument doc)
        {
            SELLELIN.Tools.IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "DeleteTagInstCommand");
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // Because of the as-cast, a parent that resolves to something other than a DevInst is
            // treated like a missing parent and returns ParentMissing.
            DevInst devInst = cfg.ResolvePath(parentPath) as DevInst;

            if (devInst == null)
            {
                systemLog.Warn("# DeleteTagInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!devInst.TagInsts.Contains(name))
            {
                systemLog.Warn("# DeleteTagInstCommand failed - " + name + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // Kept for undo; a redo overwrites it with the object removed at that time.
            deletedTagInst = devInst.TagInsts[name];
            devInst.TagInsts.Remove(name);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // Assumes DoIt succeeded earlier, so deletedTagInst is set and the parent still
            // resolves to a DevInst.
            DevInst devInst = (DevInst)cfg.ResolvePath(parentPath);
            devInst.TagInsts.Add(deletedTagInst);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
