/*
 * Builds ViewPane windows around content controls and opens them on ActivePage. These cover schema
 * and prototype panes placed beside an existing pane, a schema picker popup, adapter panes chosen
 * by type name, clause editors and several tool panes that allow only one instance. Most openers
 * follow the same order: create the content, wrap it with CreatePositionedPane or a
 * CreateContentPane variant (both set the icon through InitializeIconSettings), point the
 * content's Host at the new pane, then call ActivePage.OpenPane. Openers that must not duplicate a
 * pane first ask TryActivatePane or FindPaneFromKeys for an existing one and return that one
 * instead. Screen bounds come from AppContainer.configWindow.GetViewArea(), and schema lists come
 * from AppContainer.Project and AppContainer.Config.
 */
namespace SELLELIN.valreNo.ConfigTool.Layout
{
    using SELLELIN.Controls.ViewPaneLibrary;
    using SELLELIN.valreNo.ConfigTool.Content;
    using SELLELIN.valreNo.ConfigTool.Dialogs;
    using SELLELIN.valreNo.EditModel;
    using static SELLELIN.valreNo.EditModel.Cert;
    using SELLELIN.valreNo.EditModel.UISchemas;
    using SELLELIN.valreNo.InterfaceControls;
    using SELLELIN.Tools;
    using SELLELIN.Tools.Services;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using static SELLELIN.valreNo.ConfigTool.Content.TransactionManager;
    using System.Windows.Controls.Primitives;
    using SELLELIN.valreNo.ConfigTool.SearchReplace;

    public partial class PaneManager : IDisplayContentService, IConfigToolCommand, IXMLConvertable, IXMLExportable
    {
        /// <summary>
        /// Opens a saved positioned prototype pane (contains all the placement of the positioned pane)
        /// </summary>
        /// <param name ="path">Schema path</param>
        /// <param name ="panePlacementTarget">Placement target that we are going to open this to the left or right of</param>
        /// <returns>The ViewPane that was created</returns>
        public ViewPane OpenPositionedProcPane(String path, ViewPane panePlacementTarget)
        {
            // The path is split on backslashes, so a path that starts with one yields an empty
            // first part. For "\A\B\C", tableType becomes "\A\B" and tableName becomes "C". With
            // fewer than three parts both stay empty, and the prototype content is initialized
            // with empty strings.
            String[] pathParts;
            pathParts = path.Split('\\');
            String tableType = "";
            String tableName = "";
            if (pathParts.Length > 2)
            {
                tableType = "\\" + pathParts[1] + "\\" + pathParts[2];
                if (pathParts.Length > 3)
                    tableName = pathParts[3];
                else
                    tableName = "";
            }

            ViewPane pane;
            ActivePage.TryActivatePane(typeof(PrototypeContent), PrototypeContent.CreateKeyContent(path), out pane);
            // This key lookup, not the activation attempt above it, decides whether an existing
            // pane is reused; its result replaces whatever TryActivatePane wrote to pane.
            pane = ActivePage.FindPaneFromKeys(typeof(PrototypeContent), PrototypeContent.CreateKeyContent(path));
    
            if (pane != null)
            {
                // An existing pane with the same key is brought forward and returned, so repeated
                // calls with one path do not stack duplicate panes.
                ActivePage.TryActivatePane(typeof(PrototypeContent), PrototypeContent.CreateKeyContent(path), out pane);
            }
            else
            {
                // The raw path becomes the pane title and is also what the key lookup above is
                // built from.
                String tag = path;
                PrototypeContent prototypeContent = new PrototypeContent();
                prototypeContent.InitializeContent(tableType, tableName);

                FrameworkElement viewArea = AppContainer.configWindow.GetViewArea();

                // The new pane starts at the target pane's right edge; if its 340-unit width would
                // run past the view area, it is pushed left so its right edge meets the view edge.
                // With a view 1000 wide and a target at XOffset 700 with width 200, x starts at
                // 900 and is moved to 660.
                const double len = 340.0;   // pane width
                double x = panePlacementTarget.XOffset + panePlacementTarget.ActualWidth;
                if (x + len > viewArea.ActualWidth)
                {
                    x = viewArea.ActualWidth - len;
                }
                // Top and height are copied from the target, so the two panes line up side by
                // side.
                double ht = panePlacementTarget.Height;
                double y = panePlacementTarget.YOffset;
    
                pane = CreatePositionedPane(tag, "Images\\prototypeIcon.png", new Size(16, 16), x, y, len, ht, prototypeContent);
    
                // Host is set only after CreatePositionedPane has built the pane, and before
                // OpenPane shows it.
                prototypeContent.Host = pane;
    
                ActivePage.OpenPane(pane, false);
            }
           
            return pane;
        }

