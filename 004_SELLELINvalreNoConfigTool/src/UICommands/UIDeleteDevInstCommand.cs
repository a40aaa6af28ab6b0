/*
 * Deletes a device instance from the edited config and mirrors the change in the UI device tree.
 * DoIt first checks the parent and the child. It then removes tag lists and edit panes for the
 * device and all its descendants, runs the base delete, and on success removes the matching UI
 * device and notifies listeners. UndoIt restores through the base, re-enumerates a CPU when the
 * appliance is connected, and rebuilds the UI device through
 * UICreateDevInstCommand.CreateUIDevInst.
 */
using System;
using System.Linq;
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.UICommands
{
    class UIDeleteDevInstCommand : DeleteDevInstCommand
    {
        public UIDeleteDevInstCommand(int configVersion, string parentPath, string devName)
            : base(configVersion, parentPath, devName)
        {
        }

        public UIDeleteDevInstCommand(XmlElement elem)
            : base(elem)
        {
        }

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            // These checks run before any UI cleanup. A parent path that does not resolve to an
            // HWObject returns ParentMissing, and a name missing from its DevInsts returns
            // ObjectNotFound, and in both cases no tag lists or panes are removed.
            object parentObj = config.ResolvePath(parentPath);
            HWObject parent = parentObj as HWObject;
            if (parent == null)
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ParentMissing);

            if (!parent.DevInsts.Contains(this.name))
                return new CommandResponse(this.CmdId, CommandResponse.CommandStatus.ObjectNotFound);

            // Need the DevInst object, so get it before the base command removes it
            RemoveTagListsAndEditPanes(parent.DevInsts[this.name]);
            CommandResponse retVal = base.DoIt(username, config, redo);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                //
                // Now remove from UI device instance
                //
                parent = (HWObject)AppContainer.Config.ResolveUIDevicePath(this.parentPath);
                DeleteUIDevInst(parent, this.Name);
                AppContainer.NotifyDeviceChanges();
            }
            
            return retVal;
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            CommandResponse retVal = base.UndoIt(username, config);
            if (retVal.Status == CommandResponse.CommandStatus.Success)
            {
                // Only a CPU device on a connected appliance is re-enumerated.
                // bDeviceUpdateInProgress is set first, and then EnumerateDevice is called with
                // the configuration window's dispatcher.
                if (this.deletedDevInst.IsCPU && AppContainer.CurAppliance.IsConnected)
                {
                    deletedDevInst.bDeviceUpdateInProgress = true;
                    AppContainer.onlineCommandHandler.EnumerateDevice(deletedDevInst,
                        AppContainer.configWindow.Dispatcher, false);
                }

                UICreateDevInstCommand.CreateUIDevInst((HWObject)AppContainer.Config.ResolveUIDevicePath(this.parentPath), this.deletedDevInst);
                AppContainer.NotifyDeviceChanges();
            }

            return retVal;
        }

        public static void DeleteUIDevInst(HWObject parent, string name)
        {
            parent.RemoveUIDevice(AppContainer.Config, name);
        }

        public static void RemoveTagListsAndEditPanes(DevInst dev)
        {
            AppContainer.Config.RemoveTagList(dev.Name);
            AppContainer.layout.CloseRelevantPanes(dev);
            // Works top-down: a device's own tag list (keyed by Name) and panes are removed before
            // each child is visited. For a device with children A and B, where A has child C, the
            // order is device, A, C, B.
            for (int i = 0; i < dev.DevInsts.Count; ++i)
            {
                RemoveTagListsAndEditPanes(dev.DevInsts[i]);
            }
        }
    }
}
