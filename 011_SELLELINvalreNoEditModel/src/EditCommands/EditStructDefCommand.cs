/*
 * Edits or renames a struct definition held by the object at a parent path, as an undoable
 * command. The parent path is resolved through the config only when the command runs. Export
 * writes the old then the new definition, and the XML constructor reads them back by position.
 * DoIt and UndoIt share UpdateState with names and settings swapped.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands {
    public class EditStructDefCommand : EditChildCommand {
        public StructDef OldSettings;
        public StructDef NewSettings;

        public EditStructDefCommand(Config config, string parentPath, StructDef oldSettings, StructDef newSettings)
            : base(config.ConfigVersion, parentPath) {
            this.OldSettings = oldSettings;
            this.NewSettings = newSettings;

            // The old definition is locked by its own Path and the new one by the parent path plus
            // its name. For example, parent \P\D and name S2 give \P\D\S2.
            this.locks.Add(new Lock(LockType.StructDef, oldSettings.Path));
            if (newSettings.Name != oldSettings.Name) {
                string path = parentPath + "\\" + newSettings.Name;
                this.locks.Add(new Lock(LockType.StructDef, path));
            }
        }

        public EditStructDefCommand(IConfigObjectFactory factory, XmlElement elem) : base(elem) {
            XmlNodeList list = elem.SelectNodes("StructDef");

            this.OldSettings = new StructDef((XmlElement)list[0], factory);
            this.NewSettings = new StructDef((XmlElement)list[1], factory);
        }

        // Not a member function of StructDef, because StructDef is a multi-command-edited object
        public override XmlElement Export(XmlDocument doc) {
            XmlElement parent = base.Export(doc);

            parent.SetAttribute("Type", "EditStructDefCommand");
            parent.AppendChild(this.OldSettings.Export(doc));
            parent.AppendChild(this.NewSettings.Export(doc));

            return parent;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config) {
            // Only EDIT_DEVTREE is checked, with no scope tied to the parent.
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo) {
            return UpdateState(username, config, this.OldSettings.Name, this.NewSettings);
        }

        protected override CommandResponse UndoIt(string username, Config config) {
            return UpdateState(username, config, this.NewSettings.Name, this.OldSettings);
        }

        private CommandResponse UpdateState(string username, Config config, string oldName,
                StructDef updatedSettings) {
            // Note: can't be anything but a DevInst if we got this far
            DevInst devInst = (DevInst)config.ResolvePath(this.parentPath);
            // A parent path that resolves to nothing yields ParentMissing.
            if (devInst == null) {
                SystemLog.Warn("# EditStructDefCommand failed - parent " + this.parentPath + " is missing");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (!devInst.StructDefs.Contains(oldName)) {
                SystemLog.Warn("# EditStructDefCommand failed - " + oldName + " was not found");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // A clash is checked only when renaming, so keeping the same name never conflicts with
            // the definition itself.
            if (updatedSettings.Name != oldName && devInst.StructDefs.Contains(updatedSettings.Name)) {
                SystemLog.Warn("# EditStructDefCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // The definition is replaced by removing and re-adding it, even without a rename.
            // Unlike the other edit commands here, no audit entry is written.
            devInst.StructDefs.Remove(oldName);
            devInst.AddStructDef(updatedSettings);

            return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
