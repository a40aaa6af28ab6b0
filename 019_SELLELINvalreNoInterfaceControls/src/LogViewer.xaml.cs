/*
 * Shows one server log in a list view that can be sorted, filtered, copied, exported and opened in
 * detail panes. InitializeContent or Import creates a Log, subscribes to its list and download
 * events, and asks it to list files. When the list completes, it fills the selector, and a
 * selector refresh downloads the chosen file. The finished download calls MergeEntries, which
 * binds the entries through m_logViewer; header clicks change its SortDescriptions and the filter
 * buttons attach or detach its Filter handlers. System logs also send a ReadEventLogCommand whose
 * response merges again once a file is downloaded, and exporting several files downloads them on a
 * worker thread that reports back through the Dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Data;
using Microsoft.Win32;

using SELLELIN.HelpInterface;
using SELLELIN.Tools;
using SELLELIN.Controls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.LogObjects;
using SELLELIN.valreNo.EditModel.Services;
using System.Xml;
using System.Threading;
using System.Windows.Threading;
using SELLELIN.Controls.DateControls;
using System.IO;

namespace SELLELIN.valreNo.InterfaceControls
{
    /// <summary>
    /// Interaction logic for LogViewer.xaml
    /// </summary>
    public partial class LogViewer : UserControl, IKeyContent, IXMLConvertable, IXMLExportable, IPaneContent
    {
        #region Private Nested Types

        private class EventRange
        {
            #region Public Constructors
            public EventRange()
            {
                Init();
            }
            public EventRange(DateTime low, DateTime high)
            {
                Init();
                Range.Low = low;
                Range.High = high;
            }
            #endregion

            #region Public Properties
            public TimeRange Range
            {
                get;
                private set;
            }
            public IList<LogEntry> Events
            {
                get;
                private set;
            }
            private IList<LogEntry> WinEvents
            {
                get;
                set;
            }
            #endregion

            #region Private Methods
            private void Init()
            {
                Range = new TimeRange();
                Events = new List<LogEntry>();
                WinEvents = new List<LogEntry>();
            }
            #endregion
        }
        #endregion

        #region Private Fields

        private ICommClient m_client;
        private Config m_config;
        private IEditHandler m_editHandler;
        /// <summary>
        /// The date and time bounds are written by OnApplyFilter and read by FilterByDate and
        /// FilterByTime, and both ends of each pair are inclusive.
        /// </summary>
        private DateTime m_fromDate;
        private TimeSpan m_fromTime;
        /// <summary>
        /// Holds one flag per LogSettings.Levels value, indexed by the level's integer value. It is
        /// rebuilt on every apply for system logs, and FilterByLevel hides any entry whose flag is
        /// false.
        /// </summary>
        private bool[] m_levelFilters;
        private Log m_log;
        /// <summary>
        /// Each column has a stored sort that Sort flips before applying it, so the first click
        /// shows the opposite of the starting direction. The timestamp sort starts Ascending and
        /// first sorts Descending; the others start Descending and first sort Ascending.
        /// </summary>
        private SortDescription m_levelSort = new SortDescription("Level", ListSortDirection.Descending);
        /// <summary>
        /// This view source carries all view state across downloads. MergeEntries swaps its Source,
        /// Sort inserts its SortDescriptions and OnApplyFilter attaches handlers to its Filter
        /// event.
        /// </summary>
        private readonly CollectionViewSource m_logViewer = new CollectionViewSource();
        private SortDescription m_mpSort = new SortDescription("MessagePath", ListSortDirection.Descending);
        private SortDescription m_msgSort = new SortDescription("Message", ListSortDirection.Descending);
        private string m_messageFilter;
        private OpenPane m_openOp;
        /// <summary>
        /// The Timestamp column sorts on the entries' LogOrder value rather than on TimeStamp.
        /// </summary>
        private SortDescription m_timeSort = new SortDescription("LogOrder", ListSortDirection.Ascending);
        private SortDescription m_trgSort = new SortDescription("TriggerPath", ListSortDirection.Descending);
        private DateTime m_toDate;
        private TimeSpan m_toTime;
        #endregion

        #region Public Constructors
        public LogViewer()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods
        public bool IsLogOrderAscending
        {
            get
            {
                // Only the system log counts as ascending, and CopyCmd_Executed uses this to order
                // copied rows by LogOrder.
                return (m_log.LogType == LogType.SYSTEM);
            }
        }
        public ViewPane Host
        {
            get;
            set;
        }
        public XmlElement Export(XmlDocument doc)
        {
            // Writes only the log type and name, which Import reads back to rebuild the view. No
            // entries, sort or filter state are saved.
            XmlElement elem = doc.CreateElement("LogContent");

            elem.SetAttribute("LogType", m_log.LogType.ToString());
            elem.SetAttribute("Log", m_log.Name);

            return elem;
        }
        /// <summary>
        /// Assigns the method used to open a pane.
        /// </summary>
        /// <param name="op">The open pane operation.</param>
        public void AssignOpenPaneOperation(OpenPane op)
        {
            // The stored delegate is called by the double-click and Details handlers just before
            // the new pane opens as a modal child of Host, so it must be assigned before either
            // can run.
            m_openOp = op;
        }
        /// <summary>
        /// Initializes the log content.  
        /// </summary>
        /// <param name="config">The configuration file the current session is using.</param>
        /// <param name="editHandler">The IEditHandler the current session is using.</param>
        /// <param name="commClient">
        /// Interface for sending the commands to read the log files, and obtain the selected content.
        /// </param>
        /// <param name="type">The LogType for this LogContent object.</param>
        /// <param name="path">The RTE log file path.</param>
        public void InitializeContent(Config config, IEditHandler editHandler,ICommClient commClient, LogType type, string path)
        {
            // Creates the log and wires it to the comm client through InitializeConnection, which
            // also sends the event-log read for system logs, before the handlers are attached.
            // ListLogFiles runs last, so its started and completed events reach the handlers
            // attached here.
            m_log = new Log(type, path);
            InitializeConnection(commClient, config, editHandler);
            m_log.ListFilesStarted += new EventHandler(LogListFilesStarted);
            m_log.ListFilesCompleted += new EventHandler<ListFilesEventArgs>(LogListFilesCompleted);
            m_log.DownloadFileStarted += new EventHandler(LogDownloadFileStarted);
            m_log.DownloadFileCompleted += new EventHandler<DownloadEntriesEventArgs>(LogDownloadFileCompleted);
            m_editHandler = editHandler;
            m_config = config;
            InitType(type);
            m_log.ListLogFiles();
        }
        /// <summary>
        /// Initializes the log content.  
        /// </summary>
        /// <param name="config">The configuration file the current session is using.</param>
        /// <param name="editHandler">The IEditHandler the current session is using.</param>
        /// <param name="type">The LogType for this LogContent object.</param>
        /// <param name="path">The RTE log file path.</param>
        public void InitializeContent(Config config, IEditHandler editHandler, LogType type, string path)
        {
            // Takes the same steps without a comm client. The log gets its Dispatcher and client
            // only when InitializeConnection is called later, which then finds m_log already set.
            m_log = new Log(type, path);
            m_log.ListFilesStarted += new EventHandler(LogListFilesStarted);
            m_log.ListFilesCompleted += new EventHandler<ListFilesEventArgs>(LogListFilesCompleted);
            m_log.DownloadFileStarted += new EventHandler(LogDownloadFileStarted);
            m_log.DownloadFileCompleted += new EventHandler<DownloadEntriesEventArgs>(LogDownloadFileCompleted);
            m_editHandler = editHandler;
            m_config = config;
            InitType(type);
            m_log.ListLogFiles();
        }
        /// <summary>
        /// Initializes the connection to the RTE server.
        /// </summary>
        /// <param name="commClient">
        /// Interface for sending the commands to read the log files, and obtain the selected content.
        /// </param>
        /// 
        /// <param name="config">
        /// The configuration file this content is associated with.
        /// </param>
        /// 
        /// <param name="editHandler">The edit handler for the current session.</param>
        /// 
        public void InitializeConnection(ICommClient commClient, Config config, IEditHandler editHandler)
        {
            // The session objects are stored first, and the log is wired only if it already
            // exists. Calling this before InitializeContent therefore just keeps the client, which
            // Import, ReadSystemLog and ExportFiles later use.
            m_client = commClient;
            m_editHandler = editHandler;
            m_config = config;

            if (m_log != null)
            {
                m_log.Dispatcher = this.Dispatcher;
                m_log.InitComm(commClient);
                // System logs also request the Windows event log, and the response arrives in
                // EventLogRead.
                if (m_log.LogType == LogType.SYSTEM)
                {
                    ReadSystemLog();
                }
            }
        }

        private void EventLogRead(CommandResponse resp, object contextObj)
        {
            // Only a ReadEventLog response counts; any other response, or a failed cast, is
            // ignored. The view is rebuilt only when a file has already been downloaded, because
            // MergeEntries reads m_log.LogEntries. If the download finishes later,
            // LogDownloadFileCompleted does the merge instead.
            ReadEventLogResponse response = resp as ReadEventLogResponse;
            if (response != null && response.Status == CommandResponse.CommandStatus.ReadEventLog)
            {
                if (m_log.FileDownloaded == true)
                {
                    MergeEntries();
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes the components of this UserControl.
        /// </summary>
        private void InitType(LogType type)
        {
            // The column layout depends on the log type. System logs get the Level column at
            // position 1, show the level filter and move the buttons to grid row 2. Endpoint
            // transaction logs get the Trigger and Path columns at positions 1 and 2. The header
            // text of these columns is what LogHeaderClicked matches to choose a sort.
            if (type == LogType.SYSTEM)
            {
                GridViewColumn column = this.FindResource("LevelColumn") as GridViewColumn;
                logGrid.Columns.Insert(1, column);

                LevelFilterBd.Visibility = Visibility.Visible;
                LevelFilter.Visibility = Visibility.Visible;
                Grid.SetRow(ButtonArea, 2);
            }
            else if (type == LogType.TX_ENDPOINT)
            {
                GridViewColumn column = this.FindResource("TriggerColumn") as GridViewColumn;
                logGrid.Columns.Insert(1, column);
                column = this.FindResource("PathColumn") as GridViewColumn;
                logGrid.Columns.Insert(2, column);
            }

            if (type != LogType.SYSTEM)
            {
                // Every type other than system hides the level filter and places the button area
                // in row 1.
                LevelFilterBd.Visibility = Visibility.Collapsed;
                LevelFilter.Visibility = Visibility.Collapsed;
                Grid.SetRow(ButtonArea, 1);
            }
        }

        private void LoadLog()
        {
            m_log.ListLogFiles();
        }

        private void Selector_Refreshed(object sender, RoutedEventArgs e)
        {
            // Downloads the file at the selector's refreshed index.
            UpdateLogView();
        }
        /// <summary>
        /// Refreshes the log file at the current selected index of the item selector.
        /// </summary>
        public void UpdateLogView()
        {
            try
            {
                // A negative refreshed value is skipped, so no download starts.
                if (selector.RefreshedValue >= 0)
                {
                    UpdateLogView(selector.RefreshedValue);
                }
            }
            catch(IndexOutOfRangeException)
            {
                // Note: This can occur when someone has their mouse down on the repeater button(which changes the value), 
                // and speeds outside the log file, subsequently un-highlighting the button.
                // This may occur "Sometimes" dependinng on connection speed.
                Util.ShowMessageBox("Log update failed: Log file does not exist.", "Log Update Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Refreshes the log view for the specified index of the log file array.
        /// </summary>
        /// <param name="fileIndex">Index of the log file to download.</param>
        public void UpdateLogView(int fileIndex)
        {
            // The outcome returns through the DownloadFileStarted and DownloadFileCompleted
            // handlers attached in InitializeContent or Import.
            m_log.DownloadLog(fileIndex);
        }
        /// <summary>
        /// Called when Listing of available log files has started.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">Event data.</param>
        private void LogListFilesStarted(object sender, EventArgs e)
        {
            // Blocks the view and empties the selector, so old file names cannot be picked while
            // the list is rebuilt.
            busyControl.StartBlocking("Acquiring log files...");
            selector.ItemsSource = null;
            selector.ClearRefresh();
        }
        /// <summary>
        /// Called when Listing of log files has completed.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="args">Event data.</param>
        private void LogListFilesCompleted(object sender, ListFilesEventArgs args)
        {
            // Rebinds the new file list. Only when at least one file exists is index 0 selected
            // and export enabled. Refresh then commits the selection, and the busy overlay is
            // lifted afterwards.
            selector.ItemsSource = m_log.LogFiles;
            if (m_log.FilesListed && m_log.LogFiles.Any())
            {
                selector.SelectedIndex = 0;
                ExportButton.IsEnabled = true;
            }
            selector.Refresh();

            busyControl.StopBlocking();

            RefreshButton.Focus();
        }
        /// <summary>
        /// Called when starting the download of a log file.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">Event data.</param>
        private void LogDownloadFileStarted(object sender, EventArgs e)
        {
            subBusyControl.StartBlocking("Acquiring log messages...");
        }
        /// <summary>
        /// Called when the log file has completed downloading.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="args">Event data.</param>
        private void LogDownloadFileCompleted(object sender, DownloadEntriesEventArgs args)
        {
            // Zero entries are taken to mean the file is gone from the server. Answering Yes
            // relists the files through Refresh; answering No leaves the current view as it is.
            subBusyControl.StopBlocking();

            if (args.NumEntries > 0)
            {
                MergeEntries();
            }
            else
            {
                if (Util.ShowMessageBox("This log file no longer exists. Would you like to refresh the log viewer?", "Old Log File",
                    MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    Refresh();
                }
            }
        }
        /// <summary>
        /// Merges the log entries from the log file and the files not on the target RTE.
        /// </summary>
        private void MergeEntries()
        {
            // Both bindings are cleared first and set again at the end. The ListView gets a fresh
            // view over the current entries, while the CollectionViewSource keeps its sort
            // descriptions and filter handlers.
            m_logViewer.Source = null;
            logItems.ItemsSource = null;

            IEnumerable<LogEntry> entries = m_log.LogEntries;

            if (m_log.LogType == LogType.SYSTEM)
            {
                DateTime low, high;
                GetDateRange(out low, out high);

                // The events are broken up into 'EventRanges' which describe the range of time
                // between two logs (a low and high TimeStamp) called a 'TimeRange,' and the events within that range.
                if (entries != null && entries.Any())
                {
                    List<EventRange> eventRanges = new List<EventRange>();
                    EventRange startEventRange = new EventRange { Range = { High = m_log.LogEntries[0].TimeStamp, Low = m_log.LogEntries[0].TimeStamp } };
                    EventRange range = startEventRange;
                    for (int ii = m_log.LogEntries.Count, index = 0; index < ii; ++index)
                    {
                        var logEntry = m_log.LogEntries[index];
                        if (logEntry.TimeStamp > range.Range.Low)
                        {
                            eventRanges.Add(range);
                            range = new EventRange(m_log.LogEntries[index].TimeStamp, m_log.LogEntries[index].TimeStamp);
                        }
                        range.Range.Low = logEntry.TimeStamp;
                        range.Events.Add(logEntry);
                    }
                    eventRanges.Add(range);
                }
            }

            if (entries != null)
            {
                // Finds the earliest and latest timestamps to bound the date pickers. Example:
                // entries stamped T1 through T2 give FromDate a minimum of T1 and ToDate a maximum
                // of T2. With an empty list the bounds stay at DateTime.MaxValue and
                // DateTime.MinValue.
                DateTime lowDate = DateTime.MaxValue;
                DateTime highDate = DateTime.MinValue;
                foreach (LogEntry le in entries)
                {
                    lowDate = (le.TimeStamp < lowDate ? le.TimeStamp : lowDate);
                    highDate = (le.TimeStamp > highDate ? le.TimeStamp : highDate);
                }
                FromDate.MinDate = lowDate;
                ToDate.MaxDate = highDate;
            }

            // Copying the bounds across gives both pickers the same allowed range. When entries is
            // null, the bounds left from the previous merge are reused.
            FromDate.MaxDate = ToDate.MaxDate;
            ToDate.MinDate = FromDate.MinDate;

            // The ListView binds to the source's View rather than to the entries. Its Items
            // therefore reflect the active filters and sort, while View.SourceCollection still
            // holds every entry, and ExportButton_Click relies on that difference.
            m_logViewer.Source = entries;
            logItems.UpdateLayout();
            logItems.ItemsSource = (IEnumerable)m_logViewer.View;
        }

        private IEnumerable<LogEntry> MergeEntries(IList<LogEntry> orderedList, IList<LogEntry> items, ref int index)
        {
            List<LogEntry> result = new List<LogEntry>(orderedList.Count + items.Count);
            // Compare the top two items of each list, taking the latest one always, until either list is empty.
            while (orderedList.Any() || items.Any())
            {
                // Make sure that neither list is empty...
                if (!orderedList.Any())
                {
                    TakeItem(items, ref index, result);
                }
                else if (!items.Any())
                {
                    TakeItem(orderedList, ref index, result);
                }
                // Which list has the most recent topmost item?...
                else if (items[0].TimeStamp > orderedList[0].TimeStamp)
                {
                    TakeItem(items, ref index, result);
                }
                else
                {
                    TakeItem(orderedList, ref index, result);
                }
            }

            return result;
        }

        private void TakeItem(IList<LogEntry> source, ref int index, IList<LogEntry> dest)
        {
            // Remove the first index from the source
            var item = source[0];
            source.RemoveAt(0);

            item.LogOrder = index;
            index++;

            dest.Add(item);
        }
        /// <summary>
        /// Gets the date range of the log files.
        /// </summary>
        /// <param name="low">Low date in range.</param>
        /// <param name="high">High date in range.</param>
        private void GetDateRange(out DateTime low, out DateTime high)
        {
            // high is the downloaded file's LastModified, or DateTime.MaxValue when DownloadedFile
            // is 0 or below. low is the LastModified of the file at the next index, or
            // DateTime.MinValue when there is none. Entry timestamps then widen the range.
            // Example: DownloadedFile 1 of 3 takes high from file 1 and low from file 2, and an
            // entry newer than high raises high.
            high = (m_log.DownloadedFile <= 0 ? DateTime.MaxValue : m_log.LogFiles[m_log.DownloadedFile].LastModified);
            low = (m_log.DownloadedFile + 1 >= m_log.LogFiles.Count ? DateTime.MinValue : m_log.LogFiles[m_log.DownloadedFile + 1].LastModified);

            if (m_log.LogEntries != null)
            {
                foreach (LogEntry le in m_log.LogEntries)
                {
                    if (le.TimeStamp > high)
                    {
                        high = le.TimeStamp;
                    }
                    else if (le.TimeStamp < low)
                    {
                        low = le.TimeStamp;
                    }
                }
            }
        }

        private void OnClickDown(object sender, RoutedEventArgs e)
        {
            // Only moves the selection one file further, and stops at the last one. Unlike the
            // go-to handlers, it does not call selector.Refresh, so no download starts here.
            if (selector.SelectedIndex < selector.Items.Count - 1)
            {
                ++selector.SelectedIndex;
            }
            e.Handled = true;
        }

        private void OnClickUp(object sender, RoutedEventArgs e)
        {
            // Mirrors OnClickDown and stops at index 0.
            if (selector.SelectedIndex > 0)
            {
                --selector.SelectedIndex;
            }
            e.Handled = true;
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Commits the current selection to the selector, which can lead to a download through
            // Selector_Refreshed.
            selector.Refresh();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            selector.Refresh();
        }

        private void OnClickGotoTop(object sender, RoutedEventArgs e)
        {
            // Jumping to the first file refreshes at once, so its download starts without waiting
            // for a key or mouse release.
            selector.SelectedIndex = 0;
            e.Handled = true;
            selector.Refresh();
        }

        private void OnClickGotoBottom(object sender, RoutedEventArgs e)
        {
            // With no files, Count - 1 is -1, which clears the selection.
            selector.SelectedIndex = selector.Items.Count - 1;
            e.Handled = true;
            selector.Refresh();
        }

        private void logItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // look for an item in the list view that the user could have possible double clicked on
            ListViewItem listViewItem = VisualUtility.FindVisualParent<ListViewItem>(e.OriginalSource as DependencyObject);
            // The search walks up from the clicked element to its row, so clicks on a header or
            // empty space find no row and do nothing. ItemFromContainer then maps the row back to
            // its LogEntry.
            if (listViewItem != null)
            {
                LogEntry entry = logItems.ItemContainerGenerator.ItemFromContainer(listViewItem) as LogEntry;
                if (entry != null)
                {
                    ViewPane pane = new ViewPane();
                    pane.Style = Application.Current.FindResource("TransientPane") as Style;
                    pane.CanResize = true;
                    pane.Serialize = false; // since it's a transient pane, it should not exist once it's closed

                    // Windows event entries get the 320-wide WindowsEventControl, and every other
                    // entry gets the 700-wide LogItemControl. Each control has Host set to the
                    // pane and takes the entry as its data context.
                    var sysEntry = entry as SystemLogEntry;
                    if (sysEntry != null && sysEntry.WindowsEvent)
                    {                        
                        pane.Width = 320;
                        var winEventView = new WindowsEventControl();
                        pane.Content = winEventView;
                        winEventView.Host = pane;
                        winEventView.DataContext = entry;
                    }
                    else
                    {
                        pane.Width = 700;
                        var itemControl = new LogItemControl();
                        pane.Content = itemControl;
                        itemControl.Host = pane;
                        itemControl.DataContext = entry;
                    }
                    pane.HorizontalAlignment = HorizontalAlignment.Center;
                    pane.VerticalAlignment = VerticalAlignment.Center;

                    // The pane goes to the open-pane delegate and then opens as a modal child of
                    // this control's host, so both m_openOp and Host must be set.
                    m_openOp(pane, true);
                    Host.OpenModalChild(pane);
                }
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // With more than one file the user chooses: Yes exports every file, No exports only
            // the one on screen, and Cancel stops before the save dialog. A single file skips the
            // question and exports just that file.
            bool exportLogs = false;
            if (m_log.LogFiles.Count > 1)
            {
                MessageBoxResult result = Util.ShowMessageBox(
                    "There are multiple files associated with this log." + Environment.NewLine +
                    "Do you want to export all of the files associated with this log?",
                    "Select Files to Export", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }

                exportLogs = result == MessageBoxResult.Yes;
            }
            SaveFileDialog dialog = new SaveFileDialog();

            dialog.AddExtension = true;
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = ".log";
            dialog.DereferenceLinks = true;
            dialog.FileName = m_log.Name;
            dialog.Filter = "valreNo Log Files (.log)|*.log";
            dialog.FilterIndex = 0;
            dialog.OverwritePrompt = true;
            dialog.Title = "Export Log";
            dialog.ValidateNames = true;

            bool? result2 = dialog.ShowDialog();
            if (result2.HasValue && result2.Value)
            {
                string startLocalPath = dialog.FileName;
                string localPath = startLocalPath;
                // When exporting all files, each gets the suffix Count - (index + 1), so index 0
                // gets the highest number. Example: with 3 files and the shown file at index 0, it
                // is written to name.2, and files 1 and 2 go to name.1 and name.0.
                if (exportLogs)
                {
                    localPath += String.Format(".{0}",
                        m_log.LogFiles.Count - (selector.RefreshedValue + 1));
                }
                StreamWriter writer =
                    new StreamWriter(new FileStream(localPath, FileMode.Create, FileAccess.Write));

                // The shown file is written from memory. OnApplyFilter enables Clear once it adds
                // a filter and ClearFilter disables it, so the filter question appears only then.
                // Yes writes logItems.Items, which are filtered and in the current sort; otherwise
                // View.SourceCollection writes every entry in source order.
                if (!exportLogs)
                {
                    //Check to see if filter is currently being applied
                    if (Clear.IsEnabled && Util.ShowMessageBox("Do you want to apply the current filter to the export?",
                        "Apply Filter", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        foreach (var rowItem in logItems.Items)
                        {
                            writer.WriteLine((rowItem as LogEntry).Export());
                        }
                    }
                    else
                    {
                        foreach (var rowItem in m_logViewer.View.SourceCollection)
                        {
                            writer.WriteLine((rowItem as LogEntry).Export());
                        }
                    }
                }
                else
                {
                    // A full export writes the shown file from its last entry to its first.
                    for (int ii = m_log.LogEntries.Count - 1; ii >= 0; --ii)
                    {
                        writer.WriteLine(m_log.LogEntries[ii].Export());
                    }
                }

                writer.Close();

                if (exportLogs)
                {
                    // The other files are downloaded in the background. Only Count - 1 slots are
                    // needed because the shown file is skipped, and jj advances only for the files
                    // kept. Each suffix uses the file's own index ii, so the numbering matches the
                    // scheme used for the shown file.
                    FileDetails[] exportFiles = new FileDetails[m_log.LogFiles.Count - 1];
                    string[] localExportPaths = new string[exportFiles.Length];
                    for (int ii = 0, jj = 0; ii < m_log.LogFiles.Count; ++ii)
                    {
                        if (ii != selector.RefreshedValue)
                        {
                            exportFiles[jj] = m_log.LogFiles[ii];
                            localExportPaths[jj] =
                                String.Format("{0}.{1}", startLocalPath, m_log.LogFiles.Count - (ii + 1));
                            ++jj;
                        }
                    }

                    ExportParameters parameters;
                    parameters.rteFiles = exportFiles;
                    parameters.localPaths = localExportPaths;

                    // The overlay stays until FinishedFileExport runs back on the UI thread.
                    busyControl.StartBlocking("Exporting files...");
                    Thread threadObj = new Thread(ExportFiles);
                    threadObj.Start(parameters);
                }
            }
        }

        /// <summary>
        /// Thread.Start takes a single argument, so the remote files and their local paths travel
        /// together in one struct. The two arrays pair up by index.
        /// </summary>
        private struct ExportParameters
        {
            public FileDetails[] rteFiles;
            public string[] localPaths;
        }

        private delegate void ExportCompleteCallback(bool success, string message);

        /// <summary>
        /// Runs on the worker thread. Files download one after another with up to 5 retries each,
        /// and the first exception abandons the rest. Every outcome is posted through
        /// Dispatcher.BeginInvoke so FinishedFileExport runs on the UI thread.
        /// </summary>
        private void ExportFiles(object parameter)
        {
            ExportParameters parameters = (ExportParameters)parameter;
            ExportCompleteCallback callback = new ExportCompleteCallback(FinishedFileExport);
            if (parameters.localPaths.Length == parameters.rteFiles.Length)
            {
                try
                {
                    DownloadFileHandler downloader = new DownloadFileHandler(m_client, true)
                    {
                        Retries = 5,
                        RetryDelay = Log.LOG_RETRY_DELAY
                    };
                    for (int ii = 0; ii < parameters.localPaths.Length; ++ii)
                    {
                        FileStream writeStream = new FileStream(parameters.localPaths[ii], FileMode.Create, FileAccess.Write);
                        downloader.DownloadFile(parameters.rteFiles[ii], writeStream);
                        writeStream.Close();
                    }
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, true, "Export completed successfully.");
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, false, ex.Message);
                }
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, false,
                "Number of local export paths and remote import paths were not equal.");
            }
        }

        /// <summary>
        /// Lifts the export overlay. Success is silent, and only a failure shows its message.
        /// </summary>
        private void FinishedFileExport(bool result, string msg)
        {
            busyControl.StopBlocking();
            if (!result)
            {
                Util.ShowMessageBox(msg, "Export Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // System logs re-read the Windows event log before the files are relisted. The
            // selection then goes back to the first file and the selector takes focus.
            if (m_log.LogType == LogType.SYSTEM)
            {
                ReadSystemLog();
            }
            m_log.ListLogFiles();
            selector.SelectedItem = null;
            selector.SelectedIndex = 0;
            selector.Focus();
        }

        private void LogHeaderClicked(object sender, RoutedEventArgs e)
        {
            // Padding is the filler header beyond the last column, and it is skipped. The header
            // text picks which stored sort to toggle, and text not in the switch leaves ascending
            // null, so nothing changes. The arrow template then shows the new direction.
            var headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    var headerText = headerClicked.Column.Header as string;
                    bool? ascending = null;
                    switch (headerText)
                    {
                        case "Timestamp":
                            m_timeSort = Sort(m_timeSort);
                            ascending = (m_timeSort.Direction == ListSortDirection.Ascending);
                            break;
                        case "Message":
                            m_msgSort = Sort(m_msgSort);
                            ascending = (m_msgSort.Direction == ListSortDirection.Ascending);
                            break;
                        case "Trigger":
                            m_trgSort = Sort(m_trgSort);
                            ascending = (m_trgSort.Direction == ListSortDirection.Ascending);
                            break;
                        case "Message Path":
                            m_mpSort = Sort(m_mpSort);
                            ascending = (m_mpSort.Direction == ListSortDirection.Ascending);
                            break;
                        case "Level":
                            m_levelSort = Sort(m_levelSort);
                            ascending = (m_levelSort.Direction == ListSortDirection.Ascending);
                            break;
                    }
                    if (ascending.HasValue)
                    {
                        if (ascending.Value)
                        {
                            headerClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplate1ArrowUp") as DataTemplate;
                        }
                        else
                        {
                            headerClicked.Column.HeaderTemplate = this.FindResource("HeaderTemplate1ArrowDown") as DataTemplate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the sorting direction of the specified sort description and applies it first.
        /// </summary>
        /// <param name="sort">The sort description to toggle.</param>
        /// <returns>The toggled sort description.</returns>
        private SortDescription Sort(SortDescription sort)
        {
            // SortDescription is a struct, so the toggled copy is returned for the caller to store
            // back. Remove takes out an equal description if one is present. Insert at 0 makes the
            // clicked column the primary key, with earlier descriptions acting as tie-breakers.
            // Example: clicking Message and then Timestamp sorts by LogOrder first and then by
            // Message.
            if (sort.Direction == ListSortDirection.Ascending)
            {
                sort.Direction = ListSortDirection.Descending;
            }
            else
            {
                sort.Direction = ListSortDirection.Ascending;
            }

            //To prevent stacking sort
            m_logViewer.SortDescriptions.Remove(sort);

            //Stack Sort
            m_logViewer.SortDescriptions.Insert(0, sort);

            return sort;
        }

        private void OnApplyFilter(object sender, RoutedEventArgs e)
        {
            //Clear event handlers before applying any new filters
            m_logViewer.Filter -= this.FilterByDate;
            m_logViewer.Filter -= this.FilterByTime;
            m_logViewer.Filter -= this.FilterByMessage;
            m_logViewer.Filter -= this.FilterByLevel;

            // The previous bounds are kept so the fields can be restored if the new time input is
            // rejected.
            TimeSpan time = m_fromTime;
            TimeSpan time2 = m_toTime;

            // Both times must parse. Because of &&, a failed From leaves the To fields unread and
            // m_toTime unchanged, and any failed call sets its out value to TimeSpan.MinValue.
            if (GetTimeFromFields(FromHour, FromMinute, FromSecond, out m_fromTime) &&
                GetTimeFromFields(ToHour, ToMinute, ToSecond, out m_toTime))
            {
                //Fix for case when from time is greater than to time
                if (m_fromTime > m_toTime)
                {
                    // Example: From 14:00:00 and To 09:30:00 become 14:00:00 to 14:00:00, and the
                    // To fields are rewritten to match.
                    m_toTime = m_fromTime;
                    ToHour.Text = string.Format("{0:0}", m_fromTime.Hours);
                    ToMinute.Text = string.Format("{0:00}", m_fromTime.Minutes);
                    ToSecond.Text = string.Format("{0:00}", m_fromTime.Seconds);
                }

                //Add filter event handler
                m_logViewer.Filter += this.FilterByTime;
                Clear.IsEnabled = true;
            }
            else
            {
                // If the previous bounds were equal, for instance both zero after ClearFilter, the
                // fields are emptied. Otherwise they return to the last applied range.
                if (time2 == time)
                {
                    //Clear the time fields if the previous time filter values were equal
                    FromHour.Text = FromMinute.Text = FromSecond.Text = ToHour.Text = ToMinute.Text = ToSecond.Text = "";
                }
                else
                {
                    //Restore both time fields to the time filter values
                    FromHour.Text = string.Format("{0:0}", time.Hours);
                    FromMinute.Text = string.Format("{0:00}", time.Minutes);
                    FromSecond.Text = string.Format("{0:00}", time.Seconds);

                    ToHour.Text = string.Format("{0:0}", time2.Hours);
                    ToMinute.Text = string.Format("{0:00}", time2.Minutes);
                    ToSecond.Text = string.Format("{0:00}", time2.Seconds);
                }
            }

            if (GetDateFromFields(FromDate, out m_fromDate) &&
                GetDateFromFields(ToDate, out m_toDate))
            {
                //Fix for case when from date is greater than to date
                if (m_fromDate > m_toDate)
                {
                    // A From date after the To date collapses the range to the From day, and the
                    // To picker shows that day.
                    m_toDate = m_fromDate;
                    ToDate.Value = m_toDate;
                }

                //Add filter event handler
                m_logViewer.Filter += this.FilterByDate;
                Clear.IsEnabled = true;
            }
            else
            {
                // Empty or unparsable dates clear both pickers, so no date filter is in effect.
                FromDate.Value = null;
                ToDate.Value = null;
            }

            if (!string.IsNullOrEmpty(MessageFilter.Text))
            {
                //If not empty, then create and store message to be filtered and add filter event
                m_messageFilter = MessageFilter.Text;
                // The text is copied, so later edits to the box do not change the filter until the
                // next apply.
                m_logViewer.Filter += this.FilterByMessage;
                Clear.IsEnabled = true;
            }

            if (m_log.LogType == LogType.SYSTEM)
            {
                //Create a boolean array, initialized to false with the same length as the logging level enum list
                m_levelFilters = new bool[Enum.GetNames(typeof(LogSettings.Levels)).Length];

                //Change the checked log levels to true
                m_levelFilters[0] = ((DebugFilter.IsChecked.HasValue) && DebugFilter.IsChecked.Value);
                // Indexes 0 to 4 stand for Debug, Info, Warn, Error and Fatal, and FilterByLevel
                // reads them by (int)entry.Level. An indeterminate box counts as unchecked. For
                // system logs this filter is always attached, so the boxes alone decide which
                // levels show.
                m_levelFilters[1] = ((InfoFilter.IsChecked.HasValue) && InfoFilter.IsChecked.Value);
                m_levelFilters[2] = ((WarnFilter.IsChecked.HasValue) && WarnFilter.IsChecked.Value);
                m_levelFilters[3] = ((ErrorFilter.IsChecked.HasValue) && ErrorFilter.IsChecked.Value);
                m_levelFilters[4] = ((FatalFilter.IsChecked.HasValue) && FatalFilter.IsChecked.Value);
                

                //Add filter event handler
                m_logViewer.Filter += this.FilterByLevel;
                Clear.IsEnabled = true;
            }
        }

        /// <summary>
        /// Converts a string into a DateTime.  Considerations of the string are for how the DatePicker formats the date.
        /// </summary>
        /// <param name="dateField">The DatePicker</param>
        /// <param name="date">The date</param>
        /// <returns>True if a valid date was entered.</returns>
        private bool GetDateFromFields(SELLELIN.Controls.DateControls.DatePicker dateField, out DateTime date)
        {
            // An empty picker returns false silently with DateTime.MinValue. Only text that
            // DateTime.TryParse rejects under the current culture shows a message.
            if (string.IsNullOrEmpty(dateField.Text))
            {
                date = DateTime.MinValue;
                return false;
            }

            if (!DateTime.TryParse(dateField.Text, out date))
            {
                Util.ShowMessageBox("Invalid date entered for filter.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts a string time into a TimeSpan.
        /// </summary>
        /// <returns>True if a valid time was entered.</returns>
        private bool GetTimeFromFields(TextBox hourField, TextBox minuteField, TextBox secondField, out TimeSpan time)
        {
            //Default time to a negative time so it never matches if a valid time can't be parsed (and won't default to midnight)
            time = TimeSpan.MinValue;

            //If any of the three fields is empty, return false and don't apply filter
            if (string.IsNullOrEmpty(hourField.Text))
            {
                return false;
            }

            // The fields are checked in the order hour, minute, second. An empty field returns
            // false silently, while a non-number, or a value above 23 or 59, shows a message and
            // returns false. Example: "7", "5" and "3" give 07:05:03, and the fields are rewritten
            // as "7", "05" and "03".
            int hours;

            // Hour field shouldn't be non hours or greater than 23
            if (!int.TryParse(hourField.Text, out hours) || hours > 23)
            {
                Util.ShowMessageBox("Invalid hour value entered for filter.");
                return false;
            }

            if (string.IsNullOrEmpty(minuteField.Text))
            {
                return false;
            }

            int minutes;

            // Minute field shouldn't be non minutes or greater than 59
            if (!int.TryParse(minuteField.Text, out minutes) || minutes > 59)
            {
                Util.ShowMessageBox("Invalid minute value entered for filter.");
                return false;
            }

            if (string.IsNullOrEmpty(secondField.Text))
            {
                return false;
            }

            int seconds;

            // Second field shouldn't be non seconds or greater than 59
            if (!int.TryParse(secondField.Text, out seconds) || seconds > 59)
            {
                Util.ShowMessageBox("Invalid second value entered for filter.");
                return false;
            }

            //Create a TimeSpan object from the parsed hours, minutes, and seconds
            time = new TimeSpan(hours, minutes, seconds);

            // Reformat the strings so it uses zero instead of empty strings
            hourField.Text = string.Format("{0:0}", hours);
            minuteField.Text = string.Format("{0:00}", minutes);
            secondField.Text = string.Format("{0:00}", seconds);
            
            return true;
        }

        private void FilterByDate(object sender, FilterEventArgs e)
        {
            //Filter out dates not in range
            LogEntry entry = e.Item as LogEntry;
            // Only calendar days are compared, so each bound covers its whole day; an entry at any
            // hour on the To date passes.
            if (entry == null || (entry.TimeStamp.Date < m_fromDate || entry.TimeStamp.Date > m_toDate))
            {
                e.Accepted = false;
            }
        }

        private void FilterByTime(object sender, FilterEventArgs e)
        {
            //Filter out times not in range
            LogEntry entry = e.Item as LogEntry;
            // Only the time of day is compared, whatever the date, so with a date range as well,
            // an entry must fall inside the daily window on whichever day it is.
            if (entry == null || (entry.TimeStamp.TimeOfDay < m_fromTime || entry.TimeStamp.TimeOfDay > m_toTime))
            {
                e.Accepted = false;
            }
        }

        private void FilterByMessage(object sender, FilterEventArgs e)
        {
            LogEntry entry = e.Item as LogEntry;
            if (entry == null)
            {
                //entry should never be null, the filter is for LogEntry objects, but just in case...
                e.Accepted = false;
                return;
            }

            // The box being unchecked or indeterminate passes false to StringUtility.Contains;
            // being checked passes true.
            if ((!(caseSensitive.IsChecked.HasValue)) || caseSensitive.IsChecked.Value == false )
            {
                if (!StringUtility.Contains(entry.Message, m_messageFilter, false))
                {
                    e.Accepted = false;
                    return;
                }
            }
            else
            {
                if (!StringUtility.Contains(entry.Message, m_messageFilter, true))
                {
                    e.Accepted = false;
                    return;
                }
            }

        }

        private void FilterByLevel(object sender, FilterEventArgs e)
        {
            //Filter out levels from RTE that UI doesn't see as not allowed
            SystemLogEntry entry = e.Item as SystemLogEntry;
            // Entries that are not SystemLogEntry are rejected. OnApplyFilter attaches this
            // handler only for system logs.
            if (entry == null || m_levelFilters[(int)entry.Level] == false)
            {
                e.Accepted = false;
            }

        }

        private void OnClearFilter(object sender, RoutedEventArgs e)
        {
            ClearFilter();
        }

        private void ClearFilter()
        {
            //Disable clear button & clear date/time filter fields
            Clear.IsEnabled = false;
            // Detaching every handler removes all filtering. Both time bounds go to zero, so a
            // later failed apply finds equal previous values and empties the fields. Every level
            // box returns to checked.
            m_logViewer.Filter -= FilterByDate;
            m_logViewer.Filter -= FilterByTime;
            m_logViewer.Filter -= FilterByMessage;
            m_logViewer.Filter -= FilterByLevel;

            FromDate.Value = null;
            ToDate.Value = null;
            m_fromTime = new TimeSpan(0, 0, 0);
            m_toTime = new TimeSpan(0, 0, 0);

            FromHour.Text = "";
            FromMinute.Text = "";
            FromSecond.Text = "";

            ToHour.Text = "";
            ToMinute.Text = "";
            ToSecond.Text = "";

            //Clear message filter field
            MessageFilter.Text = "";

            //Set the level filters back to the defaults
            FatalFilter.IsChecked = true;
            ErrorFilter.IsChecked = true;
            WarnFilter.IsChecked = true;
            InfoFilter.IsChecked = true;
            DebugFilter.IsChecked = true;
        }

        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int selectedContent;
            // The default topic text covers log types not listed here, and each listed type sets
            // both the help ID and the topic. The two transaction types share one page.
            string topicId = "Help Page: eATM tManager Overview, accessed from ATM Overview";

            switch (m_log.LogType)
            {
                case LogType.AUDIT:
                    selectedContent = ContextIDs.Audit_Log;
                    topicId = "Help Page: Audit Log, accessed from Audit Log Viewer";
                    break;
                case LogType.SYSTEM:
                    selectedContent = ContextIDs.System_Log;
                    topicId = "Help Page: System Log, accessed from System Log Viewer";
                    break;
                case LogType.TX_TRIGGER:
                case LogType.TX_ENDPOINT:
                    selectedContent = ContextIDs.Transaction_Log;
                    topicId = "Help Page: Transaction Log, accessed from Transaction Log Viewer";
                    break;
                default:
                    selectedContent = ContextIDs.ATM_Overview;
                    break;
            }

            Help.ShowContextHelp(Application.Current.MainWindow, selectedContent);

            // After the help is shown, the topic text is sent as an AUDIT LogMessageEditCommand
            // through the edit handler, tagged with the current config version.
            LogMessageEditCommand command = new LogMessageEditCommand(
                m_config.ConfigVersion, LogType.AUDIT, topicId);

            m_editHandler.ExecuteCommand(
                command, null, Dispatcher, null);

        }

        private void CopyCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Otherwise CanExecute keeps its default, so Copy is offered only while a row is
            // selected.
            if (logItems.SelectedItem != null)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void CopyCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            IEnumerable<LogEntry> entries = logItems.SelectedItems.Cast<LogEntry>();
            // Copied rows follow LogOrder in the log's own direction, not the on-screen sort or
            // the order in which rows were selected.
            if (IsLogOrderAscending)
            {
                entries = entries.OrderBy(entry => entry.LogOrder);
            }
            else
            {
                entries = entries.OrderByDescending(entry => entry.LogOrder);
            }
            foreach (LogEntry entry in entries)
            {
                builder.AppendLine(entry.Export());
            }
            Clipboard.SetText(builder.ToString());
        }

        private void Details_Click(object sender, RoutedEventArgs e)
        {
            // Sets up the same pane as a double click, for the one selected entry.
            // ContextMenu_Opened enables this item only when exactly one row is selected.
            LogEntry entry = logItems.SelectedItem as LogEntry;
            if (entry != null)
            {
                ViewPane pane = new ViewPane();
                pane.Style = Application.Current.FindResource("TransientPane") as Style;
                pane.CanResize = true;
                pane.Serialize = false; // since it's a transient pane, it should not exist once it's closed

                var sysEntry = entry as SystemLogEntry;
                if (sysEntry != null && sysEntry.WindowsEvent)
                {
                    pane.Width = 320;
                    var winEventView = new WindowsEventControl();
                    pane.Content = winEventView;
                    winEventView.Host = pane;
                    winEventView.DataContext = entry;
                }
                else
                {
                    pane.Width = 700;
                    var itemControl = new LogItemControl();
                    pane.Content = itemControl;
                    itemControl.Host = pane;
                    itemControl.DataContext = entry;
                }
                pane.HorizontalAlignment = HorizontalAlignment.Center;
                pane.VerticalAlignment = VerticalAlignment.Center;

                m_openOp(pane, true);
                Host.OpenModalChild(pane);
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            detailsItem.IsEnabled = (logItems.SelectedItems.Count == 1);           
        }        

        #region IKeyContent Members

        public string[] GetKeyContent()
        {
            // The log name is the key content for this view.
            return new string[] { m_log.Name };
        }

        #endregion

        #region IKeyContent Members


        public static string[] CreateKeyContent(LogType type, string path)
        {
            // Static form of the key, built from type and path through Log.GenerateLogName rather
            // than from a live Log.
            return new string[] { Log.GenerateLogName(type, path) };
        }

        #endregion

        #region IXmlConvertable Members


        public void Import(XmlElement elem)
        {
            try
            {
                // Reads the attributes that Export writes. Unlike InitializeContent, no config or
                // edit handler is set here, and the comm client is whatever InitializeConnection
                // stored earlier. Any failure, including an unknown log type name, is rethrown as
                // XmlException with the original as its inner exception.
                LogType type = (LogType)LogType.Parse(typeof(LogType), elem.GetAttribute("LogType"));
                string path = elem.GetAttribute("Log");
                m_log = new Log(type, path, true);
                m_log.ListFilesStarted += new EventHandler(LogListFilesStarted);
                m_log.ListFilesCompleted += new EventHandler<ListFilesEventArgs>(LogListFilesCompleted);
                m_log.DownloadFileStarted += new EventHandler(LogDownloadFileStarted);
                m_log.DownloadFileCompleted += new EventHandler<DownloadEntriesEventArgs>(LogDownloadFileCompleted);
                InitType(type);

                m_log.Dispatcher = this.Dispatcher;
                m_log.InitComm(m_client);
                if (m_log.LogType == LogType.SYSTEM)
                {
                    ReadSystemLog();
                }

                m_log.ListLogFiles();
            }
            catch (Exception e)
            {
                throw new XmlException("Unexpected XML format at LogContent.Import(XmlElement)", e);
            }
        }

        private void ReadSystemLog()
        {
            // Sends the request with SendCommandAsync, passing this control's Dispatcher along
            // with EventLogRead as the callback for the response.
            ReadEventLogCommand command = new ReadEventLogCommand(ReadEventLogCommand.DefaultAllowedSources);
            m_client.SendCommandAsync(command, null, this.EventLogRead, this.Dispatcher);
        }
        #endregion
    
        
        private void RefreshButton_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
