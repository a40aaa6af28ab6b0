/*
 * Edits one database-update message path in a WPF pane, where the user picks a trigger, a database
 * endpoint, a destination table schema and a WHERE clause, and maps automation-schema items onto
 * table columns in an embedded map view. The pane starts read-only after InitializeNewContent or
 * InitializeContent. Setting ReadOnly to false builds or clones the MessagePath that edits go to
 * and starts map editing. ApplyChanges validates that path and returns one composite command
 * holding map edits, trigger edits and then the create or edit path command; ApplyChangesComplete
 * then re-reads the saved path, and CancelChanges restores the stored one. Helper panes opened
 * from the buttons are kept in fields so a second click focuses the open one, and pane_Closed
 * closes several of them with the host.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using System.Text;

using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.Tools.Services;

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.ConfigTool.ViewModels;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class DBUpdateTransactionContent : ConfigToolContent, IEditableContent, ITransaction, INotifyPropertyChanged
    {
        /// <summary>
        /// Marker value for the endpoint and trigger selections when nothing is chosen; the
        /// selection indicators turn red for it, and SetEndpoint treats it as a request to clear
        /// the destination endpoint.
        /// </summary>
        public const string Unselected = "Unselected";
        /// <summary>
        /// Shown as the selected trigger when the trigger helper reports more than one trigger
        /// link, so no single trigger name can be displayed.
        /// </summary>
        public const string Multiple = "Multiple";

        #region Private Fields
        /// <summary>
        /// Name of the message path as last loaded or saved, null for a new path; ApplyChanges uses
        /// a non-empty value to choose editing an existing path over creating one.
        /// </summary>
        string m_pathName;
        /// <summary>
        /// Configuration path of the message path being shown, used for lookups, locks, the map
        /// view scope and export; null until a path is loaded or saved.
        /// </summary>
        string m_pathPath;

        /// <summary>
        /// The MessagePath that edits go to; null for a new path until ReadOnly is first set to
        /// false.
        /// </summary>
        MessagePath m_editPath;
        Map m_map;

        UniDirMapVM m_mapVM;
        MapView m_mapView;

        /// <summary>
        /// Type given to a new MessagePath when edit mode creates one.
        /// </summary>
        MessagePathType m_mpType = MessagePathType.SQLUpdate;

        /// <summary>
        /// WHERE clause rows, filled from the path's where schema when ReadOnly is set and replaced
        /// by the WHERE pane's UpdateWhereClause event; later turned into the where schema and map.
        /// </summary>
        IList<WhereClauseEntry> whereEntries;

        List<Lock> m_locks;

        TriggerEditHelper m_triggerEditHelper;

        /// <summary>
        /// Non-null only while a WHERE clause pane opened by this content is open; ApplyChanges
        /// refuses to run while it is set.
        /// </summary>
        ViewPane m_wherePane = null;

        string selectedTrigger;
        string selectedEndpoint;
        /// <summary>
        /// Starts empty, so IsDBTableSelected is false until a table schema is chosen or loaded.
        /// </summary>
        string selectedDBTableSchemaPath = "";

        ViewPane m_host;          // memory pointer to this pane
        DBAppSelectManager m_dbAppSelectManager;
        DBTableManager m_dbTableManager;
        TriggerManager m_triggerManager;
        ViewPane m_tablePane = null;

        /// <summary>
        /// Starts true, so the pane opens in display mode and IsEndpointSelected reports false
        /// until edit mode is entered.
        /// </summary>
        bool m_readonly = true;
        #endregion

        #region Public Properties
        public event PropertyChangedEventHandler PropertyChanged;

        public MessagePath Path => m_editPath;

        public UniDirMapVM MapViewModel
        {
            get
            {
                return m_mapVM;
            }
        }

        public MapView MapView
        {
            get
            {
                return m_mapView;
            }
        }

        public string SelectedTrigger
        {
            get => selectedTrigger;

            set
            {
                selectedTrigger = value;

                // The named status element is null while the constructor runs, before
                // InitializeComponent; UserControl_Loaded applies the color then.
                if (triggerSelectState != null)
                {
                    // Red for null, empty or Unselected, green for any other value, including
                    // Multiple.
                    triggerSelectState.Foreground = (string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected)) ? Brushes.Red : Brushes.Green;
                }

                OnPropertyChanged("SelectedTrigger");
            }
        }

        public string SelectedEndpoint
        {
            get => selectedEndpoint;

            set
            {
                selectedEndpoint = value;

                if (endpointSelectState != null)
                {
                    endpointSelectState.Foreground = (string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected)) ? Brushes.Red : Brushes.Green;
                }

                OnPropertyChanged("SelectedEndpoint");
                // IsEndpointSelected is derived from this value, so bindings on it are told to
                // refresh as well.
                OnPropertyChanged("IsEndpointSelected");
            }
        }

        /// <summary>
        /// True only in edit mode and when the endpoint text has at least two backslash-separated
        /// parts, for example "DbApp\\Ep1" gives two parts and true, while "Unselected" gives one
        /// part and false.
        /// </summary>
        public bool IsEndpointSelected
        {
            get
            {
                if (m_readonly)
                    return false;

                string[] strList = selectedEndpoint.Split('\\');
                return (strList.Length > 1);
            }
        }

        public string SelectedDBTableSchemaPath
        {
            get => selectedDBTableSchemaPath;

            // Raises a change only for IsDBTableSelected, which is computed from this value.
            set
            {
                selectedDBTableSchemaPath = value;
                OnPropertyChanged("IsDBTableSelected");
            }
        }

        public bool IsDBTableSelected
        {
            get => !string.IsNullOrEmpty(selectedDBTableSchemaPath);
        }
        #endregion

        #region Initialize
        /// <summary>
        /// The selections are set before InitializeComponent, so their setters skip coloring
        /// because the status elements do not exist yet.
        /// </summary>
        public DBUpdateTransactionContent()
        {
            SelectedEndpoint = Unselected;
            SelectedTrigger = Unselected;

            InitializeComponent();
        }

        /// <summary>
        /// Prepares the pane for a path that does not exist yet: no name or path, and a fresh Map
        /// that is not given a name here; the MessagePath itself is created later when ReadOnly is
        /// set to false.
        /// </summary>
        public void InitializeNewContent()
        {
            m_pathName = null;
            m_pathPath = null;
            m_editPath = null;
            m_map = new Map(AppContainer.Project);           // create a new map to use to avoid validating the name.....

            // Must come after m_map is set, because CommonInit loads that map into the new view
            // model.
            CommonInit();

            // Create the source schema for the map
            SetSchemaAction action = new SetSchemaAction(m_mapVM, AppContainer.Config.AutomationSchema, m_mapVM.InputItemsCol);
            // Puts the configuration's automation schema on the input side of the map; this needs
            // the view model that CommonInit created.
            action.Do();

            // The map's source schema is read back from the view model so the map matches what the
            // view now shows.
            m_map.SrcSchemaPath = m_mapVM.InputSchema.Path;
            m_map.SrcSchemaType = m_mapVM.InputSchema.SchemaType;
        }

        /// <summary>
        /// Loads the stored path at the given configuration path. If it resolves, its map, endpoint
        /// and table schema fill the selections; otherwise a fresh map is used and the name stays
        /// null.
        /// </summary>
        public void InitializeContent(string path)
        {
            m_pathPath = path;
            m_editPath = AppContainer.Config.ResolveMessagePath(path);
            if (m_editPath != null)
            {
                m_pathName = m_editPath.Name;
                m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedDBTableSchemaPath = m_editPath.Map.DestSchemaPath;
            }
            else
            {
                m_pathName = null;
                m_map = new Map(AppContainer.Project);
            }

            // The trigger helper is built even when the path did not resolve, passing the null
            // path and false.
            m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
            SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

            CommonInit();
        }

        /// <summary>
        /// Builds a new map view and view model, wires them to the dispatcher, appliance, scope and
        /// message box services, loads m_map, and shows the view in the map element. Callers set
        /// m_map and m_pathPath first, since both are read here.
        /// </summary>
        private void CommonInit()
        {
            m_mapView = new MapView();

            m_mapVM = new UniDirMapVM(AppContainer.Config)
            {
                SchemaUndefinedDrop = false
            };

            m_mapView.SetDataContext(m_mapVM);

            // The view model gets this control's dispatcher, as the map view is part of this
            // control's UI.
            m_mapVM.Dispatcher = this.Dispatcher;
            m_mapVM.Appliance = AppContainer.CurAppliance;  // We need to know the appliance context
            // Scope is the saved path, null for a new one; ApplyChangesComplete updates it after a
            // save.
            m_mapVM.Scope = m_pathPath;

            m_mapVM.NotifyBehavior.Notify += new EventHandler<NotifyEventArgs>(MessageBoxQueryService.NotifyService);
            m_mapVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();

            m_mapVM.Load(m_map);

            map.Content = m_mapView;

            // The XAML binds to this object's own properties, such as SelectedEndpoint and
            // IsDBTableSelected.
            this.DataContext = this;
        }
        #endregion

        #region User Controls Events
        /// <summary>
        /// Applies the selection colors once the status elements exist, covering values that were
        /// set before InitializeComponent ran.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (triggerSelectState != null)
            {
                triggerSelectState.Foreground = (string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected)) ? Brushes.Red : Brushes.Green;
            }

            if (endpointSelectState != null)
            {
                endpointSelectState.Foreground = (string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected)) ? Brushes.Red : Brushes.Green;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Context Overrides
        /// <summary>
        /// Called by the database application selector with the chosen endpoint, given relative to
        /// the project, for example "DbApp\\Ep1", which becomes "\\Proj\\DbApp\\Ep1" for a project
        /// named Proj. Unselected clears the endpoint. If a table schema is already chosen from
        /// another application, the user must agree to delete it, or the old endpoint is restored
        /// and the selector closed.
        /// </summary>
        public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType)
        {
            string[] endpointList;
            if (m_editPath != null && !string.IsNullOrWhiteSpace(m_editPath.DestEndpointPath))
            {
                // Splits on both slash kinds, for example "\\Proj\\DbApp\\Ep1" gives "", "Proj",
                // "DbApp", "Ep1", so the second-to-last part, "DbApp", is the adapter of the
                // current endpoint.
                endpointList = m_editPath.DestEndpointPath.Split(new char[] { '/', '\\' });
            }
            else
            {
                endpointList = new string[] { };
            }
            // Empty when the path has fewer than two parts, which turns off the table pane check
            // at the end of the method.
            string originalDBAdapterPath = endpointList.Length > 1 ? endpointList[endpointList.Length - 2] : "";

            if (selectedEndpointOpts.Equals(Unselected))
            {
                m_editPath.DestEndpointPath = "";
                m_editPath.DestEndpoint = null;
            }
            else
            {
                // The old path and endpoint are kept so they can be restored if the user cancels
                // the schema deletion below.
                string oldPath = m_editPath.DestEndpointPath;
                Endpoint oldEp = m_editPath.DestEndpoint;

                m_editPath.DestEndpointPath = "\\" + AppContainer.Project.Name + "\\" + selectedEndpointOpts;
                m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath);

                if (m_map.DestSchemaPath != null)
                {
                    // Cuts the table name off the schema path and then removes the project prefix,
                    // for example "\\Proj\\DbApp\\Table1" becomes "\\Proj\\DbApp" and then
                    // "DbApp", which is then looked for in the new endpoint text.
                    int first = m_map.DestSchemaPath.LastIndexOf("\\");
                    int last = m_map.DestSchemaPath.Length;
                    StringBuilder strLsit = new StringBuilder(m_map.DestSchemaPath);
                    strLsit.Remove(first, (last - first));
                    strLsit.Replace("\\" + AppContainer.Project.Name + "\\", "");
                    if (!selectedEndpointOpts.Contains(strLsit.ToString()))
                    {
                        MessageBoxResult results = MessageBox.Show("The selected database is changing, this will invalidate the schema you have selected.  We will automatically delete the schema items. Is this OK?", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                        if (results == MessageBoxResult.OK)
                        {
                            DeleteSchema();
                        }
                        else
                        {
                            m_editPath.DestEndpointPath = oldPath;
                            m_editPath.DestEndpoint = oldEp;

                            // Cancelling closes the selector and returns before SelectedEndpoint
                            // changes, so the display keeps the old endpoint.
                            m_dbAppSelectManager.Host.Close(true);
                            return;
                        }
                    }
                }

                this.SelectedEndpoint = selectedEndpointOpts;

                // Close existing selection window as it relates to the old application
                if (m_dbTableManager != null)
                {
                    // The table manager lists tables of the old application, so it is closed
                    // rather than left showing them.
                    m_dbTableManager.Host.Close();
                    m_dbTableManager = null;
                }
            }
            // A table pane that was opened for a different adapter no longer matches the endpoint,
            // so it is closed.
            if (m_tablePane != null && originalDBAdapterPath != "" && !m_editPath.DestEndpointPath.Contains(originalDBAdapterPath))
            {
                m_tablePane.Close();
                m_tablePane = null;
            }
        }

        /// <summary>
        /// Shows the trigger state from the helper's dictionary: no entries gives Unselected, one
        /// entry gives its key, and two or more give Multiple.
        /// </summary>
        public void SetTrigger(Dictionary<string, string> triggerDict)
        {
            if (triggerDict.Count == 0)
            {
                SelectedTrigger = Unselected;
                return;
            }
            else if (triggerDict.Count == 1)
            {
                var fList = triggerDict.GetEnumerator();
                fList.MoveNext();
                var triggerEntry = fList.Current;
                this.SelectedTrigger = triggerEntry.Key;
                return;
            }
            else
            {
                SelectedTrigger = Multiple;
            }
        }

        /// <summary>
        /// Called by the table manager. Puts the resolved table or view schema on the output side
        /// of the map and records it in the map; a path that resolves to nothing is ignored and
        /// changes nothing.
        /// </summary>
        public void SetSchema(string schemaPath, TransactionManager.SType type)
        {
            UISchema uiSchema;
            uiSchema = AppContainer.Config.ResolveUITablesAndViews(schemaPath);
            if (uiSchema != null)
            {
                SetSchemaAction action = new SetSchemaAction(m_mapVM, uiSchema, m_mapVM.OutputItemsCol);
                action.Do();
                this.SelectedDBTableSchemaPath = schemaPath;
                m_map.DestSchemaPath = m_mapVM.OutputSchema.Path;
                m_map.DestSchemaType = m_mapVM.OutputSchema.SchemaType;
            }
        }

        /// <summary>
        /// Setting the host subscribes pane_Closed, which unsubscribes itself, so each host pane is
        /// handled once.
        /// </summary>
        public ViewPane Host
        {
            get => m_host;

            set
            {
                m_host = value;
                m_host.Closed += new RoutedEventHandler(pane_Closed);
            }
        }

        // This event handler is called when the workspace closes the pane
        private void pane_Closed(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate instance works because delegates over the same method and
            // target compare equal.
            m_host.Closed -= new RoutedEventHandler(pane_Closed);
            m_triggerEditHelper.CloseTriggerLinkEdit();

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

            if (m_triggerManager != null)
            {
                m_triggerManager.Host.Close();
                m_triggerManager = null;
            }

            AppContainer.layout.CloseFunctoidToolbox();
            AppContainer.layout.CloseTagLists();
            AppContainer.layout.CloseDBTables();
        }

        /// <summary>
        /// Enables or disables the editing controls. Going to edit mode clones the stored path, or
        /// creates a new path with a unique name starting with "DBUpdate" that takes over the map
        /// prepared earlier. It then rebuilds the trigger helper and starts map editing. In both
        /// modes the WHERE entries and their text are rebuilt from the current path.
        /// </summary>
        public bool ReadOnly
        {
            get => m_readonly;

            set
            {
                //changing state
                m_readonly = value;

                PathName.IsEnabled = !m_readonly;

                dbButton.IsEnabled = !m_readonly;
                tagsButton.IsEnabled = !m_readonly;
                triggerButton.IsEnabled = !m_readonly;

                dbShowTableButton.IsEnabled = !m_readonly;
                removeTableButton.IsEnabled = !m_readonly;

                WhereClauseButton.IsEnabled = !m_readonly;

                if (!m_readonly)
                {
                    //look for changed to edit mode
                    // commit to edit mode
                    bool isNewTrigger;

                    if (m_editPath != null)
                    {
                        // Edits go to the object returned by Clone, and CancelChanges resolves the
                        // stored path again, so the earlier object is not used after a cancel.
                        m_editPath = m_editPath.Clone() as MessagePath;
                        this.SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                        isNewTrigger = false;
                    }
                    else
                    {
                        m_editPath = new MessagePath(AppContainer.Project);
                        m_editPath.Type = m_mpType;
                        m_editPath.Name = StringUtility.GetUniqueName("DBUpdate", new StringUtility.CheckForNameUsed(AppContainer.Project.CheckForMessagePathNameUsed));
                        // The map prepared in InitializeNewContent becomes this path's map and
                        // takes the generated name.
                        m_editPath.Map = m_map;                 // use the temp map we setup in NewPath
                        m_map.Name = m_editPath.Name;
                        SelectedEndpoint = Unselected;
                        isNewTrigger = true;
                    }

                    OnPropertyChanged("Path");

                    // isNewTrigger is true only for the newly created path, telling the helper no
                    // trigger links are stored for it yet.
                    m_triggerEditHelper = new TriggerEditHelper(m_editPath, isNewTrigger);
                    SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

                    m_mapVM.EditBehavior.BeginEdit();
                    this.DataContext = this;
                }

                // Setup the WHERE Clause list for drawing the edit WHERE clause window and for drawing the display WHERE clause
                if (m_editPath != null)
                {
                    whereEntries = m_editPath.ConvertWhereSchemaToWhereEntries();
                    WhereClause.Text = SELLELIN.valreNo.EditModel.MessagePath.ConvertWhereEntriesToWhereDisplay(whereEntries);
                }
            }
        }

        /// <summary>
        /// Records a single MessagePath lock on the saved path; ApplyChanges hands m_locks[0] to
        /// the edit command when it has been called first.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.MessagePath, m_pathPath));
            return m_locks;
        }

        // VALIDATE SCHEMAS     -----------------------------------------------
        private void ValidateSchemas()
        {
            SELLELIN.valreNo.EditModel.UISchemas.UISchema src;
            src = AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType);
            if (src == null)
            {
                throw new ValidationException("The source schema for the map does not exist.");
            }
            SELLELIN.valreNo.EditModel.UISchemas.UISchema dest;
            dest = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
            if (dest == null)
            {
                throw new ValidationException("The destination schema for the map does not exist.");
            }


            // DestEndpoint was resolved in CreateEditPathData, and ValidateEntries, run first,
            // already threw if the endpoint path did not resolve.
            if (m_editPath.DestEndpoint.IsNoSQLDB)
            {
                if (dest.SchemaType != SELLELIN.valreNo.EditModel.UISchemas.SchemaType.JSON)
                {
                    throw new ValidationException("The destination schema for the map must be a JSON schema");
                }
            }
            else
            {
                if (src.SchemaType != SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Automation && src.SchemaType != SELLELIN.valreNo.EditModel.UISchemas.SchemaType.XML)
                {
                    throw new ValidationException("The source schema for the map must be an automation or XML schema for SQL Insert or SQL Update message paths.");
                }

                if (dest.SchemaType != SELLELIN.valreNo.EditModel.UISchemas.SchemaType.Database)
                {
                    throw new ValidationException("The destination schema for the map must be a database schema for SQL Insert or SQL Update message paths.");
                }

                UITableSchema tableSchema = dest as UITableSchema;
                // The type test comes after the cast, so tableSchema is used only once dest is
                // known to be a UITableSchema.
                if (!(dest is UITableSchema))
                {
                    throw new ValidationException("The destination schema for the map must be a database table schema.\nPlease select a map with a destination database table schema.");
                }

                if (tableSchema.TableType == "VIEW")
                {
                    throw new ValidationException("The destination schema for the map is a database VIEW.\nDatabase VIEWs cannont be used for an SQL INSERT or UPDATE operation.\nPlease select a map where the destination database schema is a TABLE.");
                }
            }
        }

        /// <summary>
        /// Leaves the check of required columns to the message path, given the configuration and
        /// project name.
        /// </summary>
        private void ValidateDBEntries()
        {
            m_editPath.ValidateDbRequiredColumns(AppContainer.Config, AppContainer.Project.Name);
        }

        /// <summary>
        /// Checks the name, that it is unique, the endpoint and the map path, throwing the first
        /// failure found. The uniqueness lookup runs only when the name differs from the stored
        /// one, for example renaming "DBUpdate1" to "DBUpdate2" fails if "DBUpdate2" already
        /// exists, while keeping "DBUpdate1" skips the lookup.
        /// </summary>
        private void ValidateEntries()
        {
            if (string.IsNullOrEmpty(m_editPath.Name))
            {
                throw new MissingNameException("No message path name specified.");
            }

            if (m_editPath.Name != m_pathName && AppContainer.Config.ResolveMessagePath(m_editPath.Path) != null)
            {
                throw new ItemExistsException("A message path with the specified name already exists.");
            }

            if (string.IsNullOrEmpty(m_editPath.DestEndpointPath))
            {
                throw new ItemExistsException("No endpoint has been specified for this message path.");
            }

            if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
            {
                throw new ItemExistsException("The specified destination endpoint does not exist.");
            }
            if (string.IsNullOrEmpty(m_editPath.MapPath))
            {
                throw new ItemExistsException("No map has been specified for this message path.");
            }
            // Update paths are always stored one-way.
            m_editPath.IsBidirectional = false;
        }

        /// <summary>
        /// Builds the command for the host to run. For a stored path it edits from the stored copy
        /// to the edited one and takes over the lock; for a new path it creates it in the project.
        /// Validation errors from CreateEditPathData are thrown to the caller.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;

            // The open WHERE pane is focused so the user can see which pane to close.
            if (m_wherePane != null)
            {
                m_wherePane.Focus();
                throw new ValidationException("The WHERE Clause edit pane is still open, you must close the WHERE pane before applying edits.");
            }

            CreateEditPathData();

            if (!string.IsNullOrEmpty(m_pathName))
            {
                // We are editing an existing message path.
                MessagePath fromPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
                // The edited path is marked valid here, once CreateEditPathData has finished its
                // checks without throwing.
                m_editPath.IsValid = true;

                // We are editing an existing message path.

                EditMessagePathCommand cmd = new EditMessagePathCommand(AppContainer.Config,
                                                                        fromPath.Project.Name,
                                                                        fromPath,
                                                                        m_editPath);

                if (m_locks != null)
                    cmd.MoveLockToUIManagedLocks(m_locks[0]);
                return CreateEditCommand(cmd, false);
            }
            else
            {
                CreateMessagePathCommand cmd = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion,
                                                                            AppContainer.Project.Name,
                                                                            m_editPath);
                return CreateEditCommand(cmd, true);
            }
        }

        /// <summary>
        /// Finishes the edited path in a fixed order: the name field is checked, the edited map is
        /// taken from the view model and the endpoint resolved, the entries and schemas validated,
        /// the where schema and where map generated, and the output schema and operation created.
        /// Each step reads what the earlier ones set, and any failure throws.
        /// </summary>
        private void CreateEditPathData()
        {
            string msg;
            if (IsInvalidFields(out msg))
            {
                throw new ValidationException(msg);
            }

            m_mapVM.Name = m_editPath.Name;
            // The map is taken from the view model each time, replacing m_map with the map as
            // edited.
            m_map = m_mapVM.GetEditedMap();
            m_editPath.Map = m_map;
            // The map is stored under the message path's own path.
            m_editPath.MapPath = m_editPath.Path;
            m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath);

            m_map.Name = m_editPath.Name;

            ValidateEntries();
            ValidateSchemas();
            ValidateDBEntries();

            SELLELIN.valreNo.EditModel.UISchemas.UISchema sdata;
            string error;
            if (!GetSchemaInfo(out sdata, out error))
            {
                throw new ValidationException(error);
            }

            // create the where map for inside the select operation
            m_editPath.WhereMap = new Map(m_editPath.Project, "whereMap");
            m_editPath.WhereMap.DestSchemaName = sdata.SchemaPath;
            m_editPath.WhereMap.DestSchemaPath = sdata.Path;
            m_editPath.WhereMap.DestSchemaType = sdata.SchemaType;

            // checks for empty entries
            // create where schema (has to be an xsd, will fail)
            // create where map (returns result from creating the where schema)
            m_editPath.GenerateWhereSchemaAndWhereMap(whereEntries);

            // This check must follow GenerateWhereSchemaAndWhereMap, which sets WhereSchema.
            if (m_editPath.DestEndpoint.IsNoSQLDB && m_editPath.WhereSchema == null)
            {
                throw new ValidationException("A SELECT message path with a NoSQL DB destination endpoint must have a WHERE clause");
            }

            // create the output schema, this will also create the root map.
            int outputType = 0; // user defined, we can only edit these paths so far

            m_editPath.CreateOutputSchema(outputType, AppContainer.Config, true);

            // create the operation
            m_editPath.CreateOperation();
        }


        /// <summary>
        /// Runs map edits first, then trigger edits, and the path command last, so the path command
        /// comes after the edits for the map and triggers it refers to.
        /// </summary>
        private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            CompositeEditCommand compCmd = new CompositeEditCommand(AppContainer.Config.ConfigVersion);
            compCmd.AddCommand(m_mapVM.GetMapEdits(m_map, bNewPath));
            compCmd.AddCommand(m_triggerEditHelper.AddTriggerEdits());
            compCmd.AddCommand(cmd);

            return compCmd;
        }

        /// <summary>
        /// Called once the apply has succeeded. The name and path are stored, the path is read back
        /// from the configuration so later edits start from the stored version, map editing ends
        /// and the title shows the new path. It returns the locks from AcquireLocks.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;
            m_pathName = m_editPath.Name;
            m_pathPath = m_editPath.Path;
            m_mapVM.Scope = m_pathPath;

            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);

            this.DataContext = this;

            m_mapVM.EditBehavior.EndEdit();

            if (m_host != null)
            {
                m_host.Title = "Transaction: " + m_pathPath;
            }
            return m_locks;
        }

        /// <summary>
        /// Drops edits: the WHERE pane is closed, map editing cancelled, and the stored path read
        /// back. When none is stored, as for a path that was never applied, the selections go back
        /// to Unselected and an empty table.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;

            CloseWherePane();

            m_mapVM.EditBehavior.CancelEdit();
            m_mapVM.OnRequestUpdate();

            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            OnPropertyChanged("Path");
            if (m_editPath != null)
            {
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedDBTableSchemaPath = m_editPath.Map.DestSchemaPath;
                m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
                SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
            else
            {
                SelectedEndpoint = Unselected;
                SelectedDBTableSchemaPath = "";
                SelectedTrigger = Unselected;
            }
            this.DataContext = this;
            return m_locks;
        }

        /// <summary>
        /// Only reloads in read-only mode; while editing, the view model's edits are kept.
        /// </summary>
        public override void RefreshContents()
        {
            if (m_readonly && m_editPath != null)
            {
                // get the map associated with our path => since we can swap maps between path, we may need to get a new map
                m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
                m_mapVM.Load(m_map);
                m_mapVM.OnRequestUpdate();
            }
        }

        public void GetObjectFocus()
        {
            PathName.Focus();
            PathName.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.DB_Update_Transaction;
        }
        #endregion

        #region Workspace Operations

        /// <summary>
        /// Returns a bare "Changed" element, and clears the flag, when trigger links have changed;
        /// otherwise it exports the path's map followed by the path.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            if (m_triggerEditHelper.TriggerLinksChanged)
            {
                m_triggerEditHelper.TriggerLinksChanged = false;
                return xmlDoc.CreateElement("Changed");
            }

            XmlElement element = xmlDoc.CreateElement("DBUpdateTransaction");
            element.SetAttribute("Name", this.Name);
            element.AppendChild(m_editPath.Map.Export(xmlDoc));
            element.AppendChild(m_editPath.Export(xmlDoc));
            return element;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Reports an error only from the name text box's binding validation, and moves focus
        /// there; the message on success is not used by CreateEditPathData.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            BindingExpression bindingExpression = PathName.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression.HasError)
            {
                PathName.Focus();
                msg = bindingExpression.ValidationError.ErrorContent.ToString();
                return true;
            }

            msg = "Validation successful.";
            return false;
        }
        #endregion

        #region IKeyContent methods
        /// <summary>
        /// The key is just the path, the same form GetKeyContent returns for this instance.
        /// </summary>
        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        public string[] GetKeyContent()
        {
            return new string[] { m_pathPath };
        }

        #endregion

        #region IXMLExportable Members

        /// <summary>
        /// Only the path is saved; Import passes it back to InitializeContent, which reloads
        /// everything else from the configuration.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement staElem = doc.CreateElement("DBUpdateTransactionContent");
            staElem.SetAttribute("Transaction", m_pathPath);

            return staElem;
        }


        public void Import(XmlElement elem)
        {
            try
            {
                // A missing Transaction attribute or a failing load is wrapped in an XmlException
                // with the cause kept as inner exception.
                InitializeContent(elem.Attributes.GetNamedItem("Transaction").Value);
            }
            catch (Exception e)
            {
                throw new XmlException("An error occured while parsing a DBUpdateTransactionContent object.", e);
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Resolves the destination table schema of the edited path's map, giving a user message
        /// when there is none.
        /// </summary>
        private bool GetDBSchemaInfo(out SELLELIN.valreNo.EditModel.UISchemas.UISchema uiSchema, out string error)
        {
            uiSchema = null;
            error = "";

            uiSchema = AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType);
            if (uiSchema == null)
            {
                error = "No database table was specified for the transaction.\nPlease select a database table.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both CreateEditPathData and the WHERE button use this to get the table schema the WHERE
        /// clause refers to.
        /// </summary>
        private bool GetSchemaInfo(out SELLELIN.valreNo.EditModel.UISchemas.UISchema uiSchema, out string error)
        {
            if (!GetDBSchemaInfo(out uiSchema, out error))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region WhereClause Methods
        /// <summary>
        /// Called by CancelChanges so a WHERE pane does not stay open with entries that were
        /// dropped.
        /// </summary>
        private void CloseWherePane()
        {
            if (m_wherePane != null)
            {
                PaneManager.ClosePane(m_wherePane);
                m_wherePane = null;
            }
        }

        /// <summary>
        /// Opens one WHERE pane at a time, for the current entries and table schema; without a
        /// table schema it shows the error and opens nothing.
        /// </summary>
        private void WhereClauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_wherePane != null)
            {
                m_wherePane.Focus();
                return;
            }

            SELLELIN.valreNo.EditModel.UISchemas.UISchema sdata;
            string error;
            if (!GetSchemaInfo(out sdata, out error))
            {
                AppContainer.ShowMessageBox(error, "Error");
                return;
            }

            m_wherePane = AppContainer.layout.OpenWhereClausePane(whereEntries, sdata);
            m_wherePane.Focus();

            WhereClauseContent content = m_wherePane.Content as WhereClauseContent;
            if (content != null)
            {
                // The pane's events update the WHERE entries and text, and clear m_wherePane when
                // the pane closes.
                content.UpdateWhereClause += UpdateWhereClause;
                content.WhereClausePaneClosing += WhereClausePaneClosing;
            }
        }

        private void WhereClausePaneClosing(object sender, EventArgs e)
        {
            // Clearing the field lets ApplyChanges run again and the button open a new pane.
            m_wherePane = null;
        }

        /// <summary>
        /// Only the local entries and text change here; the path's where schema is rebuilt from
        /// them in CreateEditPathData.
        /// </summary>
        private void UpdateWhereClause(object sender, UpdateWhereClauseEventArgs args)
        {
            whereEntries = args.WhereEntries;
            WhereClause.Text = MessagePath.ConvertWhereEntriesToWhereDisplay(whereEntries);
        }
        #endregion

        #region Host Buttons
        /// <summary>
        /// Runs the same build and checks as ApplyChanges so the preview matches the current edits,
        /// then joins the main SQL with the WHERE template and ORDER BY, separated by spaces. Any
        /// failure, such as a missing table, is shown in a message instead of the SQL.
        /// </summary>
        private void viewSQLButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateEditPathData();

                string sql = null;
                // The main SQL comes from an AsciiSchema template or a DbOperationSchema command;
                // with neither, no dialog is shown.
                var asciiSchema = m_editPath.DestSchema as AsciiSchema;
                if (asciiSchema != null)
                {
                    sql = asciiSchema.Template;
                }
                else
                {
                    var dbSchema = m_editPath.DestSchema as DbOperationSchema;
                    if (dbSchema != null)
                    {
                        sql = dbSchema.SqlCommand;
                    }
                }

                if (sql != null)
                {
                    if (m_editPath.WhereSchema != null)
                    {
                        var whereClauseSchema = m_editPath.WhereSchema as AsciiSchema;
                        if (whereClauseSchema != null)
                        {
                            sql = sql + " " + whereClauseSchema.Template;
                        }
                    }

                    if (m_editPath.Operation != null)
                    {
                        if (!string.IsNullOrEmpty(m_editPath.Operation.OrderBy))
                        {
                            sql = sql + " " + m_editPath.Operation.OrderBy;
                        }
                    }
                    AppContainer.configWindow.OpenTextDialog("View SQL",
                                                             "The following SQL will be sent to the database:",
                                                             sql, null, null, null, true, 450, 0);
                }

            }
            catch (Exception ex)
            {
                AppContainer.ShowMessageBox("Transaction data is not complete.\n" + ex.Message, "Error");
            }
        }

        private void Tags_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenPositionedTagList(tagsButton, this.Host);
        }

        /// <summary>
        /// The three Notify methods are registered with their windows so the fields are cleared
        /// when the user closes them, letting the buttons open new ones.
        /// </summary>
        private void NotifyDBAppSelectManagerClosed()
        {
            m_dbAppSelectManager = null;
        }

        private void NotifyDBTableManagerClosed()
        {
            m_dbTableManager = null;
        }

        private void NotifyTriggerManagerClosed()
        {
            m_triggerManager = null;
        }

        /// <summary>
        /// An open trigger manager is focused and given the current helper, since ReadOnly and
        /// CancelChanges replace m_triggerEditHelper.
        /// </summary>
        private void Trigger_Click(object sender, RoutedEventArgs e)
        {
            if (m_triggerManager != null)
            {
                m_triggerManager.Host.Focus();
                m_triggerManager.SetTriggerHelper(m_triggerEditHelper);
                return;
            }
            m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(triggerButton, this, TransactionManager.TFilter.Auto, m_triggerEditHelper);
            m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
        }

        /// <summary>
        /// Opens one application selector at a time, limited to SQL-only databases and given the
        /// current destination endpoint path.
        /// </summary>
        private void DB_Click(object sender, RoutedEventArgs e)
        {
            if (m_dbAppSelectManager != null)
            {
                m_dbAppSelectManager.Host.Focus();
                return;
            }

            m_dbAppSelectManager = AppContainer.layout.OpenPositionedDBAppSelectManager(dbButton, this, TransactionManager.TFilter.SQLOnlyDB, m_editPath.DestEndpointPath);
            m_dbAppSelectManager.RegisterNotifyClosed(NotifyDBAppSelectManagerClosed);
        }

        /// <summary>
        /// Needs an endpoint of exactly two parts, for example "DbApp\\Ep1", whose first part names
        /// the adapter resolved at "\\Proj\\DbApp"; any other form or a non-database adapter gives
        /// "Invalid Endpoint.".
        /// </summary>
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

            string[] endpointList = SelectedEndpoint.Split(new char[] { '\\' });
            if (endpointList.Length == 2)
            {
                DbAdapter dbAdapter = AppContainer.Config.ResolveAdapter("\\" + AppContainer.Project.Name + "\\" + endpointList[0]) as DbAdapter;
                if (dbAdapter != null)
                {
                    m_dbTableManager = AppContainer.layout.OpenPositionedDBTableManager(dbTableButton, this, dbAdapter);
                    m_dbTableManager.RegisterNotifyClosed(NotifyDBTableManagerClosed);
                    return;
                }
                AppContainer.ShowMessageBox("Invalid Endpoint.", "Error");
            }
            else
            {
                AppContainer.ShowMessageBox("Invalid Endpoint.", "Error");
            }
        }

        /// <summary>
        /// Keeps the opened pane so SetEndpoint and RemoveTable_Click can close it when the table
        /// no longer applies.
        /// </summary>
        private void ShowTable_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedDBTableSchemaPath))
            {
                AppContainer.ShowMessageBox("No database table selected.", "Information");
                return;
            }
            m_tablePane = AppContainer.layout.OpenPositionedDBTablePane(SelectedDBTableSchemaPath, Host);
        }

        /// <summary>
        /// Yes is the default button; on confirmation the output schema items are cleared and any
        /// open table pane is closed.
        /// </summary>
        private void RemoveTable_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the database table associated with this transaction?"
                                    + " All items in the transaction that are related to this database table schema will be removed and disconnected.",
                                   "Confirm Remove Database Table",
                                   MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                DeleteSchema();
                if (m_tablePane != null)
                {
                    m_tablePane.Close();
                    m_tablePane = null;
                }
            }
        }

        /// <summary>
        /// Clears the output side of the map through the view model, empties the selected table,
        /// and clears the view model's undo/redo history afterwards. An open table manager is
        /// closed too.
        /// </summary>
        private void DeleteSchema()
        {
            ClearSchemaAction action = new ClearSchemaAction(m_mapVM, m_mapVM.OutputItemsCol);
            m_mapVM.Execute(action);
            this.SelectedDBTableSchemaPath = "";
            m_mapVM.ClearUndoRedo();

            if (m_dbTableManager != null)
            {
                m_dbTableManager.Host.Close();
                m_dbTableManager = null;
            }

        }
        #endregion


        #region Transaction Map Methods
        /// <summary>
        /// Builds a drop-down under the logic button: Constant and Functoid first, then the
        /// automation schema's input macros and the destination schema's output macros, each group
        /// after a separator only when it has entries. Fixed items carry a string tag and macros
        /// their MacroEntry.
        /// </summary>
        private void LogicBtn_Click(object sender, RoutedEventArgs e)
        {
            // Build the logic dropdown;
            ContextMenu fMenu = new ContextMenu();
            MenuItem fMenuItem = new MenuItem();

            fMenuItem.Header = "Constant";
            fMenuItem.Tag = "Constant";
            fMenuItem.Click += this.LogicSelectComplete;
            fMenu.Items.Add(fMenuItem);
            fMenu.Items.Add(new Separator());

            fMenuItem = new MenuItem();
            fMenuItem.Header = "Functoid";
            fMenuItem.Tag = "Functoid";
            fMenuItem.Click += this.LogicSelectComplete;
            fMenu.Items.Add(fMenuItem);

            // Add Input macros
            UISchema iSchema = AppContainer.Config.AutomationSchema;
            if (iSchema != null)
            {
                Collection<MacroEntry> iList = iSchema.GetInputMacros();

                if (iList.Count > 0)
                {
                    fMenu.Items.Add(new Separator());
                }

                foreach (MacroEntry mac in iList)
                {
                    fMenuItem = new MenuItem();
                    fMenuItem.Header = mac.Name;
                    fMenuItem.Tag = mac;
                    fMenuItem.Click += this.LogicSelectComplete;
                    fMenu.Items.Add(fMenuItem);
                }
            }

            // Add Output Macros
            UISchema oSchema = AppContainer.Config.ResolveUISchema(m_map.DestSchemaPath, m_map.DestSchemaType);

            if (oSchema != null)
            {
                Collection<MacroEntry> oList = oSchema.GetOutputMacros();

                if (oList.Count > 0)
                {
                    fMenu.Items.Add(new Separator());
                }

                foreach (MacroEntry mac in oList)
                {
                    fMenuItem = new MenuItem();
                    fMenuItem.Header = mac.Name;
                    fMenuItem.Tag = mac;
                    fMenuItem.Click += this.LogicSelectComplete;
                    fMenu.Items.Add(fMenuItem);
                }
            }

            fMenu.PlacementTarget = LogicBtn;
            fMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            fMenu.IsOpen = true;
        }

        private void LogicSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // The handler is removed from the chosen item, since a new menu with new items is
            // built on each click.
            mi.Click -= this.LogicSelectComplete;
            string tag = mi.Tag as string;

            // A MacroEntry tag is not a string, so tag is null for macros and they fall through to
            // the last branch.
            if (tag == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
            }
            else if(tag == "Constant")
            {
                // If we are not making a connection to an existing macro, then we will start the
                // process to create a new one.
            m_mapView.Mapper.AddMacro = string.Empty;
                // An empty macro name with AddConstant set tells the mapper to create a new
                // constant.
                m_mapView.Mapper.AddConstant = true;
            }
            else
            {
                MacroEntry mac = mi.Tag as MacroEntry;
                if (mac != null)
                {
                    // If we are making a connection to an existing macro, then fine
                    // tell the mapper what macro to connect to.
                    m_mapView.Mapper.AddMacro = mac.Name;
                    m_mapView.Mapper.AddConstant = false;
                }
            }
        }
        #endregion

        #region Mapper Methods
        /// <summary>
        /// Asks for debug data only when the view model is not already showing it.
        /// </summary>
        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM mvm = this.MapViewModel as UniDirMapVM;
            if (!mvm.ShowingDebug)
            {
                mvm.RequestDebug();
            }
        }
        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            this.MapViewModel.ClearDebug();
        }
        #endregion

        #region Helper Methods
        protected void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Key Events
        /// <summary>
        /// Escape first cancels a logic connection that the map view is making; only when there is
        /// none does the key go to the base handler.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Cancel logic connection
                if (m_mapView.CancelLogicClick())
                {
                    e.Handled = true;
                    return;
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

        #region Transaction Pseudo-Status
        /// <summary>
        /// Opens the trigger and endpoint status panes and marks this transaction's trigger and
        /// endpoint in them.
        /// </summary>
        private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
        {
            ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();
            ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();
            SelectTriggers(triggerPane);
            SelectEndpoints(endpointPane);
        }

        /// <summary>
        /// Looks through the triggers of every project adapter and selects those whose ShortPath is
        /// a key of the helper's current trigger dictionary.
        /// </summary>
        private void SelectTriggers(ViewPane triggerPane)
        {
            List<object> triggerList = new List<object>();
            TriggersStatusContent tsContent = triggerPane.Content as TriggersStatusContent;

            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                XmlDocument doc = new XmlDocument();
                string adapterType = adapter.Export(doc).GetAttribute("Type");

                foreach (SELLELIN.valreNo.EditModel.Trigger trig in adapter.Triggers)
                {
                    if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trig.ShortPath))
                    {
                        triggerList.Add(trig);
                    }
                }
            }
            tsContent.SelectTriggers(triggerList);
        }

        /// <summary>
        /// Uses the endpoint text shown in the status element, whose first part names the adapter.
        /// An adapter with a single endpoint has that endpoint selected; otherwise the endpoint
        /// whose ShortPath equals the full text is chosen. Text with fewer than two parts selects
        /// nothing.
        /// </summary>
        private void SelectEndpoints(ViewPane endpointPane)
        {
            List<object> epList = new List<object>();
            string endpointKey = endpointSelectState.Text;
            string[] endpointKeyArr = endpointKey.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            if (endpointKeyArr.Length > 1)
            {
                AppContainer.Project.Adapters.TryGetValue(endpointKeyArr[0], out Adapter adapter);
                if (adapter?.Endpoints.Count == 1)
                {
                    epList.Add(adapter.Endpoints[0]);
                }
                else if (adapter != null)
                {
                    foreach (var ep in adapter.Endpoints)
                    {
                        if (ep.ShortPath == endpointKey)
                        {
                            epList.Add(ep);
                            break;
                        }
                    }
                }
            }

            (endpointPane.Content as EndpointsStatusContent)?.SelectEndpoints(epList);
        }
        #endregion
    }
}
