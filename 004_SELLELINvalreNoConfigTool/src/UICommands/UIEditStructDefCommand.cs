/*
 * Keeps a device's UI tag-list schema in step with struct definition edits. Both methods run the
 * base command first and act only on success against the application's main config. Only devices
 * that can't enumerate tags and that have a tag list under their configured name are updated. The
 * struct whose name is being replaced is removed from the schema and a clone of the other settings
 * is added.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIEditStructDefCommand : EditStructDefCommand
    {
        public UIEditStructDefCommand(Config config, string parentPath, StructDef oldSettings, StructDef newSettings)
            : base(config, parentPath, oldSettings, newSettings)
        {

        }

        public UIEditStructDefCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {

        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
                DevInst dev = config.ResolvePath(parentPath) as DevInst;
                UIDevSchema schema;
                if (dev != null && dev.CanEnumTags == false && config == AppContainer.Config && AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out schema))
                {
                    // A clone goes into the schema, so it holds its own copy rather than the
                    // command's NewSettings instance.
                    StructDef newStruct = NewSettings.Clone() as StructDef;
                    schema.StructDefs.Remove(OldSettings.Name);
                    schema.StructDefs.Add(newStruct);
                }
            }
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse response = base.UndoIt(username, config);
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
                DevInst dev = config.ResolvePath(ParentPath) as DevInst;
                UIDevSchema schema;
                if (dev != null && dev.CanEnumTags == false && AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out schema))
                {
                    // On undo the cloned old struct has its references resolved against the
                    // device's StructDefs and its Parent set to the device before it enters the
                    // schema.
                    StructDef oldStruct = OldSettings.Clone() as StructDef;
                    oldStruct.ResolveReferences(config, dev.StructDefs);
                    oldStruct.Parent = dev;
                    schema.StructDefs.Remove(NewSettings.Name);
                    schema.StructDefs.Add(oldStruct);
                }
            }
            return response;
        }
    }
}
