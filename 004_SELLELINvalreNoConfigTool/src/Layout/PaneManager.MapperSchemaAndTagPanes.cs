/*
 * Opens, re-activates or looks up the floating panes for PLC triggers, user functoids, maps,
 * schemas, tag lists, UDT lists, database schemas and prototypes on the active pane page. Most
 * open methods follow one pattern: ask ActivePage.TryActivatePane with a content type and a key
 * built by that content's CreateKeyContent, and build a new content, wrap it with
 * CreateContentPane and open it only when the status is notFound. Edit-style content is hosted in
 * an EditDialog, and when such a pane is found but not open in edit mode, its locks are acquired
 * again. The functoid toolbox and the new user functoid pane share
 * AppContainer.Config.ListOfNestedUserFunctoids: the toolbox clears it, and each new functoid
 * appends a generated name to it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.Content;

using SELLELIN.valreNo.ConfigTool.Mapper.Functoid_Palette;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;


namespace SELLELIN.valreNo.ConfigTool.Layout
{
    public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
    {
        /// <summary>
        /// Opens the edit pane for the PLC trigger at path, or re-activates the existing one, and
        /// returns the pane.
        /// </summary>
        public ViewPane OpenPLCTriggerEditPane(string path, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status;
            ViewPane pane;

            // The lookup key nests the trigger's own key inside an EditDialog key, so a trigger
            // pane is told apart from other EditDialog panes by both the content type and the
            // path.
            status = ActivePage.TryActivatePane(
                typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(PLCTriggerEditContent),
                    PLCTriggerEditContent.CreateKeyContent(path)),
                out pane);

            // Only a missing pane is built; any other status leaves the pane that TryActivatePane
            // returned as the result.
            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = "Trigger: " + path;

                PLCTriggerEditContent content = new PLCTriggerEditContent();
                content.InitializeContent(path);

                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = content;

                pane = CreateContentPane(title, "Images\\triggers.png", new System.Windows.Size(13, 13), editDialog, true);
                // The dialog gets its host pane only after CreateContentPane has wrapped it, so
                // Host is set before the pane is opened.
                editDialog.Host = pane;
                ActivePage.OpenPane(pane);
            }
            else if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                // A pane that exists but is not open only gets its edit locks acquired again when
                // edit mode is asked for; without edit mode it is returned as it is.
                EditDialog editDialog = pane.Content as EditDialog;
                if (editDialog != null)
                {
                    editDialog.AcquireLocks();
                }
            }

            return pane;
        }

        /// <summary>
        /// Opens a status pane for the trigger at path, keyed only by the path; returns null when
        /// there is no active page.
        /// </summary>
        public ViewPane OpenTriggerStatusPane(string path)
        {
            if (ActivePage != null)
            {
                ViewPane pane;

                string title = path + " Status";

                PanePage.ActivePaneStatus status;
                // The key is a one-element string array holding the path, not an EditDialog key,
                // so this pane is found separately from the trigger edit pane for the same path.
                status = ActivePage.TryActivatePane(typeof(TriggerStatusContent), new string[] { path }, out pane);
                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    TriggerStatusContent content = new TriggerStatusContent();
                    content.InitializeContent(path);
                    pane = CreateContentPane(title, "Images\\triggers.png", new System.Windows.Size(13, 13), content, true);
                    content.Host = pane;
                    ActivePage.OpenPane(pane);
                }

                return pane;
            }
            else
                return null;
        }


        /// <summary>
        /// Creates a functoid under a generated name, shows it in a new map view inside an
        /// EditDialog and opens it; nothing is looked up first, so each call opens another pane.
        /// </summary>
        public ViewPane OpenNewUserFunctoidPane()
        {
            string funcName = "New User Functoid";


            UserDefFuncMapView mapView = new UserDefFuncMapView();
            // When names from earlier calls are still in ListOfNestedUserFunctoids, the next name
            // is derived from the last one; otherwise it starts from "UserFunctoid".
            if (AppContainer.Config.ListOfNestedUserFunctoids.Count > 0)
            {
                string newName;
                do
                {
                    // Each pass takes the last listed name, makes a name from it with the
                    // nested-name check, appends it, and repeats while Config.UserFunctoids
                    // already holds that name, so every rejected name also stays in the list.
                    int cnt = AppContainer.Config.ListOfNestedUserFunctoids.Count();
                    newName = AppContainer.Config.ListOfNestedUserFunctoids.ElementAt(cnt - 1);
                    newName = StringUtility.GetUniqueName(newName, new StringUtility.CheckForNameUsed(AppContainer.Config.CheckForNestedFunctoidNameUsed));
                    AppContainer.Config.ListOfNestedUserFunctoids.Add(newName);
                }
                while (AppContainer.Config.UserFunctoids.ContainsKey(newName) == true);


            }
            else
            {
                // The first name of a fresh list is checked with CheckForFunctoidNameUsed rather
                // than the nested-name check used in the loop above.
                string newName = StringUtility.GetUniqueName("UserFunctoid",
                    new StringUtility.CheckForNameUsed(AppContainer.Config.CheckForFunctoidNameUsed));
                AppContainer.Config.ListOfNestedUserFunctoids.Add(newName);
            }



            // Both branches have just appended the chosen name, so Last() gives the name of this
            // new functoid.
            UserFunctoid funct = new UserFunctoid(AppContainer.Config.ListOfNestedUserFunctoids.Last());

            // The view model gets message-box notification and query services, the current
            // appliance and the config window's dispatcher before it is bound to the view.
            UserFunctoidVM funcVM = new UserFunctoidVM(AppContainer.Config, funct, true, null);
            ((INotify)funcVM.NotifyBehavior).Notify += MessageBoxQueryService.NotifyService;
            ((ICanQuery)funcVM.QueryBehavior).QueryService = MessageBoxQueryService.GetService();
            funcVM.Appliance = AppContainer.CurAppliance;
            funcVM.Dispatcher = AppContainer.configWindow.Dispatcher;

            mapView.DataContext = funcVM;
            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = mapView;
            // The pane is 500 by 520 and titled with the fixed "New User Functoid" text, not with
            // the generated functoid name.
            ViewPane pane = CreateContentPane(funcName, "Images\\mapping.png",
                new System.Windows.Size(16, 16), editDialog, true, 500, 520);
            pane.Serialize = false;  // Don't serialize this pane.	
            editDialog.Host = pane;
            ActivePage.OpenPane(pane);

            return pane;
        }


        /// <summary>
        /// Opens a functoid on its own, with no map, functoid path, instance name or title, which
        /// selects the plain view-model constructor below.
        /// </summary>
        public ViewPane OpenUserFunctoidPane(string funcName, bool openInEditMode)
        {
            return OpenUserFunctoidPane(funcName, null, null, null, null, openInEditMode);
        }


        /// <summary>
        /// Opens or re-activates the map view of the user functoid named funcName, asking for a
        /// password when the functoid has one; returns null if that prompt is cancelled.
        /// </summary>
        public ViewPane OpenUserFunctoidPane(string funcName, string mapPath, string functoidPath, string instanceName, string title, bool openInEditMode)
        {
            ViewPane pane = null;
            try
            {
                // The key includes funcName, mapPath and functoidPath, so the same functoid opened
                // from different maps or functoid positions gets separate panes.
                PanePage.ActivePaneStatus status = ActivePage.TryActivatePane(
                    typeof(EditDialog),
                    EditDialog.CreateKeyContent(typeof(UserDefFuncMapView),
                        UserDefFuncMapView.CreateKeyContent(funcName, mapPath, functoidPath)),
                    out pane);

                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    // Locate the user functoid with the supplied name.    
                    UserFunctoid funct;
                    // If no functoid has this name, nothing is opened and the method falls through
                    // to return whatever TryActivatePane put in pane.
                    if (AppContainer.Config.UserFunctoids.TryGetValue(funcName, out funct) == true)
                    {
                        UserDefFuncMapView mapView = new UserDefFuncMapView();

                        UserFunctoidVM funcVM;
                        string pswd = null;

                        // If the retrieved functoid is password protected, prompt for the password 
                        // and pass it to the view model.
                        if (!string.IsNullOrEmpty(funct.Password))
                        {
                            // A null result means the password dialog was not confirmed; an empty
                            // password is not treated as a cancel here.
                            pswd = GetFunctoidPassword();
                            if (pswd == null)
                            {
                                // User cancelled
                                return null;
                            }
                        }

                        // The instance constructor is used only when both mapPath and instanceName
                        // are given; a mapPath without an instanceName still takes the plain
                        // constructor.
                        if (mapPath != null && instanceName != null)
                        {
                            funcVM = new UserFunctoidVM(AppContainer.Config, funct, mapPath, functoidPath, instanceName, title, pswd);
                        }
                        else
                        {
                            funcVM = new UserFunctoidVM(AppContainer.Config, funct, false, pswd);
                        }

                        ((INotify)funcVM.NotifyBehavior).Notify += MessageBoxQueryService.NotifyService;
                        ((ICanQuery)funcVM.QueryBehavior).QueryService = MessageBoxQueryService.GetService();
                        funcVM.Appliance = AppContainer.CurAppliance;
                        funcVM.Dispatcher = AppContainer.configWindow.Dispatcher;

                        mapView.DataContext = funcVM;
                        EditDialog editDialog = new EditDialog();
                        editDialog.OpenInEditMode = openInEditMode;
                        editDialog.EditableContent = mapView;
                        // Unlike the new-functoid pane, this title comes from the view model's
                        // DisplayName.
                        pane = CreateContentPane(funcVM.DisplayName, "Images\\mapping.png",
                            new System.Windows.Size(16, 16), editDialog, true, 500, 520);
                        editDialog.Host = pane;
                        ActivePage.OpenPane(pane);

                        return pane;
                    }
                }
                else if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
                {
                    EditDialog editDialog = pane.Content as EditDialog;
                    if (editDialog != null)
                    {
                        editDialog.AcquireLocks();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Any InvalidOperationException raised inside the try, from lookup, view-model
                // creation or pane opening, is reported as an incorrect password, and the method
                // then returns pane as it was at that point.
                AppContainer.ShowMessageBox("Incorrect password supplied for password protected user functoid.", "Incorrect Password", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return pane;
        }

        /// <summary>
        /// Shows the password dialog modally and returns the entered text only when the dialog
        /// result is true; false or null results give null.
        /// </summary>
        public string GetFunctoidPassword()
        {
            PasswordDialog pswdDialog = new PasswordDialog();
            bool? result = AppContainer.ShowDialog(pswdDialog, "Password Protected Functoid");
            if (result == true)
            {
                return pswdDialog.Password;
            }

            return null;    // User cancelled
        }

        /// <summary>
        /// Opens a blank map editor for a new map of the given type; only UNIDIRECTIONAL and
        /// FUNCTION_MAP open a pane, and any other type returns null.
        /// </summary>
        public ViewPane OpenMapperNewPane(MapType mapType)
        {
            string title = "New Map";
            MapEditContent content = new MapEditContent();
            content.InitializeNewContent(mapType);

            EditDialog editDialog = new EditDialog(true);
            editDialog.EditableContent = content;

            ViewPane pane;
            // Function maps get a 650-wide pane and unidirectional maps a 500-wide one, both 400
            // high.
            if (mapType == MapType.UNIDIRECTIONAL)
            {
                pane = CreateContentPane(title, "Images\\mapping.png", new System.Windows.Size(16, 16), editDialog, true, 500, 400);
            }
            else if (mapType == MapType.FUNCTION_MAP)
            {
                pane = CreateContentPane(title, "Images\\mapping.png", new System.Windows.Size(16, 16), editDialog, true, 650, 400);
            }
            else
            {
                return null;
            }
            pane.Serialize = false;  // Don't serialize this pane.	
            editDialog.Host = pane;
            ActivePage.OpenPane(pane);

            return pane;
        }


        /// <summary>
        /// Opens or re-activates the editor for the map at path; if the path does not resolve to a
        /// map, an error box is shown and null is returned.
        /// </summary>
        public ViewPane OpenMapperPane(string path, bool openInEditMode)
        {
            PanePage.ActivePaneStatus status;
            ViewPane pane;

            status = ActivePage.TryActivatePane(
                typeof(EditDialog),
                EditDialog.CreateKeyContent(typeof(MapEditContent),
                    MapEditContent.CreateKeyContent(path)),
                out pane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                // The map is resolved before any content is built, so an unknown path creates no
                // content, dialog or pane.
                if (AppContainer.Config.ResolveMap(path) == null)
                {
                    AppContainer.ShowMessageBox("Map could not be found.", "Error");
                    return null;
                }

                string title = "Map: " + path;

                MapEditContent content = new MapEditContent();
                content.InitializeContent(path);

                EditDialog editDialog = new EditDialog();
                editDialog.OpenInEditMode = openInEditMode;
                editDialog.EditableContent = content;

                // A path that resolves to a CompoundMap gets the wider 650 pane, matching the
                // function-map size for new maps; every other map gets 500.
                if (AppContainer.Config.ResolveMap(path) as CompoundMap != null)
                {
                    pane = CreateContentPane(title, "Images\\mapping.png", new System.Windows.Size(16, 16), editDialog, true, 650, 400);
                }
                else
                {
                    pane = CreateContentPane(title, "Images\\mapping.png", new System.Windows.Size(16, 16), editDialog, true, 500, 400);
                }

                editDialog.Host = pane;
                ActivePage.OpenPane(pane);
            }
            else if (openInEditMode && status == PanePage.ActivePaneStatus.foundButNotOpen)
            {
                // As with triggers, a found-but-closed map pane in edit mode only re-acquires its
                // locks.
                EditDialog editDialog = pane.Content as EditDialog;
                if (editDialog != null)
                {
                    editDialog.AcquireLocks();
                }
            }

            return pane;
        }

        /// <summary>
        /// Opens or re-activates the schema view for path, with no EditDialog around it, so there
        /// is no edit mode or lock handling.
        /// </summary>
        public ViewPane OpenSchemaPane(string path)
        {
            PanePage.ActivePaneStatus status;
            ViewPane pane;

            status = ActivePage.TryActivatePane(
                    typeof(SchemaContent),
                    SchemaContent.CreateKeyContent(path),
                out pane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = "Schema: " + path;

                SchemaContent content = new SchemaContent();
                content.InitializeContent(path);

                pane = CreateContentPane(title, "Images\\SchemaIcon.png", new System.Windows.Size(16, 16), content, true, 400, 350);
                // Schema panes open from the right, unlike the edit panes above, which use
                // OpenPane.
                ActivePage.OpenPaneFromRight(pane);
            }

            return pane;
        }


        /// <summary>
        /// Closes the functoid toolbox if the active page has one; it does nothing when there is no
        /// active page or no toolbox pane.
        /// </summary>
        public void CloseFunctoidToolbox()
        {
            if (ActivePage != null)
            {
                // The toolbox is looked up with a null key, so at most one toolbox pane is matched
                // per page.
                ViewPane pane = ActivePage.FindPaneFromKeys(typeof(FunctoidToolboxContainer), null);
                if (pane != null)
                {
                    pane.Close();
                }
            }
        }

        /// <summary>
        /// Opens or re-activates the single functoid toolbox on the active page; returns null when
        /// there is no active page.
        /// </summary>
        public ViewPane OpenFunctoidToolbox()
        {
            if (ActivePage != null)
            {
                ViewPane pane;

                PanePage.ActivePaneStatus status;
                status = ActivePage.TryActivatePane(typeof(FunctoidToolboxContainer), null, out pane);
                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    // The nested user-functoid name list is cleared only when a new toolbox is
                    // built; re-activating an existing toolbox keeps it.
                    AppContainer.Config.ListOfNestedUserFunctoids.Clear();
                    string title = "Functoid Toolbox";
                    FunctoidToolboxContainer content = new FunctoidToolboxContainer(AppContainer.Config);
                    // The toolbox has no icon (null path and Size.Empty), is 320 by 475, and is
                    // aligned to the left.
                    pane = CreateContentPane(title, null, System.Windows.Size.Empty, content, true, 320, 475);
                    pane.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    ActivePage.OpenPane(pane);
                }

                return pane;
            }
            else
                return null;
        }

        public bool IsTagListPaneOpen(string name)
        {
            if (ActivePage != null && ActivePage.FindPaneFromKeys(typeof(TagListContent),
                TagListContent.CreateKeyContent(name)) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the tag list pane for name without opening or activating it; returns null when
        /// there is no active page or no such pane.
        /// </summary>
        public ViewPane GetTagListPane(string name)
        {
            return ActivePage?.FindPaneFromKeys(typeof(TagListContent), TagListContent.CreateKeyContent(name));
        }

        /// <summary>
        /// Opens the tag list pane for the named device, or re-activates it, and returns the pane.
        /// </summary>
        public ViewPane OpenTagListPane(string name)
        {
            ViewPane pane;

            PanePage.ActivePaneStatus status;
            status = ActivePage.TryActivatePane(
                typeof(TagListContent), TagListContent.CreateKeyContent(name),
                out pane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = name + " Tags";
                TagListContent content = new TagListContent();
                content.InitializeContent(name);

                pane = CreateContentPane(title, "Images\\tags.png", new System.Windows.Size(16, 16), content, true, 337, 450);
                content.Host = pane;
                ActivePage.OpenPaneFromRight(pane);
            }
            else
            {
                // An existing pane whose content has no DeviceName yet is initialized with name;
                // one that already has a device keeps its content as it is.
                TagListContent content = pane.Content as TagListContent;
                if (content != null && content.DeviceName == null)
                {
                    content.InitializeContent(name);
                }
            }

            return pane;
        }

        /// <summary>
        /// Removes a tag from the open Tags View pane; returns false when that pane or its content
        /// is missing or when DeleteTaglistTag throws.
        /// </summary>
        public bool DeleteTagStatusPaneTag(UITagSchema tag)
        {
            ViewPane pane = GetTagStatusPane();
            if (pane != null)
            {
                TagStatusContent content = pane.Content as TagStatusContent;
                if (content != null)
                {
                    try
                    {
                        // Any exception from the delete is swallowed and reported as false.
                        return content.DeleteTaglistTag(tag);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a tag to the open Tags View pane; a missing pane, other content or a null tag make
        /// the call do nothing.
        /// </summary>
        public void AddTagStatusPaneTag(UITagSchema tag)
        {
            ViewPane pane = GetTagStatusPane();
            if (pane != null)
            {
                TagStatusContent content = pane.Content as TagStatusContent;
                if (content != null)
                {
                    if (tag != null)
                    {
                        content.AddTagToTaglist(tag);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the single tag status pane by its type alone (null key), without activating it.
        /// </summary>
        public ViewPane GetTagStatusPane()
        {
            if (ActivePage != null)
            {
                return ActivePage.FindPaneFromKeys(typeof(TagStatusContent), null);
            }
            else
                return null;
        }

        /// <summary>
        /// Opens or re-activates the "Tags View" pane; returns null when there is no active page.
        /// </summary>
        public ViewPane OpenTagStatusPane()
        {
            if (ActivePage != null)
            {
                ViewPane pane;

                PanePage.ActivePaneStatus status;
                status = ActivePage.TryActivatePane(typeof(TagStatusContent), null, out pane);
                if (status == PanePage.ActivePaneStatus.notFound)
                {
                    TagStatusContent content = new TagStatusContent();
                    pane = CreateContentPane("Tags View", "Images\\tags.png", new System.Windows.Size(13, 13), content, true, 580, 350);
                    content.Host = pane;
                    ActivePage.OpenPane(pane);
                }

                return pane;
            }
            else
                return null;
        }


        /////////// UDTLIST ////////////
        public ViewPane OpenUDTListPane(string name, ViewPane parentPane)
        {
            // Opens or re-activates the UDT list pane for name, placing a new pane beside
            // parentPane; parentPane is read only when a new pane is built.
            ViewPane pane;

            PanePage.ActivePaneStatus status;
            status = ActivePage.TryActivatePane(
                typeof(UDTListContent), UDTListContent.CreateKeyContent(name),
                out pane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                UDTListContent content = new UDTListContent();
                content.InitializeContent(name);

                // This pane is built directly rather than with CreateContentPane, so title,
                // content, size and position are all set here.
                pane = new ViewPane();
                pane.Title = name + " UDTs";

                pane.Content = content;

                pane.Serialize = false;  // Don't serialize this pane.	
                content.Host = pane;

                // Size the new pane
                pane.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
                pane.Height = 400;
                pane.Width = 220;

                // Set the pane's position
                pane.XOffset = (parentPane.XOffset - parentPane.ActualWidth);
                // The new pane's X offset is the parent's X offset less the parent's actual width,
                // and its Y offset centres it on the parent: with parent YOffset 100 and
                // ActualHeight 300, and pane Height 400, YOffset = 100 - 200 + 150 = 50, so both
                // centres lie at 250.
                pane.YOffset = (parentPane.YOffset - pane.Height / 2) + (parentPane.ActualHeight / 2);
                pane.HorizontalAlignment = HorizontalAlignment.Right;

                // The pane is added through the layout without positioning, so the offsets set
                // above are kept; it is not opened through ActivePage like the others.
                AppContainer.layout.AddPaneWithoutPositioning(pane);
            }

            return pane;
        }

        /// <summary>
        /// Reports whether a database schema pane with the key for name exists on the active page.
        /// </summary>
        public bool IsDatabaseSchemaPaneOpen(string name)
        {
            Object obj = ActivePage.FindPaneFromKeys(typeof(DatabaseSchemaContent),
                DatabaseSchemaContent.CreateKeyContent(name));
            if (obj == null)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Opens the database schema pane for path with tableName selected; if the pane already
        /// exists it is re-activated and tableName is selected in it.
        /// </summary>
        public ViewPane OpenDatabaseSchemaPane(string path, string tableName)
        {
            // Open the pane; if the pane is already open, select the given table in it.
            
            PanePage.ActivePaneStatus status;
            ViewPane pane;

            status = ActivePage.TryActivatePane(
                typeof(DatabaseSchemaContent),
                DatabaseSchemaContent.CreateKeyContent(path),
                out pane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = path;

                DatabaseSchemaContent content = new DatabaseSchemaContent();
                content.InitializeContent(path, tableName);

                pane = CreateContentPane(title, "Images\\SchemaIcon.png", new System.Windows.Size(16, 16), content, true, 337, 450);
                ActivePage.OpenPaneFromRight(pane);
            }
            else
            {
                // Any status other than notFound, including a pane that is found but not open,
                // reaches this branch and selects the table.
                DatabaseSchemaContent content = pane.Content as DatabaseSchemaContent;
                if (content != null)
                {
                    content.SelectTable(tableName);
                }
            }

            return pane;
        }


        /// <summary>
        /// Same steps as OpenSchemaPane but for standard schema content, with a 337 by 450 pane.
        /// </summary>
        public ViewPane OpenStandardSchemaPane(string path)
        {
            PanePage.ActivePaneStatus status;
            ViewPane pane;

            status = ActivePage.TryActivatePane(
                    typeof(StandardSchemaContent),
                    StandardSchemaContent.CreateKeyContent(path),
                out pane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = "Schema: " + path;

                StandardSchemaContent content = new StandardSchemaContent();
                content.InitializeContent(path);

                pane = CreateContentPane(title, "Images\\SchemaIcon.png", new System.Windows.Size(16, 16), content, true, 337, 450);
                ActivePage.OpenPaneFromRight(pane);
            }

            return pane;
        }


        /// <summary>
        /// Opens or re-activates the prototype pane for a backslash-separated path, keyed by the
        /// full path.
        /// </summary>
        public ViewPane OpenPrototypePane(string path)
        {
            // For "\A\B\C" the split gives "", "A", "B", "C", so parent becomes "\A\B" and name
            // "C"; "\A\B" gives parent "\A\B" and an empty name; two or fewer parts leave both
            // parent and name empty.
            String[] nameParts = path.Split('\\');
            String parent = "";
            String name = "";

            if (nameParts.Length > 2)
            {
                parent = "\\" + nameParts[1] + "\\" + nameParts[2];
                if (nameParts.Length > 3)
                {
                    name = nameParts[3];
                }
                else
                {
                    name = "";
                }
            }

            PanePage.ActivePaneStatus status;
            ViewPane pane;

            // The key uses the whole path, while the content is initialized from parent and name
            // only, and the pane title is the full path.
            status = ActivePage.TryActivatePane(
                    typeof(PrototypeContent),
                    PrototypeContent.CreateKeyContent(path),
                out pane);

            if (status == PanePage.ActivePaneStatus.notFound)
            {
                string title = path;

                PrototypeContent content = new PrototypeContent();
                content.InitializeContent(parent, name);

                pane = CreateContentPane(title, "Images\\prototypeIcon.png", new System.Windows.Size(16, 16), content, true, 337, 450);
                content.Host = pane;
                ActivePage.OpenPaneFromRight(pane);
            }

            return pane;
        }

        /// <summary>
        /// Opens a prototype chosen by the user: a message when there are none, the only one
        /// directly, or a menu of all prototypes under placementTarget.
        /// </summary>
        public void OpenPrototypePane(UIElement placementTarget)
        {
            if (AppContainer.Project.UIPrototypes.Count == 0)
            {
                AppContainer.ShowMessageBox("No prototypes exist. Enumerate prototype definitions first.",
                    "No Prototypes", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // With exactly one prototype no menu is shown and its path is opened at once.
            if (AppContainer.Project.UIPrototypes.Count == 1)
            {
                this.OpenPrototypePane(AppContainer.Project.UIPrototypes[0].Path);
                return;
            }

            // Create context menu with prototype groups
            ContextMenu prototypeGroupSelectMenu = new ContextMenu();
            // Each menu item shows the prototype's Name in a TextBlock header; the click handler
            // reads that text back to find the prototype.
            foreach (UISchema prototype in AppContainer.Project.UIPrototypes)
            {
                MenuItem groupMenuItem = new MenuItem();
                TextBlock groupTextBlock = new TextBlock();
                groupTextBlock.Text = prototype.Name;
                groupMenuItem.Header = groupTextBlock;
                groupMenuItem.Click += this.PrototypeGroupSelectComplete;
                prototypeGroupSelectMenu.Items.Add(groupMenuItem);
            }

            // Show the menu
            prototypeGroupSelectMenu.PlacementTarget = placementTarget;
            prototypeGroupSelectMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            // Setting IsOpen shows the menu below placementTarget; the choice is handled later in
            // PrototypeGroupSelectComplete.
            prototypeGroupSelectMenu.IsOpen = true;
        }

        /// <summary>
        /// Handles a click on a prototype menu item by opening the prototype whose name is in the
        /// item's header.
        /// </summary>
        private void PrototypeGroupSelectComplete(object sender, RoutedEventArgs e)
        {
            // The cast chain relies on the sender being one of the menu items built above, whose
            // Header is a TextBlock.
            String name = ((sender as MenuItem).Header as TextBlock).Text;

            UISchema prototype;
            // The name is looked up again in UIPrototypes, and a name not found there opens
            // nothing; the pane is opened through AppContainer.layout rather than this instance.
            if (AppContainer.Project.UIPrototypes.TryGetValue(name, out prototype))
            {
                AppContainer.layout.OpenPrototypePane(prototype.Path);
            }

        }

    }
}
