/*
 * Provides a WPF editor for a procedure transaction: a message path whose outgoing map feeds a
 * database procedure's parameters and whose return map carries the procedure's outputs back.
 * InitializeNewContent or InitializeContent creates or resolves the compound map that holds the
 * outgoing and return maps, and CommonInit then builds a map view and view model over each.
 * Setting ReadOnly to false clones or creates the edited message path and begins edit sessions on
 * both view models, while popup managers report choices back through SetEndpoint, SetTrigger and
 * SetSchema. ApplyChanges validates and returns a composite edit command, ApplyChangesComplete
 * reloads from the configuration afterwards, and CancelChanges restores the stored path.
 */
#nullable disable

using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Tools.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.UISchemas;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Trigger = SELLELIN.valreNo.EditModel.Trigger;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    /// <summary>
    /// Interaction logic for ProcTransactionContent.xaml
    /// </summary>
    public partial class ProcTransactionContent : ConfigToolContent, IEditableContent, ITransaction, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by OnPropertyChanged; bindings see it because CommonInit, ReadOnly,
        /// ApplyChangesComplete and CancelChanges set DataContext to this control.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Display value meaning nothing is chosen; each Selected* setter and UserControl_Loaded
        /// paint the matching indicator red when the value is empty or equals this text.
        /// </summary>
        public const string Unselected = "Unselected";
        /// <summary>
        /// Shown by SetTrigger when the trigger dictionary holds more than one entry.
        /// </summary>
        public const string Multiple = "Multiple";

        /// <summary>
        /// Name of the path as last loaded or applied. ValidateEntries skips the duplicate-name
        /// check when the edited name still equals it, and ApplyChanges treats null or empty as a
        /// new path to create rather than edit.
        /// </summary>
        private string m_pathName;
        /// <summary>
        /// Configuration path of the message path; it keys the lock, the view-model scopes
        /// ("&lt;path&gt;\OutgoingMap" and "&lt;path&gt;\ReturnMap"), GetKeyContent and Export.
        /// </summary>
        private string m_pathPath;

        /// <summary>
        /// Holds the resolved configuration object while read-only; once editing begins the
        /// ReadOnly setter replaces it with its Clone() result or with a new MessagePath, and
        /// ApplyChangesComplete and CancelChanges resolve it from the configuration again.
        /// </summary>
        private MessagePath m_editPath;
        /// <summary>
        /// Type given to a message path created by the ReadOnly setter when no path is loaded.
        /// </summary>
        private MessagePathType m_mpType = MessagePathType.FunctionCall;

        /// <summary>
        /// Built by CreateEditPathData from the two edited maps; CreateEditCommand creates or edits
        /// it, and ApplyChangesComplete adopts it as m_topMap.
        /// </summary>
        private CompoundMap m_editMap;

        /// <summary>
        /// Callers are told of replacement through OnPropertyChanged("Path") in the ReadOnly setter
        /// and CancelChanges.
        /// </summary>
        public MessagePath Path
        {
            get { return m_editPath; }
        }

        /// <summary>
        /// Compound map that holds the outgoing and return maps; for an existing path it is
        /// resolved from the part of MapPath before "\OutgoingMap", and CreateEditCommand passes it
        /// as the old map to EditMapCommand.
        /// </summary>
        private CompoundMap m_topMap;
        /// <summary>
        /// Outgoing map: InitializeNewContent binds the automation schema to its source side, and
        /// SetSchema binds the procedure schema to its destination side.
        /// </summary>
        private Map m_map;
        private UniDirMapVM m_mapVM;
        private MapView m_mapView;

        /// <summary>
        /// Return map: SetSchema binds the procedure schema to its source side, and
        /// InitializeNewContent binds the automation schema to its destination side.
        /// </summary>
        private Map m_returnMap;
        private UniDirMapVM m_returnMapVM;
        private MapView m_returnMapView;

        /// <summary>
        /// Read by the debug toggle handlers; the view models are replaced on every CommonInit
        /// call.
        /// </summary>
        public UniDirMapVM MapViewModel { get { return m_mapVM; } }
        public MapView MapView { get { return m_mapView; } }
        public UniDirMapVM ReturnMapViewModel { get { return m_returnMapVM; } }
        public MapView ReturnMapView { get { return m_returnMapView; } }

        /// <summary>
        /// Filled by AcquireLocks; ApplyChanges hands its first entry to the edit command, and
        /// ApplyChangesComplete and CancelChanges return the list.
        /// </summary>
        private List<Lock> m_locks;

        /// <summary>
        /// Rebuilt whenever a path is loaded, editing begins or changes are cancelled; it supplies
        /// the current trigger dictionary, the trigger edit commands and the TriggerLinksChanged
        /// flag.
        /// </summary>
        private ViewModels.TriggerEditHelper m_triggerEditHelper;
        private string selectedTrigger;

        /// <summary>
        /// The setter paints triggerSelectState red for no choice and green otherwise; the null
        /// check matters because the constructor sets this before InitializeComponent creates the
        /// indicator.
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
                    triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger)
                        || selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green; 
                OnPropertyChanged("SelectedTrigger");
            }
        }

        private string selectedEndpoint;

        /// <summary>
        /// Display form of the destination endpoint, "adapter\endpoint" when chosen; Proc_Click and
        /// IsEndpointSelected rely on that two-part shape.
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
                if (endpointSelectState != null)
                    endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint)
                        || selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                OnPropertyChanged("SelectedEndpoint");
                // IsEndpointSelected is derived from this value, so it is announced alongside it.
                OnPropertyChanged("IsEndpointSelected");
            }
        }

        /// <summary>
        /// True only while editable and the selection contains a backslash: "Db1\Ep1" splits into
        /// two parts and gives true, while "Unselected" gives one part and false.
        /// </summary>
        public bool IsEndpointSelected
        {
            get
            {
                if (m_readonly)
                    return false;
                string[] tempArray = selectedEndpoint.Split(new char[] { '\\' });
                return tempArray.Length > 1;
            }
        }

        private string selectedReturnEndpoint;

        /// <summary>
        /// Display form of the return endpoint; it is set by SetEndpoint for any filter other than
        /// SQLOnlyDB and defaulted by the ReadOnly setter for new paths.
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
                if (returnEndpointSelectState != null)
                    returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint)
                        || selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
                OnPropertyChanged("SelectedReturnEndpoint");
                OnPropertyChanged("IsReturnEndpointSelected");
            }
        }

        /// <summary>
        /// Same test as IsEndpointSelected, applied to the return endpoint: false while read-only,
        /// otherwise true when the value splits on '\' into more than one part.
        /// </summary>
        public bool IsReturnEndpointSelected
        {
            get
            {
                if (m_readonly)
                    return false;
                string[] tempArray = selectedReturnEndpoint.Split(new char[] { '\\' });
                return tempArray.Length > 1;
            }
        }

        /// <summary>
        /// Path of the chosen procedure prototype schema; an empty string means no procedure, which
        /// IsProcSelected reports and SetEndpoint checks before clearing schemas.
        /// </summary>
        private string selectedProcPath = "";

        public string SelectedProcPath
        {
            get
            {
                return selectedProcPath;
            }
            set
            {
                selectedProcPath = value;
                OnPropertyChanged("SelectedProcPath");
                // IsProcSelected depends on this value, so both notifications go out together.
                OnPropertyChanged("IsProcSelected");
            }
        }

        public bool IsProcSelected
        {
            get
            {
                return !string.IsNullOrEmpty(selectedProcPath);
            }
        }

        /// <summary>
        /// Starts read-only; the ReadOnly setter enables the header controls and starts an edit
        /// session when it is cleared.
        /// </summary>
        private bool m_readonly = true;

        /// <summary>
        /// The selections are set before InitializeComponent, so the setters only store values and
        /// notify; UserControl_Loaded applies the colors once the indicators exist.
        /// </summary>
        public  ProcTransactionContent()
        {
            SelectedEndpoint = Unselected;
            SelectedTrigger = Unselected;
            SelectedReturnEndpoint = Unselected;

            InitializeComponent();
        }

        /// <summary>
        /// Sets up an unsaved transaction with an empty compound map. CommonInit must run before
        /// the schema actions because they act on the view models it creates; the automation schema
        /// is then bound to the outgoing map's input side and the return map's output side, and
        /// each map records the schema path and type.
        /// </summary>
        public void InitializeNewContent()
        {
            m_pathName = null;
            m_pathPath = null;
            m_editPath = null;

            m_topMap = new CompoundMap(AppContainer.Project);
            m_topMap.OutgoingMap = new Map(AppContainer.Project, "OutgoingMap");
            m_topMap.ReturnMap = new Map(AppContainer.Project, "ReturnMap");
            m_map = m_topMap.OutgoingMap;
            m_returnMap = m_topMap.ReturnMap;

            CommonInit();

            SetSchemaAction action = new SetSchemaAction(m_mapVM, AppContainer.Config.AutomationSchema, m_mapVM.InputItemsCol);
            action.Do();
            m_map.SrcSchemaPath = m_mapVM.InputSchema.Path;
            m_map.SrcSchemaType = m_mapVM.InputSchema.SchemaType;

            action = new SetSchemaAction(m_returnMapVM, AppContainer.Config.AutomationSchema, m_returnMapVM.OutputItemsCol);
            action.Do();
            m_returnMap.DestSchemaPath = m_returnMapVM.OutputSchema.Path;
            m_returnMap.DestSchemaType = m_returnMapVM.OutputSchema.SchemaType;
        }

        /// <summary>
        /// Loads the stored path if it resolves, otherwise falls back to a blank compound map
        /// without schemas. The compound map path is MapPath cut before "\OutgoingMap":
        /// "\P\T1\OutgoingMap" gives index 5 and srcPath "\P\T1", and a MapPath without that suffix
        /// is used whole.
        /// </summary>
        public void InitializeContent(string path)
        {
            m_pathPath = path;
            m_editPath = AppContainer.Config.ResolveMessagePath(path);
            CompoundMap compoundMap;

            if (m_editPath != null)
            {
                m_pathName = m_editPath.Name;
                string srcPath;
                int location = m_editPath.MapPath.IndexOf("\\" + "OutgoingMap");
                if (location != -1)
                {
                    int length = location - 0;
                    srcPath = m_editPath.MapPath.Substring(0, length);
                }
                else
                {
                    srcPath = m_editPath.MapPath;
                }
                // The outgoing and return maps are resolved from their own stored paths, not taken
                // from the compound map.
                m_topMap = AppContainer.Config.ResolveMap(srcPath) as CompoundMap;
                m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
                m_returnMap = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);

                // Each two-way element of the return map must also exist as an output element
                // (Input false) in the outgoing map; a clone is added to the resolved outgoing map
                // when no output element with the same name is present.
                foreach (MapElement element in m_returnMap.MapElements)
                {
                    if (element.TwoWay)
                    {
                        bool elementFound = false;
                        foreach (MapElement gotElement in m_map.MapElements)
                        {
                            if ((gotElement.Input == false) && (gotElement.Name == element.Name))
                                elementFound = true;
                        }
                        if (!elementFound)
                        {
                            MapElement newElement = (MapElement)element.Clone();
                            newElement.Input = false;
                            m_map.MapElements.Add(newElement);
                        }
                    }
                }

                // The header shows the path's display forms, and the procedure path is taken from
                // the outgoing map's destination schema.
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedProcPath = m_editPath.Map.DestSchemaPath;
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
            }
            else
            {
                // No stored path resolves, so the same empty outgoing and return maps as
                // InitializeNewContent are created, but without any schema.
                m_pathName = null;
                m_topMap = new CompoundMap(AppContainer.Project);
                m_topMap.OutgoingMap = new Map(AppContainer.Project, "OutgoingMap");
                m_topMap.ReturnMap = new Map(AppContainer.Project, "ReturnMap");
                m_map = m_topMap.OutgoingMap;
                m_returnMap = m_topMap.ReturnMap;
            }

            // do this before commonInit so UI is correct when map initialization is complete
            m_triggerEditHelper = new ViewModels.TriggerEditHelper(m_editPath, false);
            // A loaded path starts its helper with false, while the ReadOnly setter uses true for
            // a newly created path.
            SetTrigger(m_triggerEditHelper.CurrentTriggerDict); // to update SelectedTrigger
       
            CommonInit();
        }

        /// <summary>
        /// Creates a fresh view and view model for each map and hosts them in the map and returnMap
        /// content controls. The two view models differ only in the second constructor argument and
        /// in which map they load. For unsaved content m_pathPath is null, so the scopes become
        /// "\OutgoingMap" and "\ReturnMap" until ApplyChangesComplete sets them again.
        /// </summary>
        private void CommonInit()
        {
            m_mapView = new MapView();
            m_mapVM = new UniDirMapVM(AppContainer.Config, false, true)
            {
                SchemaUndefinedDrop = false,
                Gen2UI = true
            };
            m_mapView.SetDataContext(m_mapVM);
            m_mapVM.Dispatcher = Dispatcher;
            m_mapVM.Appliance = AppContainer.CurAppliance;
            m_mapVM.Scope = m_pathPath + "\\"+ "OutgoingMap";
            // Notices and questions raised by the mapper go through MessageBoxQueryService.
            m_mapVM.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            m_mapVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            m_mapVM.Load(m_map);
            map.Content = m_mapView;


            m_returnMapView = new MapView();
            m_returnMapVM = new UniDirMapVM(AppContainer.Config, true, true)
            {
                SchemaUndefinedDrop = false,
                Gen2UI = true
            };
            m_returnMapView.SetDataContext(m_returnMapVM);
            m_returnMapVM.Dispatcher = Dispatcher;
            m_returnMapVM.Appliance = AppContainer.CurAppliance;
            m_returnMapVM.Scope = m_pathPath + "\\" + "ReturnMap";
            m_returnMapVM.NotifyBehavior.Notify += MessageBoxQueryService.NotifyService;
            m_returnMapVM.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
            m_returnMapVM.Load(m_returnMap);
            returnMap.Content = m_returnMapView;

            // Set last, so bindings on this control resolve against the finished view models.
            DataContext = this;
        }

        /// <summary>
        /// Repaints all three indicators using the same red/green rule as the setters, covering
        /// values that were set before the indicators existed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (triggerSelectState != null)
                triggerSelectState.Foreground = string.IsNullOrEmpty(selectedTrigger) 
                    || selectedTrigger.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            if (endpointSelectState != null)
                endpointSelectState.Foreground = string.IsNullOrEmpty(selectedEndpoint) 
                    || selectedEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
            if (returnEndpointSelectState != null)
                returnEndpointSelectState.Foreground = string.IsNullOrEmpty(selectedReturnEndpoint) 
                    || selectedReturnEndpoint.Equals(Unselected) ? Brushes.Red : Brushes.Green;
        }

        /// <summary>
        /// Intentionally empty handler for the Unloaded event.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Popup managers, at most one of each; the Notify*Closed callbacks set them back to null
        /// so the next button click opens a new one.
        /// </summary>
        private EndpointOptsManager m_endpointManager = null;
        private DBAppSelectManager m_dbAppSelectManager = null;
        private TriggerManager m_triggerManager = null;
        private ProcManager m_procManager = null;
        /// <summary>
        /// Procedure pane opened by ShowProc_Click; SetEndpoint and RemoveProc_Click close it.
        /// </summary>
        private ViewPane m_procPane = null;

        /// <summary>
        /// Applies a choice from an endpoint popup: SQLOnlyDB sets the destination (database)
        /// endpoint and any other filter sets the return endpoint, while Unselected clears the
        /// chosen side. Changing the destination closes the procedure manager and, when a procedure
        /// was chosen, clears its schema from both maps with undo history wiped, so no parameters
        /// of a procedure from the previous endpoint remain.
        /// </summary>
        public void SetEndpoint(string selectedEndpointOpts, TransactionManager.TFilter filterType )
        {
            string[] oldArray;
            if (m_editPath != null && !string.IsNullOrWhiteSpace(m_editPath.DestEndpointPath))
                oldArray = m_editPath.DestEndpointPath.Split(new char[] { '/', '\\' });
            else
                oldArray = new string[] { };

            // get old adapter name
            string oldAdapterName = oldArray.Length > 1 ? oldArray[oldArray.Length - 2] : "";
          
            if (selectedEndpointOpts.Equals(Unselected))
            {
                if (filterType == TransactionManager.TFilter.SQLOnlyDB)
                {
                    m_editPath.DestEndpointPath = "";
                    m_editPath.DestEndpoint = null;
                    SelectedEndpoint = Unselected;

                    if (m_procManager != null)
                    {
                        m_procManager.Host.Close();
                        m_procManager = null;
                    }
                    if (!string.IsNullOrEmpty(selectedProcPath))
                    {
                        // The procedure schema sits on the outgoing map's output side and the
                        // return map's input side, so both sides are cleared and undo is reset so
                        // the clearing cannot be undone.
                        ClearSchemaAction action = new ClearSchemaAction(m_mapVM, m_mapVM.OutputItemsCol);
                        m_mapVM.Execute(action);
                        m_mapVM.ClearUndoRedo();
                        SelectedProcPath = "";
                        m_map.DestSchemaPath = null;

                        action = new ClearSchemaAction(m_returnMapVM, m_returnMapVM.InputItemsCol);
                        m_returnMapVM.Execute(action);
                        m_returnMapVM.ClearUndoRedo();
                        m_returnMap.SrcSchemaPath = null;
                    }
                }
                else
                {
                    m_editPath.ReturnEndpointPath = "";
                    m_editPath.ReturnEndpoint = null;
                    SelectedReturnEndpoint = Unselected;
                }
            }
            else
            {
                // The configuration stores the path from AppContainer.GetFullPath, while the short
                // form passed in is kept for display.
                string selectedFullEndpointPath = AppContainer.GetFullPath(selectedEndpointOpts);

                if (filterType == TransactionManager.TFilter.SQLOnlyDB)
                {
                    m_editPath.DestEndpointPath = selectedFullEndpointPath;
                    m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(selectedFullEndpointPath);
                    SelectedEndpoint = selectedEndpointOpts;

                    if (m_procManager != null)
                    {
                        m_procManager.Host.Close();
                        m_procManager = null;
                    }
                    if (!string.IsNullOrEmpty(selectedProcPath))
                    {
                        ClearSchemaAction action = new ClearSchemaAction(m_mapVM, m_mapVM.OutputItemsCol);
                        m_mapVM.Execute(action);
                        m_mapVM.ClearUndoRedo();
                        SelectedProcPath = "";
                        m_map.DestSchemaPath = null;

                        action = new ClearSchemaAction(m_returnMapVM, m_returnMapVM.InputItemsCol);
                        m_returnMapVM.Execute(action);
                        m_returnMapVM.ClearUndoRedo();
                        m_returnMap.SrcSchemaPath = null;
                    }
                }
                else
                {
                    m_editPath.ReturnEndpointPath = selectedFullEndpointPath;
                    m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(selectedFullEndpointPath);
                    SelectedReturnEndpoint = selectedEndpointOpts;
                }        
            }

            // close proc pane if adapter is changed and no proc in selected endpoint
            if (m_procPane != null && oldAdapterName != "" && !m_editPath.DestEndpointPath.Contains(oldAdapterName))
            {
                // The pane is closed when the destination path no longer contains the old adapter
                // name.
                m_procPane.Close();
                m_procPane = null;
            }
        }

        /// <summary>
        /// Converts the trigger dictionary to header text: no entries give Unselected, one entry
        /// gives its key, and two or more give Multiple.
        /// </summary>
        public void SetTrigger(Dictionary<string,string> triggerDict)
        {
            if(triggerDict.Count == 0)
            {
                SelectedTrigger = Unselected;
            }
            else if (triggerDict.Count == 1)
            {
                // A Dictionary has no indexer by position, so the single entry is read through its
                // enumerator.
                var enumerator = triggerDict.GetEnumerator();
                enumerator.MoveNext();
                KeyValuePair<string, string> pair = enumerator.Current;
                SelectedTrigger = pair.Key;
            }
            else
            {
                SelectedTrigger = Multiple;
            }
        }

        /// <summary>
        /// Applies the procedure chosen in a popup. When the prototype resolves, the parameter
        /// elements are dropped in first, then the schema is bound to the outgoing map's output
        /// side and the return map's input side, and each map records its schema path and type.
        /// When the schema does not resolve, nothing changes.
        /// </summary>
        public void SetSchema(string schemaPath, TransactionManager.SType type)
        {
            UISchema schema = AppContainer.Config.ResolveUIPrototype(schemaPath);
            if (schema != null)
            {
                AddProcedureParameters(schema);

                SetSchemaAction action = new SetSchemaAction(m_mapVM, schema, m_mapVM.OutputItemsCol);
                action.Do();
                SelectedProcPath = schemaPath;
                m_map.DestSchemaPath = m_mapVM.OutputSchema.Path;
                m_map.DestSchemaType = m_mapVM.OutputSchema.SchemaType;
   
                action = new SetSchemaAction(m_returnMapVM, schema, m_returnMapVM.InputItemsCol);
                action.Do();
                m_returnMap.SrcSchemaPath = m_returnMapVM.InputSchema.Path;
                m_returnMap.SrcSchemaType = m_returnMapVM.InputSchema.SchemaType;
            }
        }

        /// <summary>
        /// Turns the procedure prototype into mapper elements. Plain parameters keep schema order,
        /// followed by the return value and then each recordset's columns with its ROWCOUNT entry.
        /// Inputs and InputOutputs go to the outgoing map's output side, while Outputs,
        /// InputOutputs and the return value go to the return map's input side. Names already
        /// present on a side are skipped, which lets UpdateProc_Click rerun this without
        /// duplicates.
        /// </summary>
        private void AddProcedureParameters(UISchema schema)
        {
            List<SchemaEntry> entries = new List<SchemaEntry>();
            UIPrototypeSchemaEntry returnValueEntry = null;

            List<UIPrototypeSchemaEntry> recordSetParameters = new List<UIPrototypeSchemaEntry>();

            // Add parameters to the mapper
            if (schema.Children != null)
            {
                foreach (UIPrototypeSchemaEntry prototypeEntry in schema.Children)
                {
                    if (prototypeEntry.Data != null)
                    {
                        // A recordset entry is collected whether or not it carries Data, and only
                        // non-recordset entries with Data become parameters.
                        if (prototypeEntry.RecordSet)
                        {
                            recordSetParameters.Add(prototypeEntry);
                        }
                        else if (prototypeEntry.Data.Direction == ParameterDirection.ReturnValue)
                        {
                            // Only one return value is kept; a later ReturnValue entry replaces an
                            // earlier one.
                            returnValueEntry = prototypeEntry;
                        }
                        else
                            entries.Add(prototypeEntry.Data.Clone() as SchemaEntry);
                    }
                    else if (prototypeEntry.RecordSet)
                    {
                        recordSetParameters.Add(prototypeEntry);
                    }
                }
            }

            // Add the return value
            if (returnValueEntry != null)
                entries.Add(returnValueEntry.Data.Clone() as SchemaEntry);

            // Add the recordset entries
            foreach (UIPrototypeSchemaEntry setTrans in recordSetParameters)
            {
                foreach (UISchema uis in setTrans.Children)
                {
                    SchemaEntry newEntry = uis.Data.Clone() as SchemaEntry;
                    // Each recordset column is made a one-dimensional array, and its direction
                    // comes from the cloned data.
                    newEntry.Type.ArrayDims = new int[] { 1 };
                    entries.Add(newEntry);
                }

                // Add the rowcount for the recordset, if we have any
                if (setTrans.GetChildCount() > 0)
                {
                    // A recordset with columns A and B named RS1 yields A, B and an automatic
                    // Output INT32 entry "RS1\ROWCOUNT", which goes only to the return map; a
                    // recordset with no children gets no ROWCOUNT.
                    SchemaEntry newEntry = new RecordSetEntry(setTrans.Name + "\\" + "ROWCOUNT", -1, new DataType(Config.BaseType.INT32));
                    newEntry.Direction = ParameterDirection.Output;
                    newEntry.AutomaticEntry = true;
                    entries.Add(newEntry);
                }
            }

            var schemaEntries = entries.ToArray();

            List<SchemaEntry> leftSchemaEntries = new List<SchemaEntry>();
            List<SchemaEntry> rightSchemaEntries = new List<SchemaEntry>();

            foreach (var schemaEntry in schemaEntries)
            {
                // InputOutput entries pass both tests, so they can land on both maps.
                bool isLeftDirection = (schemaEntry.Direction == ParameterDirection.Input ||
                                        schemaEntry.Direction == ParameterDirection.InputOutput)
                                       && m_mapVM.GetElementVM(m_mapVM.OutputItemsCol, schemaEntry.Name) == null;

                bool isRightDirection = (schemaEntry.Direction == ParameterDirection.Output ||
                                         schemaEntry.Direction == ParameterDirection.InputOutput ||
                                         schemaEntry.Direction == ParameterDirection.ReturnValue)
                                        && m_returnMapVM.GetElementVM(m_returnMapVM.InputItemsCol, schemaEntry.Name) == null;

                if (isLeftDirection) leftSchemaEntries.Add(schemaEntry);
                if (isRightDirection) rightSchemaEntries.Add(schemaEntry);
            }

            var leftAction = new DropElementsAction(m_mapVM, schema, leftSchemaEntries, m_mapVM.OutputItemsCol, 0, true);
            m_mapVM.Execute(leftAction);
            // Undo history is cleared after the drop, so the added parameters cannot be undone.
            m_mapVM.ClearUndoRedo();

            var rightAction = new DropElementsAction(m_returnMapVM, schema, rightSchemaEntries, m_returnMapVM.InputItemsCol, 0, true);
            m_returnMapVM.Execute(rightAction);
            m_returnMapVM.ClearUndoRedo();
        }

        private ViewPane m_host = null;

        /// <summary>
        /// The setter subscribes pane_Closed each time it is assigned, and it needs a non-null
        /// pane.
        /// </summary>
        public ViewPane Host
        {
            get { return m_host; }
            set
            {
                m_host = value;
                m_host.Closed += this.pane_Closed;
            }
        }

        /// <summary>
        /// Tears down everything tied to this pane when it closes: the handler is removed, trigger
        /// link editing is closed, each open popup manager is closed and released, and the layout's
        /// functoid toolbox, tag lists and procedure panes are closed.
        /// </summary>
        private void pane_Closed(object sender, RoutedEventArgs e)
        {

            m_host.Closed -= this.pane_Closed;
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
            if (m_endpointManager != null)
            {
                m_endpointManager.Host.Close();
                m_endpointManager = null;
            }
            if (m_procManager != null)
            {
                m_procManager.Host.Close();
                m_procManager = null;
            }

            AppContainer.layout.CloseFunctoidToolbox();
            AppContainer.layout.CloseTagLists();
            AppContainer.layout.CloseProcPanes();
        }

        /// <summary>
        /// Toggles the header controls. Clearing the flag starts an edit: an existing path is
        /// replaced by its clone with the display refreshed; otherwise a new path is created with a
        /// unique name that the outgoing map also takes. A new trigger helper follows, then
        /// BeginEdit on both view models. Setting the flag back only disables the controls; edit
        /// sessions end in ApplyChangesComplete or CancelChanges.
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
                tagsButton.IsEnabled = !m_readonly;
                dbButton.IsEnabled = !m_readonly;
                triggerButton.IsEnabled = !m_readonly;
                showSchemaButton.IsEnabled = !m_readonly;
                removeProcButton.IsEnabled = !m_readonly;

                if (!m_readonly)
                {
                    bool isNewTrigger = false;
                    if (m_editPath != null)
                    {
                        m_editPath = m_editPath.Clone() as MessagePath;

                        SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                        SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                    }
                    else
                    {
                        m_editPath = new MessagePath(AppContainer.Project);

                        m_editPath.Type = m_mpType;
                        // The name is built from "Procedure" using the project's name-in-use
                        // check.
                        m_editPath.Name = StringUtility.GetUniqueName("Procedure", AppContainer.Project.CheckForMessagePathNameUsed);
                        m_map.Name = m_editPath.Name;

                        SelectedEndpoint = Unselected;

                        // A new path's return endpoint defaults to the first endpoint of the
                        // "Automation" adapter when that adapter resolves and has endpoints, and
                        // is left Unselected otherwise.
                        Adapter tempAdapter = AppContainer.Config.ResolveAdapter(AppContainer.GetFullPath("Automation"));
                        if (tempAdapter != null && tempAdapter.Endpoints.Count > 0)
                        {
                            SelectedReturnEndpoint = tempAdapter.Endpoints[0].ShortPath;
                            string destPath = AppContainer.GetFullPath(SelectedReturnEndpoint);
                            m_editPath.ReturnEndpointPath = destPath;
                            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(destPath);
                        }
                        else
                        {
                            SelectedReturnEndpoint = Unselected;
                        }

                        isNewTrigger = true;
                    }

                    OnPropertyChanged("Path");

                    // isNewTrigger is true only for a path created just above.
                    m_triggerEditHelper = new ViewModels.TriggerEditHelper(m_editPath, isNewTrigger);
                    SetTrigger(m_triggerEditHelper.CurrentTriggerDict);

                    m_mapVM.EditBehavior.BeginEdit();
                    m_returnMapVM.EditBehavior.BeginEdit();

                    DataContext = this;
                }

            }
        }

        /// <summary>
        /// Each call creates a fresh list holding one lock on the message path; for unsaved content
        /// the path is null.
        /// </summary>
        public List<Lock> AcquireLocks()
        {
            m_locks = new List<Lock>();
            m_locks.Add(new Lock(LockType.MessagePath, m_pathPath));

            return m_locks;
        }

        /// <summary>
        /// Each of the four map sides must resolve to a UI schema, and the exception names the side
        /// that fails. It reads m_editPath.Map and ReturnMap, so CreateEditPathData assigns those
        /// before calling it.
        /// </summary>
        void ValidateSchemas()
        {
            if (AppContainer.Config.ResolveUISchema(m_editPath.Map.SrcSchemaPath, m_editPath.Map.SrcSchemaType) == null)
                throw new ValidationException("The source schema for the map does not exist.");
            if (AppContainer.Config.ResolveUISchema(m_editPath.Map.DestSchemaPath, m_editPath.Map.DestSchemaType) == null)
                throw new ValidationException("The destination schema for the map does not exist.");
            if (AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.SrcSchemaPath, m_editPath.ReturnMap.SrcSchemaType) == null)
                throw new ValidationException("The source schema for the inbound map '" + m_editPath.ReturnMap.Name + "' does not exist.");
            if (AppContainer.Config.ResolveUISchema(m_editPath.ReturnMap.DestSchemaPath, m_editPath.ReturnMap.DestSchemaType) == null)
                throw new ValidationException("The destination schema for the inbound map '" + m_editPath.ReturnMap.Name + "' does not exist.");
        }

        /// <summary>
        /// The return side needs a non-empty endpoint path that resolves and a non-empty return map
        /// path.
        /// </summary>
        void ValidateBiDirectionalEntries()
        {
            if (string.IsNullOrEmpty(m_editPath.ReturnEndpointPath))
                throw new ItemExistsException("No return endpoint has been specified for this message path.");
            if (AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath) == null)
                throw new ItemExistsException("The specified return endpoint does not exist.");
            if (string.IsNullOrEmpty(m_editPath.ReturnMapPath))
                throw new ItemExistsException("No return map has been specified for this message path.");
        }

        /// <summary>
        /// Checks in order the name, that the name is unique, the destination endpoint and the map
        /// path, then marks the path bidirectional and checks the return side. When "Proc1" was
        /// loaded and is renamed to "Proc2", an existing path at the new Path throws, while keeping
        /// "Proc1" skips the lookup.
        /// </summary>
        void ValidateEntries()
        {
            // verify name exists
            if (string.IsNullOrEmpty(m_editPath.Name))
                throw new MissingNameException("No message path name specified.");

            if (!m_editPath.Name.Equals(m_pathName) &&
                    AppContainer.Config.ResolveMessagePath(m_editPath.Path) != null)
                throw new ItemExistsException("A message path with the specified name already exists.");

            if (string.IsNullOrEmpty(m_editPath.DestEndpointPath))
                throw new ItemExistsException("No endpoint has been specified for this message path.");
            if (AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath) == null)
                throw new ItemExistsException("The specified destination endpoint does not exist.");

            if (string.IsNullOrEmpty(m_editPath.MapPath))
                throw new ItemExistsException("No map has been specified for this message path.");

            m_editPath.IsBidirectional = true;
            ValidateBiDirectionalEntries();
        }

        /// <summary>
        /// Builds the command that saves the edit; validation errors from CreateEditPathData
        /// propagate to the caller. A loaded path (non-empty m_pathName) produces an
        /// EditMessagePathCommand against a freshly resolved copy of the stored path and receives
        /// the held lock, while otherwise a CreateMessagePathCommand is built. Either one is
        /// wrapped by CreateEditCommand.
        /// </summary>
        public EditCommand ApplyChanges()
        {
            // The trigger change flag is reset before building, as it is in ApplyChangesComplete
            // and CancelChanges.
            m_triggerEditHelper.TriggerLinksChanged = false;
            CreateEditPathData();
            if (!string.IsNullOrEmpty(m_pathName))
            {
                MessagePath oldPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
                m_editPath.IsValid = true;
                EditMessagePathCommand editMessagePathCommand = new EditMessagePathCommand(AppContainer.Config,
                    oldPath.Project.Name, oldPath, m_editPath);

                if (m_locks != null)
                    editMessagePathCommand.MoveLockToUIManagedLocks(m_locks[0]);
                return CreateEditCommand(editMessagePathCommand, false);
            }

            CreateMessagePathCommand createMessagePathCommand = new CreateMessagePathCommand(AppContainer.Config.ConfigVersion,
                AppContainer.Project.Name, m_editPath);
            
            return CreateEditCommand(createMessagePathCommand, true);
        }

        /// <summary>
        /// Order matters: binding errors are checked first, then each map is validated and
        /// extracted, and the results are attached to the path before ValidateEntries and
        /// ValidateSchemas read them. The output schema and operation are generated only after
        /// every check has passed.
        /// </summary>
        private void CreateEditPathData()
        {
            string msg;
            if (IsInvalidFields(out msg)) throw new ValidationException(msg);

            // Create the edit map
            m_editMap = new CompoundMap(AppContainer.Project, m_editPath.Name);
            m_editMap.OutgoingMap = GetEditedMap(m_mapVM);
            m_editMap.ReturnMap = GetEditedMap(m_returnMapVM);

            // We have a valid edit map, so save it
            m_editPath.Map = m_editMap.OutgoingMap;
            m_editPath.MapPath = m_editMap.OutgoingMap.Path;

            m_editPath.ReturnMap = m_editMap.ReturnMap;
            m_editPath.ReturnMapPath = m_editMap.ReturnMap.Path;

            // resolve endpoints
            m_editPath.DestEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.DestEndpointPath);
            m_editPath.ReturnEndpoint = AppContainer.Config.ResolveEndpoint(m_editPath.ReturnEndpointPath);

            ValidateEntries();
            ValidateSchemas();

            m_editPath.ZipDocument = false;

            int outputMapIndex = 0; // use the first output map
            m_editPath.CreateOutputSchema(outputMapIndex, AppContainer.Config, true);
            m_editPath.CreateOperation();
        }

        /// <summary>
        /// Raises a ValidationException with WarningFailed set when DisplayWarnings returns false,
        /// and a plain one when the view model reports an error message; otherwise it marks the
        /// view model valid and returns its edited map.
        /// </summary>
        private Map GetEditedMap(MapViewModel mapVM)
        {
            if (!mapVM.ValidationBehavior.DisplayWarnings())
                throw new ValidationException("Validation warnings failed") { WarningFailed = true };

            // Check specified map for default errors
            string errorMessage = mapVM.ValidationBehavior.Error;
            if (errorMessage != null)
                throw new ValidationException(errorMessage);

            mapVM.IsValid = true;
            Map editMap = mapVM.CreateEditedMap();

            return editMap;
        }

        /// <summary>
        /// Wraps the message-path command with the map changes. The map is created for a new path
        /// or edited from m_topMap otherwise; tag edits for both maps and the trigger edits follow,
        /// and the message-path command is added last.
        /// </summary>
        private EditCommand CreateEditCommand(EditCommand cmd, bool bNewPath)
        {
            CompositeEditCommand compCommand = new CompositeEditCommand(AppContainer.Config.ConfigVersion);


            if (bNewPath)
            {
                // Create the new map
                compCommand.AddCommand(new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, (Map)m_editMap));
            }
            else
            {
                // Update the existing map
                compCommand.AddCommand(new EditMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, (Map)m_topMap, (Map)m_editMap));
            }

            compCommand.AddCommand(m_mapVM.CreateMapTagEditCommands(m_editMap.OutgoingMap));
            compCommand.AddCommand(m_returnMapVM.CreateMapTagEditCommands(m_editMap.ReturnMap));
            compCommand.AddCommand(m_triggerEditHelper.AddTriggerEdits());
            compCommand.AddCommand(cmd);

            return compCommand;
        }

        /// <summary>
        /// Runs after the command has been applied: it records the saved name and path, rescopes
        /// both view models, re-resolves the path, adopts the edited compound map, ends both edit
        /// sessions, reloads the maps and retitles the host as "Transaction: &lt;path&gt;".
        /// </summary>
        public List<Lock> ApplyChangesComplete()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;
            m_pathName = m_editPath.Name;
            m_pathPath = m_editPath.Path;
            m_mapVM.Scope = m_pathPath + "\\" + "OutgoingMap";
            m_returnMapVM.Scope = m_pathPath + "\\" + "ReturnMap";

            // From here m_editPath is the configuration object again, and the next switch out of
            // read-only clones it once more.
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);

            m_topMap = m_editMap;
            m_map = m_editMap.OutgoingMap;
            m_returnMap = m_editMap.ReturnMap;

            DataContext = this;

            m_mapVM.EditBehavior.EndEdit();
            m_returnMapVM.EditBehavior.EndEdit();

            m_mapVM.Load(m_map);
            m_returnMapVM.Load(m_returnMap);


            if (m_host != null)
            {
                m_host.Title = "Transaction: " + m_pathPath;
            }

            return m_locks;
        }

        /// <summary>
        /// Abandons the edit: both view models cancel and refresh, and the path is re-resolved from
        /// the configuration. A path that was never saved resolves to null, which resets every
        /// selection to Unselected or empty; otherwise the selections and trigger helper are
        /// rebuilt from the stored path.
        /// </summary>
        public List<Lock> CancelChanges()
        {
            m_triggerEditHelper.TriggerLinksChanged = false;
            m_mapVM.EditBehavior.CancelEdit();
            m_mapVM.OnRequestUpdate();
            m_returnMapVM.EditBehavior.CancelEdit();
            m_returnMapVM.OnRequestUpdate();
            m_editPath = AppContainer.Config.ResolveMessagePath(m_pathPath);
            OnPropertyChanged("Path");
            if (m_editPath != null)
            {
                SelectedEndpoint = m_editPath.DisplayDestEndpointPath;
                SelectedProcPath = m_editPath.Map.DestSchemaPath;
                SelectedReturnEndpoint = m_editPath.DisplayReturnEndpointPath;
                m_triggerEditHelper = new ViewModels.TriggerEditHelper(m_editPath, false);
                SetTrigger(m_triggerEditHelper.CurrentTriggerDict);
            }
            else
            {
                SelectedEndpoint = Unselected;
                SelectedProcPath = "";
                SelectedReturnEndpoint = Unselected;
                SelectedTrigger = Unselected;
            }
            DataContext = this;

            return m_locks;
        }

        /// <summary>
        /// Reloads both maps from the configuration, but only while read-only with a loaded path,
        /// so pending edits are not overwritten.
        /// </summary>
        public override void RefreshContents()
        {
            if (m_readonly && m_editPath != null)
            {
                m_map = AppContainer.Config.ResolveMap(m_editPath.MapPath);
                m_mapVM.Load(m_map);
                m_mapVM.OnRequestUpdate();
                m_returnMap = AppContainer.Config.ResolveMap(m_editPath.ReturnMapPath);
                m_returnMapVM.Load(m_returnMap);
                m_returnMapVM.OnRequestUpdate();
            }
        }

        /// <summary>
        /// Focuses the name box and selects its text.
        /// </summary>
        public void GetObjectFocus()
        {
            PathName.Focus();
            PathName.SelectAll();
        }

        public int GetContextHelpID()
        {
            return SELLELIN.HelpInterface.ContextIDs.Procedure_Transaction;
        }

        /// <summary>
        /// Returns a bare "Changed" element and resets the flag when trigger links changed;
        /// otherwise it returns a "ProcTransaction" element holding the Name attribute and the
        /// exports of the outgoing map, the return map and the path, in that order.
        /// </summary>
        public XmlElement ExportEditableObject(XmlDocument xmlDoc)
        {
            if (m_triggerEditHelper.TriggerLinksChanged)
            {
                m_triggerEditHelper.TriggerLinksChanged = false;
                return xmlDoc.CreateElement("Changed");
            }
            XmlElement elem = xmlDoc.CreateElement("ProcTransaction");
            elem.SetAttribute("Name", this.Name);
            elem.AppendChild(m_editPath.Map.Export(xmlDoc));
            elem.AppendChild(m_editPath.ReturnMap.Export(xmlDoc));
            elem.AppendChild(m_editPath.Export(xmlDoc));
            return elem;
        }

        /// <summary>
        /// Checks only the PathName text binding. On a binding error it focuses the box and returns
        /// its message, and otherwise it returns false with a success text.
        /// </summary>
        private bool IsInvalidFields(out string msg)
        {
            var be1 = PathName.GetBindingExpression(TextBox.TextProperty);
            if (be1.HasError)
            {
                PathName.Focus();
                msg = be1.ValidationError.ErrorContent.ToString();
                return true;
            }
            
            msg = "Validation successful.";
            return false;
        }

        /// <summary>
        /// Identifies this pane by its path alone.
        /// </summary>
        public string[] GetKeyContent()
        {
            return new string[] { m_pathPath };
        }

        /// <summary>
        /// Builds the same single-path shape as GetKeyContent, so a key made from a path equals the
        /// key of the pane showing it.
        /// </summary>
        public static string[] CreateKeyContent(string path)
        {
            return new string[] { path };
        }

        /// <summary>
        /// Only the transaction path is saved; Import reloads everything else from the
        /// configuration.
        /// </summary>
        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("ProcTransactionContent");

            elem.SetAttribute("Transaction", m_pathPath);

            return elem;
        }

        /// <summary>
        /// A missing "Transaction" attribute makes GetNamedItem return null and the Value read
        /// fail; this and any failure in InitializeContent are wrapped in an XmlException.
        /// </summary>
        public void Import(XmlElement elem)
        {
            try
            {
                InitializeContent(elem.Attributes.GetNamedItem("Transaction").Value);
            }
            catch (Exception e)
            {
                throw new XmlException("An error occured while parsing an ProcTransactionContent object.", e);
            }
        }

        /// <summary>
        /// Opens the tag list positioned at the tags button inside this pane's host.
        /// </summary>
        private void Tags_Click(object sender, RoutedEventArgs e)
        {
            AppContainer.layout.OpenPositionedTagList(tagsButton, Host);
        }

        /// <summary>
        /// Each Notify*Closed callback is registered with its manager and clears the field, so the
        /// next click opens a new manager.
        /// </summary>
        private void NotifyDBAppSelectManagerClosed()
        {
            m_dbAppSelectManager = null;
        }

        private void NotifyTriggerManagerClosed()
        {
            m_triggerManager = null;
        }

        private void NotifyEndpointManagerClosed(string adapter)
        {
            m_endpointManager = null;
        }

        private void NotifyProcManagerClosed()
        {
            m_procManager = null;
        }

        /// <summary>
        /// The first click opens the trigger manager, and later clicks focus it and pass the
        /// current helper, because ReadOnly and CancelChanges replace the helper.
        /// </summary>
        private void Trigger_Click(object sender, RoutedEventArgs e)
        {
            // Is the trigger manager already open for this map?
            if (m_triggerManager == null)
            {
                m_triggerManager = AppContainer.layout.OpenPositionedTriggerManager(
                               triggerButton, this, TransactionManager.TFilter.Auto, m_triggerEditHelper);
                m_triggerManager.RegisterNotifyClosed(NotifyTriggerManagerClosed);
            }
            else
            {
                m_triggerManager.Host.Focus();
                m_triggerManager.SetTriggerHelper(m_triggerEditHelper);
            }
        }

        /// <summary>
        /// isSettingOutput is true when the outgoing map already has a destination schema, that is
        /// once a procedure has been chosen. The manager opens with the SQLOnlyDB filter and the
        /// current destination endpoint path.
        /// </summary>
        private void DB_Click(object sender, RoutedEventArgs e)
        {
            bool isSettingOutput;
            if(string.IsNullOrEmpty(m_map.DestSchemaPath))
                isSettingOutput = false;
            else
                isSettingOutput = true;

            // Is the endpoint manager already open for this map?
            if (m_dbAppSelectManager == null)
            {
                m_dbAppSelectManager = AppContainer.layout.OpenPositionedDBAppSelectManager(
                                dbButton, this, TransactionManager.TFilter.SQLOnlyDB, m_editPath.DestEndpointPath, isSettingOutput);
                m_dbAppSelectManager.RegisterNotifyClosed(NotifyDBAppSelectManagerClosed);
            }
            else
            {
                m_dbAppSelectManager.Host.Focus();
            }
        }

        /// <summary>
        /// Opens the endpoint manager with the Auto filter and the current return endpoint path, or
        /// focuses it if it is already open; in SetEndpoint, any filter other than SQLOnlyDB
        /// updates the return endpoint.
        /// </summary>
        private void ReturnEndpoint_Click(object sender, RoutedEventArgs e)
        {
            // Is the endpoint manager already open for this map?
            if (m_endpointManager == null)
            {
                m_endpointManager = AppContainer.layout.OpenPositionedEndpointManager(
                                returnEndpointButton, this, TransactionManager.TFilter.Auto, m_editPath.ReturnEndpointPath, null);
                m_endpointManager.RegisterNotifyClosed(NotifyEndpointManagerClosed);
            }
            else
            {
                m_endpointManager.Host.Focus();
            }
        }

        /// <summary>
        /// Needs SelectedEndpoint in exactly "adapter\endpoint" form whose adapter, resolved at
        /// "\&lt;project&gt;\adapter", is a DbAdapter. With project "P", "Db1\Ep1" resolves
        /// "\P\Db1", while "Unselected" splits into one part and reports an invalid endpoint.
        /// </summary>
        private void Proc_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedEndpoint))
            {
                AppContainer.ShowMessageBox("No endpoint selected.", "Information");
                return;
            }

            if (m_procManager != null)
            {
                m_procManager.Host.Focus();
                return;
            }

            string[] tempArray = SelectedEndpoint.Split(new char[] { '\\' });
            if (tempArray.Length == 2)
            {
                if (AppContainer.Config.ResolveAdapter("\\" + AppContainer.Project.Name + "\\" + tempArray[0]) is DbAdapter dbAdapter)
                {
                    m_procManager = AppContainer.layout.OpenPositionedProcManager(
                                    procButton, this, dbAdapter);
                    m_procManager.RegisterNotifyClosed(NotifyProcManagerClosed);
                        return;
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
                return;
            }
        }

        /// <summary>
        /// The opened pane is kept so SetEndpoint and RemoveProc_Click can close it.
        /// </summary>
        private void ShowProc_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectedProcPath))
            {
                AppContainer.ShowMessageBox("No procedure selected.", "Information");
                return;
            }

            m_procPane = AppContainer.layout.OpenPositionedProcPane(SelectedProcPath, Host);
        }

        /// <summary>
        /// Re-reads the current prototype and adds any parameters not yet present; existing
        /// elements are left as they are.
        /// </summary>
        private void UpdateProc_Click(object sender, RoutedEventArgs e)
        {
            UISchema schema = AppContainer.Config.ResolveUIPrototype(SelectedProcPath);
            if (schema != null)
                AddProcedureParameters(schema);
        }

        /// <summary>
        /// After confirmation, clears the procedure schema from the outgoing map's output side and
        /// the return map's input side with undo reset, clears the selection, and closes the
        /// procedure manager and pane.
        /// </summary>
        private void RemoveProc_Click(object sender, RoutedEventArgs e)
        {
            if (AppContainer.ShowMessageBox(
                "Are you sure you want to remove the procedure associated with this transaction? All items in the transaction that are related to this procedure will be removed and disconnected.",
                "Confirm Remove Procedure", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
            {
                ClearSchemaAction action = new ClearSchemaAction(m_mapVM, m_mapVM.OutputItemsCol);
                m_mapVM.Execute(action);
                m_mapVM.ClearUndoRedo();

                action = new ClearSchemaAction(m_returnMapVM, m_returnMapVM.InputItemsCol);
                m_returnMapVM.Execute(action);
                m_returnMapVM.ClearUndoRedo();
                SelectedProcPath = "";

                if (m_procManager != null)
                {
                    m_procManager.Host.Close();
                    m_procManager = null;
                }
                if (m_procPane != null) 
                {
                    m_procPane.Close();
                    m_procPane = null;
                }
            }
        }

        /// <summary>
        /// Builds a popup menu with Constant, a separator, Functoid, then the automation schema's
        /// input macros and the output macros of the outgoing map's destination schema. Each macro
        /// group is preceded by a separator only when it is non-empty, and a menu item's Tag is
        /// either a string or the MacroEntry itself.
        /// </summary>
        private void LogicBtn_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu buttonMenu = new ContextMenu();
            MenuItem item;

            item = new MenuItem();
            item.Header = "Constant";
            item.Tag = "Constant";
            item.Click += logicSelectComplete;
            buttonMenu.Items.Add(item);
            buttonMenu.Items.Add(new Separator());

            item = new MenuItem();
            item.Header = "Functoid";
            item.Tag = "Functoid";
            item.Click += logicSelectComplete;
            buttonMenu.Items.Add(item);

            UISchema automationSchema = AppContainer.Config.AutomationSchema;
            if (automationSchema != null)
            {
                Collection<MacroEntry> inputMacros = automationSchema.GetInputMacros();
                if (inputMacros.Count > 0)
                {
                    buttonMenu.Items.Add(new Separator());
                }

                foreach (MacroEntry entry in inputMacros)
                {
                    item = new MenuItem();
                    item.Header = entry.Name;
                    item.Tag = entry;
                    item.Click += logicSelectComplete;
                    buttonMenu.Items.Add(item);
                }
            }

            UISchema outputSchema = AppContainer.Config.ResolveUISchema(m_map.DestSchemaPath, m_map.DestSchemaType); 
            if (outputSchema != null)
            {
                Collection<MacroEntry> outputMacros = outputSchema.GetOutputMacros();
                if (outputMacros.Count > 0)
                {
                    buttonMenu.Items.Add(new Separator());
                }

                foreach (MacroEntry entry in outputMacros)
                {
                    item = new MenuItem();
                    item.Header = entry.Name;
                    item.Tag = entry;
                    item.Click += logicSelectComplete;
                    buttonMenu.Items.Add(item);
                }
            }
                        
            // Display the menu
            buttonMenu.PlacementTarget = LogicBtn;
            buttonMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            buttonMenu.IsOpen = true;
        }
        /// <summary>
        /// Unsubscribes from the clicked item. Functoid opens the toolbox, Constant switches the
        /// outgoing mapper to add a constant with no macro, and a MacroEntry tag sets the macro
        /// name with constants off.
        /// </summary>
        private void logicSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            item.Click -= logicSelectComplete;
            string strTag = item.Tag as string;
            if (strTag == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
            }
            else if (strTag == "Constant")
            {
                m_mapView.Mapper.AddMacro = "";
                m_mapView.Mapper.AddConstant = true;
            }
            else
            {
                MacroEntry entry = item.Tag as MacroEntry;
                if (entry != null)
                {
                    m_mapView.Mapper.AddMacro = entry.Name;
                    m_mapView.Mapper.AddConstant = false;
                }
                }
        }
        /// <summary>
        /// Mirrors LogicBtn_Click for the return map: input macros come from the return map's
        /// source schema, and output macros come from the automation schema.
        /// </summary>
        private void ReturnLogicBtn_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu buttonMenu = new ContextMenu();
            MenuItem item;

            item = new MenuItem();
            item.Header = "Constant";
            item.Tag = "Constant";
            item.Click += returnLogicSelectComplete;
            buttonMenu.Items.Add(item);
            buttonMenu.Items.Add(new Separator());

            item = new MenuItem();
            item.Header = "Functoid";
            item.Tag = "Functoid";
            item.Click += returnLogicSelectComplete;
            buttonMenu.Items.Add(item);

            UISchema m_returnInputSchema = AppContainer.Config.ResolveUISchema(m_returnMap.SrcSchemaPath, m_returnMap.SrcSchemaType);
            if (m_returnInputSchema != null)
            {
                Collection<MacroEntry> inputMacros = m_returnInputSchema.GetInputMacros();
                if (inputMacros.Count > 0)
                {
                    buttonMenu.Items.Add(new Separator());
                }

                foreach (MacroEntry entry in inputMacros)
                {
                    item = new MenuItem();
                    item.Header = entry.Name;
                    item.Tag = entry;
                    item.Click += returnLogicSelectComplete;
                    buttonMenu.Items.Add(item);
                }
            }

            UISchema automationReturnSchema = AppContainer.Config.AutomationSchema;
            if (automationReturnSchema != null)
            {
                Collection<MacroEntry> outputMacros = automationReturnSchema.GetOutputMacros();
                if (outputMacros.Count > 0)
                {
                    buttonMenu.Items.Add(new Separator());
                }

                foreach (MacroEntry entry in outputMacros)
                {
                    item = new MenuItem();
                    item.Header = entry.Name;
                    item.Tag = entry;
                    item.Click += returnLogicSelectComplete;
                    buttonMenu.Items.Add(item);
                }
            }

            // Display the menu
            buttonMenu.PlacementTarget = ReturnLogicBtn;
            buttonMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            buttonMenu.IsOpen = true;
        }
        /// <summary>
        /// Same dispatch as logicSelectComplete, applied to the return map's mapper.
        /// </summary>
        private void returnLogicSelectComplete(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            item.Click -= returnLogicSelectComplete;
            string strTag = item.Tag as string;
            if (strTag == "Functoid")
            {
                AppContainer.layout.OpenFunctoidToolbox();
            }
            else if (strTag == "Constant")
            {
                m_returnMapView.Mapper.AddMacro = "";
                m_returnMapView.Mapper.AddConstant = true;
            }
            else
            {
                MacroEntry entry = item.Tag as MacroEntry;
                if (entry != null)
                {
                    m_returnMapView.Mapper.AddMacro = entry.Name;
                    m_returnMapView.Mapper.AddConstant = false;
                }
            }
        }

        /// <summary>
        /// Requests debug data only when the outgoing view model is not already showing it.
        /// </summary>
        private void Debug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM vm = this.MapViewModel;
            if (!vm.ShowingDebug)
            {
                vm.RequestDebug();
            }
        }

        private void Debug_Unchecked(object sender, RoutedEventArgs e)
        {
            this.MapViewModel.ClearDebug();
        }
        /// <summary>
        /// Return-map counterpart of Debug_Checked.
        /// </summary>
        private void ReturnDebug_Checked(object sender, RoutedEventArgs e)
        {
            UniDirMapVM vm = this.ReturnMapViewModel;
            if (!vm.ShowingDebug)
            {
                vm.RequestDebug();
            }
        }

        private void ReturnDebug_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ReturnMapViewModel.ClearDebug();
        }

        /// <summary>
        /// Copies nothing before the null check; it raises PropertyChanged only when a handler is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Escape goes to both map views first and is marked handled when either one cancelled a
        /// pending logic click; other keys, or an Escape neither view used, go to the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // propagate Escape key down to the map content
            if (e.Key == Key.Escape)
            {
                bool result = this.m_mapView.CancelLogicClick();

                // The return view's call sits left of ||, so it runs even when the outgoing view
                // already cancelled.
                result = this.m_returnMapView.CancelLogicClick() || result;
                if (result)
                {
                    e.Handled = true;
                }
                else
                {
                    // pass other key stuff on for other handlers
                    base.OnKeyDown(e);
                }
                return;
            }
            // pass other key stuff on for other handlers
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Opens the trigger and endpoint status panes, then preselects this transaction's triggers
        /// and destination endpoint in them.
        /// </summary>
        private void transactionManagementButton_Click(object sender, RoutedEventArgs e)
        {
            ViewPane triggerPane = AppContainer.layout.OpenTriggersStatusPane();
            ViewPane endpointPane = AppContainer.layout.OpenEndpointsStatusPane();

            // this is ugly but the only way to make sure the subpanes in outer panes are populated
            SelectTriggers(triggerPane);
            SelectEndpoints(endpointPane);
        }

        /// <summary>
        /// Walks every trigger of every project adapter and selects those whose ShortPath is a key
        /// in the current trigger dictionary.
        /// </summary>
        void SelectTriggers(ViewPane triggerPane)
        {
            List<object> triggerListForSelection = new List<object>();
            TriggersStatusContent triggerStatus = triggerPane.Content as TriggersStatusContent;
            // Find the trigger items from the config
            foreach (Adapter ctrlAdapter in AppContainer.Project.Adapters)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement elem = ctrlAdapter.Export(doc);
                string adapterName = elem.GetAttribute("Type");

                IEnumerable<Trigger> endpoints = ctrlAdapter.Triggers.Select(t => t);

                foreach (Trigger trigger in endpoints)
                {
                    if (m_triggerEditHelper.CurrentTriggerDict.ContainsKey(trigger.ShortPath))
                    {
                        triggerListForSelection.Add(trigger);
                    }
                }
            }
            triggerStatus.SelectTriggers(triggerListForSelection);
        }

        /// <summary>
        /// Reads the text shown in endpointSelectState and splits it on '\', dropping empty parts.
        /// When there are at least two parts, the first part names the adapter: a sole endpoint is
        /// selected directly, otherwise the endpoint whose ShortPath equals the whole text.
        /// "Db1\Ep2" selects Ep2 of Db1, and "Unselected" selects nothing.
        /// </summary>
        void SelectEndpoints(ViewPane endpointPane)
        {
            List<object> endpointListForSelection = new List<object>();
            string inputText = endpointSelectState.Text;

            var inputTextArray = inputText.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (inputTextArray.Length > 1)
            {
                AppContainer.Project.Adapters.TryGetValue(inputTextArray[0], out Adapter adapter);
                if (adapter?.Endpoints.Count == 1)
                {
                    endpointListForSelection.Add(adapter.Endpoints[0]);
                }
                else if (adapter != null)
                {
                    foreach (Endpoint endpoint in adapter.Endpoints)
                    {
                        if (endpoint.ShortPath == inputText)
                        {
                            endpointListForSelection.Add(endpoint);
                            break;
                        }
                    }
                }
            }
            ((EndpointsStatusContent)endpointPane.Content)?.SelectEndpoints(endpointListForSelection);
        }
    }
}
