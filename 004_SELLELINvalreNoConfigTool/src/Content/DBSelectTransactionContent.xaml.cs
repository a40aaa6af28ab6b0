/*
 * Hosts the editor for one SQL Select message path: pickers for trigger, database endpoint, return
 * endpoint, table or JSON schema, WHERE and ORDER BY clauses, max rows, and a map view that maps
 * database results onto the automation schema. InitializeNewContent or InitializeContent prepares
 * the map and view model, and setting ReadOnly to false clones or creates the working MessagePath
 * and starts a map edit. Pickers call back into SetEndpoint, SetTrigger and SetSchema.
 * ApplyChanges validates and builds the path data and returns a composite edit command.
 * ApplyChangesComplete or CancelChanges then reloads the stored path from the configuration and
 * ends or cancels the map edit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Xml;

using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;

// This is the content that is displayed when the user edits or creates a DB Select message path. This content can be
// added to a window AND/OR a pane. 
// - Since this content implements IEditableContent, this object can 
//  1. Load a message path for edit
//  2. Receive EditCommands from the pane/window to apply edits (back to the ConfigWindow)
//  3. Acquire Locks for the object it is about to edit (from the ConfigWindow)
// - It can create locks and provide them to the window for management.

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// This control handles Edits for a DB Select message path.  It implements the IEditableContent interface
    /// to assist with communicating for trasaction editing (to the ConfigWindow).
    /// </summary>
    public partial class DBSelectTransactionContent : ConfigToolContent, IEditableContent, ITransaction, INotifyPropertyChanged
    {
        /// <summary>
        /// Shown in the trigger and endpoint fields when nothing is chosen; the selection setters
        /// colour the field red for this value or an empty one.
        /// </summary>
        public const string Unselected = "Unselected";
        /// <summary>
        /// Shown as the trigger text when the trigger dictionary holds more than one entry (see
        /// SetTrigger).
        /// </summary>
        public const string Multiple = "Multiple";

        /// <summary>
        /// Type stamped onto a MessagePath created in the ReadOnly setter.
        /// </summary>
        MessagePathType m_mpType = MessagePathType.SQLSelect;
        /// <summary>
        /// Holds the ORDER BY text produced during CreateEditPathData; the ReadOnly setter resets
        /// it to empty when editing starts.
        /// </summary>
        string m_newOrderByClause = "";
        /// <summary>
        /// Backing field for SelectedSchemaPath; empty means no source table or schema is chosen,
        /// which IsSchemaSelected reports.
        /// </summary>
        string selectedSchemaPath = "";
        /// <summary>
        /// Starts true, so the Is...Selected properties return false until editing is switched on
        /// through ReadOnly.
        /// </summary>
        bool m_readonly = true;
        /// <summary>
        /// Name of the stored path being edited; null for a new path, which makes ApplyChanges
        /// create rather than edit.
        /// </summary>
        string m_pathName;
        /// <summary>
        /// Configuration path of the stored message path, used to resolve it, key the lock and
        /// scope the map edit groups.
        /// </summary>
        string m_pathPath;
        /// <summary>
        /// Working copy of the message path; while editing it is a clone, so the stored
        /// configuration object is not changed until the edit command runs.
        /// </summary>
        MessagePath m_editPath;
        Map m_map;             // For the Payload portion of the content
        /// <summary>
        /// View model over m_map; it is rebuilt by each CommonInit call and owns the map edit
        /// session (BeginEdit, EndEdit, CancelEdit).
        /// </summary>
        SELLELIN.valreNo.ConfigTool.Mapper.ViewModel.UniDirMapVM m_mapVM;
        Mapper.View.MapView m_mapView;
        /// <summary>
        /// WHERE and ORDER BY entries as last returned by their edit panes; they are turned into
        /// schemas and clause text in CreateEditPathData.
        /// </summary>
        IList<WhereClauseEntry> whereEntries;
        IList<OrderByClauseEntry> orderByEntries;
        /// <summary>
        /// Lock list built by AcquireLocks and handed back by ApplyChangesComplete and
        /// CancelChanges.
        /// </summary>
        List<Lock> m_locks;
        TriggerEditHelper m_triggerEditHelper;
        /// <summary>
        /// Open WHERE and ORDER BY panes, or null; ApplyChanges refuses to run while either is
        /// non-null.
        /// </summary>
        ViewPane m_wherePane;
        ViewPane m_orderByPane;

        /// <summary>
        /// Exposes the working path for binding; "Path" change notifications are raised when
        /// m_editPath is replaced.
        /// </summary>
        public MessagePath Path => m_editPath;
        public Mapper.ViewModel.UniDirMapVM MapViewModel => m_mapVM;
        public Mapper.View.MapView MapView => m_mapView;

        string selectedTrigger;

        public string SelectedTrigger
        {
            get => selectedTrigger;
            // The state control is null until InitializeComponent has run, so the colour is
            // skipped here and applied later in UserControl_Loaded.
            set
            {
                selectedTrigger = value;

                if (triggerSelectState != null)
                {
                    // Red when no trigger is chosen, green otherwise; the same rule is used for
                    // both endpoint fields.
                    triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) ||
                        selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }

                OnPropertyChanged("SelectedTrigger");
            }
        }

        string selectedEndpoint;

        public string SelectedEndpoint
        {
            get => selectedEndpoint;
            set
            {
                selectedEndpoint = value;

                if (endpointSelectState != null)
                {
                    endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) ||
                        selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }

                // Also notifies the two properties computed from the endpoint so bindings such as
                // button enablement update together.
                OnPropertyChanged("SelectedEndpoint");
                OnPropertyChanged("IsEndpointSelected");
                OnPropertyChanged("IsNoSQLDB");
            }
        }

        public bool IsEndpointSelected
        {
            get
            {
                // Returns false while read-only; otherwise it needs at least one backslash, e.g.
                // "AdapterA\Endpoint1" splits into two parts and gives true, while "Unselected"
                // gives one part and false.
                if (m_readonly == true) return false;
                // Splitting needs a non-null value; the constructor sets the field to Unselected
                // before any binding can read it.
                string[] bits = selectedEndpoint.Split('\\');
                return bits.Length>1;
            }
        }

        string selectedReturnEndpoint;

        public string SelectedReturnEndpoint
        {
            get => selectedReturnEndpoint;
            set
            {
                selectedReturnEndpoint = value;

                if (returnEndpointSelectState != null)
                {
                    returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint) ||
                        selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }

                OnPropertyChanged("SelectedReturnEndpoint");
                OnPropertyChanged("IsReturnEndpointSelected");
            }
        }

        public bool IsReturnEndpointSelected
        {
            get
            {
                // Same rule as IsEndpointSelected, applied to the return endpoint text.
                if (m_readonly == true) return false;
                string[] bits = selectedReturnEndpoint.Split('\\');
                return bits.Length > 1;
            }
        }

        public string SelectedSchemaPath
        {
            get => selectedSchemaPath;
            set
            {
                selectedSchemaPath = value;

                // IsSchemaSelected is derived from this value, so only it needs a notification.
                OnPropertyChanged("IsSchemaSelected");
            }
        }

        public bool IsSchemaSelected => !string.IsNullOrEmpty(selectedSchemaPath);

        public bool IsNoSQLDB
        {
            get
            {
                // Reads the destination endpoint of the working path, so it depends on m_editPath
                // having been set before it is evaluated.
                var endpt = m_editPath.DestEndpoint;

                if (endpt != null && endpt.IsNoSQLDB) return true;

                return false;
            }
        }

        ViewPane m_host;
        /// <summary>
        /// Picker managers opened from the buttons; each is null when closed, and its notify-closed
        /// callback clears the field so the next click opens a fresh one.
        /// </summary>
        EndpointOptsManager m_endpointManager;
        DBAppSelectManager m_dbAppSelectManager;
        DBTableManager m_dbTableManager;
        TriggerManager m_triggerManager;
        SchemaManager m_schemaManager;
        /// <summary>
        /// Panes showing the selected table or schema, tracked so endpoint changes and removals can
        /// close them.
        /// </summary>
        ViewPane m_tablePane;
        ViewPane m_schemaPane;

        //=================================================
        //  PUBLIC Properties and methods
        //=================================================
        public DBSelectTransactionContent()
        {
            // These run before InitializeComponent, so the state controls are still null and only
            // the backing fields and notifications take effect.
            SelectedTrigger = Unselected;
            SelectedEndpoint = Unselected;
            SelectedReturnEndpoint = Unselected;

            // Builds the XAML-defined controls; the Loaded handler then colours the state fields
            // from the values set above.
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the content for a brand-new message path: no stored path, a fresh Map, and an
        /// output side preset to the configuration's automation schema.
        /// </summary>
        public void InitializeNewContent()
        {
            // Make sure these are no curent path names....
            m_pathName = null;
            // Clearing m_pathName makes ApplyChanges build a CreateMessagePathCommand instead of
            // an edit command.
            m_pathPath = null;
            m_editPath = null;

            // Let's make a new map for us and pre-set a few things.
            m_map = new Map(AppContainer.Project);
            // CommonInit must run before the schema action because the action works on the view
            // model it creates.
            CommonInit();

            // Set the pre-defined automation schema for the destination
            var setSchemaAction = new SetSchemaAction(m_mapVM, AppContainer.Config.AutomationSchema, m_mapVM.OutputItemsCol);
            setSchemaAction.Do();
            // Copies the schema the action applied back into the map, so the stored map records
            // the destination schema path and type.
            m_map.DestSchemaPath = m_mapVM.OutputSchema.Path;
            m_map.DestSchemaType = m_mapVM.OutputSchema.SchemaType;
        }

        /// <summary>
        /// Loads a stored message path by its configuration path; if it cannot be resolved, the
        /// content falls back to an empty map with no working path.
        /// </summary>
        public void InitializeContent(string path)
        {
            // We are loading an existing MessagePath - set vars up so this happens - we are editing!
            m_pathPath = path;

            // Lets try to load the corrsponding map
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            if (m_editPath != null)
            {
                // Uses the map named by the path's ReturnMapPath as the editable map, and pulls
                // the displayed selections from the path.
                m_map = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);
                m_pathName = m_editPath.Name;

                SelectedSchemaPath = m_editPath.ReturnMap.SrcSchemaPath;
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
            }
            else
            {
                m_pathName = null;
                m_map = new Map(AppContainer.Project);
            }

            // Built even when m_editPath is null, so trigger display works for an unresolved path;
            // the ReadOnly setter replaces it when editing starts.
            m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
            SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

            // Load the Map for this transaction           
            CommonInit();
        }

        /// <summary>
        /// Creates a new map view and view model for m_map and binds them into the map area;
        /// calling it again discards the previous view and view model.
        /// </summary>
        void CommonInit()
        {
            m_mapView = new Mapper.View.MapView();

            // The two flags are passed straight to the view model's constructor; dropping onto an
            // undefined schema is disabled here.
            m_mapVM = new Mapper.ViewModel.UniDirMapVM(AppContainer.Config, true, false) { SchemaUndefinedDrop = false};
            m_mapView.SetDataContext(m_mapVM);

            m_mapVM.Dispatcher = Dispatcher;
            m_mapVM.Appliance = AppContainer.CurAppliance; // setting kicks off start
            // Null for a new path, since InitializeNewContent clears m_pathPath;
            // ApplyChangesComplete updates it after a rename.
            m_mapVM.Scope = m_pathPath;     // This is the scope/key for Edit Groups of this map.

            m_mapVM.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            m_mapVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            // Load must follow the Appliance, Scope and service setup above so the view model is
            // configured before it builds its item trees.
            m_mapVM.Load(m_map);    // Create the Tree and lists of data - bind this to a View.

            // Put View into this content's view
            map.Content = m_mapView;

            // Makes this object the binding source for the Selected... and Is... properties used
            // by the XAML.
            DataContext = this;
        }

        /// <summary>
        /// Applies the red or green colours that the setters skipped while the state controls did
        /// not yet exist.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set endpoint colors.
            if (triggerSelectState != null)
            {
                triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) ||
                    selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            }
            if (endpointSelectState != null)
            {
                endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) ||
                    selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            }
            if (returnEndpointSelectState != null)
            {
                returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint) ||
                    selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            }
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Called by the endpoint pickers; filterType DB changes the destination endpoint, any
        /// other value changes the return endpoint. It dereferences m_editPath, so a working path
        /// must exist.
        /// </summary>
        public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType)
        {
            // Takes the adapter segment from the current destination path before it changes, e.g.
            // "\Proj\AdapterA\EP1" splits into "", "Proj", "AdapterA", "EP1", giving "AdapterA".
            string[] selOptsSplit = null;
            if (m_editPath != null && !string.IsNullOrWhiteSpace(m_editPath.DestEndpointPath))
                selOptsSplit = m_editPath.DestEndpointPath.Split(new char[] { '/', '\\' });
            else
                selOptsSplit = new string[0];
            string curAdapter = selOptsSplit.Length <= 1 ? "" :
                selOptsSplit[selOptsSplit.Length - 2];

            // Choosing Unselected clears the stored path and endpoint; for the DB side it also
            // closes any open table manager, since its tables belong to the old database.
            if (selectedEndpointOpts.Equals(Unselected))
            {
                if (filterType == TransactionManager.TFilter.DB)
                {
                    m_editPath.DestEndpointPath = "";
                    m_editPath.DestEndpoint = null;
                    SelectedEndpoint = selectedEndpointOpts;

                    if (m_dbTableManager != null)
                    {
                        // Close DBConnTableManager if open;
                        m_dbTableManager.Host.Close();
                        m_dbTableManager = null;
                    }
                }
                else
                {
                    m_editPath.ReturnEndpointPath = "";
                    m_editPath.ReturnEndpoint = null;
                    SelectedReturnEndpoint = selectedEndpointOpts;
                }
            }
            else
            {
                // Turns the short picker text into a full configuration path before storing and
                // resolving it.
                string newPath = AppContainer.GetFullPath(selectedEndpointOpts);

                if (filterType == TransactionManager.TFilter.DB)
                {
                    // Keeps the previous endpoint so it can be restored if the user refuses the
                    // schema reset below.
                    var orgEndpoint = m_editPath.DestEndpointPath;
                    Endpoint orgEP = m_editPath.DestEndpoint;
                    m_editPath.DestEndpointPath = newPath;
                    m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(newPath);

                    // Compares the folder of the selected source schema with the new endpoint
                    // text. For "\Proj\AdapterA\Orders", the text after the last backslash is cut
                    // to give "\Proj\AdapterA", and removing "\Proj\" leaves "AdapterA", which
                    // must appear in the new selection.
                    if (m_map.SrcSchemaPath != null)
                    {
                        int num = m_map.SrcSchemaPath.LastIndexOf("\\");
                        int leng = m_map.SrcSchemaPath.Length;
                        StringBuilder newSP = new StringBuilder(m_map.SrcSchemaPath);
                        newSP.Remove(num, leng - num);
                        newSP.Replace("\\" + AppContainer.Project.Name + "\\", "");

                        if (!selectedEndpointOpts.Contains(newSP.ToString()))
                        {
                            if (MessageBox.Show("The selected database is changing, this will invalidate the schema you have selected.  We will automatically delete the schema items. Is this OK?", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                            {
                                // Accepting clears the input side of the map, because its table
                                // schema came from the old database.
                                DeleteSchema();
                            }
                            else
                            {
                                // Declining puts the original endpoint back, closes the database
                                // picker and returns before SelectedEndpoint and any table pane
                                // are touched.
                                m_editPath.DestEndpointPath = orgEndpoint;
                                m_editPath.DestEndpoint = orgEP;
                                m_dbAppSelectManager.Host.Close();
                                return;
                            }
                            
                        }
                    }
                    SelectedEndpoint = selectedEndpointOpts;

                    if (m_dbTableManager != null)
                    {
                        // Close DBConnTableManager if open;
                        m_dbTableManager.Host.Close();
                        m_dbTableManager = null;
                    }
                }
                else
                {
                    m_editPath.ReturnEndpointPath = newPath;
                    m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(newPath);
                    SelectedReturnEndpoint = selectedEndpointOpts;
                }
            }

            // The table pane is closed only when an old adapter was known and the new destination
            // path no longer contains it; the reference is dropped in either case.
            if (m_tablePane != null)
            {
                if (!(curAdapter == "" || m_editPath.DestEndpointPath.Contains(curAdapter)))
                    m_tablePane.Close();
                m_tablePane = null;
            }
        }

        /// <summary>
        /// Shows 0 entries as Unselected, exactly 1 as its key, and 2 or more as Multiple.
        /// </summary>
        public void SetTrigger(Dictionary<string, string> triggerDict)
        {
            if (triggerDict.Count == 0)
            {
                SelectedTrigger = Unselected;
            }
            else if (triggerDict.Count == 1)
            {
                // Reads the single entry by enumeration because a Dictionary has no index-based
                // access.
                var enumerator = triggerDict.GetEnumerator();
                enumerator.MoveNext();
                KeyValuePair<string, string> entry = enumerator.Current;

                SelectedTrigger = entry.Key;
            }
            else
            {
                SelectedTrigger = Multiple;
            }
        }

        /// <summary>
        /// Applies a chosen table or schema to the input side of the map. NoSQL destinations
        /// resolve a UI schema; other destinations resolve tables and views. If nothing resolves,
        /// nothing changes.
        /// </summary>
        public void SetSchema(string schemaPath, TransactionManager.SType type)
        {
            UISchema schema = IsNoSQLDB ? AppContainer.Config.ResolveUISchema(schemaPath) : AppContainer.Config.ResolveUITablesAndViews(schemaPath);

            if (schema != null)
            {
                // Set the pre-defined automation schema for the destination
                var setSchemaAction = new SetSchemaAction(m_mapVM, schema, m_mapVM.InputItemsCol);
                setSchemaAction.Do();

                SelectedSchemaPath = schemaPath;
                // Records the schema as the view model applied it, so the map's source path and
                // type follow the input side.
                m_map.SrcSchemaPath = m_mapVM.InputSchema.Path;
                m_map.SrcSchemaType = m_mapVM.InputSchema.SchemaType;
            }
        }

        /// <summary>
        /// The pane hosting this content; setting it subscribes pane_Closed so the content can tidy
        /// up when the pane closes.
        /// </summary>
        public ViewPane Host
        {
            get => m_host;
            set
            {
                m_host = value;
                m_host.Closed += pane_Closed;
            }
        }

        /// <summary>
        /// Unsubscribes first so a repeated close does not run again, then closes the trigger link
        /// editor, every open picker manager and the shared layout panes tied to this editor.
        /// </summary>
        void pane_Closed(object sender, RoutedEventArgs e)
        {
            m_host.Closed -= pane_Closed;

            m_triggerEditHelper.CloseTriggerLinkEdit();

            // Close manager if open;
            if (m_dbAppSelectManager != null)
            {
                m_dbAppSelectManager.Host.Close();
                m_dbAppSelectManager = null;
            }
            if (m_dbTableManager != null)
            {
                m_dbTableManager.Host.Close();
                m_dbTableManager = null;
            }
            if (m_schemaManager != null)
            {
                m_schemaManager.Host.Close();
                m_schemaManager = null;
            }
            if (m_triggerManager != null)
            {
                m_triggerManager.Host.Close();
                m_triggerManager = null;
            }
            if (m_endpointManager != null)
            {
                m_endpointManager.Host.Close();
                m_endpointManager = null;
            }
            AppContainer.layout.CloseFunctoidToolbox();
            AppContainer.layout.CloseTagLists();
            AppContainer.layout.CloseDBTables();
            AppContainer.layout.CloseSchemaPanes();
        }

        /// <summary>
        /// Enables or disables every editing control together. Switching to editable also sets up
        /// the working path, triggers and map edit session, and both directions then refresh max
        /// rows and the clause texts.
        /// </summary>
        public bool ReadOnly
        {
            get => m_readonly;
            set
            {
                m_readonly = value;

                PathName.IsEnabled = !m_readonly;
                returnEndpointButton.IsEnabled = !m_readonly;
                dbButton.IsEnabled = !m_readonly;
                tagsButton.IsEnabled = !m_readonly;
                triggerButton.IsEnabled = !m_readonly;
                dbShowTableButton.IsEnabled = !m_readonly;
                removeTableButton.IsEnabled = !m_readonly;
                showSchemaButton.IsEnabled = !m_readonly;
                removeSchemaButton.IsEnabled = !m_readonly;
                WhereClauseButton.IsEnabled = !m_readonly;
                OrderByClauseButton.IsEnabled = !m_readonly;
                MaxRows.IsEnabled = !m_readonly;
                ignoreResponseButton.IsEnabled = !m_readonly;

                if (m_readonly == false)
                {
                    // Starting edit operations
                    // Create an exact duplicate of path for edit purposes - we cannot change what is used in Config.
                    bool newTriggerHelper;
                    // An existing path is cloned so edits touch only the copy; the stored object
                    // is replaced later by the edit command.
                    if (m_editPath != null)
                    {
                        newTriggerHelper = false;

                        m_editPath = m_editPath.Clone() as MessagePath;
                        SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                        SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                    }
                    else
                    {
                        newTriggerHelper = true;

                        // A new path gets a unique name starting "DBSelect", uses the current map
                        // as its return map, and starts with no database endpoint.
                        m_editPath = new MessagePath(AppContainer.Project);
                        m_editPath.Type = m_mpType;
                        m_editPath.Name = StringUtility.GetUniqueName("DBSelect",
                            AppContainer.Project.CheckForMessagePathNameUsed);
                        m_editPath.ReturnMap = m_map;
                        m_map.Name = m_editPath.Name;     // For now the names are the same - there can be multiple transactions with the same map.
                        SelectedEndpoint = Unselected;

                        //set default return endpoint
                        Adapter outAdapter = AppContainer.Config.ResolveAdapter(AppContainer.GetFullPath("Automation"));
                        if (outAdapter != null && outAdapter.Endpoints.Count > 0)
                        {
                            SelectedReturnEndpoint = outAdapter.Endpoints[0].ShortPath;
                            var returnEndpointPath = AppContainer.GetFullPath(SelectedReturnEndpoint);
                            m_editPath.ReturnEndpointPath = returnEndpointPath;
                            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(returnEndpointPath);
                        }
                        else
                        {
                            SelectedReturnEndpoint = Unselected;
                        }
                    }

                    OnPropertyChanged("Path");

                    // Set up triggers
                    m_triggerEditHelper = new TriggerEditHelper(m_editPath, newTriggerHelper);
                    SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

                    // Starts the map's edit session so CancelChanges can roll the map back and
                    // ApplyChangesComplete can end it.
                    m_mapVM.EditBehavior.BeginEdit();

                    DataContext = this;
                }

                // Set other fields - but only if we have a dbconn pointer.
                //  A new message path does not have a dbconn pointer.....
                if (m_editPath == null)
                    return;
                // The row limit comes from a database schema, or from a JSON schema when the
                // destination is a NoSQL endpoint; otherwise the box keeps its current text.
                if (m_editPath.ReturnFromDestSchema is DBSchema dbSchema)
                {
                    MaxRows.Text = dbSchema.MaxRows.ToString();
                }
                else if (m_editPath.DestEndpoint != null && m_editPath.DestEndpoint.IsNoSQLDB
                    && m_editPath.ReturnFromDestSchema is JSONSchema jSchema)
                {
                    MaxRows.Text = jSchema.MaxRows.ToString();
                }

                // Set Where and Order by clauses
                whereEntries = m_editPath.ConvertWhereSchemaToWhereEntries();
                WhereClause.Text = MessagePath.ConvertWhereEntriesToWhereDisplay(whereEntries);
                m_newOrderByClause = "";
                orderByEntries = m_editPath.ConvertOrderByClauseToOrderByEntries();
                OrderByClause.Text = MessagePath.ConvertOrderByEntriesToOrderByDisplay(orderByEntries);
            }
        }

        //=================================================
        //  IEditableContent methods
        //=================================================
        public List<Lock> AcquireLocks()
        {
            // Create a list of all locks you want - UI level Edits say - get me a lock for this
            //  object I am about to modify.
            m_locks = new List<Lock>();
            // A single Map lock keyed by m_pathPath; ApplyChanges moves this first lock into the
            // edit command when editing an existing path.
            Lock lockStruct1 = new Lock(LockType.Map, m_pathPath);
            m_locks.Add(lockStruct1);

            return m_locks;
        }

        bool ValidateCompression()
        {
            // True only when the destination endpoint is a JmsEndpoint.
            if (m_editPath.DestEndpoint is JmsEndpoint)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The source schema must resolve and be Database or JSON; the destination schema must
        /// resolve and be Automation or XML; otherwise a ValidationException is thrown.
        /// </summary>
        void ValidateSchemas()
        {
            // Validate the schemas.
            var inSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
            if (inSchema == null)
                throw new ValidationException("The source schema for the inbound map does not exist.");
            else if (inSchema.SchemaType != SchemaType.Database
                && inSchema.SchemaType != SchemaType.JSON)
            {
                throw new ValidationException("The source schema for the inbound map must be a database or JSON schema for SQL Select message paths.");
            }

            var outSchema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType);
            if (outSchema == null)
                throw new ValidationException("The destination schema for the inbound map does not exist.");
            else if (outSchema.SchemaType != SchemaType.Automation
                && outSchema.SchemaType != SchemaType.XML)
            {
                throw new ValidationException("The destination schema for the inbound map must be an automation or XML schema for SQL Select message paths.");
            }
        }

        /// <summary>
        /// Checks the Max Rows text and returns it as a positive int, then checks the path's
        /// required database columns.
        /// </summary>
        int ValidateDBEntries()
        {
            // Check values.   
            if (string.IsNullOrEmpty(MaxRows.Text))
            {
                throw new ValidationException("Max Rows must be assigned an integer value.");
            }

            double dTilesToSend;
            // The double parse runs first so large numbers get a range message, e.g. "3000000000"
            // fails the limit check below, while "3.5" passes here and fails the int parse.
            if (!double.TryParse(MaxRows.Text, out dTilesToSend))
            {
                throw new ValidationException("Max Rows must be a numeric value.");
            }

            if (dTilesToSend >= 2147483648.0)
            {
                throw new ValidationException("Max Rows must be less than 2147483648.");
            }

            int iMaxRows;
            if (!int.TryParse(MaxRows.Text, out iMaxRows))
            {
                throw new ValidationException("Max Rows must be an integer value.");
            }

            // Zero and negative values are rejected, e.g. "0" and "-5" both end here.
            if (iMaxRows <= 0)
            {
                throw new ValidationException("Max Rows must be greater than 0.");
            }

            m_editPath.ValidateDbRequiredColumns(AppContainer.Config, AppContainer.Project.Name);

            return iMaxRows;
        }

        /// <summary>
        /// Requires a return endpoint path that resolves in the configuration and a return map
        /// path; missing items raise ItemExistsException.
        /// </summary>
        void ValidateBiDirectionalEntries()
        {
            // Check if return endpoint exists.   
            if (string.IsNullOrEmpty(m_editPath.ReturnEndpointPath))
            {
                throw new ItemExistsException("No return endpoint has been specified for this message path.");
            }

            if (AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath) == null)
            {
                throw new ItemExistsException("The specified return endpoint does not exist.");
            }

            // Check if return map has been specified
            if (string.IsNullOrEmpty(m_editPath.ReturnMapPath))
            {
                throw new ItemExistsException("No return map has been specified for this message path.");
            }
        }

        /// <summary>
        /// Checks name, uniqueness and destination endpoint, then marks the path bidirectional and
        /// checks the return side.
        /// </summary>
        void ValidateEntries()
        {
            // Check if name exists.
            if (string.IsNullOrEmpty(m_editPath.Name))
            {
                throw new MissingNameException("No message path name specified.");
            }
            // The uniqueness check is skipped when the name matches the loaded name, so saving an
            // unchanged path does not collide with itself.
            if (m_editPath.Name != m_pathName && AppContainer.Config.ResolveMessagePath(m_editPath.Path) != null)
            {
                throw new ItemExistsException("A message path with the specified name already exists.");
            }

            // Check if destination endpoint exists.
            if (string.IsNullOrEmpty(m_editPath.DestEndpointPath))
            {
                throw new ItemExistsException("No endpoint has been specified for this message path.");
            }

            if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
            {
                throw new ItemExistsException("The specified destination endpoint does not exist.");
            }

            // Set before the return-side checks, so the path is marked bidirectional whenever
            // validation passes.
            m_editPath.IsBidirectional = true;
            ValidateBiDirectionalEntries();
        }

        /// <summary>
        /// Builds the edit command for the ConfigWindow: validates and fills m_editPath, then wraps
        /// an edit or create command with the map and trigger edits. Validation failures surface as
        /// exceptions.
        /// </summary>
        public EditCommand ApplyChanges()
        {

            // Reset here so a later ExportEditableObject call does not take the trigger-changed
            // path for links saved with this apply.
            m_triggerEditHelper.TriggerLinksChanged = false;

            // The clause panes hold entries not yet returned through their update events, so
            // applying is refused while either is open.
            if (m_wherePane != null)
            {
                m_wherePane.Focus();
                throw new ValidationException("The WHERE Clause edit pane is still open, you must close the WHERE pane before applying edits.");
            }
            if (m_orderByPane != null)
            {
                m_orderByPane.Focus();
                throw new ValidationException("The ORDER BY Clause edit pane is still open, you must close the ORDER BY pane before applying edits.");
            }
            CreateEditPathData();
            // A loaded name means an existing path is edited; null or empty means a create.
            if (!string.IsNullOrEmpty(m_pathName))
            {
                // The original stored object is passed alongside the edited clone so the command
                // can replace one with the other.
                var origPath = AppContainer.Config.ResolveMessagePath(m_pathPath);

                // Okay, we are editing, make a command and give it to The window for later Executes()
                m_editPath.IsValid = true;
                 var editMP = new EditMessagePathCommand(AppContainer.Config,
                                    origPath.Project.Name, 
                                    origPath,
                                    m_editPath);

                // We transition a lock from the ConfigWindow type into an Edit's Locks - anything that edits something
                //  needs a lock to manage dumplicate names and stuff.  After we move it, the ConfigWindow will NOT be 
                //  tracking this lock - since this edit (in UI) manages the lock.
                if (m_locks != null)
                    editMP.MoveLockToUIManagedLocks(m_locks[0]);

                // Now put the map edit in a special composite and return it....
                return CreateEditCommand(editMP, false);
            }

            // Creating a new Message Path..........
            var createMP = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editPath);
            return CreateEditCommand(createMP, true);
        }

        /// <summary>
        /// Completes the working path from the UI in a fixed order. The map, name and endpoints
        /// must be set before validation, the WHERE map needs the resolved schema, and the ORDER BY
        /// text is attached only after CreateOperation has created the operation.
        /// </summary>
        void CreateEditPathData()
        {
            if (IsInvalidFields(out string msg))
            {
                throw new ValidationException(msg);
            }

            // The map takes the path's name, and the path's ReturnMapPath becomes the path's own
            // Path.
            m_mapVM.Name = m_editPath.Name;
            m_map = m_mapVM.GetEditedMap();
            m_editPath.ReturnMap = m_map;
            m_editPath.ReturnMapPath = m_editPath.Path;

            // Re-resolved so the endpoint objects match the stored paths even if the configuration
            // changed after selection.
            m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath);
            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath);

            m_map.Name = m_editPath.Name;
            ValidateEntries();
            ValidateSchemas();
            int iMaxRows = ValidateDBEntries();
            
            UISchema uiSchema;

            // Fails when the map's source schema does not resolve, meaning no table was chosen.
            if (!GetSchemaInfo(out uiSchema, out string error))
            {
                throw new ValidationException(error);
            }

            // A fresh WHERE map targets the source table schema; the path then generates the WHERE
            // schema and map from the current entries.
            m_editPath.WhereMap = new Map(m_editPath.Project, "whereMap");
            m_editPath.WhereMap.DestSchemaName = uiSchema.SchemaPath;
            m_editPath.WhereMap.DestSchemaPath = uiSchema.Path;
            m_editPath.WhereMap.DestSchemaType = uiSchema.SchemaType;
            m_editPath.GenerateWhereSchemaAndWhereMap(whereEntries);

            // NoSQL destinations need a WHERE schema, so an empty WHERE clause is rejected for
            // them.
            if (m_editPath.DestEndpoint.IsNoSQLDB
                && m_editPath.WhereSchema == null)
            {
                throw new ValidationException("A SELECT message path with a NoSQL DB destination endpoint must have a WHERE clause");
            }

            m_newOrderByClause = m_editPath.GenerateOrderBySchema(orderByEntries);

            // The output schema is built with the validated row limit.
            m_editPath.CreateOutputSchema(iMaxRows, AppContainer.Config, true);

            m_editPath.CreateOperation();
            if (!string.IsNullOrEmpty(m_newOrderByClause) && m_editPath.Operation != null)
                m_editPath.Operation.OrderBy = m_newOrderByClause;
        }

        // Common Editing code for EditCommands.  This is where the content puts together 
        // EditCommands - A LOT - of them.  Anything that the ConfigWindow needs to react to 
        // with respect to Config change needs to be done here.
        EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            // Order inside the composite is map edits, then trigger edits, then the path command
            // passed in.
            var composite = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            composite.AddCommand(m_mapVM.GetMapEdits(m_map, bNewPath));
            composite.AddCommand(m_triggerEditHelper.AddTriggerEdits());
            composite.AddCommand(cmd);

            return composite;
        }

        /// <summary>
        /// After the window has executed the command, switches the content to the saved path (in
        /// case of a rename), reloads it from the configuration, ends the map edit and retitles the
        /// host pane.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;

            // Set everything to new path name - just in case we did a name change.
            m_pathName = m_editPath.Name;
            m_pathPath = m_editPath.Path;
            // Edit groups are scoped by path, so the scope follows a renamed path.
            m_mapVM.Scope = m_pathPath;
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            DataContext = this;

            // First, tell the viewModel to EndEdit to kill of the backup data
            m_mapVM.EditBehavior.EndEdit();

            // Change the View Pane name, if any
            if (m_host != null)
            {
                m_host.Title = "Transaction: " + m_pathPath;
            }
            return m_locks;
        }

        /// <summary>
        /// Discards the edit: closes the clause panes, rolls back the map, and reloads the stored
        /// path. Without a stored path, every selection returns to Unselected or empty.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;

            // Close where clasue pane if opened
            CloseOrderByPane();

            CloseWherePane();

            // First, tell the viewModel to CancelEdit - to undo edits and return it to 
            // original state.
            m_mapVM.EditBehavior.CancelEdit();
            // Asks the view model to refresh after the rollback.
            m_mapVM.OnRequestUpdate();

            // Get the original MessagePath data from editableObjects
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            OnPropertyChanged("Path");
            if (m_editPath != null)
            {
                SelectedSchemaPath = m_editPath.ReturnMap.SrcSchemaPath;
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
                SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
            else
            {
                SelectedSchemaPath = "";
                SelectedEndpoint = Unselected;
                SelectedReturnEndpoint = Unselected;
                SelectedTrigger = Unselected;
            }

            DataContext = this;

            // No locks to return, any other UI interactions return those kinds of locks.
            return m_locks;
        }

        /// <summary>
        /// Reloads the map from the configuration only when not editing and a path exists, so
        /// unsaved edits are never overwritten.
        /// </summary>
        public override void RefreshContents()
        {
            // I am not editing, so let's just refresh the contents....
            if (m_readonly == true && m_editPath != null)
            {
                m_map = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);
                m_mapVM.Load(m_map);
                m_mapVM.OnRequestUpdate();
            }
        }

        /// <summary>
        /// Focuses the name box and selects its text so typing replaces the name.
        /// </summary>
        public void GetObjectFocus()
        {
            PathName.Focus();
            PathName.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.DB_Select_Transaction;
        }

        /// <summary>
        /// Returns a placeholder "Changed" element when trigger links have been changed, and resets
        /// the flag; otherwise exports the return map followed by the path.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            if (m_triggerEditHelper.TriggerLinksChanged == true)
            {
                // If triggers were changed the changes are saved in Config, do not export the transactions.
                m_triggerEditHelper.TriggerLinksChanged = false;

                return xmlDoc.CreateElement("Changed");
            }

            XmlElement expNode = xmlDoc.CreateElement("DBSelectTransaction");
            expNode.SetAttribute("Name", this.Name);
            expNode.AppendChild(m_editPath.ReturnMap.Export(xmlDoc));
            expNode.AppendChild(m_editPath.Export(xmlDoc));
            return expNode;
        }

        //=================================================
        //  PRIVATE methods
        //=================================================
        bool IsInvalidFields(out string msg)
        {
            // This checks for any errors on any edit fields - but doesn't see nested items, like number boxes etc.
            var bindingExpression = PathName.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression.HasError)
            {
                PathName.Focus();
                msg = bindingExpression.ValidationError.ErrorContent.ToString();
                return true;
            }
            else
            {
                msg = "Validation successful.";
                return false;
            }
        }

        /// <summary>
        /// The key is a one-element array with the stored path, null for a new path;
        /// CreateKeyContent builds the same shape from a path string.
        /// </summary>
        public string[] GetKeyContent()
        {
            var keyContent = new string[1] { m_pathPath };
            return keyContent;
        }

        // Call this on a null DBSelectTransactionContent to make keycontent
        public static string[] CreateKeyContent(string path)
        {
            var keyContent = new string[1] { path };
            return keyContent;
        }

        /// <summary>
        /// Saves only the stored path in a "Transaction" attribute; Import reads it back and
        /// reloads through InitializeContent.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement expNode = doc.CreateElement("DBSelectTransactionContent");
            expNode.SetAttribute("Transaction", m_pathPath);
            return expNode;
        }

        public void Import(XmlElement elem)
        {
            // Any failure, including a missing attribute, is rethrown as an XmlException that
            // keeps the original exception inside.
            try
            {
                // Refresh path
                InitializeContent(elem.Attributes.GetNamedItem("Transaction").Value);
            }
            catch (Exception ex)
            {
                throw new XmlException("An error occured while parsing a DBSelectTransactionContent object.", ex);
            }
        }

        /// <summary>
        /// Resolves the map's source schema; on failure uiSchema is null and error holds the
        /// message shown to the user.
        /// </summary>
        bool GetDBSchemaInfo(out UISchema uiSchema, out string error)
        {
            uiSchema = null;
            error = "";

            var uischema = AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType);
            if (uischema == null)
            {
                error = "No database table was specified for the transaction.\n" +
                        "Please select a database table.";
                return false;
            }

            uiSchema = uischema;

            return true;
        }


        /// <summary>
        /// Delegates to GetDBSchemaInfo; both clause buttons and CreateEditPathData rely on its
        /// result.
        /// </summary>
        bool GetSchemaInfo(out UISchema uiSchema, out string error)
        {
            if (!GetDBSchemaInfo(out uiSchema, out error))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens one ORDER BY pane at a time; a second click just focuses the open one.
        /// </summary>
        private void OrderByClauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_orderByPane != null)
            {
                m_orderByPane.Focus();
                return;
            }

            UISchema uiSchema;
            string error;

            if (!GetDBSchemaInfo(out uiSchema, out error))
            {
                AppContainer.ShowMessageBox(error, "Error");
                return;
            }
            // The flag passed to the pane is true only when the destination adapter is a DbAdapter
            // with UniDirectionalSorting set.
            var bidirectionalSorting = false;
            if (m_editPath.DestEndpoint.Adapter is DbAdapter dbAdapter && dbAdapter.UniDirectionalSorting)
                bidirectionalSorting = true;

            m_orderByPane = AppContainer.layout.OpenOrderByClausePane(orderByEntries, uiSchema, bidirectionalSorting);
            m_orderByPane.Focus();

            // The update event copies the entries back here, and the closing event clears
            // m_orderByPane so ApplyChanges is allowed again.
            if (m_orderByPane.Content is OrderByClauseContent orderByContent)
            {
                orderByContent.UpdateOrderByClause += UpdateOrderByClause;
                orderByContent.OrderByClausePaneClosing += OrderByClausePaneClosing;
            }
        }

        private void OrderByClausePaneClosing(object sender, EventArgs e) { m_orderByPane = null; }

        /// <summary>
        /// Replaces the stored entries and shows them as display text; the SQL form is produced
        /// later in CreateEditPathData.
        /// </summary>
        void UpdateOrderByClause(object sender, UpdateOrderByClauseEventArgs args)
        {
            orderByEntries = args.OrderByEntries;
            OrderByClause.Text = MessagePath.ConvertOrderByEntriesToOrderByDisplay(orderByEntries);
        }

        /// <summary>
        /// Builds an ORDER BY string with names wrapped by the destination DbAdapter, e.g. columns
        /// A ascending and B descending give "ORDER BY " + wrapped A + " ASC , " + wrapped B + "
        /// DESC". An empty list clears the operation's ORDER BY; a non-DB adapter leaves everything
        /// unchanged.
        /// </summary>
        void GenerateOrderBySchema(IList<OrderByClauseEntry> entries)
        {
            var dbAdapt = m_editPath.DestEndpoint.Adapter as DbAdapter;
            if (dbAdapt == null) return;

            if (entries.Count == 0)
            {
                if (m_editPath.Operation != null)
                    m_editPath.Operation.OrderBy = "";
                return;
            }

            var template = "ORDER BY ";
            for (int i = 0; i < entries.Count; ++i)
            {
                var entry = entries[i];

                if (entry.SortOrder == "Ascending")
                {
                    template += dbAdapt.WrapName(entry.Column) + " ASC";
                }
                else
                {
                    template += dbAdapt.WrapName(entry.Column) + " DESC";
                }

                if (i + 1 < entries.Count)
                {
                    template += " , ";
                }
            }

            m_newOrderByClause = template;
        }

        /// <summary>
        /// Both close helpers close the pane through PaneManager and drop the reference, so the
        /// next button click opens a new pane.
        /// </summary>
        void CloseOrderByPane()
        {
            if (m_orderByPane != null)
            {
                PaneManager.ClosePane(m_orderByPane);
                m_orderByPane = null;
            }
        }

        void CloseWherePane()
        {
            if (m_wherePane != null)
            {
                PaneManager.ClosePane(m_wherePane);
                m_wherePane = null;
            }
        }

        /// <summary>
        /// Opens one WHERE pane at a time over the selected source schema; it needs a chosen table
        /// or schema.
        /// </summary>
        private void WhereClauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_wherePane != null)
            {
                m_wherePane.Focus();
                return;
            }

            UISchema uiSchema;
            string error;

            if (!GetSchemaInfo(out uiSchema, out error))
            {
                AppContainer.ShowMessageBox(error, "Error");
                return;
            }

            m_wherePane = AppContainer.layout.OpenWhereClausePane(whereEntries, uiSchema);
            m_wherePane.Focus();

            // As with ORDER BY, the update event returns the entries and the closing event clears
            // m_wherePane.
            if (m_wherePane.Content is WhereClauseContent whereContent)
            {
                whereContent.UpdateWhereClause += UpdateWhereClause;
                whereContent.WhereClausePaneClosing += WhereClausePaneClosing;
            }
        }

        private void WhereClausePaneClosing(object sender, EventArgs e) { m_wherePane = null; }

        void UpdateWhereClause(object sender, UpdateWhereClauseEventArgs args)
        {
            whereEntries = args.WhereEntries;
            WhereClause.Text = MessagePath.ConvertWhereEntriesToWhereDisplay(whereEntries);
        }

        /// <summary>
        /// Runs the full CreateEditPathData validation and build, then shows the resulting SQL. Any
        /// exception is reported as incomplete data rather than propagated.
        /// </summary>
        private void viewSQLButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateEditPathData();
                string sqlCommand = null;

                // The base text comes from an ASCII template or a DB operation's SQL command; if
                // neither exists no dialog is shown.
                var schema = m_editPath.DestSchema as AsciiSchema;
                if (schema != null)
                {
                    sqlCommand = schema.Template;
                }
                else
                {
                    var dbSchema = m_editPath.DestSchema as DbOperationSchema;
                    if (dbSchema != null)
                    {
                        sqlCommand = dbSchema.SqlCommand;
                    }
                }

                if (sqlCommand != null)
                {
                    if (m_editPath.WhereSchema != null)
                    {
                        var whereSchema = m_editPath.WhereSchema as AsciiSchema;
                        if (whereSchema != null)
                        {
                            // Parts are joined with single spaces, e.g. base + " " + WHERE
                            // template + " " + ORDER BY text.
                            sqlCommand += " " + whereSchema.Template;
                        }
                    }

                    if (m_editPath.Operation != null && !string.IsNullOrEmpty(m_editPath.Operation.OrderBy))
                    {
                        sqlCommand += " " + m_editPath.Operation.OrderBy;
                    }

                    AppContainer.configWindow.OpenTextDialog("View SQL", "The following SQL will be sent to the database:", sqlCommand, null, null, null, true, 450, 0, true);
                }
            }
            catch (Exception ex)
            {
                AppContainer.ShowMessageBox("Transaction data is not complete.\n" + ex.Message, "Error");
            }
        }

        void Tags_Click(object sender, RoutedEventArgs e) { AppContainer.layout.OpenPositionedTagList(tagsButton, Host); }

        /// <summary>
        /// Each of these callbacks clears its manager field when the manager closes, so the next
        /// button click opens a new one.
        /// </summary>
        void NotifyEndpointManagerClosed(string adapter) { m_endpointManager = null; }

        void NotifyDBAppSelectManagerClosed() { m_dbAppSelectManager = null; }

        void NotifyDBTableManagerClosed() { m_dbTableManager = null; }

        void NotifyTriggerManagerClosed() { m_triggerManager = null; }

        void NotifySchemaManagerClosed() { m_schemaManager = null; }

        /// <summary>
        /// If the trigger manager is open it is focused and given the current helper, since the
        /// helper object is replaced when editing starts or is cancelled.
        /// </summary>
        private void Trigger_Click(object sender, RoutedEventArgs e)
        {
            if (m_triggerManager != null)
            {
                m_triggerManager.Host.Focus();
                m_triggerManager.SetTriggerHelper(m_triggerEditHelper);
                return;
            }

            m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(triggerButton,
                this, TransactionManager.TFilter.Auto, m_triggerEditHelper);
            m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
        }
        private void DB_Click(object sender, RoutedEventArgs e)
        {
            if (m_dbAppSelectManager != null)
            {
                m_dbAppSelectManager.Host.Focus();
                return;
            }

            // The DB picker starts from the current destination endpoint path and calls back into
            // SetEndpoint with the DB filter.
            m_dbAppSelectManager = AppContainer.layout.OpenPositionedDBAppSelectManager(dbButton,
                this, TransactionManager.TFilter.DB, m_editPath.DestEndpointPath, false);
            m_dbAppSelectManager.RegisterNotifyClosed(NotifyDBAppSelectManagerClosed);
        }

        private void ReturnEndpoint_Click(object sender, RoutedEventArgs e)
        {
            if (m_endpointManager != null)
            {
                m_endpointManager.Host.Focus();
                return;
            }

            // The return endpoint picker starts from the current return endpoint path and uses the
            // Auto filter.
            m_endpointManager = AppContainer.layout.OpenPositionedEndpointManager(returnEndpointButton,
                this, TransactionManager.TFilter.Auto, m_editPath.ReturnEndpointPath, null);
            m_endpointManager.RegisterNotifyClosed(NotifyEndpointManagerClosed);
        }

        private void Table_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedEndpoint))
            {
                AppContainer.ShowMessageBox("No endpoint selected.", "Information");
                return;
            }

            if (m_dbTableManager != null)
            {
                m_dbTableManager.Host.Focus();
                return;
            }

            // The endpoint text must have exactly two backslash-separated parts; the first names
            // the adapter, resolved under the project root, e.g. "AdapterA\EP1" resolves
            // "\Proj\AdapterA".
            string[] endpointProtAdapt = SelectedEndpoint.Split('\\');
            if (endpointProtAdapt.Length == 2)
            {
                var adapter = AppContainer.Config.ResolveAdapter("\\" + AppContainer.Project.Name + "\\" + endpointProtAdapt[0]) as DbAdapter;
                if (adapter != null)
                {
                    m_dbTableManager = AppContainer.layout.OpenPositionedDBTableManager(dbTableButton, this, adapter);
                    m_dbTableManager.RegisterNotifyClosed(NotifyDBTableManagerClosed);
                }
                else
                {
                    AppContainer.ShowMessageBox("Invalid Endpoint.", "Error");
                }
            }
            else
            {
                AppContainer.ShowMessageBox("Invalid Endpoint.", "Error");
            }
        }

        private void ShowTable_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedSchemaPath))
            {
                AppContainer.ShowMessageBox("No database table selected.", "Information");
                return;
            }

            // Open Table taking up a pane
            m_tablePane = AppContainer.layout.OpenPositionedDBTablePane(SelectedSchemaPath, Host);
        }

        /// <summary>
        /// After confirmation, clears the input schema and undo history and closes the table
        /// manager and table pane.
        /// </summary>
        private void RemoveTable_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the database table associated with this transaction? All items in the transaction that are related to this database table schema will be removed and disconnected.", "Confirm Remove Database Table", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)
                == MessageBoxResult.Yes)
            {
                DeleteSchema();
                
                m_mapVM.ClearUndoRedo();
                if (m_dbTableManager != null)
                {
                    m_dbTableManager.Host.Close();
                    m_dbTableManager = null;
                }
                if (m_tablePane != null)
                {
                    m_tablePane.Close();
                    m_tablePane = null;
                }
            }
        }

        /// <summary>
        /// Uses the same two-part endpoint check as Table_Click, but opens the JSON schema manager
        /// only for NoSQL destinations; other DB adapters open nothing.
        /// </summary>
        private void Schema_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedEndpoint))
            {
                AppContainer.ShowMessageBox("No endpoint selected.", "Information");
                return;
            }

            if (m_schemaManager != null)
            {
                m_schemaManager.Host.Focus();
                return;
            }

            string[] endpointProtAdapt = SelectedEndpoint.Split('\\');
            if (endpointProtAdapt.Length == 2)
            {
                if (AppContainer.Config.ResolveAdapter("\\" + AppContainer.Project.Name + "\\" + endpointProtAdapt[0]) is DbAdapter)
                {
                    if (IsNoSQLDB)
                    {
                        m_schemaManager = AppContainer.layout.OpenPositionedSchemaManager(schemaButton, this,
                            TransactionManager.SFilter.JSON, TransactionManager.SType.OUTGOING);
                        m_schemaManager.RegisterNotifyClosed(NotifySchemaManagerClosed);
                    }
                }
                else
                {
                    AppContainer.ShowMessageBox("Invalid Endpoint.", "Error");
                    return;
                }
            }
            else
            {
                AppContainer.ShowMessageBox("Invalid Endpoint.", "Error");
            }
        }

        /// <summary>
        /// The reference is kept so RemoveSchema_Click can close this pane.
        /// </summary>
        private void ShowSchema_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedSchemaPath))
            {
                AppContainer.ShowMessageBox("No schema selected.", "Information");
                return;
            }

            // Open Schema taking up a pane
            m_schemaPane = AppContainer.layout.OpenPositionedSchemaPane(SelectedSchemaPath, Host);
        }

        /// <summary>
        /// Does the same as DeleteSchema and then also closes the schema pane.
        /// </summary>
        private void RemoveSchema_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the schema associated with this transaction? All items in the transaction that are related to this schema will be removed and disconnected.", "Confirm Remove Schema", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)
                == MessageBoxResult.Yes)
            {
                var clearSchemaAction = new ClearSchemaAction(m_mapVM, m_mapVM.InputItemsCol);
                m_mapVM.Execute(clearSchemaAction);
                SelectedSchemaPath = "";
                m_mapVM.ClearUndoRedo();
                if (m_schemaManager != null)
                {
                    m_schemaManager.Host.Close();
                    m_schemaManager = null;
                }
                if (m_schemaPane != null)
                {
                    m_schemaPane.Close();
                    m_schemaPane = null;
                }
            }
        }

        /// <summary>
        /// Builds a menu of Constant, Functoid, the input macros of the source schema and the
        /// output macros of the automation schema, with separators only before non-empty macro
        /// groups.
        /// </summary>
        private void LogicBtn_Click(object sender, RoutedEventArgs e)
        {
            // Show context menu with Logic that is available for this map type and adds an option to open the functoid toolbox.
            // Create and open a content menu to load Logic and an option for Functo(s)
            ContextMenu cm = new ContextMenu();

            // Add a constant first
            MenuItem mi = new MenuItem();
            mi.Header = "Constant";
            mi.Tag = "Constant";
            mi.Click += LogicSelectComplete;
            cm.Items.Add(mi);
            cm.Items.Add(new Separator());

            // Now functoids
            mi = new MenuItem();
            mi.Header = "Functoid";
            mi.Tag = "Functoid";
            mi.Click += LogicSelectComplete;

            cm.Items.Add(mi);

            // Get Macros allowed for this schema
            var inSchema = AppContainer.Config.ResolveUISchema(m_map.SrcSchemaPath, m_map.SrcSchemaType);
            if (inSchema != null)
            {
                var inMacros = inSchema.GetInputMacros();

                if (inMacros.Count > 0)
                    cm.Items.Add(new Separator()); // Separator

                foreach (var entry in inMacros)
                {
                    mi = new MenuItem();
                    mi.Header = entry.Name;
                    mi.Tag = entry;
                    mi.Click += LogicSelectComplete;

                    cm.Items.Add(mi);
                }
            }

            var outSchema = AppContainer.Config.AutomationSchema;
            if (outSchema != null)
            {
                var outMacros = outSchema.GetOutputMacros();

                if (outMacros.Count > 0)
                    cm.Items.Add(new Separator()); // Separator

                foreach (var entry in outMacros)
                {
                    mi = new MenuItem();
                    mi.Header = entry.Name;
                    mi.Tag = entry;
                    mi.Click += LogicSelectComplete;

                    cm.Items.Add(mi);
                }
            }

            cm.PlacementTarget = LogicBtn;
            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            cm.IsOpen = true;
        }

        /// <summary>
        /// The item's Tag selects the action: "Functoid" opens the toolbox, "Constant" switches the
        /// mapper to add a constant, and a MacroEntry switches it to add that macro. The handler is
        /// detached from the clicked item first.
        /// </summary>
        void LogicSelectComplete(object sender, RoutedEventArgs e)
        {
            var thisMenuItem = sender as MenuItem;
            thisMenuItem.Click -= LogicSelectComplete;
            var menuTag = thisMenuItem.Tag as String;
            if (menuTag == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
                return;
            }
            else if (menuTag == "Constant")
            {
                m_mapView.Mapper.AddMacro = "";
                m_mapView.Mapper.AddConstant = true;
                return;
            }
            else
            {
                MacroEntry macEntry = thisMenuItem.Tag as MacroEntry;
                if (macEntry != null)
                {
                    m_mapView.Mapper.AddMacro = macEntry.Name;
                    m_mapView.Mapper.AddConstant = false;
                }
                return;
            }
        }

        /// <summary>
        /// Requests debug output only when it is not already shown, so re-checking does not request
        /// it twice.
        /// </summary>
        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = MapViewModel;
            if (!viewModel.ShowingDebug)
                viewModel.RequestDebug();
        }

        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            MapViewModel.ClearDebug();
        }

        // INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Escape first goes to the map view to cancel a pending logic click; only if that does
        /// nothing is it handled as normal.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (m_mapView.CancelLogicClick())
                    e.Handled = true;
                else
                    base.OnKeyDown(e);
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Clears the input side of the map, the selected schema and the undo history, so the
        /// cleared items cannot be restored by undo, and closes the schema manager.
        /// </summary>
        private void DeleteSchema()
        {
            var clearSchemaAction = new ClearSchemaAction(m_mapVM, m_mapVM.InputItemsCol);
            m_mapVM.Execute(clearSchemaAction);
            SelectedSchemaPath = "";
            m_mapVM.ClearUndoRedo();
            if (m_schemaManager != null)
            {
                m_schemaManager.Host.Close();
                m_schemaManager = null;
            }
        }

        /// <summary>
        /// Opens the trigger and endpoint status panes and selects in them the items this path
        /// uses.
        /// </summary>
        private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
        {
            // Retrive pane for the triggers.
            ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();

            // Retrive pane for the endpoints.
            ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();

            SelectTriggers(triggerPane);
            SelectEndpoints(endpointPane);
        }

        /// <summary>
        /// Collects every project trigger whose ShortPath is a key of the current trigger
        /// dictionary and hands them to the status pane.
        /// </summary>
        private void SelectTriggers(ViewPane triggerPane)
        {
            var editTriggers = new List<object>();
            TriggersStatusContent triggerContent = triggerPane.Content as TriggersStatusContent;

            // Retreive all triggers.
            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                foreach (var trigger in adapter.Triggers)
                {
                    if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                    {
                        editTriggers.Add(trigger);
                    }
                }
            }

            // Select correct trigger.
            triggerContent.SelectTriggers(editTriggers);
        }

        /// <summary>
        /// Reads the displayed endpoint text, e.g. "AdapterA\EP1" names adapter "AdapterA". If that
        /// adapter has exactly one endpoint it is selected directly; otherwise the endpoint whose
        /// ShortPath equals the whole text is selected.
        /// </summary>
        private void SelectEndpoints(ViewPane endpointPane)
        {
            var editEndpoints = new List<object>();
            string targetEndpoint = endpointSelectState.Text;
            var rootAdapters = targetEndpoint.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (rootAdapters.Length > 1)
            {
                AppContainer.Project.Adapters.TryGetValue(rootAdapters[0], out var rootAdapter);
                // If there is only one endpoint, select the Adapter.
                if (rootAdapter?.Endpoints.Count == 1)
                {
                    editEndpoints.Add(rootAdapter.Endpoints[0]);
                }
                // Otherwise, select the relevant endpoint.
                else if (rootAdapter != null)
                {
                    foreach (Endpoint endpoint in rootAdapter.Endpoints)
                    {
                        if (endpoint.ShortPath == targetEndpoint)
                        {
                            editEndpoints.Add(endpoint);
                            break;
                        }
                    }
                }
            }

            // Select correct adapter.
            EndpointsStatusContent endpointContent = endpointPane.Content as EndpointsStatusContent;
            // A pane of another content type gets no selection.
            endpointContent?.SelectEndpoints(editEndpoints);
        }
    }
}