        /// <summary>
        /// Opens a 400 by 300 schema picker just below a control and returns the SchemaManager
        /// rather than its pane, so callers work with the picker content directly.
        /// </summary>
        public SchemaManager OpenPositionedSchemaManager(Control placementTarget, ITransaction parent,
                                                         SFilter schemaFilter, SType schemaType)
        {
            SchemaManager schemaManager = new SchemaManager(parent, schemaFilter, schemaType);

            FrameworkElement viewArea = AppContainer.configWindow.GetViewArea();

            // the client size is 400x300
            Point origin = placementTarget.TransformToAncestor(AppContainer.configWindow.GetViewArea()).Transform(new Point(0, placementTarget.ActualHeight));
            const double xlen = 400.0F;
            const double xhgt = 300.0F;
            // origin is the control's bottom-left corner mapped into view-area coordinates, so the
            // pane opens directly beneath the control.
            double x = origin.X;
            double y = origin.Y;
            // Each axis is first pulled back so the pane fits before the far edge, then clamped at
            // zero. When the view is smaller than the pane, the zero clamp runs last and wins,
            // leaving the pane at the left or top edge. Origin (900, 100) in a 1000 by 700 view
            // gives x 600 and y 100.
            if (x + xlen > viewArea.ActualWidth)
                x = viewArea.ActualWidth - xlen;
            if (x < 0.0F)
                x = 0.0F;

            if (y + xhgt > viewArea.ActualHeight)
                y = viewArea.ActualHeight - xhgt;
            if (y < 0.0F)
                y = 0.0F;

            // Built through CreatePositionedPane, so the picker pane is resizable and carries the
            // schema icon.
            ViewPane pane = CreatePositionedPane("Select Schema", "Images\\SchemaIcon.png", new Size(16, 16), x, y, xlen, xhgt, schemaManager);
            schemaManager.Host = pane;
            // Setting Serialize through Host depends on the assignment on the line above having
            // run first.
            schemaManager.Host.Serialize = false;
            ActivePage.OpenPane(pane, false);
            return schemaManager;
        }

