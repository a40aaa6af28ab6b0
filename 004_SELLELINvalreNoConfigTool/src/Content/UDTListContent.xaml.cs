/*
 * Shows the user-defined types (StructDef entries) of one device in a grid and lets the user
 * create, edit or delete them through routed commands, a context menu and double-click.
 * InitializeContent binds the grid to the device, and Host must be set before new or edit panes
 * open, because both dereference m_host. Edits follow an asynchronous chain: DoEditUDT asks the
 * server for a lock, LockComplete receives the reply, and DoUDTEditImpl opens the editor with the
 * same Locks list. Deletes check every selected type for references first, then send one composite
 * command and report failure in a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Security;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.HelpInterface;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	/// <summary>
	/// Interaction logic for UDTListContent.xaml
	/// </summary>
	public partial class UDTListContent : ConfigToolContent, SELLELIN.Controls.ViewPaneLibrary.IKeyContent, SELLELIN.Controls.ViewPaneLibrary.IPaneContent
	{
        #region Members

        private String m_device;
        private DevInst m_dev;
        /// <summary>
        /// Assigned from the TagLists entry in InitializeContent but not read again in the code
        /// shown.
        /// </summary>
        private UIDevSchema m_udtSource;
        /// <summary>
        /// Set by DoEditUDT just before the lock request and handed to the editor in DoUDTEditImpl,
        /// so that editor holds the same lock list the server granted.
        /// </summary>
        private List<Lock> Locks;
        private SELLELIN.Controls.ViewPaneLibrary.ViewPane m_host;

        #endregion // Members

        public UDTListContent()
		{
            // Combines both project-type flags, so this content is offered in offline and online
            // projects alike.
            DisplayScope = SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_OFFLINE | SELLELIN.valreNo.ConfigTool.Layout.ProjectType.BF_ONLINE;
            this.InitializeComponent();
            // Commands raised from the three menu items are routed from udtContent, where they
            // reach the CanExecute and Executed handlers below.
            this.newUDTItem.CommandTarget = this.udtContent;
            this.editUDTItem.CommandTarget = this.udtContent;
            this.delUDTItem.CommandTarget = this.udtContent;
		}

        #region UserControl Implementation

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Disables the menu items up front when the user lacks EDIT_DEVTREE; the CanExecute
            // handlers and Do* methods repeat this check on every call.
            bool bCanEditTags = AppContainer.CheckPermission(Permission.EDIT_DEVTREE);
            newUDTItem.IsEnabled = bCanEditTags;
            this.editUDTItem.IsEnabled = bCanEditTags;
            this.delUDTItem.IsEnabled = bCanEditTags;
            this.udtGrid.Focus();
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Must run before the grid shows anything, since it stores the device path used for lock
        /// keys, key content and child panes.
        /// </summary>
        public void InitializeContent(String device)
        {
            m_device = device;

            // m_dev stays null when the path does not resolve to a DevInst. The context menu
            // handler, the CanExecute handlers and the Do* methods all check m_dev for null before
            // using it.
            m_dev = AppContainer.Config.ResolvePath(device) as DevInst;

            // The grid gets an ItemsSource only when the device path has a tag list; otherwise it
            // stays empty.
            if (AppContainer.Config.TagLists.Contains(device))
            {
                m_udtSource = AppContainer.Config.TagLists[device];
                udtGrid.ItemsSource = m_dev.StructDefs;
            }
        }

        public SELLELIN.Controls.ViewPaneLibrary.ViewPane Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
            }
        }

        #endregion // UserControl Implementation

        #region IKeyContent Implementation

        /// <summary>
        /// Returns the same one-element shape as CreateKeyContent, so a key built from a path
        /// before the pane exists matches the key of a loaded pane for that path.
        /// </summary>
        public String[] GetKeyContent()
        {
            return new String[] { m_device };
        }

        public static String[] CreateKeyContent(String device)
        {
            return new String[] { device };
        }

        #endregion // IKeyContent Implementation

        #region Bindings

        /// <summary>
        /// Sets visibility and enabled state each time the menu opens. Edit and delete show only
        /// with a selection on a device that can edit tags. Edit is enabled only for exactly one
        /// row, so with 3 rows selected only delete is usable. New depends only on the device.
        /// </summary>
        private void udtGrid_ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            if (this.udtGrid.SelectedItems.Count > 0)
            {
                if (m_dev != null)
                {
                    if (m_dev.CanEditTags)
                    {
                        editUDTItem.Visibility = Visibility.Visible;
                        delUDTItem.Visibility = Visibility.Visible;
                        if (this.udtGrid.SelectedItems.Count == 1)
                        {
                            editUDTItem.IsEnabled = true;
                        }
                        else
                        {
                            editUDTItem.IsEnabled = false;
                        }
                        delUDTItem.IsEnabled = true;
                    }
                    else
                    {
                        editUDTItem.Visibility = Visibility.Collapsed;
                        delUDTItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                editUDTItem.Visibility = Visibility.Collapsed;
                delUDTItem.Visibility = Visibility.Collapsed;
            }

            if (m_dev != null)
            {
                if (m_dev.CanEditTags)
                {
                    newUDTItem.Visibility = Visibility.Visible;
                }
                else
                {
                    newUDTItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows the tag-list help page and then records an audit log entry of the access through
        /// the appliance's edit handler.
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // help implementation
            Help.ShowContextHelp(AppContainer.configWindow, ContextIDs.Tag_List);


            // logging implementation
            string str = "Help Page: Tag List, accessed from UDT List Content page";
            LogMessageEditCommand logCmd = new LogMessageEditCommand(AppContainer.Config.ConfigVersion, LogType.AUDIT, str);
            AppContainer.CurAppliance.EditHandler.ExecuteCommand(logCmd, null, this.Dispatcher, null);
        }

        #endregion // Bindings

        #region NewUDT Command

        /// <summary>
        /// Sets CanExecute only in the allowed case; in all other cases the event is left
        /// untouched, and the command stays disabled.
        /// </summary>
        private void NewCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_dev != null && m_dev.CanEditTags && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        private void NewCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoNewUDT();
        }

        /// <summary>
        /// Repeats the CanExecute checks because the method can be reached without command routing
        /// having re-evaluated state.
        /// </summary>
        private void DoNewUDT()
        {
            if (m_dev == null || !m_dev.CanEditTags || !AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
                return;

            UDTEditContent newUDT = new UDTEditContent();
            newUDT.InitializeNewContent(m_device);
            SELLELIN.Controls.ViewPaneLibrary.ViewPane newPane = new SELLELIN.Controls.ViewPaneLibrary.ViewPane();
            newPane.Title = "New UDT";
            newPane.Content = newUDT;
            newPane.Serialize = false;
            newUDT.Host = newPane;
            // The pane is measured with unbounded space before its fixed 364 by 350 size is set.
            newPane.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            newPane.Height = 350;
            newPane.Width = 364;
            // Places the new pane left of the host by the grid's width and centres it vertically
            // on the host. For example, host XOffset 800 and grid width 500 give XOffset 300. Host
            // YOffset 100 and host height 400 give 100 - 175 + 200 = 125.
            newPane.XOffset = (m_host.XOffset - this.udtGrid.ActualWidth);
            newPane.YOffset = (m_host.YOffset - newPane.Height / 2 + m_host.ActualHeight / 2);
            newPane.HorizontalAlignment = HorizontalAlignment.Right;
            // The pane is added with the offsets computed above rather than layout-chosen ones,
            // then opened as a modal child of this content's host.
            AppContainer.layout.AddPaneWithoutPositioning(newPane);
            m_host.OpenModalChild(newPane);
        }

        #endregion // NewUDT Command

        #region EditUDT Command

        private void EditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only a single tag can be edited
            if (m_dev != null && m_dev.CanEditTags && udtGrid.SelectedItems.Count == 1 && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Only a double-click whose original source is a TextBlock opens the editor; double-clicks
        /// on any other element are ignored.
        /// </summary>
        private void udtGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock)
            {
                DoEditUDT();
            }
        }

        private void EditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoEditUDT();
        }

        private void DoEditUDT()
        {
            if (m_dev == null || !m_dev.CanEditTags || !AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
                return;

            // A multi-row selection is rejected with a message rather than editing the first row.
            // With no selection the method does nothing.
            if (this.udtGrid.SelectedItems.Count > 1)
            {
                AppContainer.ShowMessageBox("Select a single user defined type to edit.", "Notify");
                return;
            }

            if (this.udtGrid.SelectedItems.Count == 1)
            {
                StructDef structDef = this.udtGrid.SelectedItem as StructDef;
                if (structDef == null)
                    return;

                // Blocks the UI until LockComplete runs. The lock key is the device path, a
                // backslash and the type name, so two users editing the same type on the same
                // device ask for the same key.
                busy.StartBlocking("Acquiring locks for edit...");
                LockCommand lockcmd = new LockCommand();
                Locks = new List<Lock>() { new Lock(LockType.StructDef, ((HWObject)m_dev).Path + "\\" + ((ConfigObject)structDef).Name) };
                lockcmd.Locks = this.Locks;
                // The StructDef is passed as context so the callback, run on this dispatcher,
                // knows which type to open without re-reading the selection.
                AppContainer.commClient.SendCommandAsync(lockcmd, structDef, this.LockComplete, this.Dispatcher);
            }
        }

        /// <summary>
        /// Always ends the busy state first. On success it opens the editor; on any other status it
        /// reports the type as locked by another user.
        /// </summary>
        private void LockComplete(CommandResponse resp, object contextObj)
        {
            busy.StopBlocking();
            StructDef udt = contextObj as StructDef;
            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                DoUDTEditImpl(udt);
            }
            else
            {
                AppContainer.ShowMessageBox("The user defined type '" + this.m_device + "\\" + udt.Name + "' is locked by another user.", "Warning");
            }
        }

        /// <summary>
        /// Builds the edit pane with the same size and placement as DoNewUDT. It also passes Locks
        /// on, so the editor holds the locks acquired for this type.
        /// </summary>
        private void DoUDTEditImpl(StructDef udt)
        {
            UDTEditContent content = new UDTEditContent();
            content.InitializeContent(this.m_device, udt);
            SELLELIN.Controls.ViewPaneLibrary.ViewPane newPane = new SELLELIN.Controls.ViewPaneLibrary.ViewPane();
            newPane.Title = "Edit UDT";
            newPane.Content = content;
            content.Host = newPane;
            content.Locks = this.Locks;
            newPane.Serialize = false;
            newPane.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            newPane.Height = 350;
            newPane.Width = 364;
            newPane.XOffset = m_host.XOffset - this.udtGrid.ActualWidth;
            newPane.YOffset = m_host.YOffset - newPane.Height / 2 + m_host.ActualHeight / 2;
            newPane.HorizontalAlignment = HorizontalAlignment.Right;
            AppContainer.layout.AddPaneWithoutPositioning(newPane);
            m_host.OpenModalChild(newPane);
        }

        #endregion // EditUDT Command

        #region DeleteUDT Command

        /// <summary>
        /// Unlike edit, delete allows any non-zero number of selected rows.
        /// </summary>
        private void DeleteCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_dev != null && m_dev.CanEditTags && this.udtGrid.SelectedItems.Count > 0 && AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
            {
                e.Handled = true;
                e.CanExecute = true;
            }
        }

        private void DeleteCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoDelUDT();
        }

        private void DoDelUDT()
        {
            if (m_dev == null || !m_dev.CanEditTags || !AppContainer.CheckPermission(Permission.EDIT_DEVTREE))
                return;

            if (this.udtGrid.SelectedItems.Count > 0)
            {
                // Keeps only selected items that are StructDef instances; other objects in the
                // selection are skipped.
                List<StructDef> structDefs = new List<StructDef>();

                foreach (object item in this.udtGrid.SelectedItems)
                {
                    StructDef udt = item as StructDef;
                    if (udt != null)
                    {
                        structDefs.Add(udt);
                    }
                }

                // Checks all types before asking for confirmation. The first type still referenced
                // stops the whole delete, so with 3 selected and 1 in use, nothing is deleted.
                foreach (StructDef structDef in structDefs)
                {
                    if (m_dev.StructDefs.Contains(structDef.Name) == true)
                    {
                        // The visitor walks the device's object tree and collects every object
                        // that refers to this type name, which the message lists.
                        StructInUseVisitor usedVisitor = new StructInUseVisitor(structDef.Name);
                        m_dev.accept(usedVisitor);
                        if (usedVisitor.bIsUsed == true)
                        {
                            String UsedByText = InterfaceControls.Util.CreateUsedByText(usedVisitor.usedByList);
                            AppContainer.ShowMessageBox("The user defined type '" + structDef.Name + "' is currently in use.\nYou must delete all references to a user defined type before you can delete it.\nObjects using user defined type '" + structDef.Name + "':\n" + UsedByText, "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                            return;
                        }
                    }
                }

                if (AppContainer.ShowMessageBox("Are you sure you want to delete the selected user defined types?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return;
                }

                // Every removal goes into one composite command, so the selected types are deleted
                // together in a single edit.
                CompositeEditCommand cmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
                foreach (StructDef structDef in structDefs)
                {
                    // Types whose names are no longer in the device's StructDefs are left out of
                    // the command.
                    if (m_dev.StructDefs.Contains(structDef.Name) == true)
                    {
                        cmd.AddCommand(new DeleteStructDefCommand(AppContainer.Config, ((HWObject)this.m_dev).Path, structDef.Name));
                    }
                }

                // When no type qualifies, nothing is sent and the busy indicator is never started.
                if (cmd.Count > 0)
                {
                    busy.StartBlocking("Deleting user defined type(s)...");
                    // Runs the command through the handler's reference-resolving path.
                    // DeleteUDTCompleteCallback receives the result on this dispatcher.
                    AppContainer.editCommandHandler.ExecuteCommandWithResolveReferences(cmd, this.DeleteUDTCompleteCallback, this.Dispatcher, null);
                }
            }
        }

        /// <summary>
        /// Ends the busy state begun in DoDelUDT and shows the server's failure reason on any
        /// non-success status. Success needs no message here.
        /// </summary>
        private void DeleteUDTCompleteCallback(CommandResponse response, Command cmd, object contextObj)
        {
            busy.StopBlocking();

            if (response.Status != CommandResponse.CommandStatus.Success)
            {
                AppContainer.ShowMessageBox("Delete user defined type(s) failed!\n" + response.FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        #endregion // DeleteUDT Command
    }
}
