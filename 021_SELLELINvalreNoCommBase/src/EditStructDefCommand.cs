using System;
using System.Collections.Generic;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase
{
    /// <summary>
    /// This command is used to edit a structure definition of a device instance.
    /// </summary>
    public class EditStructDefCommand : EditChildCommand
    {
        public StructDef OldSettings;
        public StructDef NewSettings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config">Configuration that supplies the version of config files that might be impacted by the command execution</param>
        /// <param name="parentPath">Path to the parent of this object</param>
        /// <param name="oldSettings">Original settings to use for the device</param>
        /// <param name="newSettings">New settings to use for the device</param>
        public EditStructDefCommand(ConfigBase config, string parentPath, StructDef oldSettings, StructDef newSettings)
            : base(config.ConfigVersion, parentPath)
        {
            this.OldSettings = oldSettings;
            this.NewSettings = newSettings;

            // Locks the existing definition. A rename also locks the target path, so no other
            // command can claim that name meanwhile.
            locks.Add(new Lock(LockType.STRUCTDEF, oldSettings.Path));

            if (newSettings.Name != oldSettings.Name)
            {
                // Path example: parent "A\B" with new name "X" gives "A\B\X".
                string elementPath = parentPath + "\\" + newSettings.Name;
                locks.Add(new Lock(LockType.STRUCTDEF, elementPath));
            }
        }

        /// <summary>
        /// Constructor invoked when command is received over the network.
        /// </summary>
        /// <param name="elem">Element representing the command</param>
        public EditStructDefCommand(IDeviceConfigObjectFactory factory, IXmlElement elem)
            : base(elem)
        {
            // Depends on order: the first StructDef is the old one and the second the new one, as
            // Export writes them. Fewer than two makes this throw.
            IXmlNodeList settings = (IXmlNodeList)elem.SelectNodes("StructDef");

            OldSettings = new StructDef((IXmlElement)settings[0], factory);
            NewSettings = new StructDef((IXmlElement)settings[1], factory);
        }

        /// <summary>
        /// Exports the configuration as an XML element.
        /// </summary>
        /// <param name="doc">The XML document to which this instance will
        ///   be exported.  This method can use this reference to create XML sub-elements.</param>
        /// <returns>The XML element that was created for this instance</returns>
        public override IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditStructDefCommand"); 
            elem.AppendChild(OldSettings.Export(doc));
            elem.AppendChild(NewSettings.Export(doc));

            return elem;
        }

        /// <summary>
        /// This method is used to see if this command can be executed by the specified user
        /// </summary>
        /// <param name="username">Name of the user to authenticate</param>
        /// <param name="provider">Provider that could test credentials for validity and permissions</param>
        /// <param name="cfg">Configuration that might be interrogated to check permissions</param>
        /// <returns>true if the command can be executed</returns>
        public override bool CheckPermissions(string username, ISecurityProvider provider, ConfigBase cfg)
        {
            return provider.CheckPermission(username, Permission.EDIT_DEVTREE.Name);
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="username"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        protected override CommandResponse DoIt(string username, ConfigBase cfg, bool redo)
        {
            // Undo runs the same update with old and new swapped.
            return UpdateState(username, cfg, OldSettings.Name, NewSettings);
        }

        /// <summary>
        /// Undo the command
        /// </summary>
        /// <param name="username"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        protected override CommandResponse UndoIt(string username, ConfigBase cfg)
        {
            return UpdateState(username, cfg, NewSettings.Name, OldSettings);
        }

        private CommandResponse UpdateState(string username, ConfigBase config, string oldName, StructDef updatedSettings)
        {
            // The cast throws if the path resolves to something that is not a DevInst.
            DevInst parent = (DevInst)config.ResolvePath(parentPath);
            if (parent == null)
            {
                systemLog.Warn("# EditStructDefCommand failed - parent " + parentPath + " is missing");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);
            }

            if (parent.StructDefs.Contains(oldName) == false)
            {
                systemLog.Warn("# EditStructDefCommand failed - " + oldName + " was not found");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectNotFound);
            }

            // Renaming onto a name that is already taken is refused. Keeping the same name
            // replaces the definition in place.
            if (updatedSettings.Name != oldName && parent.StructDefs.Contains(updatedSettings.Name))
            {
                systemLog.Warn("# EditStructDefCommand failed - " + updatedSettings.Name + " already exists");
                return new CommandResponse(CmdId, CommandResponse.CommandStatus.ObjectAlreadyExists);
            }

            // Removed before adding, so a same-name edit never trips a duplicate.
            parent.StructDefs.Remove(oldName);
            parent.AddStructDef(updatedSettings);
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
    }
}
