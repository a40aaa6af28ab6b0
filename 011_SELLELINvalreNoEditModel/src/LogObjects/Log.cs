using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using System.Windows.Threading;

namespace SELLELIN.valreNo.EditModel.LogObjects
{
    /// <summary>
    /// Holds one log's files and entries: lists the appliance files matching the log name,
    /// downloads one by index and parses it into entries, raising started/completed events around
    /// each step.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Applied to the downloader in InitComm, so each log download is tried up to this many
        /// times, LOG_RETRY_DELAY apart.
        /// </summary>
        public const int LOG_RETRIES = 5;
        public static readonly TimeSpan LOG_RETRY_DELAY = TimeSpan.FromMilliseconds(50);

        /// <summary> Communication client used for communicating with appliance. May be null if not imported from file </summary>
        private ICommClient commClient;
        private DownloadFileHandler m_downloader;
        /// <summary>
        /// -1 means no file is selected; DownloadLog sets it to the requested index before the
        /// download starts.
        /// </summary>
        private int currentFile = -1;
        private string m_name;
        private LogType m_type;

        /// <summary> Occurs when a list of files starts. </summary>
        public event EventHandler ListFilesStarted;
        private bool listing = false;
        /// <summary> Occurs when a list of files completes. </summary>
        public event EventHandler<ListFilesEventArgs> ListFilesCompleted;

        /// <summary> True when retrieving a list of log files </summary>
        public bool ListingFiles { get { return listing; } }

        private FileDetails[] files;

        /// <summary> Returns an array of log files which are available from the appliance or null if they have not yet been listed. </summary>
        public IList<FileDetails> LogFiles { get { return files; } }

        /// <summary> Returns true if the files have been listed, false otherwise </summary>
        public bool FilesListed { get { return files != null; } }


        /// <summary> Occurs when the log file starts downloading. </summary>
        public event EventHandler DownloadFileStarted;
        private bool downloading = false;
        /// <summary> Occurs when a log file is completely downloaded. </summary>
        public event EventHandler<DownloadEntriesEventArgs> DownloadFileCompleted;
        
        /// <summary> Returns true while the log is being downloaded </summary>
        public bool DownloadingFile { get { return downloading; } }
        public int DownloadedFile { get { return currentFile; } }

        /// <summary> Returns true if the log has been downloaded, false otherwise </summary>
        public bool FileDownloaded { get { return entries != null; } }

        private LogEntry[] entries;

        /// <summary> Returns an array of log entries which were imported from the downloaded log or null if the log hasn't been downloaded or imported yet </summary>
        public IList<LogEntry> LogEntries => entries;
        public string Name => m_name;
        public LogType LogType => m_type;
        /// <summary>
        /// True only after InitComm has run; the import constructors never create a downloader.
        /// </summary>
        public bool IsCommInit //indicates that this log is for an uploaded/downloaded file or a local log
        {
            get { return m_downloader != null; }
        }

        /// <summary> Constructs a new log object for an audit or system log which was imported from a local file </summary>
        /// <param name="type">Either LogType.AUDIT or LogType.SYSTEM</param>
        /// <param name="path">The file path where the log was saved (used to deduce the name of the file)</param>
        public Log(LogType type, string path)
        {
            m_type = type;
            m_name = GenerateLogName(path);
        }

        /// <summary> Constructs a new log object for a log which was imported from a local file</summary>
        /// <param name="type">The file type</param>
        /// <param name="name">The file name</param>
        /// <param name="import">ignored parameter used only to resolve constructor signature</param>
        public Log(LogType type, string name, bool import)
        {
            m_type = type;
            m_name = name;
        }

        /// <summary> Constructs a new log object for an appliance log</summary>
        /// <param name="comm"> The communication client </param>
        /// <param name="type">The file type</param>
        /// <param name="path">The file path where the log is located on the appliance(used to deduce the name of the file)</param>
        public Log(ICommClient comm, LogType type, string path)
        {
            InitComm(comm);
            m_type = type;
            m_name = GenerateLogName(path);

        }

        /// <summary>
        /// Same as the appliance constructor, but the dispatcher passed here is handed to every
        /// async send and download, so callbacks run on it.
        /// </summary>
        public Log(ICommClient comm, LogType type, string path, Dispatcher disp)
        {
            InitComm(comm);
            m_type = type;
            m_name = GenerateLogName(path);

            Dispatcher = disp;
        }