        /// <summary>
        /// Close all SchemaManager windows that are currently open
        /// </summary>
        public void CloseSchemaPanes()
        {
            // Nothing happens when no page is active or when the page returns no pane list.
            if (ActivePage != null)
            {
                var panes = ActivePage.GetOpenContentPanes(typeof(StandardSchemaContent));
                if (panes != null)
                {
                    // Always closes the first entry and loops on Count. Count reaches zero only if
                    // each Close removes its pane from panes.
                    while (panes.Count > 0)
                    {
                        panes[0].Close();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a saved positioned schema pane (contains all the placement of the positioned pane)
        /// </summary>
        /// <param name ="path">Path to schema pane</param>
        /// <param name ="panePlacementTarget">Placement target that we are going to open this to the left or right of</param>
        /// <returns>The ViewPane that was created</returns>
        public ViewPane OpenPositionedSchemaPane(String path, ViewPane panePlacementTarget)
        {
            // The schema path is the lookup key, so a second request for the same path activates
            // the existing pane instead of opening another.
            ViewPane pane = ActivePage.FindPaneFromKeys(typeof(StandardSchemaContent), StandardSchemaContent.CreateKeyContent(path));
            if (pane != null)
            {
                ActivePage.TryActivatePane(typeof(StandardSchemaContent), StandardSchemaContent.CreateKeyContent(path), out pane);
            }
            else
            {
                // The title is the path prefixed with "Schema: ", so "\A\B" gives "Schema: \A\B".
                String tag = "Schema: " + path;
                StandardSchemaContent schemaContent = new StandardSchemaContent();
                schemaContent.InitializeContent(path);

                FrameworkElement viewArea = AppContainer.configWindow.GetViewArea();

                // Placement matches OpenPositionedProcPane: 340 wide, starting at the target's
                // right edge and shifted left when it would overflow the view, using the target's
                // top and height.
                const double len = 340.0;   // pane width
                double x = panePlacementTarget.XOffset + panePlacementTarget.ActualWidth;
                if (x + len > viewArea.ActualWidth)
                {
                    x = viewArea.ActualWidth - len;
                }
                double ht = panePlacementTarget.Height;
                double y = panePlacementTarget.YOffset;

                pane = CreatePositionedPane(tag, "Images\\SchemaIcon.png", new Size(16, 16), x, y, len, ht, schemaContent);

                ActivePage.OpenPane(pane, false);
            }

            return pane;
        }

        /// <summary>
        /// Opens the link editor as a modal child of host, positioned just below placementTarget in
        /// view-area coordinates, with no clamping to the view bounds.
        /// </summary>
        public ViewPane OpenMessagePathLinkPane(MessagePathLink mplEdit, String title, FrameworkElement placementTarget, ViewPane host)
        {
            FrameworkElement viewArea = AppContainer.configWindow.GetViewArea();

            Point origin = placementTarget.TransformToAncestor(AppContainer.configWindow.GetViewArea()).Transform(new Point(0, placementTarget.ActualHeight));

            double x = origin.X;
            double y = origin.Y;

            // CreatePositionedPane2 sets no width, height or icon, and the title is assigned
            // afterwards on the pane itself.
            ViewPane pane = AppContainer.layout.CreatePositionedPane2("", x, y, mplEdit);
            mplEdit.Host = pane;
            pane.Title = title;
            ActivePage.OpenPane(pane, false);
            // The pane is opened on the page before host registers it as a modal child.
            host.OpenModalChild(pane);
            return pane;

        }

        /// <summary>
        /// Dispatches on schema type to the matching pane opener and returns the opened pane. It
        /// returns null for Automation, for an empty or unresolved path, and for any type without a
        /// case here.
        /// </summary>
        public ViewPane OpenSchema(String path, SchemaType type, UIElement menuPlacementTarget)
        {
            switch (type)
            {
                case SchemaType.Automation:
                    // The automation branch ignores path and returns null whatever
                    // OpenAutomationSchema does.
                    OpenAutomationSchema(menuPlacementTarget);
                    return null;
                case SchemaType.Database:
                    // Uses the same split as OpenPositionedProcPane: the path needs at least three
                    // backslash-separated parts to produce a table type, and a null path throws at
                    // Split.
                    string[] pathParts;
                    pathParts = path.Split('\\');
                    string tableType = "";
                    string tableName = "";
                    if (pathParts.Length > 2)
                    {
                        tableType = "\\" + pathParts[1] + "\\" + pathParts[2];
                        if (pathParts.Length > 3)
                            tableName = pathParts[3];
                        else
                            tableName = "";
                    }
                    if (!String.IsNullOrEmpty(tableType))
                    {
                        // Only a table type that resolves to a UIDBSchema opens a database pane;
                        // any other result falls through to break and null.
                        UISchema aSchema = AppContainer.Config.ResolveUITablesAndViews(tableType);
                        if (aSchema is UIDBSchema)
                        {
                            return AppContainer.layout.OpenDatabaseSchemaPane(tableType, tableName);
                        }
                    }
                    break;
                case SchemaType.XML:
                case SchemaType.Generic:
                    // XML and Generic share one opener, and a null or empty path returns null
                    // without opening anything.
                    if (!String.IsNullOrEmpty(path))
                    {
                        return AppContainer.layout.OpenStandardSchemaPane(path);
                    }
                    break;
                case SchemaType.Prototype:
                    if (!String.IsNullOrEmpty(path))
                    {
                        return AppContainer.layout.OpenPrototypePane(path);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Opens a schema with the fewest steps. It shows a message box when the combined count of
        /// UISchemas, UITablesAndViews and TagLists is zero, opens the only schema directly when
        /// the count is one, and otherwise shows a popup menu beneath menuPlacementTarget.
        /// </summary>
        public void OpenSchema(UIElement menuPlacementTarget)
        {
            int itemCount = AppContainer.Project.UISchemas.Count + AppContainer.Project.UITablesAndViews.Count + AppContainer.Config.TagLists.Count;
            if (itemCount == 0)
            {
                AppContainer.ShowMessageBox("No schemas exist. Create a schema first.", "No Schemas", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (itemCount == 1)
            {
                // With a total of one, the lists are checked in turn: a tag list opens as a tag
                // list pane; otherwise UISchemas is tried before UITablesAndViews.
                if (AppContainer.Config.TagLists.Count == 1)
                {
                    AppContainer.layout.OpenTagListPane(AppContainer.Config.TagLists[0].Name);
                }
                else
                {
                    UISchema schema;
                    if (AppContainer.Project.UISchemas.Count == 1)
                    {
                        schema = AppContainer.Project.UISchemas[0];
                    }
                    else
                    {
                        schema = AppContainer.Project.UITablesAndViews[0];
                    }
                    // The opener is picked from the schema's own SchemaType, so a single database
                    // table goes through the Database branch above.
                    OpenSchema(schema.Path, schema.SchemaType, menuPlacementTarget);
                }
            }
            else
            {
                // Each menu item carries only its name as header text. The click handlers read
                // that text back and look the schema up by name, so names act as keys.
                ContextMenu popup = new ContextMenu();
                if (AppContainer.Config.TagLists.Count != 0)
                {
                    // Tag lists go under one Automation submenu, which is added only when at least
                    // one tag list exists.
                    MenuItem automationRoot = new MenuItem();
                    TextBlock headText = new TextBlock() { Text = "Automation" };
                    automationRoot.Header = headText;
                    popup.Items.Add(automationRoot);

                    // The foreach casts each tag list to UIDevSchema, so every entry must be of
                    // that type.
                    foreach (UIDevSchema schema in AppContainer.Config.TagLists)
                    {
                        MenuItem item = new MenuItem();
                        TextBlock text = new TextBlock() { Text = schema.Name };
                        item.Header = text;
                        item.Click += new RoutedEventHandler(AutomationSchemaSelectComplete);
                        automationRoot.Items.Add(item);
                    }
                }
                foreach (UISchema schema in AppContainer.Project.UISchemas)
                {
                    MenuItem item = new MenuItem();
                    TextBlock text = new TextBlock() { Text = schema.Name };
                    item.Header = text;
                    // Tag carries the placement target to the click handler, which passes it on to
                    // OpenSchema.
                    item.Tag = menuPlacementTarget;
                    item.Click += new RoutedEventHandler(SchemaSelectComplete);
                    popup.Items.Add(item);
                }
                // Database tables and views are listed at the top level after the UI schemas. They
                // use their own handler because they are looked up in a different collection.
                foreach (UISchema schema in AppContainer.Project.UITablesAndViews)
                {
                    MenuItem item = new MenuItem();
                    TextBlock text = new TextBlock() { Text = schema.Name };
                    item.Header = text;
                    item.Tag = menuPlacementTarget;
                    item.Click += new RoutedEventHandler(DBSchemaSelectComplete);
                    popup.Items.Add(item);
                }
                // The menu opens at once below the placement target, and no reference to it is
                // kept.
                popup.PlacementTarget = menuPlacementTarget;
                popup.Placement = PlacementMode.Bottom;
                popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens the tag list whose name is the clicked item's header text. The sender must be a
        /// MenuItem with a TextBlock header, as built in OpenSchema.
        /// </summary>
        private void AutomationSchemaSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            string schemaName = ((TextBlock)item.Header).Text;
            
            AppContainer.layout.OpenTagListPane(schemaName);
        }

        /// <summary>
        /// Looks the clicked name up in UISchemas; a name that is no longer present is ignored
        /// without any message.
        /// </summary>
        private void SchemaSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            UIElement placementTarget = item.Tag as UIElement;
            String schemaName = ((TextBlock)item.Header).Text;
            UISchema schema;
            if (AppContainer.Project.UISchemas.TryGetValue(schemaName, out schema))
            {
                OpenSchema(schema.Path, schema.SchemaType, placementTarget);
            }
        }

        /// <summary>
        /// Works like SchemaSelectComplete but searches UITablesAndViews, matching the menu section
        /// the item came from.
        /// </summary>
        private void DBSchemaSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            UIElement placementTarget = item.Tag as UIElement;
            String schemaName = ((TextBlock)item.Header).Text;
            UISchema schema;
            if (AppContainer.Project.UITablesAndViews.TryGetValue(schemaName, out schema))
            {
                OpenSchema(schema.Path, schema.SchemaType, placementTarget);
            }
        }
      
       

        /// <summary>
        /// Maps an adapter type name to its pane opener by exact, case-sensitive string match. Any
        /// other name, including null, reaches the default case and returns null.
        /// </summary>
        public ViewPane OpenAdapterByTypePath(String type, string path, bool openInEditMode)
        {
            switch (type)
            {
                case "Oracle Database":
                    return this.OpenOracleAdapterPane(path, openInEditMode);
                case "MSSQL Database":
                    return this.OpenMSSQLAdapterPane(path, openInEditMode);
                case "MySQL Database":
                    return this.OpenMySQLAdapterPane(path, openInEditMode);
                case "PostgreSql Database":
                    return this.OpenPostgreSqlAdapterPane(path, openInEditMode);
                case "iDB2 Database":
                    return this.OpeniDB2AdapterPane(path, openInEditMode);
                case "zDB2 Database":
                    return this.OpenzDB2AdapterPane(path, openInEditMode);
                case "DB2 Database":
                    return this.OpenDB2AdapterPane(path, openInEditMode);
                case "Access/Excel Database":
                    return this.OpenAccessAdapterPane(path, openInEditMode);
                default:
                    return null;
            }
        }

      

        /// <summary>
        /// Passes true as the second OpenPane argument; the WithoutPositioning variants below pass
        /// false, and that flag plus CanResize is all that separates these helpers.
        /// </summary>
        public void AddPane(ViewPane pane)
        {
            ActivePage.OpenPane(pane, true);
        }

        public void AddPaneWithoutPositioning(ViewPane pane)
        {
            // Defaults to a resizable pane.
            AddPaneWithoutPositioning(pane, true);
        }

        public void AddPaneWithoutPositioning(ViewPane pane, bool resize)
        {
            pane.CanResize = resize;
            ActivePage.OpenPane(pane, false);
        }

        /// <summary>
        /// Works like AddPane but also sets CanResize, which defaults to true.
        /// </summary>
        public void AddPaneWithPositioning(ViewPane pane, bool resize = true)
        {
            pane.CanResize = resize;
            ActivePage.OpenPane(pane, true);
        }

        /// <summary>
        /// Builds a left-aligned pane with no icon and leaves it unopened; the caller must add it
        /// to a page.
        /// </summary>
        public ViewPane CreateContentPane(string title, object content, bool canResize)
        {
            return CreateContentPaneImpl(title, HorizontalAlignment.Left, null, new Size(0, 0), content, canResize);
        }

        /// <summary>
        /// This overload takes height before width, unlike the icon overload below.
        /// OpenSearchAndReplacePane passes 600, 800 here, giving height 600 and width 800.
        /// </summary>
        public ViewPane CreateContentPane(string title, object content, bool canResize, double height, double width)
        {
            ViewPane pane = (CreateContentPaneImpl(title, HorizontalAlignment.Left, null, new Size(0, 0), content, canResize));
            pane.Height = height;
            pane.Width = width;
            return pane;
        }

        public ViewPane CreateContentPane(string title, string iconPath, Size iconSize, object content, bool canResize)
        {
            return CreateContentPaneImpl(title, HorizontalAlignment.Left, iconPath, iconSize, content, canResize);
        }

        /// <summary>
        /// Width comes before height in this overload.
        /// </summary>
        public ViewPane CreateContentPane(string title, string iconPath, Size iconSize, object content, bool canResize, double width, double height)
        {
            ViewPane pane = (CreateContentPaneImpl(title, HorizontalAlignment.Left, iconPath, iconSize, content, canResize));            
            pane.Height = height;
            pane.Width = width;
            return pane;
        }

        /// <summary>
        /// Center, Left and Right differ only in horizontal alignment. Unlike CreateContentPane,
        /// they open the pane on ActivePage before returning it.
        /// </summary>
        public ViewPane CreateContentPaneCenter(string title, string iconPath, Size iconSize, object content, bool canResize, double width, double height)
        {
            ViewPane pane = (CreateContentPaneImpl(title, HorizontalAlignment.Center, iconPath, iconSize, content, canResize));
            pane.Height = height;
            pane.Width = width;
            ActivePage.OpenPane(pane, false);
            return pane;
        }
        public ViewPane CreateContentPaneLeft(string title, string iconPath, Size iconSize, object content, bool canResize, double width, double height)
        {
            ViewPane pane = (CreateContentPaneImpl(title, HorizontalAlignment.Left, iconPath, iconSize, content, canResize));
            pane.Height = height;
            pane.Width = width;
            ActivePage.OpenPane(pane, false);
            return pane;
        }
        public ViewPane CreateContentPaneRight(string title, string iconPath, Size iconSize, object content, bool canResize, double width, double height)
        {
            ViewPane pane = (CreateContentPaneImpl(title, HorizontalAlignment.Right, iconPath, iconSize, content, canResize));
            pane.Height = height;
            pane.Width = width;
            ActivePage.OpenPane(pane, false);
            return pane;
        }

        /// <summary>
        /// Shared builder for content panes. It anchors the pane at the top with the requested
        /// horizontal alignment, keeps it out of tab navigation, and sets the icon before attaching
        /// the content.
        /// </summary>
        private ViewPane CreateContentPaneImpl(string title, 
                                                HorizontalAlignment horizontalAlignment, 
                                                string iconPath, 
                                                Size iconSize, object content, bool canResize)
        {
            ViewPane pane = new ViewPane();
            pane.Title = title;
            pane.CanResize = canResize;
            pane.VerticalAlignment = VerticalAlignment.Top;
            pane.HorizontalAlignment = horizontalAlignment;
            pane.IsTabStop = false;

            InitializeIconSettings(pane, iconPath, iconSize);
            pane.Content = content;
            return pane;
        }

        /// <summary>
        /// Does nothing for a null or empty iconPath, so the pane keeps its default icon settings.
        /// </summary>
        private void InitializeIconSettings(ViewPane p, string iconPath, Size iconSize)
        {
            if (!String.IsNullOrEmpty(iconPath))
            {
                // The icon path is turned into a URI from the scheme and host of the application's
                // StartupUri, resolved against the pack base. For example, "Images\SchemaIcon.png"
                // becomes "/Images/SchemaIcon.png" after a leading slash is added and backslashes are swapped.
                var appUri = new Uri(new Uri("pack://application:,,,/"), Application.Current.StartupUri);
                // A path without a leading backslash gets one, so host and path are joined by a
                // slash once backslashes are swapped.
                if (iconPath[0] != '\\')
                    iconPath = iconPath.Insert(0, @"\");
                iconPath = iconPath.Replace('\\', '/');
                var excUri = new Uri(appUri.Scheme + "://" + appUri.DnsSafeHost + iconPath, UriKind.RelativeOrAbsolute);
                p.Icon = new BitmapImage(excUri);
                p.IconWidth = Math.Min(iconSize.Width, 16); //Cap icon size at 16px
                p.IconHeight = Math.Min(iconSize.Height, 16);//Cap icon size at 16px
                //Center icon
                var iconMargin = new Thickness(0);
                // Icons smaller than 16 are centered inside a 16 by 16 box by splitting the
                // leftover space evenly, so a 10 by 12 icon gets margins of 3 left and right and 2
                // top and bottom. Adding double.Epsilon leaves this effectively a strict less-than
                // test, so an exact 16 gets no margin, and neither does an icon capped down from a
                // larger size.
                if (iconSize.Height + double.Epsilon < 16)
                {
                    double marginAmount = 16 - iconSize.Height;
                    marginAmount = marginAmount / 2;
                    iconMargin.Top = marginAmount;
                    iconMargin.Bottom = marginAmount;
                }
                if (iconSize.Width + double.Epsilon < 16)
                {
                    double marginAmount = 16 - iconSize.Width;
                    marginAmount = marginAmount / 2;
                    iconMargin.Left = marginAmount;
                    iconMargin.Right = marginAmount;
                }
                p.IconMargin = iconMargin;
            }
        }
        
        /// <summary>
        /// Builds an unopened, resizable pane at an explicit offset and size with an icon; the
        /// caller opens it.
        /// </summary>
        public ViewPane CreatePositionedPane(string title, string iconPath, Size iconSize, double xOffset, double yOffset, double width, double height, object content)
        {
            ViewPane pane = new ViewPane();
            pane.Title = title;
            pane.CanResize = true;
            pane.IsTabStop = false;
            pane.XOffset = xOffset;
            pane.YOffset = yOffset;
            pane.Height = height;
            pane.Width = width;

            InitializeIconSettings(pane, iconPath, iconSize);
            pane.Content = content;
            return pane;
        }

        public ViewPane CreatePositionedPane2(string title, double xOffset, double yOffset, object content)
        {
            // A minimal variant with no icon, width or height.
            ViewPane pane = new ViewPane { Title = title, CanResize = true, IsTabStop = false, XOffset = xOffset, YOffset = yOffset, Content = content };
           
            return pane;
        }

        /// <summary>
        /// Opens restart pane
        /// </summary>
        /// <param name ="title">Title of schema pane</param>
        /// <returns>The ViewPane that was created</returns>
        public ViewPane OpenRestartPane(String title)
        {
            ViewPane pane;
            // Only one restart pane exists at a time. If TryActivatePane finds one, it is
            // activated and returned through pane; a new one is built only on notFound.
            if (ActivePage.TryActivatePane(typeof(RestartPaneContent), null, out pane) == PanePage.ActivePaneStatus.notFound)
            {
                RestartPaneContent restartContent = new RestartPaneContent();
                pane = CreateContentPane(title, "Images\\device.png", new Size(16, 16), restartContent, false);
                // Layer and Serialize are set before opening, and the pane is placed at a fixed
                // offset of 216, 0 instead of the caller choosing it.
                pane.Layer = 2;
                pane.Serialize = false;
                restartContent.Host = pane;
                pane.XOffset = 216;
                pane.YOffset = 0;
                ActivePage.OpenPane(pane, false);
            }
            return pane;
        }

        /// <summary>
        /// Opens restart pane
        /// </summary>
        /// <param name ="title">Title of schema pane</param>
        /// <param name="xOffset">The xOffset trom the host ViewArea</param>
        /// <param name="yOffset">The yOffset trom the host ViewArea</param>
        /// <param name="horizontalAlignment">The xOffset horizontal alignment</param>
        /// <param name="verticalAlignment">The yOffset horizontal alignment</param>
        /// <returns>The ViewPane that was created</returns>
        public ViewPane OpenRestartPane(String title, double xOffset, double yOffset, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            ViewPane pane;
            // Uses the same single-instance check as the other overload, with offsets and
            // alignments supplied by the caller instead of the fixed position.
            if (ActivePage.TryActivatePane(typeof(RestartPaneContent), null, out pane) == PanePage.ActivePaneStatus.notFound)
            {
                RestartPaneContent restartContent = new RestartPaneContent();
                pane = CreateContentPane(title, "Images\\device.png", new Size(16, 16), restartContent, false);
                pane.Layer = 2;
                pane.Serialize = false;
                pane.XOffset = xOffset;
                pane.HorizontalAlignment = horizontalAlignment;
                pane.YOffset = yOffset;
                pane.VerticalAlignment = verticalAlignment;
                restartContent.Host = pane;
                ActivePage.OpenPane(pane, false);
            }
            return pane;
        }

        /// <summary>
        /// Opens 'Needs Edit' pane
        /// </summary>
        /// <param name ="title">Title of schema pane</param>
        /// <param name="xOffset">The xOffset trom the host ViewArea</param>
        /// <param name="yOffset">The yOffset trom the host ViewArea</param>
        /// <param name="horizontalAlignment">The xOffset horizontal alignment</param>
        /// <param name="verticalAlignment">The yOffset horizontal alignment</param>
        /// <returns>The ViewPane that was created</returns>
        public ViewPane OpenNeedsEditPane(String title, double xOffset, double yOffset, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            // Unlike the restart pane, no existing pane is looked for, so each call opens a new
            // one.
            NeedsEditContent needsEdit = new NeedsEditContent();
            ViewPane pane = CreateContentPane(title, "Images\\Error.png", new Size(16, 16), needsEdit, false);
            pane.Layer = 2;
            pane.Serialize = false;
            needsEdit.Host = pane;
            ActivePage.OpenPane(pane, false);

            return pane;
        }

        /// <summary>
        /// Opens Message Send Queue dependencies pane if one isn't open
        /// </summary>
        /// <param name ="xOffset">The xOffset trom the host ViewArea</param>
        /// <param name="yOffset">The yOffset trom the host ViewArea</param>
        /// <param name="horizontalAlignment">The xOffset horizontal alignment</param>
        /// <param name="verticalAlignment">The yOffset horizontal alignment</param>
        /// <returns>The ViewPane that was created</returns>
        public ViewPane OpenSFQDependenciesPane(double xOffset = 0, double yOffset = 0, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left, VerticalAlignment verticalAlignment = VerticalAlignment.Top)
        {
            ViewPane pane;
            // Single instance, found by content type alone. The defaults place a new pane at
            // offset zero with left and top alignment.
            if (ActivePage.TryActivatePane(typeof(SFQDependencyContent), null, out pane) == PanePage.ActivePaneStatus.notFound)
            {
                string title = "Messages in Process";
                SFQDependencyContent dependenciesContent = new SFQDependencyContent();
                pane = CreateContentPane(title, "Images\\device.png", new Size(16, 16), dependenciesContent, false);
                pane.Layer = 2;
                pane.Serialize = false;
                pane.XOffset = xOffset;
                pane.HorizontalAlignment = horizontalAlignment;
                pane.YOffset = yOffset;
                pane.VerticalAlignment = verticalAlignment;
                dependenciesContent.Host = pane;
                ActivePage.OpenPane(pane, false);
            }
            return pane;
        }

        public ViewPane OpenWhereClausePane(IList<WhereClauseEntry> entries, UISchema uiSchema)
        {
            string title;
            // For table schemas the title names the table type and name, so type T and name N give
            // "WHERE Clause, T: N". Other schemas give "WHERE Clause, " plus the name. uiSchema
            // must not be null.
            UITableSchema uiTableSchema = uiSchema as UITableSchema;
            if (uiTableSchema != null)
            {
                title = "WHERE Clause, " + uiTableSchema.TableType + ": " + uiTableSchema.Name;
            }
            else
            {
                title = "WHERE Clause, " + uiSchema.Name;
            }
            WhereClauseContent whereClauseContent = new WhereClauseContent();
            ViewPane pane = CreateContentPane(title, "Images\\transfer-lists.png", new Size(16, 16), whereClauseContent, true);
            pane.Serialize = false;
            whereClauseContent.Host = pane;
            // The pane is opened and Host set before InitializeContent receives the entries and
            // schema; each call opens a new pane.
            ActivePage.OpenPane(pane, true);
            whereClauseContent.InitializeContent(entries, uiSchema);
            return pane;
        }

        public ViewPane OpenOrderByClausePane(IList<OrderByClauseEntry> entries, UISchema uiSchema, bool uniDirectionalSorting)
        {
            string title;
            UITableSchema uiTableSchema = uiSchema as UITableSchema;
            if (uiTableSchema != null)
            {
                title = "ORDER BY Clause, " + uiTableSchema.TableType + ": " + uiTableSchema.Name;
            }
            else
            {
                title = "ORDER BY Clause, " + uiSchema.Name;
            }
            OrderByClauseContent orderByClauseContent =  new OrderByClauseContent();
            // The sorting mode is set on the content before the pane is built and before
            // InitializeContent loads the entries.
            orderByClauseContent.UniDirectionalSorting = uniDirectionalSorting;
            ViewPane pane = CreateContentPane(title, "Images\\transfer-lists.png", new Size(16, 16), orderByClauseContent, true);
            pane.Serialize = false;
            orderByClauseContent.Host = pane;
            ActivePage.OpenPane(pane, true);
            orderByClauseContent.InitializeContent(entries, uiSchema);
            return pane;
        }
        
        /// <summary>
        /// Opens a new lock-clearing pane on each call, on layer 2 and excluded from serialization.
        /// </summary>
        public ViewPane OpenUnlockObjectsPane()
        {
            String title = "Select Locks to Clear";
            ClearLocks clearLocks = new ClearLocks();
            ViewPane pane = CreateContentPane(title, "Images\\device.png", new Size(16, 16), clearLocks, true);
            pane.Layer = 2;
            pane.Serialize = false;
            clearLocks.Host = pane;
            ActivePage.OpenPane(pane, false);
            return pane;
        }

        public ViewPane OpenSearchAndReplacePane()
        {
            ViewPane pane;
            // Allows one search pane at a time; the builders and view model are created only when
            // none is open.
            if (ActivePage.TryActivatePane(typeof(SearchAndReplaceView), null, out pane) == PanePage.ActivePaneStatus.notFound)
            {
                // Both builders and the view model read from AppContainer.Config, and the window's
                // Dispatcher is passed in with the edit command handler.
                ReferenceBuilder myReferenceBuilder = new ReferenceBuilder(AppContainer.Config);
                SearchRepCmdBuilder myCommandBuilder = new SearchRepCmdBuilder(AppContainer.Config);

                SearchReplace.SearchAndReplaceVM viewModel 
                    = new SearchReplace.SearchAndReplaceVM(AppContainer.editCommandHandler,
                                          myReferenceBuilder,
                                          myCommandBuilder,
                                          AppContainer.Config.Projects,
                                          AppContainer.configWindow.Dispatcher);
                SearchAndReplaceView view = new SearchAndReplaceView();
                view.DataContext = viewModel;
                pane = CreateContentPane("Search and Replace", view, true, 600, 800);
                // Centered alignment replaces the left alignment that CreateContentPane set.
                pane.HorizontalAlignment = HorizontalAlignment.Center;
                pane.VerticalAlignment = VerticalAlignment.Center;
                pane.Serialize = false;
                view.Host = pane;
                ActivePage.OpenPane(pane, false);
            }

            return pane;
        }

        /// <summary>
        /// Opens the certificate manager through the parameterless overload, then selects certType.
        /// A null pane yields null, and the pane content must be a CertManagerContent for
        /// SelectCertType to be reached.
        /// </summary>
        public ViewPane OpenCertManagerPane(CertType certType)
        {
            ViewPane csp = OpenCertManagerPane();
            if (csp == null)
                return null;
            CertManagerContent certContent = csp.Content as CertManagerContent;
            certContent.SelectCertType(certType);
            return csp;
        }
    }
}
