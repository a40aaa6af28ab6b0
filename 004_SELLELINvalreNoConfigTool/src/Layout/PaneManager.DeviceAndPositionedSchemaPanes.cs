using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Content;
using SELLELIN.valreNo.ConfigTool.Content.DeviceControls;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.DeviceClasses;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SELLELIN.valreNo.ConfigTool.Layout
{
    public partial class PaneManager : IDisplayContentService
    {
        #region Devices
        public ViewPane OpenDeviceNewPane(DevInst module)
        {
            // Returns null, and opens nothing, when there is no module or when the module is
            // marked NotDisplayed.
            if (module != null && module.DisplayStatus != DevInst.DisplayType.nonConfigurable)
            {
                string title = "New " + module.ModName;
                EditDialog editDialog = new EditDialog(true);

                if (module is CLXBPDevInst)
                {
                    DeviceEditContent deviceEditContent = new DeviceEditContent();
                    deviceEditContent.InitializeNewContent(module);
                    editDialog.EditableContent = deviceEditContent;
                }
                else if (module is SiemensS7DevInst siemensDevInst)
                {
                    // The type name is added straight onto ModName with no separator in between.
                    title += "Siemens S7";
                    SiemensS7EditContent siemensS7EditContent = new SiemensS7EditContent();
                    siemensS7EditContent.InitializeNewContent(siemensDevInst);
                    editDialog.EditableContent = siemensS7EditContent;
                }
                else if (module is SiemensS7EnhDevInst siemensEnhDevInst)
                {
                    title += "Siemens S7 Enhanced";
                    SiemensS7EnhEditContent siemensS7EnhEditContent = new SiemensS7EnhEditContent();
                    siemensS7EnhEditContent.InitializeNewContent(siemensEnhDevInst);
                    editDialog.EditableContent = siemensS7EnhEditContent;
                }
                else if (module is ModbusDevInst modbusDevInst)
                {
                    if (modbusDevInst.IsBridge)
                    {
                        DeviceEditContent deviceEditContent = new DeviceEditContent();
                        deviceEditContent.InitializeNewContent(module);
                        editDialog.EditableContent = deviceEditContent;
                    }
                    else
                    {
                        ModbusEditContent modbusEditContent = new ModbusEditContent();
                        modbusEditContent.InitializeNewContent(modbusDevInst);
                        editDialog.EditableContent = modbusEditContent;
                    }
                }
                else if (module is GETcpDevInst geDevInst)
                {
                    GEEditContent geEditContent = new GEEditContent();
                    geEditContent.InitializeNewContent(geDevInst);
                    editDialog.EditableContent = geEditContent;
                }

                ViewPane editPane = CreateContentPane(title, "Images\\module.gif", new Size(13.0, 13.0), editDialog, true);
                // New panes are not serialized, so an unsaved "New" dialog is not restored with
                // the saved layout.
                editPane.Layer = 1;
                editPane.Serialize = false;
                editDialog.Host = editPane;
                ActivePage.OpenPane(editPane, true);

                return editPane;
            }

            return null;
        }

        public ViewPane OpenDeviceEditPane(string name, DevInst module, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status;
            ViewPane editPane;

            // An existing pane for this module may be keyed under any of these content types, so
            // each key is tried in turn until one is found. Bridge panes have no lookup of their
            // own, but a bridge is built with DeviceEditContent, so the first key also matches it.
            status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(DeviceEditContent), DeviceEditContent.CreateKeyContent(name)), out editPane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(SiemensS7EditContent), SiemensS7EditContent.CreateKeyContent(name)), out editPane);
                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(SiemensS7EnhEditContent), SiemensS7EnhEditContent.CreateKeyContent(name)), out editPane);
                    if (status == PanePage.ActivePaneStatus.notFound)
                    {
                        status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(ModbusEditContent), ModbusEditContent.CreateKeyContent(name)), out editPane);
                        if (status == PanePage.ActivePaneStatus.notFound)
                        {
                            status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(GEEditContent), GEEditContent.CreateKeyContent(name)), out editPane);
                        }
                    }
                }
            }

            // Still notFound means none of the keys matched, so a fresh dialog is built with the
            // content that fits the module type. If the module matches no branch, the dialog is
            // hosted without editable content.
            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = "Edit Module: " + name;
                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;

                if (module is CLXBPDevInst)
                {
                    DeviceEditContent deviceEditContent = new DeviceEditContent();
                    deviceEditContent.InitializeContent(name);
                    editDialog.EditableContent = deviceEditContent;
                }
                else if (module is SiemensS7DevInst)
                {
                    SiemensS7EditContent siemensS7EditContent = new SiemensS7EditContent();
                    siemensS7EditContent.InitializeContent(name);
                    editDialog.EditableContent = siemensS7EditContent;
                }
                else if (module is SiemensS7EnhDevInst)
                {
                    SiemensS7EnhEditContent siemensS7EnhEditContent = new SiemensS7EnhEditContent();
                    siemensS7EnhEditContent.InitializeContent(name);
                    editDialog.EditableContent = siemensS7EnhEditContent;
                }
                else if (module is ModbusDevInst modbusDevInst)
                {
                    if (modbusDevInst.IsBridge)
                    {
                        title = "Edit Bridge: " + name;
                        DeviceEditContent deviceEditContent = new DeviceEditContent();
                        deviceEditContent.InitializeContent(name);
                        editDialog.EditableContent = deviceEditContent;
                    }
                    else
                    {
                        title = "Edit Node: " + name;
                        ModbusEditContent modbusEditContent = new ModbusEditContent();
                        modbusEditContent.InitializeContent(name);
                        editDialog.EditableContent = modbusEditContent;
                    }
                }
                else if (module is GETcpDevInst)
                {
                    GEEditContent geEditContent = new GEEditContent();
                    geEditContent.InitializeContent(name);
                    editDialog.EditableContent = geEditContent;
                }

                editPane = CreateContentPane(title, "Images\\module.gif", new Size(13.0, 13.0), editDialog, true);
                editPane.Layer = 1;
                editDialog.Host = editPane;
                ActivePage.OpenPane(editPane, true);
            }

            // Locks are only taken here for a pane that already existed but was not open. A newly
            // built pane carries OpenInEditMode on its dialog, and a pane that is already open is
            // left as it is.
            if (openInEditMode && (status == PanePage.ActivePaneStatus.foundButNotOpen))
            {
                // Acquire the locks because we are finding and opening the dialog in edit mode

                EditDialog dialog = editPane.Content as EditDialog;
                if (dialog != null)
                {
                    dialog.AcquireLocks();
                }
            }

            return editPane;
        }

        public ViewPane OpenSerialPortNewPane(SerialPort serialPort)
        {
            if (serialPort != null)
            {
                // The title uses the port number, for example "COM3" for Port 3.
                string title = "New " + serialPort.parent.DisplayName + " COM" + serialPort.Port.ToString();
                EditDialog editDialog = new EditDialog(true);
                SerialPortContent editContent = new SerialPortContent();
                editContent.InitializeNewContent(serialPort);
                editDialog.EditableContent = editContent;

                ViewPane editPane = CreateContentPane(title, "Images\\serial.gif", new Size(13.0, 13.0), editDialog, true);
                editPane.Layer = 1;
                // Like new module panes, this one is left out of the serialized layout.
                editPane.Serialize = false;
                editDialog.Host = editPane;
                ActivePage.OpenPane(editPane, true);

                return editPane;
            }

            return null;
        }

        public ViewPane OpenSerialPortEditPane(SerialPort serialPort, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status;
            ViewPane editPane;

            status = ActivePage.TryActivatePane(typeof(EditDialog), EditDialog.CreateKeyContent(typeof(SerialPortContent), SerialPortContent.CreateKeyContent(serialPort.Path)), out editPane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = "Edit Serial Port: " + serialPort.Name;
                EditDialog editDialog = new EditDialog();
                SerialPortContent editContent = new SerialPortContent();

                editContent.InitializeContent(serialPort.Path);
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = editContent;

                editPane = CreateContentPane(title, "Images\\serial.gif", new Size(13.0, 13.0), editDialog, true);
                editPane.Layer = 1;
                editDialog.Host = editPane;
                ActivePage.OpenPane(editPane, true);
            }

            // As with device panes, locks are only taken when an existing pane is reopened. New
            // panes rely on OpenInEditMode instead.
            if (openInEditMode && (status == PanePage.ActivePaneStatus.foundButNotOpen))
            {
                // Acquire the locks because we are finding and opening the dialog in edit mode

                EditDialog dialog = editPane.Content as EditDialog;
                if (dialog != null)
                {
                    dialog.AcquireLocks();
                }
            }

            return editPane;
        }

        #endregion Devices
        #region Supervisory Controller
        public ViewPane OpenSupervisoryControllerEditPane(bool openInEditMode)
        {
            PanePage.ActivePaneStatus status;
            ViewPane editPane;

            status = ActivePage.TryActivatePane(typeof(EditDialog),
                 EditDialog.CreateKeyContent(typeof(SupervisoryControllerEditContent),
                                            SupervisoryControllerEditContent.CreateKeyContent("SupervisoryController")),
                out editPane);
            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = "Edit Supervisory Controller Settings";

                SupervisoryControllerEditContent editContent = new SupervisoryControllerEditContent();
                editContent.InitializeContent();

                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = editContent;

                editPane = CreateContentPane(title, "Images\\supervisoryController.gif", new Size(13.0, 13.0), editDialog, true);
                editPane.Layer = 1;
                editDialog.Host = editPane;
                ActivePage.OpenPane(editPane, true);
            }

            // Locks are only taken when the existing settings pane is reopened in edit mode. A new
            // pane gets OpenInEditMode set on its dialog.
            if (openInEditMode && (status == PanePage.ActivePaneStatus.foundButNotOpen))
            {
                // Acquire the locks because we are finding and opening the dialog in edit mode

                EditDialog dialog = editPane.Content as EditDialog;
                if (dialog != null)
                {
                    dialog.AcquireLocks();
                }
            }

            return editPane;
        }

        public ViewPane GetSupervisoryControllerEditPane()
        {
            if (ActivePage != null)
            {
                // Uses the same fixed key as the edit pane, so this finds that pane whether or not
                // it is open. Returns null when there is no active page.
                return ActivePage.FindPaneFromKeys(typeof(EditDialog),
                    EditDialog.CreateKeyContent(typeof(SupervisoryControllerEditContent),
                                               SupervisoryControllerEditContent.CreateKeyContent("SupervisoryController")));

            }
            else
            {
                return null;
            }
        }
        #endregion Supervisory Controller
        #region Generic Schemas
        public ViewPane OpenGenericSchemaPane(UISchema schema)
        {
            if (schema is UIDBSchema)
            {
                // Order matters here: the concrete schema types are checked before SchemaType. A
                // database or tag schema whose type is Prototype still opens in its own pane.
                return OpenDatabaseSchemaPane(schema.Path, "");
            }
            else if (schema is UITagSchema)
            {
                return OpenTagListPane(schema.Name);
            }
            else if (schema is UIXMLSchema || schema is UIAsciiSchema || schema is UIBinarySchema || schema is UIJSONSchema)
            {
                return OpenStandardSchemaPane(schema.Path);
            }
            else if (schema.SchemaType == SchemaType.Prototype)
            {
                return OpenPrototypePane(schema.Path);
            }
            else
            {
                return OpenSchemaPane(schema.Path);
            }
        }

        public ViewPane OpenGenericSchemaPane(string type, string name)
        {
            switch (type)
            {
                // Any type string not listed here, including mistyped database names, falls
                // through to the generic schema pane.
                case "Oracle Database":
                case "MSSQL Database":
                case "MySQL Database":
                case "PostgreSql Database":
                case "iDB2 Database":
                case "zDB2 Database":
                case "DB2 Database":
                case "Access/Excel Database":
                    return OpenDatabaseSchemaPane(AppContainer.GetFullPath(name), "");
                case "Automation Devices":
                    return OpenTagListPane(name);
                default:
                    return OpenSchemaPane(name);
            }
        }

        /// <summary>
        /// Open a tag list pane. This is used by the top ribbon to provide 
        /// direct access to the Tag/Automation Device schemas
        /// </summary>
        /// <param name="menuPlacementTarget"></param>
        public void OpenAutomationSchema(UIElement menuPlacementTarget)
        {
            // With no tag lists nothing opens. With one, it opens straight away. With more than
            // one, the user picks from a menu.
            if (AppContainer.Config.TagLists.Count == 0)
            {
                // If there are no tag/automation lists defined then return
                return;
            }
            else if (AppContainer.Config.TagLists.Count == 1)
            {
                // If there is only one tag/automation list defined then don't bother with the selection menu, just open the single pane directly
                AppContainer.layout.OpenTagListPane(AppContainer.Config.TagLists[0].Name);
            }
            else
            {
                // More than a single tag/automation list is defined, so present list to open
                ContextMenu contextMenu = new ContextMenu();

                foreach (UIDevSchema schema in AppContainer.Config.TagLists)
                {
                    MenuItem menuItem = new MenuItem();
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = schema.Name;
                    menuItem.Header = textBlock;
                    menuItem.Click += TagListSelectComplete;
                    contextMenu.Items.Add(menuItem);
                }

                contextMenu.PlacementTarget = menuPlacementTarget;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        private void TagListSelectComplete(object sender, RoutedEventArgs e)
        {
            // The list name is read back from the menu item's TextBlock header, so the header must
            // stay a TextBlock holding the exact schema name.
            string name = ((sender as MenuItem).Header as TextBlock).Text;
            AppContainer.layout.OpenTagListPane(name);
        }

        /// <summary>
        /// Open a schema pane object at select position and of appropriate size. This is used by the top ribbon to provide 
        /// direct access to the most commonly used schemas, Database and Tag/Automation Device
        /// </summary>
        /// <param name="menuPlacementTarget"></param>
        /// <param name="panePlacementTarget"></param>
        public void OpenPositionedTagList(UIElement menuPlacementTarget, ViewPane panePlacementTarget)
        {
            if (AppContainer.Config.TagLists.Count == 0)
            {
                // If there are no tag/automation lists defined then return
                return;
            }
            else if (AppContainer.Config.TagLists.Count == 1)
            {
                // If there is only one tag/automation list defined then don't bother with the selection menu, just open the single pane directly
                OpenPositionedTagList(AppContainer.Config.TagLists[0].Name, panePlacementTarget);
            }
            else
            {
                // More than a single tag/automation list is defined, so present list to open
                ContextMenu contextMenu = new ContextMenu();

                foreach (UIDevSchema schema in AppContainer.Config.TagLists)
                {
                    MenuItem menuItem = new MenuItem();
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = schema.Name;
                    menuItem.Header = textBlock;
                    // The target pane rides along on the menu item's Tag so the click handler can
                    // place the list against it.
                    menuItem.Tag = panePlacementTarget;
                    menuItem.Click += PositionedTagListSelectComplete;
                    contextMenu.Items.Add(menuItem);
                }

                contextMenu.PlacementTarget = menuPlacementTarget;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        private void PositionedTagListSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            string name = (menuItem.Header as TextBlock).Text;
            ViewPane panePlacementTarget = menuItem.Tag as ViewPane;
            OpenPositionedTagList(name, panePlacementTarget);
        }

        /// <summary>
        /// Open a schema pane object at select position and of appropriate size. This is the most basic level of opening a schema at a specific position
        /// and can be used by various VALRENO schema menu ribbons (e.g. the top ribbon, the connections ribbon)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="panePlacementTarget"></param>
        /// <returns></returns>
        public ViewPane OpenPositionedTagList(string name, ViewPane panePlacementTarget)
        {
            // The lookup only checks whether a pane exists. TryActivatePane then brings that pane
            // forward without moving it, so the placement target is not used.
            ViewPane listPane = ActivePage.FindPaneFromKeys(typeof(TagListContent), TagListContent.CreateKeyContent(name));

            if (listPane != null)
            {
                ActivePage.TryActivatePane(typeof(TagListContent), TagListContent.CreateKeyContent(name), out listPane);
            }
            else
            {
                string title = name + " Tags";

                TagListContent schemaContent = new TagListContent();
                schemaContent.InitializeContent(name);

                double width = 340;
                // The list opens to the left of the target pane and flush with its top and height.
                // For example, with a target XOffset of 200, the pane lands at 0 rather than at
                // -140.
                double xOffset = panePlacementTarget.XOffset - width;
                if (xOffset < 0) xOffset = 0;

                double height = panePlacementTarget.Height;
                double yOffset = panePlacementTarget.YOffset;

                listPane = CreatePositionedPane(title, "Images\\tags.png", new Size(16.0, 16.0), xOffset, yOffset, width, height, schemaContent);
                schemaContent.Host = listPane;
                ActivePage.OpenPane(listPane, false);
            }

            return listPane;
        }

        public void CloseTagLists()
        {
            if (ActivePage != null)
            {
                List<ViewPane> schemas = ActivePage.GetOpenContentPanes(typeof(TagListContent));
                if (schemas != null)
                {
                    // Loops until the list is empty and always closes element 0, so it relies on
                    // each Close() removing that pane from the list returned by
                    // GetOpenContentPanes. If Close() ever leaves the pane in the list, this loop
                    // never ends.
                    while (schemas.Count > 0)
                    {
                        schemas[0].Close();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a transaction select pane, positioned a below the transaction control that opened it.
        /// </summary>
        /// <param name="placementTarget"></param>
        public DBAppSelectManager OpenPositionedDBAppSelectManager(System.Windows.Controls.Control placementTarget, ITransaction parent, TransactionManager.TFilter filterType, string selectedEndpointPath, bool schemaSelected = false)
        {
            // Create a new transaction select object
            DBAppSelectManager selectManager = new DBAppSelectManager(parent, selectedEndpointPath, schemaSelected, filterType);

            // Get the position and size of the main app window
            System.Windows.FrameworkElement mainWindow = AppContainer.configWindow.GetViewArea();

            // Get the position of the platform transaction in the main window
            System.Windows.Point p = placementTarget
                                      .TransformToAncestor(AppContainer.configWindow.GetViewArea())
                                      .Transform(new Point(0, placementTarget.ActualHeight));

            double width = 400;
            double height = 300;

            // The pane's top-left starts at the bottom-left corner of the control, in view-area
            // coordinates. It is moved left or up to stay inside the view. For example, with a
            // view width of 1000 and x = 700, x becomes 600. The clamp to 0 runs last, so a view
            // smaller than the pane pins it to 0.
            double xpos = p.X;
            double ypos = p.Y;

            if (xpos + width > mainWindow.ActualWidth)
            {
                xpos = mainWindow.ActualWidth - width;
            }

            if (xpos < 0) { xpos = 0; }

            if (ypos + height > mainWindow.ActualHeight)
            {
                ypos = mainWindow.ActualHeight - height;
            }

            if (ypos < 0) { ypos = 0; }

            string windowTitle;
            // IT and BiDirectional filters select an application. Every other filter selects a
            // database.
            if (filterType == TransactionManager.TFilter.IT || filterType == TransactionManager.TFilter.BiDirectional)
            {
                windowTitle = "Select Application";
            }
            else
            {
                windowTitle = "Select Database";
            }

            // Create a pane to hold the transaction select object
            ViewPane selectPane = CreatePositionedPane(windowTitle, "Images\\schemaicon.png", new Size(16.0, 16.0), xpos, ypos, width, height, selectManager);

            // Open the pane in the ribbon and byte stuffing page
            selectManager.Host = selectPane;
            // Selection panes are short-lived and kept out of the saved layout.
            selectManager.Host.Serialize = false;
            ActivePage.OpenPane(selectPane, false);

            return selectManager;
        }

        /// <summary>
        /// Opens an endpoint pane, positioned a below the transaction or bridge control that opened it, or at the position of the parent built in transaction endpoints.
        /// </summary>
        /// <param name="placementTarget"></param>
        public EndpointOptsManager OpenPositionedEndpointManager(System.Windows.FrameworkElement placementTarget, ITransaction parent, TransactionManager.TFilter filterType, string selectedEndpointPath, Adapter adapter=null)
        {
            // Create a new endpoint select object
            EndpointOptsManager selectManager = new EndpointOptsManager(parent, filterType, adapter)
            {
                SelectedEndpointPath = selectedEndpointPath
            };

            // Get the position and size of the main app window
            System.Windows.FrameworkElement mainWindow = AppContainer.configWindow.GetViewArea();

            // Get the position of the platform transaction in the main window
            System.Windows.Point p = placementTarget
                                      .TransformToAncestor(AppContainer.configWindow.GetViewArea())
                                      .Transform(new Point(0, placementTarget.ActualHeight));

            double width = 400;  // Use same width as the transaction select so opens don't resize the screen
            double height = 300; // Use same height as the transaction select so opens don't resize the screen
            if (adapter != null)
            {
                // When opening endpoints for a specific adapter we display fewer endpoints and can shrink the window
                height = 150;
            }

            // Same clamping as the transaction select. With an adapter, the height is 150, so the
            // pane fits lower in the view before it has to move up.
            double xpos = p.X;
            double ypos = p.Y;

            if (xpos + width > mainWindow.ActualWidth)
            {
                xpos = mainWindow.ActualWidth - width;
            }

            if (xpos < 0) { xpos = 0; }

            if (ypos + height > mainWindow.ActualHeight)
            {
                ypos = mainWindow.ActualHeight - height;
            }

            if (ypos < 0) { ypos = 0; }

            string title;
            if (adapter == null)
            {
                title = "Select Automation Endpoint";
            }
            else
            {
                // The adapter name is used in the title, for example "X Endpoints".
                title = adapter.Name + " Endpoints";
            }

            // Create a pane to hold the endpoint select object
            ViewPane selectPane = CreatePositionedPane(title, "Images\\endpoint.png", new Size(16.0, 16.0), xpos, ypos, width, height, selectManager);

            // Open the pane in the ribbon and byte stuffing page
            selectManager.Host = selectPane;
            selectManager.Host.Serialize = false;
            ActivePage.OpenPane(selectPane, false);

            return selectManager;
        }

        public TriggerManager OpenPositionedTriggerManager(System.Windows.Controls.Control placementTarget, ITransaction parent, TransactionManager.TFilter filterType, TriggerEditHelper triggerEditHelper)
        {
            // Create a new trigger object
            TriggerManager triggerManager = new TriggerManager(parent, filterType, triggerEditHelper, placementTarget);

            // Get the position and size of the main app window
            System.Windows.FrameworkElement mainWindow = AppContainer.configWindow.GetViewArea();

            // Get the position of the platform transaction in the main window
            System.Windows.Point p = placementTarget
                                      .TransformToAncestor(AppContainer.configWindow.GetViewArea())
                                      .Transform(new Point(0, placementTarget.ActualHeight));
            // This pane is wider, at 500, so the right-edge clamp moves it further left. For
            // example, with a view width of 1000 and x = 700, x becomes 500.
            double width = 500;
            double height = 300;

            double xpos = p.X;
            double ypos = p.Y;

            if (xpos + width > mainWindow.ActualWidth)
            {
                xpos = mainWindow.ActualWidth - width;
            }

            if (xpos < 0) { xpos = 0; }

            if (ypos + height > mainWindow.ActualHeight)
            {
                ypos = mainWindow.ActualHeight - height;
            }

            if (ypos < 0) { ypos = 0; }

            // Create a pane to hold the transaction select object
            ViewPane triggerPane = CreatePositionedPane("Select Trigger(s)", "Images\\triggers.png", new Size(13.0, 13.0), xpos, ypos, width, height, triggerManager);

            // Open the pane in the ribbon and byte stuffing page
            triggerManager.Host = triggerPane;
            triggerManager.Host.Serialize = false;
            ActivePage.OpenPane(triggerPane, false);

            return triggerManager;
        }
        #endregion Generic Schemas
        #region Database Schemas
        public void CloseDBTables()
        {
            if (ActivePage != null)
            {
                List<ViewPane> schemas = ActivePage.GetOpenContentPanes(typeof(DatabaseSchemaContent));
                if (schemas != null)
                {
                    // Same shape as the tag list close: this only ends if Close() drops the pane
                    // from the list it came from.
                    while (schemas.Count > 0)
                    {
                        schemas[0].Close();
                    }
                }
            }
        }

        public DBTableManager OpenPositionedDBTableManager(System.Windows.Controls.Control placementTarget, ITransaction parent, DbAdapter dbAdapter)
        {
            // Create a new parameter object
            DBTableManager manager = new DBTableManager(parent, dbAdapter);

            // Get the position and size of the main app window
            System.Windows.FrameworkElement mainWindow = AppContainer.configWindow.GetViewArea();

            // Get the position of the platform transaction in the main window
            System.Windows.Point p = placementTarget
                                      .TransformToAncestor(AppContainer.configWindow.GetViewArea())
                                      .Transform(new Point(0, placementTarget.ActualHeight));

            double width = 400;
            double height = 300;

            // Same clamping as the other positioned selectors: shift left or up to fit, then floor
            // at 0.
            double xpos = p.X;
            double ypos = p.Y;

            if (xpos + width > mainWindow.ActualWidth)
            {
                xpos = mainWindow.ActualWidth - width;
            }

            if (xpos < 0) { xpos = 0; }

            if (ypos + height > mainWindow.ActualHeight)
            {
                ypos = mainWindow.ActualHeight - height;
            }

            if (ypos < 0) { ypos = 0; }

            // Create a pane to hold the parameter object
            ViewPane managerPane = CreatePositionedPane("Select Table", "Images\\SchemaIcon.png", new Size(13.0, 13.0), xpos, ypos, width, height, manager);

            // Open the pane in the ribbon and byte stuffing page
            manager.Host = managerPane;
            manager.Host.Serialize = false;
            ActivePage.OpenPane(managerPane, false);

            return manager;
        }

        public ViewPane OpenPositionedDBTablePane(string path, ViewPane panePlacementTarget)
        {
            // Splitting a path with a leading backslash gives an empty first element. For
            // "\A\B\T", split is ["", "A", "B", "T"], so the schema path becomes "\A\B" and the
            // table name is "T". If there are fewer than three parts, both stay empty and the
            // lookup below uses an empty schema key.
            string[] split = path.Split(new char[] { '\\' });
            string schemaPath = "";
            string tableName = "";
            if (split.Length > 2)
            {
                schemaPath = "\\" + split[1] + "\\" + split[2];
                if(split.Length > 3)
                {
                    tableName = split[3];
                }
                else
                {
                    tableName = "";
                }
            }
            ViewPane schemaPane = ActivePage.FindPaneFromKeys(typeof(DatabaseSchemaContent), DatabaseSchemaContent.CreateKeyContent(schemaPath));

            if (schemaPane != null)
            {
                ActivePage.TryActivatePane(typeof(DatabaseSchemaContent), DatabaseSchemaContent.CreateKeyContent(schemaPath), out schemaPane);
            }
            else
            {
                string title = path;

                DatabaseSchemaContent schemaContent = new DatabaseSchemaContent();
                schemaContent.InitializeContent(schemaPath, tableName);

                System.Windows.FrameworkElement mainWindow = AppContainer.configWindow.GetViewArea();

                double width = 340;
                // The pane opens to the right of the target and is pulled back when it would run
                // past the window's right edge. For example, with a window width of 1000 and an
                // end point of 800, xOffset becomes 660. Unlike the other placements, there is no
                // clamp to 0.
                double xOffset = panePlacementTarget.XOffset + panePlacementTarget.ActualWidth;
                if (xOffset + width > mainWindow.ActualWidth) xOffset = mainWindow.ActualWidth - width;

                double height = panePlacementTarget.Height;
                double yOffset = panePlacementTarget.YOffset;

                schemaPane = CreatePositionedPane(title, "Images\\SchemaIcon.png", new Size(16.0, 16.0), xOffset, yOffset, width, height, schemaContent);
                // The Serialize flag is not cleared and no Host is set for this pane, unlike the
                // selector panes.
                ActivePage.OpenPane(schemaPane, false);
            }

            return schemaPane;
        }

        /// <summary>
        /// Opens a procedure select pane, positioned a below the database endpoint control that opened it.
        /// </summary>
        /// <param name="placementTarget"></param>
        public ProcManager OpenPositionedProcManager(System.Windows.Controls.Control placementTarget, ITransaction parent, DbAdapter dbAdapter)
        {
            // Create a new parameter object
            ProcManager manager = new ProcManager(parent, dbAdapter);

            // Get the position and size of the main app window
            System.Windows.FrameworkElement mainWindow = AppContainer.configWindow.GetViewArea();

            // Get the position of the platform transaction in the main window
            System.Windows.Point p = placementTarget
                                      .TransformToAncestor(AppContainer.configWindow.GetViewArea())
                                      .Transform(new Point(0, placementTarget.ActualHeight));

            double width = 400;
            double height = 300;

            // Same clamping: fit inside the view area, then floor at 0.
            double xpos = p.X;
            double ypos = p.Y;

            if (xpos + width > mainWindow.ActualWidth)
            {
                xpos = mainWindow.ActualWidth - width;
            }

            if (xpos < 0) { xpos = 0; }

            if (ypos + height > mainWindow.ActualHeight)
            {
                ypos = mainWindow.ActualHeight - height;
            }

            if (ypos < 0) { ypos = 0; }

            // Create a pane to hold the parameter object
            ViewPane managerPane = CreatePositionedPane("Select Procedure", "Images\\prototypeIcon.png", new Size(16.0, 16.0), xpos, ypos, width, height, manager);

            // Open the pane in the ribbon and byte stuffing page
            manager.Host = managerPane;
            manager.Host.Serialize = false;
            ActivePage.OpenPane(managerPane, false);

            return manager;
        }

        public void CloseProcPanes()
        {
            if (ActivePage != null)
            {
                List<ViewPane> schemas = ActivePage.GetOpenContentPanes(typeof(PrototypeContent));
                if (schemas != null)
                {
                    // Only ends if each Close() removes element 0 from the list, as in the other
                    // close loops.
                    while (schemas.Count > 0)
                    {
                        schemas[0].Close();
                    }
                }
            }
        }
        #endregion Database Schemas
    }
}
