using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    /// <summary>
    /// Delete-tag command that also removes user-created tags from an emulated CPU's tag list and
    /// status pane.
    /// </summary>
    class UIDeleteTagInstCommand : DeleteTagInstCommand
    {
        /// <summary>
        /// Records whether the tag was on the status pane, so undo puts it back only in that case.
        /// </summary>
        bool statusTagDeleted;
        public UIDeleteTagInstCommand(Config config, string parentPath, TagInst tagInst)
            : base(config, parentPath, tagInst)
        {
        }

        public UIDeleteTagInstCommand(XmlElement elem)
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
                    // Only the live config is changed, and only for devices that cannot enumerate
                    // tags and for tags the user created.
                    DevInst dev = config.ResolvePath(this.parentPath) as DevInst;
                    UIDevSchema taglist;
                    // Only update tag list if we're not delving into an enumerated CPU
                    // (Don't add data tags [if CPU's emulated] back to the taglist)
                    if (dev != null && !dev.CanEnumTags 
                        && this.deletedTagInst.UserCreated
                        && AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out taglist))
                    {
                        // Resolve path depends on the Parent being set
                        this.deletedTagInst.Parent = dev;
                        // Okay to remove tag by short path, as the tag is not 
                        // global, therefore it is not multilevel.
                        this.statusTagDeleted = AppContainer.layout.DeleteTagStatusPaneTag(taglist.ResolvePath(
                            this.deletedTagInst.ShortPath, true) as UITagSchema);
                        // Remove the tag from the tag list after its status-pane entry has been
                        // resolved through that list.
                        taglist.RemoveChild(this.deletedTagInst.Name);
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
                    UIDevSchema taglist;
                    // Undo checks UserCreated as DoIt does; whether the tag was on the status pane is
                    // taken from statusTagDeleted.
                    if (dev != null && !dev.CanEnumTags && this.deletedTagInst.UserCreated && AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out taglist))
                    {
                        // Pop the tag back onto the taglist, with link for item scaling
                        this.deletedTagInst.Parent = dev;
                        // Clear the global name and resolve references against the device's struct
                        // defs, so the tag is rebuilt as a local tag.
                        this.deletedTagInst.GlobalTagName = null;
                        this.deletedTagInst.ResolveReferences(null, dev.StructDefs);
                        // Build the schema fully, with member tags, writeable state, first child
                        // and base register name, before AddChild makes it visible.
                        UITagSchema tagSchema = taglist.CreateChild(this.deletedTagInst.Name) as UITagSchema;
                        tagSchema.TagInst = this.deletedTagInst;
                        tagSchema.CreateMbrTag(this.deletedTagInst);
                        tagSchema.RetrieveWriteableState();
                        tagSchema.GenerateFirstChild();
                        taglist.ModifyBaseRegName(tagSchema.TagInst);
                        taglist.AddChild(tagSchema);
                        if (this.statusTagDeleted)
                        {
                            // The path is resolved again after AddChild, because the schema only
                            // becomes reachable once it has been added.
                            AppContainer.layout.AddTagStatusPaneTag(
                                taglist.ResolvePath(this.deletedTagInst.ShortPath, true) as UITagSchema);
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
