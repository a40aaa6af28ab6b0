/*
 * Edits a MongoDB connection adapter inside a ConnectionAdapterControl and mirrors the edited
 * adapter into the parent's m_editAdapter. Importing or updating a schema takes several steps.
 * First the adapter is saved, and pending dialog changes must be applied, in which case the flow
 * resumes from a ChangesApplied handler. Then the appliance lists databases, and the user picks
 * one from a context menu. Next it lists that database's collections, and a second pick runs
 * DatabaseSchemaImport with "db.collection". The chosen SchemaAction travels through each async
 * context and menu Tag, and after the database pick it is wrapped together with the database name
 * in selectData. InitializeSpecificContent must run before ReadOnly is set, because the
 * EditAdapter setter writes through ParentControl.
 */
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    /// <summary>
    /// Interaction logic for MongoDBAdapterContent.xaml
    /// </summary>
    public partial class MongoDBAdapterContent : UserControl, IConnectionAdapterContent
    {
        /// <summary>
        /// Tells the shared response handlers which button started the flow, so they know where to
        /// anchor menus and whether to import or update.
        /// </summary>
        enum SchemaAction
        {
            importSchema,
            updateSchema
        }
        MongoDBAdapter m_editAdapter;
        private ConnectionAdapterControl ParentControl { get; set; }
        /// <summary>
        /// The setter also assigns ParentControl.m_editAdapter, so ParentControl must already be
        /// set by InitializeSpecificContent.
        /// </summary>
        private MongoDBAdapter EditAdapter
        {
            get { return m_editAdapter; }
            set
            {
                m_editAdapter = value;
                ParentControl.m_editAdapter = value as MongoDBAdapter;
            }
        }
        bool m_readonly;

        public MongoDBAdapterContent()
        {
            InitializeComponent();
        }
        #region IConnectionAdapterContent Members

        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                // Setting true only stores the flag; the binding and adapter stay as they are.
                m_readonly = value;

                if (!m_readonly)
                {
                    // When editable, an existing adapter is replaced by a clone, so edits land on
                    // a copy. Without one, a new adapter is created with a name based on "MongoDB"
                    // that the project's CheckForAdapterNameUsed check accepts, and with MongoDB's
                    // standard port 27017.
                    if (EditAdapter != null)
                    {
                        EditAdapter = EditAdapter.Clone() as MongoDBAdapter;
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateMongoDBAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("MongoDB", AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 27017;
                    }

                    DataContext = EditAdapter;
                }
            }
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints
        {
            get;
            set;
        }

        public void InitializeSpecificContent(SELLELIN.valreNo.EditModel.Adapters.Adapter a, ConnectionAdapterControl parent)
        {
            ParentControl = parent;
            ParentControl.connect.showCustomField = false;
            CheckForAdapterChangeInPathsAndEndpoints = false;

            if (a != null)
            {
                // An adapter of another type becomes null through the "as" cast.
                EditAdapter = a as SELLELIN.valreNo.EditModel.Adapters.MongoDBAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            DataContext = EditAdapter;
        }

        public int GetContextHelpID()
        {
            return 99;
        }

        public void ValidateSpecificContent()
        {
        }

        public System.Xml.XmlElement ExportEditableObject(System.Xml.XmlDocument xmlDoc)
        {
            // Uses the field directly, so it throws if no adapter has been set.
            return m_editAdapter.Export(xmlDoc);
        }

        #endregion

        public void ImportSchema_Click(object sender, RoutedEventArgs reArgs)
        {
            if (m_editAdapter != null)
            {
                ParentControl.Save(EditAdapter);

                //if there are changes, then the user must save them first
                if (!ReadOnly && ParentControl.EditDlg.AnyChangesMade())
                {
                   if (AppContainer.ShowMessageBox("You must save your changes before importing schema.\nSelect \"OK\" if you want to save and continue.", "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                   {
                       // The handler is subscribed before ApplyChanges, so it is in place for the
                       // ChangesApplied event.
                       ParentControl.EditDlg.ChangesApplied += adapterChangesApplied;
                       ParentControl.EditDlg.ApplyChanges();
                   }

                    return;
                }

                AppContainer.configWindow.StartBlocking("Enumerating DBs...");

                EnumDBsCommand cmd = new EnumDBsCommand(m_editAdapter.Path);
                AppContainer.commClient.SendCommandAsync(cmd, SchemaAction.importSchema, EnumDBsResponse, Dispatcher);
            }
        }

        public void adapterChangesApplied(object sender, EventArgs e)
        {
            // Unsubscribes first, so later applies in the same dialog don't restart enumeration.
            ParentControl.EditDlg.ChangesApplied -= adapterChangesApplied;

            AppContainer.configWindow.StartBlocking("Enumerating DBs...");

            EnumDBsCommand cmd = new EnumDBsCommand(m_editAdapter.Path);
            AppContainer.commClient.SendCommandAsync(cmd, SchemaAction.importSchema, EnumDBsResponse, Dispatcher);
        }

        public void UpdateSchema_Click(object sender, RoutedEventArgs reArgs)
        {
            if (m_editAdapter != null)
            {
                ParentControl.Save(EditAdapter);

                //if there are changes, then the user must save them first
                if (!ReadOnly && ParentControl.EditDlg.AnyChangesMade())
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before importing schema.\nSelect \"OK\" if you want to save and continue.", "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        ParentControl.EditDlg.ChangesApplied += adapterChangesApplied2;
                        ParentControl.EditDlg.ApplyChanges();
                    }

                    return;
                }

                AppContainer.configWindow.StartBlocking("Enumerating DBs...");

                EnumDBsCommand cmd = new EnumDBsCommand(m_editAdapter.Path);
                AppContainer.commClient.SendCommandAsync(cmd, SchemaAction.updateSchema, EnumDBsResponse, Dispatcher);
            }
        }

        /// <summary>
        /// Mirrors adapterChangesApplied, but carries updateSchema as the context.
        /// </summary>
        public void adapterChangesApplied2(object sender, EventArgs e)
        {
            ParentControl.EditDlg.ChangesApplied -= adapterChangesApplied2;

            AppContainer.configWindow.StartBlocking("Enumerating DBs...");

            EnumDBsCommand cmd = new EnumDBsCommand(m_editAdapter.Path);
            AppContainer.commClient.SendCommandAsync(cmd, SchemaAction.updateSchema, EnumDBsResponse, Dispatcher);
        }

        private void EnumDBsResponse(CommandResponse resp, object context)
        {
            // Unblocks the window before checking the status, so every response clears the
            // overlay.
            AppContainer.configWindow.StopBlocking();

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                ParentControl.Save(EditAdapter);

                StringListResponse strResp = resp as StringListResponse;

                // A successful reply with no strings, or of another response type, ends the flow
                // silently with no menu.
                if (strResp == null || strResp.Strings.Count == 0)
                {
                    return;
                }

                ContextMenu cm = new ContextMenu();

                // A disabled, bold and italic first item acts as a non-clickable title for the
                // menu.
                MenuItem header = new MenuItem();
                header.Header = "Select Database";
                header.FontWeight = FontWeights.Bold;
                header.FontStyle = FontStyles.Italic;
                header.FontSize = 14;
                header.IsEnabled = false;

                // Resolves the application's StartupUri against the pack root, then builds the
                // icon address from that scheme and host plus "/Images/cursor.png".
                Uri curPath = new Uri(new Uri("pack://application:,,,/"), System.Windows.Application.Current.StartupUri);
                Uri iconPath = new Uri(curPath.Scheme + "://" + curPath.DnsSafeHost + "/Images/cursor.png", UriKind.RelativeOrAbsolute);

                header.Icon = new Image()
                {
                    Source = new BitmapImage(iconPath)
                };

                cm.Items.Add(header);

                foreach (string db in strResp.Strings)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = db;
                    // Each item carries the SchemaAction, which DBSelectComplete unboxes to
                    // continue the same flow.
                    mi.Tag = context;
                    mi.Click += new RoutedEventHandler(DBSelectComplete);
                    cm.Items.Add(mi);
                }

                // The menu opens above whichever button started the flow.
                if ((SchemaAction)context == SchemaAction.importSchema)
                {
                    cm.PlacementTarget = ImportSchemaButton;
                }
                else
                {
                    cm.PlacementTarget = UpdateSchemaButton;
                }
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                cm.IsOpen = true;
            }
            else
            {
                AppContainer.ShowMessageBox("Error enumerating databases.");
            }
        }

        /// <summary>
        /// Carries the chosen database and the action into the collection step. As a struct, it is
        /// boxed when passed as the command context and stored in menu Tags.
        /// </summary>
        struct selectData
        {
            public string dbName;
            public SchemaAction action;
        }

        private void DBSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // Only the clicked item is unsubscribed; the menu's other items keep their handlers.
            mi.Click -= DBSelectComplete;
            selectData sD;
            sD.action = (SchemaAction)mi.Tag;
            sD.dbName = mi.Header as string;

            //Enumerate the collections in the selected DB
            AppContainer.configWindow.StartBlocking("Enumerating Collections...");
            // The two-argument form of EnumDBsCommand, with a database name, is used here to list
            // collections; the reply goes to EnumCollectionsResponse.
            EnumDBsCommand cmd = new EnumDBsCommand(m_editAdapter.Path, sD.dbName);
            AppContainer.commClient.SendCommandAsync(cmd, sD, EnumCollectionsResponse, Dispatcher);
        }

        private void EnumCollectionsResponse(CommandResponse resp, object context)
        {
            AppContainer.configWindow.StopBlocking();

            if (resp.Status == CommandResponse.CommandStatus.Success)
            {
                // Same steps as EnumDBsResponse, except that items carry the boxed selectData and
                // clicks go to CollectionSelectComplete.
                ParentControl.Save(EditAdapter);

                StringListResponse strResp = resp as StringListResponse;

                if (strResp == null || strResp.Strings.Count == 0)
                {
                    return;
                }

                ContextMenu cm = new ContextMenu();

                MenuItem header = new MenuItem();
                header.Header = "Select Collection";
                header.FontWeight = FontWeights.Bold;
                header.FontStyle = FontStyles.Italic;
                header.FontSize = 14;
                header.IsEnabled = false;

                Uri curPath = new Uri(new Uri("pack://application:,,,/"), System.Windows.Application.Current.StartupUri);
                Uri iconPath = new Uri(curPath.Scheme + "://" + curPath.DnsSafeHost + "/Images/cursor.png", UriKind.RelativeOrAbsolute);

                header.Icon = new Image()
                {
                    Source = new BitmapImage(iconPath)
                };

                cm.Items.Add(header);

                foreach (string db in strResp.Strings)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = db;
                    mi.Tag = context;
                    mi.Click += new RoutedEventHandler(CollectionSelectComplete);
                    cm.Items.Add(mi);
                }

                // The context here is the boxed selectData from DBSelectComplete, not a bare
                // SchemaAction.
                if (((selectData)context).action == SchemaAction.importSchema)
                {
                    cm.PlacementTarget = ImportSchemaButton;
                }
                else
                {
                    cm.PlacementTarget = UpdateSchemaButton;
                }
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                cm.IsOpen = true;
            }
            else
            {
                AppContainer.ShowMessageBox("Error enumerating collections.");
            }
        }

        private void CollectionSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as MenuItem).Click -= new RoutedEventHandler(CollectionSelectComplete);

            //now we need to create the schema.
            MenuItem mi = sender as MenuItem;
            // Unboxes the database name and action stored on the item by EnumCollectionsResponse.
            selectData sD = (selectData)mi.Tag;
            string collectionName = mi.Header as string;

            if (sD.action == SchemaAction.importSchema)
            {
                // The target is passed as "database.collection"; for example, database "sales" and
                // collection "orders" give "sales.orders".
                DatabaseSchemaImport.ExecuteImport(EditAdapter, sD.dbName + "." + collectionName, Dispatcher);
            }
            else
            {
                DatabaseSchemaImport.ExecuteUpdate(EditAdapter, sD.dbName + "." + collectionName, Dispatcher);
            }
        }
    }
}
