/*
 * Code-behind for a WPF tree of hardware ports and devices: it binds the tree to the
 * configuration's HWPorts, expands nodes as their containers appear, and turns menu,
 * routed-command and drag-and-drop actions into edit commands or editing panes. Drags and drops
 * are registered with the shared drag-drop manager on Loaded and removed on Unloaded. A drop is
 * turned into an edit command, wrapped between two ResolveReferencesCommand steps, and sent
 * asynchronously to the edit command handler; the busy indicator set before sending is cleared in
 * the callback. Delete follows the same asynchronous pattern and passes the stop entries through
 * to its callback, which may open a restart pane placed from Host. Most actions require the
 * EDIT_DEVTREE permission, and the update and status commands also need a connected appliance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.ConfigTool.UICommands;
using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.ConfigTool.Layout;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class AutomationConfigContent : ConfigToolContent, IPaneContent
    {
        /// <summary>
        /// Parameterless callback type used for the new and delete handlers that the base class's
        /// PerformNewCmd and PerformDeleteCmd invoke.
        /// </summary>
        public delegate void ConfigToolCommandHandler();

        /// <summary>
        /// Bound to Device_New in the constructor; PerformNewCmd calls it only when it is non-null.
        /// </summary>
        private ConfigToolCommandHandler m_newHander = null;
        private ConfigToolCommandHandler m_deleteHandler = null;

        /// <summary>
        /// Highlight over the current drop target; OnDeviceEnter creates it, and RemoveAdorner
        /// detaches and clears it on leave and on drop.
        /// </summary>
        TargetAdorner m_adorner;

        /// <summary>
        /// Pane that hosts this content; Device_DeleteCompleteCallback reads its offsets and
        /// minimum sizes to place the restart pane, so it must be set before a delete with stop
        /// entries completes.
        /// </summary>
        ViewPane m_host = null;

        public AutomationConfigContent()
        {
            // Flags are OR-ed so this content is shown in both offline and online projects.
            DisplayScope = ProjectType.BF_OFFLINE | ProjectType.BF_ONLINE;
 
            InitializeComponent();

            // Both delegates point at private methods, so the base-class new/delete commands act
            // on the current tree selection.
            m_newHander = new ConfigToolCommandHandler(Device_New);
            m_deleteHandler = new ConfigToolCommandHandler(Device_Delete);
        }
        /// <summary>
        /// Each load rebinds and expands the tree, then registers the tree as a drag source and as
        /// a drop target for DevInst data with enter and leave hooks.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeContent();

            DragDropUtility.TypeSpecificDropData data = new DragDropUtility.TypeSpecificDropData(OnDeviceDrop, typeof(DevInst));
            data.enter = OnDeviceEnter;
            data.leave = OnDeviceLeave;
            // The subscription check keeps a repeated Loaded from registering the same tree twice;
            // Unloaded removes both registrations, so the next load registers again.
            if (! AppContainer.dragDropManager.IsTypeDropSubscribed(automationTree, data.dType))
            {
                AppContainer.dragDropManager.SubscribeDrag(automationTree, DragDevice);
                AppContainer.dragDropManager.SubscribeDrop(automationTree, data);
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AppContainer.dragDropManager.UnsubscribeDrag(automationTree);
            AppContainer.dragDropManager.UnsubscribeDrop(automationTree);
        }
        public ViewPane Host { get => m_host; set => m_host = value; }

        /// <summary>
        /// Expands each top-level node that already has a container and hooks its generator, so its
        /// children are expanded once their containers exist (StatusChanged) and items added later
        /// are expanded too (ItemsChanged); items without a container yet are skipped.
        /// </summary>
        public void OpenAutomationTree()
        {
            for (int i = 0; i < automationTree.Items.Count; i++)
            {
                if (automationTree.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem node)
                {
                    node.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                    node.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
                    node.IsExpanded = true;
                }
            }
        }
        /// <summary>
        /// Flat index of the item reported by the last Add or Replace; -1 means none is pending.
        /// One field is shared by every hooked generator, and ItemContainerGenerator_StatusChanged
        /// consumes it.
        /// </summary>
        private int addedItemIndex = -1;
        private void ItemContainerGenerator_ItemsChanged(object sender, System.Windows.Controls.Primitives.ItemsChangedEventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            // Changes that arrive while a generator is still producing containers are ignored;
            // position-to-index mapping is only used on a settled generator.
            if (generator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // StatusChanged removes itself each time it runs, so it is hooked again here
                    // so that the new item is expanded once its container is generated.
                    generator.StatusChanged += ItemContainerGenerator_StatusChanged;
                    // Converts the generator position into a flat child index; for example, an
                    // item inserted as the third child gives 2.
                    addedItemIndex = ((System.Windows.Controls.Primitives.IItemContainerGenerator)generator).IndexFromGeneratorPosition(e.Position);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs when a hooked generator reports a status change and acts only once containers are
        /// generated. With an added index pending it expands just that item; otherwise it expands
        /// every container, hooking each child generator so expansion spreads one level deeper each
        /// time a level is generated.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if (generator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            int i = 0;

            // Unhooking before the work means this generator triggers the handler once per
            // subscription.
            generator.StatusChanged -= ItemContainerGenerator_StatusChanged;


            // Open the new item node if needed
            if(addedItemIndex != -1)
            {
                object item = generator.ContainerFromIndex(addedItemIndex);
                // Reset before use, so the next status change on any generator takes the full walk
                // below.
                addedItemIndex = -1;
                if (item is TreeViewItem node)
                {
                    node.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                    node.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
                    node.IsExpanded = true;
                }
                // Only the added item is expanded on this pass; its siblings are not walked.
                return;
            }

            // Open the rest of the nodes
            for (; ; i++)
            {
                // ContainerFromIndex returns null past the last item, which ends the open-ended
                // loop.
                object item = generator.ContainerFromIndex(i);
                if (item == null)
                {
                    break;
                }

                if (item is TreeViewItem node)
                {
                    node.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                    node.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
                    node.IsExpanded = true;
                }
            }
        }
        
        /// <summary>
        /// ItemsSource is set before OpenAutomationTree, which only reaches containers that exist
        /// at the moment it runs.
        /// </summary>
        public void InitializeContent()
        {
            automationTree.ItemsSource = AppContainer.Config.AutomationConfig.HWPorts;
            AppContainer.UpdateAutomationDevices();
            automationTree.Focus();
            OpenAutomationTree();
        }
        /// <summary>
        /// Drag-source callback: hit-tests the mouse position for a TreeViewItem and starts a Move
        /// drag only for a configured DevInst when the user has EDIT_DEVTREE; in every other case
        /// it returns false with null data and no effect.
        /// </summary>
        bool DragDevice(DragDropUtility.DragArgs args, out DataObject data, out DragDropEffects effects)
        {
            Point position = args.GetMousePosition(args.SubscribedElement);
            VisualUtility visualUtility = new VisualUtility();
            visualUtility.CalcHitItem(automationTree, position, new Type[] { typeof(TreeViewItem) });
            TreeViewItem treeItem = visualUtility.HitItem as TreeViewItem;


            if ((treeItem == null)
                || !AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                data = null;
                effects = DragDropEffects.None;
                return false;
            }

            DevInst module = treeItem.DataContext as DevInst;
            if ((module != null) && module.Configured)
            {
                // The data format key typeof(DevInst) matches the drop registration in
                // UserControl_Loaded; serial ports are DevInst objects too (ConfigureModule casts
                // one to the other), so they travel under the same key.
                data = new DataObject(typeof(DevInst), module);
                effects = DragDropEffects.Move;
                return true;
            }

            data = null;
            effects = DragDropEffects.None;

            return false;
        }

        /// <summary>
        /// Finds the TreeViewItem enclosing the hit element, asks AllowDeviceDrop for the effect,
        /// and draws a TargetAdorner only when a move is allowed; the returned effect is what the
        /// drag manager reports for this target.
        /// </summary>
        public DragDropEffects OnDeviceEnter(DragDropUtility.DropArgs args)
        {
            TreeViewItem treeItem = VisualUtility.FindVisualParent<TreeViewItem>(args.HitItem as DependencyObject);
            DragDropEffects effects = AllowDeviceDrop(treeItem, args.Data);
            if ((effects != DragDropEffects.None) && (treeItem != null))
            {
                // With no adorner layer above the tree there is no highlight, but the allowed
                // effect is still returned.
                AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(automationTree);
                if (aLayer != null)
                {
                    m_adorner = new TargetAdorner(treeItem, aLayer);
                }
            }

            return effects;
        }
        /// <summary>
        /// Rules checked in order: permission; a serial port dropped on an unconfigured serial port
        /// gives Move; an IsAncestor match gives None; a driver target must accept the module as a
        /// child and not already be its parent; a configured device target must not be a CPU, must
        /// accept the module, and must not be its parent; an unconfigured target (a slot) gives
        /// Move if the module fits under the slot's parent or if the slot is a bridge that accepts
        /// it.
        /// </summary>
        DragDropEffects AllowDeviceDrop(TreeViewItem item, object data)
        {
            if ((item == null) || ! AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                return DragDropEffects.None;
            }
            SerialPort serialPort = item.DataContext as SerialPort;
            SerialPort dataPort = data as SerialPort;
            if ((serialPort != null) && (dataPort != null) && !serialPort.Configured)
            {
                return DragDropEffects.Move;
            }

            HWObject targetItem = item.DataContext as HWObject;
            DevInst module = data as DevInst;
            if ((module != null) && (targetItem != null))
            {
                // This check runs before any parent/child rule, so it applies to driver and device
                // targets alike.
                if (targetItem.IsAncestor(module))
                {
                    return DragDropEffects.None;
                }
                if (targetItem is DrvInst)
                {
                    if (!module.CanBeChildOf(targetItem) || (module.parent == targetItem))
                    {
                        return DragDropEffects.None;
                    }
                }
                else
                {
                    // Any non-driver target is treated as a DevInst from here on.
                    DevInst targetModule = targetItem as DevInst;
                    if (targetModule.Configured)
                    {
                        if (targetModule.IsCPU)
                        {
                            return DragDropEffects.None;
                        }
                        if (!module.CanBeChildOf(targetModule) || (module.parent == targetItem))
                        {
                            return DragDropEffects.None;
                        }
                    }
                    else
                    {
                        // For example, dragging a configured module onto an unconfigured slot
                        // whose parent accepts that module type gives Move; OnDeviceDrop then puts
                        // the module in the slot's place.
                        if (module.CanBeChildOf(targetModule.parent))
                        {
                            return DragDropEffects.Move;
                        }
                        else if (targetModule.IsBridge && module.CanBeChildOf(targetModule))
                        {
                            return DragDropEffects.Move;
                        }
                        return DragDropEffects.None;
                    }
                }
                // A configured target that passes all of the checks above accepts the move.
                return DragDropEffects.Move;
            }
            return DragDropEffects.None;
        }

        /// <summary>
        /// Leaving a target only clears the highlight; None tells the drag manager this target no
        /// longer accepts the data.
        /// </summary>
        public DragDropEffects OnDeviceLeave(DragDropUtility.DropArgs args)
        {
            RemoveAdorner();
            return DragDropEffects.None;
        }
        /// <summary>
        /// Detaching and then clearing the field makes repeated calls (leave followed by drop)
        /// harmless.
        /// </summary>
        private void RemoveAdorner()
        {
            if (m_adorner != null)
            {
                m_adorner.Detach();
                m_adorner = null;
            }
        }

        /// <summary>
        /// Clears the highlight and hit-tests again at the drop point, then builds one command per
        /// case. A serial port dropped on a free serial port changes its port number. A device
        /// dropped on a driver, or on a configured bridge that is not its parent, is reparented
        /// with the target's network settings. A device dropped on a slot either takes the slot's
        /// network and ID settings, or the slot's device is first created as a configured bridge
        /// and the device is moved under it. Any other target does nothing.
        /// </summary>
        public void OnDeviceDrop(DragDropUtility.DropArgs args)
        {
            RemoveAdorner();

            Point position = args.GetMousePosition(args.SubscribedElement);
            TreeView treeView = args.SubscribedElement as TreeView;

            if (treeView == null)
            {
                return;
            }

            VisualUtility visualUtility = new VisualUtility();
            visualUtility.CalcHitItem(treeView, position, new Type[] { typeof(TreeViewItem) });

            TreeViewItem treeItem = visualUtility.HitItem as TreeViewItem;

            if (treeItem == null)
            {
                return;
            }

            SerialPort targetSerial = treeItem.DataContext as SerialPort;
            SerialPort dragSerial = args.Data as SerialPort;

            if ((targetSerial != null) && (dragSerial != null) && !targetSerial.Configured)
            {
                // The dragged port is cloned and renumbered to the target's port, so the command
                // receives the old object and a separate new one.
                SerialPort newSerial = dragSerial.Clone() as SerialPort;
                newSerial.ChangePort(AppContainer.Config, targetSerial.Port);

                // The dragged port's parent path is given for both path arguments, so only the
                // port number changes; the device branches pass a different path second.
                UIEditDevInstCommand cmd = new UIEditDevInstCommand(AppContainer.Config.ConfigVersion, dragSerial.parent.DevicePath, dragSerial.parent.DevicePath, dragSerial, newSerial);
                ExecuteDropCommand(dragSerial.DevicePath, cmd);
                return;
            }


            HWObject targetItem = treeItem.DataContext as HWObject;
            DevInst module = args.Data as DevInst;

            if ((module != null) && (targetItem != null))
            {
                // A configured target that is neither a driver nor a bridge, or is the module's
                // current parent, leaves this branch without creating a command.
                if (targetItem.Configured || (targetItem is DrvInst))
                {
                    if (((targetItem is DrvInst) || ((targetItem as DevInst).IsBridge)) && (module.parent != targetItem))
                    {
                        // A network conflict with the target stops the move with a warning before
                        // any command is built.
                        if (targetItem.NetworkConflict(module))
                        {
                            AppContainer.ShowMessageBox("Address conflict. Cannot move module to this location.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                            return;
                        }

                        // module is replaced by a clone and newModule is cloned from that, giving
                        // the command a separate before object and after object.
                        module = module.Clone() as DevInst;
                        DevInst newModule = module.Clone() as DevInst;
                        string oldParentPath = targetItem.DevicePath;
                        newModule.GetNetworkSettingsFromParent(targetItem);
                        UIEditDevInstCommand cmd = new UIEditDevInstCommand(AppContainer.Config.ConfigVersion, module.parent.DevicePath, oldParentPath, module, newModule);
                        ExecuteDropCommand(module.DevicePath, cmd);
                        return;
                    }
                }
                else
                {
                    DevInst targetModule = targetItem as DevInst;
                    if (module.CanBeChildOf(targetItem.parent))
                    {
                        module = module.Clone() as DevInst;
                        DevInst newModule = module.Clone() as DevInst;
                        string oldParentPath = targetModule.parent.DevicePath;
                        // Copying network and ID settings from the slot makes the moved module
                        // take over the slot's identity.
                        newModule.CopyNetworkSettings(targetModule as DevInst);
                        newModule.CopyIDSettings(targetModule as DevInst);
                        UIEditDevInstCommand cmd = new UIEditDevInstCommand(AppContainer.Config.ConfigVersion, module.parent.DevicePath, oldParentPath, module, newModule);
                        ExecuteDropCommand(module.DevicePath, cmd);
                        return;
                    }
                    else
                    {
                        module = module.Clone() as DevInst;
                        DevInst newModule = module.Clone() as DevInst;
                        string oldParentPath = targetItem.DevicePath;
                        newModule.GetNetworkSettingsFromParent(targetItem);
                        // The create and edit commands are added to one composite, create first,
                        // so the new parent exists before the module is moved under it;
                        // ExecuteDropCommand wraps this composite in another one.
                        CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                        // The new parent is a clone of the unconfigured target device, created
                        // under that target's own parent.
                        DevInst newParent = (targetItem as DevInst).Clone() as DevInst;
                        UICreateDevInstCommand cmdCreateParent = new UICreateDevInstCommand(AppContainer.Config.ConfigVersion, newParent.parent.DevicePath, newParent);
                        compCmd.AddCommand(cmdCreateParent);
                        // Hook up the bridge port
                        newParent.Configured = true;
                        newParent.RspToMs = "5000";
                        UIEditDevInstCommand cmdEdit = new UIEditDevInstCommand(AppContainer.Config.ConfigVersion, module.parent.DevicePath, oldParentPath, module, newModule);
                        compCmd.AddCommand(cmdEdit);
                        ExecuteDropCommand(module.DevicePath, compCmd);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Wraps the command between two ResolveReferencesCommand steps (the first built with true,
        /// the second with false) in one composite, sets the busy indicator, and runs it
        /// asynchronously with Device_DropCompleteCallback dispatched on this control's Dispatcher
        /// and no context object.
        /// </summary>
        private void ExecuteDropCommand(string devicePath, EditCommand cmd)
        {
            CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            ResolveReferencesCommand resolveCmd = new ResolveReferencesCommand(AppContainer.Config.ConfigVersion, true);
            compCmd.AddCommand(resolveCmd); 

            compCmd.AddCommand(cmd);
            // Resolve the references of the new cmd
            resolveCmd = new ResolveReferencesCommand(AppContainer.Config.ConfigVersion, false);
            compCmd.AddCommand(resolveCmd);

            // The matching StopBlocking is the first line of Device_DropCompleteCallback, which
            // runs for every response status.
            busy.StartBlocking("Moving module");

            AppContainer.editCommandHandler.ExecuteCommand(compCmd, Device_DropCompleteCallback, this.Dispatcher, null);
        }
     
        /// <summary>
        /// Stops the busy indicator before it checks the result; LockFailed shows the lock details,
        /// Success is silent, and any other status shows a generic failure.
        /// </summary>
        private void Device_DropCompleteCallback(SELLELIN.valreNo.EditModel.Comm.CommandResponse response, SELLELIN.valreNo.EditModel.Comm.Command cmd, object contextObj)
        {
            busy.StopBlocking();

            switch (response.Status)
            {
                case SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.LockFailed:
                    LockFailedResponse r = response as LockFailedResponse;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + r.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    break;

                case CommandResponse.CommandStatus.Success:
                    break;

                default:
                    AppContainer.ShowMessageBox("Module move failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    break;
            }
        }

        /// <summary>
        /// Opens configuration for a selected DevInst unless its DisplayStatus is nonConfigurable;
        /// otherwise it opens the supervisory controller pane only when that is what is selected.
        /// </summary>
        private void automationTree_SELLELINMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DevInst module = automationTree.SelectedItem as DevInst;
            if ((module != null) && (module.DisplayStatus != DevInst.DisplayType.nonConfigurable))
            {
                ConfigureModule(module);
            }
            else
            {
                if (automationTree.SelectedItem is SupervisoryController)
                {
                    AppContainer.layout.OpenSupervisoryControllerEditPane(true);
                }
            }
        }
        /// <summary>
        /// Asks the parent for the submodule types allowed by the license activation. With none it
        /// does nothing, with one it creates the submodule and opens the new-device pane directly,
        /// and with several it pops a context menu centred on the tree.
        /// </summary>
        private void NewModule(HWObject module)
        {
            ContextMenu addModuleMenu = new ContextMenu();
            ModuleInfo[] moduleInfoArray = module.GetSubModuleInfo(AppContainer.LicenseActivation);
            if ((moduleInfoArray == null) || (moduleInfoArray.Length == 0))
            {
                return;
            }
            if(moduleInfoArray.Length == 1)
            {
                DevInst newModule = module.CreateSubModule(moduleInfoArray[0]);
                AppContainer.layout.OpenDeviceNewPane(newModule);
                return;
            }

            foreach (ModuleInfo p in moduleInfoArray)
            {
                MenuItem submoduleMenu = new MenuItem();
                submoduleMenu.Header = p.moduleName;
                submoduleMenu.Click += NewModuleComplete;
                // The parent is stored in the ModuleInfo carried by Tag, because NewModuleComplete
                // receives only the menu item.
                p.parent = module;
                submoduleMenu.Tag = p;
                addModuleMenu.Items.Add(submoduleMenu);
            }
            addModuleMenu.PlacementTarget = automationTree;
            addModuleMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            addModuleMenu.IsOpen = true;
        }
        /// <summary>
        /// Unhooks itself from the clicked item, then creates the submodule under the parent
        /// recorded in the item's ModuleInfo and opens the new-device pane.
        /// </summary>
        private void NewModuleComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= NewModuleComplete;
            ModuleInfo modInfo = (sender as MenuItem).Tag as ModuleInfo;
            DevInst newModule = modInfo.parent.CreateSubModule(modInfo);
            AppContainer.layout.OpenDeviceNewPane(newModule);
        }
        /// <summary>
        /// Null is ignored. Serial ports open the serial edit pane when configured, or go through
        /// driver selection when not. Other devices open the edit pane when configured, named by
        /// DevicePath for bridges and by ConfiguredName otherwise, or the new-device pane when not
        /// configured.
        /// </summary>
        private void ConfigureModule(DevInst module)
        {
            if (module != null)
            {
                SerialPort serialPort = module as SerialPort;
                if (serialPort != null)
                {
                    if (module.Configured)
                    {
                        AppContainer.layout.OpenSerialPortEditPane(serialPort, true);
                    }
                    else
                    {
                        CreateNewSerialModule(serialPort);
                    }
                }
                else
                {
                    string deviceName;
                    if (module.IsBridge)
                    {
                        deviceName = module.DevicePath;
                    }
                    else
                    {
                        deviceName = module.ConfiguredName;
                    }
                    if (module.Configured)
                    {
                        AppContainer.layout.OpenDeviceEditPane(deviceName, module, true);
                    }
                    else
                    {
                        AppContainer.layout.OpenDeviceNewPane(module);
                    }
                }
            }
        }

        // The ConfigToolContent new/delete handler methods
        public override void PerformNewCmd()
        {
            // The base class's new command lands here and runs whatever handler the constructor
            // bound.
            if (m_newHander != null) m_newHander();
        }
        public override void PerformDeleteCmd()
        {
            if (m_deleteHandler != null) m_deleteHandler();
        }
        /// <summary>
        /// A selection that is not a DevInst gives null, which ConfigureModule ignores.
        /// </summary>
        private void Device_New()
        {
            DevInst module = automationTree.SelectedItem as DevInst;
            ConfigureModule(module);
        }

        private void Device_Delete()
        {
            DevInst module = automationTree.SelectedItem as DevInst;
            DeleteModule(module);
        }

        /// <summary>
        /// Refuses with a used-by list if anything references the module; otherwise asks for
        /// confirmation, builds a delete command from the parent path and name, and asks a second
        /// time when running dependent objects would have to be stopped, before executing with
        /// reference resolution.
        /// </summary>
        private void DeleteModule(DevInst module)
        {
            if (module != null)
            {
                List<string> usedBy = new List<string>();
                if (module.DeviceInUse(AppContainer.Config, usedBy))
                {
                    string details = "The module is used by the following...\n" + InterfaceControls.Util.CreateUsedByText(usedBy);
                    AppContainer.ShowMessageBox("The module is currently in use.\nYou must delete all references to the module before you can delete it.\n" + details,
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                }
                else
                {
                    if (AppContainer.ShowMessageBox("Are you sure you want to delete the selected device?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        UIDeleteDevInstCommand cmd = new UIDeleteDevInstCommand(AppContainer.Config.ConfigVersion, module.parent.DevicePath, module.Name);
                        bool continueDelete = true;
                        // Stop entries are gathered before execution and handed to the callback as
                        // its context object, so the restart pane can list them afterwards.
                        IEnumerable<StopEntry> stopEntries = cmd.GetRunningStopEntries(AppContainer.Config);
                        if (stopEntries.Any())
                        {
                            if (AppContainer.ShowMessageBox("The device you are deleting has dependent objects.\nDo you wish to stop the following objects and delete the module?\n" + cmd.GetStopTriggersWarningList(AppContainer.Config),
                                    "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                            {
                                continueDelete = false;
                            }
                        }
                        if (continueDelete)
                        {
                            busy.StartBlocking("Deleting module");
                            // The busy indicator is cleared by Device_DeleteCompleteCallback
                            // whatever the outcome.
                            AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd, Device_DeleteCompleteCallback, this.Dispatcher, stopEntries);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On success with stop entries it opens a restart pane offset from Host by Host's minimum
        /// size, for example XOffset 100 and MinWidth 300 place it at x 400, and fills it with
        /// those entries. The context must be a List&lt;StopEntry&gt; at run time, because
        /// otherwise the cast yields null and no pane opens.
        /// </summary>
        private void Device_DeleteCompleteCallback(SELLELIN.valreNo.EditModel.Comm.CommandResponse response, SELLELIN.valreNo.EditModel.Comm.Command cmd, object contextObj)
        {
            busy.StopBlocking();

            switch (response.Status)
            {
                case SELLELIN.valreNo.EditModel.Comm.CommandResponse.CommandStatus.Success:
                    {
                        EditCommand editCmd = cmd as EditCommand;
                        List<StopEntry> stopEntries = contextObj as List<StopEntry>;
                        if ((editCmd != null) && (stopEntries != null) && stopEntries.Any())
                        {
                            string title = "Dependent Stopped Objects";
                            ViewPane vp = AppContainer.layout.OpenRestartPane(title, Host.XOffset + Host.MinWidth, Host.YOffset + Host.MinHeight, Host.HorizontalAlignment, Host.VerticalAlignment);
                            if (vp.Content is RestartPaneContent)
                            {
                                (vp.Content as RestartPaneContent).FillRestartList(stopEntries);
                            }
                        }
                    }
                    break;

                case CommandResponse.CommandStatus.LockFailed:
                    LockFailedResponse r = response as LockFailedResponse;
                    AppContainer.ShowMessageBox("Failed to acquire locks!" + r.GetDetails(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    break;

                default:
                    AppContainer.ShowMessageBox("Module configuration delete failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    break;
            }
        }

        /// <summary>
        /// Opens the tag list only when the configuration holds a list keyed by the module's Name.
        /// </summary>
        private void OnOpenTagList(object sender, RoutedEventArgs e)
        {
            DevInst module = (sender as MenuItem).DataContext as DevInst;
            if (AppContainer.Config.TagLists.Contains(module.Name))
            {
                AppContainer.layout.OpenTagListPane(module.Name);
            }
        }
        /// <summary>
        /// An update is requested only for a CPU while the appliance is connected, and it is
        /// identified by ConfiguredName.
        /// </summary>
        private void OnUpdateTagList(object sender, RoutedEventArgs e)
        {
            DevInst module = (sender as MenuItem).DataContext as DevInst;
            if(module.IsCPU && AppContainer.CurAppliance.IsConnected)
            {
                // async call
                ViewManager.UpdateTagList(module.ConfiguredName);
            }
        }
        /// <summary>
        /// Runs each time a menu opens and sets the state of three named items from the device in
        /// their DataContext. OpenTagList is enabled for a CPU only when there is no hardware
        /// mismatch, it is configured and its tag list exists; for other devices it is hidden.
        /// UpdateTagList and CheckDeviceStatus are disabled without permission, enabled for a
        /// configured CPU that can enumerate tags, disabled for an unconfigured one, and hidden for
        /// every other device.
        /// </summary>
        private void TagListContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            if (menu != null)
            {
                for (int i = 0; i < menu.Items.Count; i++)
                {
                    MenuItem menuItem = menu.Items[i] as MenuItem;
                    if (menuItem != null)
                    {
                        DevInst module = menuItem.DataContext as DevInst;
                        if ((menuItem.Name == "OpenTagList") && (module != null))
                        {
                            if (module.IsCPU)
                            {            
                                if (!module.bHWMismatch && module.Configured  && AppContainer.Config.TagLists.Contains(module.Name))
                                {
                                    menuItem.IsEnabled = true;
                                }
                                else
                                {
                                    menuItem.IsEnabled = false;
                                }
                            }
                            else
                            {
                                // The item just above OpenTagList is hidden as well when it is a
                                // Separator, so no stray divider is left.
                                Separator separator = menu.Items[i - 1] as Separator;
                                if (separator != null)
                                {
                                    separator.Visibility = Visibility.Collapsed;
                                }
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                        }
                        if ((menuItem.Name == "UpdateTagList") && (module != null))
                        {
                            if (!AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
                            {
                                menuItem.IsEnabled = false;
                            }
                            else if (module.IsCPU && module.CanEnumTags)
                            {
                                if (module.Configured)
                                {
                                    menuItem.IsEnabled = true;
                                }
                                else
                                {
                                    menuItem.IsEnabled = false;
                                }
                            }
                            else
                            {
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                        }
                        if ((menuItem.Name == "CheckDeviceStatus") && (module != null))
                        {
                            if (!AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
                            {
                                menuItem.IsEnabled = false;
                            }
                            else if (module.IsCPU && module.CanEnumTags)
                            {
                                if (module.Configured)
                                {
                                    menuItem.IsEnabled = true;
                                }
                                else
                                {
                                    menuItem.IsEnabled = false;
                                }
                            }
                            else
                            {
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Shows the help topic, then records a SYSTEM log entry through the appliance's edit
        /// handler without a completion callback.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.Automation_Adapter);
            string text = "Help Page: Automation Adapter, accessed from Automation Config Content";
            LogMessageEditCommand logCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.SYSTEM, text);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logCmd, null, this.Dispatcher, null);
        }


        /// <summary>
        /// Starts a device update on each hardware port, giving each its own AsyncCommInterfaceInfo
        /// built from the shared config, comm client, online handler, user name and window
        /// dispatcher.
        /// </summary>
        private void UpdateCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            for (int i = 0; i < AppContainer.Config.AutomationConfig.HWPorts.Count; i++)
            {
                AppContainer.Config.AutomationConfig.HWPorts[i].UpdateDevices(new AsyncCommInterfaceInfo(AppContainer.Config, AppContainer.commClient, AppContainer.onlineCommandHandler, AppContainer.UserName, AppContainer.configWindow.Dispatcher));
            }
        }

        /// <summary>
        /// If the conditions fail, the event is left unhandled, so it keeps routing and the command
        /// stays disabled unless another handler enables it.
        /// </summary>
        private void UpdateCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.IsConnected && (AppContainer.Config.AutomationConfig != null) && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Acts only on a selected DevInst; ports and other objects are ignored.
        /// </summary>
        private void CheckStatusCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DevInst module = automationTree.SelectedItem as DevInst;
            if (module != null)
            {
                module.CheckDeviceStatus(AppContainer.commClient, AppContainer.configWindow.Dispatcher);
            }
        }

        /// <summary>
        /// Same gate as UpdateCmd_CanExecute: a connected appliance, an automation config and
        /// EDIT_DEVTREE.
        /// </summary>
        private void CheckStatusCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (AppContainer.CurAppliance.IsConnected && (AppContainer.Config.AutomationConfig != null) && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only an unconfigured serial port goes to driver selection; configured serial ports and
        /// every other HWObject go to submodule creation.
        /// </summary>
        private void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            HWObject module = automationTree.SelectedItem as HWObject;
            if (module != null)
            {
                SerialPort serialPort = module as SerialPort;
                if ((serialPort != null) && !serialPort.Configured)
                {
                    CreateNewSerialModule(serialPort);
                }
                else
                {
                    NewModule(module as HWObject);
                }
            }
        }

        /// <summary>
        /// Carries the chosen driver and the clicked port number from the menu item's Tag to
        /// SelectSerialPortDriverComplete.
        /// </summary>
        class NewSerialInfo
        {
            public DrvInst drvInst;
            public int port;

            public NewSerialInfo(DrvInst drvInst, int port)
            {
                this.drvInst = drvInst;
                this.port = port;
            }
        }

        /// <summary>
        /// The port's parent must be a SerialPorts with at least one driver. With exactly one
        /// driver the new port is created at once; with several a menu offers each driver. The new
        /// port gets the driver as its parent and keeps the clicked port's number, so clicking port
        /// 3 yields a new port 3.
        /// </summary>
        private void CreateNewSerialModule(SerialPort serialPort)
        {
            ContextMenu addSerialMenu = new ContextMenu();
            SerialPorts ports = serialPort.parent as SerialPorts;
            if ((ports == null) || (ports.DrvInsts.Count == 0))
            {
                return;
            }

            if (ports.DrvInsts.Count == 1)
            {
                DrvInst drvInst = ports.DrvInsts[0];
                SerialPort newSerialPort = drvInst.CreateSerialModule();
                newSerialPort.parent = drvInst;
                newSerialPort.Port = serialPort.Port;
                AppContainer.layout.OpenSerialPortNewPane(newSerialPort);
                return;
            }

            foreach (DrvInst d in ports.DrvInsts)
            {
                MenuItem submoduleMenu = new MenuItem();
                submoduleMenu.Header = d.Name;
                submoduleMenu.Click += SelectSerialPortDriverComplete;
                submoduleMenu.Tag = new NewSerialInfo(d, serialPort.Port);
                addSerialMenu.Items.Add(submoduleMenu);
            }
            addSerialMenu.PlacementTarget = automationTree;
            addSerialMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            addSerialMenu.IsOpen = true;
        }

        /// <summary>
        /// Follows the NewModuleComplete pattern: it unhooks the click, reads the tagged info, and
        /// opens the new serial port pane.
        /// </summary>
        private void SelectSerialPortDriverComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= SelectSerialPortDriverComplete;
            NewSerialInfo info = (sender as MenuItem).Tag as NewSerialInfo;

            SerialPort newSerialPort = info.drvInst.CreateSerialModule();
            newSerialPort.parent = info.drvInst;
            newSerialPort.Port = info.port;
            AppContainer.layout.OpenSerialPortNewPane(newSerialPort);

        }

        /// <summary>
        /// Any HWObject selection enables New when the user has EDIT_DEVTREE; NewCmd_Executed then
        /// decides which path to take.
        /// </summary>
        private void NewCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((automationTree.SelectedItem is HWObject) && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Unlike the double-click handler, this does not check DisplayStatus before configuring a
        /// DevInst.
        /// </summary>
        private void EditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DevInst module = automationTree.SelectedItem as DevInst;
            if (module != null)
            {
                ConfigureModule(module);
            }
            else
            {
                if (automationTree.SelectedItem is SupervisoryController)
                {
                    AppContainer.layout.OpenSupervisoryControllerEditPane(true);
                }
            }
        }

        /// <summary>
        /// Enabled for a DevInst or SupervisoryController selection, and only with EDIT_DEVTREE.
        /// </summary>
        private void EditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (((automationTree.SelectedItem as DevInst) != null) || automationTree.SelectedItem is SupervisoryController)
            {
                if (AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
                {
                    e.Handled = true;
                    e.CanExecute = true;
                }
            }
        }

        private void DeleteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DevInst module = automationTree.SelectedItem as DevInst;
            if (module != null)
            {
                DeleteModule(module);
            }
        }

        /// <summary>
        /// Unconfigured devices cannot be deleted; only a configured DevInst with permission
        /// enables Delete.
        /// </summary>
        private void DeleteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DevInst module = automationTree.SelectedItem as DevInst;
            if ((module != null) && module.Configured && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Opens the tag status pane whatever is selected.
        /// </summary>
        private void OnOpenTagStatus(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenTagStatusPane();
        }
    }
}
