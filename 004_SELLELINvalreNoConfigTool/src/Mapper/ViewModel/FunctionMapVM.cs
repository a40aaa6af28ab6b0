/*
 * Edits a function map held as a compound map with two halves: an outgoing map that links input
 * elements to function parameters, and a return map that links function parameters to outputs.
 * Seven columns are wired together once in the constructor: input items, first connections and
 * functoids, function items, second connections and functoids, and output items. Load reads the
 * three schema paths from the two halves, then rebuilds element, functoid and connection view
 * models in that order, because connections are resolved against the element and functoid
 * collections. Saving and edit-copy creation reverse this by splitting the view models back into
 * the two halves. Schemas are kept as path and type and resolved through Config on every read, and
 * debug results for both halves are gathered before debug mode is left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Schemas;
using SELLELIN.Tools;
using SELLELIN.Tools.Comparers;
using System.IO;
using System.Collections.ObjectModel;
using SELLELIN.valreNo.EditModel.Services;
using Comm = SELLELIN.valreNo.EditModel.Comm;
using UISchemas = SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
    /// <summary>
    /// View model over a CompoundMap; Load and every CreateEdit method throw ArgumentException when
    /// handed any other map type.
    /// </summary>
    public class FunctionMapVM : MapViewModel
    {
        #region Constructors

        /// <summary>
        /// The column graph is built once here, so the column objects stay the same across later
        /// reloads of the map.
        /// </summary>
        public FunctionMapVM(UIConfig config) : base(config)
        {
            InitCols();
        }

        /// <summary>
        /// Connection and functoid columns of the same half share the third constructor value (2
        /// for the first half, 4 for the second), while item columns get 1, 3 and 5. HasMetrics is
        /// set on item and functoid columns only, never on the two connection columns.
        /// </summary>
        private void InitCols()
        {
            InputItemsCol = new FunctionMapColumn(MapColumn.ColumnType.ITEM, FunctionMapColumn.ColumnDetail.INPUT, 1){HasMetrics = true};
            Connections1Col = new FunctionMapColumn(MapColumn.ColumnType.CONNECTION, FunctionMapColumn.ColumnDetail.CONNECTIONS_1, 2);
            Functoids1Col = new FunctionMapColumn(MapColumn.ColumnType.FUNCTOID, FunctionMapColumn.ColumnDetail.FUNCTOIDS_1, 2){HasMetrics = true};
            FunctionItemsCol = new FunctionMapColumn(MapColumn.ColumnType.ITEM, FunctionMapColumn.ColumnDetail.FUNCTION, 3){HasMetrics = true};
            Connections2Col = new FunctionMapColumn(MapColumn.ColumnType.CONNECTION, FunctionMapColumn.ColumnDetail.CONNECTIONS_2, 4);
            Functoids2Col = new FunctionMapColumn(MapColumn.ColumnType.FUNCTOID, FunctionMapColumn.ColumnDetail.FUNCTOIDS_2, 4){HasMetrics = true};
            OutputItemsCol = new FunctionMapColumn(MapColumn.ColumnType.ITEM, FunctionMapColumn.ColumnDetail.OUTPUT, 5){HasMetrics = true};


            // The input column is the left edge: it gets Next and output links only, and no
            // Previous or input links.
            InputItemsCol.Next = Functoids1Col;
            InputItemsCol.OutputConnectionColumn = Connections1Col;
            InputItemsCol.OutputFunctoidColumn = Functoids1Col;
            InputItemsCol.OutputItemColumn = FunctionItemsCol;

            Connections1Col.InputItemColumn = InputItemsCol;
            Connections1Col.InputFunctoidColumn = Functoids1Col;
            Connections1Col.OutputItemColumn = FunctionItemsCol;
            Connections1Col.OutputFunctoidColumn = Functoids1Col;

            Functoids1Col.Previous = InputItemsCol;
            Functoids1Col.Next = FunctionItemsCol;
            Functoids1Col.InputConnectionColumn = Connections1Col;
            // A functoid column names itself as both its input and output functoid column, so
            // functoids can feed other functoids inside the same half.
            Functoids1Col.InputFunctoidColumn = Functoids1Col;
            Functoids1Col.InputItemColumn = InputItemsCol;
            Functoids1Col.OutputConnectionColumn = Connections1Col;
            Functoids1Col.OutputFunctoidColumn = Functoids1Col;
            Functoids1Col.OutputItemColumn = FunctionItemsCol;

            // The function column sits in the middle and is the only item column linked on both
            // sides, to the first half as its input and to the second half as its output.
            FunctionItemsCol.Previous = Functoids1Col;
            FunctionItemsCol.Next = Functoids2Col;
            FunctionItemsCol.InputConnectionColumn = Connections1Col;
            FunctionItemsCol.InputFunctoidColumn = Functoids1Col;
            FunctionItemsCol.InputItemColumn = InputItemsCol;
            FunctionItemsCol.OutputConnectionColumn = Connections2Col;
            FunctionItemsCol.OutputFunctoidColumn = Functoids2Col;
            FunctionItemsCol.OutputItemColumn = OutputItemsCol;


            // The second connection column mirrors the first one, shifted one item column to the
            // right.
            Connections2Col.InputItemColumn = FunctionItemsCol;
            Connections2Col.InputFunctoidColumn = Functoids2Col;
            Connections2Col.OutputItemColumn = OutputItemsCol;
            Connections2Col.OutputFunctoidColumn = Functoids2Col;

            Functoids2Col.Previous = FunctionItemsCol;
            Functoids2Col.Next = OutputItemsCol;
            Functoids2Col.InputConnectionColumn = Connections2Col;
            Functoids2Col.InputFunctoidColumn = Functoids2Col;
            Functoids2Col.InputItemColumn = FunctionItemsCol;
            Functoids2Col.OutputConnectionColumn = Connections2Col;
            Functoids2Col.OutputFunctoidColumn = Functoids2Col;
            Functoids2Col.OutputItemColumn = OutputItemsCol;

            // The output column is the right edge: it has no Next and no output links.
            OutputItemsCol.Previous = Functoids2Col;
            OutputItemsCol.InputConnectionColumn = Connections2Col;
            OutputItemsCol.InputFunctoidColumn = Functoids2Col;
            OutputItemsCol.InputItemColumn = FunctionItemsCol;
        }
        #endregion

        #region Properties

        public MapColumn InputItemsCol { get; private set; }
        public MapColumn Connections1Col { get; private set; }
        public MapColumn Functoids1Col { get; private set; }
        public MapColumn FunctionItemsCol { get; private set; }
        public MapColumn Connections2Col { get; private set; }
        public MapColumn Functoids2Col { get; private set; }
        public MapColumn OutputItemsCol { get; private set; }

        #endregion

        #region MapViewModel Methods

        /// <summary>
        /// Rebuilds all state from Map, so it has to run again whenever Map is replaced; a map that
        /// is not compound is rejected before any field is touched.
        /// </summary>
        protected override void Load()
        {
            if (Map is CompoundMap == false)
            {
                throw new ArgumentException("Map is not of type CompoundMap");
            }

            // The paths are nulled directly, without change notification, so that the Set*Schema
            // calls below see a different path and raise PropertyChanged even when the reloaded
            // path equals the old one. An empty path leaves that schema null.
            m_inputSchemaPath = null;
            m_inputMacros = null;

            m_prototypeSchemaPath = null;
            m_prototypeMacros = null;

            m_outputSchemaPath = null;
            m_outputMacros = null;

            if (OutgoingMap.SrcSchemaPath.IsEmpty() == false)
            {
                LoadInputSchema(OutgoingMap.SrcSchemaPath, OutgoingMap.SrcSchemaType);
            }
            if (OutgoingMap.DestSchemaPath.IsEmpty() == false)
            {
                // The prototype schema is read from the outgoing map's destination only; the
                // return map's source, which SaveSettingsOverride fills with the same schema, is
                // not read back here.
                LoadPrototypeSchema(OutgoingMap.DestSchemaPath, OutgoingMap.DestSchemaType);
            }
            if (ReturnMap.DestSchemaPath.IsEmpty() == false)
            {
                LoadOutputSchema(ReturnMap.DestSchemaPath, ReturnMap.DestSchemaType);
            }

            // Connections must come last because each MapEntryViewModel looks up its ends in the
            // element and functoid collections filled by the two calls before it.
            LoadElements();
            LoadFunctoids();
            LoadConnections();
        }

        /// <summary>
        /// Writes the three schemas into the halves of the given map; a map that is not compound is
        /// left untouched. Each schema property is resolved through Config here, so a stored path
        /// that resolves to null clears that schema's name, path and type in the saved map.
        /// </summary>
        protected override void SaveSettingsOverride(Map m)
        {
            if (m is CompoundMap cm)
            {
                var inputSchema = InputSchema;
                if (inputSchema != null)
                {
                    cm.OutgoingMap.SrcSchemaName = inputSchema.Name;
                    cm.OutgoingMap.SrcSchemaPath = inputSchema.Path;
                    cm.OutgoingMap.SrcSchemaType = inputSchema.SchemaType;
                }
                else
                {
                    cm.OutgoingMap.SrcSchemaName = null;
                    cm.OutgoingMap.SrcSchemaPath = null;
                    cm.OutgoingMap.SrcSchemaType = UISchemas.SchemaType.None;
                }

                // The prototype describes the function, so it is written both as the outgoing
                // map's destination and as the return map's source, which keeps the two halves
                // joined at the function column.
                var prototypeSchema = PrototypeSchema;
                if (prototypeSchema != null)
                {
                    cm.OutgoingMap.DestSchemaName = prototypeSchema.Name;
                    cm.OutgoingMap.DestSchemaPath = prototypeSchema.Path;
                    cm.OutgoingMap.DestSchemaType = prototypeSchema.SchemaType;

                    cm.ReturnMap.SrcSchemaName = prototypeSchema.Name;
                    cm.ReturnMap.SrcSchemaPath = prototypeSchema.Path;
                    cm.ReturnMap.SrcSchemaType = prototypeSchema.SchemaType;
                }
                else
                {
                    cm.OutgoingMap.DestSchemaName = null;
                    cm.OutgoingMap.DestSchemaPath = null;
                    cm.OutgoingMap.DestSchemaType = UISchemas.SchemaType.None;

                    cm.ReturnMap.SrcSchemaName = null;
                    cm.ReturnMap.SrcSchemaPath = null;
                    cm.ReturnMap.SrcSchemaType = UISchemas.SchemaType.None;
                }

                var outputSchema = OutputSchema;
                if (outputSchema != null)
                {
                    cm.ReturnMap.DestSchemaName = outputSchema.Name;
                    cm.ReturnMap.DestSchemaPath = outputSchema.Path;
                    cm.ReturnMap.DestSchemaType = outputSchema.SchemaType;
                }
                else
                {
                    cm.ReturnMap.DestSchemaName = null;
                    cm.ReturnMap.DestSchemaPath = null;
                    cm.ReturnMap.DestSchemaType = UISchemas.SchemaType.None;
                }
            }
        }

        /// <summary>
        /// Elements, functoids and connections are written back into the currently loaded halves in
        /// this order; each step clears its target list before refilling it.
        /// </summary>
        protected override void SaveChildren()
        {
            SaveElements();
            SaveFunctoids();
            SaveConnections();
        }

        /// <summary>
        /// Builds an empty compound map in the same project with two fresh halves; the names
        /// OutgoingMap and ReturnMap match the suffixes used to build debug scope paths further
        /// down.
        /// </summary>
        protected override Map GetMap()
        {
            return new CompoundMap(Map.Project)
            {
                OutgoingMap = new Map(Map.Project, "OutgoingMap"),
                ReturnMap = new Map(Map.Project, "ReturnMap"),
            };
        }

        /// <summary>
        /// Same steps as SaveChildren, but each one writes edit copies into the given map rather
        /// than the loaded one.
        /// </summary>
        protected override void CreateEditItems(Map m)
        {
            CreateEditElements(m);
            CreateEditFunctoids(m);
            CreateEditConnections(m);
        }

        #endregion

        #region Schemas

        #region InputSchema
        /// <summary>
        /// Passing null clears both the schema and its macros. The setter compares paths only, so
        /// loading a different schema object with the same path raises no schema change, although
        /// the macros are still recomputed.
        /// </summary>
        public void LoadInputSchema(UISchemas.UISchema schema)
        {
            InputSchema = schema;
            InputMacros = schema?.GetInputMacros();
        }

        /// <summary>
        /// Stores the path and type without checking that they resolve; when resolution fails the
        /// path stays stored, InputSchema reads as null and the macros become null.
        /// </summary>
        public void LoadInputSchema(string path, UISchemas.SchemaType type)
        {
            SetInputSchema(path, type);
            var schema = Config.ResolveUISchema(path, type);
            InputMacros = schema?.GetInputMacros();
        }

        public void ClearInputSchema()
        {
            InputSchema = null;
            InputMacros = null;
        }
        #endregion

        #region Prototype Schema
        /// <summary>
        /// The function column uses the macros for both directions, because its parameters are fed
        /// by the first half and read by the second.
        /// </summary>
        public void LoadPrototypeSchema(UISchemas.UISchema schema)
        {
            PrototypeSchema = schema;
            PrototypeMacros = schema?.GetInputOutputMacros();
        }

        /// <summary>
        /// Same order as the input overload: store the path first, then resolve it once for the
        /// macros.
        /// </summary>
        public void LoadPrototypeSchema(string path, UISchemas.SchemaType type)
        {
            SetPrototypeSchema(path, type);
            var schema = Config.ResolveUISchema(path, type);
            PrototypeMacros = schema?.GetInputOutputMacros();
        }

        public void ClearPrototypeSchema()
        {
            PrototypeSchema = null;
            PrototypeMacros = null;
        }
        #endregion

        #region Output Schema
        /// <summary>
        /// The output column takes only output macros, matching the values the return map writes.
        /// </summary>
        public void LoadOutputSchema(UISchemas.UISchema schema)
        {
            OutputSchema = schema;
            OutputMacros = schema?.GetOutputMacros();
        }

        public void LoadOutputSchema(string path, UISchemas.SchemaType type)
        {
            SetOutputSchema(path, type);
            var schema = Config.ResolveUISchema(path, type);
            OutputMacros = schema?.GetOutputMacros();
        }

        public void ClearOutputSchema()
        {
            OutputSchema = null;
            OutputMacros = null;
        }
        #endregion

        #region Schema Properties
        /// <summary>
        /// Each schema is kept as a path and type, not as an object; the public schema properties
        /// resolve them through Config on every read, so a schema reloaded in Config is picked up
        /// without touching these fields.
        /// </summary>
        private string m_inputSchemaPath;
        private UISchemas.SchemaType m_inputSchemaType;
        private ObsConfigObjCollection<MacroEntry> m_inputMacros;

        private string m_prototypeSchemaPath;
        private UISchemas.SchemaType m_prototypeSchemaType;
        private ObsConfigObjCollection<MacroEntry> m_prototypeMacros;

        private string m_outputSchemaPath;
        private UISchemas.SchemaType m_outputSchemaType;
        private ObsConfigObjCollection<MacroEntry> m_outputMacros;

        /// <summary>
        /// Raised when the schemas behind the stored paths may have changed: macros are recomputed,
        /// and PropertyChanged fires for every schema even though no path changed, because the
        /// resolved object may differ.
        /// </summary>
        protected override void OnInvalidateSchemas()
        {
            var inputSchema = InputSchema;
            InputMacros = inputSchema?.GetInputMacros();
            OnPropertyChanged(nameof(InputSchema));

            var prototypeSchema = PrototypeSchema;
            PrototypeMacros = prototypeSchema?.GetInputOutputMacros();
            OnPropertyChanged(nameof(PrototypeSchema));

            var outputSchema = OutputSchema;
            OutputMacros = outputSchema?.GetOutputMacros();
            OnPropertyChanged(nameof(OutputSchema));
        }

        /// <summary>
        /// Change is detected by path alone: a call with the stored path leaves the stored type as
        /// it was and raises nothing.
        /// </summary>
        private void SetInputSchema(string path, UISchemas.SchemaType type)
        {
            if (m_inputSchemaPath != path)
            {
                m_inputSchemaPath = path;
                m_inputSchemaType = type;
                OnPropertyChanged(nameof(InputSchema));
            }
        }

        /// <summary>
        /// Reading resolves through Config each time, so two reads can return different objects
        /// after the schemas are invalidated.
        /// </summary>
        public UISchemas.UISchema InputSchema
        {
            get => Config.ResolveUISchema(m_inputSchemaPath, m_inputSchemaType);
            // Setting null notifies only if a path was stored; setting a schema notifies only when
            // its Path differs from the stored one.
            private set
            {
                if (value == null)
                {
                    var changed = m_inputSchemaPath != null;
                    m_inputSchemaPath = null;
                    m_inputSchemaType = UISchemas.SchemaType.None;
                    if (changed)
                    {
                        OnPropertyChanged(nameof(InputSchema));
                    }
                }
                else if (m_inputSchemaPath != value.Path)
                {
                    m_inputSchemaPath = value.Path;
                    m_inputSchemaType = value.SchemaType;
                    OnPropertyChanged(nameof(InputSchema));
                }
            }
        }
        /// <summary>
        /// Macros are compared by reference, so a newly built collection with the same content
        /// still raises PropertyChanged.
        /// </summary>
        public ObsConfigObjCollection<MacroEntry> InputMacros
        {
            get => m_inputMacros;
            private set
            {
                if (m_inputMacros != value)
                {
                    m_inputMacros = value;
                    OnPropertyChanged(nameof(InputMacros));
                }
            }
        }

        /// <summary>
        /// Works like SetInputSchema: only a change of path is stored and announced.
        /// </summary>
        private void SetPrototypeSchema(string path, UISchemas.SchemaType type)
        {
            if (m_prototypeSchemaPath != path)
            {
                m_prototypeSchemaPath = path;
                m_prototypeSchemaType = type;
                OnPropertyChanged(nameof(PrototypeSchema));
            }
        }

        /// <summary>
        /// Same path-keyed caching and notify rules as InputSchema.
        /// </summary>
        public UISchemas.UISchema PrototypeSchema
        {
            get => Config.ResolveUISchema(m_prototypeSchemaPath, m_prototypeSchemaType);
            private set
            {
                if (value == null)
                {
                    var changed = m_prototypeSchemaPath != null;
                    m_prototypeSchemaPath = null;
                    m_prototypeSchemaType = UISchemas.SchemaType.None;
                    if (changed)
                    {
                        OnPropertyChanged(nameof(PrototypeSchema));
                    }
                }
                else if (m_prototypeSchemaPath != value.Path)
                {
                    m_prototypeSchemaPath = value.Path;
                    m_prototypeSchemaType = value.SchemaType;
                    OnPropertyChanged(nameof(PrototypeSchema));
                }
            }
        }
        /// <summary>
        /// Reference comparison, as for InputMacros.
        /// </summary>
        public ObsConfigObjCollection<MacroEntry> PrototypeMacros
        {
            get => m_prototypeMacros;
            private set
            {
                if (m_prototypeMacros != value)
                {
                    m_prototypeMacros = value;
                    OnPropertyChanged(nameof(PrototypeMacros));
                }
            }
        }

        /// <summary>
        /// Works like SetInputSchema: only a change of path is stored and announced.
        /// </summary>
        private void SetOutputSchema(string path, UISchemas.SchemaType type)
        {
            if (m_outputSchemaPath != path)
            {
                m_outputSchemaPath = path;
                m_outputSchemaType = type;
                OnPropertyChanged(nameof(OutputSchema));
            }
        }

        /// <summary>
        /// Same path-keyed caching and notify rules as InputSchema.
        /// </summary>
        public UISchemas.UISchema OutputSchema
        {
            get => Config.ResolveUISchema(m_outputSchemaPath, m_outputSchemaType);
            private set
            {
                if (value == null)
                {
                    var changed = m_outputSchemaPath != null;
                    m_outputSchemaPath = null;
                    m_outputSchemaType = UISchemas.SchemaType.None;
                    if (changed)
                    {
                        OnPropertyChanged(nameof(OutputSchema));
                    }
                }
                else if (m_outputSchemaPath != value.Path)
                {
                    m_outputSchemaPath = value.Path;
                    m_outputSchemaType = value.SchemaType;
                    OnPropertyChanged(nameof(OutputSchema));
                }
            }
        }

        /// <summary>
        /// Reference comparison, as for InputMacros.
        /// </summary>
        public ObsConfigObjCollection<MacroEntry> OutputMacros
        {
            get => m_outputMacros;
            private set
            {
                if (m_outputMacros != value)
                {
                    m_outputMacros = value;
                    OnPropertyChanged(nameof(OutputMacros));
                }
            }
        }

        #endregion
        #endregion

        #region Elements

        /// <summary>
        /// The as cast yields null for a non-compound map, and then OutgoingMap and ReturnMap throw
        /// NullReferenceException; Load checks the map type before it uses them.
        /// </summary>
        public CompoundMap CompoundMap => Map as CompoundMap;

        public Map OutgoingMap => CompoundMap.OutgoingMap;

        public Map ReturnMap => CompoundMap.ReturnMap;

        /// <summary>
        /// Backing lists for the three item columns; they are cleared and refilled in place, so
        /// bound views keep the same collection instances.
        /// </summary>
        private ObservableCollection<MapElementViewModel> inputs = new ObservableCollection<MapElementViewModel>();
        private ObservableCollection<MapElementViewModel> functionParams = new ObservableCollection<MapElementViewModel>();
        private ObservableCollection<MapElementViewModel> outputs = new ObservableCollection<MapElementViewModel>();

        public ObservableCollection<MapElementViewModel> InputElements => inputs;
        public ObservableCollection<MapElementViewModel> FunctionParamElements => functionParams;
        public ObservableCollection<MapElementViewModel> OutputElements => outputs;

        /// <summary>
        /// Splits the elements of both halves into three columns. Inputs are outgoing elements that
        /// are Input and not TwoWay. Function parameters are the outgoing elements that are not
        /// Input or are TwoWay, together with the return elements that are Input or are TwoWay.
        /// Outputs are return elements that are not Input.
        /// </summary>
        private void LoadElements()
        {
            var inputs = OutgoingMap.MapElements.Where(e => e.Input && !e.TwoWay);
            // Union with a comparer on Index removes duplicates and keeps the first one it sees.
            // For example, a TwoWay parameter with Index 3 stored in both halves shows as a single
            // view model that wraps the outgoing map's copy.
            var functParams = OutgoingMap.MapElements.Where(e => !e.Input || e.TwoWay).Union(ReturnMap.MapElements.Where(e => e.Input || e.TwoWay), new ProjectionComparer<MapElement, int>(elem => elem.Index));
            var outputs = ReturnMap.MapElements.Where(e => !e.Input);

            LoadElements(inputs, InputElements, InputItemsCol);
            LoadElements(functParams, FunctionParamElements, FunctionItemsCol);
            LoadElements(outputs, OutputElements, OutputItemsCol);
        }

        /// <summary>
        /// The old view models are disposed before the list is cleared, then one view model is
        /// created per element and tagged with the column it belongs to.
        /// </summary>
        private void LoadElements(IEnumerable<MapElement> elements, IList<MapElementViewModel> containers, MapColumn col)
        {
            containers.ForEach(elem => elem.Dispose());
            containers.Clear();

            foreach (var elem in elements)
            {
                containers.Add(new MapElementViewModel(elem)
                {
                    Column = col,
                });
            }
        }

        /// <summary>
        /// Rebuilds both halves' element lists from the view models, each group sorted by Index.
        /// The outgoing list holds all inputs first and then its parameters.
        /// </summary>
        private void SaveElements()
        {
            var inputs = InputElements.OrderBy(e => e.Index);
            var functParams = FunctionParamElements.OrderBy(e => e.Index);
            var outputs = OutputElements.OrderBy(e => e.Index);

            OutgoingMap.MapElements.Clear();
            ReturnMap.MapElements.Clear();

            foreach (var input in inputs)
            {
                OutgoingMap.MapElements.Add(input.Element);
            }
            // A parameter is routed on its Input flag: true means the return half reads it and it
            // goes to ReturnMap, false means the outgoing half writes it and it goes to
            // OutgoingMap. A TwoWay parameter is therefore stored in one half only, and
            // LoadElements finds it again through the TwoWay test.
            foreach (var funcParam in functParams)
            {
                if (funcParam.Input)
                {
                    ReturnMap.MapElements.Add(funcParam.Element);
                }
                else
                {
                    OutgoingMap.MapElements.Add(funcParam.Element);
                }
            }
            foreach (var output in outputs)
            {
                ReturnMap.MapElements.Add(output.Element);
            }
        }

        /// <summary>
        /// Same split and ordering as SaveElements, but it fills the given map with new edit copies
        /// and leaves the loaded map unchanged.
        /// </summary>
        private void CreateEditElements(Map m)
        {
            if (m is CompoundMap cm == false)
            {
                throw new ArgumentException("Map must be compound for function maps.");
            }

            var inputs = InputElements.OrderBy(e => e.Index);
            var functParams = FunctionParamElements.OrderBy(e => e.Index);
            var outputs = OutputElements.OrderBy(e => e.Index);

            cm.OutgoingMap.MapElements.Clear();
            cm.ReturnMap.MapElements.Clear();

            foreach (var input in inputs)
            {
                cm.OutgoingMap.MapElements.Add(input.CreateEditElement());
            }
            foreach (var funcParam in functParams)
            {
                // Routing uses the Input flag of the copy, not of the view model, so whatever
                // CreateEditElement sets on the copy decides which half the copy lands in.
                var elem = funcParam.CreateEditElement();
                if (elem.Input)
                {
                    cm.ReturnMap.MapElements.Add(elem);
                }
                else
                {
                    cm.OutgoingMap.MapElements.Add(elem);
                }
            }
            foreach (var output in outputs)
            {
                cm.ReturnMap.MapElements.Add(output.CreateEditElement());
            }
        }

        #endregion

        #region Connections

        /// <summary>
        /// Connections of the outgoing half, between input elements or first-half functoids and
        /// function parameters.
        /// </summary>
        private ObservableCollection<MapEntryViewModel> connections1 = new ObservableCollection<MapEntryViewModel>();

        public ObservableCollection<MapEntryViewModel> Connections1 => connections1;

        /// <summary>
        /// Connections of the return half, between function parameters or second-half functoids and
        /// outputs.
        /// </summary>
        private ObservableCollection<MapEntryViewModel> connections2 = new ObservableCollection<MapEntryViewModel>();

        public ObservableCollection<MapEntryViewModel> Connections2 => connections2;

        /// <summary>
        /// Each stored entry is resolved against the element and functoid collections of its own
        /// half. Entries whose input or output does not resolve are detached and dropped, and
        /// because SaveConnections rebuilds Entries from these lists, such entries are lost on the
        /// next save.
        /// </summary>
        private void LoadConnections()
        {
            connections1.ForEach(connect => connect.Dispose());
            connections1.Clear();
            foreach (var entry in OutgoingMap.Entries)
            {
                var connect = new MapEntryViewModel(entry, InputElements, FunctionParamElements, Functoids1)
                {
                    Column = Connections1Col
                };

                if (connect.Input != null && connect.Output != null)
                {
                    connections1.Add(connect);
                }
                else
                {
                    connect.Detach();
                }
            }

            // The return half resolves its sources in FunctionParamElements and its targets in
            // OutputElements, with the second functoid collection.
            connections2.ForEach(connect => connect.Dispose());
            connections2.Clear();
            foreach (var entry in ReturnMap.Entries)
            {
                var connect = new MapEntryViewModel(entry, FunctionParamElements, OutputElements, Functoids2)
                {
                    Column = Connections2Col
                };

                if (connect.Input != null && connect.Output != null)
                {
                    connections2.Add(connect);
                }
                else
                {
                    connect.Detach();
                }
            }
        }

        /// <summary>
        /// Clears and rebuilds both entry lists, keeping only connections with both ends set.
        /// Outgoing entries are ordered by input Index.
        /// </summary>
        private void SaveConnections()
        {
            OutgoingMap.Entries.Clear();
            ReturnMap.Entries.Clear();

            var out2out = Connections1.Where(c => c.Input != null && c.Output != null).OrderBy(c => c.Input.Index);
            // Return entries whose target column passes IsOutputColumn are written first, ordered
            // by target Index; the other return entries, such as ones that feed a functoid, follow
            // in order of source Index.
            var ret2out = Connections2.Where(c => c.Input != null && c.Output != null && IsOutputColumn(c.Output.MapItem.Column)).OrderBy(c => c.Output.Index);
            var out2ret = Connections2.Where(c => c.Input != null && c.Output != null && IsOutputColumn(c.Output.MapItem.Column) == false).OrderBy(c => c.Input.Index);

            OutgoingMap.Entries.AddAll(out2out, entry => entry.Entry);
            ReturnMap.Entries.AddAll(ret2out.Concat(out2ret), entry => entry.Entry);
        }

        /// <summary>
        /// Same filtering and ordering as SaveConnections, writing new edit entries into the given
        /// map.
        /// </summary>
        private void CreateEditConnections(Map m)
        {
            if (m is CompoundMap cm == false)
            {
                throw new ArgumentException("Map must be compound for function maps.");
            }

            cm.OutgoingMap.Entries.Clear();
            cm.ReturnMap.Entries.Clear();

            var out2out = Connections1.Where(c => c.Input != null && c.Output != null).OrderBy(c => c.Input.Index);
            var ret2out = Connections2.Where(c => c.Input != null && c.Output != null && IsOutputColumn(c.Output.MapItem.Column)).OrderBy(c => c.Output.Index);
            var out2ret = Connections2.Where(c => c.Input != null && c.Output != null && IsOutputColumn(c.Output.MapItem.Column) == false).OrderBy(c => c.Input.Index);

            cm.OutgoingMap.Entries.AddAll(out2out, entry => entry.CreateEditEntry());
            cm.ReturnMap.Entries.AddAll(ret2out.Concat(out2ret), entry => entry.CreateEditEntry());
        }

        #endregion

        #region Functoids

        /// <summary>
        /// Functoids of the outgoing half, shown between the input and function columns.
        /// </summary>
        private ObservableCollection<FunctoidViewModel> functoids1 = new ObservableCollection<FunctoidViewModel>();

        public ObservableCollection<FunctoidViewModel> Functoids1 => functoids1;
        
        /// <summary>
        /// Functoids of the return half, shown between the function and output columns.
        /// </summary>
        private ObservableCollection<FunctoidViewModel> functoids2 = new ObservableCollection<FunctoidViewModel>();

        public ObservableCollection<FunctoidViewModel> Functoids2 => functoids2;

        /// <summary>
        /// Only entries whose IsValid is true are loaded; the others are skipped, and
        /// SaveFunctoids, which rebuilds the list from these view models, drops them from the map.
        /// </summary>
        private void LoadFunctoids()
        {
            functoids1.ForEach(func => func.Dispose());
            functoids1.Clear();
            foreach (var func in OutgoingMap.FunctoidEntries.Where(f => f.IsValid))
            {
                functoids1.Add(new FunctoidViewModel(this, func)
                {
                    Column = Functoids1Col,
                });
            }

            functoids2.ForEach(func => func.Dispose());
            functoids2.Clear();
            foreach (var func in ReturnMap.FunctoidEntries.Where(f => f.IsValid))
            {
                functoids2.Add(new FunctoidViewModel(this, func)
                {
                    Column = Functoids2Col,
                });
            }
        }

        /// <summary>
        /// Functoids are written back sorted by Name, so the stored order does not follow the
        /// on-screen order or the order in which they were added.
        /// </summary>
        private void SaveFunctoids()
        {
            OutgoingMap.FunctoidEntries.Clear();
            ReturnMap.FunctoidEntries.Clear();

            var functs1 = Functoids1.OrderBy(f => f.Name);
            var functs2 = Functoids2.OrderBy(f => f.Name);
            foreach (var func in functs1)
            {
                OutgoingMap.FunctoidEntries.Add(func.Functoid);
            }
            foreach (var func in functs2)
            {
                ReturnMap.FunctoidEntries.Add(func.Functoid);
            }
        }

        /// <summary>
        /// Same ordering as SaveFunctoids, writing new edit entries into the given map.
        /// </summary>
        private void CreateEditFunctoids(Map m)
        {
            if (m is CompoundMap cm == false)
            {
                throw new ArgumentException("Map must be compound for function maps.");
            }

            cm.OutgoingMap.FunctoidEntries.Clear();
            cm.ReturnMap.FunctoidEntries.Clear();

            var functs1 = Functoids1.OrderBy(f => f.Name);
            var functs2 = Functoids2.OrderBy(f => f.Name);
            foreach (var func in functs1)
            {
                cm.OutgoingMap.FunctoidEntries.Add(func.CreateEditEntry());
            }
            foreach (var func in functs2)
            {
                cm.ReturnMap.FunctoidEntries.Add(func.CreateEditEntry());
            }
        }

        #endregion

        #region Children

        /// <summary>
        /// Builds a new list on each read, in left-to-right column order: inputs, first connections
        /// and functoids, parameters, second connections and functoids, outputs.
        /// </summary>
        public override IEnumerable<MapItemViewModel> Children
        {
            get
            {
                var children = new List<MapItemViewModel>();
                foreach (var elem in InputElements)
                    children.Add(elem);
                foreach (var elem in Connections1)
                    children.Add(elem);
                foreach (var elem in Functoids1)
                    children.Add(elem);
                foreach (var elem in FunctionParamElements)
                    children.Add(elem);
                foreach (var elem in Connections2)
                    children.Add(elem);
                foreach (var elem in Functoids2)
                    children.Add(elem);
                foreach (var elem in OutputElements)
                    children.Add(elem);
                return children;
            }
        }

        #endregion

        #region Common Functions

        /// <summary>
        /// Lazy concatenations over the live collections, so they reflect later edits but should
        /// not be enumerated while those collections change.
        /// </summary>
        public override IEnumerable<MapElementViewModel> Elements => InputElements.Concat(FunctionParamElements).Concat(OutputElements);
        public override IEnumerable<MapEntryViewModel> Connections => Connections1.Concat(Connections2);
        public override IEnumerable<FunctoidViewModel> Functoids => Functoids1.Concat(Functoids2);

        #endregion

        #region Columns

        /// <summary>
        /// The item columns in left-to-right order.
        /// </summary>
        public override IEnumerable<MapColumn> GetElementColumns()
        {
            return new MapColumn[] { InputItemsCol, FunctionItemsCol, OutputItemsCol };
        }

        public override IEnumerable<MapColumn> GetConnectionColumns()
        {
            return new MapColumn[] { Connections1Col, Connections2Col };
        }

        public override IEnumerable<MapColumn> GetFunctoidColumns()
        {
            return new MapColumn[] { Functoids1Col, Functoids2Col };
        }

        /// <summary>
        /// The name must match a ColumnDetail member exactly, because Enum.Parse is case-sensitive
        /// here: "INPUT" returns InputItemsCol, while "input" throws ArgumentException, which is
        /// caught and gives null. A null name throws ArgumentNullException, which is also an
        /// ArgumentException. A numeric string that matches no listed member parses but falls
        /// through the switch, so it also gives null.
        /// </summary>
        public override MapColumn GetColumn(string name)
        {
            try
            {
                var col = (FunctionMapColumn.ColumnDetail)Enum.Parse(typeof(FunctionMapColumn.ColumnDetail), name);
                switch (col)
                {
                    case FunctionMapColumn.ColumnDetail.INPUT:
                        return InputItemsCol;
                    case FunctionMapColumn.ColumnDetail.FUNCTOIDS_1:
                        return Functoids1Col;
                    case FunctionMapColumn.ColumnDetail.CONNECTIONS_1:
                        return Connections1Col;
                    case FunctionMapColumn.ColumnDetail.FUNCTION:
                        return FunctionItemsCol;
                    case FunctionMapColumn.ColumnDetail.FUNCTOIDS_2:
                        return Functoids2Col;
                    case FunctionMapColumn.ColumnDetail.CONNECTIONS_2:
                        return Connections2Col;
                    case FunctionMapColumn.ColumnDetail.OUTPUT:
                        return OutputItemsCol;
                }
            }
            catch (ArgumentException)
            {
                //Ignore invalid names and return null anyways.
            }

            return null;
        }

        /// <summary>
        /// Leftmost item column.
        /// </summary>
        public override MapColumn GetInputColumn()
        {
            return InputItemsCol;
        }

        /// <summary>
        /// Rightmost item column.
        /// </summary>
        public override MapColumn GetOutputColumn()
        {
            return OutputItemsCol;
        }

        #endregion

        #region Schema Types

        /// <summary>
        /// Only the three item columns carry a schema; any connection or functoid column gives
        /// null, and a column that is not a FunctionMapColumn throws.
        /// </summary>
        public override UISchemas.UISchema GetSchema(MapColumn col)
        {
            if (col is FunctionMapColumn == false)
            {
                throw new ArgumentException("column parameter must be of type FunctionMapColumn.");
            }

            var detail = col as FunctionMapColumn;
            if (detail.Type == MapColumn.ColumnType.ITEM)
            {
                switch (detail.Detail)
                {
                    case FunctionMapColumn.ColumnDetail.INPUT:
                        return InputSchema;
                    case FunctionMapColumn.ColumnDetail.FUNCTION:
                        return PrototypeSchema;
                    case FunctionMapColumn.ColumnDetail.OUTPUT:
                        return OutputSchema;
                }
            }
            return null;
        }
        /// <summary>
        /// Null is passed through to the Load methods, which clears that schema and its macros. Any
        /// connection or functoid column reaches the final throw.
        /// </summary>
        public override void SetSchema(MapColumn col, UISchemas.UISchema schema)
        {
            if (col is FunctionMapColumn == false)
            {
                throw new ArgumentException("column parameter must be of type FunctionMapColumn.");
            }

            var detail = col as FunctionMapColumn;
            if (detail.Type == MapColumn.ColumnType.ITEM)
            {
                switch (detail.Detail)
                {
                    case FunctionMapColumn.ColumnDetail.INPUT:
                        LoadInputSchema(schema);
                        return;
                    case FunctionMapColumn.ColumnDetail.FUNCTION:
                        // The function column accepts a UIPrototypeSchema or null; any other
                        // schema throws ValidationException before anything is changed.
                        if (schema != null && schema is UISchemas.UIPrototypeSchema == false)
                        {
                            throw new ValidationException("Only protoype schemas can be assigned to this column.");
                        }
                        LoadPrototypeSchema(schema);
                        return;
                    case FunctionMapColumn.ColumnDetail.OUTPUT:
                        LoadOutputSchema(schema);
                        return;
                }
            }
            throw new ArgumentException("SetSchema(FunctionMapColumn, UISchema): Specified column does not exist.");
        }

        /// <summary>
        /// Applies the same rule as SetSchema without throwing: any schema is allowed on any column
        /// except the function column, which needs a UIPrototypeSchema.
        /// </summary>
        protected override bool SchemaAllowedOverride(MapColumn col, UISchemas.UISchema schema)
        {
            return col != FunctionItemsCol || schema is UISchemas.UIPrototypeSchema;
        }

        /// <summary>
        /// Clears an item column's schema and macros; any other FunctionMapColumn throws
        /// ArgumentException.
        /// </summary>
        public override void ClearSchema(MapColumn col)
        {
            if (col is FunctionMapColumn == false)
            {
                throw new ArgumentException("column parameter must be of type FunctionMapColumn.");
            }

            var detail = col as FunctionMapColumn;
            if (detail.Type == MapColumn.ColumnType.ITEM)
            {
                switch (detail.Detail)
                {
                    case FunctionMapColumn.ColumnDetail.INPUT:
                        ClearInputSchema();
                        return;
                    case FunctionMapColumn.ColumnDetail.FUNCTION:
                        ClearPrototypeSchema();
                        return;
                    case FunctionMapColumn.ColumnDetail.OUTPUT:
                        ClearOutputSchema();
                        return;
                }
            }
            throw new ArgumentException("ClearSchema(FunctionMapColumn): Specified column does not exist.");
        }

        #endregion

        #region Collections

        /// <summary>
        /// Switches on Detail alone, without checking Type, and returns the live backing
        /// collection, so changes made through the returned list change the map.
        /// </summary>
        public override IList GetCollection(MapColumn col)
        {
            if (col is FunctionMapColumn detail == false)
            {
                throw new ArgumentException("column parameter must be of type FunctionMapColumn.");
            }

            switch (detail.Detail)
            {
                case FunctionMapColumn.ColumnDetail.INPUT:
                    return InputElements;
                case FunctionMapColumn.ColumnDetail.CONNECTIONS_1:
                    return Connections1;
                case FunctionMapColumn.ColumnDetail.FUNCTOIDS_1:
                    return Functoids1;
                case FunctionMapColumn.ColumnDetail.FUNCTION:
                    return FunctionParamElements;
                case FunctionMapColumn.ColumnDetail.CONNECTIONS_2:
                    return Connections2;
                case FunctionMapColumn.ColumnDetail.FUNCTOIDS_2:
                    return Functoids2;
                case FunctionMapColumn.ColumnDetail.OUTPUT:
                    return OutputElements;
            }
            return null;
        }

        /// <summary>
        /// Null for connection and functoid columns.
        /// </summary>
        public override IList<MapElementViewModel> GetElementCollection(MapColumn column)
        {
            if (column is FunctionMapColumn detail == false)
            {
                throw new ArgumentException("colum parameter must be of type FunctionMapColumn");
            }

            switch (detail.Detail)
            {
                case FunctionMapColumn.ColumnDetail.INPUT:
                    return InputElements;
                case FunctionMapColumn.ColumnDetail.FUNCTION:
                    return FunctionParamElements;
                case FunctionMapColumn.ColumnDetail.OUTPUT:
                    return OutputElements;
            }

            return null;
        }

        /// <summary>
        /// Null for every column other than the two connection columns.
        /// </summary>
        public override IList<MapEntryViewModel> GetEntryCollection(MapColumn col)
        {
            if (col is FunctionMapColumn detail == false)
            {
                throw new ArgumentException("colum parameter must be of type FunctionMapColumn");
            }

            if (detail.Detail == FunctionMapColumn.ColumnDetail.CONNECTIONS_1)
            {
                return Connections1;
            }
            else if (detail.Detail == FunctionMapColumn.ColumnDetail.CONNECTIONS_2)
            {
                return Connections2;
            }

            return null;
        }

        /// <summary>
        /// Null for every column other than the two functoid columns.
        /// </summary>
        public override IList<FunctoidViewModel> GetFunctoidCollection(MapColumn col)
        {
            if (col is FunctionMapColumn detail == false)
            {
                throw new ArgumentException("colum parameter must be of type FunctionMapColumn");
            }

            if (detail.Detail == FunctionMapColumn.ColumnDetail.FUNCTOIDS_1)
            {
                return Functoids1;
            }
            else if (detail.Detail == FunctionMapColumn.ColumnDetail.FUNCTOIDS_2)
            {
                return Functoids2;
            }

            return null;
        }

        #endregion

        #region Create/Delete

        /// <summary>
        /// Builds a new element for an item column from a schema entry. The input and output
        /// columns pass fixed flags (true, false and false, false), while the function column takes
        /// its direction from the schema entry itself. Non-item columns return null.
        /// </summary>
        public override MapElement CreateElement(MapColumn column, SchemaEntry entry, ItemValueType type)
        {
            if (column is FunctionMapColumn detail == false)
            {
                throw new ArgumentException("column parameter must be of type FunctionMapColumn.");
            }

            if (detail.Type == MapColumn.ColumnType.ITEM)
            {
                switch (detail.Detail)
                {
                    case FunctionMapColumn.ColumnDetail.INPUT:
                        return new MapElement(true, false, entry.Name, entry.Type, type);
                    case FunctionMapColumn.ColumnDetail.FUNCTION:
                        return new MapElement(entry.Direction, entry.Name, entry.Type, type);
                    case FunctionMapColumn.ColumnDetail.OUTPUT:
                        return new MapElement(false, false, entry.Name, entry.Type, type);
                }
            }

            return null;
        }

        /// <summary>
        /// True only when the column's Detail is one of the details this map defines for its Type;
        /// anything that is not a FunctionMapColumn returns false.
        /// </summary>
        public override bool ColumnExists(MapColumn col)
        {
            if (col is FunctionMapColumn detail)
            {
                switch (detail.Type)
                {
                    case MapColumn.ColumnType.CONNECTION:
                        return detail.Detail == FunctionMapColumn.ColumnDetail.CONNECTIONS_1 || detail.Detail == FunctionMapColumn.ColumnDetail.CONNECTIONS_2;
                    case MapColumn.ColumnType.FUNCTOID:
                        return detail.Detail == FunctionMapColumn.ColumnDetail.FUNCTOIDS_1 || detail.Detail == FunctionMapColumn.ColumnDetail.FUNCTOIDS_2;
                    case MapColumn.ColumnType.ITEM:
                        return detail.Detail == FunctionMapColumn.ColumnDetail.INPUT || detail.Detail == FunctionMapColumn.ColumnDetail.FUNCTION || detail.Detail == FunctionMapColumn.ColumnDetail.OUTPUT;
                }
            }
            return false;
        }
        #endregion


        #region Debug Information
        /// <summary>
        /// Track which half has returned debug values, so that debug mode ends only once both have
        /// arrived.
        /// </summary>
        private bool outgoingComplete;
        private bool returnComplete;

        #region Debug Info

        /// <summary>
        /// Both halves are requested in one composite command. The flags are reset before sending,
        /// and the scope paths built here must match the ones OnDebug compares.
        /// </summary>
        protected override void OnRequestDebug()
        {
            var cmd = new Comm.CompositeCommand();

            outgoingComplete = false;
            returnComplete = false;

            var inCmd = new Comm.DebugMapCommand(Scope + "\\OutgoingMap");
            cmd.AddCommand(inCmd);

            var outCmd = new Comm.DebugMapCommand(Scope + "\\ReturnMap");
            cmd.AddCommand(outCmd);

            Appliance.Comm.SendCommandAsync(cmd, null, DebugInitCallback, Dispatcher);
        }

        /// <summary>
        /// Only failure is handled here: the user is notified and debug mode is left with false. On
        /// success nothing happens here, and the values are applied in OnDebug.
        /// </summary>
        private void DebugInitCallback(Comm.CommandResponse resp, object contextObj)
        {
            if (resp.WasSuccessful() == false)
            {
                NotifyBehavior.OnNotify(false, "Failed to Debug", "Failed to retrive debug information. " + resp.FailureReason);
                UnloadDebug(false);
            }
        }

        /// <summary>
        /// Values are routed by path to the matching connection list. Whichever half arrives second
        /// triggers UnloadDebug(true): if the return half arrives first it only sets its flag, and
        /// the outgoing half then finds that flag set and unloads. Paths that match neither half
        /// are ignored.
        /// </summary>
        protected override void OnDebug(object sender, DebugMapEventArgs args)
        {
            var inPath = Scope + "\\OutgoingMap";
            var outPath = Scope + "\\ReturnMap";
            if (args.Path == inPath)
            {
                HandleMapResults(Connections1, args.Values);
                outgoingComplete = true;

                if (returnComplete)
                {
                    UnloadDebug(true);
                }
            }
            else if (args.Path == outPath)
            {
                HandleMapResults(Connections2, args.Values);
                returnComplete = true;

                if (outgoingComplete)
                {
                    UnloadDebug(true);
                }
            }
        }


        #endregion

        #endregion
    }
}
