/*
 * Wraps a MapEntry as a connection line between an input item and an output item on the mapper
 * canvas, and keeps editable copies of the entry's source, constant and destination fields. The
 * constructor copies those fields from the entry and then resolves the stored names against the
 * supplied elements and functoids to find its Input and Output endpoints. SetInput and SetOutput
 * hand this entry to the endpoint item's AddOutput or AddInput, while the Input and Output setters
 * refresh SrcName, SrcType, ConstString, DestName and DestType from the endpoint. Edits stay in
 * the view model until the edit behavior ends the edit, which writes them back to the entry, or
 * cancels it, which reloads them. Changing an endpoint clears the debug value shown on the line.
 */
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.EditModel;
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    public class MapEntryViewModel : MapItemViewModel
    {
        /// <summary>
        /// The wrapped model entry; SaveSettings writes the edited copies back to it only when an
        /// edit is ended.
        /// </summary>
        private MapEntry _mEntry;
        /// <summary>
        /// Only chooses the default line colour in LineBrush; the setter raises no change
        /// notification.
        /// </summary>
        private bool _rightToLeftMap;
        /// <summary>
        /// Assigned through SetView; while it is null, debug values reach the UI only through
        /// property notifications.
        /// </summary>
        private MapEntryView _mView;
        private RelayCommand _mClearInDebugCmd;

        private IConnectItem _mInput;
        private IConnectItem _mOutput;
        private Point _mStartPoint;
        private Point _mEndPoint;

        /// <summary>
        /// Editable copies filled by LoadSettings from the entry and written back by SaveSettings;
        /// the Input and Output setters overwrite them from the endpoints.
        /// </summary>
        private string _mConstStr;
        private string _mSrcName;
        private DataType _mSrcType;

        private string _mDestName;
        private DataType _mDestType;

        public bool RightToLeftMap
        {
            get { return _rightToLeftMap; }
            set
            {
                _rightToLeftMap = value;
            }
        }

        public event EventHandler DebugActivated;
        public event EventHandler DebugCleared;

        public bool HasInputDebugValue { get; private set; }
        public string ShortInputDebugValue { get; private set; }
        public string FullInputDebugValue { get; private set; }

        public bool AdjustingInput { get; set; }
        public bool AdjustingOutput { get; set; }

        public Point StartPoint
        {
            get { return _mStartPoint; }
            set
            {
                if (_mStartPoint != value)
                {
                    _mStartPoint = value;
                    OnPropertyChanged("StartPoint");
                }
            }
        }

        public Point EndPoint
        {
            get { return _mEndPoint; }
            set
            {
                if (_mEndPoint != value)
                {
                    _mEndPoint = value;
                    OnPropertyChanged("EndPoint");
                }
            }
        }

        internal MapEntry Entry
        {
            get
            {
                return _mEntry;
            }
        }

        /// <summary>
        /// Selection wins over invalidity, and invalidity wins over direction: a selected invalid
        /// line uses the selection brush. Otherwise the line is green when RightToLeftMap is set
        /// and light blue when it is not.
        /// </summary>
        public Brush LineBrush
        {
            get
            {
                if (SelectableBehavior.IsSelected)
                    return Application.Current.FindResource("SelConnectionBrush") as Brush;
                else if (!IsValid)
                    return Application.Current.FindResource("InvalidConnectionBrush") as Brush;
                if (_rightToLeftMap)
                    return (SolidColorBrush)new BrushConverter().ConvertFrom("#00aa00");
                else
                  return (SolidColorBrush)new BrushConverter().ConvertFrom("#00aaff");
            }
        }

        /// <summary>
        /// Shows the source path when there is one and falls back to the constant text, because an
        /// entry holds either a source or a constant.
        /// </summary>
        public string InputName
        {
            get
            {
                if (!StringUtility.IsEmpty(SrcName))
                    return SrcName;
                return ConstString;
            }
        }

        public string OutputName
        {
            get
            {
                return DestName;
            }
        }

        /// <summary>
        /// Returns null for a valid entry, so no tooltip is shown.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (!IsValid)
                    return ReasonInvalid;
                return null;
            }
        }

        /// <summary>
        /// Lower index of the two endpoints, or the only endpoint's index, or -1 when unconnected;
        /// an input at 3 and an output at 7 give 3 here and 7 from LastIndex.
        /// </summary>
        public override int FirstIndex
        {
            get
            {
                if (Input != null && Output != null)
                    return Math.Min(Input.Index, Output.Index);
                else if (Input != null)
                    return Input.Index;
                else if (Output != null)
                    return Output.Index;
                return -1;
            }
        }

        public override int LastIndex
        {
            get
            {
                if (Input != null && Output != null)
                    return Math.Max(Input.Index, Output.Index);
                else if (Input != null)
                    return Input.Index;
                else if (Output != null)
                    return Output.Index;
                return -1;
            }
        }

        /// <summary>
        /// Read straight from the entry rather than cached; the SyncBehavior set up in the
        /// constructor announces its changes.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _mEntry.IsValid;
            }
        }

        public string ReasonInvalid
        {
            get
            {
                return _mEntry.ReasonInvalid;
            }
        }

        public string ConstString
        {
            get { return _mConstStr; }
            set
            {
                if (_mConstStr != value)
                {
                    _mConstStr = value;
                    OnPropertyChanged("ConstString");
                }
            }
        }

        public string SrcName
        {
            get { return _mSrcName; }
            set
            {
                if (_mSrcName != value)
                {
                    _mSrcName = value;
                    OnPropertyChanged("SrcName");
                }
            }
        }

        public DataType SrcType
        {
            get { return _mSrcType; }
            set
            {
                if (_mSrcType != value)
                {
                    _mSrcType = value;
                    OnPropertyChanged("SrcType");
                }
            }
        }

        public string DestName
        {
            get { return _mDestName; }
            set
            {
                if (_mDestName != value)
                {
                    _mDestName = value;
                    OnPropertyChanged("DestName");
                }
            }
        }

        public DataType DestType
        {
            get { return _mDestType; }
            set
            {
                if (_mDestType != value)
                {
                    _mDestType = value;
                    OnPropertyChanged("DestType");
                }
            }
        }

        /// <summary>
        /// A new, unconnected entry (a connection being drawn).
        /// </summary>
        public MapEntryViewModel(MapEntry entry)
            : this(entry, Enumerable.Empty<MapElementViewModel>(), Enumerable.Empty<MapElementViewModel>(), Enumerable.Empty<FunctoidViewModel>())
        {
        }

        /// <summary>
        /// The order matters: _mEntry and the copied fields must be in place before LoadInput and
        /// LoadOutput, which read Entry and whose endpoint setters then overwrite the copies.
        /// </summary>
        public MapEntryViewModel(MapEntry entry,
                                    IEnumerable<MapElementViewModel> inputs,
                                    IEnumerable<MapElementViewModel> outputs,
                                    IEnumerable<FunctoidViewModel> functoids)
        {
            if (entry == null)
                throw new ArgumentNullException("entry");

            // A selection change only affects the line colour, so only LineBrush is re-announced.
            SelectableBehavior.SelectedChanged += (sender, selected) => OnPropertyChanged("LineBrush");

            // Ending an edit saves the copies into the entry, and cancelling reloads them from it.
            var editBehavior = new DataEditBehavior(this);
            EditBehavior = editBehavior;
            editBehavior.OnCancelEdit = OnCancelEdit;
            editBehavior.OnEndEdit = OnEndEdit;

            var syncBehavior = new SyncBehavior(this);
            SyncBehavior = syncBehavior;
            // Each pair links an entry property to a view-model property; IsValid also refreshes
            // LineBrush, and ReasonInvalid also refreshes ToolTip.
            syncBehavior.RegisterSyncObject(entry);
            syncBehavior.RegisterSync("IsValid", "IsValid");
            syncBehavior.RegisterSync("IsValid", "LineBrush");
            syncBehavior.RegisterSync("ReasonInvalid", "ReasonInvalid");
            syncBehavior.RegisterSync("ReasonInvalid", "ToolTip");

            _mEntry = entry;
            LoadSettings();

            LoadInput(inputs, functoids);
            LoadOutput(outputs, functoids);
        }

        public void SetView(MapEntryView view)
        {
            _mView = view;
        }

        /// <summary>
        /// Resolves the source in order: for an "F#" name, a functoid output parameter; otherwise,
        /// or if that fails, a source element by name and index; then an element matched by
        /// ConstString; and failing all of these, no input.
        /// </summary>
        private void LoadInput(IEnumerable<MapElementViewModel> inputs,
                                IEnumerable<FunctoidViewModel> functoids)
        {
            bool loaded = false;

            if (!string.IsNullOrEmpty(Entry.SrcName))
            {
                if (Entry.SrcName.StartsWith("F#"))
                {
                    IConnectItem input = FindParam(Entry.SrcName, functoids, false);

                    if (input != null)
                    {
                        SetInput(input);
                        loaded = true;
                    }
                }

                // An "F#" name that matches no functoid parameter is still tried as an ordinary
                // element name.
                if (!loaded)
                {
                    IConnectItem input = FindItem(Entry.SrcName, Entry.SrcIndex, inputs);

                    if (input != null)
                    {
                        SetInput(input);
                        loaded = true;
                    }
                }
            }

            // Also reached when SrcName is set but unresolved, so a constant element can still be
            // found.
            if (!loaded)
            {
                IConnectItem input = FindItem(Entry.ConstString, Entry.SrcIndex, inputs);

                if (input != null)
                {
                    SetInput(input);
                    loaded = true;
                }
            }

            // Setting null still runs the refresh in the Input setter, so an unresolved entry ends
            // up with SrcName, SrcType and ConstString cleared in this view model, while the
            // MapEntry keeps them until an edit is ended.
            if (!loaded)
                Input = null;
        }

        /// <summary>
        /// Splits only at the first dot, so "F#Add.A.B" gives functoid name "F#Add" and parameter
        /// "A.B"; functoid names are therefore compared with the prefix included. A path with no
        /// dot, or no matching functoid, gives null.
        /// </summary>
        private IConnectItem FindParam(string path,
                                        IEnumerable<FunctoidViewModel> functoids,
                                        bool inputParam)
        {
            string[] parts = path.Split(new char[] { '.' }, 2);

            if (functoids != null && parts.Length == 2)
            {
                var functoid = functoids.FirstOrDefault(entry => entry.Name == parts[0]);

                if (functoid != null)
                {
                    // inputParam is false when resolving this entry's source, so the functoid's
                    // output parameter is looked up, and true for a destination, which is a
                    // functoid input.
                    if (!inputParam)
                        return functoid.FindOutput(parts[1]);
                    else
                        return functoid.FindInput(parts[1]);
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers an exact name and index match, then falls back to the first item with the same
        /// name, so an entry whose stored index no longer matches still connects.
        /// </summary>
        private IConnectItem FindItem(string name,
                                        int index,
                                        IEnumerable<MapElementViewModel> items)
        {
            if (items != null)
            {
                {
                    var item = items.FirstOrDefault(entry => entry.Name == name && entry.Index == index);
                    if (item != null)
                        return item;
                }

                return items.FirstOrDefault(entry => entry.Name == name);
            }

            return null;
        }

        /// <summary>
        /// Mirrors LoadInput without the constant fallback: an "F#" destination resolves to a
        /// functoid input parameter, and otherwise an output element is looked up by name and
        /// index.
        /// </summary>
        private void LoadOutput(IEnumerable<MapElementViewModel> outputs,
                                IEnumerable<FunctoidViewModel> functoids)
        {
            bool loaded = false;

            if (!string.IsNullOrEmpty(Entry.DestName))
            {
                if (Entry.DestName.StartsWith("F#"))
                {
                    IConnectItem output = FindParam(Entry.DestName, functoids, true);
                    
                    if (output != null)
                    {
                        SetOutput(output);
                        loaded = true;
                    }
                }

                if (!loaded)
                {
                    IConnectItem output = FindItem(Entry.DestName, Entry.DestIndex, outputs);

                    if (output != null)
                    {
                        SetOutput(output);
                        loaded = true;
                    }
                }
            }

            // As with the input, the null assignment clears DestName and DestType in this view
            // model.
            if (!loaded)
                Output = null;
        }

        /// <summary>
        /// Created lazily on first access; it can run only while a debug value is held, and running
        /// it clears that value.
        /// </summary>
        public ICommand ClearInputDebugCmd
        {
            get
            {
                if (_mClearInDebugCmd == null)
                {
                    _mClearInDebugCmd = new RelayCommand((param) =>
                    {
                        SetInputDebugValue(null);
                    },
                    (param) =>
                    {
                        return !string.IsNullOrEmpty(FullInputDebugValue);
                    });
                }

                return _mClearInDebugCmd;
            }
        }

        public void Connect(MapElementViewModel input, MapElementViewModel output)
        {
            SetInputDebugValue(null);
            SetInput(input);
            SetOutput(output);
        }

        /// <summary>
        /// Expects both endpoints to be set, because ClearInput and ClearOutput dereference Input
        /// and Output without a null check.
        /// </summary>
        public void ClearConnection()
        {
            SetInputDebugValue(null);
            ClearInput();
            ClearOutput();
        }

        /// <summary>
        /// The endpoint item does the linking; these calls pass true, while Attach and Detach pass
        /// false to the same item methods.
        /// </summary>
        public void SetInput(IConnectItem input)
        {
            SetInputDebugValue(null);

            input.AddOutput(this, true);
        }

        public void ClearInput()
        {
            SetInputDebugValue(null);

            Input.RemoveOutput(this, true);
        }

        public IConnectItem Input
        {
            get
            {
                return _mInput;
            }
            set
            {
                // The debug value is cleared only on a real change, but the refresh below runs on
                // every assignment, even of the same item.
                if (_mInput != value)
                {
                    SetInputDebugValue(null);

                    _mInput = value;
                    OnPropertyChanged("Input");
                }

                if (Input != null)
                {
                    // For a constant item, its Name becomes ConstString and the source fields are
                    // cleared; for any other item, its Path and Type become the source fields.
                    if (Input.ValueType == ItemValueType.Constant)
                    {
                        SrcName = null;
                        SrcType = null;
                        ConstString = Input.Name;
                    }
                    else
                    {
                        SrcName = Input.Path;
                        SrcType = Input.Type;
                        ConstString = null;
                    }
                }
                else
                {
                    SrcName = null;
                    SrcType = null;
                    ConstString = null;
                }
            }
        }

        public void SetOutput(IConnectItem output)
        {
            SetInputDebugValue(null);

            output.AddInput(this, true);
        }

        public void ClearOutput()
        {
            SetInputDebugValue(null);

            Output.RemoveInput(this, true);
        }

        public IConnectItem Output
        {
            get
            {
                return _mOutput;
            }
            set
            {
                if (_mOutput != value)
                {
                    SetInputDebugValue(null);

                    _mOutput = value;
                    OnPropertyChanged("Output");
                }

                if (Output != null)
                {
                    DestName = Output.Path;
                    // A destination type with autoXmlSchema set survives a reconnect; a null type,
                    // or one without the flag, is replaced by the output's type.
                    if (DestType == null || !DestType.autoXmlSchema)
                    {
                        DestType = Output.Type;
                    }
                }
                else
                {
                    DestName = null;
                    DestType = null;
                }
            }
        }

        /// <summary>
        /// Does nothing when the value is unchanged. Values up to 8 characters are shown whole, and
        /// longer ones are cut to their first 5 characters plus "...", so "123456789" becomes
        /// "12345...". A null or empty value raises DebugCleared, and any other value raises
        /// DebugActivated.
        /// </summary>
        public void SetInputDebugValue(string value)
        {
            if(FullInputDebugValue != value)
            {
                FullInputDebugValue = value;

                if (string.IsNullOrEmpty(FullInputDebugValue) || FullInputDebugValue.Length <= 8)
                    ShortInputDebugValue = FullInputDebugValue;
                else
                    ShortInputDebugValue = FullInputDebugValue.Substring(0, 5) + "...";

                HasInputDebugValue = !string.IsNullOrEmpty(FullInputDebugValue);

                if (HasInputDebugValue)
                    EventHandlerUtility.Raise(DebugActivated, this, EventArgs.Empty);
                else
                    EventHandlerUtility.Raise(DebugCleared, this, EventArgs.Empty);

                // The view receives the short text directly as well as through the property
                // notifications below.
                if (_mView != null)
                    _mView.UpdateDebug(ShortInputDebugValue);

                OnPropertyChanged("HasInputDebugValue");
                OnPropertyChanged("ShortInputDebugValue");
                OnPropertyChanged("FullInputDebugValue");
            }
        }

        /// <summary>
        /// Re-registers this entry with its endpoints after a Detach; the Contains check stops the
        /// input item from listing it twice, and the output side has no such check.
        /// </summary>
        public override void Attach()
        {
            if (Input != null && !Input.Outputs.Contains(this))
                Input.AddOutput(this, false);
            if (Output != null)
                Output.AddInput(this, false);
        }

        public override void Detach()
        {
            if (Input != null)
                Input.RemoveOutput(this, false);
            if (Output != null)
                Output.RemoveInput(this, false);
        }

        /// <summary>
        /// Needs both endpoints; the result has the form "inPath[inIndex]:outPath[outIndex]".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}[{1}]:{2}[{3}]", Input.Path, Input.Index, Output.Path, Output.Index);
        }

        /// <summary>
        /// Discards edits by reloading the copies from the entry; Input and Output are left as they
        /// are.
        /// </summary>
        private bool OnCancelEdit()
        {
            LoadSettings();
            return true;
        }

        private bool OnEndEdit()
        {
            SaveSettings(Entry);
            return true;
        }

        /// <summary>
        /// Indices are taken from the live endpoints, or -1 without one, because LoadSettings keeps
        /// no copy of them.
        /// </summary>
        private void SaveSettings(MapEntry e)
        {
            // either constant or source name
            e.ConstString = _mConstStr;
            e.SrcName = _mSrcName;
            e.SrcType = _mSrcType;
            e.SrcIndex = Input == null ? -1 : Input.Index;

            e.DestName = _mDestName;
            e.DestType = _mDestType;
            e.DestIndex = Output == null ? -1 : Output.Index;
        }

        /// <summary>
        /// Indices are not copied: LoadInput and LoadOutput read them straight from the entry, and
        /// SaveSettings takes them from the endpoints.
        /// </summary>
        private void LoadSettings()
        {
            _mConstStr = _mEntry.ConstString;

            _mSrcName = _mEntry.SrcName;
            _mSrcType = _mEntry.SrcType;

            _mDestName = _mEntry.DestName;
            _mDestType = _mEntry.DestType;
        }

        /// <summary>
        /// Returns the current edits as a new MapEntry and leaves Entry untouched.
        /// </summary>
        public MapEntry CreateEditEntry()
        {
            var item = new MapEntry();
            SaveSettings(item);
            return item;
        }
    }
}
