using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.Tools.Services;
using SELLELIN.Tools;
using SELLELIN.Controls.ViewPaneLibrary;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Content for an application get-data transaction: a message path with a destination endpoint,
    /// a return endpoint, triggers and the return map between schemas.
    /// </summary>
    public partial class AppGetDataTransactionContent : ConfigToolContent, IEditableContent, ITransaction, INotifyPropertyChanged
    {
        /// <summary>
        /// Display string indicating nothing selected.
        /// </summary>
        public const string Unselected = "Unselected";

        /// <summary>
        /// Display string indicating multiple triggers selected.
        /// </summary>
        public const string Multiple = "Multiple";

        #region Member Variables
        private string m_pathName;      // The selected message path: null if new path content
        private string m_pathPath;      // The selected message path path: null if new path content
        private MessagePath m_editPath; // The message path being edited: null if viewing, not null while editing
        private Map m_map;              // The selected map

        // Map interface resources
        private UniDirMapVM m_mapVM;                        // The map configuration view model
        private MapView m_mapView;                          // The map view host
        private List<Lock> m_locks;                         // Locks acquired when editing

        // Shared edit helpers:
        private TriggerEditHelper m_triggerEditHelper;   // Contains the content specific edit controls
        #endregion

        private MessagePathType m_mpType = MessagePathType.GetData;
        private string selectedTrigger;
        private string selectedEndpoint;
        private string selectedReturnEndpoint;
        private string selectedSchemaPath = "";

        /// <summary>
        /// Accessor for the message path object.
        /// </summary>
        public MessagePath Path
        {
            get { return m_editPath; }
        }

        /// <summary>
        /// Accessor for the map view model.
        /// </summary>
        public UniDirMapVM MapViewModel
        {
            get { return m_mapVM; }
        }

        /// <summary>
        /// Accessor for the map view.
        /// </summary>
        public MapView MapView
        {
            get { return m_mapView; }
        }

        /// <summary>
        /// Trigger to bind to the main window.
        /// </summary>
        public string SelectedTrigger
        {
            get
            {
                return selectedTrigger;
            }
            set
            {
                selectedTrigger = value;
                if (triggerSelectState != null)
                {
                    triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedTrigger");
            }
        }

        /// <summary>
        /// Endpoint to bind to the main window.
        /// </summary>
        public string SelectedEndpoint
        {
            get
            {
                return selectedEndpoint;
            }
            set
            {
                selectedEndpoint = value;
                if(endpointSelectState != null)
                {
                    endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedEndpoint");
                OnPropertyChanged("IsEndpointSelected");
            }
        }
        
        public bool IsEndpointSelected
        {
            get
            {
                if (m_readonly)
                    return false;
                // Splits on backslash: a value with at least one separator (for example
                // "Adapter\Endpoint") counts as selected, while the Unselected marker has none.
                // Throws if the endpoint is null. Always false while the content is read-only.
                return selectedEndpoint.Split('\\').Length > 1;
            }
        }
        /// <summary>
        /// Return endpoint to bind to the main window.
        /// </summary>
        public string SelectedReturnEndpoint
        {
            get
            {
                return selectedReturnEndpoint;
            }
            set
            {
                selectedReturnEndpoint = value;
                if(returnEndpointSelectState != null)
                {
                    returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint) || selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedReturnEndpoint");
                OnPropertyChanged("IsReturnEndpointSelected");
            }
        }

        public bool IsReturnEndpointSelected
        {
            get
            {
                if (m_readonly)
                    return false;
                // Same rule as IsEndpointSelected, applied to the return endpoint: selected means
                // at least two backslash-separated parts, and false while read-only.
                return selectedReturnEndpoint.Split('\\').Length > 1;
            }
        }

        /// <summary>
        /// Schema path retrieved from returnMap to bind to the main window
        /// </summary>
        public string SelectedSchemaPath
        {
            get
            {
                return selectedSchemaPath;
            }
            set
            {
                selectedSchemaPath = value;
                OnPropertyChanged("IsSchemaSelected");
            }
        }

        public bool IsSchemaSelected
        {
            get
            {
                return !string.IsNullOrEmpty(selectedSchemaPath);
            }
        }
        public AppGetDataTransactionContent()
        {
            // Setting the properties before InitializeComponent leaves the state text blocks null,
            // so the colour checks are skipped here and applied in UserControl_Loaded.
            SelectedEndpoint = AppGetDataTransactionContent.Unselected;
            SelectedTrigger = AppGetDataTransactionContent.Unselected;
            SelectedReturnEndpoint = AppGetDataTransactionContent.Unselected;
            InitializeComponent();
        }

        #region ConfigToolContent Implementation
        /// <summary>
        /// Called when content is created new: And participates in the new User Control object creation process.
        /// </summary>
        public void InitializeNewContent()
        {
            // Transaction members:
            m_pathName = null;  // Signal new path content
            m_pathPath = null;
            m_editPath = null;

            // Map Protocol definition:
            m_map = new Map(AppContainer.Project);

            // Common to init-existing and init-new operations:
            CommonInit();

            // Attach the default output schema to the selected map:
            SetSchemaAction sma = new SetSchemaAction(m_mapVM, AppContainer.Config.AutomationSchema, m_mapVM.OutputItemsCol);
            sma.Do();
            m_map.SrcSchemaPath = m_mapVM.OutputSchema.Path;
            m_map.SrcSchemaType = m_mapVM.OutputSchema.SchemaType;
        }

        /// <summary>
        /// Called when content object is created for an existing primitive within the project.
        /// </summary>
        /// <param name="path">The existing primitive's path parameter.</param>
        public void InitializeContent(string path)
        {
            // Validate path for MessagePath;
            m_pathPath = path;
            m_editPath = AppContainer.Config.ResolveMessagePath(path);
            if (m_editPath != null)
            {
                m_pathName = m_editPath.Name;
                m_map = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);

                //Transaction input.
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                
                // Goes through ReturnMap rather than the map resolved above. The schema buttons
                // rely on IsSchemaSelected, which is driven from this value.
                SelectedSchemaPath = m_editPath.ReturnMap.SrcSchemaPath;
                
                //Transaction output.
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;



            }
            else
            {
                m_pathName = null;

                // Map Protocol definition:
                m_map = new Map(AppContainer.Project);
            }

            // Initialize appropriate edit helpers:
            m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
            // Trigger display state is rebuilt from the helper's dictionary: no entries gives
            // Unselected, one entry gives its key, more gives Multiple.
            SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

            // Common to init-existing and init-new operations:
            CommonInit();
        }

        /// <summary>
        /// Common initialization regardless of content purpose: init existing, init new, copy new, etc.
        /// </summary>
        private void CommonInit()
        {
            // Create the map user control and share the map view model with it.  Attach widget action 
            // handlers to obtain info for the mapVM object:
            m_mapView = new MapView();

            // CommonInit replaces the map view and view model each time it runs, so anything wired
            // to an earlier view model is left behind.
            m_mapVM = new UniDirMapVM(AppContainer.Config, true, false) { SchemaUndefinedDrop = false};

            m_mapView.SetDataContext(m_mapVM);
            m_mapVM.Dispatcher = this.Dispatcher;

            // Setup mapping context/scope references:
            m_mapVM.Appliance = AppContainer.CurAppliance;
            // Scope is null for new content until ApplyChangesComplete supplies the saved path.
            m_mapVM.Scope = m_pathPath;

            // Connect view notification pipeline to the view model:
            m_mapVM.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            m_mapVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();

            // Load the map data into it:
            m_mapVM.Load(m_map);

            // Place the content into the pane:
            map.Content = m_mapView;

            // Bind the content-pane to this "code behind" content class.  Control tree is bound to the contents when the control tree is loaded.
            DataContext = this;
        }

        /// <summary>
        /// Called when this item is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Explicitly set Foreground
            if(triggerSelectState != null)
                triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            if (endpointSelectState != null)
                endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            if (returnEndpointSelectState != null)
                returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint) || selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
        }

        /// <summary>
        /// Called when this item is unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender,  RoutedEventArgs e)
        {
        }
        
        public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType)
        {
            if (selectedEndpointOpts.Equals(Unselected))
            {
                if(filterType == TransactionManager.TFilter.IT)
                {
                    // An empty path and a null endpoint together mark "no endpoint".
                    // ValidateEntries rejects the empty destination path when changes are applied.
                    m_editPath.DestEndpointPath = "";
                    m_editPath.DestEndpoint = null;
                    SelectedEndpoint = selectedEndpointOpts;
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
                // The display form is stored in the Selected* property, and the full path in the
                // message path. The resolved endpoint object is filled in later by
                // CreateEditPathData.
                string selectedEndpointPath = AppContainer.GetFullPath(selectedEndpointOpts);
                if(filterType == TransactionManager.TFilter.IT)
                {
                    m_editPath.DestEndpointPath = selectedEndpointPath;
                    SelectedEndpoint = selectedEndpointOpts;
                }
                else
                {
                    m_editPath.ReturnEndpointPath = selectedEndpointPath;
                    SelectedReturnEndpoint = selectedEndpointOpts;
                }
            }
        }

        public void SetTrigger(Dictionary<string, string> triggerDict)
        {
            if (triggerDict.Count == 0)
                SelectedTrigger = Unselected;
            else if (triggerDict.Count == 1)
            {
                // With exactly one entry, this takes its key without going through an index.
                var td = triggerDict.GetEnumerator();
                td.MoveNext();
                var td_pair = td.Current;
                SelectedTrigger = td_pair.Key;
            }
            else
                SelectedTrigger = Multiple;
        }

        public void SetSchema(string schemaPath, TransactionManager.SType type)
        {
            UISchema newSchema = AppContainer.Config.ResolveUISchema(schemaPath);
            if (newSchema != null)
            {
                //Set Input vs. Output Schema
                SetSchemaAction sa = new SetSchemaAction(m_mapVM, newSchema, m_mapVM.InputItemsCol);
                sa.Do();
                SelectedSchemaPath = schemaPath;
                // The source schema on the map has to follow the view model's input schema.
                // ValidateSchemas resolves this path and type when changes are applied.
                m_map.SrcSchemaPath = m_mapVM.InputSchema.Path;
                m_map.SrcSchemaType = m_mapVM.InputSchema.SchemaType;
            }
        }

        #endregion

        #region ConfigToolContent overrides

        private ViewPane m_host;           // The ViewPane hosting this content

        public ViewPane Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
                // Each assignment adds another handler. pane_Closed removes only one of them.
                m_host.Closed += pane_Closed;
            }
        }

        void pane_Closed(object sender, RoutedEventArgs e)
        {
            // Unhooks first, so a repeated Closed event does not run the cleanup twice.
            m_host.Closed -= pane_Closed;
            // Every helper pane this content opened is closed and its reference cleared, so a
            // reopened content starts with no stale managers.
            m_triggerEditHelper.CloseTriggerLinkEdit();
            if (m_dbAppSelectManager != null)
            {
                m_dbAppSelectManager.Host.Close();
                m_dbAppSelectManager = null;
            }
            if (m_triggerManager != null)
            {
                m_triggerManager.Host.Close();
                m_triggerManager = null;
            }
            if(m_endpointManager != null)
            {
                m_endpointManager.Host.Close();
                m_endpointManager = null;
            }
            if (m_schemaManager != null)
            {
                m_schemaManager.Host.Close();
                m_schemaManager = null;
            }
            AppContainer.layout.CloseFunctoidToolbox();
            AppContainer.layout.CloseTagLists();
            AppContainer.layout.CloseSchemaPanes();
        }

        /// <summary>
        /// Backing field for the read-only property.
        /// </summary>
        private bool m_readonly = true;

        /// <summary>
        /// Called when a content user object should allow/disallow editing.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                 return m_readonly;
            }
            set
            {
                m_readonly = value;
                PathName.IsEnabled = !m_readonly;
                returnEndpointButton.IsEnabled = !m_readonly;
                appButton.IsEnabled = !m_readonly;
                tagsButton.IsEnabled = !m_readonly;
                triggerButton.IsEnabled = !m_readonly;
                showSchemaButton.IsEnabled = !m_readonly;
                removeSchemaButton.IsEnabled = !m_readonly;
                ignoreResponseButton.IsEnabled = !m_readonly;
                // Entering edit mode. Existing data is cloned, so edits never touch the resolved
                // project object until the command runs. New content gets a fresh path instead.
                if (!m_readonly)
                {
                    bool bNew;
                    // Edit map content data:
                    if (m_editPath != null)
                    {
                        // Existing message path: clone for edit:
                        m_editPath = m_editPath.Clone() as MessagePath;
                        SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                        SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                        bNew = false;
                    }
                    else
                    {
                        // New message path: no cloning, must set some default properties for new: Including the name:
                        m_editPath = new MessagePath(AppContainer.Project);
                        m_editPath.Type = m_mpType;
                        // Generates a unique "AppGetData..." name by checking names already used
                        // in the project. The map takes the same name.
                        m_editPath.Name = StringUtility.GetUniqueName("AppGetData", AppContainer.Project.CheckForMessagePathNameUsed);
                        m_map.Name = m_editPath.Name;
                        
                        // Reset to signal new:
                        SelectedEndpoint = AppGetDataTransactionContent.Unselected;
                        
                        // Configure with the current automation adapter:
                        Adapter autoAdp = AppContainer.Config.ResolveAdapter(AppContainer.GetFullPath("Automation"));
                        // A new path defaults its return endpoint to the first endpoint of the
                        // adapter named "Automation". Without one, the return endpoint is left
                        // Unselected and validation will fail.
                        if (autoAdp != null && autoAdp.Endpoints.Count > 0)
                        {
                            SelectedReturnEndpoint = autoAdp.Endpoints[0].ShortPath;
                            string returnEndpointPath = AppContainer.GetFullPath(SelectedReturnEndpoint);
                            m_editPath.ReturnEndpointPath = returnEndpointPath;
                            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(returnEndpointPath);
                        }
                        else
                        {
                            SelectedReturnEndpoint = AppGetDataTransactionContent.Unselected;
                        }

                        // Return edit status:
                        bNew = true;
                    }

                    // Might not have changed, but signal just in case for updates in other areas of this view, like data binding:
                    OnPropertyChanged("Path");

                    // Then Initialize edit helpers with the edit data, or with new data: Null edit path has non-null default values
                    m_triggerEditHelper = new TriggerEditHelper(m_editPath, bNew);
                    // The helper must be rebuilt from the clone or new path, so trigger edits
                    // apply to the data being edited.
                    SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

                    // Map edits are grouped from this point until EndEdit, in
                    // ApplyChangesComplete, or CancelEdit, in CancelChanges.
                    m_mapVM.EditBehavior.BeginEdit();

                    // Bind the underlying data:
                    DataContext = this;
                }
            }
        }

        /// <summary>
        /// Obtains mutual exclusion locks and returns them to the AppController.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            // Clear any pre-existing locks:
            m_locks = new List<Lock>();

            // Create and add locks required to perform a transaction edit:
            m_locks.Add(new Lock(LockType.MessagePath, m_pathPath));

            // Holds exactly one lock, and ApplyChanges hands over m_locks[0] as that lock. The
            // path is null for new content.
            return m_locks;
        }
        private void ValidateSchemas()
        {
            //Check that message transactions contain automation and agent schemas
            if (AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath,m_editPath.ReturnMap.SrcSchemaType) == null)
                throw new ValidationException("The source schema for the inbound map '" + m_editPath.ReturnMap.Name + "' does not exist.");
            
            // Both ends of the return map must resolve to a schema of the stored path and type.
            if (AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType) == null)
                throw new ValidationException("The destination schema for the inbound map '" + m_editPath.ReturnMap.Name + "' does not exist.");
        }
        private void ValidateBiDirectionalEntries()
        {

            if (string.IsNullOrEmpty(m_editPath.ReturnEndpointPath))
                throw new ItemExistsException("No return endpoint has been specified for this message path.");

            // The return endpoint must be non-empty and must resolve. The return map path is also
            // required.
            if (AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath) == null)
                throw new ItemExistsException("The specified return endpoint does not exist.");

            if (string.IsNullOrEmpty(m_editPath.ReturnMapPath))
                throw new ItemExistsException("No return map has been specified for this message path.");


        }

        /// <summary>
        /// Validates all entries within the data for this content object and throws verbose error messages if incorrect.
        /// </summary>
        private void ValidateEntries()
        {
            // Scope check: Must be a valid name:
            if (string.IsNullOrEmpty(m_editPath.Name))
                throw new MissingNameException("No message path name specified.");

            // Must not exist if new name or pathName is null, but may already exist if not new name:
            if ((m_editPath.Name != m_pathName) && AppContainer.Config.ResolveMessagePath(m_editPath.Path) != null)
                throw new ItemExistsException("A message path with the specified name already exists.");

            // Scope check: An endpoint is required:
            if (String.IsNullOrEmpty(m_editPath.DestEndpointPath))
                throw new ItemExistsException("No endpoint has been specified for this message path.");

            // Scope check: Must exist if specified:
            if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
                throw new ItemExistsException("The specified destination endpoint does not exist.");

            // This transaction kind always returns data, so it is marked bidirectional before the
            // return-side checks run.
            m_editPath.IsBidirectional = true;
            ValidateBiDirectionalEntries();
        }

        /// <summary>
        /// Called when the data is to be applied to the underlying data context: returns the EditCommand with complete edit data.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            // Resets the flag before building the command, so ExportEditableObject goes back to
            // exporting full data.
            m_triggerEditHelper.TriggerLinksChanged = false;
            // Create a data obj to hold the configuration information: This will be used to create a command later:
            CreateEditPathData();

            // See below:
            if (!string.IsNullOrEmpty(m_pathName))
            {
                // EDIT_OBJECT: Create edit data object, cache the real one for later comparisons, and create the edit command:
                MessagePath realPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
                // Setting this flag before constructing the command makes the edit command skip
                // recording a "new" undo action.
                m_editPath.IsValid = true;        // Do this here to avoid creating a New undo action in EditMessagePathCommand
                EditMessagePathCommand cmd = new EditMessagePathCommand(AppContainer.Config, realPath.Project.Name, realPath, m_editPath);

                // Hands the path lock to the command's UI-managed locks. m_locks[0] is the
                // MESSAGE_PATH lock from AcquireLocks.
                if (m_locks != null)
                    cmd.MoveLockToUIManagedLocks(m_locks[0]);
                
                // Create the command and return it:
                return CreateEditCommand(cmd, false);
            }
            // else

            // NEW_OBJECT: Create new Edit Command, add new command, update IF to reference the new command as a result of executing this one:
            CreateMessagePathCommand createCmd = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editPath);

            // New content: a create command is used because there is no existing path to diff
            // against.
            return CreateEditCommand(createCmd, true);
        }

        /// <summary>
        /// Populates the m_editPath object with the latest configuration data from the UI window.
        /// </summary>
        private void CreateEditPathData()
        {
            // Make sure fields are valid: Cannot use normal validation due to hidden controls in the window.
            string msg;
            // The name is checked through its binding error first. Any other invalid input is
            // reported by ValidateEntries below.
            if (IsInvalidFields(out msg))
                throw new ValidationException(msg);

            // Name the map lazily: 
            m_mapVM.Name = m_editPath.Name;

            // Create map data: 
            m_map = m_mapVM.GetEditedMap();

            // Create the message path:
            m_editPath.ReturnMap = m_map;
            // The return map path is set to the message path's own path, tying the map to its
            // path.
            m_editPath.ReturnMapPath = m_editPath.Path;

            // Set the endpoint resolved path and then create the path:
            m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath);
            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath);

            // Name the map same as path.
            m_map.Name = m_editPath.Name;

            // Additional validation to produce verbose warnings:
            ValidateEntries();

            // Validate schemas
            ValidateSchemas();

            // Default order number:
            int nOrderNum = 0;

            // Output schema created before Operation because of Macro scope:
            m_editPath.CreateOutputSchema(nOrderNum, AppContainer.Config, true);
            // The output schema must exist before CreateOperation, because of macro scope. Order
            // number 0 is the default.
            m_editPath.CreateOperation();
        }

        /// <summary>
        /// Creates a composite edit command given the map allowing derived content modification, and the path command given.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="bNewPath"> 
        /// True means creating new messagepath.
        /// </param>

        private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            // Order of commands: map edits first, then trigger edits, then the path command.
            CompositeEditCommand composite = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            // Add the map edits IF derived from single modification: MUST COME FIRST IF FROM MULTIPLE MODIFICATIONS:
            composite.AddCommand(m_mapVM.GetMapEdits(m_map, bNewPath));

            composite.AddCommand(m_triggerEditHelper.AddTriggerEdits());
            // Add the command given to the composite and return it:
            composite.AddCommand(cmd);
            return composite;
        }



        /// <summary>
        /// Called when the changes have been successfully applied to the underlying data model.  Switches the content for edit
        /// back to view, an refreshes any data that needs refreshing.
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            // Re-cache the data.  Do NOT reresolve map - it has been resolved during the edit:
            m_pathName = m_editPath.Name;
            // Re-caches name and path, since a rename changes both. Scope is updated so the map
            // model follows the new path.
            m_pathPath = m_editPath.Path;
            m_mapVM.Scope = m_pathPath;                                  // Tell the model that it may need mapping task changes on the controller: Could have been a rename.

            // Resolve message path because the edit was not applied directly to it:
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);

            //Reset data context to refresh bindings to new data content
            DataContext = this;

            // Enable undo/redo
            m_mapVM.EditBehavior.EndEdit();

            if (m_host != null)
            {
                // The title uses the path that was just saved.
                m_host.Title = "Transaction: " + m_pathPath;
            }

            // Returns the same locks that were acquired, so the controller can release them.
            return m_locks;
        }

        /// <summary>
        /// Called when the changes cannot or should not be applied to the underlying data model.  Switches the content for editor
        /// back to view and reverts any changes to the underlying data model.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            // Cache the data (cannot reresolve with no edits having been made).
            m_triggerEditHelper.TriggerLinksChanged = false;
            // Drops pending map edits and refreshes the view. The stored path is then re-resolved,
            // because the clone is discarded.
            m_mapVM.EditBehavior.CancelEdit();
            m_mapVM.OnRequestUpdate();

            // Reset to original in case changes being folded between multiple content: Don't replace with edited path since no edits made.
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            OnPropertyChanged("Path");

            if (m_editPath != null)
            {
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedSchemaPath = m_editPath.ReturnMap.SrcSchemaPath;
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
                SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
            else
            {
                SelectedEndpoint = AppGetDataTransactionContent.Unselected;
                SelectedSchemaPath = "";
                SelectedReturnEndpoint = AppGetDataTransactionContent.Unselected;
                SelectedTrigger = AppGetDataTransactionContent.Unselected;
            }

            DataContext = this;

            // Return the locks that was acquired, since it may need to be released by a controller:
            return m_locks;
        }

        /// <summary>
        /// Called to update the information contained in the view in case it has become stale: This message is sent even if user has edits pending.
        /// </summary>
        public override void RefreshContents()
        {
            // This code executes when the user manually refreshes the tree view (doubeleft button on message path).
            if (m_readonly && m_editPath != null)
            {
                //User must first cancel changes to edit anything else.
                m_map = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);
                // Reloads only while read-only, so pending edits are never overwritten by a
                // refresh.
                m_mapVM.Load(m_map);
                m_mapVM.OnRequestUpdate();
            }
        }

        /// <summary>
        /// Sets focus to the path name control (necessary after success/cancel swaps view back to readonly: Control still in transient state).
        /// </summary>
        public void GetObjectFocus()
        {
            PathName.Focus();
            PathName.SelectAll();
        }

        /// <summary>
        /// Indicates what help screen will be shown.
        /// </summary>
        public int GetContextHelpID() { return SELLELIN.HelpInterface.ContextIDs.Get_Data_Transaction; }
        #endregion

        #region IConfigToolCommand
        /// <summary>
        /// Exports the current editable object for reloading persistently.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            // When trigger links have changed, a bare "Changed" element is exported once instead
            // of the full data. The flag is cleared so the next export is complete.
            if (m_triggerEditHelper.TriggerLinksChanged)
            {
                m_triggerEditHelper.TriggerLinksChanged = false;
                return xmlDoc.CreateElement("Changed");
            }
            // else
            XmlElement configElem = xmlDoc.CreateElement("GetDataTransaction");
            configElem.SetAttribute("Name", Name);

            //Appliance data handled by ConfigTool.

            // Map Protocol definition:
            configElem.AppendChild(m_editPath.ReturnMap.Export(xmlDoc));

            // Message path data:
            configElem.AppendChild(m_editPath.Export(xmlDoc));

            return configElem;
        }

        /// <summary>
        /// Validation routine for child controls/settings.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            // Test the name separately: All fields validation is short circuited and can test only part of the fields if first in the sequence is incorrect.
            BindingExpression be = PathName.GetBindingExpression(TextBox.TextProperty);
            // The name binding uses ValidatesOnExceptions, so a setter exception shows up here as
            // the binding error.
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
        /// Returns an array of 1 element, the key content.  Format: {path}
        /// </summary>
        public string[] GetKeyContent()
        {
            // Only one element: Just the path - The old name code is gone:
            return new string[] { m_pathPath };
        }

        /// <summary>
        /// Create a key string from a path.  See above for information on the resulting structure.
        /// </summary>
        public static string[] CreateKeyContent(string path)
        {
            // Key format is a single element, the path, matching GetKeyContent.
            return new string[] { path };
        }

        /// <summary>
        /// If / when we can ever create new path mode, this will be modified to save it properly
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("AppGetDataTransactionContent");
            elem.SetAttribute("Transaction", m_pathPath);
            return elem;
        }

        /// <summary>
        /// Imports the data related to this transaction and makes it visible.  Called from persistent load, which happens prior
        /// to any other editing.  The import expects an existing tree, meaning a message path exists and can be resolved.  
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                // Any failure, such as a missing Transaction attribute, is rethrown as an
                // XmlException with the cause kept.
                InitializeContent(elem.Attributes.GetNamedItem("Transaction").Value);
            }
            catch (Exception e)
            {
                // Transate exceptions to Xml exceptions to indicate that import failed:
                throw new XmlException("An error occured while parsing a AppGetDataTransactionContent object.", e);
            }
        }
        #endregion

        #region Event Handlers for UI
        void Tags_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenPositionedTagList(tagsButton, Host);
        }
        DBAppSelectManager m_dbAppSelectManager = null;
        private void NotifyDBAppSelectManagerClosed()
        {
            m_dbAppSelectManager = null;
        }

        TriggerManager m_triggerManager = null;
        private void NotifyTriggerManagerClosed()
        {
            m_triggerManager = null;
        }
        SchemaManager m_schemaManager = null;
        private void NotifySchemaManagerClosed()
        {
            m_schemaManager = null;
        }
        EndpointOptsManager m_endpointManager = null;

        private void NotifyEndpointManagerClosed(string adapter)
        {
            m_endpointManager = null;
        }
        void Trigger_Click(object sender, RoutedEventArgs e)
        {
            if (m_triggerManager != null)
            {
                m_triggerManager.Host.Focus();
                m_triggerManager.SetTriggerHelper(this.m_triggerEditHelper);
            }
            else
            {
                // Only one trigger manager is kept. A second click focuses it and re-passes the
                // current helper, since the helper is rebuilt on each edit start.
                m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(triggerButton, this, TransactionManager.TFilter.Auto, m_triggerEditHelper);

                m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
            }
        }

        void App_Click(object sender, RoutedEventArgs e)
        {
            if (m_dbAppSelectManager != null)
            {
                m_dbAppSelectManager.Host.Focus();
            }
            else
            {
                // Destination (IT filter) endpoint picker. It reports back through SetEndpoint.
                m_dbAppSelectManager = AppContainer.layout.OpenPositionedDBAppSelectManager(appButton, this, TransactionManager.TFilter.IT, m_editPath.DestEndpointPath, false);
                m_dbAppSelectManager.RegisterNotifyClosed(NotifyDBAppSelectManagerClosed);
            }
        }
        void ReturnEndpoint_Click(object sender, RoutedEventArgs e)
        {
            if (m_endpointManager != null)
            {
                m_endpointManager.Host.Focus();
            }
            else
            {
                // The return endpoint picker uses the Auto filter, which SetEndpoint treats as the
                // return side.
                m_endpointManager = AppContainer.layout.OpenPositionedEndpointManager(returnEndpointButton, this, TransactionManager.TFilter.Auto, m_editPath.ReturnEndpointPath, null);
                m_endpointManager.RegisterNotifyClosed(NotifyEndpointManagerClosed);
            }
        }

        void Schema_Click(object sender, RoutedEventArgs e)
        {
            if (m_schemaManager != null)
            {
                m_schemaManager.Host.Focus();
            }
            else
            {
                m_schemaManager = AppContainer.layout.OpenPositionedSchemaManager(schemaButton, this, TransactionManager.SFilter.ANY, TransactionManager.SType.RETURN);
                m_schemaManager.RegisterNotifyClosed(NotifySchemaManagerClosed);
            }
        }

        ViewPane m_schemaPane = null;

        void ShowSchema_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(SelectedSchemaPath))
            {
                m_schemaPane = AppContainer.layout.OpenPositionedSchemaPane(SelectedSchemaPath, Host);
            }
            else
            {
                AppContainer.ShowMessageBox("No schema selected.", "Information");
            }
        }

        void RemoveSchema_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the schema associated with this transaction? All items in the transaction that are related to this schema will be removed and disconnected.",
                                             "Confirm Remove Schema",
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Question,
                                             MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                // The schema clear runs through the view model and undo history is then cleared,
                // so the removal cannot be undone. The schema manager and schema pane are closed
                // because they refer to the removed schema.
                ClearSchemaAction csa = new ClearSchemaAction(m_mapVM, m_mapVM.InputItemsCol);
                this.m_mapVM.Execute(csa);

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
        /// Opens the logic entry selection menu.
        /// </summary>
        void LogicBtn_Click(object sender, RoutedEventArgs e)
        {
            // Start popup selection for logic operations menu:
            ContextMenu menu = new ContextMenu();
            MenuItem mi = new MenuItem();

            mi.Header = "Constant";
            mi.Tag = "Constant";
            mi.Click += LogicSelectComplete;
            menu.Items.Add(mi);

            menu.Items.Add(new Separator());

            mi = new MenuItem();
            mi.Header = "Functoid";
            mi.Tag = "Functoid";
            mi.Click += LogicSelectComplete;
            menu.Items.Add(mi);

            // Input macros come from the map's source schema, and output macros from the
            // automation schema. A separator is added only when a group is non-empty.
            UISchema input = AppContainer.Config.ResolveUISchema(m_map.SrcSchemaPath, m_map.SrcSchemaType);
            if (input != null)
            {
                Collection<MacroEntry> inMacros = input.GetInputMacros();
                if (inMacros.Count > 0)
                    menu.Items.Add(new Separator());
                foreach (MacroEntry macro in inMacros)
                {
                    mi = new MenuItem();
                    mi.Header = macro.Name;
                    mi.Tag = macro;
                    mi.Click += LogicSelectComplete;
                    menu.Items.Add(mi);
                }
            }

            UISchema output = AppContainer.Config.AutomationSchema;
            if (output != null)
            {
                Collection<MacroEntry> outMacros = output.GetOutputMacros();
                if (outMacros.Count > 0)
                    menu.Items.Add(new Separator());
                foreach (MacroEntry macro in outMacros)
                {
                    mi = new MenuItem();
                    mi.Header = macro.Name;
                    mi.Tag = macro;
                    mi.Click += LogicSelectComplete;
                    menu.Items.Add(mi);
                }
            }

            menu.PlacementTarget = LogicBtn;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Called when logic operation is chosen from the menu.
        /// </summary>
        private void LogicSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // Each item unhooks itself when clicked. A new menu and new items are built on every
            // open.
            mi.Click -= LogicSelectComplete;

            string functoid = mi.Tag as string;
            // The tag tells the item kinds apart: the strings "Functoid" and "Constant", or a
            // MacroEntry for a macro.
            if (functoid == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
                return;
            }
            if (functoid == "Constant")
            {
                m_mapView.Mapper.AddMacro = "";
                m_mapView.Mapper.AddConstant = true;
                return;
            }
            MacroEntry macro = mi.Tag as MacroEntry;
            if (macro != null)
            {
                m_mapView.Mapper.AddMacro = macro.Name;
                m_mapView.Mapper.AddConstant = false;
            }
        }

        #region View Model Bindings
        public event PropertyChangedEventHandler PropertyChanged;

        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM vm = this.MapViewModel;
            if (!vm.ShowingDebug)
                vm.RequestDebug();
        }

        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            this.MapViewModel.ClearDebug();
        }
        #endregion

        #endregion
        #region INotifyPropertyChanged
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion
        #region Overrides

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape first cancels a pending logic click in the map. Only if nothing was
                // pending does it fall through to the base handling.
                if (m_mapView.CancelLogicClick())
                {
                    e.Handled = true;
                    return;
                }
                else
                    base.OnKeyDown(e);
            }
            else
                base.OnKeyDown(e);
        }

        private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
        {
            ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();
            ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();
            SelectTriggers(triggerPane);
            SelectEndpoints(endpointPane);
        }

        private void SelectTriggers(ViewPane triggerPane)
        {
            List<object> selectionList = new List<object>();
            TriggersStatusContent presentation = triggerPane.Content as TriggersStatusContent;
            foreach (Adapter adapter in AppContainer.Project.Adapters)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement elem = adapter.Export(doc);
                string adapterType = elem.GetAttribute("Type");

                foreach (Trigger trigger in adapter.Triggers)
                {
                    // Triggers in the status pane are matched against the helper's dictionary by
                    // short path.
                    if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                        selectionList.Add(trigger);
                }
            }

            presentation.SelectTriggers(selectionList);
        }

        private void SelectEndpoints(ViewPane endpointPane)
        {
            List<object> selectionList = new List<object>();
            string endpointDisplayPath = endpointSelectState.Text;

            // The first segment of the displayed endpoint names the adapter. An adapter with a
            // single endpoint selects it directly. Otherwise the endpoint whose short path equals
            // the full display text is selected.
            string[] endpointSplit = endpointDisplayPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (endpointSplit.Length > 1)
            {
                Adapter adapter;
                AppContainer.Project.Adapters.TryGetValue(endpointSplit[0], out adapter);
                if (adapter?.Endpoints.Count == 1)
                {
                    selectionList.Add(adapter.Endpoints[0]);
                }
                else if (adapter != null)
                {
                    foreach (Endpoint endpoint in adapter.Endpoints)
                    {
                        if (endpoint.ShortPath == endpointDisplayPath)
                        {
                            selectionList.Add(endpoint);
                            break;
                        }
                    }
                }
            }
            EndpointsStatusContent presentation = endpointPane.Content as EndpointsStatusContent;
            presentation?.SelectEndpoints(selectionList);
        }
        #endregion
    }
}
