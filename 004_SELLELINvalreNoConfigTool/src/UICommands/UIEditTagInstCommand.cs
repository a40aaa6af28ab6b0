/*
 * Mirrors tag instance edits into the UI schema of the owning device and keeps the tag status pane
 * pointing at the current tag object. After a successful base step on the application's config,
 * the outgoing tag's schema node is found by short path, removed by name, and replaced by the
 * incoming tag, whose node is then looked up. If the outgoing node was shown in the status pane,
 * the incoming one takes its place. UndoIt does the same with old and new swapped.
 */
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UIEditTagInstCommand : EditTagInstCommand
    {
        public UIEditTagInstCommand (Config config, string parentPath, TagInst oldSettings, TagInst newSettings, bool checkDependencies)
            : base (config, parentPath, oldSettings, newSettings, checkDependencies)
        {

        }

        public UIEditTagInstCommand (IConfigObjectFactory factory, XmlElement elem)
            : base (factory, elem)
        {
        
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
                DevInst dev = config.ResolvePath(parentPath) as DevInst;
                if (dev != null)
                {
                    // The schema is rewritten when UpdateTag is set, or when the device can't
                    // enumerate tags and the old tag was user created; undo checks
                    // NewSettings.UserCreated and not UpdateTag.
                    if (UpdateTag || (dev.CanEnumTags == false && OldSettings.UserCreated))
                    {
                        UIDevSchema schema;
                        if (AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out schema))
                        {
                            // Parent is assigned to the device before ShortPath is read for the
                            // schema lookup.
                            OldSettings.Parent = dev;
                            // The old node is captured before RemoveChild, since it can't be
                            // resolved once removed.
                            UITagSchema oldTag = schema.ResolvePath(OldSettings.ShortPath, true) as UITagSchema;
                            schema.RemoveChild(OldSettings.Name);

                            schema.AddTag(dev, NewSettings);
                            UITagSchema newTag = schema.ResolvePath(NewSettings.ShortPath, true) as UITagSchema;
                            // The pane gets the new tag only if both nodes exist and the old tag
                            // was actually removed from the pane, so tags that were never shown
                            // there stay out.
                            if (newTag != null && oldTag != null && AppContainer.layout.DeleteTagStatusPaneTag(oldTag))
                                AppContainer.layout.AddTagStatusPaneTag(newTag);
                        }
                    }
                }
            }
            return response;
        }

        protected override CommandResponse UndoIt (string username, Config config)
        {
            CommandResponse response = base.UndoIt(username, config);
            if (response.Status == CommandResponse.CommandStatus.Success && config == AppContainer.Config)
            {
                DevInst dev = config.ResolvePath(parentPath) as DevInst;
                UIDevSchema schema;
                if (dev != null && dev.CanEnumTags == false && NewSettings.UserCreated && AppContainer.Config.TagLists.TryGetValue(dev.ConfiguredName, out schema))
                {
                    // Undo mirror: the new tag's node is captured and removed, the old settings
                    // are added back, and the status pane is swapped the same way.
                    NewSettings.Parent = dev;
                    UITagSchema newTag = schema.ResolvePath(NewSettings.ShortPath, true) as UITagSchema;
                    schema.RemoveChild(NewSettings.Name);

                    schema.AddTag(dev, OldSettings);
                    UITagSchema oldTag = schema.ResolvePath(OldSettings.ShortPath, true) as UITagSchema;
                    if (newTag != null && oldTag != null && AppContainer.layout.DeleteTagStatusPaneTag(newTag))
                        AppContainer.layout.AddTagStatusPaneTag(oldTag);
                }
            }
            return response;
        }
    }
}