        /// <summary>
        /// Must be called before ListLogFiles, ClearLogEntries or DownloadLog; those use commClient
        /// and m_downloader without a null check.
        /// </summary>
        public void InitComm(ICommClient comm)
        {
            this.commClient = comm;
            m_downloader = new DownloadFileHandler(comm, true);
            m_downloader.Retries = LOG_RETRIES;
            m_downloader.RetryDelay = LOG_RETRY_DELAY;
        }

        /// <summary>
        /// Clears the list of log files on the appliance.
        /// </summary>
        public void ClearLogFiles()
        {
            ClearLogEntries();
            listing = false;
            files = null;
        }

        /// <summary> Lists all of the log files corresponding to this log (possibility more than one file per log). </summary>
        public void ListLogFiles()
        {
            // The pattern is the log name plus a wildcard, so rolled-over copies such as a name
            // ending ".2" are listed with the current file.
            ListFilesCommand c = new ListFilesCommand("logs", true, m_name + "*");
            listing = true;
            var tmp = ListFilesStarted;
            if (tmp != null)
            {
                tmp(this, new EventArgs());
            }
            // LogFilesListed runs when the response arrives, on Dispatcher when one is set.
            commClient.SendCommandAsync(c, null, this.LogFilesListed, Dispatcher);
        }

        /// <summary>
        /// Any response that is not a ListFilesResponse still completes with an empty file array
        /// and a count of zero.
        /// </summary>
        private void LogFilesListed(CommandResponse resp, object contextObj)
        {
            var filesList = new List<FileDetails>();
            var filesListed = resp as ListFilesResponse;
            if (filesListed != null)
            {
                // A fresh listing replaces the old one, and ClearLogFiles also drops any
                // downloaded entries and aborts a running download.
                if (FilesListed)
                {
                    ClearLogFiles();
                }
                foreach (var file in filesListed.Files)
                {
                    // The names come back without the folder; the prefix makes them the paths used
                    // later for the download.
                    file.FileName = "logs\\" + file.FileName;
                    var rolloverNum = GetFileNum(file.FileName);
                    int index = 0;
                    // Insertion sort with the highest rollover number first, e.g. names ending .3,
                    // .1 and no number come out as .3, .1, then the unnumbered file (0) last.
                    while(index < filesList.Count && GetFileNum(filesList[index].FileName) > rolloverNum)
                    {
                        index++;
                    }
                    filesList.Insert(index, file);
                }
            }

            files = filesList.ToArray();
            listing = false;

            var tmp = ListFilesCompleted;
            if (tmp != null)
            {
                tmp(this, new ListFilesEventArgs(filesList.Count));
            }
        }

