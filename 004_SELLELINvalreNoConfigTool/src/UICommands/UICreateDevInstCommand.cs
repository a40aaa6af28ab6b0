/*
 * Mirrors device-instance creation into the UI device tree. DoIt runs the base create, then
 * resolves the parent through the UI device path. For a connected CPU it starts enumeration, and
 * it then places a clone of the device in the parent's UIDevices. UndoIt first removes the
 * device's tag lists and edit panes, then runs the base undo, and on success deletes the UI copy
 * from its parent. Both paths end by notifying device listeners.
 */
using System;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.EditModel.DeviceClasses;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    internal class UICreateDevInstCommand : CreateDevInstCommand
    {
        public UICreateDevInstCommand(int configVersion, string parentPath, DevInst devInst) : base(configVersion, parentPath, devInst) { }

        public UICreateDevInstCommand(IConfigObjectFactory factory, XmlElement elem) : base(factory, elem) { }

        protected override void CreateDevInst(IConfigObjectFactory factory, XmlElement elem)
        {
            // The device is read from the first child element named DevInst. If there is no such
            // element, the factory is handed null.
            XmlElement devInstElem = (XmlElement)elem.SelectSingleNode("DevInst");
            this.devInst = factory.CreateDevInst(devInstElem);
        }
        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            CommandResponse response = base.DoIt(username, config, redo);
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                HWObject parent;

                // The base create has already run at this point. When the UI path does not resolve
                // to an HWObject, ParentMissing replaces the base success response, and no UI
                // entry is made.
                if ((parent = AppContainer.Config.ResolveUIDevicePath(this.parentPath) as HWObject) == null)
                    return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ParentMissing);

                // Enumeration starts only for a CPU while the appliance is connected. The
                // in-progress flag is set before the call, which receives the window's dispatcher.
                if (this.DevInst.IsCPU && AppContainer.CurAppliance.IsConnected)
                {
                    this.DevInst.bDeviceUpdateInProgress = true;
                    AppContainer.onlineCommandHandler.EnumerateDevice(this.DevInst, AppContainer.configWindow.Dispatcher, false);
                }
                UICreateDevInstCommand.CreateUIDevInst(parent, this.DevInst);
                AppContainer.NotifyDeviceChanges();
            }
            return response;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // This cleanup runs before the base undo, and only when the config is a UIConfig. The
            // tag list is keyed by ConfiguredName.
            UIConfig uiConfig = config as UIConfig;
            if (uiConfig != null)
            {
                uiConfig.RemoveTagList(this.DevInst.ConfiguredName);
                AppContainer.layout.Remove(typeof(TagListContent), TagListContent.CreateKeyContent(this.DevInst.ConfiguredName));
                UIDeleteDevInstCommand.RemoveTagListsAndEditPanes(this.DevInst);
            }
            CommandResponse response = base.UndoIt(username, config);
            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                // The UI copy is removed by Name from the parent, which is resolved again from
                // ParentPath.
                UIDeleteDevInstCommand.DeleteUIDevInst((HWObject)AppContainer.Config.ResolveUIDevicePath(this.ParentPath), this.DevInst.Name);
                AppContainer.NotifyDeviceChanges();
            }
            return response;
        }

        /// <summary>
        /// Inserts a clone of devInst, with its parent set, into parent.UIDevices, so the object
        /// passed in is not placed in the UI list itself. If a device already sits at the same
        /// address, it is replaced at its index; otherwise InsertUIDevice places the clone.
        /// </summary>
        public static void CreateUIDevInst(HWObject parent, DevInst devInst)
        {
            DevInst uiDevInst = devInst.Clone() as DevInst;
            uiDevInst.parent = parent;

            // If this device already exists in UIDevices then replace it with this new object
            DevInst existingUIDevInst = parent.GetUIDeviceUsingAddress(uiDevInst);
            if (existingUIDevInst != null)
            {
                // toggle HW mismatch if module family has changed
                if (uiDevInst is CLXBPDevInst prospectiveDevInst)
                {
                    if (existingUIDevInst is CLXBPDevInst CLXBPdevInst)
                    {
                        if (parent.bHWMismatch || parent.EnumDevices.Count > 0 && CLXBPdevInst.ModuleFamily != prospectiveDevInst.ModuleFamily)
                        {
                            uiDevInst.bHWMismatch = true;
                        }
                        else
                        {
                            uiDevInst.bHWMismatch = false;
                        }
                    }
                }
                // Replacing in place keeps the position. An existing entry at index 3 is removed,
                // and the clone goes in at index 3.
                int pos = parent.UIDevices.IndexOf(existingUIDevInst);
                parent.UIDevices.RemoveAt(pos);
                parent.UIDevices.Insert(pos, uiDevInst);
            }

            // Otherwise, find where it should be in list and insert it there
            else
            {
                // A new device is flagged whenever its parent is mismatched or has any enumerated
                // devices. No module family is compared here.
                if (parent.bHWMismatch || (parent.EnumDevices.Count > 0))
                {
                    uiDevInst.bHWMismatch = true;
                }
                else
                {
                    uiDevInst.bHWMismatch = false;
                }
                parent.InsertUIDevice(AppContainer.Config, uiDevInst);
            }

            // we've added a device into the config.  update devices may
            // make the device connections.
            if (!uiDevInst.IsCPU)
            {
                uiDevInst.UpdateDevices(new AsyncCommInterfaceInfo(AppContainer.Config, AppContainer.commClient,
                    AppContainer.onlineCommandHandler, AppContainer.UserName, AppContainer.configWindow.Dispatcher));
            }
        }
    }
}
