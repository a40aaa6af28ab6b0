/*
 * Provides a WPF editor for one bidirectional message path, which pairs an outgoing map into a
 * destination endpoint with a return map back from a return endpoint. Each map gets its own
 * UniDirMapVM and MapView, built in CommonInit after InitializeContent or InitializeNewContent has
 * resolved or created the Map objects. Setting ReadOnly to false switches to editing. It clones
 * the stored MessagePath, or builds a new one, and calls BeginEdit on both map view models. While
 * editing, popup managers report user choices back through SetEndpoint, SetTrigger and SetSchema,
 * which write into that working copy. ApplyChanges validates the copy and packages map, trigger
 * and path edits into one composite command. ApplyChangesComplete or CancelChanges then ends the
 * edit and re-resolves the stored path from the configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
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
using Schemas = SELLELIN.valreNo.EditModel.Schemas;
using UISchemas = SELLELIN.valreNo.EditModel.UISchemas;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public partial class AppBiDirTransactionContent : ConfigToolContent, IEditableContent, ITransaction, 
        INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholder shown when nothing is chosen. The selection setters and SetEndpoint compare
        /// against it by value, and the status text turns red while it is shown.
        /// </summary>
        public const string Unselected = "Unselected";
        /// <summary>
        /// Shown by SetTrigger when the trigger dictionary holds two or more entries, because no
        /// single trigger name can be displayed.
        /// </summary>
        public const string Multiple = "Multiple";

        /// <summary>
        /// Declared with new, so OnPropertyChanged below raises this event rather than the one
        /// inherited from the base class. Handlers attached through a base-class reference do not
        /// receive these notifications.
        /// </summary>
        public new event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Name of the path as stored in the configuration. A null or empty value makes
        /// ApplyChanges build a create command instead of an edit command. ApplyChangesComplete
        /// sets it after a successful save.
        /// </summary>
        private string? m_pathName;
        /// <summary>
        /// Configuration path used as the key for resolving the message path, for the lock, for map
        /// scope, for the pane title and for Export.
        /// </summary>
        private string? m_pathPath;
        /// <summary>
        /// In read-only mode this is the resolved stored path. While editing it is a clone, or a
        /// freshly built path for new content, so edits stay off the stored object until the
        /// command runs.
        /// </summary>
        private MessagePath? m_editPath;
        /// <summary>
        /// Outgoing map. GetEditedMap replaces it in CreateEditPathData, and CreateEditCommand
        /// passes it to GetMapEdits.
        /// </summary>
        private Map? m_map;
        private UniDirMapVM? m_mapVM;
        private MapView? m_mapView;
        /// <summary>
        /// Return map. It is handled exactly like m_map, but through the return view model.
        /// </summary>
        private Map? m_returnMap;
        private UniDirMapVM? m_returnMapVM;
        private MapView? m_returnMapView;
        /// <summary>
        /// Locks handed out by AcquireLocks. ApplyChanges moves the first one into the edit
        /// command, and both completion methods return the list.
        /// </summary>
        private List<Lock>? m_locks;
        /// <summary>
        /// Tracks the trigger links of the working path. It is rebuilt whenever m_editPath is
        /// replaced, so it always refers to the current copy.
        /// </summary>
        private TriggerEditHelper? m_triggerEditHelper;
        private string? selectedTrigger;
        private string? selectedEndpoint;
        private string? selectedReturnEndpoint;
        /// <summary>
        /// Pane hosting this content. Its Closed event drives the cleanup in pane_Closed.
        /// </summary>
        private ViewPane? m_host;
        /// <summary>
        /// Popup manager windows. Each field is non-null only while its window is open, and it is
        /// cleared either by its Notify...Closed callback or by pane_Closed.
        /// </summary>
        private DBAppSelectManager? m_dbAppSelectManager;
        private TriggerManager? m_triggerManager;
        private SchemaManager? m_schemaManager;
        private SchemaManager? m_returnSchemaManager;
        private EndpointOptsManager? m_endpointManager;
        /// <summary>
        /// Schema viewer panes opened from the show buttons. References are kept so the remove
        /// buttons can close them.
        /// </summary>
        private ViewPane? m_schemaPane;
        private ViewPane? m_returnSchemaPane;

        /// <summary>
        /// Type given to a MessagePath created from scratch in the ReadOnly setter.
        /// </summary>
        private MessagePathType m_mpType = MessagePathType.BiDirectional;

        public MessagePath? Path => m_editPath;
        public UniDirMapVM? MapViewModel => m_mapVM;
        public MapView? MapView => m_mapView;
        public UniDirMapVM? ReturnMapViewModel => m_returnMapVM;
        public MapView? ReturnMapView => m_returnMapView;

        public string? SelectedTrigger
        {
            // Display text for the trigger. It may be a trigger key, Unselected, or Multiple.
            get => selectedTrigger;

            set
            {
                selectedTrigger = value;
                // The named element is still null when the constructor runs this setter before
                // InitializeComponent. UserControl_Loaded applies the colour later in that case.
                if(triggerSelectState != null)
                {
                    triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedTrigger");
            }
        }
        public string? SelectedEndpoint
        {
            get => selectedEndpoint;

            set
            {
                selectedEndpoint = value;
                if (endpointSelectState != null)
                {
                    endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedEndpoint");
                OnPropertyChanged("IsEndpointSelected");
            }
        }
        /// <summary>
        /// False in read-only mode so endpoint-dependent controls stay disabled. Otherwise true
        /// when the display path has at least two backslash-separated parts, meaning an adapter and
        /// an endpoint.
        /// </summary>
        public bool IsEndpointSelected
        {
            get
            {
                if (m_readonly)
                    return false;
                // Example: "Sales\Orders" splits into 2 parts and gives true, while Unselected
                // splits into 1 part and gives false. The constructor seeds the field with
                // Unselected so it starts non-null.
                return selectedEndpoint!.Split('\\').Length > 1;
            }
        }
        public string? SelectedReturnEndpoint
        {
            get => selectedReturnEndpoint;

            set
            {
                selectedReturnEndpoint = value;
                if (returnEndpointSelectState != null)
                {
                    returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint) || selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                }
                OnPropertyChanged("SelectedReturnEndpoint");
                OnPropertyChanged("IsReturnEndpointSelected");
            }
        }
        /// <summary>
        /// Same rule as IsEndpointSelected, applied to the return endpoint display text.
        /// </summary>
        public bool IsReturnEndpointSelected
        {
            get
            {
                if (m_readonly)
                    return false;
                return selectedReturnEndpoint!.Split('\\').Length > 1;
            }
        }

        /// <summary>
        /// Starts as an empty string so IsSchemaSelected is false until a schema is chosen or
        /// loaded.
        /// </summary>
        private string? selectedSchemaPath = "";
        public string? SelectedSchemaPath
        {
            get => selectedSchemaPath;
            set
            {
                selectedSchemaPath = value;
                // Only the derived flag is announced, which is what enables or disables the
                // schema-dependent buttons.
                OnPropertyChanged("IsSchemaSelected");
            }
        }

        public bool IsSchemaSelected
        {
            get => !string.IsNullOrEmpty(selectedSchemaPath) ? true : false;
        }

        /// <summary>
        /// Return-side counterpart of selectedSchemaPath. It holds the source schema of the return
        /// map.
        /// </summary>
        private string? selectedReturnSchemaPath = "";
        public string? SelectedReturnSchemaPath
        {
            get => selectedReturnSchemaPath;
            set
            {
                selectedReturnSchemaPath = value;
                OnPropertyChanged("IsReturnSchemaSelected");
            }
        }

        public bool IsReturnSchemaSelected
        {
            get => !string.IsNullOrEmpty(selectedReturnSchemaPath) ? true : false;
        }

        /// <summary>
        /// Content starts read-only. The ReadOnly setter is the only place that switches it to
        /// editing.
        /// </summary>
        private bool m_readonly = true;

        /// <summary>
        /// Selections are seeded before InitializeComponent, so the setters find the status
        /// elements null and skip colouring them.
        /// </summary>
        public AppBiDirTransactionContent()
        {
            SelectedEndpoint = Unselected;
            SelectedTrigger = Unselected;
            SelectedReturnEndpoint = Unselected;
            InitializeComponent();
        }

        /// <summary>
        /// Prepares content for a path that does not exist yet. Names and path stay null, so
        /// m_pathName being null later makes ApplyChanges create instead of edit. The MessagePath
        /// itself is only built when ReadOnly is set to false.
        /// </summary>
        public void InitializeNewContent()
        {
            m_pathName = null;
            m_pathPath = null;
            m_editPath = null;
            m_map = new Map(AppContainer.Project);
            m_returnMap = new Map(AppContainer.Project);

            // Must run before the schema actions because they act on the view models that
            // CommonInit creates.
            CommonInit();

            // force the automation schema as the source of the outgoing map
            SetSchemaAction action = new(m_mapVM!, AppContainer.Config.AutomationSchema!, m_mapVM!.InputItemsCol);
            // Fixes the outgoing map's input side to the automation schema. Users only choose the
            // output side, through SetSchema with OUTGOING.
            action.Do();
            // The Map is not updated by the action itself, so the schema path and type are copied
            // back from the view model to keep map and view model in step.
            m_map.SrcSchemaPath = m_mapVM.InputSchema.Path;
            m_map.SrcSchemaType = m_mapVM.InputSchema.SchemaType;

            // force the automation schema as the destination of the return map
            SetSchemaAction action1 = new(m_returnMapVM!, AppContainer.Config.AutomationSchema!, m_returnMapVM!.OutputItemsCol);
            // Mirrors the outgoing case: the return map's output side is fixed to the automation
            // schema, and only its input side is user-selectable.
            action1.Do();
            m_returnMap.DestSchemaPath = m_returnMapVM.OutputSchema.Path;
            m_returnMap.DestSchemaType = m_returnMapVM.OutputSchema.SchemaType;
        }

        /// <summary>
        /// Loads an existing path for display. If the path resolves, its stored maps and endpoint
        /// and schema selections are pulled in. If not, empty maps are used and the name stays
        /// null, so a later save takes the create route. m_pathPath is kept in either case.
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
                // The outgoing map's destination schema is the user-chosen one, while its source
                // is the automation schema.
                SelectedSchemaPath = m_editPath.Map.DestSchemaPath;
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                m_returnMap = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);
                // For the return map it is the source schema that is user-chosen.
                SelectedReturnSchemaPath = m_editPath.ReturnMap.SrcSchemaPath;
            }
            else
            {
                m_pathName = null;
                m_map = new Map(AppContainer.Project);
                m_returnMap = new Map(AppContainer.Project);
            }

            // isCreateMode is false because this path either exists or is being viewed, not
            // created.
            m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
            SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

            // Runs last so the view models load the maps resolved above.
            CommonInit();
        }

        /// <summary>
        /// Common content initialization
        /// </summary>
        private void CommonInit()
        {
            // Builds both map editors. The steps and their order are the same for each: create
            // view and view model, bind, attach dispatcher, appliance and scope, wire message-box
            // notify and query services, load the map, then host the view. For new content the
            // scope is null until ApplyChangesComplete sets it.
            m_mapView = new MapView();
            m_mapVM = new UniDirMapVM(AppContainer.Config);
            m_mapVM.SchemaUndefinedDrop = false;
            m_mapView.SetDataContext(m_mapVM);
            m_mapVM.Dispatcher = Dispatcher;
            m_mapVM.Appliance = AppContainer.CurAppliance;
            m_mapVM.Scope = m_pathPath!;
            ((INotify)m_mapVM.NotifyBehavior!).Notify += MessageBoxQueryService.NotifyService;
            ((ICanQuery)m_mapVM.QueryBehavior!).QueryService = MessageBoxQueryService.GetService();
            // Load needs the map already resolved or created by the caller. A null map here fails
            // through the null-forgiving operator.
            m_mapVM.Load(m_map!);
            map.Content = m_mapView;

            m_returnMapView = new MapView();
            // The return view model uses a different constructor overload from the outgoing one.
            m_returnMapVM = new UniDirMapVM(AppContainer.Config, true, false);
            m_returnMapVM.SchemaUndefinedDrop = false;
            m_returnMapView.SetDataContext(m_returnMapVM);
            m_returnMapVM.Dispatcher = Dispatcher;
            m_returnMapVM.Appliance = AppContainer.CurAppliance;
            m_returnMapVM.Scope = m_pathPath!;
            ((INotify)m_returnMapVM.NotifyBehavior!).Notify += MessageBoxQueryService.NotifyService;
            ((ICanQuery)m_returnMapVM.QueryBehavior!).QueryService = MessageBoxQueryService.GetService();
            m_returnMapVM.Load(m_returnMap!);
            returnMap.Content = m_returnMapView;

            // Assigned after both view models exist so the bindings on this control find
            // MapViewModel and ReturnMapViewModel populated.
            DataContext = this;
        }

        /// <summary>
        /// Reapplies the red/green status colours. The setters that ran in the constructor had no
        /// elements to colour at that point.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (triggerSelectState != null)
            {
                triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) || selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            }
            if (endpointSelectState != null)
            {
                endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) || selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            }
            if (returnEndpointSelectState != null)
            {
                returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint) || selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A filter of BiDirectional targets the outgoing destination endpoint, and any other
        /// filter targets the return endpoint. Unselected clears both the stored path and the
        /// resolved endpoint. Any other value is a short path that is expanded with GetFullPath and
        /// resolved. Requires m_editPath, which exists only after ReadOnly has been set to false.
        /// </summary>
        public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType)
        {
            if (selectedEndpointOpts.Equals(Unselected))
            {
                if (filterType == TransactionManager.TFilter.BiDirectional)
                {
                    m_editPath!.DestEndpointPath = "";
                    m_editPath.DestEndpoint = null;
                    // The display value stays the short form, while the path object stores the
                    // full path.
                    SelectedEndpoint = selectedEndpointOpts;
                }
                else
                {
                    m_editPath!.ReturnEndpointPath = "";
                    m_editPath.ReturnEndpoint = null;
                    SelectedReturnEndpoint = selectedEndpointOpts;
                }
            }
            else
            {
                string fullEndpointPath = AppContainer.GetFullPath(selectedEndpointOpts);
                if (filterType == TransactionManager.TFilter.BiDirectional)
                {
                    m_editPath!.DestEndpointPath = fullEndpointPath;
                    m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(fullEndpointPath);
                    SelectedEndpoint = selectedEndpointOpts;
                }
                else
                {
                    m_editPath!.ReturnEndpointPath = fullEndpointPath;
                    m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(fullEndpointPath);
                    SelectedReturnEndpoint = selectedEndpointOpts;
                }
            }
        }

        /// <summary>
        /// Maps the count of linked triggers to one display value. Zero gives Unselected, one gives
        /// that entry's key (for example {"Sales\Poll": …} shows "Sales\Poll"), and two or more
        /// give Multiple.
        /// </summary>
        public void SetTrigger(Dictionary<string, string> triggerDict)
        {
            if (triggerDict.Count == 0)
            {
                SelectedTrigger = Unselected;
            }
            else if (triggerDict.Count == 1)
            {
                // Dictionaries have no index, so the only entry is read through the enumerator.
                var e = triggerDict.GetEnumerator();
                e.MoveNext();
                var kvp = e.Current;
                SelectedTrigger = kvp.Key;
            }
            else
            {
                SelectedTrigger = Multiple;
            }
        }

        /// <summary>
        /// Applies a user-chosen schema. OUTGOING fills the outgoing map's output side. Anything
        /// else fills the return map's input side, because the opposite sides are fixed to the
        /// automation schema. An unknown schema path changes nothing.
        /// </summary>
        public void SetSchema(string schemaPath, TransactionManager.SType type)
        {
            UISchemas.UISchema? uiSchema = AppContainer.Config.ResolveUISchema(schemaPath);
            if (uiSchema != null)
            {
                if (type == TransactionManager.SType.OUTGOING)
                {
                    SetSchemaAction action = new(m_mapVM!, uiSchema, m_mapVM!.OutputItemsCol);
                    action.Do();
                    SelectedSchemaPath = schemaPath;
                    // Path and type are read back from the view model after the action, so the Map
                    // stores what the view model actually loaded.
                    m_map!.DestSchemaPath = m_mapVM.OutputSchema.Path;
                    m_map.DestSchemaType = m_mapVM.OutputSchema.SchemaType;
                }
                else
                {
                    SetSchemaAction action = new(m_returnMapVM!, uiSchema, m_returnMapVM!.InputItemsCol);
                    action.Do();
                    SelectedReturnSchemaPath = schemaPath;
                    m_returnMap!.SrcSchemaPath = m_returnMapVM.InputSchema.Path;
                    m_returnMap.SrcSchemaType = m_returnMapVM.InputSchema.SchemaType;
                }
            }
        }

        /// <summary>
        /// Setting the host subscribes pane_Closed. The handler unsubscribes itself when the pane
        /// closes.
        /// </summary>
        public ViewPane? Host
        {
            get => m_host;

            set
            {
                m_host = value;
                m_host!.Closed += pane_Closed!;
            }
        }

        /// <summary>
        /// Tears down everything opened from this content when its pane closes: trigger link
        /// editing, each open popup manager (its field is also cleared), and the shared functoid
        /// toolbox, tag lists and schema panes.
        /// </summary>
        private void pane_Closed(object sender, RoutedEventArgs e)
        {
            m_host!.Closed -= pane_Closed;
            // Relies on a trigger helper existing. InitializeContent creates one, and so does
            // switching to edit mode.
            m_triggerEditHelper!.CloseTriggerLinkEdit();
            if (m_dbAppSelectManager != null)
            {
                m_dbAppSelectManager.Host!.Close();
                m_dbAppSelectManager = null;
            }
            if (m_triggerManager != null)
            {
                m_triggerManager.Host!.Close();
                m_triggerManager = null;
            }
            if (m_endpointManager != null)
            {
                m_endpointManager.Host!.Close();
                m_endpointManager = null;
            }
            if (m_schemaManager != null)
            {
                m_schemaManager.Host!.Close();
                m_schemaManager = null;
            }
            if (m_returnSchemaManager != null)
            {
                m_returnSchemaManager.Host!.Close();
                m_returnSchemaManager = null;
            }
            AppContainer.layout.CloseFunctoidToolbox();
            AppContainer.layout.CloseTagLists();
            AppContainer.layout.CloseSchemaPanes();
        }

        /// <summary>
        /// Enables or disables the editing controls listed below. Switching to editing also
        /// prepares a working MessagePath and puts both map view models into edit mode. Switching
        /// back to read-only only disables controls. ApplyChangesComplete and CancelChanges end the
        /// map edits.
        /// </summary>
        public new bool ReadOnly
        {
            get => m_readonly;

            set
            {
                m_readonly = value;

                // IMPORTANT: the following will need to be modified if more controls are added
                // to this content control
                PathName!.IsEnabled = !m_readonly;
                returnEndpointButton!.IsEnabled = !m_readonly;
                tagsButton!.IsEnabled = !m_readonly;
                triggerButton!.IsEnabled = !m_readonly;
                appButton!.IsEnabled = !m_readonly;
                showSchemaButton!.IsEnabled = !m_readonly;
                removeSchemaButton!.IsEnabled = !m_readonly;
                showReturnSchemaButton!.IsEnabled = !m_readonly;
                removeReturnSchemaButton!.IsEnabled = !m_readonly;

                // setup for editing ...
                if (!m_readonly)
                {
                    // Passed to the new TriggerEditHelper so it knows whether the path is being
                    // created or edited.
                    bool isCreateMode = false;
                    // work off a copy of the MessagePath (unless we have to create one from
                    // scratch beacuse this is a new MessagePath)
                    if (m_editPath != null)
                    {
                        // Clone returns a general object, so the result is cast back. Edits then
                        // land on the copy, and CancelChanges can discard them by re-resolving the
                        // stored path.
                        m_editPath = m_editPath.Clone() as MessagePath;
                        SelectedEndpoint = m_editPath!.DisplayDestEndpointPath;
                        SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                        isCreateMode = false;
                    }
                    else
                    {
                        m_editPath = new MessagePath(AppContainer.Project)
                        {
                            Type = m_mpType
                        };
                        // The checker callback lets GetUniqueName skip names already used by
                        // message paths in the project.
                        m_editPath.Name = StringUtility.GetUniqueName("AppBiDir", AppContainer.Project.CheckForMessagePathNameUsed);
                        m_map!.Name = m_editPath.Name;
                        // The return map is named after the path plus "Return": a path named
                        // "Orders" gets a return map named "OrdersReturn". CreateEditPathData
                        // applies the same rule again on save.
                        m_returnMap!.Name = m_editPath.Name + "Return";
                        SelectedEndpoint = Unselected;

                        // A new path defaults its return endpoint to the first endpoint of the
                        // project's "Automation" adapter. If that adapter is missing or has no
                        // endpoints, the return endpoint stays Unselected.
                        Adapter? adapter = AppContainer.Config.ResolveAdapter(AppContainer.GetFullPath("Automation"));
                        if (adapter != null && adapter.Endpoints.Count > 0)
                        {
                            SelectedReturnEndpoint = adapter.Endpoints[0].ShortPath;
                            // Same short-to-full path conversion as SetEndpoint, so the path
                            // stores the full endpoint path and the resolved endpoint.
                            string fullEndpointPath = AppContainer.GetFullPath(SelectedReturnEndpoint);
                            m_editPath.ReturnEndpointPath = fullEndpointPath;
                            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(fullEndpointPath);
                        }
                        else
                            SelectedReturnEndpoint = Unselected;

                        isCreateMode = true;
                    }
                    // m_editPath has just been replaced, so bindings to Path must re-read it.
                    OnPropertyChanged("Path");
                    // A new helper is needed because the previous one was built on the object that
                    // the clone or new path has replaced.
                    m_triggerEditHelper = new TriggerEditHelper(m_editPath, isCreateMode);
                    SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

                    // make sure the map is in edit mode ...
                    ((IEditableObject)m_mapVM!.EditBehavior!).BeginEdit();
                    ((IEditableObject)m_returnMapVM!.EditBehavior!).BeginEdit();

                    // in case we are just switching from read only to edit
                    DataContext = this;
                }
            }
        }

        /// <summary>
        /// Takes a single lock on this message path. ApplyChanges moves the first entry into the
        /// edit command, so the order of entries matters.
        /// </summary>
        public List<Lock>? AcquireLocks()
        {
            m_locks = [];

            m_locks.Add(new Lock(LockType.MessagePath, m_pathPath!));

            return m_locks;
        }

        /// <summary>
        /// Validate the current set of entries as APPLICABLE schemas
        /// </summary>
        private void ValidateSchemas()
        {
            if (AppContainer.Config.ResolveUISchema(m_editPath!.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType) == null)
            {
                throw new ValidationException("The source schema for the map does not exist.");
            }
            if (AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType) == null)
            {
                throw new ValidationException("The destination schema for the map does not exist.");
            }

            if (AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType) == null)
            {
                throw new ValidationException($"The source schema for the inbound map '{m_editPath.ReturnMap.Name}' does not exist.");
            }
            if (AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType) == null)
            {
                throw new ValidationException($"The destination schema for the inbound map '{m_editPath.ReturnMap.Name}' does not exist.");
            }
        }

        /// <summary>
        /// Validate fields we need when this is a bi-directional content
        /// </summary>
        private void ValidateBiDirectionalEntries()
        {
            if (string.IsNullOrEmpty(m_editPath!.ReturnEndpointPath))
                throw new ItemExistsException("No return endpoint has been specified for this message path.");
            if (AppContainer.Config.ResolveEndpoint(m_editPath!.ReturnEndpointPath) == null)
                throw new ItemExistsException("The specified return endpoint does not exist.");
            if (string.IsNullOrEmpty(m_editPath!.ReturnMapPath))
                throw new ItemExistsException("No return map has been specified for this message path.");
        }


        /// <summary>
        /// Validates the working path in order: name present, name unique, destination endpoint set
        /// and resolvable, map path set, then the bidirectional checks. The first failure throws.
        /// </summary>
        private void ValidateEntries()
        {
            // validate name
            if (string.IsNullOrEmpty(m_editPath!.Name))
            {
                throw new MissingNameException("No message path name specified.");
            }
            // name should always be unique
            if (m_editPath.Name != m_pathName && AppContainer.Config.ResolveMessagePath(m_editPath.Path) != null)
            {
                throw new ItemExistsException("A message path with the specified name already exists.");
            }

            if (string.IsNullOrEmpty(m_editPath.DestEndpointPath))
                throw new ItemExistsException("No endpoint has been specified for this message path.");
            if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
                throw new ItemExistsException("The specified destination endpoint does not exist.");

            if (string.IsNullOrEmpty(m_editPath.MapPath))
                throw new ItemExistsException("No map has been specified for this message path.");

            // Marks the working copy bidirectional before checking the return-side fields.
            m_editPath.IsBidirectional = true;
            ValidateBiDirectionalEntries();
        }

        /// <summary>
        /// Builds and validates the path data, which throws on the first problem, then returns a
        /// composite command for the caller. An existing path gets an EditMessagePathCommand that
        /// compares the stored path with the edited copy. New content gets a
        /// CreateMessagePathCommand.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            // The trigger-link change flag is cleared here and in the other completion methods, so
            // ExportEditableObject reports a change at most once per edit.
            m_triggerEditHelper!.TriggerLinksChanged = false;
            CreateEditPathData();

            if (!string.IsNullOrEmpty(m_pathName))
            {
                MessagePath? path = AppContainer.Config.ResolveMessagePath(m_pathPath!);
                m_editPath!.IsValid = true;
                // The stored path is re-resolved from m_pathPath, so the command receives the
                // current configuration object alongside the edited copy.
                EditMessagePathCommand editCommand = new(AppContainer.Config, path!.Project.Name, path!, m_editPath);
                if (m_locks != null)
                {
                    // The lock moves into the command so its release follows the command rather
                    // than this content.
                    editCommand.MoveLockToUIManagedLocks(m_locks[0]);
                }
                return CreateEditCommand(editCommand, false);
            }
            else
            {
                CreateMessagePathCommand createCommand = new(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, m_editPath);
                // for create, we don't need to track any locks
                return CreateEditCommand(createCommand, true);
            }
        }

        /// <summary>
        /// Builds the MessagePath data (maps, endpoints, output schema and operation) from
        /// the current edits and validates it
        /// </summary>
        private void CreateEditPathData()
        {
            // Binding errors on the name field are checked first. On failure, focus has already
            // been moved to that field by IsInvalidFields.
            if (IsInvalidFields(out string errMsg))
            {
                // if there are any invalid fields throw error and set the focus to the first invalid element
                throw new ValidationException(errMsg);
            }
            // The view model is given the path's name before GetEditedMap, and the resulting map
            // replaces m_map, so later steps and CreateEditCommand use the edited map.
            m_mapVM!.Name = m_editPath!.Name;
            m_map = m_mapVM.GetEditedMap();
            m_editPath.Map = m_map;
            // The outgoing map is stored under the message path's own path.
            m_editPath.MapPath = m_editPath.Path;
            m_map.Name = m_editPath.Name;

            // The view model name comes from the current return map before the map is rebuilt, and
            // is overwritten two lines later.
            m_returnMapVM!.Name = m_returnMap!.Name;
            m_returnMap = m_returnMapVM.GetEditedMap();
            m_editPath.ReturnMap = m_returnMap;
            // The return map's path and name are the path's values plus "Return". Renaming the
            // path therefore renames the return map as well.
            m_editPath.ReturnMapPath = m_editPath.Path + "Return";
            m_returnMap.Name = m_editPath.Name + "Return";

            // Endpoints are re-resolved from their stored paths so the objects match whatever
            // paths the popups left behind.
            m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath!);
            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath!);

            // validate the aggregate contents
            ValidateEntries();
            ValidateSchemas();

            m_editPath.ZipDocument = false;

            // reset the output schema version number to 0
            const int versionForReset = 0;
            // Rebuilds the output schema starting from version 0.
            m_editPath.CreateOutputSchema(versionForReset, AppContainer.Config!, true);

            // setup the message path operation
            m_editPath.CreateOperation();
        }

        /// <summary>
        /// Packs the changes into one composite command in a fixed order: outgoing map edits,
        /// return map edits, trigger edits, and finally the path command. bNewPath tells
        /// GetMapEdits whether the maps are new.
        /// </summary>
        private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            CompositeEditCommand compos = new(AppContainer.Config.ConfigVersion);
            compos.AddCommand(m_mapVM!.GetMapEdits(m_map!, bNewPath));
            compos.AddCommand(m_returnMapVM!.GetMapEdits(m_returnMap!, bNewPath));
            compos.AddCommand(m_triggerEditHelper!.AddTriggerEdits());
            compos.AddCommand(cmd);

            return compos;
        }

        /// <summary>
        /// Runs after the command has been applied. The saved name and path take the edited values,
        /// so the next ApplyChanges is an edit. Map scopes follow the new keys, and m_editPath is
        /// re-resolved so the working copy is dropped. Map edit mode ends and the pane title is
        /// updated.
        /// </summary>
        public List<Lock>? ApplyChangesComplete()
        {
            m_triggerEditHelper!.TriggerLinksChanged = false;
            m_pathName = m_editPath!.Name;
            m_pathPath = m_editPath.Path;
            m_mapVM!.Scope = m_pathPath;
            // The return view model is scoped to the return map path, whereas the outgoing one is
            // scoped to the message path itself.
            m_returnMapVM!.Scope = m_editPath.ReturnMapPath;
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            DataContext = this;

            ((IEditableObject)m_mapVM.EditBehavior!).EndEdit();
            ((IEditableObject)m_returnMapVM.EditBehavior!).EndEdit();

            // update the host pane's title (if it has one)
            if (m_host != null)
            {
                m_host.Title = "Transaction: " + m_pathPath;
            }
            return m_locks;
        }

        /// <summary>
        /// Cancel any changes made by the user
        /// </summary>
        public List<Lock>? CancelChanges()
        {
            m_triggerEditHelper!.TriggerLinksChanged = false;
            ((IEditableObject)m_mapVM!.EditBehavior!).CancelEdit();
            m_mapVM.OnRequestUpdate();
            ((IEditableObject)m_returnMapVM!.EditBehavior!).CancelEdit();
            m_returnMapVM.OnRequestUpdate();
            // restore the old editing state ...
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath!);
            if (m_editPath != null)
            {
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedSchemaPath = m_editPath.Map.DestSchemaPath;
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                SelectedReturnSchemaPath = m_editPath.ReturnMap.SrcSchemaPath;
                m_triggerEditHelper = new TriggerEditHelper(m_editPath, false);
                SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
            else
            {
                SelectedEndpoint = Unselected;
                SelectedSchemaPath = "";
                SelectedReturnEndpoint = Unselected;
                SelectedReturnSchemaPath = "";
                SelectedTrigger = Unselected;
            }
            OnPropertyChanged("Path");
            // force a bind so the controls pickup the reset properties
            DataContext = this;

            return m_locks;
        }

        /// <summary>
        /// Reloads both maps from the configuration, but only in read-only mode with a resolved
        /// path. Content being edited is left alone so pending changes are not overwritten.
        /// </summary>
        public override void RefreshContents()
        {
            if (m_readonly && m_editPath != null)
            {
                // force a reload
                m_map = AppContainer.Config.ResolveMap(m_editPath!.MapPath);
                m_mapVM!.Load(m_map!);
                m_mapVM!.OnRequestUpdate();
                m_returnMap = AppContainer.Config.ResolveMap(m_editPath!.ReturnMapPath);
                m_returnMapVM!.Load(m_returnMap!);
                m_returnMapVM!.OnRequestUpdate();
            }
        }

        /// <summary>
        /// Focuses the name box and selects its text so typing replaces it.
        /// </summary>
        public void GetObjectFocus()
        {
            PathName!.Focus();
            PathName.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Bi_Directional_Transaction;
        }

        /// <summary>
        /// When trigger links have changed, returns a bare "Changed" element and clears the flag,
        /// so the next call exports full content. Otherwise the element carries the control's Name
        /// plus the outgoing map, the return map and the path, exported in that order.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            if (m_triggerEditHelper!.TriggerLinksChanged)
            {
                m_triggerEditHelper.TriggerLinksChanged = false;
                return xmlDoc.CreateElement("Changed");
            }
            XmlElement elem = xmlDoc.CreateElement("BiDirTransaction");
            elem.SetAttribute("Name", Name);
            elem.AppendChild(m_editPath!.Map.Export(xmlDoc));
            elem.AppendChild(m_editPath.ReturnMap.Export(xmlDoc));
            elem.AppendChild(m_editPath.Export(xmlDoc));
            return elem;
        }

        /// <summary>
        /// Reports a binding validation error on the name text box, moves focus there, and returns
        /// the error text. It checks only that binding, not the configuration.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            // not quite the same as IsValid()
            var expression = PathName!.GetBindingExpression(TextBox.TextProperty);
            if (expression.HasError)
            {
                PathName.Focus();
                msg = expression.ValidationError.ErrorContent.ToString();
                return true;
            }

            // This text is set only so the out parameter is assigned. Callers act on it only when
            // the method returns true.
            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// The key is a single element holding this content's path. CreateKeyContent builds the
        /// same shape from a bare path, so keys can be compared without an instance.
        /// </summary>
        public string?[] GetKeyContent()
        {
            return [m_pathPath!];
        }

        public static string?[] CreateKeyContent(string path)
        {
            return [path];
        }

        /// <summary>
        /// Persists only the path, as a "Transaction" attribute. Import reads it back and rebuilds
        /// everything through InitializeContent.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement(nameof(AppBiDirTransactionContent));
            elem.SetAttribute("Transaction", m_pathPath);
            return elem;
        }

        public void Import(XmlElement elem)
        {
            try
            {
                // A missing attribute makes GetNamedItem return null, and the null-forgiving
                // access then throws. That failure and any failure from InitializeContent are
                // rewrapped as an XmlException.
                InitializeContent(elem.Attributes.GetNamedItem("Transaction")!.Value!);
            }
            catch (Exception e)
            {
                throw new XmlException($"An error occured while parsing an {nameof(AppBiDirTransactionContent)} object.", e);
            }
        }

        /// <summary>
        /// Opens the tag list positioned next to the tags button within this content's host pane.
        /// </summary>
        private void Tags_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenPositionedTagList(tagsButton!, Host);
        }

        /// <summary>
        /// Close callbacks registered with each popup manager. Clearing the field makes the next
        /// button click open a new window instead of focusing a closed one.
        /// </summary>
        private void NotifyDBAppSelectManagerClosed()
        {
            m_dbAppSelectManager = null;
        }

        private void NotifyTriggerManagerClosed()
        {
            m_triggerManager = null;
        }

        private void NotifySchemaManagerClosed()
        {
            m_schemaManager = null;
        }

        private void NotifyReturnSchemaManagerClosed()
        {
            m_returnSchemaManager = null;
        }

        private void NotifyEndpointManagerClosed(string? adapter)
        {
            m_endpointManager = null;
        }

        /// <summary>
        /// A second click focuses the open trigger manager and re-hands it the current helper,
        /// because ReadOnly and CancelChanges may have replaced that helper since the window
        /// opened.
        /// </summary>
        private void Trigger_Click(object sender, RoutedEventArgs e)
        {
            if (m_triggerManager != null)
            {
                m_triggerManager.Host!.Focus();
                m_triggerManager.SetTriggerHelper(m_triggerEditHelper!);
            }
            else
            {
                m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(triggerButton!, this, TransactionManager.TFilter.Auto, m_triggerEditHelper!);
                m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
            }
        }
        
        /// <summary>
        /// Opens the application and endpoint picker with the BiDirectional filter and the current
        /// destination endpoint. SetEndpoint treats that filter as the destination endpoint.
        /// </summary>
        private void App_Click(object sender, RoutedEventArgs e)
        {
            if (m_dbAppSelectManager != null)
            {
                m_dbAppSelectManager.Host!.Focus();
                return;
            }
            else
            {
                m_dbAppSelectManager = AppContainer.layout.OpenPositionedDBAppSelectManager(appButton!, this, TransactionManager.TFilter.BiDirectional, m_editPath!.DestEndpointPath!, false);
                m_dbAppSelectManager.RegisterNotifyClosed(NotifyDBAppSelectManagerClosed);
            }
        }
        /// <summary>
        /// Opens the endpoint manager with the Auto filter and the current return endpoint path.
        /// SetEndpoint routes any non-BiDirectional filter to the return endpoint.
        /// </summary>
        private void ReturnEndpoint_Click(object sender, RoutedEventArgs e)
        {
            if (m_endpointManager != null)
            {
                m_endpointManager.Host?.Focus();
            }
            else
            {
                m_endpointManager = AppContainer.layout.OpenPositionedEndpointManager(returnEndpointButton!, this, TransactionManager.TFilter.Auto, m_editPath!.ReturnEndpointPath, null);
                m_endpointManager.RegisterNotifyClosed(NotifyEndpointManagerClosed);
            }
        }

        /// <summary>
        /// Opens the schema manager for the OUTGOING side. SetSchema applies that type to the
        /// outgoing map's output schema.
        /// </summary>
        private void Schema_Click(object sender, RoutedEventArgs e)
        {
            if (m_schemaManager != null)
            {
                m_schemaManager.Host?.Focus();
            }
            else
            {
                m_schemaManager = AppContainer.layout.OpenPositionedSchemaManager(schemaButton!, this, TransactionManager.SFilter.ANY, TransactionManager.SType.OUTGOING);
                m_schemaManager.RegisterNotifyClosed(NotifySchemaManagerClosed);
            }
        }

        /// <summary>
        /// Shows the selected outgoing schema in a pane, or a message when none is selected. The
        /// pane is remembered so RemoveSchema_Click can close it.
        /// </summary>
        private void ShowSchema_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(SelectedSchemaPath))
            {
                AppContainer.ShowMessageBox("No schema selected.", "Information");
                return;
            }
            m_schemaPane = AppContainer.layout.OpenPositionedSchemaPane(SelectedSchemaPath, Host!);
        }

        /// <summary>
        /// After confirmation, clears the outgoing map's output side through the view model. The
        /// undo history is then cleared so the removal cannot be undone. Any open schema manager
        /// and schema pane are closed because they refer to the removed schema.
        /// </summary>
        private void RemoveSchema_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the schema associated with this transaction? All items in the transaction that are related to this schema will be removed and disconnected.", "Confirm Remove Schema", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ClearSchemaAction action = new(m_mapVM!, m_mapVM!.OutputItemsCol);
                m_mapVM!.Execute(action);
                SelectedSchemaPath = "";
                m_mapVM.ClearUndoRedo();
                if (m_schemaManager != null)
                {
                    m_schemaManager.Host!.Close();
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
        /// Opens the schema manager for the RETURN side. SetSchema applies that type to the return
        /// map's input schema.
        /// </summary>
        private void ReturnSchema_Click(object sender, RoutedEventArgs e)
        {
            if (m_returnSchemaManager != null)
            {
                m_returnSchemaManager.Host?.Focus();
            }
            else
            {
                m_returnSchemaManager = AppContainer.layout.OpenPositionedSchemaManager(returnSchemaButton!, this, TransactionManager.SFilter.ANY, TransactionManager.SType.RETURN);
                m_returnSchemaManager.RegisterNotifyClosed(NotifyReturnSchemaManagerClosed);
            }
        }

        /// <summary>
        /// Return-side counterpart of ShowSchema_Click.
        /// </summary>
        private void ShowReturnSchema_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(SelectedReturnSchemaPath))
            {
                AppContainer.ShowMessageBox("No return schema selected.", "Information");
                return;
            }
            m_returnSchemaPane = AppContainer.layout.OpenPositionedSchemaPane(SelectedReturnSchemaPath, Host!);
        }

        /// <summary>
        /// Return-side counterpart of RemoveSchema_Click. It clears the return map's input side,
        /// which is the side users choose.
        /// </summary>
        private void RemoveReturnSchema_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox("Are you sure you want to remove the return schema associated with this transaction? All items in the transaction that are related to the return schema will be removed and disconnected.", "Confirm Remove Return Schema", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ClearSchemaAction action = new(m_returnMapVM!, m_returnMapVM!.InputItemsCol);
                m_returnMapVM!.Execute(action);
                SelectedReturnSchemaPath = "";
                m_returnMapVM.ClearUndoRedo();
                if (m_returnSchemaManager != null)
                {
                    m_returnSchemaManager.Host!.Close();
                    m_returnSchemaManager = null;
                }
                if (m_returnSchemaPane != null)
                {
                    m_returnSchemaPane.Close();
                    m_returnSchemaPane = null;
                }
            }
        }

        /// <summary>
        /// Builds the logic menu for the outgoing map. Fixed entries come first (Constant,
        /// Functoid), followed by input macros from the automation schema and output macros from
        /// the map's destination schema. A separator is added only before a non-empty macro group.
        /// Each item's Tag holds either a string or a MacroEntry, which LogicSelectComplete uses to
        /// decide what to do.
        /// </summary>
        private void LogicBtn_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = new();
            MenuItem menuItem = new();
            menuItem.Header = "Constant";
            menuItem.Tag = "Constant";
            menuItem.Click += LogicSelectComplete;
            menu.Items.Add(menuItem);
            menu.Items.Add(new Separator());
            menuItem = new();
            menuItem.Header = "Functoid";
            menuItem.Tag = "Functoid";
            menuItem.Click += LogicSelectComplete;
            menu.Items.Add(menuItem);

            // fill in the macros for the input schema
            UISchemas.UISchema? schema = AppContainer.Config.AutomationSchema;
            if (schema != null)
            {
                Collection<Schemas.MacroEntry> macros = schema.GetInputMacros();
                if (macros.Count > 0)
                    menu.Items.Add(new Separator());

                foreach (Schemas.MacroEntry entry in macros)
                {
                    menuItem = new();
                    menuItem.Header = entry.Name;
                    menuItem.Tag = entry;
                    menuItem.Click += LogicSelectComplete;
                    menu.Items.Add(menuItem);
                }
            }

            // fill in the macros for the output schema
            UISchemas.UISchema? schema2 = AppContainer.Config.ResolveUISchema(m_map!.DestSchemaPath!, m_map.DestSchemaType);
            if (schema2 != null)
            {
                Collection<Schemas.MacroEntry> macros2 = schema2.GetOutputMacros();
                if (macros2.Count > 0)
                    menu.Items.Add(new Separator());

                foreach (Schemas.MacroEntry entry in macros2)
                {
                    menuItem = new();
                    menuItem.Header = entry.Name;
                    menuItem.Tag = entry;
                    menuItem.Click += LogicSelectComplete;
                    menu.Items.Add(menuItem);
                }
            }

            // The menu opens immediately below the logic button.
            menu.PlacementTarget = LogicBtn;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Handles a logic menu choice and detaches the handler from the clicked item. "Functoid"
        /// opens the toolbox. "Constant" puts the outgoing mapper into constant-adding mode with no
        /// macro. A MacroEntry sets the macro name and turns constant mode off.
        /// </summary>
        private void LogicSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem? menuItem = sender as MenuItem;
            menuItem!.Click -= LogicSelectComplete;
            string? tag = menuItem.Tag as string;
            if (tag == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
            }
            else if (tag == "Constant")
            {
                m_mapView!.Mapper!.AddMacro = "";
                m_mapView.Mapper.AddConstant = true;
            }
            else
            {
                Schemas.MacroEntry? entry = menuItem.Tag as Schemas.MacroEntry;
                if (entry != null)
                {
                    m_mapView!.Mapper!.AddMacro = entry.Name;
                    m_mapView.Mapper.AddConstant = false;
                }
            }
        }

        /// <summary>
        /// Mirror of LogicBtn_Click for the return map. Input macros come from the return map's
        /// chosen source schema, and output macros come from the automation schema, which is its
        /// fixed destination.
        /// </summary>
        private void ReturnLogicBtn_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = new();
            MenuItem menuItem = new();
            menuItem.Header = "Constant";
            menuItem.Tag = "Constant";
            menuItem.Click += ReturnLogicSelectComplete;
            menu.Items.Add(menuItem);
            menu.Items.Add(new Separator());
            menuItem = new();
            menuItem.Header = "Functoid";
            menuItem.Tag = "Functoid";
            menuItem.Click += ReturnLogicSelectComplete;
            menu.Items.Add(menuItem);

            // fill in the macros for the input schema
            UISchemas.UISchema? schema = AppContainer.Config.ResolveUISchema(m_returnMap!.SrcSchemaPath!, m_returnMap.SrcSchemaType);
            if (schema != null)
            {
                Collection<Schemas.MacroEntry> macros = schema.GetInputMacros();
                if (macros.Count > 0)
                    menu.Items.Add(new Separator());

                foreach (Schemas.MacroEntry entry in macros)
                {
                    menuItem = new();
                    menuItem.Header = entry.Name;
                    menuItem.Tag = entry;
                    menuItem.Click += ReturnLogicSelectComplete;
                    menu.Items.Add(menuItem);
                }
            }

            // fill in the macros for the output schema
            UISchemas.UISchema? schema2 = AppContainer.Config.AutomationSchema;
            if (schema2 != null)
            {
                Collection<Schemas.MacroEntry> macros2 = schema2.GetOutputMacros();
                if (macros2.Count > 0)
                    menu.Items.Add(new Separator());

                foreach (Schemas.MacroEntry entry in macros2)
                {
                    menuItem = new();
                    menuItem.Header = entry.Name;
                    menuItem.Tag = entry;
                    menuItem.Click += ReturnLogicSelectComplete;
                    menu.Items.Add(menuItem);
                }
            }

            menu.PlacementTarget = ReturnLogicBtn;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Mirror of LogicSelectComplete that acts on the return mapper instead of the outgoing
        /// one.
        /// </summary>
        private void ReturnLogicSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem? menuItem = sender as MenuItem;
            menuItem!.Click -= ReturnLogicSelectComplete;
            string? tag = menuItem.Tag as string;
            if (tag == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
            }
            else if (tag == "Constant")
            {
                m_returnMapView!.Mapper!.AddMacro = "";
                m_returnMapView.Mapper.AddConstant = true;
            }
            else
            {
                Schemas.MacroEntry? entry = menuItem.Tag as Schemas.MacroEntry;
                if (entry != null)
                {
                    m_returnMapView!.Mapper!.AddMacro = entry.Name;
                    m_returnMapView.Mapper.AddConstant = false;
                }
            }
        }

        /// <summary>
        /// Requests debug output only when the outgoing view model is not already showing it, so
        /// re-checking does not issue a second request.
        /// </summary>
        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM viewModel = MapViewModel!;
            if (!viewModel.ShowingDebug)
            {
                viewModel.RequestDebug();
            }
        }

        /// <summary>
        /// Clears debug output from the outgoing map view model.
        /// </summary>
        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM viewModel = MapViewModel!;
            viewModel.ClearDebug();
        }

        /// <summary>
        /// Return-map counterpart of Debug_Checked.
        /// </summary>
        private void ReturnDebug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM viewModel = ReturnMapViewModel!;
            if (!viewModel.ShowingDebug)
            {
                viewModel.RequestDebug();
            }
        }

        /// <summary>
        /// Return-map counterpart of Debug_Unchecked.
        /// </summary>
        private void ReturnDebug_Unchecked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM viewModel = ReturnMapViewModel!;
            viewModel.ClearDebug();
        }

        /// <summary>
        /// Raises this class's hiding PropertyChanged event, which is the one this control's own
        /// property notifications use.
        /// </summary>
        protected new void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Escape first cancels any pending logic click in both map views. The compound assignment
        /// evaluates both calls even if the first one returns true. The key counts as handled if
        /// either view cancelled something; otherwise it passes to the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                bool handled = m_mapView!.CancelLogicClick();
                handled |= m_returnMapView!.CancelLogicClick();
                if (handled)
                    e.Handled = true;
                else
                    base.OnKeyDown(e);
            }
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Opens the trigger and endpoint status panes, then selects in them the triggers and
        /// endpoint used by this transaction.
        /// </summary>
        private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
        {
            ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();
            ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();

            SelectTriggers(triggerPane);
            SelectEndpoints(endpointPane);
        }

        /// <summary>
        /// Walks every trigger of every project adapter and keeps those whose short path is a key
        /// in the helper's current trigger dictionary. The selection is made only if the pane hosts
        /// TriggersStatusContent.
        /// </summary>
        private void SelectTriggers(ViewPane triggerPane)
        {
            List<object> content = [];

            if (triggerPane.Content is TriggersStatusContent triggersStatusContent)
            {
                foreach (Adapter adapter in AppContainer.Project.Adapters)
                {
                    foreach (Trigger trigger in adapter.Triggers)
                    {
                        if (m_triggerEditHelper!.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                            content.Add(trigger);
                    }
                }
                triggersStatusContent.SelectTriggers(content);
            }
        }

        /// <summary>
        /// Selects the destination endpoint, parsed from the status element's displayed text.
        /// Example: "Sales\Orders" splits into ["Sales","Orders"] and looks up adapter "Sales". If
        /// that adapter has exactly one endpoint, it is chosen without comparing names. Otherwise
        /// the endpoint whose ShortPath equals the full text is chosen. Unselected has one part and
        /// yields an empty selection.
        /// </summary>
        private void SelectEndpoints(ViewPane endpointPane)
        {
            List<object> content = [];

            string shortPath = endpointSelectState!.Text;
            string[] splitPaths = shortPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitPaths.Length > 1)
            {
                AppContainer.Project.Adapters.TryGetValue(splitPaths[0], out Adapter? adapter);
                if (adapter?.Endpoints.Count == 1)
                {
                    content.Add(adapter.Endpoints[0]);
                }
                else if (adapter != null)
                {
                    foreach (Endpoint endpoint in adapter.Endpoints)
                    {
                        if (endpoint.ShortPath == shortPath)
                        {
                            content.Add(endpoint);
                            break;
                        }
                    }
                }
            }

            // The list is passed on even when empty, which clears any selection in the endpoint
            // pane.
            if (endpointPane.Content is EndpointsStatusContent endpointsStatusContent)
            {
                endpointsStatusContent.SelectEndpoints(content);
            }
        }
    }
}