        /// <summary> Gets the log rollover number from the log file name. </summary>
        /// <param name="fileName"> Name of the file. </param>
        /// <returns> The log rollover number, or zero if it does not exist. </returns>
        private int GetFileNum(string fileName)
        {
            // With no dot, LastIndexOf gives -1, so the whole name is parsed and fails; a name
            // like "SystemLog.log" gives "log", which also yields 0.
            int numIndex = fileName.LastIndexOf('.');
            int rolloverNum;
            if (!int.TryParse(fileName.Substring(numIndex + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out rolloverNum))
            {
                return 0;
            }
            return rolloverNum;
        }

        /// <summary> Clears the downloaded log entries. </summary>
        public void ClearLogEntries()
        {
            if(m_downloader.IsDownloading)
            {
                // The abort callback runs ClearLogEntries again once the downloader stops, so the
                // state below is reset after the abort finishes.
                m_downloader.Abort(this.ClearLogEntries);
            }

            downloading = false;
            currentFile = -1;
            entries = null;
        }

        /// <summary> Downloads the log file corresponding to the specified index. </summary>
        /// <param name="index">Associated index from the list of files that were returned from ListLogFiles().</param>
        public void DownloadLog(int index)
        {
            // Indexes outside the listed files, or a call before listing, throw instead of
            // starting a download.
            if (FilesListed && index >= 0 && index < files.Length)
            {
                downloading = true;
                currentFile = index;
                var tmp = DownloadFileStarted;
                if (tmp != null)
                {
                    tmp(this, EventArgs.Empty);
                }

                // Only one download at a time: a running one is aborted first and the new one
                // starts from the abort callback.
                if (m_downloader.IsDownloading)
                {
                    m_downloader.Abort(this.DownloadCurrentLog);
                }
                else
                {
                    DownloadCurrentLog();
                }
            }
            else
            {
                throw new IndexOutOfRangeException("index");
            }
        }

        private void DownloadCurrentLog()
        {
            m_downloader.DownloadFileAsync(files[currentFile], LogFileDownloaded, Dispatcher, null);
        }

        /// <summary>
        /// A null or empty stream leaves entries unchanged but still raises DownloadFileCompleted
        /// with a count of zero.
        /// </summary>
        private void LogFileDownloaded(Stream logContent, object contextObject)
        {
            // An empty file gives null; a stream of unparsable lines gives an empty list.
            var impEntries = ImportLog(logContent);
            downloading = false;
            if (impEntries != null)
            {
                entries = impEntries.ToArray();
                var tmp = DownloadFileCompleted;
                if(tmp != null)
                {
                    tmp(this, new DownloadEntriesEventArgs(impEntries.Count, currentFile, files[currentFile]));
                }
            }
            else
            {
                var tmp = DownloadFileCompleted;
                if (tmp != null)
                {
                    tmp(this, new DownloadEntriesEventArgs(0, currentFile, files[currentFile]));
                }
            }
        }

        /// <summary>
        /// Groups lines into entries: a line whose first word parses as a date starts a new entry,
        /// and lines that do not are continuation lines of the one before.
        /// </summary>
        private List<LogEntry> ImportLog(Stream logContent)
        {
            var ret = new List<LogEntry>();
            if (logContent != null)
            {
                int logOrder = 0;
                StreamReader sr = new StreamReader(logContent);
                List<string> lines = new List<string>();
                string previous = sr.ReadLine();
                if(previous == null)
                {
                    return null;
                }
                lines.Add(previous);
                previous = sr.ReadLine();
                while(previous != null)
                {
                    DateTime timestamp;
                    // Only the date part is tested here; the full timestamp format is checked by
                    // the entry constructors, whose parse errors drop that entry.
                    if (DateTime.TryParse(previous.Split(' ')[0], CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out timestamp))
                    {
                        try
                        {
                            var entry = GenerateLogEntry(lines);
                            entry.LogOrder = logOrder++;
                            // Inserting at the front makes the list newest first, while LogOrder
                            // keeps the file order: the first entry in the file gets 0.
                            ret.Insert(0, entry);
                        }
                        catch(ArgumentException)
                        {
                            //do nothing, we want to discard log entries that don't match the format 
                        }
                        catch(OverflowException)
                        {
                            //do nothing, we want to discard log entries that don't match the format
                        }
                        catch(FormatException)
                        {
                            //do nothing, we want to discard log entries that don't match the format
                        }
                        // Cleared even when the entry was dropped, so bad lines never spill into
                        // the next entry.
                        lines.Clear();
                    }
                    lines.Add(previous);
                    previous = sr.ReadLine();
                }


                // The last entry has no following date line to close it, so it is built here after
                // the read loop.
                try
                {
                    var entry = GenerateLogEntry(lines);
                    entry.LogOrder = logOrder;
                    ret.Insert(0, entry);
                }
                catch (ArgumentException)
                {
                    //do nothing, we want to discard log entries that don't match the format
                }
                catch (OverflowException)
                {
                    //do nothing, we want to discard log entries that don't match the format
                }
                catch (FormatException)
                {
                    //do nothing, we want to discard log entries that don't match the format
                }
            }
            return ret;
        }

        private LogEntry GenerateLogEntry(List<string> data)
        {
            switch (LogType)
            {
                case LogType.SYSTEM:
                    return new SystemLogEntry(data);
                case LogType.TX_ENDPOINT:
                    return new EndpointLogEntry(data);
                default: //all other log types use the base class or become a base class
                    return new LogEntry(data);
            }
        }

        private string GenerateLogName(string path)
        {
            return GenerateLogName(LogType, path);
        }

        /// <summary>
        /// Audit and system logs have fixed names. For other types the path must have at least four
        /// backslash-separated parts, e.g. "a\\B\\C\\D" gives "B.C.DTxLog.log"; fewer parts throw
        /// ArgumentException.
        /// </summary>
        public static string GenerateLogName(LogType type, string path)
        {
            switch (type)
            {
                case LogType.AUDIT:
                    return "AuditLog.log";
                case LogType.SYSTEM:
                    return "SystemLog.log";
                default: //transmit and receive logs
                    string[] splitPath = path.Split('\\');
                    if (splitPath.Length < 4)
                    {
                        throw new ArgumentException("Path is not formatted correctly.");
                    }
                    return splitPath[1] + "." + splitPath[2] + "." + splitPath[3] + "TxLog.log";
            }
        }
        public Dispatcher Dispatcher { get; set; }
    }
}
