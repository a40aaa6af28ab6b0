/*
 * Edits a map whose data flows one way, from input-schema elements through functoids to
 * output-schema elements, and keeps the view-model collections in step with the underlying Map.
 * InitCols links four column objects (input items, connections, functoids, output items), and most
 * column-based lookups branch on a column's Type and Column values. Each schema is held only as a
 * path and type and is resolved through Config on every read, so a schema that cannot be resolved
 * reads as null. Load rebuilds schemas, then elements, functoids and connections in that order.
 * Saving writes them back in a fixed order, and debugging sends a command and applies the results
 * that come back for this map's Scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xaml;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel.Schemas;
using SchemaType = SELLELIN.valreNo.EditModel.UISchemas.SchemaType;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
  /// <summary>
  /// The view model for a map with one direction mapping, input to output.
  /// </summary>
  public class UniDirMapVM : MapViewModel
  {
    #region Members
    private string m_inputSchemaPath;
    private SchemaType m_inputSchemaType;
    private ObsConfigObjCollection<MacroEntry> m_inputMacros;

    private string m_outputSchemaPath;
    private SchemaType m_outputSchemaType;
    private ObsConfigObjCollection<MacroEntry> m_outputMacros;

    private ObservableCollection<MapElementViewModel> m_inputs = new ObservableCollection<MapElementViewModel>();
    private ObservableCollection<MapElementViewModel> m_outputs = new ObservableCollection<MapElementViewModel>();
    private ObservableCollection<FunctoidViewModel> m_functoids = new ObservableCollection<FunctoidViewModel>();
    private ObservableCollection<MapEntryViewModel> m_connections = new ObservableCollection<MapEntryViewModel>();
    #endregion

    #region Main
    /// <summary>
    /// Constructs with whatever RightToLeftMap and ProcedureMap values the base class starts with,
    /// so the columns get the default left-to-right layout.
    /// </summary>
    public UniDirMapVM(UIConfig config)
      : base(config)
    {
      InitCols();
    }

    /// <summary>
    /// Both flags are set before InitCols because InitCols reads them to choose the column layout
    /// and which item column is bidirectional.
    /// </summary>
    public UniDirMapVM(UIConfig config, bool rightToLeftMap, bool procedureMap = false)
      : base(config)
    {
      RightToLeftMap = rightToLeftMap;
      ProcedureMap = procedureMap;
      InitCols();
    }
    #endregion

    /// <summary>
    /// Builds and links the four columns. The two branches mirror each other: the last constructor
    /// argument is 3 for input and 1 for output when right-to-left, and the reverse otherwise.
    /// Previous and Next run the other way, and BiDirectional (from ProcedureMap) goes on the
    /// column given 3. The functoid column names itself as its own input and output functoid
    /// column, so functoids can feed other functoids. The connection column is given no Previous or
    /// Next.
    /// </summary>
    private void InitCols()
    {
      if (RightToLeftMap)
      {
        InputItemsCol = new UniDirMapColumn(MapColumn.ColumnType.ITEM, UniDirMapColumn.ItemColumn.INPUT, 3)
        { HasMetrics = true, RightToLeftMap = RightToLeftMap, BiDirectional = ProcedureMap };
        ConnectionsCol = new UniDirMapColumn(MapColumn.ColumnType.CONNECTION, UniDirMapColumn.ItemColumn.OTHER, 2)
        { RightToLeftMap = RightToLeftMap };
        FunctoidsCol = new UniDirMapColumn(MapColumn.ColumnType.FUNCTOID, UniDirMapColumn.ItemColumn.OTHER, 2)
        { HasMetrics = true, RightToLeftMap = RightToLeftMap };
        OutputItemsCol = new UniDirMapColumn(MapColumn.ColumnType.ITEM, UniDirMapColumn.ItemColumn.OUTPUT, 1)
        { HasMetrics = true, RightToLeftMap = RightToLeftMap };

        InputItemsCol.Previous = FunctoidsCol;
        InputItemsCol.OutputConnectionColumn = ConnectionsCol;
        InputItemsCol.OutputFunctoidColumn = FunctoidsCol;
        InputItemsCol.OutputItemColumn = OutputItemsCol;

        ConnectionsCol.InputFunctoidColumn = FunctoidsCol;
        ConnectionsCol.InputItemColumn = InputItemsCol;
        ConnectionsCol.OutputFunctoidColumn = FunctoidsCol;
        ConnectionsCol.OutputItemColumn = OutputItemsCol;

        FunctoidsCol.Next = InputItemsCol;
        FunctoidsCol.Previous = OutputItemsCol;
        FunctoidsCol.InputConnectionColumn = ConnectionsCol;
        FunctoidsCol.InputFunctoidColumn = FunctoidsCol;
        FunctoidsCol.InputItemColumn = InputItemsCol;
        FunctoidsCol.OutputConnectionColumn = ConnectionsCol;
        FunctoidsCol.OutputFunctoidColumn = FunctoidsCol;
        FunctoidsCol.OutputItemColumn = OutputItemsCol;

        OutputItemsCol.Next = FunctoidsCol;
        OutputItemsCol.InputConnectionColumn = ConnectionsCol;
        OutputItemsCol.InputFunctoidColumn = FunctoidsCol;
        OutputItemsCol.InputItemColumn = InputItemsCol;
      }
      else
      {
        InputItemsCol = new UniDirMapColumn(MapColumn.ColumnType.ITEM, UniDirMapColumn.ItemColumn.INPUT, 1)
        { HasMetrics = true };
        ConnectionsCol = new UniDirMapColumn(MapColumn.ColumnType.CONNECTION, UniDirMapColumn.ItemColumn.OTHER, 2);
        FunctoidsCol = new UniDirMapColumn(MapColumn.ColumnType.FUNCTOID, UniDirMapColumn.ItemColumn.OTHER, 2)
        { HasMetrics = true };
        OutputItemsCol = new UniDirMapColumn(MapColumn.ColumnType.ITEM, UniDirMapColumn.ItemColumn.OUTPUT, 3)
        { HasMetrics = true, BiDirectional = ProcedureMap };

        InputItemsCol.Next = FunctoidsCol;
        InputItemsCol.OutputConnectionColumn = ConnectionsCol;
        InputItemsCol.OutputFunctoidColumn = FunctoidsCol;
        InputItemsCol.OutputItemColumn = OutputItemsCol;

        ConnectionsCol.InputFunctoidColumn = FunctoidsCol;
        ConnectionsCol.InputItemColumn = InputItemsCol;
        ConnectionsCol.OutputFunctoidColumn = FunctoidsCol;
        ConnectionsCol.OutputItemColumn = OutputItemsCol;

        FunctoidsCol.Previous = InputItemsCol;
        FunctoidsCol.Next = OutputItemsCol;
        FunctoidsCol.InputConnectionColumn = ConnectionsCol;
        FunctoidsCol.InputFunctoidColumn = FunctoidsCol;
        FunctoidsCol.InputItemColumn = InputItemsCol;
        FunctoidsCol.OutputConnectionColumn = ConnectionsCol;
        FunctoidsCol.OutputFunctoidColumn = FunctoidsCol;
        FunctoidsCol.OutputItemColumn = OutputItemsCol;

        OutputItemsCol.Previous = FunctoidsCol;
        OutputItemsCol.InputConnectionColumn = ConnectionsCol;
        OutputItemsCol.InputFunctoidColumn = FunctoidsCol;
        OutputItemsCol.InputItemColumn = InputItemsCol;
      }
    }

    public MapColumn InputItemsCol
    {
      get;
      private set;
    }
    public MapColumn ConnectionsCol
    {
      get;
      private set;
    }
    public MapColumn FunctoidsCol
    {
      get;
      private set;
    }
    public MapColumn OutputItemsCol
    {
      get;
      private set;
    }

    #region Load / Save
    /// <summary>
    /// Clearing the stored paths first makes SetInputSchema and SetOutputSchema see a change and
    /// raise their notifications even when the map's paths match the previous load. Connections
    /// load last because each MapEntryViewModel receives the element and functoid collections, and
    /// its Input and Output are checked right after it is built.
    /// </summary>
    protected override void Load()
    {
      m_inputSchemaPath = null;
      m_inputMacros = null;
      m_outputSchemaPath = null;
      m_outputMacros = null;
      if (!StringUtility.IsEmpty(Map.SrcSchemaPath))
      {
        LoadInputSchema(Map.SrcSchemaPath, Map.SrcSchemaType);
      }
      if (!StringUtility.IsEmpty(Map.DestSchemaPath))
      {
        LoadOutputSchema(Map.DestSchemaPath, Map.DestSchemaType);
      }

      LoadElements();
      LoadFunctoids();
      LoadConnections();
    }

    /// <summary>
    /// The schema values come from the resolved schema, not the stored path. A path that Config
    /// cannot resolve therefore saves as a null name and path with SchemaType.None.
    /// </summary>
    protected override void SaveSettingsOverride(Map m)
    {
      UISchema schema = InputSchema;
      if (schema != null)
      {
        m.SrcSchemaName = schema.Name;
        m.SrcSchemaPath = schema.Path;
        m.SrcSchemaType = schema.SchemaType;
      }
      else
      {
        m.SrcSchemaName = null;
        m.SrcSchemaPath = null;
        m.SrcSchemaType = SchemaType.None;
      }
      schema = OutputSchema;
      if (schema != null)
      {
        m.DestSchemaName = schema.Name;
        m.DestSchemaPath = schema.Path;
        m.DestSchemaType = schema.SchemaType;
      }
      else
      {
        m.DestSchemaName = null;
        m.DestSchemaPath = null;
        m.DestSchemaType = SchemaType.None;
      }
    }

    /// <summary>
    /// Writes back in the same order as Load: elements, then functoids, then connections.
    /// </summary>
    protected override void SaveChildren()
    {
      SaveElements();
      SaveFunctoids();
      SaveConnections();
    }

    /// <summary>
    /// Fills the given map with edit copies produced by the child view models, in the same order
    /// SaveChildren uses.
    /// </summary>
    protected override void CreateEditItems(Map m)
    {
      CreateEditElements(m);
      CreateEditFunctoids(m);
      CreateEditConnections(m);
    }

    /// <summary>
    /// Passing null clears the schema, and the macros become null as well.
    /// </summary>
    public void LoadInputSchema(UISchema schema)
    {
      InputSchema = schema;
      InputMacros = schema?.GetInputMacros();
    }

    /// <summary>
    /// The path and type are stored even if Config cannot resolve them. In that case InputSchema
    /// reads null and InputMacros is set to null, but the path is kept.
    /// </summary>
    public void LoadInputSchema(string path, SchemaType type)
    {
      SetInputSchema(path, type);
      UISchema schema = Config.ResolveUISchema(path, type);
      InputMacros = schema?.GetInputMacros();
    }

    public void ClearInputSchema()
    {
      InputSchema = null;
      InputMacros = null;
    }

    public void LoadOutputSchema(UISchema schema)
    {
      OutputSchema = schema;
      OutputMacros = schema?.GetOutputMacros();
    }

    /// <summary>
    /// Same as the input overload. When the path does not resolve, the output path is kept while
    /// OutputMacros becomes null.
    /// </summary>
    public void LoadOutputSchema(string path, SchemaType type)
    {
      SetOutputSchema(path, type);
      UISchema schema = Config.ResolveUISchema(path, type);
      OutputMacros = schema?.GetOutputMacros();
    }

    public void ClearOutputSchema()
    {
      OutputSchema = null;
      OutputMacros = null;
    }

    /// <summary>
    /// Re-resolves both schemas and rebuilds their macros. The schema notifications are raised
    /// every time because the getters resolve again and may now return a different object for the
    /// same path.
    /// </summary>
    protected override void OnInvalidateSchemas()
    {
      InputMacros = InputSchema?.GetInputMacros();
      OnPropertyChanged("InputSchema");

      OutputMacros = OutputSchema?.GetOutputMacros();
      OnPropertyChanged("OutputSchema");
    }
    #endregion

    #region Schemas
    /// <summary>
    /// Change detection uses the path alone. A call with the same path but a different type keeps
    /// the old type and raises no notification.
    /// </summary>
    private void SetInputSchema(string path, SchemaType type)
    {
      if (m_inputSchemaPath != path)
      {
        m_inputSchemaPath = path;
        m_inputSchemaType = type;
        OnPropertyChanged("InputSchema");
      }
    }

    /// <summary> The input schema for the map. </summary>
    public UISchema InputSchema
    {
      // Resolved again on each read and not cached. The result follows whatever Config currently
      // holds for the stored path and type.
      get { return Config.ResolveUISchema(m_inputSchemaPath, m_inputSchemaType); }
      // Null resets the type to None and raises a notification only if a path was set. A non-null
      // schema is stored only when its Path differs from the current one.
      private set
      {
        if (value == null)
        {
          bool changed = m_inputSchemaPath != null;
          m_inputSchemaPath = null;
          m_inputSchemaType = SchemaType.None;
          if (changed)
            OnPropertyChanged("InputSchema");
        }
        else if (m_inputSchemaPath != value.Path)
        {
          m_inputSchemaPath = value.Path;
          m_inputSchemaType = value.SchemaType;
          OnPropertyChanged("InputSchema");
        }
      }
    }

    /// <summary> The input macros for the map. </summary>
    public ObsConfigObjCollection<MacroEntry> InputMacros
    {
      get
      {
        return m_inputMacros;
      }
      // The comparison is by reference. Assigning a newly built collection always notifies, even
      // if its contents are the same.
      private set
      {
        if (m_inputMacros != value)
        {
          m_inputMacros = value;
          OnPropertyChanged("InputMacros");
        }
      }
    }

    private void SetOutputSchema(string path, SchemaType type)
    {
      if (m_outputSchemaPath != path)
      {
        m_outputSchemaPath = path;
        m_outputSchemaType = type;
        OnPropertyChanged("OutputSchema");
      }
    }

    /// <summary> The output schema for the map. </summary>
    public UISchema OutputSchema
    {
      // Resolved on every read, like InputSchema.
      get { return Config.ResolveUISchema(m_outputSchemaPath, m_outputSchemaType); }
      private set
      {
        if (value == null)
        {
          bool changed = m_outputSchemaPath != null;
          m_outputSchemaPath = null;
          m_outputSchemaType = SchemaType.None;
          if (changed)
            OnPropertyChanged("OutputSchema");
        }
        else if (m_outputSchemaPath != value.Path)
        {
          m_outputSchemaPath = value.Path;
          m_outputSchemaType = value.SchemaType;
          OnPropertyChanged("OutputSchema");
        }
      }
    }

    /// <summary> The output macros for the map. </summary>
    public ObsConfigObjCollection<MacroEntry> OutputMacros
    {
      get
      {
        return m_outputMacros;
      }
      private set
      {
        if (m_outputMacros != value)
        {
          m_outputMacros = value;
          OnPropertyChanged("OutputMacros");
        }
      }
    }

    #endregion

    #region Elements
    /// <summary>
    /// The same collection instance lives for the whole view model. LoadElements clears and refills
    /// it instead of replacing it, so bindings to it stay valid.
    /// </summary>
    public ObservableCollection<MapElementViewModel> InputElements
    {
      get
      {
        return m_inputs;
      }
    }

    public ObservableCollection<MapElementViewModel> OutputElements
    {
      get
      {
        return m_outputs;
      }
    }

    /// <summary>
    /// Connections and ObsConnections return the same collection. One is typed for the base-class
    /// contract and the other for callers that need to observe or edit it.
    /// </summary>
    public override IEnumerable<MapEntryViewModel> Connections
    {
      get
      {
        return m_connections;
      }
    }

    public ObservableCollection<MapEntryViewModel> ObsConnections
    {
      get
      {
        return m_connections;
      }
    }

    public override IEnumerable<FunctoidViewModel> Functoids
    {
      get
      {
        return m_functoids;
      }
    }

    public ObservableCollection<FunctoidViewModel> ObsFunctoids
    {
      get
      {
        return m_functoids;
      }
    }

    private void AddItem(IList<MapElementViewModel> items, MapElementViewModel item)
    {
      items.Add(item);
    }

    /// <summary>
    /// The column argument is not passed on; validation goes through the base overload that takes
    /// only the element.
    /// </summary>
    public DataType ValidateElement(MapColumn column, MapElementViewModel elem, bool checkDuplicate)
    {
      return base.ValidateElement(elem, checkDuplicate);
    }

    public DataType ValidateSchemaValue(MapColumn column, UISchema schema, MapElementViewModel elem)
    {
      return base.ValidateSchemaValue(schema, elem);
    }

    /// <summary>
    /// Builds a new list on each read, so callers get a snapshot in the order input elements,
    /// connections, functoids, output elements.
    /// </summary>
    public override IEnumerable<MapItemViewModel> Children
    {
      get
      {
        List<MapItemViewModel> items = new List<MapItemViewModel>();
        foreach (MapItemViewModel item in InputElements)
          items.Add(item);
        foreach (MapItemViewModel item in Connections)
          items.Add(item);
        foreach (MapItemViewModel item in Functoids)
          items.Add(item);
        foreach (MapItemViewModel item in OutputElements)
          items.Add(item);
        return items;
      }
    }

    /// <summary>
    /// Concatenated lazily, so enumeration sees the two collections as they are at that moment.
    /// </summary>
    public override IEnumerable<MapElementViewModel> Elements
    {
      get
      {
        return InputElements.Concat(OutputElements);
      }
    }

    public override IEnumerable<MapColumn> GetElementColumns()
    {
      return new MapColumn[] { InputItemsCol, OutputItemsCol };
    }
    public override IEnumerable<MapColumn> GetConnectionColumns()
    {
      return Enumerable.Repeat(ConnectionsCol, 1);
    }
    public override IEnumerable<MapColumn> GetFunctoidColumns()
    {
      return Enumerable.Repeat(FunctoidsCol, 1);
    }

    /// <summary>
    /// Expects "TYPE:ITEMCOLUMN", for example "ITEM:INPUT" gives InputItemsCol and "FUNCTOID:OTHER"
    /// gives FunctoidsCol. The second part must parse even when the type ignores it, so
    /// "CONNECTION:INPUT" still returns ConnectionsCol. A null name, a name with no colon, or a
    /// part that is not an enum member falls into the catches and returns null. So does
    /// "ITEM:OTHER".
    /// </summary>
    public override MapColumn GetColumn(string name)
    {
      try
      {
        string[] parts = name.Split(new char[] { ':' }, 2);
        MapColumn.ColumnType type = (MapColumn.ColumnType)Enum.Parse(typeof(MapColumn.ColumnType), parts[0]);
        var col = (UniDirMapColumn.ItemColumn)Enum.Parse(typeof(UniDirMapColumn.ItemColumn), parts[1]);
        switch (type)
        {
          case MapColumn.ColumnType.CONNECTION:
            return ConnectionsCol;

          case MapColumn.ColumnType.FUNCTOID:
            return FunctoidsCol;

          case MapColumn.ColumnType.ITEM:
            switch (col)
            {
              case UniDirMapColumn.ItemColumn.INPUT: return InputItemsCol;
              case UniDirMapColumn.ItemColumn.OUTPUT: return OutputItemsCol;
            }
            break;
        }
      }
      catch (NullReferenceException) { }
      catch (IndexOutOfRangeException) { }
      catch (ArgumentException) { }
      return null;
    }

    public override MapColumn GetInputColumn()
    {
      return InputItemsCol;
    }

    public override MapColumn GetOutputColumn()
    {
      return OutputItemsCol;
    }

    /// <summary>
    /// Only item columns have schemas. Connection and functoid columns return null, while a column
    /// of another class throws.
    /// </summary>
    public override UISchema GetSchema(MapColumn col)
    {
      UniDirMapColumn c = col as UniDirMapColumn;
      if (c == null)
        throw new ArgumentException("column parameter must be of type UniDirMapColumn.");
      if (c.Type == MapColumn.ColumnType.ITEM)
      {
        switch (c.Column)
        {
          case UniDirMapColumn.ItemColumn.INPUT: return InputSchema;
          case UniDirMapColumn.ItemColumn.OUTPUT: return OutputSchema;
        }
      }
      return null;
    }

    /// <summary>
    /// A null schema clears that side. Non-item columns are ignored without error, unlike
    /// ClearSchema.
    /// </summary>
    public override void SetSchema(MapColumn col, UISchema schema)
    {
      UniDirMapColumn c = col as UniDirMapColumn;
      if (c == null)
        throw new ArgumentException("column parameter must be of type UniDirMapColumn.");
      if (c.Type == MapColumn.ColumnType.ITEM)
      {
        switch (c.Column)
        {
          case UniDirMapColumn.ItemColumn.INPUT:
            LoadInputSchema(schema);
            break;

          case UniDirMapColumn.ItemColumn.OUTPUT:
            LoadOutputSchema(schema);
            break;
        }
      }
    }

    /// <summary>
    /// Unlike SetSchema, this throws for any column that is not the input or output item column.
    /// </summary>
    public override void ClearSchema(MapColumn col)
    {
      UniDirMapColumn c = col as UniDirMapColumn;
      if (c == null)
        throw new ArgumentException("column parameter must be of type UniDirMapColumn.");
      if (c.Type == MapColumn.ColumnType.ITEM)
      {
        switch (c.Column)
        {
          case UniDirMapColumn.ItemColumn.INPUT:
            ClearInputSchema();
            return;

          case UniDirMapColumn.ItemColumn.OUTPUT:
            ClearOutputSchema();
            return;
        }
      }
      throw new ArgumentException("ClearSchema(UnidirectionalMapColumn): Specified column does not exist.");
    }

    /// <summary>
    /// Returns the live collection for the column, so adding to the result changes the map's view
    /// model directly. An item column marked OTHER yields null.
    /// </summary>
    public override IList GetCollection(MapColumn col)
    {
      UniDirMapColumn c = col as UniDirMapColumn;
      if (c == null)
        throw new ArgumentException("column parameter must be of type UniDirMapColumn.");
      switch(c.Type)
      {
        case MapColumn.ColumnType.CONNECTION:
          return ObsConnections;

        case MapColumn.ColumnType.ITEM:
          switch(c.Column)
          {
            case UniDirMapColumn.ItemColumn.INPUT:
              return InputElements;
            case UniDirMapColumn.ItemColumn.OUTPUT:
              return OutputElements;
          }
          break;

        case MapColumn.ColumnType.FUNCTOID:
          return ObsFunctoids;
      }
      return null;
    }

    public override IList<MapElementViewModel> GetElementCollection(MapColumn col)
    {
      UniDirMapColumn c = col as UniDirMapColumn;
      if (c == null)
        throw new ArgumentException("column parameter must be of type UniDirMapColumn.");
      if (c.Type == MapColumn.ColumnType.ITEM)
      {
        switch (c.Column)
        {
          case UniDirMapColumn.ItemColumn.INPUT:
            return InputElements;

          case UniDirMapColumn.ItemColumn.OUTPUT:
            return OutputElements;
        }
      }
      return null;
    }

    /// <summary>
    /// Unlike the item lookups, this accepts any MapColumn class and checks only its Type.
    /// </summary>
    public override IList<MapEntryViewModel> GetEntryCollection(MapColumn col)
    {
      if (col == null)
        throw new ArgumentNullException("col");
      if (col.Type == MapColumn.ColumnType.CONNECTION)
      {
        return ObsConnections;
      }
      return null;
    }

    public override IList<FunctoidViewModel> GetFunctoidCollection(MapColumn col)
    {
      if (col == null)
        throw new ArgumentNullException("col");
      if (col.Type == MapColumn.ColumnType.FUNCTOID)
        return ObsFunctoids;
      return null;
    }
    #endregion

    #region Children
    /// <summary>
    /// Returns a new, empty Map for the same project as the current one.
    /// </summary>
    protected override Map GetMap()
    {
      return new Map(Map.Project);
    }

    /// <summary>
    /// The first MapElement argument is true for the input column. The second is true only on a
    /// bidirectional column and when the entry's Direction has both Input and Output bits.
    /// ParameterDirection.InputOutput is 3, so InputOutput (3 &amp; 3 = 3) gives true, Input (1
    /// &amp; 3 = 1) gives false, and ReturnValue (6 &amp; 3 = 2) gives false. Non-item columns
    /// return null.
    /// </summary>
    public override MapElement CreateElement(MapColumn col, SchemaEntry entry, ItemValueType type)
    {
      UniDirMapColumn c = col as UniDirMapColumn;
      if (c == null)
        throw new ArgumentException("column parameter must be of type UniDirMapColumn.");
      if (c.Type == MapColumn.ColumnType.ITEM)
      {
        switch (c.Column)
        {
          case UniDirMapColumn.ItemColumn.INPUT:
            if (col.BiDirectional)
              return new MapElement(true, (entry.Direction & ParameterDirection.InputOutput) == ParameterDirection.InputOutput,
                                    entry.Name, entry.Type, type);
            else
              return new MapElement(true, false, entry.Name, entry.Type, type);

          case UniDirMapColumn.ItemColumn.OUTPUT:
            if (col.BiDirectional)
              return new MapElement(false, (entry.Direction & ParameterDirection.InputOutput) == ParameterDirection.InputOutput,
                                    entry.Name, entry.Type, type);
            else
              return new MapElement(false, false, entry.Name, entry.Type, type);
        }
      }
      return null;
    }

    #region Elements
    /// <summary>
    /// Splits the map's elements by their Input flag, so each element lands in exactly one of the
    /// two collections.
    /// </summary>
    private void LoadElements()
    {
      var inputs = Map.MapElements.Where(e => e.Input);
      var outputs = Map.MapElements.Where(e => !e.Input);
      LoadElements(inputs, InputElements, InputItemsCol);
      LoadElements(outputs, OutputElements, OutputItemsCol);
    }

    /// <summary>
    /// The old view models are disposed before the collection is cleared. Each new one is given its
    /// column and the map's layout flags.
    /// </summary>
    private void LoadElements(IEnumerable<MapElement> elements, IList<MapElementViewModel> containers, MapColumn col)
    {
      foreach (var e in containers)
        e.Dispose();
      containers.Clear();
      foreach (MapElement element in elements)
      {
        containers.Add(new MapElementViewModel(element) { Column = col, RightToLeftMap = RightToLeftMap, Gen2UI = Gen2UI });
      }
    }

    /// <summary>
    /// Stores the view models' own MapElement objects. OrderByDescending on a bool puts inputs
    /// (true) first, and each side is then sorted by Index, so two inputs with indexes 2 and 0 and
    /// one output with index 1 save as input 0, input 2, output 1.
    /// </summary>
    private void SaveElements()
    {
      Map.MapElements.Clear();
      foreach (MapElementViewModel element in
         Elements
          .OrderByDescending(e => e.Input)
          .ThenBy(e => e.Index))
      {
        Map.MapElements.Add(element.Element);
      }
    }

    /// <summary>
    /// Same ordering as SaveElements, but adds each view model's CreateEditElement result to the
    /// given map.
    /// </summary>
    private void CreateEditElements(Map m)
    {
      m.MapElements.Clear();
      foreach (MapElementViewModel element in
         Elements
          .OrderByDescending(e => e.Input)
          .ThenBy(e => e.Index))
      {
        m.MapElements.Add(element.CreateEditElement());
      }
    }
    #endregion

    #region Connections
    /// <summary>
    /// Only entries whose view model resolves both an Input and an Output end are kept. The others
    /// are detached and never shown.
    /// </summary>
    private void LoadConnections()
    {
      foreach (var c in m_connections)
        c.Dispose();
      m_connections.Clear();
      foreach (var entry in Map.Entries)
      {
        MapEntryViewModel vm = new MapEntryViewModel(entry, InputElements, OutputElements, Functoids) { Column = ConnectionsCol, RightToLeftMap = RightToLeftMap };
        if (vm.Input != null && vm.Output != null)
          m_connections.Add(vm);
        else
          vm.Detach();
      }
    }

    /// <summary>
    /// Connections missing either end are not saved. Those ending in an output column are written
    /// first, sorted by their output's Index. The rest, such as links into functoids, follow sorted
    /// by their input's Index.
    /// </summary>
    private void SaveConnections()
    {
      Map.Entries.Clear();
      var inputs = Connections.Where(c => c.Input != null && c.Output != null && IsOutputColumn(c.Output.MapItem.Column)).OrderBy(c => c.Output.Index);
      var conns = Connections.Where(c => c.Input != null && c.Output != null && !IsOutputColumn(c.Output.MapItem.Column)).OrderBy(c => c.Input.Index);
      Map.Entries.AddAll(inputs.Concat(conns), entry => entry.Entry);
    }

    /// <summary>
    /// Same filtering and ordering as SaveConnections, but writes each view model's CreateEditEntry
    /// result into the given map.
    /// </summary>
    private void CreateEditConnections(Map m)
    {
      m.Entries.Clear();
      var inputs = Connections.Where(c => c.Input != null && c.Output != null && IsOutputColumn(c.Output.MapItem.Column)).OrderBy(c => c.Output.Index);
      var conns = Connections.Where(c => c.Input != null && c.Output != null && !IsOutputColumn(c.Output.MapItem.Column)).OrderBy(c => c.Input.Index);
      m.Entries.AddAll(inputs.Concat(conns), entry => entry.CreateEditEntry());
    }
    #endregion

    #region Functoids
    /// <summary>
    /// Functoid entries whose IsValid is false are dropped on load and are therefore missing from
    /// the next save.
    /// </summary>
    private void LoadFunctoids()
    {
      foreach (var f in m_functoids)
        f.Dispose();
      m_functoids.Clear();
      foreach (var fun in Map.FunctoidEntries.Where(f => f.IsValid))
      {
        m_functoids.Add(new FunctoidViewModel(this, fun) { Column = FunctoidsCol, RightToLeftMap = RightToLeftMap });
      }
    }

    /// <summary>
    /// Functoids are written in Name order, not in the order of the collection.
    /// </summary>
    private void SaveFunctoids()
    {
      Map.FunctoidEntries.Clear();
      foreach (var functoid in Functoids.OrderBy(f => f.Name))
      {
        Map.FunctoidEntries.Add(functoid.Functoid);
      }
    }

    private void CreateEditFunctoids(Map m)
    {
      m.FunctoidEntries.Clear();
      foreach (var functoid in Functoids.OrderBy(f => f.Name))
      {
        m.FunctoidEntries.Add(functoid.CreateEditEntry());
      }
    }
    #endregion
    #endregion

    #region Validation
    /// <summary>
    /// Checks only that Type and Column are consistent: item columns must be INPUT or OUTPUT, while
    /// connection and functoid columns must be OTHER. Whether the column is one of this map's
    /// instances is not checked, and columns of another class return false.
    /// </summary>
    public override bool ColumnExists(MapColumn col)
    {
      UniDirMapColumn c = col as UniDirMapColumn;
      if (c != null)
      {
        switch (c.Type)
        {
          case MapColumn.ColumnType.ITEM:
            return c.Column == UniDirMapColumn.ItemColumn.INPUT || c.Column == UniDirMapColumn.ItemColumn.OUTPUT;

          case MapColumn.ColumnType.CONNECTION:
          case MapColumn.ColumnType.FUNCTOID:
            return c.Column == UniDirMapColumn.ItemColumn.OTHER;
        }
      }
      return false;
    }
    #endregion

    #region Debug
    /// <summary>
    /// Sends the debug request asynchronously and routes the callback through Dispatcher. The
    /// values themselves arrive later through OnDebug.
    /// </summary>
    protected override void OnRequestDebug()
    {
      DebugMapCommand cmd = new DebugMapCommand(Scope);
      Appliance.Comm.SendCommandAsync(cmd, null, DebugInitCallback, Dispatcher);
    }

    /// <summary>
    /// Handles only failure: it notifies the user and unloads debug state with false. A successful
    /// response does nothing here and waits for OnDebug.
    /// </summary>
    private void DebugInitCallback(CommandResponse resp, object contextObj)
    {
      if (!resp.WasSuccessful())
      {
        NotifyBehavior.OnNotify(false, "Failed to Debug", String.Format("Failed to retrive debug information. {0}", resp.FailureReason));
        UnloadDebug(false);
      }
    }

    /// <summary>
    /// Debug events for other map paths are ignored. Matching results are applied before debug
    /// state is unloaded with true.
    /// </summary>
    protected override void OnDebug(object sender, DebugMapEventArgs args)
    {
      if (args.Path == Scope)
      {
        HandleMapResults(args.Values);
        UnloadDebug(true);
      }
    }
    #endregion
  }
}
