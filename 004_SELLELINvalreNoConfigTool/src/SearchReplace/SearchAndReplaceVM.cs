/*
 * View model for the search and replace window. The constructor starts a BackgroundWorker that
 * loads references and builds eight modes: tag, column, parameter, schema entry, three schema
 * categories and map. Each mode gets the same edit handler, builders, dispatcher, event relays and
 * project filter. On completion, only modes with at least one reference are offered in Modes, and
 * the first of them becomes current. RefreshReferences reloads on a new worker and then rebuilds
 * every mode, while LoadingReferences keeps loads from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Input;

using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.InterfaceControls.Services;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.ConfigTool.SearchReplace.Parameters;
using SELLELIN.valreNo.ConfigTool.SearchReplace.Schemas;
using SELLELIN.valreNo.ConfigTool.SearchReplace.Maps;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Windows.Controls;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    /// <summary>
    /// Decides which references are shown for one project; a null Project stands for "All Projects"
    /// and lets everything through.
    /// </summary>
    public class ProjectFilter
    {
        public Project Project
        {
            get;
            private set;
        }

        public bool Filter(ReferenceViewModel vm)
        {
            if (Project == null)
                return true;
            // Example: with Project named "A", a reference whose Project is "B" but whose
            // ReferencedProject is "A" passes; the string comparison is ordinal and
            // case-sensitive.
            return Project.Name == vm.Project || Project.Name == vm.ReferencedProject;
        }

        public string Title
        {
            get;
            private set;
        }

        public ProjectFilter(Project proj)
        {
            Project = proj;
            if (proj != null)
                Title = Project.Name;
            else
                Title = "All Projects";
        }
    }

    public class SearchAndReplaceVM : ViewModelBase, IBusySignaller
    {
        #region Types
        /// <summary>
        /// Passed to the worker as its argument so DoWork gets the handler, builder and dispatcher
        /// as one value; being a struct, the worker gets a boxed copy.
        /// </summary>
        private struct WorkParams
        {
            public IEditHandler EditHandler;
            public ISearchRepCmdBuilder CmdBuilder;
            public Dispatcher Dispatcher;
        }
        #endregion

        #region Events
        /// <summary>
        /// Carries a status message; raised here and relayed from every mode's own Busy event.
        /// </summary>
        public event Action<string> Busy;
        public event Action Finished;
        #endregion

        #region Properties
        /// <summary>
        /// A null value falls back to the first entry of ProjectFilters, which AvailableProjects
        /// always makes the "All Projects" filter.
        /// </summary>
        public ProjectFilter ProjectFilter
        {
            get { return m_projFilter; }
            set
            {
                if (value == null)
                {
                    value = ProjectFilters.FirstOrDefault();
                }
                if(m_projFilter != value)
                {
                    m_projFilter = value; OnPropertyChanged("ProjectFilter");
                    // Filter current references
                    if(Modes != null && Modes.Any())
                    {
                        // Reaches only the modes listed in Modes; before the first load completes
                        // Modes is null, so nothing is pushed.
                        Modes.ForEach(mode => mode.ProjectFilter = ProjectFilter);
                    }
                }
                
            }
        }

        public IEnumerable<ProjectFilter> ProjectFilters
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilds the filter list with "All Projects" first, followed by one filter per project,
        /// then selects "All Projects".
        /// </summary>
        public IEnumerable<Project> AvailableProjects
        {
            set
            {
                List<ProjectFilter> projFilters = new List<ProjectFilter>();
                var all = new ProjectFilter(null);
                projFilters.Add(all);
                projFilters.AddAll(value, proj => { return new ProjectFilter(proj); });

                ProjectFilters = projFilters;
                // Because `all` is a new object and ProjectFilter compares by reference, the
                // setter always sees a change and raises PropertyChanged.
                ProjectFilter = all;
            }
        }

        public IReferenceBuilder ReferenceBuilder
        {
            get;
            private set;
        }

        public SearchAndReplaceVM(IEditHandler editHandler, IReferenceBuilder refBuilder, ISearchRepCmdBuilder cmdBuilder, IEnumerable<Project> projects, Dispatcher dispatcher)
        {
            this.ClosableBehavior = new ClosableBehavior(this);
            // Must precede the worker start, because DoWork copies the current ProjectFilter into
            // each mode it builds.
            this.AvailableProjects = projects;
            this.ReferenceBuilder = refBuilder;

            m_params = new WorkParams()
                {
                    EditHandler = editHandler,
                    CmdBuilder = cmdBuilder,
                    Dispatcher = dispatcher,
                };

            Busy.Raise("Loading references...");
            // Set before the worker starts so RefreshReferences ignores calls until the first load
            // completes.
            this.LoadingReferences = true;
            m_worker = new BackgroundWorker();
            m_worker.DoWork += OnCreateReferenceModes;
            m_worker.RunWorkerCompleted += OnReferenceModesCreated;
            m_worker.WorkerReportsProgress = false;
            m_worker.WorkerSupportsCancellation = false;
            // RunWorkerCompleted is raised through the SynchronizationContext captured here, so
            // OnReferenceModesCreated runs on the UI thread when the view model is built there.
            m_worker.RunWorkerAsync(m_params);
        }

        /// <summary>
        /// Runs on a worker thread. Loads references, then builds each mode with identical wiring:
        /// Busy and Finished forwarded to this view model's events, invalidation sent to the
        /// replace commands, close requests closing this view model, and refresh requests calling
        /// RefreshReferences. The invalidate lambdas read the command fields when they run, not
        /// when subscribed.
        /// </summary>
        private void OnCreateReferenceModes(object sender, DoWorkEventArgs e)
        {
            WorkParams workParams = (WorkParams)e.Argument;

            // Loaded once before any mode is created; OnReferencesRefreshed relies on the same
            // call having been repeated by DoRefreshReferences.
            this.ReferenceBuilder.LoadReferences();
            m_tagMode = new TagSRViewModel();
            m_tagMode.EditCmdHandler = workParams.EditHandler;
            m_tagMode.RefBuilder = this.ReferenceBuilder;
            m_tagMode.CmdBuilder = workParams.CmdBuilder;
            m_tagMode.Dispatcher = workParams.Dispatcher;
            m_tagMode.Busy += message => Busy.Raise(message);
            m_tagMode.Finished += () => Finished.Raise();
            m_tagMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_tagMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_tagMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_tagMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            // Copies the filter current at this moment; later changes reach a mode only through
            // the ProjectFilter setter.
            m_tagMode.ProjectFilter = this.ProjectFilter;

            m_colMode = new ColumnSRViewModel();
            m_colMode.EditCmdHandler = workParams.EditHandler;
            m_colMode.RefBuilder = this.ReferenceBuilder;
            m_colMode.CmdBuilder = workParams.CmdBuilder;
            m_colMode.Dispatcher = workParams.Dispatcher;
            m_colMode.Busy += message => Busy.Raise(message);
            m_colMode.Finished += () => Finished.Raise();
            m_colMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_colMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_colMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_colMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            m_colMode.ProjectFilter = this.ProjectFilter;

            m_paramMode = new ParameterSRViewModel();
            m_paramMode.EditCmdHandler = workParams.EditHandler;
            m_paramMode.RefBuilder = this.ReferenceBuilder;
            m_paramMode.CmdBuilder = workParams.CmdBuilder;
            m_paramMode.Dispatcher = workParams.Dispatcher;
            m_paramMode.Busy += message => Busy.Raise(message);
            m_paramMode.Finished += () => Finished.Raise();
            m_paramMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_paramMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_paramMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_paramMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            m_paramMode.ProjectFilter = this.ProjectFilter;

            m_seMode = new SchemaEntrySRViewModel();
            m_seMode.EditCmdHandler = workParams.EditHandler;
            m_seMode.RefBuilder = this.ReferenceBuilder;
            m_seMode.CmdBuilder = workParams.CmdBuilder;
            m_seMode.Dispatcher = workParams.Dispatcher;
            m_seMode.Busy += message => Busy.Raise(message);
            m_seMode.Finished += () => Finished.Raise();
            m_seMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_seMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_seMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_seMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            m_seMode.ProjectFilter = this.ProjectFilter;

            m_tableMode = new SchemaSRViewModel();
            // The three SchemaSRViewModel instances differ only in CategoryFilter: tables,
            // procedures and schemas.
            m_tableMode.CategoryFilter = SchemaCategories.Tables;
            m_tableMode.EditCmdHandler = workParams.EditHandler;
            m_tableMode.RefBuilder = this.ReferenceBuilder;
            m_tableMode.CmdBuilder = workParams.CmdBuilder;
            m_tableMode.Dispatcher = workParams.Dispatcher;
            m_tableMode.Busy += message => Busy.Raise(message);
            m_tableMode.Finished += () => Finished.Raise();
            m_tableMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_tableMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_tableMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_tableMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            m_tableMode.ProjectFilter = this.ProjectFilter;

            m_procedureMode = new SchemaSRViewModel();
            m_procedureMode.CategoryFilter = SchemaCategories.Procedures;
            m_procedureMode.EditCmdHandler = workParams.EditHandler;
            m_procedureMode.RefBuilder = this.ReferenceBuilder;
            m_procedureMode.CmdBuilder = workParams.CmdBuilder;
            m_procedureMode.Dispatcher = workParams.Dispatcher;
            m_procedureMode.Busy += message => Busy.Raise(message);
            m_procedureMode.Finished += () => Finished.Raise();
            m_procedureMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_procedureMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_procedureMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_procedureMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            m_procedureMode.ProjectFilter = this.ProjectFilter;

            m_schemaMode = new SchemaSRViewModel();
            m_schemaMode.CategoryFilter = SchemaCategories.Schemas;
            m_schemaMode.EditCmdHandler = workParams.EditHandler;
            m_schemaMode.RefBuilder = this.ReferenceBuilder;
            m_schemaMode.CmdBuilder = workParams.CmdBuilder;
            m_schemaMode.Dispatcher = workParams.Dispatcher;
            m_schemaMode.Busy += message => Busy.Raise(message);
            m_schemaMode.Finished += () => Finished.Raise();
            m_schemaMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_schemaMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_schemaMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_schemaMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            m_schemaMode.ProjectFilter = this.ProjectFilter;

            m_mapMode = new MapSRViewModel();
            m_mapMode.EditCmdHandler = workParams.EditHandler;
            m_mapMode.RefBuilder = this.ReferenceBuilder;
            m_mapMode.CmdBuilder = workParams.CmdBuilder;
            m_mapMode.Dispatcher = workParams.Dispatcher;
            m_mapMode.Busy += message => Busy.Raise(message);
            m_mapMode.Finished += () => Finished.Raise();
            m_mapMode.InvalidateCanReplaceAll += () => m_replaceAllCmd.Invalidate();
            m_mapMode.InvalidateCanReplaceSelected += () => m_replaceSelectedCmd.Invalidate();
            m_mapMode.ClosableBehavior.RequestClose += (snd, args) => this.ClosableBehavior.Close();
            m_mapMode.RequestRefresh += (snd, args) => this.RefreshReferences();
            m_mapMode.ProjectFilter = this.ProjectFilter;
        }

            
        /// <summary>
        /// If DoWork threw, e.Error holds the exception. Modes becomes an empty array, CurrentMode
        /// stays unset, loading is cleared and Finished is raised so the view stops blocking.
        /// </summary>
        private void OnReferenceModesCreated(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                m_modes = new ISearchReplaceMode[0];
                this.LoadingReferences = false;
                OnPropertyChanged("Modes");
                Finished.Raise();
                return;
            }
            // Offering order is fixed: tag, column, parameter, schema entry, tables, procedures,
            // schemas, map. Example: if only columns and maps have references, Modes is [column,
            // map] and CurrentMode is the column mode. If none do, Modes is empty and CurrentMode
            // is null, which makes both replace commands unable to execute.
            IList<ISearchReplaceMode> modes = new List<ISearchReplaceMode>();
            if (m_tagMode.AllReferences.Any())
                modes.Add(m_tagMode);
            if (m_colMode.AllReferences.Any())
                modes.Add(m_colMode);
            if (m_paramMode.AllReferences.Any())
                modes.Add(m_paramMode);
            if (m_seMode.AllReferences.Any())
                modes.Add(m_seMode);
            if (m_tableMode.AllReferences.Any())
                modes.Add(m_tableMode);
            if (m_procedureMode.AllReferences.Any())
                modes.Add(m_procedureMode);
            if (m_schemaMode.AllReferences.Any())
                modes.Add(m_schemaMode);
            if(m_mapMode.AllReferences.Any())
                modes.Add(m_mapMode);

            m_modes = modes.ToArray();
            // The setter raises its own notification on change; CurrentMode is notified again
            // below regardless.
            this.CurrentMode = m_modes.FirstOrDefault();


            this.LoadingReferences = false;

            // Modes has no setter, so its change must be announced by hand after m_modes is
            // replaced.
            OnPropertyChanged("Modes");
            OnPropertyChanged("CurrentMode");

            Finished.Raise();
        }

        /// <summary>
        /// Ignored while a load is running, so overlapping refresh requests cannot start two
        /// workers, and after a first load that failed before the modes were built.
        /// </summary>
        public void RefreshReferences()
        {
            if(!LoadingReferences && m_mapMode != null)
            {
                LoadingReferences = true;
                // Replaces the previous worker, which has already completed because
                // LoadingReferences was false.
                m_worker = new BackgroundWorker();
                m_worker.DoWork += DoRefreshReferences;
                m_worker.RunWorkerCompleted += OnReferencesRefreshed;
                m_worker.WorkerReportsProgress = false;
                m_worker.WorkerSupportsCancellation = false;
                m_worker.RunWorkerAsync(m_params);
            }
        }

        /// <summary>
        /// Only reloads the shared reference builder on the worker thread; each mode is rebuilt
        /// afterwards in OnReferencesRefreshed.
        /// </summary>
        private void DoRefreshReferences(object sender, DoWorkEventArgs e)
        {
            ReferenceBuilder.LoadReferences();
        }

        /// <summary>
        /// Rebuilds all eight modes, including those not offered; Modes is not recomputed, so the
        /// set of offered modes stays as the first load decided.
        /// </summary>
        private void OnReferencesRefreshed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Rebuild the references of every mode
            m_tagMode.RebuildReferences();
            m_colMode.RebuildReferences();
            m_paramMode.RebuildReferences();
            m_seMode.RebuildReferences();
            m_tableMode.RebuildReferences();
            m_procedureMode.RebuildReferences();
            m_schemaMode.RebuildReferences();
            m_mapMode.RebuildReferences();

            // Cleared last, so refresh requests arriving during the rebuild are ignored.
            this.LoadingReferences = false;
        }

        /// <summary>
        /// True from construction until the first load completes and during each refresh; the view
        /// reads it when its DataContext changes to decide whether to block.
        /// </summary>
        public bool LoadingReferences
        {
            get;
            private set;
        }

        public ISearchReplaceMode CurrentMode
        {
            get { return m_currentMode; }
            set
            {
                // Assigning the same mode again raises no notification.
                if(m_currentMode != value)
                {
                    m_currentMode = value; OnPropertyChanged("CurrentMode");
                }
            }
        }

        public IEnumerable<ISearchReplaceMode> Modes
        {
            get { return m_modes; }
        }

        public ICommand RefreshCmd
        {
            get
            {
                if(m_refreshCmd == null)
                {
                    // Created on first read; RefreshReferences itself ignores calls made while a
                    // load runs.
                    m_refreshCmd = new RelayCommand(param => RefreshReferences());
                }
                return m_refreshCmd;
            }
        }

        public ICommand ReplaceSelectedCmd
        {
            get
            {
                if (m_replaceSelectedCmd == null)
                {
                    // Can execute only with a current mode whose CanReplaceSelected is true; each
                    // mode's InvalidateCanReplaceSelected calls Invalidate on this command.
                    m_replaceSelectedCmd = new RelayCommand(param => CurrentMode.ReplaceSelected(), param => CurrentMode != null && CurrentMode.CanReplaceSelected); 
                }
                return m_replaceSelectedCmd;
            }
        }

        public ICommand ReplaceAllCmd
        {
            get
            {
                if(m_replaceAllCmd == null)
                {
                    // Same pattern as ReplaceSelectedCmd, gated by CanReplaceAll and invalidated
                    // by each mode's InvalidateCanReplaceAll.
                    m_replaceAllCmd = new RelayCommand(param => CurrentMode.ReplaceAll(), param => CurrentMode != null && CurrentMode.CanReplaceAll);
                }
                return m_replaceAllCmd;
            }
        }
        #endregion

        #region Globals
        /// <summary>
        /// Kept so each refresh hands the same handler, builder and dispatcher to its worker.
        /// </summary>
        private WorkParams m_params;
        private BackgroundWorker m_worker;
        private ProjectFilter m_projFilter;


        /// <summary>
        /// These eight fields hold every mode after a successful load, whether or not it appears in
        /// Modes.
        /// </summary>
        private TagSRViewModel m_tagMode;
        private ColumnSRViewModel m_colMode;
        private ParameterSRViewModel m_paramMode;
        private SchemaEntrySRViewModel m_seMode;

        private SchemaSRViewModel m_tableMode;
        private SchemaSRViewModel m_procedureMode;
        private SchemaSRViewModel m_schemaMode;

        private MapSRViewModel m_mapMode;

        private ISearchReplaceMode m_currentMode;
        /// <summary>
        /// Null until the first load completes, then the non-empty modes in fixed order, or an
        /// empty array after a failed load.
        /// </summary>
        private ISearchReplaceMode[] m_modes;

        private RelayCommand m_refreshCmd;
        private RelayCommand m_replaceSelectedCmd;
        private RelayCommand m_replaceAllCmd;
        #endregion
    }
}
