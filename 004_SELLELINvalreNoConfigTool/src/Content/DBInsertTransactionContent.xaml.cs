/*
 * Edits one database-insert message path, which maps the automation (or XML) input schema onto a
 * database table schema, or onto a JSON schema for a NoSQL endpoint, and sends the result to a
 * chosen database endpoint. After construction, InitializeNewContent or InitializeContent loads a
 * Map into a UniDirMapVM shown in a MapView. Setting ReadOnly to false clones or creates the
 * message path and begins a map edit. Picker panes call back into SetEndpoint, SetSchema and
 * SetTrigger. ApplyChanges validates and returns a composite edit command, and
 * ApplyChangesComplete or CancelChanges then ends the edit and reloads the path from the
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for DBInsertTransactionContent.xaml
    /// </summary>
    public partial class DBInsertTransactionContent : ConfigToolContent, IEditableContent, ITransaction, INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Sentinel shown when no trigger or endpoint is chosen; the selection setters colour the
        /// status text red for it, just as for null or empty.
        /// </summary>
        public const string Unselected = "Unselected";
        /// <summary>
        /// Shown by SetTrigger when more than one trigger is linked to the path.
        /// </summary>
        public const string Multiple   = "Multiple";

        #endregion

        #region Members
        /// <summary>
        /// Name and configuration path of the message path as last saved; both are null for a
        /// transaction never saved. ApplyChanges uses m_pathName to choose between an edit and a
        /// create command, and ValidateEntries uses it to let a path keep its own name.
        /// </summary>
        private string m_pathName;
        private string m_pathPath;

        /// <summary>
        /// Working copy of the message path; once ReadOnly is set to false it is a clone, or a new
        /// path, so edits stay off the stored object until the command is applied.
        /// </summary>
        private MessagePath m_editPath;
        private Map m_map;
        private UniDirMapVM m_mapVM;
        private MapView m_mapView;

        /// <summary>
        /// Filled by AcquireLocks with a single message-path lock; ApplyChanges moves its first
        /// entry into the edit command, and ApplyChangesComplete and CancelChanges hand the list
        /// back.
        /// </summary>
        private List<Lock> m_locks;
        private TriggerEditHelper m_triggerEditHelper;

        /// <summary>
        /// Display strings for the status texts; the endpoint string has the form
        /// "Adapter\Endpoint" when one is chosen.
        /// </summary>
        private string selectedTrigger;
        private string selectedEndpoint;

        /// <summary>
        /// Pane hosting this editor; its Closed event drives the cleanup in pane_Closed.
        /// </summary>
        private ViewPane m_host;

        /// <summary>
        /// Open picker panes; each field is null when its pane is closed, either because it was
        /// closed here or because its Notify...Closed callback ran, so the next click opens a fresh
        /// pane.
        /// </summary>
        private DBAppSelectManager m_dbAppSelectManager;
        private DBTableManager m_dbTableManager;
        private TriggerManager m_triggerManager;
        private SchemaManager m_schemaManager;

        /// <summary>
        /// Panes opened by ShowTable_Click and ShowSchema_Click, kept so they can be closed when
        /// the table or schema is removed or the adapter changes.
        /// </summary>
        private ViewPane m_tablePane;
        private ViewPane m_schemaPane;

        private MessagePathType m_mpType = MessagePathType.SQLInsert;
        private string selectedSchemaPath = "";
        /// <summary>
        /// Starts true, so the view is read-only until the ReadOnly setter switches editing on.
        /// </summary>
        private bool m_readonly = true;

        #endregion
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Properties

        /// <summary>
        /// Bound from the XAML through DataContext = this; "Path" is raised whenever m_editPath is
        /// replaced.
        /// </summary>
        public MessagePath Path
        {
            get { return this.m_editPath; }
        }

        public UniDirMapVM MapViewModel
        {
            get { return this.m_mapVM; }
        }

        public MapView MapView
        {
            get { return this.m_mapView; }
        }


        /// <summary>
        /// Red means no trigger (null, empty or Unselected) and green means any other value. The
        /// status control is still null when the constructor sets this before InitializeComponent,
        /// so UserControl_Loaded repeats the colouring.
        /// </summary>
        public string SelectedTrigger
        {
            get { return this.selectedTrigger; }
            set
            {
                this.selectedTrigger = value;
                if (this.triggerSelectState != null)
                {
                    this.triggerSelectState.Foreground = string.IsNullOrEmpty(this.selectedTrigger) || this.selectedTrigger.Equals(valreNo.ConfigTool.Content.DBInsertTransactionContent.Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedTrigger");
            }
        }

        /// <summary>
        /// Also raises IsEndpointSelected and IsNoSQLDB, because both read state that changes
        /// together with the endpoint.
        /// </summary>
        public string SelectedEndpoint
        {
            get { return this.selectedEndpoint; }
            set
            {
                this.selectedEndpoint = value;
                if (this.endpointSelectState != null)
                {
                    this.endpointSelectState.Foreground = string.IsNullOrEmpty(this.selectedEndpoint) || this.selectedEndpoint.Equals(valreNo.ConfigTool.Content.DBInsertTransactionContent.Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedEndpoint");
                OnPropertyChanged("IsEndpointSelected");
                OnPropertyChanged("IsNoSQLDB");
            }
        }

        /// <summary>
        /// True only while editing and when the display path has a backslash: "SqlAdapter\Ep1"
        /// splits into 2 parts and gives true, while "Unselected" splits into 1 part and gives
        /// false.
        /// </summary>
        public bool IsEndpointSelected
        {
            get { return !m_readonly && this.selectedEndpoint.Split('\\').Length > 1; }
        }

        /// <summary>
        /// Setting this raises only IsSchemaSelected; SetSchema and DeleteSchema keep it in step
        /// with the map's destination schema.
        /// </summary>
        public string SelectedSchemaPath
        {
            get { return this.selectedSchemaPath; }
            set
            {
                this.selectedSchemaPath = value;
                OnPropertyChanged("IsSchemaSelected");
            }
        }

        public bool IsSchemaSelected
        {
            get { return !string.IsNullOrEmpty(this.selectedSchemaPath); }
        }

        /// <summary>
        /// Reads the resolved endpoint on m_editPath rather than SelectedEndpoint, so SetEndpoint
        /// assigns DestEndpoint before it assigns SelectedEndpoint and the raised change reports
        /// the new value.
        /// </summary>
        public bool IsNoSQLDB
        {
            get { return this.m_editPath.DestEndpoint != null && this.m_editPath.DestEndpoint.IsNoSQLDB; }
        }

        #endregion
        #region Constructors & Initialization

        /// <summary>
        /// The selections are set before InitializeComponent, so the status controls do not exist
        /// yet and only the fields are assigned; colouring happens on Loaded.
        /// </summary>
        public DBInsertTransactionContent()
        {
            SelectedEndpoint = Unselected;
            SelectedTrigger = Unselected;
            InitializeComponent();
        }

        /// <summary>
        /// Prepares a new transaction. A blank project Map is loaded by CommonInit, and then the
        /// automation schema is put on the input side. Its path and type are copied onto m_map so
        /// the saved map records its source schema. m_editPath and the trigger helper stay unset
        /// until the ReadOnly setter creates them.
        /// </summary>
        public void InitializeNewContent()
        {
            this.m_pathName = null;
            this.m_pathPath = null;
            this.m_editPath = null;

            this.m_map = new Map(AppContainer.Project);

            CommonInit();

            // The action is run with Do directly on the input item collection rather than through
            // m_mapVM.Execute.
            SetSchemaAction action = new SetSchemaAction(this.m_mapVM, AppContainer.Config.AutomationSchema, this.m_mapVM.InputItemsCol);
            action.Do();

            this.m_map.SrcSchemaPath = this.m_mapVM.InputSchema.Path;
            this.m_map.SrcSchemaType = this.m_mapVM.InputSchema.SchemaType;
        }

        /// <summary>
        /// Opens an existing path by its configuration path. When it resolves, its map and current
        /// endpoint and schema selections are loaded. Otherwise a blank map is used and the name
        /// stays null, which makes ApplyChanges create rather than edit. m_map must be assigned
        /// before CommonInit, which loads it into the new view model.
        /// </summary>
        public void InitializeContent(string path)
        {
            this.m_pathPath = path;
            this.m_editPath = AppContainer.Config.ResolveMessagePath(path);

            if (this.m_editPath != null)
            {
                this.m_pathName = this.m_editPath.Name;
                this.m_map = AppContainer.Config.ResolveMap(this.m_editPath.MapPath);
                this.SelectedEndpoint = this.m_editPath.DisplayDestEndpointPath;
                this.SelectedSchemaPath = this.m_editPath.Map.DestSchemaPath;
            }
            else
            {
                this.m_pathName = null;
                this.m_map = new Map(AppContainer.Project);
            }

            this.m_triggerEditHelper = new TriggerEditHelper(this.m_editPath, false);
            SetTrigger(this.m_triggerEditHelper.CurrentTriggerDict);
            CommonInit();
        }
        
        /// <summary>
        /// Builds a fresh MapView and UniDirMapVM on every call, so anything held by a previous
        /// view model is dropped. The view model's Scope is the saved path (null for a new
        /// transaction), and the view becomes the content of the map area.
        /// </summary>
        private void CommonInit()
        {
            m_mapView = new MapView();
            m_mapVM = new UniDirMapVM(AppContainer.Config) {SchemaUndefinedDrop = false};

            m_mapView.SetDataContext(m_mapVM);
            m_mapVM.Dispatcher = this.Dispatcher;
            m_mapVM.Appliance = AppContainer.CurAppliance;
            m_mapVM.Scope = m_pathPath;

            // Map notifications and yes/no queries are answered through the message-box service.
            m_mapVM.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            m_mapVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();

            // Load needs m_map to have been set by the caller.
            m_mapVM.Load(m_map);

            map.Content = m_mapView;
            
            DataContext = this;
        }


        /// <summary>
        /// Applies the red/green colouring that the setters could not apply while the status
        /// controls were still null.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.triggerSelectState != null)
            {
                this.triggerSelectState.Foreground = string.IsNullOrEmpty(this.selectedTrigger) || this.selectedTrigger.Equals(valreNo.ConfigTool.Content.DBInsertTransactionContent.Unselected) ? Brushes.Red : Brushes.Green;
            }
            if (this.endpointSelectState != null)
            {
                this.endpointSelectState.Foreground = string.IsNullOrEmpty(this.selectedEndpoint) || this.selectedEndpoint.Equals(valreNo.ConfigTool.Content.DBInsertTransactionContent.Unselected) ? Brushes.Red : Brushes.Green;
            }
        }
        
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Called with an endpoint relative to the project, such as "SqlAdapter\Ep1", or with
        /// Unselected. For Unselected the destination is cleared and SelectedEndpoint is left
        /// unchanged. Otherwise the full path becomes "\Proj\SqlAdapter\Ep1" and is resolved. If a
        /// destination schema from another database is set, the user must agree to drop it, or
        /// everything is rolled back. Open table panes are then closed.
        /// </summary>
        public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType)
        {
            string[] splitEndpoint;
            if (m_editPath != null && !string.IsNullOrWhiteSpace(m_editPath.DestEndpointPath))
            {
                splitEndpoint = m_editPath.DestEndpointPath.Split('/', '\\');
            }
            else
            {
                splitEndpoint = Array.Empty<string>();
            }

            // Adapter segment of the previous destination: "\Proj\SqlAdapter\Ep1" splits on either
            // slash into "", "Proj", "SqlAdapter", "Ep1", and the second to last gives
            // "SqlAdapter"; with no previous path it is "".
            string oldAdapterName = (splitEndpoint.Length > 1) ? splitEndpoint[splitEndpoint.Length - 2] : "";

            if (selectedEndpointOpts.Equals(Unselected))
            {
                this.m_editPath.DestEndpointPath = "";
                this.m_editPath.DestEndpoint = null;
            }
            else
            {
                string oldDestination = this.m_editPath.DestEndpointPath;
                Endpoint oldDestEndpoint = this.m_editPath.DestEndpoint;
                this.m_editPath.DestEndpointPath = "\\" + AppContainer.Project.Name + "\\" + selectedEndpointOpts;
                this.m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(this.m_editPath.DestEndpointPath);
                if (this.m_map.DestSchemaPath != null)
                {
                    // Strips the last segment and the project prefix from the schema path:
                    // "\Proj\SqlAdapter\Orders" loses "\Orders" and then "\Proj\", leaving
                    // "SqlAdapter". That remainder is tested against the new selection.
                    int lastIndex = this.m_map.DestSchemaPath.LastIndexOf("\\");
                    int lastLen = this.m_map.DestSchemaPath.Length;
                    StringBuilder shortPath = new StringBuilder(this.m_map.DestSchemaPath);
                    shortPath.Remove(lastIndex, lastLen - lastIndex);
                    shortPath.Replace("\\" + AppContainer.Project.Name + "\\", "");
                    if (!selectedEndpointOpts.Contains(shortPath.ToString()))
                    {
                        if (MessageBox.Show("The selected database is changing, this will invalidate the schema you have selected.  We will automatically delete the schema items. Is this OK?",
                            "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                        {
                            DeleteSchema();
                        }
                        else
                        {
                            // On Cancel the previous path and resolved endpoint are restored, the
                            // picker is closed, and the method returns before SelectedEndpoint or
                            // any pane is touched.
                            this.m_editPath.DestEndpointPath = oldDestination;
                            this.m_editPath.DestEndpoint = oldDestEndpoint;
                            this.m_dbAppSelectManager.Host.Close(true);
                            return;
                        }
                    }
                }
                SelectedEndpoint = selectedEndpointOpts;
            }

            // The table pane is closed only when there was a previous adapter and the new
            // destination path no longer contains its name.
            if (this.m_tablePane != null && oldAdapterName != "" && !this.m_editPath.DestEndpointPath.Contains(oldAdapterName))
            {
                this.m_tablePane.Close();
                this.m_tablePane = null;
            }

            // The table picker is closed after any endpoint change; Table_Click will open a new
            // one from the new SelectedEndpoint.
            if (this.m_dbTableManager != null)
            {
                this.m_dbTableManager.Host.Close();
                this.m_dbTableManager = null;
            }
        }

        /// <summary>
        /// Clears the output side of the map through the view model, then empties its undo/redo
        /// history. It also clears the selected schema path and closes the table picker. The table
        /// pane is left for the caller; RemoveTable_Click closes it.
        /// </summary>
        private void DeleteSchema()
        {
            ClearSchemaAction action = new ClearSchemaAction(this.m_mapVM, this.m_mapVM.OutputItemsCol);
            this.m_mapVM.Execute(action);
            this.m_mapVM.ClearUndoRedo();
            SelectedSchemaPath = "";
            if (this.m_dbTableManager != null)
            {
                this.m_dbTableManager.Host.Close();
                this.m_dbTableManager = null;
            }
        }


        /// <summary>
        /// Turns the helper's current trigger dictionary into the display text: zero entries give
        /// Unselected, one entry gives its key, and two or more give Multiple.
        /// </summary>
        public void SetTrigger(Dictionary<string, string> triggerDict)
        {
            if (triggerDict.Count == 0)
            {
                SelectedTrigger = Unselected;
            }
            else if (triggerDict.Count == 1)
            {
                // A dictionary has no index, so the single entry is read by advancing an
                // enumerator once.
                Dictionary<string, string>.Enumerator en = triggerDict.GetEnumerator();
                en.MoveNext();
                KeyValuePair<string, string> kvp = en.Current;

                SelectedTrigger = kvp.Key;
            }
            else
            {
                SelectedTrigger = Multiple;
            }
        }


        /// <summary>
        /// Called by the schema or table picker. A NoSQL endpoint resolves the path as a plain UI
        /// schema; otherwise it is resolved among tables and views. An unknown path leaves
        /// everything unchanged. On success the output side is replaced, and the view model's
        /// output schema path and type are stored on m_map, where ValidateSchemas and
        /// LogicBtn_Click read them.
        /// </summary>
        public void SetSchema(string schemaPath, TransactionManager.SType type)
        {
            UISchema schema = IsNoSQLDB ? AppContainer.Config.ResolveUISchema(schemaPath) : AppContainer.Config.ResolveUITablesAndViews(schemaPath);
            if (schema != null)
            {
                SetSchemaAction action = new SetSchemaAction(this.m_mapVM, schema, this.m_mapVM.OutputItemsCol);
                action.Do();
                SelectedSchemaPath = schemaPath;
                this.m_map.DestSchemaPath = this.m_mapVM.OutputSchema.Path;
                this.m_map.DestSchemaType = this.m_mapVM.OutputSchema.SchemaType;
            }
        }


        /// <summary>
        /// Each assignment subscribes pane_Closed to the new pane; the handler unsubscribes itself
        /// when the pane closes.
        /// </summary>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                m_host.Closed += pane_Closed;
            }
        }

        /// <summary>
        /// Runs once when the hosting pane closes. It ends trigger-link editing, closes each picker
        /// that is still open and nulls its field, and then closes the layout-wide toolbox, tag
        /// lists, table panes and schema panes.
        /// </summary>
        private void pane_Closed(object sender, RoutedEventArgs e)
        {
            m_host.Closed -= pane_Closed;

            this.m_triggerEditHelper.CloseTriggerLinkEdit();

            if (this.m_dbAppSelectManager != null)
            {
                this.m_dbAppSelectManager.Host.Close();
                this.m_dbAppSelectManager = null;
            }
            if (this.m_dbTableManager != null)
            {
                this.m_dbTableManager.Host.Close();
                this.m_dbTableManager = null;
            }
            if (this.m_schemaManager != null)
            {
                this.m_schemaManager.Host.Close();
                this.m_schemaManager = null;
            }
            if (this.m_triggerManager != null)
            {
                this.m_triggerManager.Host.Close();
                this.m_triggerManager = null;
            }

            AppContainer.layout.CloseFunctoidToolbox();
            AppContainer.layout.CloseTagLists();
            AppContainer.layout.CloseDBTables();
            AppContainer.layout.CloseSchemaPanes();
        }

        /// <summary>
        /// Enables or disables every editing control. Turning editing on clones an existing path,
        /// or creates a new one with a unique "DBInsert"-based name, which the map also takes. A
        /// new trigger helper is built with the matching new-transaction flag, and the map edit
        /// begins. Turning editing back on does not end or cancel that edit; ApplyChangesComplete
        /// and CancelChanges do.
        /// </summary>
        public bool ReadOnly
        {
            get { return this.m_readonly; }
            set
            {
                this.m_readonly = value;
                PathName.IsEnabled = !this.m_readonly;
                dbButton.IsEnabled = !this.m_readonly;
                tagsButton.IsEnabled = !this.m_readonly;
                triggerButton.IsEnabled = !this.m_readonly;
                dbShowTableButton.IsEnabled = !this.m_readonly;
                removeTableButton.IsEnabled = !this.m_readonly;
                showSchemaButton.IsEnabled = !this.m_readonly;
                removeSchemaButton.IsEnabled = !this.m_readonly;

                if (!this.m_readonly)
                {
                    bool newTransaction;
                    if (this.m_editPath != null)
                    {
                        // The clone lets edits be dropped by CancelChanges, which reloads the
                        // stored path from the configuration.
                        this.m_editPath = this.m_editPath.Clone() as MessagePath;
                        this.SelectedEndpoint = this.m_editPath.DisplayDestEndpointPath;

                        newTransaction = false;
                    }
                    else
                    {
                        this.m_editPath = new MessagePath(AppContainer.Project);
                        this.m_editPath.Type = this.m_mpType;
                        // The project's name-in-use check is passed as the predicate, so the
                        // generated name does not clash with existing message paths.
                        this.m_editPath.Name = StringUtility.GetUniqueName("DBInsert", AppContainer.Project.CheckForMessagePathNameUsed);
                        this.m_map.Name = this.m_editPath.Name;
                        this.SelectedEndpoint = Unselected;

                        newTransaction = true;
                    }

                    // m_editPath was just replaced, so bindings on Path must re-read it.
                    OnPropertyChanged("Path");

                    m_triggerEditHelper = new TriggerEditHelper(m_editPath, newTransaction);
                    SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
                    this.m_mapVM.EditBehavior.BeginEdit();
                    DataContext = this;
                }
            }
        }

        #endregion
        #region ITransaction

        /// <summary>
        /// Replaces any earlier list with one lock of type MessagePath on the saved path; for a
        /// transaction never saved, m_pathPath is still null here.
        /// </summary>
        public List<SELLELIN.valreNo.EditModel.EditCommands.Lock> AcquireLocks()
        {
            this.m_locks = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
            this.m_locks.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(SELLELIN.valreNo.EditModel.EditCommands.LockType.MessagePath, this.m_pathPath));

            return this.m_locks;
        }

        /// <summary>
        /// Resolves both schemas named by the edited map. A NoSQL endpoint only requires a JSON
        /// destination. Otherwise the source must be Automation or XML, and the destination must be
        /// a Database-type UITableSchema whose TableType is not "VIEW". DestEndpoint is non-null
        /// here because ValidateEntries runs first and throws when the endpoint does not resolve.
        /// </summary>
        private void ValidateSchemas()
        {
            UISchema srcSchema = AppContainer.Config.ResolveUISchema(this.m_editPath.Map.SrcSchemaPath, this.m_editPath.Map.SrcSchemaType);
            if ((srcSchema == null))
            {
                throw new ValidationException("The source schema for the map does not exist.");
            }

            UISchema dstSchema = AppContainer.Config.ResolveUISchema(this.m_editPath.Map.DestSchemaPath, this.m_editPath.Map.DestSchemaType);
            if ((dstSchema == null))
            {
                throw new ValidationException("The destination schema for the map does not exist.");
            }

            if (this.m_editPath.DestEndpoint.IsNoSQLDB)
            {
                if (dstSchema.SchemaType != SchemaType.JSON)
                {
                    throw new ValidationException("The destination schema for the map must be a JSON schema");
                }
            }
            else
            {
                //verify source schema        
                if ((srcSchema.SchemaType != SchemaType.Automation) && (srcSchema.SchemaType != SchemaType.XML))
                {
                    throw new ValidationException("The source schema for the map must be an automation or XML schema for SQL Insert or SQL Update message paths.");
                }

                //verify destination schema
                if (dstSchema.SchemaType != SchemaType.Database)
                {
                    throw new ValidationException("The destination schema for the map must be a database schema for SQL Insert or SQL Update message paths.");
                }
                else if (!(dstSchema is UITableSchema))
                {
                    throw new ValidationException("The destination schema for the map must be a database table schema.\nPlease select a map with a destination database table schema.");
                }
                else if (((UITableSchema)dstSchema).TableType == "VIEW")
                {
                    throw new ValidationException("The destination schema for the map is a database VIEW.\nDatabase VIEWs cannont be used for an SQL INSERT or UPDATE operation.\nPlease select a map where the destination database schema is a TABLE.");
                }
            }
        }

        /// <summary>
        /// The required-column check is done by the message path itself against the configuration
        /// and project name.
        /// </summary>
        private void ValidateDBEntries()
        {
            m_editPath.ValidateDbRequiredColumns(AppContainer.Config, AppContainer.Project.Name);
        }

        /// <summary>
        /// Requires a name, and rejects one already used by another path. A path saved under its
        /// current name passes, because the lookup runs only when the name differs from m_pathName.
        /// Also requires a destination path that resolves and a map path, and marks the path
        /// one-directional.
        /// </summary>
        private void ValidateEntries()
        {
            if (string.IsNullOrEmpty(this.m_editPath.Name))
            {
                throw new MissingNameException("No message path name specified.");
            }
            if (this.m_editPath.Name != this.m_pathName && AppContainer.Config.ResolveMessagePath(this.m_editPath.Path) != null)
            {
                throw new ItemExistsException("A message path with the specified name already exists.");
            }
            if (string.IsNullOrEmpty(this.m_editPath.DestEndpointPath))
            {
                throw new ItemExistsException("No endpoint has been specified for this message path.");
            }
            if (AppContainer.Config.ResolveEndpoint(this.m_editPath.DestEndpointPath) == null)
            {
                throw new ItemExistsException("The specified destination endpoint does not exist.");
            }
            if (string.IsNullOrEmpty(this.m_editPath.MapPath))
            {
                throw new ItemExistsException("No map has been specified for this message path.");
            }
            this.m_editPath.IsBidirectional = false;
        }

        /// <summary>
        /// Clears the trigger-changed flag and builds and validates the edited data; any validation
        /// failure propagates as an exception. A saved path gets an edit command against the stored
        /// original, carrying the acquired lock. An unsaved one gets a create command. Either is
        /// wrapped with the map and trigger edits.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;

            this.CreateEditPathData();
            if (!(String.IsNullOrEmpty(this.m_pathName)))
            {
                MessagePath origPath = AppContainer.Config.ResolveMessagePath(this.m_pathPath);

                this.m_editPath.IsValid = true;
                EditMessagePathCommand editCmd = new EditMessagePathCommand(AppContainer.Config, origPath.Project.Name, origPath, this.m_editPath);

                if (this.m_locks != null)
                {
                    editCmd.MoveLockToUIManagedLocks(this.m_locks[0]);
                }

                return CreateEditCommand(editCmd, false);
            }

            CreateMessagePathCommand createCmd = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, this.m_editPath);
            return CreateEditCommand(createCmd, true);
        }

        /// <summary>
        /// Checks the name binding first, then pulls the edited map out of the view model under the
        /// path's name and attaches it. The map path is set to the path's own path. The three
        /// validations need the map attached and the endpoint resolved, so they come after. The
        /// output schema and operation built last are what viewSQLButton_Click reads.
        /// </summary>
        private void CreateEditPathData()
        {
            string msg;
            if (IsInvalidFields(out msg))
            {
                throw new ValidationException(msg);
            }

            this.m_mapVM.Name = this.m_editPath.Name;
            this.m_map = this.m_mapVM.GetEditedMap();
            this.m_editPath.Map = this.m_map;
            this.m_editPath.MapPath = this.m_editPath.Path;
            this.m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(this.m_editPath.DestEndpointPath);
            this.m_map.Name = this.m_editPath.Name;
            ValidateEntries();
            ValidateSchemas();
            ValidateDBEntries();
            int outputSchemaCounter = 0;
            this.m_editPath.CreateOutputSchema(outputSchemaCounter, AppContainer.Config, false);
            this.m_editPath.CreateOperation();
        }

        /// <summary>
        /// Composite order is map edits, then trigger edits, then the message-path command;
        /// bNewPath tells GetMapEdits whether the map is being created.
        /// </summary>
        private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            compCmd.AddCommand(this.m_mapVM.GetMapEdits(this.m_map, bNewPath));
            compCmd.AddCommand(this.m_triggerEditHelper.AddTriggerEdits());
            compCmd.AddCommand(cmd);

            return compCmd;
        }

        /// <summary>
        /// Runs after the command has been applied: the saved name and path take the new values,
        /// the view model's scope follows, and m_editPath is swapped for the configuration's stored
        /// object. The map edit is ended and the pane title is updated. ReadOnly is not changed
        /// here.
        /// </summary>
        public List<SELLELIN.valreNo.EditModel.EditCommands.Lock> ApplyChangesComplete()
        {
            this.m_triggerEditHelper.TriggerLinksChanged = false;
            this.m_pathName = this.m_editPath.Name;
            this.m_pathPath = this.m_editPath.Path;
            this.m_mapVM.Scope = this.m_pathPath;

            this.m_editPath = AppContainer.Config.ResolveMessagePath(this.m_pathPath);
            DataContext = this;
            this.m_mapVM.EditBehavior.EndEdit();
            if (this.m_host != null)
            {
                this.m_host.Title = "Transaction: " + this.m_pathPath;
            }
            return this.m_locks;
        }

        /// <summary>
        /// Cancels the map edit and reloads the stored path. If it exists, its endpoint, schema and
        /// triggers are restored with a fresh trigger helper. If it was never saved, the selections
        /// return to Unselected and empty, and the existing trigger helper is kept.
        /// </summary>
        public List<SELLELIN.valreNo.EditModel.EditCommands.Lock> CancelChanges()
        {
            this.m_triggerEditHelper.TriggerLinksChanged = false;
            this.m_mapVM.EditBehavior.CancelEdit();
            this.m_mapVM.OnRequestUpdate();

            this.m_editPath = AppContainer.Config.ResolveMessagePath(this.m_pathPath);
            OnPropertyChanged("Path");
            if (this.m_editPath != null)
            {
                this.SelectedEndpoint = this.m_editPath.DisplayDestEndpointPath;
                this.SelectedSchemaPath = this.m_editPath.Map.DestSchemaPath;
                this.m_triggerEditHelper = new TriggerEditHelper(this.m_editPath, false);
                SetTrigger(this.m_triggerEditHelper.CurrentTriggerDict);
            }
            else
            {
                this.SelectedEndpoint = Unselected;
                this.SelectedSchemaPath = "";
                this.SelectedTrigger = Unselected;
            }
            DataContext = this;
            return this.m_locks;
        }

        #endregion
        #region ConfigToolTreeNode

        /// <summary>
        /// Reloads the stored map into the view model only while read-only and with a path present,
        /// so a map being edited is never replaced by this refresh.
        /// </summary>
        public override void RefreshContents()
        {
            if (this.ReadOnly && this.m_editPath != null)
            {
                this.m_map = AppContainer.Config.ResolveMap(this.m_editPath.MapPath);
                this.m_mapVM.Load(this.m_map);
                this.m_mapVM.OnRequestUpdate();
            }
        }

        #endregion
        #region SELLELIN.valreNo.ConfigTool.ConfigToolContent

        /// <summary>
        /// Puts the caret in the name box with its text selected.
        /// </summary>
        public void GetObjectFocus()
        {
            this.PathName.Focus();
            this.PathName.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.DB_Insert_Transaction;
        }

        #endregion
        #region IXMLExportable

        /// <summary>
        /// While trigger links have changed, the result is only a "Changed" placeholder, and the
        /// flag is reset so the next call exports the full element. That element holds the map
        /// export followed by the path export.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            if (this.m_triggerEditHelper.TriggerLinksChanged)
            {
                this.m_triggerEditHelper.TriggerLinksChanged = false;
                return xmlDoc.CreateElement("Changed");
            }
            else
            {
                XmlElement transactionElement = xmlDoc.CreateElement("DBInsertTransaction");

                transactionElement.SetAttribute("Name", this.Name);
                transactionElement.AppendChild(this.m_editPath.Map.Export(xmlDoc));
                transactionElement.AppendChild(this.m_editPath.Export(xmlDoc));
                return transactionElement;
            }
        }

        #endregion
        #region Keyed Content

        /// <summary>
        /// Reads the validation state of the name box's Text binding; on an error it focuses the
        /// box and returns the error content as the message.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            BindingExpression be = PathName.GetBindingExpression(TextBox.TextProperty);
            if (be.HasError)
            {
                PathName.Focus();
                msg = be.ValidationError.ErrorContent.ToString();
                return true;
            }

            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// The key is the saved path alone; CreateKeyContent builds the same one-element form from
        /// a path.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { this.m_pathPath };
        }

        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        #endregion
        #region IXmlConvertable

        /// <summary>
        /// Records only the path, which Import passes back to InitializeContent; a missing
        /// attribute or any load error is rethrown as an XmlException wrapping the cause.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("DBInsertTransactionContent");
            elem.SetAttribute("Transaction", this.m_pathPath);
            return elem;
        }

        public void Import(XmlElement elem)
        {
            try
            {
                this.InitializeContent(elem.Attributes.GetNamedItem("Transaction").Value);
            }
            catch (Exception ex)
            {
                throw new XmlException("An error occured while parsing a DBInsertTransactionContent object.", ex);
            }
        }

        #endregion
        #region Events

        /// <summary>
        /// Runs the full CreateEditPathData on the current edits, so validation applies, and as a
        /// side effect the map and path are rebuilt. The SQL comes from the template of an
        /// AsciiSchema destination or from the command of a DbOperationSchema. The operation's
        /// OrderBy is appended after a space when set. Any exception becomes a "not complete"
        /// message.
        /// </summary>
        private void viewSQLButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateEditPathData();
                string statement = null;
                AsciiSchema asciiSchema = this.m_editPath.DestSchema as SELLELIN.valreNo.EditModel.AsciiSchema;
                if (asciiSchema != null)
                {
                    statement = asciiSchema.Template;
                }
                else
                {
                    DbOperationSchema dbOperationSchema = this.m_editPath.DestSchema as SELLELIN.valreNo.EditModel.Schemas.DbOperationSchema;
                    if (dbOperationSchema != null)
                    {
                        statement = dbOperationSchema.SqlCommand;
                    }
                }
                if (statement != null)
                {
                    if ((this.m_editPath.Operation != null) && (!String.IsNullOrEmpty(this.m_editPath.Operation.OrderBy)))
                    {
                        statement = statement + " " + this.m_editPath.Operation.OrderBy;
                    }
                    AppContainer.configWindow.OpenTextDialog("View SQL", "The following SQL will be sent to the database:", statement, null, null, null, true, 450, 0, true);
                }
            }
            catch (Exception excep)
            {
                AppContainer.ShowMessageBox("Transaction data is not complete.\n" + excep.Message, "Error");
            }
        }

        private void Tags_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenPositionedTagList(tagsButton, Host);
        }

        /// <summary>
        /// Registered with the matching picker so that, once it closes itself, the next button
        /// click opens a new pane instead of focusing a closed one.
        /// </summary>
        private void NotifyDBAppSelectManagerClosed()
        {
            this.m_dbAppSelectManager = null;
        }

        private void NotifyDBTableManagerClosed()
        {
            this.m_dbTableManager = null;
        }

        private void NotifyTriggerManagerClosed()
        {
            this.m_triggerManager = null;
        }

        private void NotifySchemaManagerClosed()
        {
            this.m_schemaManager = null;
        }

        /// <summary>
        /// An open trigger manager is focused and given the current helper again, since the
        /// ReadOnly setter and CancelChanges replace m_triggerEditHelper.
        /// </summary>
        private void Trigger_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_triggerManager != null)
            {
                this.m_triggerManager.Host.Focus();
                this.m_triggerManager.SetTriggerHelper(m_triggerEditHelper);
            }
            else
            {
                this.m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(this.triggerButton, this, TransactionManager.TFilter.Auto, this.m_triggerEditHelper);
                this.m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
            }
        }

        /// <summary>
        /// Opens the endpoint picker filtered to database adapters, passing this editor and the
        /// current destination path.
        /// </summary>
        private void DB_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_dbAppSelectManager != null)
            {
                this.m_dbAppSelectManager.Host.Focus();
            }
            else
            {
                this.m_dbAppSelectManager = AppContainer.layout.OpenPositionedDBAppSelectManager(this.dbButton, this, TransactionManager.TFilter.DB, this.m_editPath.DestEndpointPath, false);
                this.m_dbAppSelectManager.RegisterNotifyClosed(NotifyDBAppSelectManagerClosed);
            }
        }

        /// <summary>
        /// Needs SelectedEndpoint in the two-part form "Adapter\Endpoint". The adapter is resolved
        /// as "\Project\Adapter" and must be a DbAdapter. Unselected passes the empty check but
        /// splits into one part, so it gives "Invalid Endpoint."
        /// </summary>
        private void Table_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedEndpoint))
            {
                AppContainer.ShowMessageBox("No endpoint selected.", "Information");
                return;
            }

            if (this.m_dbTableManager != null)
            {
                this.m_dbTableManager.Host.Focus();
            }
            else
            {
                string[] parts = SelectedEndpoint.Split('\\');
                if (parts.Length == 2)
                {
                    Adapter adapter = AppContainer.Config.ResolveAdapter("\\" + AppContainer.Project.Name + "\\" + parts[0]) as SELLELIN.valreNo.EditModel.Adapters.DbAdapter;
                    if (adapter != null)
                    {
                        this.m_dbTableManager = AppContainer.layout.OpenPositionedDBTableManager(this.dbTableButton, this, adapter as DbAdapter);
                        this.m_dbTableManager.RegisterNotifyClosed(NotifyDBTableManagerClosed);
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
        }

        private void ShowTable_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.SelectedSchemaPath))
            {
                AppContainer.ShowMessageBox("No database table selected.", "Information");
                return;
            }
            else
            {
                // Each click opens a pane and keeps the latest one for RemoveTable_Click and
                // SetEndpoint to close.
                this.m_tablePane = AppContainer.layout.OpenPositionedDBTablePane(this.SelectedSchemaPath, this.Host);
            }
        }

        /// <summary>
        /// After confirmation, clears the schema through DeleteSchema and also closes the table
        /// pane that DeleteSchema leaves open.
        /// </summary>
        private void RemoveTable_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the database table associated with this transaction? " +
                "All items in the transaction that are related to this database table schema will be removed and disconnected.",
                "Confirm Remove Database Table", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                DeleteSchema();
                if (this.m_tablePane != null)
                {
                    this.m_tablePane.Close();
                    this.m_tablePane = null;
                }
            }
        }

        /// <summary>
        /// Same endpoint checks as Table_Click, but a manager is opened only for a NoSQL endpoint,
        /// filtered to JSON outgoing schemas. For a SQL database adapter nothing opens here; tables
        /// are picked through Table_Click.
        /// </summary>
        private void Schema_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedEndpoint))
            {
                AppContainer.ShowMessageBox("No endpoint selected.", "Information");
                return;
            }

            if (this.m_schemaManager != null)
            {
                this.m_schemaManager.Host.Focus();
            }
            else
            {
                string[] parts = SelectedEndpoint.Split('\\');
                if (parts.Length == 2)
                {
                    bool valid = AppContainer.Config.ResolveAdapter("\\" + AppContainer.Project.Name + "\\" + parts[0]) is DbAdapter dbAdapter;
                    if (valid)
                    {
                        if (IsNoSQLDB)
                        {
                            this.m_schemaManager = AppContainer.layout.OpenPositionedSchemaManager(this.schemaButton, this, TransactionManager.SFilter.JSON, TransactionManager.SType.OUTGOING);
                            this.m_schemaManager.RegisterNotifyClosed(NotifySchemaManagerClosed);
                        }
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
        }

        private void ShowSchema_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.SelectedSchemaPath))
            {
                AppContainer.ShowMessageBox("No schema selected.", "Information");
                return;
            }
            else
            {
                this.m_schemaPane = AppContainer.layout.OpenPositionedSchemaPane(this.SelectedSchemaPath, this.Host);
            }
        }

        /// <summary>
        /// Does the same clearing as DeleteSchema, but closes the schema manager and schema pane
        /// instead of the table manager.
        /// </summary>
        private void RemoveSchema_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the schema associated with this transaction? " +
                "All items in the transaction that are related to this schema will be removed and disconnected.",
                "Confirm Remove Schema", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ClearSchemaAction action = new ClearSchemaAction(this.m_mapVM, this.m_mapVM.OutputItemsCol);
                this.m_mapVM.Execute(action);
                SelectedSchemaPath = "";
                this.m_mapVM.ClearUndoRedo();
                if (this.m_schemaManager != null)
                {
                    this.m_schemaManager.Host.Close();
                    this.m_schemaManager = null;
                }
                if (this.m_schemaPane != null)
                {
                    this.m_schemaPane.Close();
                    this.m_schemaPane = null;
                }
            }
        }

        /// <summary>
        /// Builds a pop-up below the button with Constant and Functoid first. The automation
        /// schema's input macros follow, then the destination schema's output macros. A separator
        /// is added before a macro group only when it is not empty. The fixed items carry string
        /// tags and macro items carry their MacroEntry, which LogicSelectComplete tells apart.
        /// </summary>
        private void LogicBtn_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu popup = new ContextMenu();
            
            MenuItem subMenu = new MenuItem();
            subMenu.Header = "Constant";
            subMenu.Tag = "Constant";
            subMenu.Click += LogicSelectComplete;
            popup.Items.Add(subMenu);
            
            popup.Items.Add(new Separator());
            
            subMenu = new MenuItem();
            subMenu.Header = "Functoid";
            subMenu.Tag = "Functoid";
            subMenu.Click += LogicSelectComplete;
            popup.Items.Add(subMenu);
            
            UISchema autoSchema = AppContainer.Config.AutomationSchema;
            if (autoSchema != null)
            {
                Collection<MacroEntry> macros = autoSchema.GetInputMacros();
                if (macros.Count > 0)
                {
                    popup.Items.Add(new Separator());
                }
                foreach (MacroEntry macro in macros)
                {
                    subMenu = new MenuItem();
                    subMenu.Header = macro.Name;
                    subMenu.Tag = macro;
                    subMenu.Click += LogicSelectComplete;
                    popup.Items.Add(subMenu);
                }
            }
            
            // The destination schema is resolved from the path and type that SetSchema stored on
            // m_map.
            UISchema destSchema = AppContainer.Config.ResolveUISchema(this.m_map.DestSchemaPath, this.m_map.DestSchemaType);
            if (destSchema != null)
            {
                Collection<MacroEntry> macros = destSchema.GetOutputMacros();
                if (macros.Count > 0)
                {
                    popup.Items.Add(new Separator());
                }
                foreach (MacroEntry macro in macros)
                {
                    subMenu = new MenuItem();
                    subMenu.Header = macro.Name;
                    subMenu.Tag = macro;
                    subMenu.Click += LogicSelectComplete;
                    popup.Items.Add(subMenu);
                }
            }
            
            popup.PlacementTarget = LogicBtn;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Unhooks itself from the clicked item. A "Functoid" tag opens the functoid toolbox.
        /// "Constant" tells the mapper to add a constant with no macro name. A MacroEntry tag sets
        /// its name on the mapper and turns the constant flag off.
        /// </summary>
        private void LogicSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            mi.Click -= LogicSelectComplete;
            if (mi != null)
            {
                var signal = mi.Tag as string;
                if (signal == "Functoid")
                {
                    AppContainer.layout.OpenFunctoidToolbox();
                }
                else if (signal == "Constant")
                {
                    this.m_mapView.Mapper.AddMacro = "";
                    this.m_mapView.Mapper.AddConstant = true;
                }
                else
                {
                    var macro = mi.Tag as MacroEntry;
                    if (macro != null)
                    {
                        this.m_mapView.Mapper.AddMacro = macro.Name;
                        this.m_mapView.Mapper.AddConstant = false;
                    }
                }
            }
        }

        /// <summary>
        /// Requests debug output only when the view model is not already showing it.
        /// </summary>
        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM mapVM = this.MapViewModel;
            if (!mapVM.ShowingDebug)
            {
                mapVM.RequestDebug();
            }
        }

        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            this.MapViewModel.ClearDebug();
        }

        #endregion
        #region IProperyChanged Members

        protected void OnPropertyChanged(string propName)
        {
            // Copying the handler to a local means a subscriber removed at the same moment cannot
            // leave a null delegate to be invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #endregion
        #region Base Class Overrides

        /// <summary>
        /// Escape is first offered to the map view to cancel a logic placement in progress; only if
        /// it had none does the key reach the base handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (this.m_mapView.CancelLogicClick())
                {
                    e.Handled = true;
                }
                else
                {
                    base.OnKeyDown(e);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        #endregion

        /// <summary>
        /// Opens the trigger and endpoint status panes and preselects the items this transaction
        /// uses.
        /// </summary>
        private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
        {
            ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();
            ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();

            SelectTriggers(triggerPane);
            SelectEndpoints(endpointPane);
        }

        /// <summary>
        /// Walks every trigger of every project adapter and collects those whose ShortPath is a key
        /// in the current trigger dictionary.
        /// </summary>
        private void SelectTriggers(ViewPane triggerPane)
        {
            List<object> selected = new List<object>();

            TriggersStatusContent triggerContent = triggerPane.Content as TriggersStatusContent;

            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                XmlDocument adapterDoc = new XmlDocument();
                ((ConfigObject)adapter).Export(adapterDoc).GetAttribute("Type");

                foreach (SELLELIN.valreNo.EditModel.Trigger trigger in adapter.Triggers)
                {
                    if (this.m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                    {
                        selected.Add(trigger);
                    }
                }
            }

            triggerContent.SelectTriggers(selected);
        }

        /// <summary>
        /// Parses the endpoint status text on backslashes, dropping empty parts, and looks up the
        /// adapter named by the first part. An adapter with exactly one endpoint yields that
        /// endpoint whatever its name. Otherwise the endpoint whose ShortPath equals the whole text
        /// is chosen. "SqlAdapter\Ep1" gives two parts, while "Unselected" gives one, so nothing is
        /// selected.
        /// </summary>
        private void SelectEndpoints(ViewPane endpointPane)
        {
            List<object> selected = new List<object>();
            string endpointSelectText = endpointSelectState.Text;

            var endpointNameSubstrings = endpointSelectText.Split(new[] { '\\' }, options: StringSplitOptions.RemoveEmptyEntries);

            if (endpointNameSubstrings.Length > 1)
            {
                AppContainer.Project.Adapters.TryGetValue(endpointNameSubstrings[0], out Adapter adapter);

                if (adapter?.Endpoints.Count == 1)
                {
                    selected.Add(adapter.Endpoints[0]);
                }
                else if (adapter != null)
                {
                    foreach (var endpt in adapter.Endpoints)
                    {
                        if (endpt.ShortPath == endpointSelectText)
                        {
                            selected.Add(endpt);
                            break;
                        }
                    }
                }
            }

            EndpointsStatusContent endpointContent = endpointPane.Content as EndpointsStatusContent;

            // The pane content may not be an EndpointsStatusContent, in which case no selection is
            // made.
            endpointContent?.SelectEndpoints(selected);
        }

    }
}
