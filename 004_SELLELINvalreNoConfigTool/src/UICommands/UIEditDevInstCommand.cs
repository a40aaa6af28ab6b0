/*
 * Extends the device-instance edit so the UI device tree follows the model after the base edit
 * succeeds. DoIt and UndoIt both run the base step first, then resolve the source and destination
 * parent paths in the application's config. They hand off to UpdateState, with the parents and
 * settings swapped on undo, so the one routine EditUIDevInst moves the device either way.
 * EditUIDevInst either copies settings into the existing device or deletes it and builds it again,
 * re-enumerating CPUs when online. Listeners are notified of device changes afterwards.
 */
using System.Collections.Generic;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    public class UIEditDevInstCommand : EditDevInstCommand
    {
        /// <summary>
        /// Builds the command from live objects; all arguments go unchanged to the base edit
        /// command.
        /// </summary>
        public UIEditDevInstCommand(int configVersion, string srcParentPath, string destParentPath, DevInst oldSettings, DevInst newSettings)
            : base (configVersion, srcParentPath, destParentPath, oldSettings, newSettings)
        {

        }

        /// <summary>
        /// Rebuilds the command from its XML form; the base constructor is expected to call
        /// CreateDevInsts to fill the two settings.
        /// </summary>
        public UIEditDevInstCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(factory, elem)
        {

        }

        /// <summary>
        /// Relies on document order: the first DevInst child becomes the pre-edit settings and the
        /// second the post-edit settings, so swapping them would reverse the edit.
        /// </summary>
        protected override void CreateDevInsts (IConfigObjectFactory factory, XmlElement elem)
        {
            XmlNodeList devInstElems = elem.SelectNodes("DevInst");
            oldSettings = factory.CreateDevInst((XmlElement)devInstElems[0]); 
            newSettings = factory.CreateDevInst((XmlElement)devInstElems[1]);
        }

        protected override CommandResponse DoIt (string username, Config config, bool redo)
        {
            // The UI is touched only when the model edit succeeded; a failed response goes back
            // unchanged.
            CommandResponse response = base.DoIt (username, config, redo);
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                // Parents are resolved in AppContainer.Config rather than the config argument, and
                // both must be HWObjects or the command reports ParentMissing.
                HWObject oldParent = AppContainer.Config.ResolveUIDevicePath(SrcParentPath) as HWObject;
                HWObject newParent = AppContainer.Config.ResolveUIDevicePath(DestParentPath) as HWObject;
                if (newParent == null || oldParent == null)
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);

                // The device is looked up under the source parent by its old name and given the
                // new settings under the destination parent.
                return UpdateState(config, oldParent, newParent, OldSettings.Name, NewSettings);
            }
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse response = base.UndoIt(username, config);
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                HWObject oldParent = AppContainer.Config.ResolveUIDevicePath(SrcParentPath) as HWObject;
                HWObject newParent = AppContainer.Config.ResolveUIDevicePath(DestParentPath) as HWObject;
                if (newParent == null || oldParent == null)
                    return new CommandResponse(CmdId, CommandResponse.CommandStatus.ParentMissing);

                // Roles are swapped for undo: the device now sits under the destination parent
                // with the new name, so it is moved back to the source parent with the old
                // settings.
                return UpdateState(config, newParent, oldParent, NewSettings.Name, OldSettings);
            }
            return response;
        }

        /// <summary>
        /// Returns Success even when EditUIDevInst found no device to change.
        /// </summary>
        private CommandResponse UpdateState (Config config, HWObject oldParent, HWObject newParent, string oldName, DevInst updatedSettings)
        {
            EditUIDevInst(oldParent, newParent, oldName, updatedSettings);
      
            AppContainer.NotifyDeviceChanges();
            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }
       
        /// <summary>
        /// Looks first in the parent's UIDevices by name, then among serial devices by full path;
        /// for a parent path "\P\Bus" and name "Dev1" the path is "\P\Bus\Dev1". If neither lookup
        /// finds the device, nothing changes.
        /// </summary>
        public void EditUIDevInst (HWObject oldParent, HWObject newParent, string oldName, DevInst updatedSettings)
        {
            DevInst editDevice = null;
            if (!oldParent.UIDevices.TryGetValue (oldName, out editDevice))
                editDevice = AppContainer.Config.SerialPorts.GetSerialDevice (oldParent.Path + "\\" + oldName);
            if (editDevice == null)
                return;

            // Only editing the settings
            if (oldName == updatedSettings.Name && !editDevice.LocationChanged (updatedSettings) && oldParent == newParent)
            {
                // The in-place path needs the same name, an unchanged location and the same parent
                // object (reference equality), and keeps the existing instance.
                editDevice.CopySettings (updatedSettings);
                return;
            }
            else
            {
                // Remove old device and insert the new settings
                RemoveTagLists(editDevice);
                // Tag lists are dropped from editDevice before it is deleted, so the names of the
                // whole old subtree are still readable; the device is then created fresh under the
                // new parent.
                UIDeleteDevInstCommand.DeleteUIDevInst (oldParent, oldName);
                UICreateDevInstCommand.CreateUIDevInst (newParent, updatedSettings);

                // Add device to a CPU
                if (updatedSettings.IsCPU && AppContainer.CurAppliance.IsConnected)
                {
                    // For a CPU on a connected appliance, the freshly created device is flagged as
                    // updating before enumeration is queued on the config window's dispatcher.
                    DevInst cpu = AppContainer.Config.ResolveUIDevicePath(updatedSettings.DevicePath) as DevInst;
                    if (cpu != null)
                        cpu.bDeviceUpdateInProgress = true;
                    AppContainer.onlineCommandHandler.EnumerateDevice(updatedSettings, AppContainer.configWindow.Dispatcher, false);
                }
            }
        }

        /// <summary>
        /// Recursive: each device with a non-empty name has its tag list and any TagListContent
        /// pane keyed by that name removed. Children are always visited, even under an unnamed
        /// device.
        /// </summary>
        static private void RemoveTagLists (DevInst dev)
        {
            if (!string.IsNullOrEmpty(dev.Name))
            {
                AppContainer.Config.RemoveTagList (dev.Name);

                AppContainer.layout.Remove(typeof(TagListContent), TagListContent.CreateKeyContent(dev.Name));
            }

            for (int i = 0; i < dev.DevInsts.Count; ++i)
                RemoveTagLists(dev.DevInsts[i]);
        }
    }
}
