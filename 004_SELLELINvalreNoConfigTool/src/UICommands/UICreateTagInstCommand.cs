/*
 * Mirrors user-created tag instances into the parent device's UI tag schema, for successful runs
 * against AppContainer.Config. On DoIt, the device must be unable to enumerate tags and must have
 * a tag list. The tag is then re-parented to the device, its references are resolved against the
 * device's StructDefs, and it is wrapped in a populated UITagSchema that is added to the device
 * schema. UndoIt removes that child by tag name whenever the device and its tag list are found.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.ConfigTool.Content;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    internal class UICreateTagInstCommand : CreateTagInstCommand
    {
        public UICreateTagInstCommand(int configVersion, string parentPath, TagInst tagInst) : base(configVersion, parentPath, tagInst) { }
        public UICreateTagInstCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) { }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
                DevInst drvr = config.ResolvePath(this.parentPath) as DevInst;
                UIDevSchema uiDrvrSchema;
                // Tags not marked UserCreated, and devices with tag enumeration, are skipped, so
                // no schema is built for them here.
                if (drvr != null && !drvr.CanEnumTags && this.tagInst.UserCreated && AppContainer.Config.TagLists.TryGetValue(drvr.ConfiguredName, out uiDrvrSchema))
                {
                    this.tagInst.Parent = drvr;
                    // GlobalTagName is cleared before references are resolved with a null first
                    // argument and the device's struct definitions.
                    this.tagInst.GlobalTagName = null;
                    this.tagInst.ResolveReferences(null, drvr.StructDefs);
                    // The build order is fixed. The child is created from the tag name and given
                    // the TagInst. Then the member tag, writeable state, first and subsequent
                    // children are generated, and the base register name is adjusted. Only after
                    // that is the child added to the device schema.
                    UITagSchema uiTagSchema = uiDrvrSchema.CreateChild(this.tagInst.Name) as UITagSchema;
                    uiTagSchema.TagInst = this.tagInst;
                    uiTagSchema.CreateMbrTag(this.tagInst);
                    uiTagSchema.RetrieveWriteableState();
                    uiTagSchema.GenerateFirstChild();
                    uiTagSchema.GenerateSubsequentChildren();
                    uiDrvrSchema.ModifyBaseRegName(uiTagSchema.TagInst);
                    uiDrvrSchema.AddChild(uiTagSchema);
                }
            }
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse response = base.UndoIt(username, config);
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
                DevInst drvr = config.ResolvePath(this.ParentPath) as DevInst;
                UIDevSchema uiDrvrSchema;
                if (drvr != null && AppContainer.Config.TagLists.TryGetValue(drvr.ConfiguredName, out uiDrvrSchema))
                {
                    uiDrvrSchema.RemoveChild(this.tagInst.Name);
                }
            }
            return response;
        }
    }
}
