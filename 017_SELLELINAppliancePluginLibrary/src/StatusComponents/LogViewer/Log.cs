using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer.LogInstances;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    /// <summary>
    /// One appliance log (the IAppliance form of the EditModel's Log): lists the appliance files of
    /// the log instance, downloads one and parses it with the instance into entries. LogFiles and
    /// LogEntries raise PropertyChanged when they change (from a worker thread).
    /// </summary>
    public class Log : ObservableObject
    {
        /// <summary>
        /// Each log download is tried up to this many times, LOG_RETRY_DELAY apart.
        /// </summary>
        public const int LOG_RETRIES = 5;
        public static readonly TimeSpan LOG_RETRY_DELAY = TimeSpan.FromMilliseconds(50);

        private static readonly PropertyChangedEventArgs _logFilesArgs = ObservableHelper.CreateArgs<Log>(x => x.LogFiles);
        private static readonly PropertyChangedEventArgs _logEntriesArgs = ObservableHelper.CreateArgs<Log>(x => x.LogEntries);

        private readonly IAppliance m_appliance;
        private readonly DownloadFileHandler m_downloader;
        private IList<FileDetails> m_files;
        private IList<LogEntry> m_entries;
        private CancellationTokenSource m_download;

        public Log(IAppliance appliance, string name, ILogInstance instance)
        {
            m_appliance = appliance;
            LogType = name;
            Instance = instance;
            m_downloader = new DownloadFileHandler(appliance.Comm, DownloadType.LogFile)
            {
                Retries = LOG_RETRIES,
                RetryDelay = LOG_RETRY_DELAY,
                RavenLogFile = IsRaven
            };
        }

        /// <summary> Type of the log (e.g. SYSTEM, AUDIT). </summary>
        public string LogType { get; private set; }

        /// <summary> Where the log lives on the appliance and how it is parsed. </summary>
        public ILogInstance Instance { get; private set; }

        /// <summary> The log files on the appliance, or null when they have not been listed. </summary>
        public IList<FileDetails> LogFiles
        {
            get { return m_files; }
            private set
            {
                m_files = value;
                RaisePropertyChanged(_logFilesArgs);
            }
        }

        /// <summary> The entries of the downloaded file, or null. </summary>
        public IList<LogEntry> LogEntries
        {
            get { return m_entries; }
            private set
            {
                m_entries = value;
                RaisePropertyChanged(_logEntriesArgs);
            }
        }

        private bool IsRaven
        {
            get { return Instance is RavenSystemLogInstance || Instance is RavenAuditLogInstance; }
        }

        /// <summary> Forgets the listed files and the downloaded entries. </summary>
        public void ClearLogFiles()
        {
            ClearLogEntries();
            LogFiles = null;
        }

        /// <summary> Lists the files of this log on the appliance; LogFiles changes when the list arrives. </summary>
        public Task StartListLogFiles()
        {
            ListFilesCommand cmd;
            if (IsRaven)
            {
                cmd = new ListFilesCommand(Instance.LogLocation, true, Instance.LogPattern,
                    Instance is RavenAuditLogInstance ? ListFilesCommand.ELogFileType.RavenAuditLog : ListFilesCommand.ELogFileType.RavenSystemLog);
            }
            else
            {
                cmd = new ListFilesCommand(Instance.LogLocation, true, Instance.LogPattern);
            }

            return m_appliance.Comm.SendCommand(cmd).ContinueWith(task =>
            {
                var files = new List<FileDetails>();
                var listed = task.Status == TaskStatus.RanToCompletion ? task.Result as ListFilesResponse : null;
                if (listed != null && listed.Files != null)
                {
                    foreach (var file in listed.Files)
                    {
                        // The names come back without the folder; the prefix makes them the paths
                        // used for the download.
                        if (!IsRaven)
                        {
                            file.FileName = Instance.LogLocation + "\\" + file.FileName;
                        }
                        int rolloverNum = GetFileNum(file.FileName);
                        int index = 0;
                        // Highest rollover number first, the current file (no number) last.
                        while (index < files.Count && GetFileNum(files[index].FileName) > rolloverNum)
                        {
                            index++;
                        }
                        files.Insert(index, file);
                    }
                }
                LogFiles = files;
            });
        }

        /// <summary> Gets the log rollover number from the log file name, or zero. </summary>
        private static int GetFileNum(string fileName)
        {
            int numIndex = fileName.LastIndexOf('.');
            int rolloverNum;
            if (!int.TryParse(fileName.Substring(numIndex + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out rolloverNum))
            {
                return 0;
            }
            return rolloverNum;
        }

        /// <summary> Stops a running download and drops the entries. </summary>
        public void ClearLogEntries()
        {
            var download = Interlocked.Exchange(ref m_download, null);
            if (download != null)
            {
                download.Cancel();
            }
            LogEntries = null;
        }

        /// <summary> Downloads one of the listed files (a running download is stopped first); LogEntries changes when it is parsed. </summary>
        public Task DownloadLog(FileDetails file)
        {
            ClearLogEntries();
            var download = new CancellationTokenSource();
            m_download = download;

            return m_downloader.DownloadFileAsync(file, download.Token).ContinueWith(task =>
            {
                if (download.IsCancellationRequested || task.Status != TaskStatus.RanToCompletion)
                {
                    return;
                }
                var entries = Instance.Import(task.Result);
                LogEntries = entries == null ? new List<LogEntry>() : entries.ToList();
            });
        }
    }
}
