/*
 * Keeps a device's UI tag list in step when a structure definition is deleted or restored. DoIt
 * and UndoIt act only after the base succeeds, only when the config being edited is
 * AppContainer.Config, and only when the parent path resolves to a DevInst with CanEnumTags false
 * and a tag list under its ConfiguredName. Delete removes the struct by name; undo adds a clone of
 * the deleted one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteStructDefCommand : DeleteStructDefCommand
    {
        public UIDeleteStructDefCommand(Config config, string parentPath, string structName)
            : base(config, parentPath, structName)
        {
        }

        public UIDeleteStructDefCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                //
                // Verify that we're actually editing the live config
                //
                if (config == AppContainer.Config)
                {
                    // A parent that is not a DevInst gives null through the as cast, and the tag
                    // list is left alone.
                    DevInst dev = config.ResolvePath(this.parentPath) as DevInst;
                    if (dev != null && !dev.CanEnumTags)
                    {
                        // Emulated CPU that we can regenerate tags for, remove it from taglist
                        UIDevSchema taglist;
                        // TryGetValue means a device with no tag list entry causes no exception;
                        // in that case nothing is changed.
                        if (AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out taglist))
                        {
                            taglist.StructDefs.Remove(this.deletedStructDef.Name);
                        }
                    }
                }
            }

            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                //
                // Verify that we're actually editing the live config
                //
                if (config == AppContainer.Config)
                {
                    DevInst dev = config.ResolvePath(this.parentPath) as DevInst;
                    if (dev != null && !dev.CanEnumTags)
                    {
                        // Emulated CPU that we can regenerate tags for, add it back to taglist
                        UIDevSchema taglist;
                        if (AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out taglist))
                        {
                            // The tag list receives the object returned by Clone, not
                            // deletedStructDef itself, which the command keeps.
                            StructDef structDef = deletedStructDef.Clone() as StructDef;
                            taglist.StructDefs.Add(structDef);
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
