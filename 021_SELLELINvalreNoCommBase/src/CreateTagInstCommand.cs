/*
 * Adds a tag instance to an existing device and can take it back: the client builds the command
 * from the tag and the parent's path, Export writes it to XML with the tag as a child element, and
 * the appliance rebuilds it through a device factory before running DoIt or UndoIt. Creation needs
 * the EDIT_DEVTREE permission.
 */
using System;

using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// Undoable creation of a tag under the device located by parentPath.
    /// </summary>
    public class CreateTagInstCommand : EditChildCommand
    {
        protected TagInst tagInst;

        public TagInst TagInst
        {
            get { return tagInst; }
        }

        public CreateTagInstCommand(int configVersion, string parentPath, TagInst tagInst) : base(configVersion, parentPath)
        {
            this.tagInst = tagInst;
            // The lock is named by the tag's full path, the parent path and tag name joined by a
            // backslash: parent "Dev1" and tag "T1" give "Dev1\T1".
            this.locks.Add(new Lock(LockType.TAG, parentPath + '\\' + tagInst.Name));
        }

        public CreateTagInstCommand(IDeviceConfigObjectFactory factory, IXmlElement elem) : base(elem)
        {
            IXmlElement tElem = (IXmlElement)elem.SelectSingleNode("TagInst");
            // The TagInst child element is turned back into a tag by the given factory.
            tagInst = factory.CreateTagInst(tElem);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "CreateTagInstCommand");
            elem.AppendChild(tagInst.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // The parent must resolve to a DevInst; a missing path and an object of another type
            // both give ParentMissing, before the name is checked.
            DevInst devInst = cfg.ResolvePath(parentPath) as DevInst;
            if (devInst == null)
            {
                systemLog.Warn("# CreateTagInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }
            // Names are unique among a device's tags, so an existing name gives
            // ObjectAlreadyExists and nothing is changed.
            if (devInst.TagInsts.Contains(tagInst.Name))
            {
                systemLog.Warn("# CreateTagInstCommand failed - " + tagInst.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            devInst.TagInsts.Add(tagInst);

            AuditLog(username + " created tag " + parentPath + '\\' + tagInst.Name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            // Undo removes by name, the same key the duplicate check uses.
            DevInst devInst = (DevInst)cfg.ResolvePath(parentPath);
            devInst.TagInsts.Remove(tagInst.Name);

            AuditLog(username + " undid creation of tag " + parentPath + '\\' + tagInst.Name);

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
