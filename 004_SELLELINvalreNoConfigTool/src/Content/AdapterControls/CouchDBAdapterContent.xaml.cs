/*
 * Edits a CouchDB connection adapter inside a ConnectionAdapterControl and lets the user import or
 * update a schema from one of the server's databases. InitializeSpecificContent must run first
 * because it sets ParentControl, and the EditAdapter setter writes through to ParentControl.
 * Setting ReadOnly to false then swaps in a clone or a new adapter and binds it. The schema
 * buttons save into the parent, have pending changes applied, then send an asynchronous
 * EnumDBsCommand; its response builds a pop-up menu of database names. The SchemaAction travels as
 * the command context and then as each menu item's Tag, so the final click knows whether to import
 * or update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Layout;
using System.Windows.Controls.Primitives;
using MessageBox = System.Windows.MessageBox;
using SELLELIN.HelpInterface;
using SELLELIN.Controls.ViewPaneLibrary;
using PaneManager = SELLELIN.valreNo.ConfigTool.Layout.PaneManager;
using System.ComponentModel;


namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public partial class CouchDBAdapterContent
        : UserControl, IConnectionAdapterContent
    {
        /// <summary>
        /// Passed as the async command context and stored in each database menu item's Tag, so the
        /// response can anchor the menu to the matching button and the click can pick ExecuteImport
        /// or ExecuteUpdate.
        /// </summary>
        private enum SchemaAction { importSchema = 0, updateSchema = 1};

        /// <summary>
        /// Backing field read directly by export and the schema handlers; only the EditAdapter
        /// setter also keeps ParentControl in step.
        /// </summary>
        private CouchDBAdapter m_editAdapter = null;
        private bool m_readonly = false;
        private ConnectionAdapterControl ParentControl { get; set; }

        private CouchDBAdapter EditAdapter
        {
            get
            {
                return m_editAdapter;
            }
            set
            {
                m_editAdapter = value;
                ParentControl.m_editAdapter = value;// As putting the creation in the control caused an aditional call to construct when new.
            }
        }

        public CouchDBAdapterContent()
        {
            InitializeComponent();
        }

        public bool ReadOnly
        {
            get
            {
                return m_readonly;
            }
            set
            {
                m_readonly = value;

                // Setting true only disables the SSL box and keeps the current adapter as it is.
                UseSSLBox.IsEnabled = !value;

                // Making the panel editable never edits the passed adapter in place: an existing
                // one is replaced by a clone, and with none a new adapter gets a name from
                // "CouchDB" made unique against the project's adapter names, plus port 6984.
                if (!m_readonly)
                {
                    if (EditAdapter != null)
                    {
                        EditAdapter = (CouchDBAdapter)EditAdapter.Clone();
                    }
                    else
                    {
                        EditAdapter = AppContainer.Config.UIObjectFactory.CreateCouchDBAdapter(AppContainer.Project);
                        EditAdapter.Name = StringUtility.GetUniqueName("CouchDB", AppContainer.Project.CheckForAdapterNameUsed);
                        EditAdapter.Port = 6984;
                    }
                    // Rebinding is needed because the adapter object just changed, so the fields
                    // now edit the clone or the new adapter.
                    this.DataContext = EditAdapter;
                }
            }
        }

        public bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }

        public void InitializeSpecificContent(Adapter a, ConnectionAdapterControl parent)
        {
            // Must run before ReadOnly is set to false, because the EditAdapter setter
            // dereferences ParentControl.
            ParentControl = parent;
            ParentControl.connect.showCustomField = false;
            this.CheckForAdapterChangeInPathsAndEndpoints = false;

            if (a != null)
            {
                // A non-CouchDB adapter becomes null through the as cast, the same as passing no
                // adapter.
                EditAdapter = a as CouchDBAdapter;
            }
            else
            {
                EditAdapter = null;
            }

            // DataContext may be null here; the fields only get an object once an adapter is
            // passed or ReadOnly is set to false.
            this.DataContext = EditAdapter;
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.CouchDB_Adapter;
        }

        public void ValidateSpecificContent()
        {
        }

        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // Expects an adapter to be set, and exports the object the fields are currently bound
            // to.
            return this.m_editAdapter.Export(xmlDoc);
        }

        /// <summary>
        /// Import schema
        /// </summary>
        public void ImportSchema_Click(object sender, RoutedEventArgs reArgs)
        {
            if (m_editAdapter != null)
            {
                // Saves the fields into the parent first so AnyChangesMade sees edits made in this
                // panel.
                ParentControl.Save(EditAdapter);
                if (!ReadOnly && ParentControl.EditDlg.AnyChangesMade())
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before importing schema.\nSelect \"OK\" if you want to save and continue.", "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        // Enumeration waits for ChangesApplied; on Cancel nothing is subscribed
                        // and the method returns without enumerating.
                        ParentControl.EditDlg.ChangesApplied += new EventHandler(adapterChangesApplied);
                        ParentControl.EditDlg.ApplyChanges();
                    }
                    return;
                }
                else
                {
                    AppContainer.configWindow.StartBlocking("Enumerating DBs...");
                    EnumDBsCommand command = new EnumDBsCommand(m_editAdapter.Path);
                    // StartBlocking above is undone in EnumDBsResponse, which runs on this
                    // control's Dispatcher; the adapter's Path is what gets enumerated.
                    AppContainer.commClient.SendCommandAsync(command, SchemaAction.importSchema, EnumDBsResponse, this.Dispatcher);
                }
            }
        }

        public void adapterChangesApplied(object sender, EventArgs e)
        {
            // Unsubscribes first so a later apply in the same dialog starts no second enumeration;
            // removal with a new delegate works because delegates compare by target and method.
            ParentControl.EditDlg.ChangesApplied -= new EventHandler(adapterChangesApplied);
            AppContainer.configWindow.StartBlocking("Enumerating DBs...");
            EnumDBsCommand command = new EnumDBsCommand(m_editAdapter.Path);
            AppContainer.commClient.SendCommandAsync(command, SchemaAction.importSchema, EnumDBsResponse, this.Dispatcher);
        }

        public void UpdateSchema_Click(object sender, RoutedEventArgs reArgs)
        {
            // Same flow as ImportSchema_Click, but with its own ChangesApplied handler so the
            // update action, not import, is sent once the changes are applied.
            if (m_editAdapter != null)
            {
                ParentControl.Save(EditAdapter);
                if (!ReadOnly && ParentControl.EditDlg.AnyChangesMade())
                {
                    if (AppContainer.ShowMessageBox("You must save your changes before importing schema.\nSelect \"OK\" if you want to save and continue.", "Enumeration", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        ParentControl.EditDlg.ChangesApplied += new EventHandler(adapterChangesApplied2);
                        ParentControl.EditDlg.ApplyChanges();
                    }
                    return;
                }
                else
                {
                    AppContainer.configWindow.StartBlocking("Enumerating DBs...");
                    EnumDBsCommand command = new EnumDBsCommand(m_editAdapter.Path);
                    AppContainer.commClient.SendCommandAsync(command, SchemaAction.updateSchema, EnumDBsResponse, this.Dispatcher);
                }
            }
        }

        public void adapterChangesApplied2(object sender, EventArgs e)
        {
            ParentControl.EditDlg.ChangesApplied -= new EventHandler(adapterChangesApplied2);
            AppContainer.configWindow.StartBlocking("Enumerating DBs...");
            EnumDBsCommand command = new EnumDBsCommand(m_editAdapter.Path);
            AppContainer.commClient.SendCommandAsync(command, SchemaAction.updateSchema, EnumDBsResponse, this.Dispatcher);
        }

        private void EnumDBsResponse(CommandResponse resp, object context)
        {
            // Unblocks the window before any branch, so an empty list or an error never leaves it
            // blocked.
            AppContainer.configWindow.StopBlocking();
            if(resp.Status == CommandResponse.CommandStatus.Success)
            {
                ParentControl.Save(EditAdapter);
                StringListResponse slist = resp as StringListResponse;
                // A non-list response or zero databases ends here silently, with no menu and no
                // message.
                if (slist == null || slist.Strings.Count == 0)
                {
                    return;
                }

                System.Windows.Controls.ContextMenu context_menu = new System.Windows.Controls.ContextMenu();            
                //Optional
                System.Windows.Controls.MenuItem new_item = new System.Windows.Controls.MenuItem();
                new_item.Header = "Select Database";
                new_item.FontWeight = System.Windows.FontWeights.Bold;
                new_item.FontStyle = System.Windows.FontStyles.Italic;
                new_item.FontSize = 14;
                // The bold italic first item is only a disabled caption, so clicking it does
                // nothing.
                new_item.IsEnabled = false;


                Uri myUri = new Uri(new Uri("pack://application:,,,/"), System.Windows.Application.Current.StartupUri);
                // The icon URI is formed from the scheme and host of the startup URI resolved
                // against the application pack root, plus /Images/cursor.png.
                Uri imageUri = new Uri(myUri.Scheme + "://" + myUri.DnsSafeHost + "/Images/cursor.png", System.UriKind.RelativeOrAbsolute);
                new_item.Icon = new Image { Source = new BitmapImage(imageUri) };
                context_menu.Items.Add(new_item);

                foreach (string db in slist.Strings)
                {
                    System.Windows.Controls.MenuItem submenu_item = new System.Windows.Controls.MenuItem(); //SUBMENU SPECIFICALLY
                    // The raw name is the header, and DBSelectComplete reads it back from Header
                    // as the database name.
                    submenu_item.Header = db;
                    // Copies the SchemaAction context so each item carries import or update.
                    submenu_item.Tag = context;
                    submenu_item.Click += new RoutedEventHandler(DBSelectComplete);
                    context_menu.Items.Add(submenu_item);
                }

                
                if (((SchemaAction)context) == SchemaAction.importSchema)
                {
                    context_menu.PlacementTarget = this.ImportSchemaButton;
                }
                else
                {
                    context_menu.PlacementTarget = this.UpdateSchemaButton;
                }

                context_menu.Placement = PlacementMode.Top;

                // Opening the menu ends this call; work continues only when the user clicks a
                // database item.
                context_menu.IsOpen = true;
                return;
            }


            // Reached only for a non-success status.
            AppContainer.ShowMessageBox("Error enumerating databases.");
            AppContainer.configWindow.StopBlocking();

        }

        private void DBSelectComplete(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.MenuItem).Click -= new RoutedEventHandler(DBSelectComplete);


            // The handler is detached from the clicked item only; the other items keep theirs.
            System.Windows.Controls.MenuItem sel_item = sender as System.Windows.Controls.MenuItem;
            string db_name = sel_item.Header as string;           

            // The Tag set in EnumDBsResponse decides between import and update; both run on the
            // current edit adapter.
            if(((SchemaAction)sel_item.Tag) == SchemaAction.importSchema)
            {
                DatabaseSchemaImport.ExecuteImport(this.EditAdapter, db_name, this.Dispatcher);
            }
            else
            {
                DatabaseSchemaImport.ExecuteUpdate(this.EditAdapter, db_name, this.Dispatcher);
            }

        }
        
        /// <summary>
        /// Handler for pane context help.
        /// </summary>
        public void ContextHelp_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Uses the same help ID that GetContextHelpID returns.
            SELLELIN.HelpInterface.Help.ShowContextHelp(AppContainer.configWindow, SELLELIN.HelpInterface.ContextIDs.CouchDB_Adapter);
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
