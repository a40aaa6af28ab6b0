/*
 * Drives the log viewer: it lists a log's files, downloads the selected one, exposes its entries
 * as a filtered and sorted collection view, and lets the user copy, display or export entries.
 * When the file list changes, the first file is selected, and setting SelectedFile asks the Log
 * model to download it or clear its entries. When the entries change, the view is rebuilt over
 * them with the active filters and the model's sort order. Filters move between an available list
 * and an active list. Change callbacks run on the UI thread before they touch bound properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.valreNo.CommBase;
using System.ComponentModel;
using MvvmPearls.Metadata;
using System.Collections;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.Tools;
using System.Windows.Data;
using MvvmPearls.Utilities;
using System.IO;
using MvvmPearls.Threading;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Appliance;
using System.Windows;
using UITools.Utilities;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    /// <summary>
    /// View model for the log viewer
    /// </summary>
    public partial class LogViewerViewModel : ViewModel<Log>
    {
        private static PropertyChangedEventArgs _selectedFileArgs = ObservableHelper.CreateArgs<LogViewerViewModel>(x => x.SelectedFile);
        private FileDetails m_selectedFile;
        private static PropertyChangedEventArgs _entriesArgs = ObservableHelper.CreateArgs<LogViewerViewModel>(x => x.Entries);
        /// <summary>
        /// Current view over the log entries; it is replaced each time the entries change.
        /// </summary>
        private ICollectionView m_entries;
        private IAppliance m_appliance;
        /// <summary>
        /// Observer on the Log model; its LogFiles and LogEntries handlers are unregistered and the
        /// reference dropped when the model is cleared.
        /// </summary>
        private PropertyObserver<Log> m_obs;
        /// <summary>
        /// One source kept for the viewer's lifetime; only its Source is swapped, and its View
        /// becomes Entries.
        /// </summary>
        private CollectionViewSource m_entriesSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogViewerViewModel" /> class.
        /// </summary>
        /// <param name="appliance">The appliance.</param>
        public LogViewerViewModel(IAppliance appliance)
        {
            m_activeFilters = new ObservableCollection<ILogFilter>();
            m_appliance = appliance;

            Init();
        }

        private void Init()
        {
            ClosableBehavior = new DefaultClosableBehavior();

            m_entriesSource = new CollectionViewSource();
        }

        private bool FilterEntries(object item)
        {
            var entry = item as LogEntry;
            // With no active filters every entry passes; otherwise each active filter must accept
            // it, and All stops at the first one that rejects. For example, with a date filter and
            // one other filter active, an entry is shown only if both return true.
            return (m_activeFilters.Any() == false) || (m_activeFilters.All(filter => filter.Filter(entry)));
        }

        private void OnLogFilesChanged(Log log)
        {
            // The selection change runs on the UI thread because SelectedFile raises
            // PropertyChanged and starts a download or clear on the model.
            Execute.OnUIThread(() =>
            {
                // A null or empty file list clears the selection, which in turn clears the model's
                // entries through the SelectedFile setter.
                if ((log.LogFiles != null) && log.LogFiles.Any())
                {
                    SelectedFile = log.LogFiles.First();
                }
                else
                {
                    SelectedFile = null;
                }
            });
        }

        private void OnLogEntriesChanged(Log log)
        {
            Execute.OnUIThread(() =>
            {
                // Setting a new Source gives the source a new View, so the filter and sort order
                // are applied again to that view each time.
                m_entriesSource.Source = log.LogEntries;
                Entries = m_entriesSource.View;

                if (Entries != null)
                {
                    Entries.Filter = new Predicate<object>(FilterEntries);

                    // The sort order is taken from Model.Instance's SortDescriptions and added to
                    // the new view's own list.
                    Entries.SortDescriptions.AddAll(Model.Instance.SortDescriptions);
                }
            });
        }

        protected override void OnClearModel()
        {
            base.OnClearModel();

            // Handlers are removed only while a model is present; the source is detached so the
            // view no longer holds the old model's entries.
            if (Model != null)
            {
                if (m_obs != null)
                {
                    m_obs.UnregisterHandler("LogFiles");
                    m_obs.UnregisterHandler("LogEntries");

                    m_obs = null;
                }

                m_entriesSource.Source = null;
            }
        }

        #region Properties
        /// <summary>
        /// Gets or sets the selected file.
        /// </summary>
        /// <value>The selected file.</value>
        public FileDetails SelectedFile
        {
            get
            {
                return m_selectedFile;
            }
            set
            {
                // The model is told before the field changes: a non-null file starts DownloadLog
                // and null clears the entries. Without a model only the selection is stored.
                if (m_selectedFile != value)
                {
                    if (Model != null)
                    {
                        if (value == null)
                        {
                            Model.ClearLogEntries();
                        }
                        else
                        {
                            Model.DownloadLog(value);
                        }
                    }

                    m_selectedFile = value;
                    
                    RaisePropertyChanged(_selectedFileArgs);
                }
            }
        }

        /// <summary>
        /// Gets the entries.
        /// </summary>
        /// <value>The entries.</value>
        public ICollectionView Entries
        {
            get
            {
                return m_entries;
            }
            private set
            {
                // Only a different view reference raises PropertyChanged, so bindings rebind once
                // per new view.
                if (m_entries != value)
                {
                    m_entries = value;

                    RaisePropertyChanged(_entriesArgs);
                }
            }
        }

        /// <summary>
        /// Gets the available filters.
        /// </summary>
        /// <value>The available filters.</value>
        public IEnumerable<ILogFilter> AvailableFilters
        {
            get { return m_availFilters; }
        }

        /// <summary>
        /// Gets the active filters.
        /// </summary>
        /// <value>The active filters.</value>
        public IEnumerable<ILogFilter> ActiveFilters
        {
            get { return m_activeFilters; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Adds the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public void AddFilter(ILogFilter filter)
        {
            // Moving a filter to the active list does not refresh Entries; the view changes only
            // after ApplyFilters or another refresh.
            m_availFilters.Remove(filter);
            m_activeFilters.Add(filter);
        }

        /// <summary>
        /// Removes the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public void RemoveFilter(ILogFilter filter)
        {
            m_activeFilters.Remove(filter);
            // A removed filter goes back to the front of the available list, and the view
            // refreshes at once so entries it hid reappear.
            m_availFilters.Insert(0, filter);
            
            if (Entries != null)
            {
                Entries.Refresh();
            }
        }

        [Command]
        public void Refresh()
        {
            if (Model != null)
            {
                Model.ClearLogFiles();
                Model.StartListLogFiles();
            }
        }

        [Command]
        public void ApplyFilters()
        {
            if (Entries != null)
            {
                Entries.Refresh();
            }
        }

        [Command]
        public void CopyEntries(IList items)
        {
            if (items != null)
            {
                // The items are taken as LogEntry values; Cast throws InvalidCastException when
                // enumeration reaches an item of another type.
                CopyEntries(items.Cast<LogEntry>());
            }
        }

        public void CopyEntries(IEnumerable<LogEntry> entries)
        {
            if ((entries != null) && entries.Any())
            {
                try
                {
                    var buffer = new StringBuilder();
                    // Each entry adds one line of its Export text, in the order given; a clipboard
                    // failure is shown in a message box instead of propagating.
                    entries.ForEach(entry => buffer.AppendLine(entry.Export()));
                    Clipboard.SetText(buffer.ToString());
                }
                catch (Exception e)
                {
                    ServicesContainer.MessageBox.Show("Error copying to Windows cipboard: " + e.Message, "Warning");
                }
            }
        }

        [Command]
        public void DisplayEntry(LogEntry entry)
        {
            if (entry != null)
            {
                var logCtrl = new LogItemControl() { DataContext = entry };
                // Over an HTTP client connection the item control wraps its text.
                if (m_appliance.Comm.IsHTTPClient())
                {
                    logCtrl.TurnOnWrapping();
                }

                // The overlay is looked up or opened under an identifier built from the entry's
                // LogOrder, so displaying the same entry again can find the existing overlay.
                var overlay = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<LogItemControl>(new OverlayDetails(logCtrl, Overlay.AbsoluteCenter)
                { Identifier = entry.LogOrder.ToString() });

                overlay.CloseOnClickAway = true;
                overlay.AllowResize = true;
            }
        }

        [Command]
        public void Export()
        {
            if (Model == null)
            {
                return;
            }

            // The save dialog starts in the Support folder under the appliance's document path and
            // adds .log when no extension is typed.
            var fileProps = new FileDialogUtility.FileDialogProperties()
            {
                AddExtension = true,
                CheckFileExists = false,
                CheckPathExists = true,
                DefaultExt = ".log",
                Filter = "Log files(*.log)|*.log|Text files(*.txt)|*.txt|Data files(*.dat)|*.dat|All files(*.*)|*.*",
                InitialDirectory = Path.Combine(m_appliance.ApplianceDocumentPath, "Support"),
                Title = "Save log file"
            };

            var fileStr = FileDialogUtility.ShowSaveFileDialog(fileProps);
            // A null result from the dialog writes nothing.
            if (fileStr != null)
            {
                try
                {
                    var writer = new StreamWriter(fileStr);
                    // Every entry in the model is written, one Export line each, whatever filters
                    // are active.
                    Model.LogEntries.ForEach(entry => writer.WriteLine(entry.Export()));
                    writer.Close();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // IO and access-denied errors are reported to the user; other exceptions from
                    // writing propagate to the caller.
                    ServicesContainer.MessageBox.Show("An error occurred while exporting log file. " + e.Message, "Export failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
        }
        #endregion

        private ILogFilter WrapFilter(ILogFilter filter)
        {
            // The wrapper keeps this view model as its Parent.
            return new LogFilterWrapper(filter) { Parent = this };
        }

        private void InsertAvailableFilter(ILogFilter filter, int i)
        {
            // Places a filter at a chosen position in the available list, unlike RemoveFilter,
            // which always puts it first.
            m_availFilters.Insert(i, filter);
        }
    }
}
