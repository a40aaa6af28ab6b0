/*
 * Wraps a file download from an appliance in a cancellable operation that reports progress and
 * ends with a status result. Each constructor picks a download handler, stores an optional save
 * callback and registers an operation whose work function is DoDownload. DoDownload records the
 * requested file, starts the handler's asynchronous download and turns cancellation, a fault or
 * success into a StatusResult. On success the stream is published through Data and handed to the
 * save callback. File and Data raise change notifications so bindings follow the latest download,
 * and the parameterless Start uses the File last recorded.
 */
namespace SELLELIN.AppliancePluginLibrary.Appliance
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using SELLELIN.Tools;
    using SELLELIN.Tools.DataStructures;
    using SELLELIN.Tools.ProgressNamespace;
    using SELLELIN.Tools.Tasking;
    using SELLELIN.valreNo.CommBase;

    public class DownloadOperation : OperationWithStatus<FileDetails>
    {
        #region Arguments
        /// <summary>
        /// Event args are built once per class, so the setters raise notifications without
        /// rebuilding them.
        /// </summary>
        private static PropertyChangedEventArgs _fileArgs = ObservableHelper.CreateArgs<DownloadOperation>(x => x.File);
        private static PropertyChangedEventArgs _dataArgs = ObservableHelper.CreateArgs<DownloadOperation>(x => x.Data);
        #endregion
        #region File property variables
        private FileDetails m_file;
        #endregion
        #region Data property variables
        private Stream m_data;
        #endregion

        private DownloadFileHandler m_handler;
        /// <summary>
        /// Optional; when null the downloaded stream is only kept in Data.
        /// </summary>
        private Action<Stream> m_save;

        public DownloadOperation(object owner, DownloadFileHandler handler, Action<Stream> saveStream = null, bool cancelAndReplace = true)
        {
            m_handler = handler;
            m_save = saveStream;
            var operation = CreateOperation(owner, cancelAndReplace);
            SetOperation(operation);
        }
        public DownloadOperation(object owner, IAppliance app, DownloadType type, Action<Stream> saveStream = null, bool cancelAndReplace = true)
        {
            // The handler is built from the appliance's communication object and the requested
            // download type.
            m_handler = new DownloadFileHandler(app.Comm, type);
            m_save = saveStream;
            var operation = CreateOperation(owner, cancelAndReplace);
            SetOperation(operation);
        }
        private OperationWithProgress<FileDetails, StatusResult, IProgressPercentage> CreateOperation(object owner, bool cancelAndReplace)
        {
            // With cancelAndReplace a new start while one is running uses CancelAndReplace;
            // otherwise the Ignore mode is chosen.
            DuplicateProcessMode mode = cancelAndReplace ? DuplicateProcessMode.CancelAndReplace : DuplicateProcessMode.Ignore;
            var operation = new OperationWithProgress<FileDetails, StatusResult, IProgressPercentage>(new Func<FileDetails, IProgress<FileProgress>, CancellationToken, Task<StatusResult>>(DoDownload), mode)
            {
                AllowCancellation = true,
                Factory = ServicesContainer.WorkerTasks,
                Owner = owner,
            };
            return operation;
        }
        protected virtual Task<StatusResult> DoDownload(FileDetails file, IProgress<FileProgress> progress, CancellationToken cancellation)
        {
            // Set before downloading, so bindings show the current file and Start() without
            // arguments can repeat it.
            File = file;
            Task<Stream> downloadTask = m_handler.DownloadFileAsync(file, cancellation, progress);
            // The continuation runs however the download ends; cancellation is checked before
            // faults.
            return downloadTask.ContinueWith<StatusResult>(task =>
            {
                if (task.IsCanceled)
                {
                    return new StatusResult(StatusResult.Type.Cancelled, "Download was cancelled");
                }
                if (task.IsFaulted)
                {
                    // The task's exception is turned into text with lines separated by
                    // Environment.NewLine and appended to the failure message.
                    string err = task.Exception.FlattenAndGenerateMessage(Environment.NewLine);
                    return new StatusResult(StatusResult.Type.Failure, "Download failed. " + err);
                }
                // Result is read only after cancellation and faults are ruled out, so reading it
                // does not throw here.
                Data = task.Result;
                if (m_save != null)
                {
                    // The callback receives the same stream instance that Data now holds; nothing
                    // here rewinds it.
                    m_save(Data);
                }
                return new StatusResult(StatusResult.Type.Success, "Download completed");
            });
        }

        #region File property
        public FileDetails File
        {
            get
            {
                return m_file;
            }
            set
            {
                // A notification is raised only when the new value differs from the stored one.
                if (m_file != value)
                {
                    m_file = value;
                    RaisePropertyChanged(_fileArgs);
                }
            }
        }
        #endregion
        #region Data property
        public Stream Data
		{
            get
            {
                return m_data;
            }
            set
            {
                if (m_data != value)
                {
                    m_data = value;
                    RaisePropertyChanged(_dataArgs);
                }
            }
        }
        #endregion

        public Task<StatusResult> Start()
        {
            // Before any download has run, File is still unset, so this passes whatever File holds
            // at that moment.
            return Start(File);
        }
    }
}
