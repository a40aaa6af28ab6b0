/*
 * Wraps one FunctoidEntry as an item on the map canvas. On construction it looks up the functoid's
 * type, builds one parameter view model per declared input and output, wires edit, sync and
 * validation behaviors, and copies the entry's editable settings into its own properties. Edits
 * are staged in Name, X, Index and StaticParameters: ending an edit writes them back to the entry,
 * and cancelling reloads them from it. Update re-reads the type, keeps parameters that still
 * match, detaches the connections of removed ones and adds new ones. Position, column and row span
 * feed the ordering and dependency queries the map makes on its items.
 */
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.StaticFunctoidConfig;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Functoids;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
  public class FunctoidViewModel : MapItemViewModel
  {
    private bool rightToLeftMap;
    private double m_x;
    private int m_index;
    private int m_rowCount;
    /// <summary>
    /// Created on first read of StaticParameters; after that it is only cleared and refilled, never
    /// replaced.
    /// </summary>
    private IList<StaticParmVM> m_staticParms;
    private double m_vWidth;
    private string m_name;
    private Vector m_visOffset = new Vector(0.0, 0.0);

    public FunctoidEntry Functoid { get; private set; }
    public MapViewModel Map { get; set; }

    /// <summary>
    /// The setter pushes the new value to each parameter view model held at the time of the call.
    /// </summary>
    public bool RightToLeftMap
    {
      get => this.rightToLeftMap;
        set
        {
          this.rightToLeftMap = value;
          foreach (FunctoidParamVM input in this.InputParams)
            input.RightToLeftMap = this.rightToLeftMap;
          foreach (FunctoidParamVM output in this.OutputParams)
            output.RightToLeftMap = this.rightToLeftMap;
        }
    }

    public IEnumerable<FunctoidParamVM> InputParams { get; private set; }

    public IEnumerable<FunctoidParamVM> OutputParams { get; private set; }

    /// <summary>
    /// Column is not assigned here; Duplicate sets it on the copy afterwards.
    /// </summary>
    public FunctoidViewModel(MapViewModel map, FunctoidEntry functoid)
    {
      this.Functoid = functoid;
      this.Map = map;
      this.Init();
    }

    /// <summary>
    /// Reads the element written by Export: the FunctoidEntry child supplies the entry and the
    /// Column attribute names the map column. Init runs first, so the Column setter can pass the
    /// column to the parameters it built. If the name does not resolve to a column, an XmlException
    /// is thrown.
    /// </summary>
    public FunctoidViewModel(MapViewModel map, XmlElement elem)
    {
      this.Functoid = new FunctoidEntry(map.Map, elem.SelectSingleNode("FunctoidEntry") as XmlElement);
      this.Map = map;
      this.Init();
      this.Column = map.GetColumn(elem.GetAttribute(nameof (Column)));
      if (this.Column == null)
        throw new XmlException("Expected to find saved column value.");
    }

    private void Init()
    {
      List<FunctoidParamVM> inputParms = new List<FunctoidParamVM>();
      List<FunctoidParamVM> outputParms = new List<FunctoidParamVM>();
      // An unknown type stops construction: the user sees a message box and the exception
      // propagates out of the constructor.
      IFunctoidType functoidType = this.Functoid.LookUpType();
      if (functoidType is null)
      {
        string msg = "The " + this.Functoid.TypeName + " functoid cannot be found. Suggest either creating or importing a User Functoid by that name.";
        AppContainer.ShowMessageBox(msg, "User Functoid Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        throw new Exception(msg);
      }
      this.Functoid.Description = functoidType.Description;
      // Declared outside the loop so that it still holds the input count afterwards.
      int inputIndex;
      for (inputIndex = 0; inputIndex < functoidType.Inputs.Count; ++inputIndex)
        inputParms.Add(new FunctoidParamVM(functoidType.Inputs[inputIndex], this, inputIndex, true));
      this.InputParams = inputParms;
      int outputIndex = 0;
      for (; outputIndex < functoidType.Outputs.Count; ++outputIndex)
        outputParms.Add(new FunctoidParamVM(functoidType.Outputs[outputIndex], this, outputIndex, false));
      this.OutputParams = outputParms;
      // One row more than the larger side: for 3 inputs and 1 output, RowCount is 4, so the item
      // spans Index to Index + 3.
      this.RowCount = Math.Max(inputIndex, outputIndex) + 1;
      // The parameters keep their own TextColor, so each selection change re-raises the colour
      // properties and copies the new brush to every parameter.
      this.SelectableBehavior.SelectedChanged += (sender, selected) =>
      {
        this.OnPropertyChanged("TextColor");
        this.OnPropertyChanged("ShowSelectionOverlay");
        this.InputParams.ForEach<FunctoidParamVM>(param => param.TextColor = this.TextColor);
        this.OutputParams.ForEach<FunctoidParamVM>(param => param.TextColor = this.TextColor);
      };
      DataEditBehavior dataEditBehavior = new DataEditBehavior(this);
      this.EditBehavior = dataEditBehavior;
      // The edit behavior calls these when an edit is cancelled or committed.
      dataEditBehavior.OnCancelEdit = new Func<bool>(this.OnCancelEdit);
      dataEditBehavior.OnEndEdit = new Func<bool>(this.OnEndEdit);
      // Fills Name, X, Index and the static parameters from the entry before sync and validation
      // are registered.
      this.LoadSettings();
      SyncBehavior syncBehavior = new SyncBehavior(this);
      this.SyncBehavior = syncBehavior;
      // Each call pairs a property name on the registered entry with a name on this view model.
      // One entry property can be mapped to several derived properties, as IsValid is to ToolTip,
      // BorderColor and ItemBorderSize.
      syncBehavior.RegisterSyncObject(this.Functoid);
      syncBehavior.RegisterSync("X", "X");
      syncBehavior.RegisterSync("Index", "Index");
      syncBehavior.RegisterSync("Name", "EntryName");
      syncBehavior.RegisterSync("Description", "Description");
      syncBehavior.RegisterSync("Description", "ToolTip");
      syncBehavior.RegisterSync("IsValid", "IsValid");
      syncBehavior.RegisterSync("IsValid", "ToolTip");
      syncBehavior.RegisterSync("IsValid", "BorderColor");
      syncBehavior.RegisterSync("IsValid", "ItemBorderSize");
      syncBehavior.RegisterSync("ReasonInvalid", "ReasonInvalid");
      ValidationBehavior validationBehavior = new ValidationBehavior(this);
      this.ValidationBehavior = validationBehavior;
      // The registered check reports static parameter errors under the StaticParameters property.
      validationBehavior.RegisterValidation("StaticParameters", new Func<ViewModelBase, string>(this.ValidateParameters));
    }

    /// <summary>
    /// Brings the parameters in line with the functoid's type after that type changes. Existing
    /// parameters that match by name and data type are kept with their new positions, so their
    /// connections survive.
    /// </summary>
    public void Update()
    {
      List<FunctoidParamVM> inputParms = new List<FunctoidParamVM>();
      List<FunctoidParamVM> outputParms = new List<FunctoidParamVM>();
      IFunctoidType functoidType = this.Functoid.LookUpType();
      string invalidReason;
      // The reason string is not used; the property notifications that follow let bindings re-read
      // Description, IsValid and ReasonInvalid from the entry.
      this.Functoid.ResolveReferences(out invalidReason);
      this.OnPropertyChanged("Description");
      this.OnPropertyChanged("IsValid");
      this.OnPropertyChanged("ReasonInvalid");
      CompareIndexedResults<FunctoidParamVM, FunctoidParm> compareIndexedResults = this.InputParams.IndexedCompare<FunctoidParamVM, FunctoidParm>(functoidType.Inputs, (item1, item2) => item1.Name == item2.Name && DataType.compareDataTypes(item1.Type, item2.Type));
      foreach (Pair<int, FunctoidParamVM> pair in compareIndexedResults.Same)
      {
        pair.Second.ParamIndex = pair.First;
        inputParms.Add(pair.Second);
      }
      foreach (FunctoidParamVM param in compareIndexedResults.Removed)
      {
        // A snapshot is iterated because each connection is detached and removed from its column's
        // entry collection inside the loop.
        foreach (MapEntryViewModel input in param.Inputs.ToArray<MapEntryViewModel>())
        {
          IList<MapEntryViewModel> entryCollection = this.Map.GetEntryCollection(input.Column);
          input.Detach();
          entryCollection.Remove(input);
        }
      }
      foreach (Pair<int, FunctoidParm> pair in compareIndexedResults.Added)
        inputParms.Add(new FunctoidParamVM(pair.Second, this, pair.First, true));
      this.InputParams = inputParms;
      this.OnPropertyChanged("InputParams");
      compareIndexedResults = this.OutputParams.IndexedCompare<FunctoidParamVM, FunctoidParm>(functoidType.Outputs, (item1, item2) => item1.Name == item2.Name && DataType.compareDataTypes(item1.Type, item2.Type));
      foreach (Pair<int, FunctoidParamVM> pair in compareIndexedResults.Same)
      {
        pair.Second.ParamIndex = pair.First;
        outputParms.Add(pair.Second);
      }
      foreach (FunctoidParamVM param in compareIndexedResults.Removed)
      {
        foreach (MapEntryViewModel output in param.Outputs.ToArray<MapEntryViewModel>())
        {
          IList<MapEntryViewModel> entryCollection = this.Map.GetEntryCollection(output.Column);
          output.Detach();
          entryCollection.Remove(output);
        }
      }
      foreach (Pair<int, FunctoidParm> pair in compareIndexedResults.Added)
        outputParms.Add(new FunctoidParamVM(pair.Second, this, pair.First, false));
      this.OutputParams = outputParms;
      this.OnPropertyChanged("OutputParams");
      // Uses the final list sizes, which gives the same formula as Init.
      this.RowCount = Math.Max(inputParms.Count, outputParms.Count) + 1;
    }

    public override string ToString()
    {
      return this.Name;
    }

    public override MapColumn Column
    {
      get => this.m_col;
      // Setting the current column again does nothing. While no entry is set, the new column is
      // not passed to the parameters.
      set
      {
        if (this.m_col == value)
          return;
        this.m_col = value;
        this.OnPropertyChanged(nameof (Column));
        if (this.Functoid is null)
          return;
        this.InputParams.ForEach<FunctoidParamVM>(param => param.Column = this.m_col);
        this.OutputParams.ForEach<FunctoidParamVM>(param => param.Column = this.m_col);
      }
    }

    public string Description => this.Functoid.Description;

    public bool IsValid => this.Functoid.IsValid;

    public string ReasonInvalid => this.Functoid.ReasonInvalid;

    public double X
    {
      get => this.m_x;
      set
      {
        if (this.m_x == value)
          return;
        this.m_x = value;
        this.OnPropertyChanged("X");
      }
    }

    public int Index
    {
      get => this.m_index;
      set
      {
        // Negative values are clamped, so -3 is stored as 0.
        value = Math.Max(0, value);
        if (this.m_index == value)
          return;
        this.m_index = value;
        this.OnPropertyChanged("Index");
      }
    }

    public int RowCount
    {
      get => this.m_rowCount;
            private set
            {
              if (this.m_rowCount == value)
                return;
              this.m_rowCount = value;
              this.OnPropertyChanged(nameof (RowCount));
            }
    }

    public override int FirstIndex => this.Index;

    /// <summary>
    /// Last row of the span: with Index 5 and RowCount 4, this is 8.
    /// </summary>
    public override int LastIndex => this.Index + this.RowCount - 1;

    /// <summary>
    /// True when the type name is a key in the configured user functoid table.
    /// </summary>
    public bool IsUserFunctoid => AppContainer.Config.UserFunctoids.ContainsKey(this.Functoid.TypeName);

    public bool HasStaticParams => this.StaticParameters.Any<StaticParmVM>();

    public IList<StaticParmVM> StaticParameters
    {
      get
      {
        if (this.m_staticParms is null)
          this.m_staticParms = new List<StaticParmVM>();
        return this.m_staticParms;
      }
    }

    /// <summary>
    /// ThisIsBefore and ThisIsAfter add ViewWidth to X only when this flag is true.
    /// </summary>
    public bool IsSizeInit { get; set; }

    public double ViewWidth
    {
      get => this.m_vWidth;
      set
      {
        if (this.m_vWidth == value)
          return;
        this.m_vWidth = value;
        this.OnPropertyChanged("ViewWidth");
      }
    }

    public string ToolTip => !this.IsValid ? this.ReasonInvalid : this.Description;

    public Brush TextColor => !this.SelectableBehavior.IsSelected ? Brushes.Black : Brushes.White;

    /// <summary>
    /// A new opaque dark grey brush is created on each read when valid; an invalid entry gets red,
    /// together with the thicker border from ItemBorderSize.
    /// </summary>
    public Brush BorderColor => this.IsValid ? new SolidColorBrush(Color.FromArgb(byte.MaxValue, 69, 69, 69)) : Brushes.Red;

    public double ItemBorderSize => !this.IsValid ? 2.0 : 1.0;

    public bool ShowSelectionOverlay => this.SelectableBehavior.IsSelected;

    public string TypeName => this.Functoid.TypeName;

    public string Name
    {
      get => this.m_name;
            set
            {
              if (!(this.m_name != value))
                return;
              this.m_name = value;
              this.OnPropertyChanged(nameof (Name));
            }
    }

    public override void Attach()
    {
      foreach (FunctoidParamVM inputParam in this.InputParams)
        inputParam.Attach();
      foreach (FunctoidParamVM outputParam in this.OutputParams)
        outputParam.Attach();
    }

    public override void Detach()
    {
      foreach (FunctoidParamVM inputParam in this.InputParams)
        inputParam.Detach();
      foreach (FunctoidParamVM outputParam in this.OutputParams)
        outputParam.Detach();
    }

    public Vector VisualOffset
    {
      get => this.m_visOffset;
      set
      {
        if (!(this.m_visOffset != value))
          return;
        this.m_visOffset = value;
        this.OnPropertyChanged("VisualOffset");
      }
    }

    /// <summary>
    /// Drops the staged values by reloading them from the entry; it always returns true.
    /// </summary>
    private bool OnCancelEdit()
    {
      this.LoadSettings();
      return true;
    }

    /// <summary>
    /// Commits the staged values to the entry; it always returns true.
    /// </summary>
    private bool OnEndEdit()
    {
      this.SaveSettings(this.Functoid);
      return true;
    }

    /// <summary>
    /// Replaces the target's static parameters wholesale, so the target keeps only the names
    /// currently in StaticParameters.
    /// </summary>
    private void SaveSettings(FunctoidEntry e)
    {
      e.Name = this.Name;
      e.X = this.X;
      e.Index = this.Index;
      e.StaticParms.Clear();
      e.StaticParms.AddAll<KeyValuePair<string, string>, StaticParmVM>(this.StaticParameters, param => new KeyValuePair<string, string>(param.Name, param.Value));
    }

    /// <summary>
    /// A static parameter with no saved value in the entry keeps the default set by StaticParmVM.
    /// If the type cannot be found, only Name, X and Index are loaded and the static list stays
    /// empty.
    /// </summary>
    private void LoadSettings()
    {
      this.Name = this.Functoid.Name;
      this.X = this.Functoid.X;
      this.Index = this.Functoid.Index;
      this.StaticParameters.Clear();
      IFunctoidType functoidType = this.Functoid.LookUpType();
      if (functoidType is null)
        return;
      foreach (StaticParm parm in functoidType.StaticParms)
      {
        StaticParmVM parmVM = new StaticParmVM(parm);
        if (this.Functoid.StaticParms.ContainsKey(parm.Name))
          parmVM.Value = this.Functoid.StaticParms[parm.Name];
        this.StaticParameters.Add(parmVM);
      }
    }

    /// <summary>
    /// Builds a separate entry with the same parent, name and type that carries the staged values,
    /// so Export can write uncommitted edits without changing Functoid.
    /// </summary>
    public FunctoidEntry CreateEditEntry()
    {
      FunctoidEntry e = new FunctoidEntry(this.Functoid.Parent, this.Functoid.Name, this.Functoid.TypeName);
      this.SaveSettings(e);
      return e;
    }

    /// <summary>
    /// The clone goes through the normal constructor, so Init and LoadSettings run on it. Its
    /// settings are then overwritten with this item's staged values. New StaticParmVM objects are
    /// created so the copy and the original do not share parameter state.
    /// </summary>
    internal FunctoidViewModel Duplicate()
    {
      FunctoidEntry clone = this.Functoid.Clone() as FunctoidEntry;
      FunctoidViewModel copy = new FunctoidViewModel(this.Map, clone);
      copy.Column = this.Column;
      copy.Name = this.Name;
      copy.X = this.X;
      copy.Index = this.Index;
      copy.StaticParameters.Clear();
      copy.StaticParameters.AddAll<StaticParmVM, StaticParmVM>(this.StaticParameters, param => new StaticParmVM(param.Parm)
      {
        Value = param.Value
      });
      return copy;
    }

    /// <summary>
    /// Returns the first parameter with that name, or null when there is none.
    /// </summary>
    public FunctoidParamVM FindInput(string name)
    {
      return this.InputParams.FirstOrDefault<FunctoidParamVM>(param => param.Name == name);
    }

    public FunctoidParamVM FindOutput(string name)
    {
      return this.OutputParams.FirstOrDefault<FunctoidParamVM>(param => param.Name == name);
    }

    public override IEnumerable<IConnectItem> GetConnectItems(Facing face)
    {
      switch (face)
      {
        case Facing.INPUT:
          return this.InputParams.Cast<IConnectItem>();
        case Facing.OUTPUT:
          return this.OutputParams.Cast<IConnectItem>();
        default:
          return base.GetConnectItems(face);
      }
    }

    /// <summary>
    /// Evaluated lazily: every connection attached to any input or output parameter, inputs first.
    /// </summary>
    public override IEnumerable<MapItemViewModel> DependentItems
    {
      get
      {
        IEnumerable<MapEntryViewModel> inputConnections = this.InputParams.SelectMany<FunctoidParamVM, MapEntryViewModel, MapEntryViewModel>(input => input.Inputs, (input, connection) => connection);
        IEnumerable<MapEntryViewModel> outputConnections = this.OutputParams.SelectMany<FunctoidParamVM, MapEntryViewModel, MapEntryViewModel>(output => output.Outputs, (output, connection) => connection);
        return inputConnections.Concat<MapEntryViewModel>(outputConnections).Cast<MapItemViewModel>();
      }
    }

    /// <summary>
    /// With a known width, this item is before another only if it ends to the left of it. Example:
    /// X 10 and width 50 against other X 70 gives 60 &lt; 70, so true; against other X 55 it is
    /// false. Without a known width, only the X values are compared, and 10 &lt; 55 is true.
    /// </summary>
    public override bool ThisIsBefore(MapItemViewModel other)
    {
      if (!(other is FunctoidViewModel))
        return base.ThisIsBefore(other);
      FunctoidViewModel functoidViewModel = other as FunctoidViewModel;
      return this.IsSizeInit ? this.X + this.ViewWidth < functoidViewModel.X : this.X < functoidViewModel.X;
    }

    /// <summary>
    /// Mirrors ThisIsBefore but uses the other item's width. Example: X 80 against other X 10 with
    /// width 50 gives 80 &gt; 60, so true.
    /// </summary>
    public override bool ThisIsAfter(MapItemViewModel other)
    {
      if (!(other is FunctoidViewModel))
        return base.ThisIsAfter(other);
      FunctoidViewModel functoidViewModel = other as FunctoidViewModel;
      return functoidViewModel.IsSizeInit ? this.X > functoidViewModel.X + functoidViewModel.ViewWidth : this.X > functoidViewModel.X;
    }

    /// <summary>
    /// Writes the element that the XmlElement constructor reads: the column name as an attribute,
    /// plus an entry built from the staged, possibly uncommitted values.
    /// </summary>
    internal XmlElement Export(XmlDocument doc)
    {
      XmlElement element = doc.CreateElement(nameof (Functoid));
      element.SetAttribute("Column", this.Column.Name);
      element.AppendChild(this.CreateEditEntry().Export(doc));
      return element;
    }

    /// <summary>
    /// The error messages are joined with no separator. Null means the static parameters passed
    /// validation.
    /// </summary>
    private string ValidateParameters(ViewModelBase vm)
    {
      IFunctoidType functoidType = this.Functoid.LookUpType();
      Dictionary<string, string> cfgParms = new Dictionary<string, string>();
      cfgParms.AddAll<KeyValuePair<string, string>, StaticParmVM>(this.StaticParameters, param => new KeyValuePair<string, string>(param.Name, param.Value));
      List<string> exceptions = functoidType.ValidateCfgParms(cfgParms);
      return exceptions.Any<string>() ? string.Concat(exceptions.ToArray()) : null;
    }
  }
}
