/*
 * Keeps a device's UI tag-list schema in step with struct definition creation, but only for runs
 * against AppContainer.Config that succeed. DoIt adds a clone of the new struct definition to the
 * parent device's schema, and UndoIt removes it again by name. Only devices that cannot enumerate
 * tags receive the clone on DoIt. UndoIt removes by name from any parent device that has a tag
 * list.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    internal class UICreateStructDefCommand : CreateStructDefCommand
    {
        public UICreateStructDefCommand(int configVersion, string parentPath, StructDef structDef) : base(configVersion, parentPath, structDef) { }
        public UICreateStructDefCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) { }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
                // The parent path must resolve to a DevInst, and a tag list must exist under its
                // ConfiguredName; otherwise the schema is left as it is.
                DevInst drvr = config.ResolvePath(this.parentPath) as DevInst;
                UIDevSchema uiDrvrSchema;
                if (drvr != null && !drvr.CanEnumTags && AppContainer.Config.TagLists.TryGetValue(drvr.ConfiguredName, out uiDrvrSchema))
                {
                    StructDef dup = this.StructDef.Clone() as StructDef;
                    uiDrvrSchema.StructDefs.Add(dup);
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
                // UndoIt has no CanEnumTags check. Removing a name that was never added is left to
                // StructDefs.Remove.
                if (drvr != null && AppContainer.Config.TagLists.TryGetValue(drvr.ConfiguredName, out uiDrvrSchema))
                {
                    uiDrvrSchema.StructDefs.Remove(this.StructDef.Name);
                }
            }
            return response;
        }
    }
}
