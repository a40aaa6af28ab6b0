/*
 * Backs the support screen: it opens a system limits overlay and runs a cancellable background job
 * that has the appliance build a support archive, fetches the archive bytes, asks the user where
 * to save them and writes the file there. The constructor wraps DoGetSupportFiles in an
 * OperationWithProgress scheduled on ServicesContainer.WorkerTasks, then in an OperationWithStatus
 * that GetSupportOperation exposes and GetSupportFiles starts and shows in the modal overlay. The
 * constructor reads ServicesContainer.WorkerTasks, so ServicesContainer.Create has to run first.
 * Each return path of DoGetSupportFiles stops the progress timer and reports the outcome as a
 * StatusResult.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MvvmPearls.Threading;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;
using SELLELIN.valreNo.CommBase;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.Tools.Tasking;
using UITools.Utilities;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Controls;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Support
{
    public class SupportViewModel : ViewModelBase
    {
        /// <summary>
        /// The command that builds the archive and the later download request both use this name,
        /// so they refer to the same file.
        /// </summary>
        public const string supportInfoFile = "support.zip";

        public SupportViewModel(IAppliance appliance)
        {
            m_appliance = appliance;
            // AllowCancellation lets the operation signal the token handed to DoGetSupportFiles,
            // and Factory puts the blocking comm wait and download on the shared worker task
            // factory rather than the caller's thread.
            var dupProcessor = new OperationWithProgress<StatusResult, IProgressPercentage>(DoGetSupportFiles)
            {
                AllowCancellation = true,
                Factory = ServicesContainer.WorkerTasks,
                Owner = this
            };

            m_supportOp = new OperationWithStatus(dupProcessor)
            {
                Description = "Retrieving support files..."
            };
        }

        /// <summary>
        /// Display a system limits overlay
        /// </summary>
        [Command]
        public void ShowSystemLimits()
        {
            SystemLimitsView view = new SystemLimitsView()
            {
                Limits = m_appliance.SystemLimits
            };

            OverlayDetails details = new OverlayDetails(view);
            IOverlay overlay = ServicesContainer.ScreenOverlays.FindOrOpen<SystemLimitsView>(details);
            overlay.AllowResize = true;
        }

        /// <summary>
        /// Retrieve support files from the plugin
        /// </summary>
        [Command]
        public void GetSupportFiles()
        {
            m_supportOp.Start();
            GetSupportOperation.Display(ServicesContainer.ModalOverlays);
        }

        /// <summary>
        /// Get the support files from the plugin
        /// </summary>
        private StatusResult DoGetSupportFiles(IProgress<IProgressPercentage> progress,
            CancellationToken cancellation)
        {
            // Shows indeterminate progress, refreshed every 100 ms and sized by the command's
            // estimated execution time, until one of the exits below stops it.
            ProgressTimer insertTimer = new ProgressTimer()
            {
                ReportMethod = ProgressTimer.ProgressReportMethod.Indeterminate,
                DurationReportInterval = TimeSpan.FromMilliseconds(100)
            };
            insertTimer.Run(progress, GetSupportFilesCommand.EstimatedExecutionTime);

            GetSupportFilesCommand command = new GetSupportFilesCommand(supportInfoFile);
            CommandResponse response = null;

            // Blocks this worker thread until there is a response, a cancellation or an error. The
            // checks below run in that order: cancelled, then transport error, then a response
            // that reports failure.
            var result = m_appliance.Comm.SendAndWait(command, cancellation);
            if (result.Cancelled)
            {
                insertTimer.Stop();
                return new StatusResult(StatusResult.Type.Info, "Retrieve support files cancelled");
            }

            // other error
            if (result.Error)
            {
                insertTimer.Stop();
                return new StatusResult(StatusResult.Type.Failure, "Failed to generate support files. " + result.Detail);
            }

            // A null response passes the failure check, and because it is not a
            // DownloadFileResponse it takes the separate-download branch below.
            response = result.Data;
            // fail response?
            if (response != null && !response.WasSuccessful())
            {
                insertTimer.Stop();
                return new StatusResult(StatusResult.Type.Failure, "Failed to generate support files. " + response.FailureReason);
            }

            Stream file = null;

            // is the data in the response or in another file?
            if (response is DownloadFileResponse)
            {
                // data is in response
                DownloadFileResponse downloadResp = response as DownloadFileResponse;
                // Wrapping the bytes in a MemoryStream gives both branches a Stream to pass to
                // SaveFileToDisk.
                file = new MemoryStream(downloadResp.Data);
            }
            else
            {
                // data is in another file. Use the download file handle to retrieve it.
                DownloadFileHandler dl = new DownloadFileHandler(m_appliance.Comm, DownloadType.Other)
                {
                    Factory = ServicesContainer.WorkerTasks
                };

                try
                {
                    // Fetches the archive by the same file name, using the same cancellation
                    // token.
                    file = dl.DownloadFile(new FileDetails() { FileName = supportInfoFile }, cancellation);
                }
                catch (Exception)
                {
                    // Any exception from the download ends up here and is reported as an Info
                    // result, not a Failure.
                    insertTimer.Stop();
                    return new StatusResult(StatusResult.Type.Info, "Retrieve support files cancelled.");
                }
            }

            // get the destination pathname
            var appName = m_appliance.Name;
            var dt = DateTime.Now;
            // The "u" format writes the local time in the sortable date, space, time pattern with
            // a trailing Z. Its colons cannot appear in Windows file names, so they become
            // underscores. Slashes, which here can only come from the appliance name, also become
            // underscores.
            var filename = appName + "_Support_" + dt.ToString("u") + ".zip";
            filename = filename.Replace(':', '_');
            filename = filename.Replace('/', '_');

            // The dialog opens in the Support folder under the appliance's document path. It
            // proposes the timestamped name and adds .zip when the user types no extension.
            FileDialogUtility.FileDialogProperties dlgProperties = new FileDialogUtility.FileDialogProperties()
            {
                AddExtension = true,
                CheckFileExists = false,
                DefaultExt = ".zip",
                Filter = "Archive files(*.zip)|*.ZIP",
                Title = "Save support files",
                InitialDirectory = Path.Combine(m_appliance.ApplianceDocumentPath, "Support"),
                FileName = filename
            };

            string destinationFile = null;
            // This method runs on a worker thread, so the dialog is shown on the UI thread. The
            // timer is paused meanwhile so progress does not advance while the user chooses.
            // destinationFile is read right afterwards, so this step depends on the dialog having
            // closed by the time OnUIThread returns.
            insertTimer.Pause();
            Execute.OnUIThread(() =>
                destinationFile = FileDialogUtility.ShowSaveFileDialog(dlgProperties)
            );

            insertTimer.Continue();

            // Save the file to the file system

            if (destinationFile != null)
            {
                // Only IOException and UnauthorizedAccessException from the save become a Failure
                // result, which carries the exception message.
                try
                {
                    FileDialogUtility.SaveFileToDisk(destinationFile, file);
                    insertTimer.Stop();
                    // Reporting 100 fills the bar before the success result is returned.
                    progress.Report(new ProgressPercentageArgs(100));
                    return new StatusResult(StatusResult.Type.Success, "Support files saved");
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    insertTimer.Stop();
                    return new StatusResult(StatusResult.Type.Failure, "An error occurred while saving support files. " + ex.Message);
                }
            }
            else
            {
                // A null path means the dialog returned no file, which ends the job with Info
                // rather than Failure.
                insertTimer.Stop();
                return new StatusResult(StatusResult.Type.Info, "No destination was selected for support files.");
            }
        }

        [Command]
        public void GotoKnowledgebase()
        {
            System.Diagnostics.Process.Start("http://knowledgebase.example/");
        }

        /// <summary>
        /// This is the same OperationWithStatus that GetSupportFiles starts and displays, exposed
        /// as IOperation.
        /// </summary>
        public IOperation GetSupportOperation
        {
            get { return m_supportOp; }
        }

        private OperationWithStatus m_supportOp;
        private IAppliance m_appliance;
    }
}
