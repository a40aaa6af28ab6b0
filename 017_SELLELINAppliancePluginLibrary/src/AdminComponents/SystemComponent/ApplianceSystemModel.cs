/*
 * Backs up and restores an appliance from an admin screen, and restarts or shuts it down. A
 * configuration backup takes one of two routes. Over HTTP the file bytes come back in the reply.
 * Otherwise the appliance is asked to build a config file, which is then downloaded. Either way
 * the user then picks where to save it. A full appliance backup deletes and recreates a fixed
 * remote file, downloads it and saves it. Its callbacks share one TaskCompletionSource field,
 * which each new backup replaces. A restore runs as one blocking sequence on a worker thread: pick
 * a local file, confirm and clear the remote work copy, upload it, run the restore command, then
 * delete the remote copy.
 */
#region Using Directives

using System;
using System.Linq;
using System.Threading;
using MvvmPearls.Threading;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using UITools.Utilities;
using FileDialogProperties = UITools.Utilities.FileDialogUtility.FileDialogProperties;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using System.IO;
using SELLELIN.Tools;
using System.Threading.Tasks;

#endregion // Using Directives

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent
{
    /// <summary>
    /// Backups return tasks that finish inside continuations, while restore blocks its worker
    /// thread on each CommandOperation in turn and sends every dialog to the UI thread.
    /// </summary>
    public class ApplianceSystemModel
    {
        /// <summary>
        /// Remote name used at every step of the full appliance backup: it is deleted, recreated,
        /// sized by GetFileLength and then downloaded.
        /// </summary>
        public const string BACKUP_FILE = "appliance.bak";
        public static readonly TimeSpan MAX_RESPONSE_DELAY = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Supplies Comm for every command, plus Name and ApplianceDocumentPath for local backup
        /// paths and file names.
        /// </summary>
        private IAppliance m_appliance;
        /// <summary>
        /// The task handed back by DoBackupAppliance; the send, download and save callbacks each
        /// complete it. Each call to DoBackupAppliance replaces it, so the callbacks complete
        /// whichever instance is current when they run.
        /// </summary>
        private TaskCompletionSource<StatusResult> m_applianceBackupTask;
        /// <summary>
        /// Progress sink handed to the backup file download in CreateBackupFinished; each
        /// DoBackupAppliance call creates a new one.
        /// </summary>
        private ProgressReporter<FileProgress> m_applianceBackupReporter;
        private CancellationTokenSource m_restoreTimeout;

        /// <summary>
        /// The constructor only builds the five operations; nothing runs until one of them is
        /// started.
        /// </summary>
        public ApplianceSystemModel(IAppliance appliance)
        {
            m_appliance = appliance;

            // Wraps DoBackupConfig so it runs on the WorkerTasks factory with cancellation turned
            // off; the inner wrapper's result feeds the outer status operation.
            BackupConfigOperation = new OperationWithStatus(new OperationWithProgress<StatusResult, IProgressPercentage>(DoBackupConfig, DuplicateProcessMode.Ignore)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
                AllowCancellation = false,
            })
            {
                Description = "Saving a configuration backup...",
            };

            // Same wiring as the config backup, but DoBackupAppliance returns the
            // TaskCompletionSource task, so the operation ends only when a continuation sets that
            // result.
            BackupAppliance = new OperationWithStatus(new OperationWithProgress<StatusResult, IProgressPercentage>(DoBackupAppliance, DuplicateProcessMode.Ignore)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
                AllowCancellation = false,
            })
            {
                Description = "Saving an appliance backup...",
            };

            // DoRestore returns a StatusResult directly rather than a Task, so the worker thread
            // stays busy for the whole restore, including every dialog it sends to the UI thread.
            Restore = new OperationWithStatus(new OperationWithProgress<StatusResult, IProgressPercentage>(DoRestore, DuplicateProcessMode.Ignore)
            {
                Factory = ServicesContainer.WorkerTasks,
                Owner = this,
                AllowCancellation = false,
            })
            {
                Description = "Restoring backup...",
            };

            // The factory builds a new ShutdownCommand(true) each time; the descriptions below
            // treat true as a restart request.
            Restart = new CommandOperation(this, appliance.Comm, () =>
            {
                return new ShutdownCommand(true);
            })
            {
                Description = "Restarting the appliance...",
                OperationDescription = new CommandOperationDescription()
                {
                    RestartRequest = "Are you sure you want to restart the appliance?",
                    RestartRequestCaption = "Restart requested",
                    RestartReason = "Restarting appliance...",
                    CancelledMessage = "Appliance restart was cancelled",
                    SuccessMessage = "Appliance is being restarted.",
                    ErrorMessage = "Failed to initiate appliance restart. ",
                }
            };

            // ShutdownCommand(false) is the shutdown counterpart; HandleShutdown turns its
            // response into the final status.
            Shutdown = new CommandOperation(this, appliance.Comm, () =>
            {
                return new ShutdownCommand(false);
            }
            , HandleShutdown, null, DuplicateProcessMode.Ignore)
            {
                Description = "Shutting down the appliance...",
            };
        }

        /// <summary>
        /// Does not inspect the response: it always leaves the appliance's pages, starts a
        /// disconnect and reports success.
        /// </summary>
        public StatusResult HandleShutdown(CommandResponse response)
        {
            // Navigates to the root before disconnecting, so the appliance's screens are no longer
            // shown once the link goes away.
            NavigationUtility.Navigate(ServicesContainer.Navigation, "\\");
            m_appliance.Disconnect.Start();
            return new StatusResult(StatusResult.Type.Success, "Appliance shutdown");
        }

        public OperationWithStatus BackupConfigOperation
        {
            get;
            private set;
        }

        public OperationWithStatus BackupAppliance
        {
            get;
            private set;
        }

        public OperationWithStatus Restore
        {
            get;
            private set;
        }

        public CommandOperation Restart
        {
            get;
            private set;
        }

        public CommandOperation Shutdown
        {
            get;
            private set;
        }

        private Task<StatusResult> DoBackupConfig(IProgress<FileProgress> progress, CancellationToken cancellation)
        {
            // HTTP appliances return the config file in the reply, while other links first need
            // the appliance to create a file that is then downloaded.
            if (m_appliance.Comm.IsHTTPClient())
            {
                GetConfigCommand cmd = new GetConfigCommand();
                // Both branches send through the same Comm.Send call; only the command type and
                // the handling of its reply differ.
                Task<DataResult<CommandResponse>> task = m_appliance.Comm.Send(cmd, cancellation, false);
                // FromCurrentSynchronizationContext throws when no SynchronizationContext is
                // current, so this method must run where one exists. It is also why
                // DownloadConfigFileComplete can open its dialog without moving to the UI thread.
                return task.ContinueWith(c =>
                {
                    if (c.Result.Error)
                    {
                        return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "An error occurred while backing up the configuration. " + c.Result.Detail));
                    }
                    else if (c.Result.Cancelled)
                    {
                        return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Canceled, "Configuration backup was cancelled"));
                    }
                    else
                    {
                        // Any reply data that is not a DownloadFileResponse falls to the error
                        // branch below and reports the reply's Detail.
                        DownloadFileResponse resp = c.Result.Data as DownloadFileResponse;
                        if (resp != null)
                        {
                            // The returned bytes are wrapped in a MemoryStream so both branches
                            // can hand a Stream to DownloadConfigFileComplete.
                            Stream stream = new MemoryStream(resp.Data);
                            return DownloadConfigFileComplete(stream);
                        }
                        else
                        {
                            return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "An error occurred while backing up the configuration. " + c.Result.Detail));
                        }
                    }
                },
                cancellation, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
            }
            else
            {
                // Asks the appliance to build a file of its current configuration;
                // EnumConfigFinished expects a FileCreatedResponse that names that file.
                CBEnumCommand cmd = new CBEnumCommand(CBEnumCommand.Type.CurrentConfig, null, null, 10000);
                Task<DataResult<CommandResponse>> task = m_appliance.Comm.Send(cmd, cancellation, false);

                return task.ContinueWith(c =>
                    {
                        if (c.Result.Error)
                        {
                            return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "An error occurred while backing up the configuration. " + c.Result.Detail));
                        }
                        else if (c.Result.Cancelled)
                        {
                            return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Canceled, "Configuration backup was cancelled"));
                        }
                        else
                        {
                            // The reply data and the operation's progress and token are passed on
                            // so the download can report progress and be cancelled.
                            return EnumConfigFinished(c.Result.Data, progress, cancellation);
                        }
                    },
                    cancellation, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
            }
        }

        /// <summary>
        /// Only a FileCreatedResponse with FileCreated is treated as success. Any other
        /// response is reported with resp.FailureReason, and resp must not be null at that point.
        /// </summary>
        private Task<StatusResult> EnumConfigFinished(CommandResponse resp, IProgress<FileProgress> progress, CancellationToken token)
        {
            FileCreatedResponse fileResp = resp as FileCreatedResponse;
            if (fileResp != null && resp.Status == CommandResponse.CommandStatus.FileCreated)
            {
                // Downloads the file named in the FileCreatedResponse and reports progress through
                // the operation's own progress object.
                DownloadFileHandler fileHandler = new DownloadFileHandler(m_appliance.Comm, DownloadType.Other);
                Task<Stream> stream = fileHandler.DownloadFileAsync(fileResp.FileDetails, token, progress);
                return stream.ContinueWith(task =>
                {
                    // A faulted or cancelled download is reported through these IsFaulted and
                    // IsCanceled branches.
                    if (task.IsFaulted)
                    {
                        return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "An error occurred while downloading the configuration backup. " + TaskUtility.FlattenAndGenerateMessage(task.Exception, " ")));
                    }
                    else if (task.IsCanceled)
                    {
                        return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Canceled, "Configuration backup was cancelled"));
                    }
                    else
                    {
                        return DownloadConfigFileComplete(task.Result);
                    }
                },
                CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
            }
            else
            {
                return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "Failed to create backup file on the appliance. " + resp.FailureReason));
            }
        }

        /// <summary>
        /// Runs on the captured synchronization context: it opens the save dialog directly and
        /// moves only the disk write to a worker.
        /// </summary>
        private Task<StatusResult> DownloadConfigFileComplete(Stream stream)
        {
            // find a filename for backup
            string filename = m_appliance.Name + "_Config_" + DateTime.Now.ToString("u") + ".config";

            // file names cannot have : or / in them, so replace them with _
            filename = filename.Replace(':', '_');
            // The "u" format uses fixed dashes, so this only matters when the appliance name has a
            // slash. For example, name "Unit/1" gives "Unit_1_Config_yyyy-MM-dd HH_mm_ssZ.config".
            filename = filename.Replace('/', '_');

            // Ensure the backup directory exists
            string path = Path.Combine(m_appliance.ApplianceDocumentPath, "Backup");
            // Has no effect if the folder already exists; the dialog then opens in it.
            Directory.CreateDirectory(path);

            // Configure save file dialog box for config files
            FileDialogProperties prop = new FileDialogProperties()
            {
                CheckFileExists = false,
                InitialDirectory = path,
                Filter = "Configuration Backup Files(*.config)|*.CONFIG",
                DefaultExt = "*.config",
                Title = "Save Configuration Backup",
                FileName = filename,
            };

            // Show save dialog
            filename = FileDialogUtility.ShowSaveFileDialog(prop);
            // A null name means the dialog was dismissed, which falls through to the Canceled
            // result at the end.
            if (filename != null)
            {
                // Save document
                return ServicesContainer.WorkerTasks.StartNew(() =>
                    {
                        try
                        {
                            // Writes the stream the caller passed in, either the MemoryStream from
                            // the HTTP reply or the downloaded stream.
                            FileDialogUtility.SaveFileToDisk(filename, stream);
                            return new StatusResult(StatusResult.Type.Success, "Configuration backup was saved successfully");
                        }
                        catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
                        {
                            // IO and access-denied errors are turned into a StatusResult. Any other
                            // exception faults the returned task.
                            return new StatusResult(StatusResult.Type.Error, "An error occurred while saving the backup file to disc. " + e.Message);
                        }
                    });
            }

            // Reached only when the user closed the dialog without a name; nothing is written to
            // disk.
            return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Canceled, "No filename was selected for the backup file."));
        }


        //===========================================
        //  Appliance Backup
        //===========================================

        private Task<StatusResult> DoBackupAppliance(IProgress<FileProgress> progress, CancellationToken cancellation)
        {
            // Checked before any field is touched, so a null channel leaves the previous backup's
            // task and reporter as they were.
            if (m_appliance.Comm == null)
            {
                return TaskUtility.GenerateTaskWithValue<StatusResult>(new StatusResult(StatusResult.Type.Error, "No communications channel to appliance!"));
            }

            // The TaskCompletionSource and reporter are reset before the send, so the
            // continuations below complete the task that this call returns.
            m_applianceBackupTask = new TaskCompletionSource<StatusResult>();
            m_applianceBackupReporter = new ProgressReporter<FileProgress>();

            // Deleting before creating removes any old backup file first. Because the two run as
            // one composite, a failure in either one shows up in that composite's response.
            CompositeCommand cmd = new CompositeCommand();

            DeleteFileCommand delete = new DeleteFileCommand(BACKUP_FILE);
            cmd.AddCommand(delete);

            CreateBackupCommand create = new CreateBackupCommand(BACKUP_FILE);
            cmd.AddCommand(create);

            Task<DataResult<CommandResponse>> task = m_appliance.Comm.Send(cmd, cancellation, false);
            // A faulted or cancelled send also sets a result on m_applianceBackupTask.
            task.ContinueWith(c =>
            {
                if (c.IsFaulted)
                {
                    m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Error, "An error occurred while backing up the appliance. " + TaskUtility.FlattenAndGenerateMessage(c.Exception, " ")));
                }
                else if (c.IsCanceled)
                {
                    m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Canceled, "The backup was cancelled"));
                }
                else if (c.Result.Error || c.Result.Cancelled)
                {
                    // The DataResult is passed to SetResult on a StatusResult source, so its Error
                    // or Cancelled state becomes the backup's final status.
                    m_applianceBackupTask.SetResult(c.Result);
                }
                else
                {
                    // A completed send with no error hands the composite response on;
                    // CreateBackupFinished must then set the result on every path.
                    CreateBackupFinished(c.Result.Data, cancellation);
                }
            },
            CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Current);

            // The caller waits on this task, which finishes only when one of the SetResult calls
            // in the continuations runs, possibly after a save dialog.
            return m_applianceBackupTask.Task;
        }

        private void CreateBackupFinished(CommandResponse resp, CancellationToken cancellation)
        {
            // A null response or one that was not successful is reported as an error below instead
            // of starting the download.
            if (resp != null && resp.WasSuccessful())
            {
                DownloadFileHandler fileHandler = new DownloadFileHandler(m_appliance.Comm, DownloadType.Other);

                // Blocks on a file listing to get the size; the result is 0 if the file is not
                // listed.
                long length = GetFileLength(BACKUP_FILE);

                // No file details come back from the create command, so they are built locally
                // from the fixed name, the current time and the listed size.
                FileDetails file = new FileDetails(BACKUP_FILE, DateTime.Now, length);

                Task<Stream> stream = fileHandler.DownloadFileAsync(file, cancellation, m_applianceBackupReporter);

                // Exactly one of these three continuations runs, depending on how the download
                // ends. None of them is skipped by the cancellation token.
                stream.ContinueWith(task => DownloadBackupFileComplete(task.Result), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current);
                // These two calls use the overload without a scheduler, so they run on
                // TaskScheduler.Current; the OnlyOn options decide which one runs.
                stream.ContinueWith(task => m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Canceled, "The backup was cancelled")), TaskContinuationOptions.OnlyOnCanceled);
                // task.Exception is an AggregateException, so only its top-level message is added
                // here, unlike the flattened message used for a failed send.
                stream.ContinueWith(task => m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Error, "An error occurred while downloading the backup. " + task.Exception.Message)), TaskContinuationOptions.OnlyOnFaulted);
            }
            else
            {
                // A failed composite is reported by the status of its last response. For example,
                // if the delete succeeds and the create fails, the create's status is shown.
                CompositeCommandResponse compositeResp = resp as CompositeCommandResponse;
                if (compositeResp != null)
                {
                    string msg = "Appliance backup failed.";
                    msg += " Failure response = " + compositeResp.Responses[compositeResp.Responses.Count - 1].Status.ToString();

                    m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Error, msg));
                }
                else
                {
                    m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Error, "An exception occurred while shutting down the appliance. See the system log for more details."));
                }
            }
        }

        // Called from worker thread
        private void DownloadBackupFileComplete(Stream stream)
        {
            // find a filename for backup
            string filename = null;
            // Configure save file dialog box for backup
            FileDialogProperties prop = new FileDialogProperties();
            prop.CheckFileExists = false;
            prop.InitialDirectory = Path.Combine(m_appliance.ApplianceDocumentPath, "Backup");
            Directory.CreateDirectory(prop.InitialDirectory);
            prop.Filter = "Appliance Backup Files(*.bak)|*.BAK";
            prop.DefaultExt = "*.bak";
            prop.Title = "Appliance Backup File Retrieved, Save Appliance Backup";
            string filename2 = m_appliance.Name + "_Appliance_" + DateTime.Now.ToString("u") + ".bak";
            filename2 = filename2.Replace(':', '_');
            filename2 = filename2.Replace('/', '_');
            prop.FileName = filename2;
            // The dialog must run on the UI thread. The null check below reads filename right
            // after this call, so it relies on the dialog having closed by the time the call
            // returns.
            Execute.OnUIThread(() => filename = FileDialogUtility.ShowSaveFileDialog(prop));

            // A null name ends the backup as Canceled; the downloaded data is not written
            // anywhere.
            if (filename != null)
            {
                try
                {
                    // Any exception while saving is reported through m_applianceBackupTask.
                    FileDialogUtility.SaveFileToDisk(filename, stream);
                    // Success is only set after the write returns, so the backup task stays
                    // pending for the whole disk write.
                    m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Success, "Appliance backup created successfully."));
                }
                catch (Exception e)
                {
                    m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Error, e.Message));
                }
            }
            else
            {
                m_applianceBackupTask.SetResult(new StatusResult(StatusResult.Type.Canceled, "User cancelled the backup."));
            }
        }

        //===========================================
        //  Appliance Restore
        //===========================================
        private StatusResult DoRestore(IProgress<FileProgress> progress, CancellationToken cancellation)
        {
            // Returns before any dialog opens, so the user is not asked for a file when there is
            // no channel.
            if (m_appliance.Comm == null)
            {
                return new StatusResult(StatusResult.Type.Error, "No communications channel to appliance!");
            }

            // Opens the file dialog on the UI thread and blocks this worker thread until the user
            // picks a file or closes it.
            string restoreFile = GetRestoreFile();
            if (restoreFile == null)
            {
                return new StatusResult(StatusResult.Type.Canceled, "Restore was cancelled from file dialog.");
            }

            // Get file name in work folder
            string fileName = "work/" + StringUtility.GetFileNameFromPath(restoreFile);

            // Set by IsApplianceFile: true for .bak, false for .config or .xml. It decides the
            // confirmation text, the error messages and the restore path later on.
            bool isApplianceBackup;
            // The extension is checked after the dialog, so a file picked under the dialog's
            // filters can still fail this check.
            if (!IsApplianceFile(restoreFile, out isApplianceBackup))
            {
                return new StatusResult(StatusResult.Type.Error, "You must select a file of the right type. It must have either the *.config or *.bak file extension.");
            }

            // Each stage runs to the end once started, so the token is only checked between
            // stages.
            if (cancellation.IsCancellationRequested)
            {
                return new StatusResult(StatusResult.Type.Canceled, "Cancellation was requested");
            }

            // Prepare the appliance for restore
            StatusResult result = PrepareForRestore(fileName, isApplianceBackup, cancellation);
            // PrepareForRestore has already cleared the remote file when its command fails, so the
            // result is returned as is.
            if (!result.Successful)
            {
                return result;
            }

            if (cancellation.IsCancellationRequested)
            {
                return new StatusResult(StatusResult.Type.Canceled, "Cancellation was requested");
            }

            // Upload the file to the appliance
            result = UploadFile(restoreFile, fileName, isApplianceBackup, cancellation, progress);
            if (!result.Successful)
            {
                // A failed upload may leave a partial file on the appliance, so it is deleted
                // before returning.
                ClearRestore(fileName);
                return result;
            }

            if (cancellation.IsCancellationRequested)
            {
                return new StatusResult(StatusResult.Type.Canceled, "Cancellation was requested");
            }

            // Invoke the appliance to apply the updates
            result = RestoreFile(fileName, isApplianceBackup, cancellation);

            // Runs whatever RestoreFile returns. The restore handlers may already have deleted the
            // same name, and SendDeleteFileCommand does not read any reply, so a second delete
            // changes nothing here.
            ClearRestore(fileName);
            return result;
        }

        private string GetRestoreFile()
        {
            FileDialogProperties prop = new FileDialogProperties();
            // CheckFileExists is true here, unlike the save dialogs, because a restore must read
            // an existing local file.
            prop.CheckFileExists = true;
            prop.InitialDirectory = Path.Combine(m_appliance.ApplianceDocumentPath, "Backup");
            prop.Title = "Select Restore File (Config = xml, Appliance = bak)";
            // The first filter entry accepts both kinds; the other two limit the list to one kind.
            prop.Filter = "All Backup Files(*.bak, *.config)|*.bak;*.config|Appliance Backup Files(*.bak)|*.BAK|Configuration Backup Files(*.config)|*.CONFIG";

            // Creates the Backup folder before the dialog so the initial directory exists.
            Directory.CreateDirectory(prop.InitialDirectory);

            string onFocusString = null;
            // DoRestore runs on a worker thread, so the dialog is sent to the UI thread.
            // onFocusString is filled inside the callback and read after it returns.
            MvvmPearls.Threading.Execute.OnUIThread(() =>
            {
                onFocusString = FileDialogUtility.ShowOpenFileDialog(prop);
            });

            // Null when the dialog was closed without a file; DoRestore treats that as a cancelled
            // restore.
            return onFocusString;
        }

        /// <summary>
        /// Returns whether the extension is one this class can restore, and reports in isAppliance
        /// whether it is a full backup. For example, "a.CONFIG" gives true/false, "a.bak" gives
        /// true/true, and "a.txt" or null gives false/false.
        /// </summary>
        private bool IsApplianceFile(string path, out bool isAppliance)
        {
            if (!string.IsNullOrEmpty(path))
            {
                string ext = Path.GetExtension(path);
                // Path.GetExtension returns an empty string for a name with no extension; that
                // matches no case and falls through to false.
                switch (ext.ToLower())
                {
                    case ".config":
                    case ".xml":
                        isAppliance = false;
                        return true;
                    case ".bak":
                        isAppliance = true;
                        return true;
                }
            }

            isAppliance = false;
            return false;
        }

        private StatusResult PrepareForRestore(string file, bool isAppliance, CancellationToken token)
        {
            string errMsg;
            string restoreMsg;
            // The two kinds differ only in the confirmation text and the failure prefix; the
            // command sent below is the same for both.
            if (isAppliance)
            {
                restoreMsg = "Are you sure you want to restore the appliance?" 
                    + "\n"
                    +                    "All of the current appliance configuration and settings will be completely replaced with the new configuration and settings."
                    + "\n" 
                    + "The appliance will be restarted.";

                errMsg = "Restore appliance failed in preparation.";
            }
            else
            {
                restoreMsg = "The appliance will be halted and the current configuration will be completely replaced with the new configuration.";
                restoreMsg = restoreMsg + "\n" + "\n";
                restoreMsg = restoreMsg + "Are you sure you want to restore the configuration?";

                errMsg = "Restore configuration failed in preparation.";
            }

            // The dialog's default is No, and any answer other than Yes ends the restore as
            // Canceled before anything is sent.
            if (ServicesContainer.MessageBox.Show(restoreMsg, "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) != System.Windows.MessageBoxResult.Yes)
            {
                return new StatusResult(StatusResult.Type.Canceled, "The restore was canceled");
            }

            // Send the restore command to the appliance
            CommandOperation op = new CommandOperation(this, m_appliance.Comm,
                delegate
                {
                    // Deletes any copy of the target work file that is already on the appliance,
                    // so the upload starts from an empty slot.
                    CompositeCommand cmd = new CompositeCommand();
                    cmd.AddCommand(new DeleteFileCommand(file));
                    return cmd;
                },
                //onComplete
                delegate(CommandResponse resp)
                {
                    CompositeCommandResponse compResp = resp as CompositeCommandResponse;
                    if (compResp != null)
                    {
                        // All of the composite's responses must succeed. All returns true on an
                        // empty list, so a composite with no responses counts as success.
                        if (compResp.Responses.All(r => r.WasSuccessful()))
                        {
                            return StatusResult.Success;
                        }
                        else
                        {
                            string msg = errMsg;
                            // As with the backup, the last response's status is reported; here the
                            // composite holds only the delete.
                            msg += " Failure response = " + compResp.Responses[compResp.Responses.Count - 1].Status.ToString();
                            return new StatusResult(StatusResult.Type.Error, msg);
                        }
                    }
                    return new StatusResult(StatusResult.Type.Error, "Response is not correct type, should not happen!");
                },
                null, 
                DuplicateProcessMode.Ignore)
            {
                Description = "Preparing for restore...",
                OperationDescription = new CommandOperationDescription()
                {
                    CancelledMessage = "Restore was cancelled",
                    ErrorMessage = "An error occurred while performing restore. ",
                    SuccessMessage = "Preparation for restore was completed",
                },
            };

            // Start followed by Wait makes this step synchronous on the restore worker thread, so
            // LastResult is final once Wait returns.
            op.Start();
            op.Operation.Wait();

            // A failed preparation clears the work file here, which is why DoRestore returns
            // without clearing it again.
            if (!op.WasSuccessful)
            {
                ClearRestore(file);
            }

            return op.LastResult;
        }

        // Upload the file to the appliance
        private StatusResult UploadFile(string restorePath, string fileName, bool isAppliance, CancellationToken token, IProgress<FileProgress> progress)
        {
            try
            {
                // The upload blocks until it finishes and reports success only as a bool; any
                // failure detail comes through the exceptions below.
                bool success = UploadFileHandler.UploadFile(m_appliance.Comm, restorePath, fileName, token, progress);
                if (success)
                {
                    return new StatusResult(StatusResult.Type.Success, "Uploaded files successfully");
                }
                else
                {
                    return new StatusResult(StatusResult.Type.Error, "Failed to upload files");
                }
            }
            catch (AggregateException ex)
            {
                // Flattening exposes exceptions nested in inner AggregateExceptions, so the type
                // checks below see all of them.
                ex = ex.Flatten();
                // A lost connection is checked first, so it takes precedence when the same
                // aggregate also holds a cancellation.
                if (ex.InnerExceptions.Any(e => e is RequestAbortedException))
                {
                    return new StatusResult(StatusResult.Type.Error, "Connection to the appliance was lost during restore.");
                }
                else if (ex.InnerExceptions.Any(e => e is OperationCanceledException))
                {
                    return new StatusResult(StatusResult.Type.Canceled, "The restore was cancelled");
                }
                else
                {
                    string errMsg;
                    if (isAppliance)
                    {
                        errMsg = "Error sending appliance backup file to the appliance." + "\n" + TaskUtility.GenerateMessage(ex, " ");
                    }
                    else
                    {
                        errMsg = "Error sending configuration backup file to the appliance." + "\n" + TaskUtility.GenerateMessage(ex, " ");
                    }
                    return new StatusResult(StatusResult.Type.Error, errMsg);
                }
            }
            catch (Exception ex)
            {
                string errMsg;
                if (isAppliance)
                {
                    errMsg = "Error sending appliance backup file to the appliance." + "\n" + ex.Message;
                }
                else
                {
                    errMsg = "Error sending configuration backup file to the appliance." + "\n" + ex.Message;
                }
                return new StatusResult(StatusResult.Type.Error, errMsg);
            }
        }

        // Invoke the restore command on the appliance
        private StatusResult RestoreFile(string restoreFile, bool isAppliance, CancellationToken token)
        {
            // Full backups, and any restore over HTTP, use RestoreBackupCommand. Only a config
            // restore over a non-HTTP link uses ReconfigureCommand.
            if (isAppliance || m_appliance.Comm.IsHTTPClient())
            {
                bool preserveLicense = false;
                // The license question is only asked on non-HTTP links; it defaults to Yes, so
                // keeping the license is the default choice.
                if (!m_appliance.Comm.IsHTTPClient() && ServicesContainer.MessageBox.Show("Would you like to preserve the current valid license on the appliance?", "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes) == System.Windows.MessageBoxResult.Yes)
                {
                    preserveLicense = true;
                }

                // The first attempt never starts a grace period. For example, a .config restore
                // over HTTP sends preserveLicense false and passes true as the command's final
                // argument.
                return RestoreApplianceFile(false, preserveLicense, restoreFile, token, isAppliance);
            }
            else
            {
                return RestoreConfigFile(restoreFile, token);
            }
        }

        private StatusResult RestoreApplianceFile(bool startGracePeriod, bool bPreserveLicense, string restoreFile, CancellationToken token, bool isAppliance)
        {
            CommandOperation op = new CommandOperation(this, m_appliance.Comm, false, delegate
                {
                    // Credentials come from the current session when the command is built, so they
                    // are read each time the operation runs, including on a grace-period retry.
                    return new RestoreBackupCommand(restoreFile, ServicesContainer.Session.Username, ServicesContainer.Session.Password, bPreserveLicense, startGracePeriod, !isAppliance);
                }, 
                resp => ExamineApplianceRestoreResults(startGracePeriod, resp, restoreFile, token))
            {
                Description = "Restoring backup...",
                OperationDescription = new CommandOperationDescription()
                {
                    CancelledMessage = "Restore was cancelled",
                    ErrorMessage = "An error occurred while restoring the backup. ",
                    SuccessMessage = "Restore was successful",
                    RestartReason = "Restoring backup...",
                    RestartRequest = "Appliance must be restarted in order to restore this backup. Would you like to continue?",
                    RestartRequestCaption = "Restart required",
                    RequiresApplianceStop = false,
                    DisplayRestart = false,
                },
            };

            // Blocks like PrepareForRestore; the result comes from ExamineApplianceRestoreResults,
            // which runs as the operation's completion handler.
            op.Start();
            op.Operation.Wait();

            return op.LastResult;
        }

        private StatusResult ExamineApplianceRestoreResults(bool gracePeriodStarted, CommandResponse response, string file, CancellationToken token)
        {
            // Only a response that was not null and succeeded counts as a finished restore, and
            // only that path clears the work file before returning.
            if (response != null && response.WasSuccessful())
            {
                ClearRestore(file);
                return new StatusResult(StatusResult.Type.Success, "Restore was successful");
            }
            else if (response != null && !gracePeriodStarted && response.Status == CommandResponse.CommandStatus.LicenseHWMismatch)
            {
                if (ServicesContainer.MessageBox.Show("Backup license does not match FLASH. You must get a new license for this appliance." + "\n" + "Would you like to license this appliance with a grace period?", "Information", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information, System.Windows.MessageBoxResult.OK) == System.Windows.MessageBoxResult.Yes)
                {
                    // The retry runs inside this completion handler, nesting a second blocking
                    // operation in the first. It always passes isAppliance true and
                    // preserveLicense false.
                    return RestoreApplianceFile(true, false, file, token, true);
                }
                else
                {
                    return new StatusResult(StatusResult.Type.Error, "Backup license does not match FLASH. User opted not to start grace period.");
                }
            }

            // Any other response, including null, is taken to mean the appliance is restarting:
            // the work file is deleted and success is returned.
            SendDeleteFileCommand(file);
            Restore.HideEndMessage();
            return new StatusResult(StatusResult.Type.Success, "The appliance is restarting.");
        }

        private StatusResult RestoreConfigFile(string restoreFile, CancellationToken token)
        {
            // PrepareForConfigRestore is an optional hook; a result that is not successful stops
            // the restore before any command is sent.
            if (PrepareForConfigRestore != null)
            {
                StatusResult prep = PrepareForConfigRestore(token);
                if (!prep.Successful)
                {
                    return prep;
                }
            }

            CommandResponse cmdResp = null;
            // The command factory is called when the operation starts, so a new ReconfigureCommand
            // is built and cleaned for each run.
            CommandOperation op = new CommandOperation(this, m_appliance.Comm, () => new ReconfigureCommand(restoreFile).CleanCommand(m_appliance.CommandFactories),
                resp =>
                {
                    cmdResp = resp;
                    // The handler clears the work file as soon as a response arrives, whatever its
                    // status.
                    ClearRestore(restoreFile);
                    return StatusResult.Success;
                }, null, DuplicateProcessMode.Ignore)
            {
                Description = "Restoring configuration...",
                OperationDescription = new CommandOperationDescription()
                {
                    CancelledMessage = "Configuration restore was cancelled",
                    ErrorMessage = "An error occurred while restoring the configuration. ",
                    SuccessMessage = "Configuration restore was successful",
                    RestartReason = "Restoring configuration...",
                    RestartRequest = "Appliance must be restarted in order to restore this configuration. Would you like to continue?",
                    RestartRequestCaption = "Restart required",
                    RequiresApplianceStop = false,
                },
            };

            op.Start();
            op.Operation.Wait();

            // After success, FinishConfigRestore's result replaces the operation's own result when
            // the hook is set.
            if (op.WasSuccessful)
            {
                if (FinishConfigRestore != null)
                {
                    return FinishConfigRestore();
                }
            }
            else
            {
                // Clears again on failure, since the handler above may not have run.
                ClearRestore(restoreFile);

                DataResult<CommandResponse> cmdRes = op.LastResult as DataResult<CommandResponse>;
                // SFQNotEmpty is reported to the user as non-empty Store and Forward Queues.
                // The response is also passed to the CommandComplete callback when one is set.
                if (cmdRes != null && cmdRes.Data.Status == CommandResponse.CommandStatus.SFQNotEmpty)
                {
                    // Detail is replaced, so the user sees the queue message instead of the
                    // generic error text.
                    op.LastResult.Detail = "Restore failed because one or more Store and Forward Queues are not empty.";
                    if (m_appliance.Comm.CommandComplete != null)
                    {
                        m_appliance.Comm.CommandComplete(cmdRes.Data, null);
                    }
                }
            }

            return op.LastResult;
        }

        //============
        // Utility
        //============

        private void ClearRestore(string filename)
        {
            SendDeleteFileCommand(filename);
        }

        private long GetFileLength(string filename)
        {
            // Blocks until the listing returns, so it must not run where a blocked thread would
            // stall the reply.
            ListFilesCommand request = new ListFilesCommand(".", false, string.Empty);
            CommandResponse resp = m_appliance.Comm.SendCommandAndWait(request);

            ListFilesResponse response = resp as ListFilesResponse;
            if (response != null)
            {
                foreach (FileDetails file in response.Files)
                {
                    // Names are compared without regard to case and the first match wins; for
                    // example, a listed "APPLIANCE.BAK" matches BACKUP_FILE.
                    if (file.FileName.ToLower() == filename.ToLower())
                    {
                        return file.FileSize;
                    }
                }
            }
            // A response of another type, or a listing without the file, gives 0, and that size is
            // passed on to the download.
            return 0;
        }

        private void SendDeleteFileCommand(string filename)
        {
            DeleteFileCommand cmd = new DeleteFileCommand(filename);
            // The delete is sent without waiting, and its result is never read, so callers cannot
            // tell whether it worked.
            m_appliance.Comm.SendCommand(cmd);
        }

        /// <summary>
        /// Optional hook run before a config restore with the restore's token; when null the step
        /// is skipped.
        /// </summary>
        public Func<CancellationToken, StatusResult> PrepareForConfigRestore;
        /// <summary>
        /// Optional hook whose result replaces the result of a successful config restore; it is not
        /// called when the restore fails.
        /// </summary>
        public Func<StatusResult> FinishConfigRestore;
    }
}
