/*
 * Wraps an edit-model MapElement as the view model of one mapping item. On load it copies the
 * element's name, index, type and value type into local fields. The UI edits those fields, and
 * they are written back on end edit or reloaded on cancel. Connections allow at most one input
 * entry (InputItem) and any number of output entries, gated by CanInConnect and CanOutConnect,
 * which derive from the element's Input and TwoWay flags. Attach and Detach set or clear the
 * back-references held by those entries. Type and IsArray keep ArrayDims consistent by cloning the
 * type before changing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    /// <summary>
    /// Input or output item.
    /// </summary>
    public class MapElementViewModel : MapItemViewModel, IConnectItem, SELLELIN.Tools.INavigable<IConnectItem>
    {
        /// <summary>
        /// Stored and exposed only; nothing in this class reads it.
        /// </summary>
        private bool rightToLeftMap = false;
        /// <summary>
        /// When true, TwoWay reports false even for a two-way element, which turns off the second
        /// connection direction; BiDirectional still reports the raw element flag.
        /// </summary>
        private bool gen2UI = false;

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

        /// <summary>
        /// Maps each ElementType to a display label; any value not listed falls to "Invalid Type".
        /// </summary>
        public static string GetItemTypeDescription(ElementType type)
        {
            switch (type)
            {
                case ElementType.ENTRY:
                    return "List Entry";
                case ElementType.INPUT:
                    return "Input";
                case ElementType.OUTPUT:
                    return "Output";
                case ElementType.LINK:
                    return "Input/Output";
                default:
                    return "Invalid Type";
            }
        }

        /// <summary>
        /// twoWay takes precedence over input: (true, true) and (false, true) both give
        /// "Input/Output", (false, false) gives "Output", and (true, false) gives "Input".
        /// </summary>
        public static string GetDirectionDescription(bool input, bool twoWay)
        {
            if (twoWay)
            {
                return "Input/Output";
            }
            if (!input)
            {
                return "Output";
            }
            return "Input";
        }

        private SELLELIN.valreNo.EditModel.MapElement m_element = null;

        public MapElementViewModel(SELLELIN.valreNo.EditModel.MapElement elem)
        {
            // A null element is rejected up front because LoadSettings and most properties read
            // m_element without checks.
            if (elem == null)
            {
                throw new ArgumentNullException("elem");
            }

            // TextColor and ShowSelectionOverlay both derive from IsSelected, so a selection
            // change must re-notify both.
            SelectableBehavior.SelectedChanged += (s, selected) =>
            {
                OnPropertyChanged("TextColor");
                OnPropertyChanged("ShowSelectionOverlay");
            };

            // Cancelling an edit reloads the fields from the element, and ending an edit writes
            // them into it.
            DataEditBehavior eB = new DataEditBehavior(this);
            EditBehavior = eB;
            eB.OnCancelEdit = this.OnCancelEdit;
            eB.OnEndEdit = this.OnEndEdit;

            // m_element must be assigned before LoadSettings, which reads from it.
            m_element = elem;

            LoadSettings();

            // The outputs collection is created after LoadSettings; nothing in loading touches
            // outputs, but Outputs and the output methods depend on it existing.
            m_outputs = new ObservableCollection<MapEntryViewModel>();
            m_outputs.CollectionChanged += OutputsChanged;

            // Registers the element with a SyncBehavior and ties its IsValid to this view model's
            // IsValid, ItemBorderColor and ItemBorderSize, and its ReasonInvalid to ReasonInvalid.
            SyncBehavior s = new SyncBehavior(this);
            SyncBehavior = s;
            s.RegisterSyncObject(elem);
            s.RegisterSync("IsValid", "IsValid");
            s.RegisterSync("IsValid", "ItemBorderColor");
            s.RegisterSync("IsValid", "ItemBorderSize");
            s.RegisterSync("ReasonInvalid", "ReasonInvalid");
        }

        /// <summary>
        /// Runs on every add, remove or clear of m_outputs. The HasOutputs setter raises a
        /// notification only when the value actually flips.
        /// </summary>
        private void OutputsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasOutputs = m_outputs.Any();
        }

        public INavigator<IConnectItem> GetNavigator()
        {
            return new MapNavigator(this);
        }

        public MapItemViewModel MapItem
        {
            get { return this; }
        }

        /// <summary>
        /// Restores the back-links from the connected entries to this item. Detach clears them but
        /// keeps this item's own references, so a later Attach can reconnect the same entries.
        /// </summary>
        public override void Attach()
        {
            if (InputItem != null)
            {
                InputItem.Output = this;
            }

            if (Outputs.Any())
            {
                foreach (var output in Outputs)
                {
                    output.Input = this;
                }
            }
        }

        public override void Detach()
        {
            if (InputItem != null)
            {
                InputItem.Output = null;
            }

            if (Outputs.Any())
            {
                foreach (var output in Outputs)
                {
                    output.Input = null;
                }
            }
        }

        private Vector m_visOffset = new Vector(0, 0);
        /// <summary>
        /// Raises a change notification only when the offset actually differs.
        /// </summary>
        public Vector VisualOffset
        {
            get { return m_visOffset; }
            set
            {
                if (m_visOffset != value)
                {
                    m_visOffset = value;
                    OnPropertyChanged("VisualOffset");
                }
            }
        }

        #region IConnectItem implementations
        /// <summary>
        /// True for output elements and for two-way ones. Example: with Input true, an element
        /// TwoWay of true and Gen2UI false, both CanInConnect and CanOutConnect are true; setting
        /// Gen2UI to true makes TwoWay false, so CanInConnect becomes false.
        /// </summary>
        public bool CanInConnect
        {
            get { return (TwoWay || !Input); }
        }

        public string ConnectInputText
        {
            // Names the side explicitly only when both directions are possible; otherwise the
            // plain label is enough.
            get 
            {
                return CanOutConnect ? "Connect Input to Facing" : "Connect to Facing";
            }
        }

        /// <summary>
        /// Matches the single InputItem slot.
        /// </summary>
        public bool AllowMultipleInputs
        {
            get { return false; }
        }

        private MapEntryViewModel m_inputItem = null;

        public MapEntryViewModel InputItem
        {
            get { return m_inputItem; }
            set
            {
                // When CanInConnect is false, every assignment is ignored, including null.
                // HasInputs follows whether a value is stored.
                if(CanInConnect && m_inputItem != value)
                {
                    m_inputItem = value;
                    HasInputs = m_inputItem != null;
                    OnPropertyChanged("InputItem");
                }
            }
        }

        /// <summary>
        /// Sets both ends of the link. When CanInConnect is true, input must not be null because
        /// its Output is set right away.
        /// </summary>
        public void SetInput(MapEntryViewModel input)
        {
            if (CanInConnect)
            {
                InputItem = input;
                input.Output = this;
            }
        }

        public IEnumerable<MapEntryViewModel> Inputs
        {
            // Always a one-element array that holds null when there is no input, so callers must
            // filter it, as InputItems does.
            get { return new [] { m_inputItem }; }
        }

        public bool AddInput(MapEntryViewModel connection, bool connect)
        {
            // Succeeds only into an empty slot and never replaces an existing input. With connect
            // false, the entry's own Output is left untouched.
            if (CanInConnect && InputItem == null)
            {
                if (connect)
                {
                    SetInput(connection);
                }
                else
                {
                    InputItem = connection;
                }
                return true;
            }
            return false;
        }

        public bool RemoveInput(MapEntryViewModel connection, bool disconnect)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // Matches only the current input. The back-link is cleared before InputItem is nulled,
            // because afterwards InputItem can no longer reach the entry.
            if (m_inputItem == connection)
            {
                if (disconnect)
                {
                    InputItem.Output = null;
                }
                InputItem = null;
                return true;
            }
            return false;
        }

        public void ClearInputs(bool disconnect)
        {
            // The entry's back-link is cleared first, while InputItem still refers to it.
            if (disconnect && InputItem != null)
            {
                InputItem.Output = null;
            }
            InputItem = null;
        }

        private bool m_hasInputs = false;
        public bool HasInputs
        {
            get { return m_hasInputs; }
            private set
            {
                if (value != m_hasInputs)
                {
                    m_hasInputs = value;
                    OnPropertyChanged("HasInputs");
                }
            }
        }

        public bool CanOutConnect
        {
            // True for input elements and for two-way ones; the mirror of CanInConnect.
            get { return (TwoWay || Input); }
        }

        public string ConnectOutputText
        {
            get
            {
                // Mirrors ConnectInputText: the side is named only when both directions are
                // available.
                return CanInConnect ? "Connect Output to Facing" : "Connect to Facing";
            }
        }

        public bool AllowMultipleOutputs
        {
            get { return true; }
        }

        private ObservableCollection<MapEntryViewModel> m_outputs = null;

        public IEnumerable<MapEntryViewModel> Outputs
        {
            get { return m_outputs; }
        }

        public bool AddOutput(MapEntryViewModel output, bool connect)
        {
            // Has no duplicate check, so adding the same entry twice stores it twice. HasOutputs
            // updates through the CollectionChanged handler.
            if (CanOutConnect)
            {
                m_outputs.Add(output);
                if (connect)
                {
                    output.Input = this;
                }

                return true;
            }
            return false;
        }

        public bool RemoveOutput(MapEntryViewModel output, bool disconnect)
        {
            // Removes only the first matching occurrence. Returns false, and leaves the entry
            // alone, when it was not in the list.
            if (m_outputs.Remove(output))
            {
                if (disconnect)
                {
                    output.Input = null;
                }

                return true;
            }
            return false;
        }

        public void ClearOutputs(bool disconnect)
        {
            // Back-links are cleared before Clear, since afterwards there is nothing left to
            // iterate.
            if (disconnect)
            {
                SELLELIN.Tools.IEnumerableUtility.ForEach(Outputs, (entry) => entry.Input = null);
            }
            m_outputs.Clear();
        }

        private bool m_hasOutputs = false;
        public bool HasOutputs
        {
            get { return m_hasOutputs; }
            private set
            {
                if (value != m_hasOutputs)
                {
                    m_hasOutputs = value;
                    OnPropertyChanged("HasOutputs");
                }
            }
        }

        public IEnumerable<IConnectItem> InputItems
        {
            // Skips the null placeholder, and any input whose own Input is not set.
            get { return Inputs.Where((input) => input != null && input.Input != null).Select((input) => input.Input); }
        }

        public IEnumerable<IConnectItem> OutputItems
        {
            // Follows each output entry to the item on its far side, skipping entries whose Output
            // is not set.
            get { return Outputs.Where((output) => output.Output != null).Select((output) => output.Output); }
        }
        #endregion

        #region public properties
        internal SELLELIN.valreNo.EditModel.MapElement Element
        {
            get { return m_element; }
        }

        public Brush ItemColor
        {
            get
            {
                // Constant and Macro colours override any type-based colour. Otherwise array beats
                // user-defined type, which beats normal. For example, a Variable-style value whose
                // type has ArrayDims gets Array_ItemFill even if it is also a struct.
                switch (ValueType)
                {
                    case ItemValueType.Constant:
                        return Application.Current.FindResource("Const_ItemFill") as Brush;
                    case ItemValueType.Macro:
                        return Application.Current.FindResource("Macro_ItemFill") as Brush;
                    default:
                        if (Type.ArrayDims != null)
                        {
                            return Application.Current.FindResource("Array_ItemFill") as Brush;
                        }
                        else if (!Type.StructName.IsEmpty() || Type.BaseType == Config.BaseType.STRUCT)
                        {
                            return Application.Current.FindResource("UDT_ItemFill") as Brush;
                        }
                        return Application.Current.FindResource("Normal_ItemFill") as Brush;
                }
            }
        }

        public string TypeDescription
        {
            get
            {
                // Checks run in priority order. An INT32 with ArrayDims {5} yields "[ ]", not
                // "123", and a type with a StructName yields "UDT" before its base type is
                // considered.
                if (Type == null)
                {
                    return "";
                }

                if (Type.ArrayDims != null)
                {
                    return "[ ]";
                }

                if (!Type.StructName.IsEmpty())
                {
                    return "UDT";
                }

                switch (Type.BaseType)
                {
                    case Config.BaseType.BOOL:
                        return "T/F";
                    case Config.BaseType.CHAR:
                    case Config.BaseType.WCHAR:
                    case Config.BaseType.STRING:
                    case Config.BaseType.WSTRING:
                        return "abc";
                    case Config.BaseType.INT8:
                    case Config.BaseType.INT16:
                    case Config.BaseType.INT32:
                    case Config.BaseType.INT64:
                    case Config.BaseType.UINT8:
                    case Config.BaseType.UINT16:
                    case Config.BaseType.UINT32:
                    case Config.BaseType.UINT64:
                        return "123";
                    case Config.BaseType.FLOAT32:
                    case Config.BaseType.FLOAT64:
                    case Config.BaseType.DECIMAL:
                        return "0.12";
                    case Config.BaseType.DATETIME:
                        return "0:0";
                    case Config.BaseType.STRUCT:
                        return "</>";
                    default:
                        return "";
                }
            }
        }

        public Brush ItemBorderColor
        {
            get
            {
                // An opaque dark grey brush when valid and red when invalid; a new brush is
                // created on every read.
                if (IsValid)
                {
                    return new SolidColorBrush(Color.FromArgb(255, 69, 69, 69));
                }

                return Brushes.Red;
            }
        }

        public double ItemBorderSize
        {
            get
            {
                // Invalid items get a thicker border so the red colour stands out.
                if (IsValid)
                {
                    return 1.0;
                }

                return 2.0;
            }
        }

        public Brush TextColor
        {
            // White text on the selection overlay and black otherwise; re-notified from the
            // selection handler in the constructor.
            get { return SelectableBehavior.IsSelected ? Brushes.White : Brushes.Black; }
        }

        public bool ShowSelectionOverlay
        {
            get { return SelectableBehavior.IsSelected; }
        }

        /// <summary>
        /// A single element occupies one index, so first and last are the same.
        /// </summary>
        public override int FirstIndex
        {
            get { return m_index; }
        }

        public override int LastIndex
        {
            get { return m_index; }
        }

        private int m_index = 0;
        public int Index
        {
            get { return m_index; }
            set
            {
                // Negative values are clamped, so setting -3 stores 0; if Index was already 0, no
                // notification is raised. ConnectionPriority mirrors Index, so it is notified too.
                value = Math.Max(0, value);
                if (m_index != value)
                {
                    m_index = value;
                    OnPropertyChanged("Index");
                    OnPropertyChanged("ConnectionPriority");
                }
            }
        }

        public int ConnectionPriority
        {
            get { return Index; }
        }

        public bool Input
        {
            // Read live from the element rather than cached, so it is not affected by edits or by
            // Gen2UI.
            get { return m_element.Input; }
        }

        public bool HasInput
        {
            // Same logic as CanInConnect, and HasOutput below matches CanOutConnect; both honour
            // Gen2UI through TwoWay.
            get { return !Input || TwoWay; }
        }

        public bool HasOutput
        {
            get { return Input || TwoWay; }
        }

        public ElementType ItemConnectionType
        {
            get
            {
                // Uses the element's raw TwoWay, so Gen2UI does not change the reported type. A
                // two-way element is LINK whatever its Input flag.
                if (m_element.TwoWay)
                {
                    return ElementType.LINK;
                }
                else if (m_element.Input)
                {
                    return ElementType.INPUT;
                }
                return ElementType.OUTPUT;
            }
        }

        public bool IsValid
        {
            // IsValid and ReasonInvalid are read live from the element; their notifications come
            // through the registered sync.
            get { return m_element.IsValid; }
        }

        public string ReasonInvalid
        {
            get { return m_element.ReasonInvalid; }
        }

        public string Path
        {
            // Path is the same as Name, which is why the Name setter also notifies Path.
            get { return Name; }
        }

        private string m_name = null;
        public string Name
        {
            get { return m_name; }
            set 
            {
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("Path");
                }
            }
        }

        public bool BiDirectional
        {
            // Reports the element's flag unchanged, while TwoWay below is forced to false in
            // Gen2UI mode.
            get { return m_element.TwoWay; }
        }

        public bool TwoWay
        {
            get { return gen2UI ? false : m_element.TwoWay; }
        }

        private DataType m_type;
        public DataType Type
        {
            get { return m_type; }
            set
            {
                // When IsArray is non-null, the new type is conformed to it. The type is cloned
                // before ArrayDims changes, so the assigned object, which may be a shared
                // DataTypes entry, is never modified. Example: with IsArray true and ArraySize 4,
                // assigning INT16 without dimensions stores a clone with ArrayDims {4}. When
                // IsArray is null, the type is kept as given.
                if (m_type != value)
                {
                    m_type = value;

                    if (IsArray != null)
                    {
                        if (IsArray.Value)
                        {
                            if (m_type.ArrayDims == null)
                            {
                                m_type = (DataType)m_type.Clone();
                                m_type.ArrayDims = new int[] { ArraySize };
                            }
                        }
                        else if (m_type.ArrayDims != null)
                        {
                            m_type = (DataType)m_type.Clone();
                            m_type.ArrayDims = null;
                        }
                    }

                    OnPropertyChanged("Type");
                    OnPropertyChanged("TypeDescription");
                    OnPropertyChanged("ItemColor");
                }
            }
        }

        /// <summary>
        /// Built once on first access from clones of the static types. Each call returns a new
        /// read-only wrapper over the same list, so callers cannot add to it.
        /// </summary>
        private static List<DataType> _types;

        public static IEnumerable<DataType> DataTypes
        {
            get
            {
                if (_types == null)
                {
                    // Offers 15 types; WCHAR, WSTRING and STRUCT, which TypeDescription handles,
                    // are not in the list.
                    _types = new List<DataType>();
                    _types.Add((DataType)DataType.BOOL.Clone());
                    _types.Add((DataType)DataType.CHAR.Clone());
                    _types.Add((DataType)DataType.DATETIME.Clone());
                    _types.Add((DataType)DataType.DECIMAL.Clone());
                    _types.Add((DataType)DataType.FLOAT32.Clone());
                    _types.Add((DataType)DataType.FLOAT64.Clone());
                    _types.Add((DataType)DataType.INT8.Clone());
                    _types.Add((DataType)DataType.INT16.Clone());
                    _types.Add((DataType)DataType.INT32.Clone());
                    _types.Add((DataType)DataType.INT64.Clone());
                    _types.Add((DataType)DataType.STRING.Clone());
                    _types.Add((DataType)DataType.UINT8.Clone());
                    _types.Add((DataType)DataType.UINT16.Clone());
                    _types.Add((DataType)DataType.UINT32.Clone());
                    _types.Add((DataType)DataType.UINT64.Clone());
                }

                return _types.AsReadOnly();
            }
        }

        public IEnumerable<DataType> AvailableDataTypes
        {
            get { return DataTypes; }
        }

        /// <summary>
        /// Carries no notification and is read only when an array type is created, so changing it
        /// later does not resize an existing type's ArrayDims.
        /// </summary>
        public int ArraySize { get; set; }

        private bool? m_isArray;
        /// <summary>
        /// Null means no constraint on the type. True or false rewrites m_type directly rather than
        /// through the Type setter, so this setter raises the Type-related notifications itself.
        /// m_type must already be set before a non-null value is assigned.
        /// </summary>
        public bool? IsArray
        {
            get { return m_isArray; }
            set
            {
                if (m_isArray != value)
                {
                    m_isArray = value;

                    if (m_isArray != null)
                    {
                        if (m_isArray.Value)
                        {
                            if (m_type.ArrayDims == null)
                            {
                                m_type = (DataType)m_type.Clone();
                                m_type.ArrayDims = new int[] { ArraySize };
                            }
                        }
                        else if (m_type.ArrayDims != null)
                        {
                            m_type = (DataType)m_type.Clone();
                            m_type.ArrayDims = null;
                        }

                        OnPropertyChanged("Type");
                        OnPropertyChanged("TypeDescription");
                        OnPropertyChanged("ItemColor");
                    }

                    OnPropertyChanged("IsArray");
                }
            }
        }

        private ItemValueType m_vType;
        public ItemValueType ValueType
        {
            get { return m_vType; }
            set
            {
                // ItemColor depends on ValueType, so it is re-notified.
                if (m_vType != value)
                {
                    m_vType = value;
                    OnPropertyChanged("ValueType");
                    OnPropertyChanged("ItemColor");
                }
            }
        }

        #endregion

        #region overrides
        public override IEnumerable<IConnectItem> GetConnectItems(Facing face)
        {
            // An element exposes itself as its only connection point, whatever the facing.
            return Enumerable.Repeat<IConnectItem>(this, 1);
        }

        public override IEnumerable<MapItemViewModel> DependentItems
        {
            // Builds a new list on each read, with the input first and then the outputs in
            // collection order.
            get 
            {
                List<MapItemViewModel> deps = new List<MapItemViewModel>();
                if (InputItem != null)
                {
                    deps.Add(InputItem);
                }
                foreach (var output in Outputs)
                {
                    deps.Add(output);
                }
                return deps;
            }
        }

        public override string ToString()
        {
            // Returns null while Name is unset.
            return Name;
        }
        #endregion

        #region editing
        private bool OnCancelEdit()
        {
            // LoadSettings writes m_type and m_vType straight into the fields without notifying,
            // so these notifications are raised here; Name and Index notify through their own
            // setters. The IsArray constraint is not re-applied to the reloaded type.
            LoadSettings();
            OnPropertyChanged("Type");
            OnPropertyChanged("TypeDescription");
            OnPropertyChanged("ValueType");
            OnPropertyChanged("ItemColor");
            return true;
        }

        private bool OnEndEdit()
        {
            // Commits the edited fields into the wrapped element.
            SaveSettings(Element);
            return true;
        }

        private void SaveSettings(SELLELIN.valreNo.EditModel.MapElement e)
        {
            // The current m_type reference is stored as is, with no clone.
            e.Name = m_name;
            e.Index = m_index;
            e.Type = m_type;
            e.ValueType = m_vType;
        }

        private void LoadSettings()
        {
            // Name and Index go through their setters, so Index is clamped and both raise
            // notifications; type and value type bypass their setters, so IsArray is not applied
            // here.
            Name = m_element.Name;
            Index = m_element.Index;
            m_type = m_element.Type;
            m_vType = m_element.ValueType;
        }

        /// <summary>
        /// Creates a Element from the ViewModel (unlink HardLink)
        /// </summary>
        /// <returns>Created Element</returns>
        public SELLELIN.valreNo.EditModel.MapElement CreateEditElement()
        {
            // The new element starts from the wrapped element's direction, name, type and value
            // type. SaveSettings then overwrites name, index, type and value type with the view
            // model's current values. The wrapped element itself is not changed.
            SELLELIN.valreNo.EditModel.MapElement element = new SELLELIN.valreNo.EditModel.MapElement(m_element.Input, m_element.TwoWay, m_element.Name, m_element.Type, m_element.ValueType);
            SaveSettings(element);

            return element;
        }
        #endregion

        internal MapElementViewModel Duplicate()
        {
            // The copy is built from the current edited fields rather than the saved element, and
            // only Column and IsArray are copied over. Connections, VisualOffset, Gen2UI and
            // ArraySize are not copied. Because IsArray is set after the constructor loads the
            // type, a true value can add ArrayDims of {0}, since ArraySize defaults to 0 in the
            // copy.
            return new MapElementViewModel(new SELLELIN.valreNo.EditModel.MapElement(m_element.Input, m_element.TwoWay, m_name, m_type, m_index, m_vType)) 
                { 
                    Column = Column, 
                    IsArray = IsArray 
                };
        }
    }
}
