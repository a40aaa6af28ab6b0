/*
 * Runs an appliance software update and a factory reset from the admin UI. The Update command
 * starts a background operation that calls DoUpdate on a worker task. DoUpdate offers a backup,
 * asks for confirmation and picks a file through a dialog on the UI thread. It then deletes any
 * earlier remote copy, uploads the file with progress and cancellation, runs the optional
 * PrepareForUpdate hook, and sends either a firmware command or a support bundle command, waiting
 * for each step. The chosen paths are kept in fields that DoUpdate sets before the upload and
 * command-building steps read them. FactoryReset asks for confirmation, then starts a command
 * operation that sends RestoreSystemCommand.
 */
using SELLELIN.AppliancePluginLibrary.AdminComponents.Controls;
using SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.Tools;
using SELLELIN.AppliancePluginLibrary.Logging;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using UITools.Utilities;
using MvvmPearls.Metadata;
using MvvmPearls.Threading;
using MvvmPearls.ViewModels;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Update
{
    public class UpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// Wraps the background update process with status display; HandleCompositeResponse hides
        /// its end message when the appliance accepts the update.
        /// </summary>
        public OperationWithStatus UpdateOperation { get; private set; }
        public CommandOperation FactoryResetOperation { get; private set; }

        /// <summary>
        /// Optional hook run after a successful upload and before the update command is sent; an
        /// unsuccessful result stops the update and is returned as the final result.
        /// </summary>
        public Func<StatusResult> PrepareForUpdate;
        public Func<StatusResult> FinishUpdate;

        private IAppliance m_appliance;
        private ApplianceSystemModel m_systemModel;
        private BackgroundTaskControl m_updateCtrl;
        private CancellationTokenSource m_cancelUpdate;

        /// <summary>
        /// Remote target of the upload, delete and update commands, built in DoUpdate by prefixing
        /// "work/" to the value StringUtility.GetFileNameFromPath returns for the local path.
        /// </summary>
        private string m_remotePath;
        private string m_localPath;

        public UpdateViewModel(IAppliance appliance)
        {
            m_appliance = appliance;
            this.m_systemModel = new ApplianceSystemModel(appliance);

            // The explicit Func type binds DoUpdate, which reports FileProgress, into an operation
            // declared with IProgressPercentage; cancellation is allowed, and the token reaches
            // the upload.
            var updateProcess = new OperationWithProgress<StatusResult, IProgressPercentage>(
                new Func<IProgress<FileProgress>, CancellationToken, StatusResult>(DoUpdate),
                DuplicateProcessMode.Cancel)
            {
                AllowCancellation = true,
                Factory = ServicesContainer.WorkerTasks,
                Owner = this
            };

            UpdateOperation = new OperationWithStatus(updateProcess)
            {
                Description = "Updating appliance..."
            };

            // The lambda creates a new RestoreSystemCommand for each start; this command does not
            // require the appliance to be stopped first.
            FactoryResetOperation = new CommandOperation(this,
                m_appliance.Comm,
                () => new RestoreSystemCommand())
            {
                Description = "Reseting the appliance to factory defaults...",
                OperationDescription = new CommandOperationDescription()
                {
                    CancelledMessage = "Factory reset has been cancelled",
                    ErrorMessage = "An error occurred while resetting to factory defaults. ",
                    SuccessMessage = "Appliance has been reset to factory defaults",
                    RequiresApplianceStop = false
                }
            };
        }

        [Command]
        public void Update()
        {
            // Start comes before Display so the modal overlay shows an operation that is already
            // running.
            UpdateOperation.Start();

            UpdateOperation.Display(ServicesContainer.ModalOverlays);
        }

        /// <summary>
        /// Each step runs in order and returns early: a declined prompt or an empty file choice
        /// gives a Warning, not an Error, and only a successful upload goes on to UpdateAppliance.
        /// </summary>
        private StatusResult DoUpdate(IProgress<FileProgress> progress, CancellationToken cancel)
        {
            MessageBoxResult msgRslt = ServicesContainer.MessageBox.Show("It is highly recommended that you perform a complete backup of your appliance before doing an update.\nWould you like to backup your appliance now?", "Backup recommended", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (msgRslt == MessageBoxResult.Yes)
            {
                // The backup runs as its own operation and blocks this worker until it finishes,
                // so the update never starts while a backup is in progress.
                var op = m_systemModel.BackupAppliance.Start();
                op.Wait();

                if (!op.Result.Successful)
                {
                    msgRslt = ServicesContainer.MessageBox.Show("The appliance backup was not completed! Do you wish to continue and update your appliance anyway?",
                                                                "Continue?",
                                                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                    if (msgRslt == MessageBoxResult.No)
                    {
                        return new StatusResult(StatusResult.Type.Warning, "Update canceled after backup failed to complete");
                    }
                }
            }
            // The default button is No, so the update goes ahead only on an explicit Yes.
            msgRslt = ServicesContainer.MessageBox.Show("Updating the appliance takes approximately 10 minutes. Do you wish to update your appliance now?", "Continue?", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No);
            if (msgRslt == MessageBoxResult.No)
            {
                return new StatusResult(StatusResult.Type.Warning, "User canceled the update.");
            }

            m_localPath = GetUpdateFile();
            if (m_localPath == null)
            {
                return new StatusResult(StatusResult.Type.Warning, "No update file was selected");
            }
            m_remotePath = "work/" + StringUtility.GetFileNameFromPath(m_localPath);
            // Chooses the update command by file suffix, ignoring case: "pkg.FWA" gives true,
            // while "pkg.sellelin" or any other suffix gives false and takes the support bundle
            // path.
            bool isFirmwareUpdate = m_localPath.EndsWith("fwa", StringComparison.OrdinalIgnoreCase);

            ServicesContainer.Log.Write(LogLevel.INFO, "Start Update");
            // A failed or cancelled upload is returned as is, so PrepareForUpdate is never called
            // for it.
            StatusResult uploadRslt = UploadUpdateFile(progress, cancel);
            if (uploadRslt.Successful)
            {
                ServicesContainer.Log.Write(LogLevel.INFO, "Update Upload File Success");
                return UpdateAppliance(isFirmwareUpdate);
            }
            else
            {
                ServicesContainer.Log.Write(LogLevel.INFO, "Update Upload File Failed. " + uploadRslt.Detail);
                return uploadRslt;
                
            }   
        }

        private StatusResult UploadUpdateFile(IProgress<FileProgress> progress, CancellationToken cancel)
        {
            // Removes any earlier file at the remote path before the upload; if the delete fails,
            // nothing is uploaded.
            var result = LockUpdateFile(m_remotePath);
            if (!result.Successful) return result;

            try
            {
                // Cancellation raised inside the upload becomes a Warning, and any other exception
                // becomes an Error that carries the exception message.
                result = UploadFile(m_localPath, m_remotePath, progress, cancel);
            }
            catch (OperationCanceledException)
            {
                return new StatusResult(StatusResult.Type.Warning, "Update was cancelled");
            }
            catch (Exception e)
            {
                return new StatusResult(StatusResult.Type.Error, "An error occurred while uploading the update file. " + e.Message);
            }

            if (!result.Successful) return result;

            return new StatusResult(StatusResult.Type.Normal, "Update file uploaded successfully");
        }

        /// <summary>
        /// Sends a composite that holds one DeleteFileCommand and waits for it. A transport error
        /// is checked before cancellation. Success needs a composite response, overall success and
        /// success of Responses[0], which belongs to the single delete command. Any other response
        /// shape gives the generic error.
        /// </summary>
        private StatusResult LockUpdateFile(string file)
        {
            CompositeCommand command = new CompositeCommand();
            command.AddCommand(new DeleteFileCommand(file));

            DataResult<CommandResponse> result = m_appliance.Comm.SendAndWait(command, false, null, null, null);

            if (result.Error)
            {
                return new StatusResult(StatusResult.Type.Error, "Update failed. " + result.Detail);
            }

            if (result.Cancelled)
            {
                return new StatusResult(StatusResult.Type.Warning, "Update cancelled");
            }

            var response = result.Data;
            var compositeResponse = response as CompositeCommandResponse;

            if (compositeResponse != null && response.WasSuccessful())
            {
                if (!compositeResponse.Responses[0].WasSuccessful())
                {
                    return new StatusResult(StatusResult.Type.Error, "Failed to delete previous update file");
                }

                return new StatusResult(StatusResult.Type.Normal, "Locks acquired");
            }

            return new StatusResult(StatusResult.Type.Error, "An error occurred while trying to lock the update file! ");
        }

        /// <summary>
        /// Runs the optional preparation hook, then builds and runs the update command operation
        /// synchronously, returning that operation's last result to DoUpdate.
        /// </summary>
        private StatusResult UpdateAppliance(bool firmwareUpdate = false)
        {
            StatusResult prepareResult = null;
            ServicesContainer.Log.Write(LogLevel.INFO, "Start of UpdateAppliance");

            if (PrepareForUpdate != null)
            {
                ServicesContainer.Log.Write(LogLevel.INFO, "Before Prepare for update");
                prepareResult = PrepareForUpdate();

                if (!prepareResult.Successful)
                {
                    ServicesContainer.Log.Write(LogLevel.INFO, "Prepare for update failed. " + prepareResult.Detail);
                    return prepareResult;
                }
                else
                {
                    ServicesContainer.Log.Write(LogLevel.INFO, "Prepare for update success");
                }
            }

            // CreateUpdateCommand and HandleCompositeResponse both take a bool as their first
            // parameter, matching the firmwareUpdate value later passed to Start.
            CommandOperation<bool> op = new CommandOperation<bool>(this,
                                                 m_appliance.Comm,
                                                 CreateUpdateCommand,
                                                 HandleCompositeResponse, duplicationMode: DuplicateProcessMode.Cancel)
            {
                Description = "Updating appliance..."
            };

            // The appliance must be stopped for this command; DisplayRestart is false, and the
            // restart text is supplied with it.
            op.OperationDescription = new CommandOperationDescription
            {
                CancelledMessage = "Update was cancelled",
                ErrorMessage = "An error occurred while updating the appliance. ",
                SuccessMessage = "Appliance update bundle executed",
                RequiresApplianceStop = true,
                RestartReason = "Updating appliance...",
                RestartRequest = "Updating the appliance settings requires the appliance to be restarted.\nDo you want to update and restart the appliance?",
                RestartRequestCaption = "Update requires restart",
                DisplayRestart = false
            };

            ServicesContainer.Log.Write(LogLevel.INFO, "Starting appliance update...");
            op.Start(firmwareUpdate);
            // Blocks the worker until the command completes, so LastResult holds the outcome of
            // this run when it is returned.
            op.Operation.Wait();

            return op.LastResult;
        }

        private Command CreateUpdateCommand(bool firmwareUpdate)
        {
            ServicesContainer.Log.Write(LogLevel.INFO, "Start of CreateUpdateCommand");

            Command command;

            // Firmware files go through ExecuteFWUpdateCommand with the remote path only. Support
            // bundles also receive the local path as ClientPath.
            if (firmwareUpdate)
            {
                command = new ExecuteFWUpdateCommand(m_remotePath);
            }
            else
            {
                command = new AdminExecuteSupportBundleCommand(m_remotePath)
                {
                    ClientPath = m_localPath
                };
            }

            ServicesContainer.Log.Write(LogLevel.INFO, "End of CreateUpdateCommand");
            return command;
        }

        private StatusResult HandleCompositeResponse(bool firmwareUpdate, CommandResponse response)
        {
            // A null response counts as success as well, so the user sees "The appliance is
            // restarting." rather than the default end message.
            if (response == null || response.WasSuccessful())
            {
                UpdateOperation.HideEndMessage();
                ServicesContainer.Log.Write(LogLevel.INFO, "Update response success.");
                return new StatusResult(StatusResult.Type.Normal, "The appliance is restarting.");
            }

            // The appliance's failure reason is only logged; the returned message stays generic
            // and points to the system log.
            string errMsg = "";
            if (response != null)
            {
                errMsg = response.FailureReason;
            }
            ServicesContainer.Log.Write(LogLevel.INFO, "Update response failure. " + errMsg);
            return new StatusResult(StatusResult.Type.Error, "Failed to update appliance. Check system log for more details.");
        }

        /// <summary>
        /// Builds the open-file dialog settings on the calling thread and shows the dialog through
        /// Execute.OnUIThread; DoUpdate treats a null return as no file selected.
        /// </summary>
        private string GetUpdateFile()
        {
            String supportSettingsFile = null;
            FileDialogUtility.FileDialogProperties prop = new FileDialogUtility.FileDialogProperties();
            prop.CheckFileExists = false;

            prop.InitialDirectory = Path.Combine(m_appliance.ApplianceDocumentPath, "Support");
            // Creates the Support folder under the appliance document path so the dialog can open
            // there; Directory.CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(prop.InitialDirectory);
            // Filter entries are label/pattern pairs separated by "|": one for .fwa firmware and
            // one for .sellelin update files.
            prop.Filter = "Firmware Update (*.fwa)|*.fwa|Update File (*.sellelin)|*.sellelin";
            prop.DefaultExt = "*.fwa";
            prop.Title = "Select Update File";

            Execute.OnUIThread(() =>
            {
                supportSettingsFile = FileDialogUtility.ShowOpenFileDialog(prop);
            });

            return supportSettingsFile;
        }

        /// <summary>
        /// Builds a lock command holding a single file lock on the given path.
        /// </summary>
        private LockCommand GetLockFileCommand(string file)
        {
            LockCommand lockCommand = new LockCommand();
            var locks = new List<Lock> { new Lock(CommBaseLockType.FILE, file) };
            lockCommand.Locks = locks;
            return lockCommand;
        }

        private void UnlockAndDelete(string filename)
        {
            var removeFilesCommand = new DeleteFileCommand(filename);

            // The delete is sent without waiting for a reply, and only while the appliance is
            // loaded.
            if (m_appliance.IsLoaded)
            {
                m_appliance.Comm.Send(removeFilesCommand, false, null, null, null);
            }
        }

        /// <summary>
        /// Turns the boolean result of UploadFileHandler into a StatusResult; cancellation appears
        /// as OperationCanceledException, which UploadUpdateFile catches.
        /// </summary>
        private StatusResult UploadFile(string sourcePath, string fileName, IProgress<FileProgress> progress, CancellationToken cancel)
        {
            bool response = UploadFileHandler.UploadFile(m_appliance.Comm, sourcePath, fileName, cancel, progress);
            if (response)
            {
                return new StatusResult(StatusResult.Type.Normal, "Uploaded files successfully");
            }
            else
            {
                return new StatusResult(StatusResult.Type.Error, "Failed to upload files");
            }
        }

        [Command]
        public void FactoryReset()
        {
            // The default button is No; any answer other than No starts the reset and shows it in
            // the modal overlay.
            MessageBoxResult result = ServicesContainer.MessageBox.Show("Resetting the appliance to factory defaults may take 5 minutes or more. Do you wish to reset your appliance to factory defaults now?",
                                                                        "Continue?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (result == MessageBoxResult.No) return;

            FactoryResetOperation.Start();

            FactoryResetOperation.Display(ServicesContainer.ModalOverlays);
        }
    }
}
