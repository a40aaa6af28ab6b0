/*
 * Renames or changes one tag instance under a device instance as an undoable command. The first
 * constructor builds it from live settings: it locks the old tag path, locks the new path too on a
 * rename, and can fill both stop lists from the config's tag dependencies. The second constructor
 * rebuilds it from the XML that Export writes. DoIt and UndoIt share UpdateState, which swaps one
 * TagInst in the parent's collection for the other, found by name.
 */
using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    public class EditTagInstCommand : EditChildCommand
    {
        public TagInst OldSettings;
        public TagInst NewSettings;

        public EditTagInstCommand(ConfigBase config, String parentPath, TagInst oldSettings, TagInst newSettings, bool checkDependencies)
            : base(config.ConfigVersion, parentPath)
        {
            OldSettings = oldSettings;
            NewSettings = newSettings;
            locks.Add(new Lock(LockType.TAG, oldSettings.Path));
            // A rename also locks the target path, so both names are held while the command runs;
            // for parent "Dev1" and a rename from "A" to "B", "Dev1\B" is locked beside the old
            // tag's path.
            if (newSettings.Name != oldSettings.Name)
            {
                string newPath = parentPath + "\\" + newSettings.Name;
                locks.Add(new Lock(LockType.TAG, newPath));
            }
            if (checkDependencies)
            {
                config.GetTagDependencyStopEntries(oldSettings, StopList);
                config.GetTagDependencyStopEntries(oldSettings, UndoStopList);
            }
        }

        public EditTagInstCommand(IDeviceConfigObjectFactory factory, IXmlElement elem) : base(elem)
        {
            // Relies on the order Export writes: the first TagInst child is the old settings and
            // the second is the new.
            IXmlNodeList settings = elem.SelectNodes("TagInst");
            OldSettings = factory.CreateTagInst((IXmlElement)settings[0]);
            NewSettings = factory.CreateTagInst((IXmlElement)settings[1]);
        }

        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditTagInstCommand");
            elem.AppendChild(OldSettings.Export(doc));
            elem.AppendChild(NewSettings.Export(doc));
            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            // Both this branch and the final return test EDIT_DEVTREE, so a user without it is
            // refused either way.
            if (OldSettings.Writeable != NewSettings.Writeable)
            {
                if (!provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name))
                {
                    return false;
                }
            }

            // Any other tag edit is an automation configuration edit too, as for CreateTagInstCommand.
            return provider.CheckPermission(username, Security.Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(String username, ConfigBase cfg, bool redo)
        {
            return UpdateState(username, cfg, OldSettings.Name, NewSettings);
        }

        protected override CommandResponse UndoIt(String username, ConfigBase cfg)
        {
            // Undo runs the same swap backwards: the tag now called NewSettings.Name is replaced
            // by OldSettings.
            return UpdateState(username, cfg, NewSettings.Name, OldSettings);
        }

        private CommandResponse UpdateState(String username, ConfigBase config, string oldName, TagInst updatedSettings)
        {
            DevInst parent = (DevInst)config.ResolvePath(parentPath);
            if (parent == null)
            {
                systemLog.Warn("# EditTagInstCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            // oldName is the name the tag has right now: OldSettings.Name on do and
            // NewSettings.Name on undo.
            if (!parent.TagInsts.Contains(oldName))
            {
                systemLog.Warn("# EditTagInstCommand failed - " + oldName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // Only a real rename can collide; when the name stays the same this check is skipped,
            // so the tag may replace itself.
            if (updatedSettings.Name != oldName && parent.TagInsts.Contains(updatedSettings.Name))
            {
                systemLog.Warn("# EditTagInstCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // Removing before adding lets an unchanged name go straight back in without clashing
            // with the entry it replaces.
            parent.TagInsts.Remove(oldName);
            parent.TagInsts.Add(updatedSettings);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
