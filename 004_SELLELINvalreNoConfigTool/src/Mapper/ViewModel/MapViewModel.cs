/*
 * Base view model for a map editor whose elements, connections and functoids live in columns that
 * subclasses supply through the abstract accessors. Load attaches a map, and RestoreSettings
 * copies its Name and IsValid into local state and rebuilds the items. Changes are accepted only
 * between the edit behavior's begin and end callbacks. Ending an edit writes the state back to the
 * loaded map, and cancelling reloads it from that map. User changes run as map actions on undo and
 * redo stacks, which are emptied at each edit boundary. Validation callbacks and appliance debug
 * results work on the same item collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Collections;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.ConfigTool.Mapper.Commands;
using System.Windows;
using SELLELIN.valreNo.ConfigTool.Mapper.MapActions;
using System.Xml;
using System.Windows.Threading;
using SELLELIN.Tools.Services;
using System.ComponentModel;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using System.Data;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.valreNo.EditModel.Exceptions;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.EditCommands;
using SchemaType = SELLELIN.valreNo.EditModel.UISchemas.SchemaType;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    /// <summary>
    /// Subclasses supply the columns and their item collections; this class keeps the selection,
    /// undo/redo, edit lifecycle, validation and debug handling that work across them.
    /// </summary>
    public abstract class MapViewModel : ViewModelBase, IRequestRefresh
    {
        /// <summary>
        /// Items the user has selected. SetSelected, SelectAll and DeselectAll keep this list in
        /// step with each item's IsSelected flag, and Load empties it so no item from a previous
        /// map is reached.
        /// </summary>
        private readonly IList<MapItemViewModel> m_selectedItems = new List<MapItemViewModel>();
        /// <summary>
        /// Actions that can be undone, newest on top. Execute and Apply push here and dispose
        /// everything on the redo stack, so a new action makes earlier undone actions unreachable.
        /// </summary>
        private Stack<BaseMapAction> m_undoList = new Stack<BaseMapAction>();
        /// <summary>
        /// Actions moved here by Undo and moved back by Redo; entries are disposed whenever the
        /// stack is cleared.
        /// </summary>
        private Stack<BaseMapAction> m_redoList = new Stack<BaseMapAction>();

        /// <summary>
        /// When true, AllowDrop accepts drops only onto columns whose schema is the configuration's
        /// automation schema.
        /// </summary>
        public bool ProcedureMap = false;
        /// <summary>
        /// When false, AllowDrop refuses drops onto a column that has no schema yet.
        /// </summary>
        public bool SchemaUndefinedDrop = true;

        private bool rightToLeftMap = false;
        private bool gen2UI = false;

        /// <summary>
        /// Scroll index kept by OnRequestScrollToPosition when nothing is subscribed to
        /// RequestScrollToPosition.
        /// </summary>
        int m_requestIndex;

        /// <summary>
        /// True only while RestoreSettings runs, letting the Name and IsValid setters accept values
        /// outside edit mode.
        /// </summary>
        bool m_init;

        Map m_map;
        string m_scope;
        string m_name;
        bool m_isValid;
        IApplianceInfoService m_appliance;
        RelayCommand m_debugMapCmd;
        RelayCommand m_clearDebugCmd;
        RelayCommand m_connectAllCmd;
        /// <summary>
        /// Backs GettingDebugValues: set by RequestDebug and cleared by UnloadDebug.
        /// </summary>
        bool m_debugging;

        public MapViewModel(global::SELLELIN.valreNo.EditModel.UIConfig config)
        {
            // Both behaviors are kept in typed locals because the edit callbacks and validation
            // registrations below need their concrete types rather than the base properties.
            ValidationBehavior validator = new ValidationBehavior(this);
            DataEditBehavior editor = new DataEditBehavior(this);
            EditBehavior = editor;
            ValidationBehavior = validator;
            DisplayBehavior = new DisplayBehavior(this);
            NotifyBehavior = new NotifyBehavior(this);
            QueryBehavior = new QueryBehavior(this);
            SyncBehavior = new SyncBehavior(this);

            // Callbacks for when editing starts, is cancelled, and ended.
            editor.OnBeginEdit = OnBeginEdit;
            editor.OnCancelEdit = OnCancelEdit;
            editor.OnEndEdit = OnEndEdit;

            // Provide validation methods in order to do majority of
            // validation at EndEdit time.
            validator.RegisterValidation(ValidateElements);
            // Name validation is keyed to the Name property. The element and functoid checks
            // return error texts, while the controller check is registered as a warning the user
            // may accept.
            validator.RegisterValidation("Name", ValidateName);
            validator.RegisterValidation(ValidateFunctoids);
            validator.RegisterValidationWarning(ValidateControllers);

            // Each command pairs an execute delegate with an availability check. The editing
            // commands test EditBehavior.IsEditing, and Execute also ignores actions outside edit
            // mode.
            RegisterCommand(ApplicationCommands.Undo, param => Undo(), param => CanUndo);
            RegisterCommand(ApplicationCommands.Redo, param => Redo(), param => CanRedo);
            RegisterCommand(ApplicationCommands.Delete, param => DeleteSelection(), param => EditBehavior.IsEditing && SelectedItems.Any());
            RegisterCommand(MapperCommands.SelectAllCmd, param => SelectAll());
            RegisterCommand(MapperCommands.InsertRowCmd, param => InsertRow(param), param => CanEditRow(param));
            RegisterCommand(MapperCommands.DeleteRowCmd, param => DeleteRow(param), param => CanEditRow(param));
            RegisterCommand(MapperCommands.SelectInputsCmd, param => SelectInputs());
            RegisterCommand(MapperCommands.SelectOutputsCmd, param => SelectOutputs());
            RegisterCommand(MapperCommands.ConnectInputCmd, param => ConnectInputs(), param => CanConnectInputs());
            RegisterCommand(MapperCommands.ConnectOutputCmd, param => ConnectOutputs(), param => CanConnectOutputs());
            RegisterCommand(MapperCommands.DuplicateFunctoidsCmd, param => DuplicateSelection(), param => CanDuplicate());
            RegisterCommand(ApplicationCommands.Copy, param => Copy(), param => CanCopy());
            RegisterCommand(ApplicationCommands.Paste, param => Paste(), param => CanPaste());

            // Functoid definitions deleted or edited elsewhere in the configuration are reflected
            // in this map; OnDispose removes these handlers again.
            Config = config;
            Config.UserFunctoidDeleted += OnDeleteFunctoids;
            Config.UserFunctoidEdited += OnRefreshFunctoids;
        }

        #region Disposal

        protected override void OnDispose()
        {
            // Detaches from the appliance's debug event and the configuration events so they stop
            // referencing this view model, then disposes children and any actions held for undo or
            // redo.
            if (m_appliance != null)
            {
                m_appliance.DebugMapEvent -= OnDebug;
            }

            Config.UserFunctoidEdited -= OnRefreshFunctoids;
            Config.UserFunctoidDeleted -= OnDeleteFunctoids;

            Children.ForEach(child => child.Dispose());

            ClearUndoRedo();

            base.OnDispose();
        }

        #endregion Disposal

        #region Cross Object Syncronization

        public event Action<object> RequestRefresh;
        public void OnRequestRefresh() { if (RequestRefresh != null) { RequestRefresh(this); } }

        public event Action<int> RequestScrollToPosition;
        public bool RightToLeftMap
        {
            get { return rightToLeftMap; }
            set { rightToLeftMap = value; }
        }

        public bool Gen2UI
        {
            get { return gen2UI; }
            set { gen2UI = value; }
        }

        public bool ScrollRequestMade { get; set; }

        public int RequestIndex
        {
            get { return m_requestIndex; }
            set { m_requestIndex = value; }
        }

        /// <summary>
        /// If a view has subscribed, the scroll index goes straight to it. Otherwise
        /// ScrollRequestMade is set and the index is stored in RequestIndex, so a view attached
        /// later can act on the pending request.
        /// </summary>
        public void OnRequestScrollToPosition(int scrollIndex)
        {
            if (RequestScrollToPosition != null)
            {
                RequestScrollToPosition(scrollIndex);
            }
            else
            {
                ScrollRequestMade = true;
                RequestIndex = scrollIndex;
            }
        }

        /// <summary>
        /// Makes the given item the only selection and scrolls to its FirstIndex.
        /// </summary>
        public void OnRequestBringIntoView(MapItemViewModel mapItemModel)
        {
            DeselectAll();
            SetSelected(mapItemModel, true);
            OnRequestScrollToPosition(mapItemModel.FirstIndex);
        }

        public event Action<object> RequestUpdate;
        public void OnRequestUpdate() { if (RequestUpdate != null) { RequestUpdate(this); } }

        #endregion Cross Object Syncronization

        #region Abstract

        /// <summary>
        /// Subclass hooks. SaveSettingsOverride runs after Name and IsValid are written, and
        /// SaveChildren follows it when an edit ends. Load rebuilds the view items from Map inside
        /// RestoreSettings. GetMap returns a new Map for CreateEditedMap, and CreateEditItems fills
        /// that map from the current items.
        /// </summary>
        protected abstract void SaveSettingsOverride(Map m);
        protected abstract void SaveChildren();
        protected abstract void Load();
        protected abstract Map GetMap();
        protected abstract void CreateEditItems(Map m);

        /// <summary>
        /// Children covers every item. Elements, Connections and Functoids are the subsets that
        /// validation, debugging and functoid refresh walk.
        /// </summary>
        public abstract IEnumerable<MapItemViewModel> Children { get; }
        public abstract IEnumerable<MapElementViewModel> Elements { get; }
        public abstract IEnumerable<MapEntryViewModel> Connections { get; }
        public abstract IEnumerable<FunctoidViewModel> Functoids { get; }

        public abstract IEnumerable<MapColumn> GetElementColumns();
        public abstract IEnumerable<MapColumn> GetConnectionColumns();
        public abstract IEnumerable<MapColumn> GetFunctoidColumns();

        public abstract MapColumn GetColumn(string name);
        public abstract MapColumn GetInputColumn();
        public abstract MapColumn GetOutputColumn();
        public abstract bool ColumnExists(MapColumn col);

        /// <summary>
        /// GetSchema can yield null for a column without a schema; ValidateElement, AllowDrop and
        /// ValidateSchema each handle that case.
        /// </summary>
        public abstract UISchema GetSchema(MapColumn col);
        public abstract void SetSchema(MapColumn col, UISchema schema);
        public abstract void ClearSchema(MapColumn col);

        /// <summary>
        /// Column collections through which the handlers in this class add and remove items.
        /// GetElementCollection may return null, which AssertUniqueMsg and GetElementVM check for.
        /// </summary>
        public abstract IList GetCollection(MapColumn col);
        public abstract IList<MapElementViewModel> GetElementCollection(MapColumn col);
        public abstract IList<MapEntryViewModel> GetEntryCollection(MapColumn col);
        public abstract IList<FunctoidViewModel> GetFunctoidCollection(MapColumn col);

        #endregion Abstract

        #region Load/Edit

        public UIConfig Config { get; private set; }
        /// <summary>
        /// True while Load swaps the map and rebuilds the items.
        /// </summary>
        public bool Loading { get; private set; }

        public IList<MapItemViewModel> SelectedItems
        {
            get { return m_selectedItems; }
        }

        public MapItemViewModel Active { get; set; }

        public Map Map
        {
            get { return m_map; }
        }

        public string Name
        {
            get { return m_name; }
            // Changing the name outside edit mode throws, except while RestoreSettings runs;
            // assigning the same value does nothing and raises no notification.
            set
            {
                if (m_name != value)
                {
                    if (!m_init && !EditBehavior.IsEditing)
                    {
                        throw new InvalidOperationException("Can't edit map while not in edit mode.");
                    }

                    m_name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Path
        {
            get { return m_map.Path; }
        }

        public bool IsValid
        {
            get { return m_isValid; }
            // Same guard as Name. GetEditedMap sets this to true, so when it was false that call
            // must happen during an edit or this setter throws.
            set
            {
                if (m_isValid != value)
                {
                    if (!m_init && !EditBehavior.IsEditing)
                    {
                        throw new InvalidOperationException("Can't edit map while not in edit mode.");
                    }

                    m_isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }

        public Project Project
        {
            get { return m_map.Project; }
        }

        /// <summary>
        /// Attaching a map drops the previous map's sync registrations. The new map is registered
        /// so that its IsValid is synced to this view model's IsValid, and a change to it also
        /// triggers OnInvalidateSchemas.
        /// </summary>
        public void Load(Map map)
        {
            if (map == null) throw new ArgumentNullException("map");
            if (EditBehavior.IsEditing)
            {
                throw new InvalidOperationException("Can't load new map while edit is in progress.");
            }

            if (m_map != null)
            {
                SyncBehavior.UnregisterSyncObjects();
            }

            SyncBehavior.RegisterSyncObject(map);
            SyncBehavior.RegisterSync("IsValid", "IsValid");
            SyncBehavior.RegisterSync("IsValid", InvalidateSchemas);
            // Loading stays true while the selection is emptied and the items are rebuilt from the
            // map.
            Loading = true;

            // Make sure we don't try to access the selected collection
            m_selectedItems.Clear();
            // Make sure we don't try to access active item
            Active = null;
            // m_map must be set before RestoreSettings, which reads its Name and IsValid and then
            // calls the subclass Load.
            m_map = map;

            // Recreate map items
            RestoreSettings();
            Loading = false;
        }

        #region Invalidation

        private void InvalidateSchemas(object obj)
        {
            OnInvalidateSchemas();
        }

        /// <summary>
        /// Hook run whenever the synced IsValid of the loaded map changes; the base does nothing.
        /// </summary>
        protected virtual void OnInvalidateSchemas()
        {
        }

        #endregion Invalidation

        #region Editing

        /// <summary>
        /// Starts editing on every child that has an edit behavior and returns true.
        /// </summary>
        bool OnBeginEdit()
        {
            foreach (MapItemViewModel child in Children)
            {
                if (child.HasEditBehavior)
                {
                    child.EditBehavior.BeginEdit();
                }
            }

            return true;
        }

        /// <summary>
        /// Cancels child edits, drops the undo history and reloads Name, IsValid and all items from
        /// the unchanged map, so every change made during the edit is discarded.
        /// </summary>
        bool OnCancelEdit()
        {
            foreach (MapItemViewModel child in Children)
            {
                if (child.HasEditBehavior)
                {
                    child.EditBehavior.CancelEdit();
                }
            }
            ClearUndoRedo();
            RestoreSettings();
            return true;
        }

        /// <summary>
        /// Commits child edits, drops the undo history, then writes the edited state into the
        /// loaded map itself through Save.
        /// </summary>
        bool OnEndEdit()
        {
            foreach (MapItemViewModel child in Children)
            {
                if (child.HasEditBehavior)
                {
                    child.EditBehavior.EndEdit();
                }
            }

            ClearUndoRedo();
            Save();
            return true;
        }

        /// <summary>
        /// Writes settings before children; both target Map, which is the object passed to Load.
        /// </summary>
        void Save()
        {
            SaveSettings(Map);
            SaveChildren();
        }

        void SaveSettings(Map m)
        {
            m.Name = Name;
            m.IsValid = IsValid;

            SaveSettingsOverride(m);
        }

        /// <summary>
        /// Sets m_init so the Name and IsValid setters accept the values outside edit mode, then
        /// lets the subclass rebuild its items.
        /// </summary>
        void RestoreSettings()
        {
            m_init = true;

            Name = m_map.Name;
            IsValid = m_map.IsValid;

            Load();
            m_init = false;
        }

        /// <summary>
        /// Returns a new map built from the current edits and leaves the loaded map as it was.
        /// Warnings are shown first, and a rejected warning throws a ValidationException with
        /// WarningFailed set. After that, any combined error text is thrown as a
        /// ValidationException.
        /// </summary>
        public Map GetEditedMap()
        {
            if (!ValidationBehavior.DisplayWarnings())
            {
                throw new ValidationException("Validation warnings failed") { WarningFailed = true };
            }

            string errorMsg = ValidationBehavior.Error;
            if (errorMsg != null)
            {
                throw new ValidationException(errorMsg);
            }

            // Both checks passed, so the edited copy is marked valid; CreateEditedMap copies
            // IsValid into it through SaveSettings.
            IsValid = true;
            return CreateEditedMap();
        }

        /// <summary>
        /// A new map gets a create command under the current project. An existing map gets an edit
        /// command naming the loaded map's project and the map being replaced. If the edited map
        /// needs tag changes, the map command is added after them in one composite; otherwise it is
        /// returned alone.
        /// </summary>
        public EditCommand GetMapEdits(Map edits, bool bNewMap)
        {
            EditCommand item;
            if (bNewMap)
            {
                item = new CreateMapCommand(AppContainer.Config.ConfigVersion, AppContainer.Project.Name, edits);
            }
            else
            {
                item = new EditMapCommand(AppContainer.Config.ConfigVersion, m_map.Project.Name, m_map, edits); 
            }

            CompositeEditCommand commands = CreateMapTagEditCommands(edits);
            if (commands.Count > 0)
            {
                commands.AddCommand(item);
                return commands;
            }
            else 
            {
                return item;
            }
        }

        /// <summary>
        /// Asks the edited map to append any tag instance commands it needs. The two dictionaries
        /// are passed in empty on each call, so nothing carries over between calls, and an empty
        /// composite means there are no tag changes.
        /// </summary>
        public CompositeEditCommand CreateMapTagEditCommands(Map newMap)
        {
            CompositeEditCommand commands = new CompositeEditCommand(AppContainer.Config.ConfigVersion);

            Dictionary<string, TagInst> AlteredTags = new Dictionary<string, TagInst>();
            Dictionary<String, StructDef> AlteredStructs = new Dictionary<string, StructDef>();

            newMap.GetTagInstCommands(commands,
                                        AppContainer.Config,
                                        AlteredTags,
                                        AlteredStructs);

            return commands;
        }

        /// <summary>
        /// Settings from the loaded map are copied first and then overwritten by SaveSettings, so
        /// values edited here win over the originals. CreateEditItems then adds the items.
        /// </summary>
        public Map CreateEditedMap()
        {
            Map newMap = GetMap();
            newMap.CopySettings(m_map);
            SaveSettings(newMap);
            CreateEditItems(newMap);

            return newMap;
        }

        /// <summary>
        /// Matching functoids are copied to an array before removal, because removing them from
        /// their column collections may change Functoids while it is enumerated. Each removed
        /// functoid also takes its dependent items out of their own columns.
        /// </summary>
        private void OnDeleteFunctoids(object sender, UserFunctoidArgs e)
        {
            foreach (FunctoidViewModel functoid in Functoids.Where(functoid => functoid.TypeName == e.FunctoidName).ToArray())
            {
                GetFunctoidCollection(functoid.Column).Remove(functoid);
                foreach (MapItemViewModel item in functoid.DependentItems)
                {
                    GetCollection(item.Column).Remove(item);
                }
            }
        }

        /// <summary>
        /// For an edited definition, each matching functoid only refreshes itself. Nothing is
        /// removed, so no copy is taken.
        /// </summary>
        private void OnRefreshFunctoids(object sender, UserFunctoidArgs e)
        {
            foreach (FunctoidViewModel functoid in Functoids.Where(functoid => functoid.TypeName == e.FunctoidName))
            {
                functoid.Update();
            }
        }

        #endregion Editing

        #endregion Load/Edit

        #region Selection Management

        /// <summary>
        /// The list is emptied first and then refilled with every child in order, each with
        /// IsSelected set.
        /// </summary>
        public void SelectAll()
        {
            SelectedItems.Clear();
            foreach (MapItemViewModel item in Children)
            {
                item.SelectableBehavior.IsSelected = true;
                SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Clears each selected item's flag before emptying the list, so flags and list stay
        /// consistent.
        /// </summary>
        public void DeselectAll()
        {
            foreach (MapItemViewModel item in SelectedItems)
            {
                item.SelectableBehavior.IsSelected = false;
            }
            SelectedItems.Clear();
        }

        /// <summary>
        /// The Contains check keeps an item from appearing twice in SelectedItems when it is
        /// selected again.
        /// </summary>
        public void SetSelected(MapItemViewModel item, bool select)
        {
            item.SelectableBehavior.IsSelected = select;
            if (select)
            {
                if (!SelectedItems.Contains(item))
                {
                    SelectedItems.Add(item);
                }
            }
            else
            {
                SelectedItems.Remove(item);
            }
        }

        #endregion Selection Management

        #region Debugging

        public Dictionary<string, string> LastDebugValues { get; private set; }

        /// <summary>
        /// AllowDebugRequest depends on Scope, so both properties are announced.
        /// </summary>
        public string Scope
        {
            get { return m_scope; }
            set
            {
                if (m_scope != value)
                {
                    m_scope = value;
                    OnPropertyChanged("Scope");
                    OnPropertyChanged("AllowDebugRequest");
                }
            }
        }

        public string FunctoidPath { get; set; }

        public Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Moves the debug event handler from the old service to the new one, so only the current
        /// appliance can deliver debug results. Setting null detaches without attaching anything.
        /// </summary>
        public IApplianceInfoService Appliance
        {
            get { return m_appliance; }
            set
            {
                if (m_appliance != value)
                {
                    if (m_appliance != null)
                    {
                        m_appliance.DebugMapEvent -= OnDebug;
                    }
                    m_appliance = value;
                    if (m_appliance != null)
                    {
                        m_appliance.DebugMapEvent += OnDebug;
                    }
                    OnPropertyChanged("Appliance");
                    OnPropertyChanged("AllowDebugRequest");
                }
            }
        }

        /// <summary>
        /// Created on first access and reused; it is enabled only while AllowDebugRequest holds.
        /// </summary>
        public ICommand DebugMapCmd
        {
            get
            {
                if (m_debugMapCmd == null)
                {
                    m_debugMapCmd = new RelayCommand(param => RequestDebug(), param => AllowDebugRequest);
                }
                return m_debugMapCmd;
            }
        }
        
        public ICommand ClearDebugCmd
        {
            get
            {
                if (m_clearDebugCmd == null)
                {
                    m_clearDebugCmd = new RelayCommand(param => ClearDebug());
                }
                return m_clearDebugCmd;
            }
        }

        public ICommand ConnectAllCmd
        {
            get
            {
                if (m_connectAllCmd == null)
                {
                    m_connectAllCmd = new RelayCommand(param => ConnectAll(), param => EditBehavior.IsEditing);
                }
                return m_connectAllCmd;
            }
        }

        /// <summary>
        /// Runs an input-facing connect action flagged All. It goes through Execute, so it can be
        /// undone and is ignored outside edit mode.
        /// </summary>
        private void ConnectAll()
        {
            ConnectToFacingAction action = new ConnectToFacingAction(this, Facing.INPUT);
            action.All = true;
            Execute(action);
        }

        private void DeleteSelection()
        {
            DeleteSelectionAction action = new DeleteSelectionAction(this);
            Execute(action);
        }

        /// <summary>
        /// Replaces the selection with every element of the input column.
        /// </summary>
        private void SelectInputs()
        {
            MapColumn inCol = GetInputColumn();
            DeselectAll();
            foreach (MapElementViewModel elem in GetElementCollection(inCol))
            {
                SetSelected(elem, true);
            }
        }

        private void SelectOutputs()
        {
            MapColumn outCol = GetOutputColumn();
            DeselectAll();
            foreach (MapElementViewModel elem in GetElementCollection(outCol))
            {
                SetSelected(elem, true);
            }
        }

        /// <summary>
        /// An int parameter is taken as the row. Any other value falls back to the active element's
        /// Index, and with no active element nothing happens.
        /// </summary>
        public void InsertRow(object row)
        {
            InsertRowAction action;
            if (row is int)
            {
                action = new InsertRowAction(this, (int)row);
            }
            else if (Active is MapElementViewModel)
            {
                MapElementViewModel elem = Active as MapElementViewModel;
                action = new InsertRowAction(this, elem.Index);
            }
            else
            {
                return;
            }
            Execute(action);
        }

        /// <summary>
        /// For an int row, the command is available only if some element has an Index at or above
        /// that row. With elements at indexes 0 to 4, row 4 is allowed and row 5 is not. Without an
        /// int, an active element is enough. Outside edit mode the result is false.
        /// </summary>
        public bool CanEditRow(object param)
        {
            if (EditBehavior.IsEditing)
            {
                if (param is int)
                {
                    int row = (int)param;
                    return Elements.Any(elem => elem.Index >= row);
                }
                else if (Active is MapElementViewModel)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the row the same way InsertRow does.
        /// </summary>
        public void DeleteRow(object row)
        {
            DeleteRowAction action;
            if (row is int)
            {
                action = new DeleteRowAction(this, (int)row);
            }
            else if (Active is MapElementViewModel)
            {
                MapElementViewModel elem = Active as MapElementViewModel;
                action = new DeleteRowAction(this, elem.Index);
            }
            else
            {
                return;
            }
            Execute(action);
        }

        public void ConnectInputs()
        {
            ConnectToFacingAction action = new ConnectToFacingAction(this, Facing.INPUT);
            Execute(action);
        }

        public bool CanConnectInputs()
        {
            return EditBehavior.IsEditing && SelectedItems.Any(item => CanConnectItem(item, Facing.INPUT));
        }

        public void ConnectOutputs()
        {
            ConnectToFacingAction action = new ConnectToFacingAction(this, Facing.OUTPUT);
            Execute(action);
        }

        public bool CanConnectOutputs()
        {
            return EditBehavior.IsEditing && SelectedItems.Any(item => CanConnectItem(item, Facing.OUTPUT));
        }

        /// <summary>
        /// An item can connect in a direction when it has connect items that way. The facing
        /// functoid column must then hold a functoid facing this item whose opposite-side
        /// parameters share an Index with one of them. Failing that, the facing element column must
        /// hold an element with a matching Index. Example: a connect item at index 3 and an element
        /// at index 3 give true. Missing columns are skipped.
        /// </summary>
        public bool CanConnectItem(MapItemViewModel item, Facing direction)
        {
            if (item != null)
            {
                IEnumerable<IConnectItem> items = item.GetConnectItems(direction);
                if (items.Any())
                {
                    MapColumn facingFuncs = item.Column.GetFacingFunctoids(direction);
                    if (ColumnExists(facingFuncs))
                    {
                        if (GetFunctoidCollection(facingFuncs).Any(func =>
                        {
                            IEnumerable<IConnectItem> parameters = func.GetConnectItems(MapItemViewModel.GetOpposite(direction));

                            return func.ThisIsDirection(item, direction) && items.Any(i => parameters.Any(param => param.Index == i.Index));
                        }))
                        {
                            return true;
                        }
                    }

                    MapColumn facingItems = item.Column.GetFacingItems(direction);
                    if (ColumnExists(facingItems))
                    {
                        if (GetElementCollection(facingItems).Any(e => items.Any(i => e.Index == i.Index)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Duplicates the selected functoids with Offset set, whereas Copy uses Offset false.
        /// </summary>
        public void DuplicateSelection()
        {
            IEnumerable<FunctoidViewModel> functoids = SelectedItems.Where(item => item is FunctoidViewModel).Select(item => item as FunctoidViewModel);
            CopyFunctoidsAction action = new CopyFunctoidsAction(this, functoids);
            action.Offset = true;
            Execute(action);
        }

        public bool CanDuplicate()
        {
            return EditBehavior.IsEditing && SelectedItems.Any(item => item is FunctoidViewModel);
        }

        /// <summary>
        /// Exports the selected functoids to XML, signs the document and puts its text on the
        /// clipboard. CanPaste later accepts only text whose signature verifies.
        /// </summary>
        public void Copy()
        {
            IEnumerable<FunctoidViewModel> functoids = SelectedItems.Where(item => item is FunctoidViewModel).Select(item => item as FunctoidViewModel);
            CopyFunctoidsAction action = new CopyFunctoidsAction(this, functoids);
            action.Offset = false;

            XmlDocument doc = new XmlDocument();
            XmlElement elem = action.Export(doc);
            doc.AppendChild(elem);
            Util.SignXMLDoc(doc);

            DataObject obj = new DataObject();
            obj.SetData(DataFormats.Text, doc.OuterXml);

            Clipboard.SetDataObject(obj);
        }

        public bool CanCopy()
        {
            return SelectedItems.Any(item => item is FunctoidViewModel);
        }

        public void Paste()
        {
            CopyFunctoidsAction action;
            if (CanPaste(out action))
            {
                Execute(action);
            }
        }

        public bool CanPaste()
        {
            CopyFunctoidsAction action;
            return CanPaste(out action);
        }

        /// <summary>
        /// Builds a paste action only in edit mode and only from clipboard text that parses as XML
        /// and passes VerifyXMLDoc. A verification failure is reported through NotifyBehavior. Any
        /// exception while parsing or building the action yields false, with action still null.
        /// </summary>
        public bool CanPaste(out CopyFunctoidsAction action)
        {
            action = null;
            if (!EditBehavior.IsEditing)
            {
                return false;
            }

            DataObject obj = Clipboard.GetDataObject() as DataObject;
            string clipText = obj.GetText();
            if (clipText != null)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(clipText);
                    string errorMessage;

                    if (!Util.VerifyXMLDoc(doc, out errorMessage))
                    {
                        NotifyBehavior.OnNotify(false, "Error", errorMessage);
                        return false;
                    }

                    action = new CopyFunctoidsAction(this, doc.DocumentElement);
                    return true;
                }
                catch (Exception) { }
            }

            return false;
        }

        #endregion Debugging

        #region Dragging

        /// <summary>
        /// Each drop builds its action and runs it through Execute. Drops therefore take effect
        /// only while editing, and they go on the undo stack when they complete.
        /// </summary>
        public void DropElements(UISchema newSchema, IList<SchemaEntry> entries, MapColumn column, int row)
        {
            DropElementsAction action = new DropElementsAction(this, newSchema, entries, column, row);
            Execute(action);
        }

        public void DropMacro(MacroEntry macro, MapColumn column, int row)
        {
            DropMacroAction action = new DropMacroAction(this, macro, column, row);
            Execute(action);
        }

        public void DropFunctoid(FunctoidViewModel functoid, MapColumn column, double x, int row, double rowHeight)
        {
            DropFunctoidAction action = new DropFunctoidAction(this, functoid, column, x, row, rowHeight);
            Execute(action);
        }

        public void DropParameter(MapElementViewModel elem, MapColumn column, int row)
        {
            DropParameterAction action = new DropParameterAction(this, elem, column, row);
            Execute(action);
        }

        #endregion Dragging

        #region Debugging

        public event EventHandler<DebugCompleteEventArgs> DebugComplete;

        /// <summary>
        /// AllowDebugRequest is announced too, so DebugMapCmd's availability stays current.
        /// </summary>
        public bool GettingDebugValues
        {
            get { return m_debugging; }
            protected set
            {
                if (m_debugging != value)
                {
                    m_debugging = value;
                    OnPropertyChanged("GettingDebugValues");
                    OnPropertyChanged("AllowDebugRequest");
                }
            }
        }

        /// <summary>
        /// A request needs no session in progress, a non-empty Scope and an appliance service.
        /// </summary>
        public bool AllowDebugRequest
        {
            get { return !GettingDebugValues && !string.IsNullOrEmpty(Scope) && Appliance != null; }
        }

        public bool ShowingDebug
        {
            get;
            protected set;
        }

        /// <summary>
        /// GettingDebugValues is set before the subclass sends its request, which blocks further
        /// requests until UnloadDebug clears it.
        /// </summary>
        public void RequestDebug()
        {
            if (AllowDebugRequest)
            {
                GettingDebugValues = true;
                OnRequestDebug();
            }
        }

        /// <summary>
        /// Subclass hooks: OnRequestDebug sends the request, and OnDebug receives the appliance's
        /// DebugMapEvent while it is subscribed through Appliance.
        /// </summary>
        protected virtual void OnRequestDebug()
        {
        }
        protected virtual void OnDebug(object sender, DebugMapEventArgs args)
        {
        }

        /// <summary>
        /// Called when we're finished with the debugging session to complete it. Resets
        /// the GettingDebugValues flag indicating if we're actively in the process of gathering
        /// debug values.
        /// </summary>
        /// <param name="success">Whether or not the debugging finished successfully or not.</param>
        internal void UnloadDebug(bool success)
        {
            // Subscribers hear the outcome while GettingDebugValues is still true; the flag is
            // cleared only afterwards.
            if (DebugComplete != null)
            {
                DebugComplete(this, new DebugCompleteEventArgs(success));
            }
            GettingDebugValues = false;
        }

        /// <summary>
        /// The single-dictionary overloads use the same values for the global record and for the
        /// per-connection lookup.
        /// </summary>
        public void HandleMapResults(Dictionary<string, string> debugValues)
        {
            HandleMapResults(Connections, debugValues, debugValues);
        }

        public void HandleMapResults(IEnumerable<MapEntryViewModel> connections, Dictionary<string, string> debugValues)
        {
            HandleMapResults(connections, debugValues, debugValues);
        }

        public void HandleMapResults(Dictionary<string, string> globalValues, Dictionary<string, string> localValues)
        {
            HandleMapResults(Connections, globalValues, localValues);
        }

        /// <summary>
        /// Marks debug as showing, keeps globalValues as LastDebugValues, and sets each
        /// connection's input debug value from localValues by its SrcName. Connections with no
        /// SrcName or no matching key keep their previous value. For example, local values {"A":
        /// "5"} set 5 only on connections whose SrcName is A.
        /// </summary>
        public void HandleMapResults(IEnumerable<MapEntryViewModel> connections, Dictionary<string, string> globalValues, Dictionary<string, string> localValues)
        {
            ShowingDebug = true;

            LastDebugValues = globalValues;

            foreach (var connection in connections)
            {
                string value;
                // If this connection has a source name and it matches an entry in the
                // results dictionary, set the debug value to the results value.
                if (!string.IsNullOrEmpty(connection.SrcName) && localValues.TryGetValue(connection.SrcName, out value))
                {
                    connection.SetInputDebugValue(value);
                }
            }
        }

        /// <summary>
        /// An ongoing request is first ended as failed, so DebugComplete subscribers are told. Then
        /// the stored values are dropped and every connection's debug value is reset to null.
        /// </summary>
        public void ClearDebug()
        {
            if (GettingDebugValues)
            {
                UnloadDebug(false);
            }

            LastDebugValues = null;

            ShowingDebug = false;
            foreach (var connection in Connections)
            {
                connection.SetInputDebugValue(null);
            }
        }

        #endregion Debugging

        #region MapActions

        /// <summary>
        /// Runs the action only in edit mode. It enters the undo stack only if it completed and can
        /// be undone, and then the redo stack is disposed and emptied. An action that fails or
        /// cannot be undone leaves both stacks as they were.
        /// </summary>
        public void Execute(SimpleMapAction action)
        {
            if (EditBehavior.IsEditing)
            {
                action.Do();
                if (action.Complete && action.CanUndo)
                {
                    m_undoList.Push(action);
                    m_redoList.ForEach(a => a.Dispose());
                    m_redoList.Clear();
                }
            }
        }

        /// <summary>
        /// For an action already carried out elsewhere: it is recorded under the same rules as
        /// Execute, but Do is not called.
        /// </summary>
        public void Apply(BaseMapAction action)
        {
            if (EditBehavior.IsEditing && action.Complete && action.CanUndo)
            {
                m_undoList.Push(action);
                m_redoList.ForEach(a => a.Dispose());
                m_redoList.Clear();
            }
        }

        /// <summary>
        /// Disposes each stored action before emptying both stacks; runs at edit end, edit cancel
        /// and disposal.
        /// </summary>
        public void ClearUndoRedo()
        {
            m_undoList.ForEach(action => action.Dispose());
            m_undoList.Clear();
            m_redoList.ForEach(action => action.Dispose());
            m_redoList.Clear();
        }

        /// <summary>
        /// Undoes the newest action and moves it to the redo stack; an empty stack does nothing.
        /// </summary>
        public void Undo()
        {
            if (m_undoList.Any())
            {
                BaseMapAction action = m_undoList.Pop();
                action.Undo();
                m_redoList.Push(action);
            }
        }

        public bool CanUndo
        {
            get { return m_undoList.Any(); }
        }

        /// <summary>
        /// Mirror of Undo: redoes the newest undone action and returns it to the undo stack.
        /// </summary>
        public void Redo()
        {
            if (m_redoList.Any())
            {
                BaseMapAction action = m_redoList.Pop();
                action.Redo();
                m_undoList.Push(action);
            }
        }

        public bool CanRedo
        {
            get { return m_redoList.Any(); }
        }

        #endregion MapActions

        #region Assertions

        /// <summary>
        /// Notifies the user and returns false when the name is already in the column.
        /// </summary>
        public bool AssertUnique(MapColumn column, string elemName)
        {
            string msg = AssertUniqueMsg(column, elemName);
            if (!string.IsNullOrEmpty(msg))
            {
                NotifyBehavior.OnNotify(false, "Validation Failed", msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Names match by exact string equality. A column with no element collection throws instead
        /// of being reported as unique.
        /// </summary>
        public string AssertUniqueMsg(MapColumn column, string elemName)
        {
            IList<MapElementViewModel> collection = GetElementCollection(column);

            if (collection == null)
            {
                throw new ArgumentException("column does not point to a valid map column.");
            }

            string msg = null;
            if (collection.Any(item => item.Name == elemName))
            {
                msg = string.Format("The specified column already contains the item {0}!", elemName);
            }

            return msg;
        }

        /// <summary>
        /// Returns the first element with that name, or null when the column has no element
        /// collection or no element matches.
        /// </summary>
        public MapElementViewModel GetElementVM(MapColumn column, string elemName)
        {
            IList<MapElementViewModel> collection = GetElementCollection(column);
            if (collection == null)
            {
                return null;
            }
            if (collection.Any(item => item.Name == elemName))
            {
                return collection.First(item => item.Name == elemName);
            }
            return null;
        }

        /// <summary>
        /// Procedure maps accept drops only onto columns whose schema is the configuration's
        /// automation schema. With SchemaUndefinedDrop off, a column without a schema refuses drops
        /// as well.
        /// </summary>
        public bool AllowDrop(MapColumn column)
        {
            UISchema schema = GetSchema(column);

            if (schema != AppContainer.Config.AutomationSchema && ProcedureMap)
            {
                return false;
            }

            if (!SchemaUndefinedDrop && schema == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an error text or null. A column that has a schema accepts only a schema with the
        /// same Path, and a column without one accepts any schema that SchemaAllowed permits.
        /// </summary>
        public string ValidateSchema(MapColumn column, UISchema newSchema)
        {
            UISchema currentSchema = GetSchema(column);

            // If the column already has a schema
            if (currentSchema != null)
            {
                // The new schema has to match the currently selected schema.
                if (newSchema.Path != currentSchema.Path)
                {
                    return "The schema type of these items does not match the schema type of this column!";
                }
            }
            else if (!SchemaAllowed(column, newSchema))
            {
                return "These items are from a schema of an incompatible type.";
            }
            return null;
        }

        public bool ValidateDirection(MapColumn column, ParameterDirection direction)
        {
            string msg = ValidateDirectionMsg(column, direction);
            if (!string.IsNullOrEmpty(msg))
            {
                NotifyBehavior.OnNotify(false, "Validation Failed", msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an error text or null. Items with ParameterDirection.Input are refused in the
        /// input column, and items with ParameterDirection.Output in the output column; other
        /// columns accept any direction.
        /// </summary>
        public virtual string ValidateDirectionMsg(MapColumn column, ParameterDirection direction)
        {
            // Make sure the direction is valid for this column.
            if (IsInputColumn(column) && direction == ParameterDirection.Input)
            {
                return "This item can only be used as an output.";
            }
            if (IsOutputColumn(column) && direction == ParameterDirection.Output)
            {
                return "This tag has not been configured as a writeable tag so it cannot be used as an output.\n" +
                    "To make it writeable, go to the Tag List, right-click on the tag and select \"Make tag writeable\".";
            }
            return null;
        }

        /// <summary>
        /// Returns the element's data type. It returns null when the column has no schema or the
        /// value type is not handled, and throws ValidationException for any rule the element
        /// breaks.
        /// </summary>
        public DataType ValidateElement(MapElementViewModel elem, bool checkDuplicate)
        {
            // Verify item direction (input/output)
            string msg;

            // Get element's schema entry
            UISchema schema = GetSchema(elem.Column);

            // AssertUnique shows its own notification before this throws, so the user sees the
            // duplicate message even when the caller catches the exception.
            if (checkDuplicate && !IsDuplicateAllowed(elem.Column) && !AssertUnique(elem.Column, elem.Name))
            {
                throw new ValidationException("The specified column already has an element that is the same as " + elem.Name + "!");
            }

            // Constants keep their own type, schema entries are looked up in the column schema and
            // macros are resolved before their direction is checked.
            switch (elem.ValueType)
            {
                case ItemValueType.Constant:
                    // No schema validation for constant value
                    return elem.Type;
                case ItemValueType.SchemaEntry:
                    if (schema == null)
                        return null;

                    // Guard failures in ValidateSchemaValue arrive as ArgumentNullException and
                    // are rethrown as ValidationException, so callers handle a single exception
                    // type.
                    try
                    {
                        return ValidateSchemaValue(schema, elem);
                    }
                    catch (ArgumentNullException e)
                    {
                        throw new ValidationException(e.ToString());
                    }
                case ItemValueType.Macro:
                    if (schema == null)
                        return null;

                    MacroEntry entry = null;

                    // A global macro takes priority; otherwise the macro must be one the column
                    // schema offers for this column's role.
                    if (Macro.IsMacro(elem.Name))
                    {
                        entry = Macro.GetMacroEntry(elem.Name);
                    }
                    else if (schema.IsMacro(elem.Name))
                    {
                        ObsConfigObjCollection<MacroEntry> macros = new ObsConfigObjCollection<MacroEntry>();
                        // The column role picks the macro set. An input-only column gives input
                        // macros and an output-only column gives output macros. Any other column,
                        // whether both or neither, gives input/output macros.
                        bool IsIn = IsInputColumn(elem.Column);
                        bool IsOut = IsOutputColumn(elem.Column);
                        // Make sure the macro contains the correct types
                        if (IsIn && !IsOut)
                        {
                            macros = schema.GetInputMacros();
                        }
                        else if (IsOut && !IsIn)
                        {
                            macros = schema.GetOutputMacros();
                        }
                        else
                        {
                            macros = schema.GetInputOutputMacros();
                        }

                        foreach (MacroEntry m in macros)
                        {
                            if (m.Name == elem.Name)
                            {
                                entry = m;
                                break;
                            }
                        }
                    }

                    // Whether it came from the global list or from the schema, the macro must
                    // still fit the column's direction.
                    if (entry == null)
                    {
                        throw new ValidationException("No such MACRO exists!");
                    }

                    msg = ValidateDirectionMsg(elem.Column, entry.Direction);
                    if (!String.IsNullOrEmpty(msg))
                    {
                        throw new ValidationException(String.Format("Map item {0} has an illegal input or output: {1}", elem.Name, msg));
                    }
                    return entry.Type;

                // A quoted constant must be input-only and not two-way, and it must sit in a
                // column that allows constants. checkConst may normalize the text, and the
                // normalized value is written back to the element name.
                    // Validate that this can be on the left of the map
                    if (!elem.Input || elem.TwoWay || !IsConstantAllowed(elem.Column))
                    {
                        throw new ValidationException("A constant can only be on the source side of a map.");
                    }

                    // Get the constant type
                    string value = elem.Name;
                    DataType type;
                    Util.checkConst(ref value, true, out type);
                    elem.Name = value;

                    return type;
            }

            return null;
        }

        /// <summary>
        /// For an automation schema, the name is looked up as a tag in the configuration and its
        /// type is returned without a direction check. Any other schema resolves the name as a
        /// child entry, which must have data and a direction the column accepts.
        /// </summary>
        public DataType ValidateSchemaValue(UISchema schema, MapElementViewModel elem)
        {
            Guard.ArgumentNotNull(schema, "schema");
            Guard.ArgumentNotNull(elem, "elem");

            string msg;
            string name = elem.Name;

            // validate in Automation Schema if the scheme type is of that type
            if (schema is UIAutomationSchema)
            {
                UITagSchema tagSchema = AppContainer.Config.validateTag(name);

                if (tagSchema == null)
                {
                    throw new ValidationException("The tag " + name + " does not appear to exist.");
                }
                else if (tagSchema.Data == null)
                {
                    throw new ValidationException("The tag " + name + " has an invalid data type. This item is not valid and can't be used in the map.");
                }
                else
                {
                    return tagSchema.Data.Type;
                }
            }

            UISchema entry = schema.ParseChild(name);

            if (entry == null)
            {
                throw new ValidationException("The entry " + name + " does not exist in the current schema.");
            }
            else if (entry.Data == null)
            {
                throw new ValidationException("The entry " + name + " has an invalid data type. This item is not valid and can't be used in the map.");
            }
            msg = ValidateDirectionMsg(elem.Column, entry.Data.Direction);
            if (!string.IsNullOrEmpty(msg))
            {
                throw new ValidationException("Map item " + name + " has an illegal input or output: " + msg);
            }
            else
            {
                return entry.Data.Type;
            }
        }

        /// <summary>
        /// Attempt to validate a connection connecting two IConnectItems together against the rules specified within this map.
        /// </summary>
        /// <param name="from">The input side of the connection.</param>
        /// <param name="to">The output side of the connection.</param>
        /// <param name="checkOutput">True to verify the "from" item doesn't already have another output, and the "to" input item doesn't have another input already.</param>
        /// <param name="warning">Returns the warning message found in the case that the connection is not valid.</param>
        /// <returns>True if the specified connection is valid, false if not.</returns>
        public bool ValidateConnection(
            IConnectItem from,
            IConnectItem to,
            bool checkOutput,
            out string warning)
        {
            // Make sure one of the items HAS an output.
            if (!from.CanOutConnect)
            {
                warning = "Left item has no output.";
                return false;
            }

            // Make sure the other has an input.
            if (!to.CanInConnect)
            {
                warning = "Right item has no input.";
                return false;
            }

            // Make sure the output item only has a single connection unless allowed.
            if (checkOutput && !from.AllowMultipleOutputs && from.HasOutputs)
            {
                // ValidateConnections passes checkOutput false, so connections already in the map
                // are judged only on column, loop and type rules, not on how many connections each
                // end has.
                warning = "Only one output connection is allowed for the input item.";
                return false;
            }

            // Make sure the only has a single connection unless allowed.
            if (checkOutput && !to.AllowMultipleInputs && to.HasInputs)
            {
                warning = "Only one input connection is allowed for each item.";
                return false;
            }

            // Use the implemented CanConnect to check for column validity.
            if (!to.MapItem.Column.CanConnect(from.MapItem.Column, out warning))
            {
                // CanConnect has already set warning.
                return false;
            }

            // Arguably this is not a validation rule of the map, but that depends on how you think of them.
            // Check for cyclical connection
            if (to.IsConnected(from))
            {
                warning = "This connection would create a loop. The output item is already connected into the input item.";
                return false;
            }

            // Check that types are compatible
            DataType type;
            // A constant source is checked by value: its name is parsed into a typed value and
            // converted from its declared type to the target type. A MappingException means the
            // value cannot be carried over.
            if (from.ValueType == ItemValueType.Constant)
            {
                try
                {
                    string value = from.Name;
                    Util.Convert(Util.checkConst(ref value, true, out type), from.Type, to.Type);
                    warning = null;
                }
                catch (MappingException)
                {
                    warning = "The value of input constant can't be converted to the output type.";
                    return false;
                }
            }
            else
            {
                // Verify if no xml type details is available to output port, use its structDef to regenerate. 
                if (to.Type.autoXmlSchema)
                {
                    // When the target type asks for an automatic XML schema, one is generated from
                    // the source type's StructDef and attached to the target type, so this
                    // validation also changes the target's type. A source without a StructDef
                    // leaves the target unchanged.
                    StructDef type_user = from.Type.StructDef;
                    if (type_user != null)
                    {
                        XmlDocument document = from.Type.CreateXSD(type_user.Name);
                        UIRootXMLSchema xmlSchema = new UIRootXMLSchema();

                        to.Type.XmlSchema = xmlSchema;

                        xmlSchema.LoadFromXmlDocument(document);
                    }
                }

                // A legal conversion can still leave a note in warning, which is returned with
                // true. Only Illegal fails, with a heading line put before the note.
                if (Util.CanConvert(from.Type, to.Type, out warning) == ConversionType.Illegal)
                {
                    warning = string.Format("Map item types are incompatible:{0}{1}", Environment.NewLine, warning);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the new text in place through checkConst. Every existing outgoing connection must
        /// then accept the parsed value converted to its destination type, and the first one that
        /// cannot causes a throw.
        /// </summary>
        public bool ValidateConstant(ref string value, MapElementViewModel elem, out DataType type)
        {
            if (!IsConstantAllowed(elem.Column))
            {
                throw new ValidationException("A constant can only be on the source side of a map.");
            }

            UISchema schema = GetSchema(elem.Column);
            object castValue = Util.checkConst(ref value, true, out type);

            if (elem.Outputs.Any())
            {
                // Determine if the new value has any incompatible issues
                List<string> warnings = new List<string>();
                foreach (MapEntryViewModel connection in elem.Outputs)
                {
                    try
                    {
                        Util.Convert(castValue, type, connection.DestType);
                    }
                    catch (MappingException)
                    {
                        throw new ValidationException("This constant has existing connections that are not compatible with the new value.");
                    }
                }

                // Collected warnings are listed up to
                // SystemLimits.Instance.MaxMapConnectionWarnings, then "..." if more remain: with
                // a limit of 3 and 5 warnings, three lines and "..." are shown. Declining the
                // query returns false, and with no query service the warnings are accepted.
                if (warnings.Any())
                {
                    StringBuilder warning = new StringBuilder();
                    warning.AppendLine("The new type for this constant results in warnings for existing connections:");
                    warning.AppendLine();
                    int i = 0;
                    foreach (string warn in warnings)
                    {
                        if (i < SystemLimits.Instance.MaxMapConnectionWarnings)
                        {
                            warning.AppendLine(warn);
                        }
                        else
                        {
                            warning.AppendLine("...");
                            break;
                        }
                        i++;
                    }

                    warning.AppendLine();
                    warning.AppendLine("Would you like to ignore these warnings?");

                    if (QueryBehavior.QueryService != null && !QueryBehavior.QueryService.Query(QueryType.ERROR_CONFIRM, "Connection Warning", warning.ToString()))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion Assertions

        #region Helper Methods

        /// <summary>
        /// Column roles are found by comparing with the subclass's input and output columns using
        /// ==.
        /// </summary>
        public bool IsInputColumn(MapColumn col)
        {
            return col == GetInputColumn();
        }

        public bool IsOutputColumn(MapColumn col)
        {
            return col == GetOutputColumn();
        }

        /// <summary>
        /// Constants may go anywhere except the output column, unless a subclass overrides this.
        /// </summary>
        public virtual bool IsConstantAllowed(MapColumn col)
        {
            return !IsOutputColumn(col);
        }

        /// <summary>
        /// Duplicate names are allowed in the input column and in functoid and connection columns.
        /// Other element columns require unique names when ValidateElement checks duplicates.
        /// </summary>
        public virtual bool IsDuplicateAllowed(MapColumn col)
        {
            return IsInputColumn(col) ||
                col.Type == MapColumn.ColumnType.FUNCTOID ||
                col.Type == MapColumn.ColumnType.CONNECTION;
        }

        /// <summary>
        /// Tries F#&lt;TypeName&gt;_1, then _2 and so on until no functoid in the column has that
        /// name. With F#Add_1 and F#Add_2 present, a new Add functoid gets F#Add_3.
        /// </summary>
        public virtual string GetUniqueFunctoidName(MapColumn col, FunctoidViewModel m_functoid)
        {
            IList<FunctoidViewModel> functoids = GetFunctoidCollection(col);
            int i = 1;
            string name = string.Format("F#{0}_{1}", m_functoid.TypeName, i);
            bool found = false;

            while (!found)
            {
                if (functoids.Any(functoid => functoid.Name == name))
                {
                    i++;
                    name = string.Format("F#{0}_{1}", m_functoid.TypeName, i);
                }
                else
                {
                    found = true;
                }
            }

            return name;
        }

        /// <summary>
        /// An input column needs an input schema. An output column needs an output schema that is
        /// not a table of type "VIEW". The subclass check is applied last and can only narrow the
        /// result.
        /// </summary>
        public bool SchemaAllowed(MapColumn col, UISchema schema)
        {
            bool ret = true;
            if (IsInputColumn(col))
            {
                ret = schema.IsInputSchema;
            }
            if (IsOutputColumn(col))
            {
                ret = ret && schema.IsOutputSchema;
                UITableSchema table = schema as UITableSchema;
                if (table != null)
                {
                    ret = ret && table.TableType != "VIEW";
                }
            }
            ret = ret && SchemaAllowedOverride(col, schema);
            return ret;
        }

        protected virtual bool SchemaAllowedOverride(MapColumn col, UISchema schema)
        {
            return true;
        }

        public IList GetCollection(MapItemViewModel item)
        {
            return GetCollection(item.Column);
        }

        /// <summary>
        /// Builds a model element from the schema entry's direction, name and type; subclasses can
        /// override this per column.
        /// </summary>
        public virtual MapElement CreateElement(MapColumn column, SchemaEntry entry, ItemValueType type)
        {
            return new MapElement(entry.Direction, entry.Name, entry.Type, type);
        }

        /// <summary>
        /// Checks in order that a name is present and that the configuration accepts it. When it
        /// differs from the loaded map's name, no other map may resolve at the new path. That path
        /// is the current one cut at the last occurrence of the old name, with the new name
        /// appended.
        /// </summary>
        public string ValidateName(ViewModelBase vm)
        {
            if (Name.IsEmpty())
            {
                return "No map name specified.";
            }

            string errMsg;
            if (!global::SELLELIN.valreNo.EditModel.Config.IsNameValid(Name, out errMsg)) 
            {
                return errMsg;
            }

            string path = m_map.Path;
            string newPath = path.Remove(path.LastIndexOf(m_map.Name)) + Name;

            if (Name != m_map.Name && AppContainer.Config.ResolveMap(newPath) != null)
            {
                return "A map with the specified name already exists.";
            }
            return null;
        }

        /// <summary>
        /// Returns the first element's error message and stops there; duplicate names are not
        /// checked here.
        /// </summary>
        public string ValidateElements(ViewModelBase vm)
        {
            foreach (var elem in Elements)
            {
                try
                {
                    ValidateElement(elem, false);
                }
                catch (ValidationException e)
                {
                    return e.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// A functoid with any input parameter lacking a connection fails, and its type name is
        /// reported.
        /// </summary>
        public string ValidateFunctoids(ViewModelBase vm)
        {
            foreach (var functoid in Functoids)
            {
                if (!functoid.InputParams.All(param => param.HasInputs))
                {
                    return string.Format("All functoids in the map must have all of their inputs and outputs connected. {0}A {1} functoid has an input parameter with no connection.", Environment.NewLine, functoid.TypeName);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first problem found: a connection missing either end, or the warning
        /// ValidateConnection gives for it.
        /// </summary>
        public string ValidateConnections(ViewModelBase vm)
        {
            foreach (MapEntryViewModel c in Connections)
            {
                if (c.Input == null || c.Output == null)
                {
                    return "An incomplete connection exists in this map.";
                }
                else
                {
                    string warning;
                    if (!ValidateConnection(c.Input, c.Output, false, out warning))
                    {
                        return warning;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// When the map mixes controllers, the user is asked, and declining returns false.
        /// </summary>
        public bool ValidateControllers(bool display, ViewModelBase me)
        {
            if (MultipleControllers)
            {
                return Warn(string.Format("This map contains tags from more than one controller.{0}{0}If any of these controllers become unavailable, the entire map and its triggers will pause (i.e. be disabled) until all of the controllers are available.{0}{0}Do you want to save this map anyway?", Environment.NewLine));
            }
            return true;
        }

        /// <summary>
        /// Only schema-entry elements in columns with a database schema are considered. Each is
        /// resolved to its schema entry, and the controller of each tag is taken. Controllers are
        /// then deduplicated by Name: tags on controllers A and B give true, and two tags on A
        /// alone give false.
        /// </summary>
        bool MultipleControllers
        {
            get
            {
                return GetElementColumns()
                        .Select(elemCol => new { col = elemCol, schema = GetSchema(elemCol) })
                        .Where(a => a.schema != null && a.schema.SchemaType == SchemaType.Database)
                        .Select(a => new { Column = a.col, Schema = a.schema })
                        .SelectMany(col => GetElementCollection(col.Column), (col, element) => new { col, element })
                        .Where(a => a.element.ValueType == ItemValueType.SchemaEntry)
                        .Select(a => new { a.col, schemaElem = a.col.Schema.ParseChild(a.element.Name) })
                        .Select(a => new { a, ctrl = GetController(a.schemaElem) })
                        .Where(a => a.ctrl != null)
                        .Select(a => a.ctrl)
                        .Distinct(c => c.Name)
                        .MoreThan(1);
            }
        }

        /// <summary>
        /// Only tag entries yield a controller. Anything else, including a null entry, gives null
        /// and is dropped by MultipleControllers.
        /// </summary>
        UISchema GetController(UISchema tagEntry)
        {
            UITagSchema tag = tagEntry as UITagSchema;
            if (tag != null)
            {
                return tag.DevSchema;
            }
            return null;
        }

        /// <summary>
        /// Returns the user's answer to a confirmation query.
        /// </summary>
        bool Warn(string msg)
        {
            return QueryBehavior.QueryService.Query(QueryType.REGULAR_CONFIRM, "Validation Warning", msg);
        }
        #endregion Helper Methods
    }
}
