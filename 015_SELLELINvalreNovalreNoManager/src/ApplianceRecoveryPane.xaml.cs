/*
 * Offers recovery actions for a connected appliance: disconnecting, clearing its configuration,
 * saving support info or the newest system log to a local file, restarting, and sending a support
 * file for the appliance to execute. Each action builds a CompositeCommand and sends it
 * asynchronously, with a callback run on this control's Dispatcher. That callback picks the next
 * step, or reports a failure by reading the composite's per-command responses by their position.
 * While a sequence runs, busyControl blocks the pane. The appliance files support.zip and
 * support.sellelin are locked before use, and a delete and an unlock are sent when the sequence
 * ends.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Services;

using SELLELIN.Controls.ViewPaneLibrary;

using SELLELIN.valreNo.InterfaceControls;
using Util = SELLELIN.valreNo.InterfaceControls.Util;
using SELLELIN.HelpInterface;
using SELLELIN.Tools;
using log4net;

namespace SELLELIN.valreNo.valreNoManager
{
	/// <summary>
	/// Interaction logic for ApplianceRecoveryPane.xaml
	/// </summary>
	public partial class ApplianceRecoveryPane : UserControl, IPaneContent
	{
		/// <summary>
		/// Connection used for the clear-config, support-info and restart commands. It is used
		/// without a null check, so it must be assigned before those buttons are pressed. The
		/// system-log and support-file paths use App.CurAppliance.Comm instead.
		/// </summary>
		public ICommClient Client;
		private ViewPane m_host;

		public ApplianceRecoveryPane()
		{
			this.InitializeComponent();
		}

		#region IPaneContent Members

		/// <summary>
		/// Set by the hosting pane; this control only stores it.
		/// </summary>
		public ViewPane Host
		{
			get { return m_host; }
			set { m_host = value; }
		}

		#endregion

		private void OnDisconnect(object sender, RoutedEventArgs e)
		{
			App.CurAppliance.Disconnect();
		}
		private void OnGetSupportInfo(object sender, RoutedEventArgs e)
		{
			RetrieveSupportInfo();
		}
		private void OnClearConfig(object sender, RoutedEventArgs e)
		{
			EmergencyClearConfigOption();
		}
		
		private void EmergencyClearConfigOption()
		{
			// Two Yes confirmations are needed, each defaulting to Yes; declining either one sends
			// nothing.
			if(App.ShowMessageBox("Would you like to clear the appliance configuration?",
				"Emergency Recovery", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
			{
				if(App.ShowMessageBox("Are you sure you want to clear the appliance configuration?\n" +
					"You will lose all of your configuration data on the appliance.",
					"Emergency Recovery",
					MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
				{
					// Halting is queued before the reconfigure, so the Halted mode request comes
					// before EmptyConfig.xml is applied.
					CompositeCommand comComm = new CompositeCommand();
					comComm.AddCommand(new SetModeCommand(EditModel.Config.Mode.Halted));
					comComm.AddCommand(new ReconfigureCommand("EmptyConfig.xml"));
					this.Client.SendCommandAsync(comComm, null, this.EmergencyClearConfigFinished, this.Dispatcher);
				}
			}
		}

		/// <summary>
		/// Disconnects whatever the response says, a null resp included, so a failed clear is never
		/// reported to the user.
		/// </summary>
		private void EmergencyClearConfigFinished(CommandResponse resp, object contextObj)
		{
			App.CurAppliance.Disconnect();
		}

		#region Support Info

		private void RetrieveSupportInfo()
		{
			// The overlay stays up through the download or, on failure, through the system-log
			// fallback; DownloadSupportInfoComplete, LogFilesListed or DownloadSystemLogComplete
			// removes it.
			busyControl.StartBlocking("Getting Support Info...");

			CompositeCommand comClearFile = new
				CompositeCommand();
			// The order is lock, then delete any earlier support.zip, then package the logs into a
			// new one.
			comClearFile.AddCommand(AdminDetails.GetLockFileCommand("support.zip"));
			comClearFile.AddCommand(new DeleteFileCommand("support.zip"));

			PackageLogsCommand packageComm = new PackageLogsCommand("support.zip");
			comClearFile.AddCommand(packageComm);
			Client.SendCommandAsync(comClearFile, null, this.CreateSupportInfoFinished, this.Dispatcher);
		}

		private void CreateSupportInfoFinished(CommandResponse resp, object contextObj)
		{
			// Success of the whole composite means the archive was packaged and can be downloaded
			// under the same name.
			if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
			{
				DownloadFileHandler downloadHandler = new DownloadFileHandler(Client);
				// Only the file name matters to the download request; the timestamp and the size
				// of 0 are built locally.
				FileDetails fileDetails = new FileDetails("support.zip", DateTime.Now, 0);
				downloadHandler.DownloadFileAsync(fileDetails, this.DownloadSupportInfoComplete, this.Dispatcher, null);
			}
			else
			{
				// On failure the lock and any partial archive are released, and the newest system
				// log is fetched instead while the overlay stays up.
				AdminDetails.SendDeleteFileCommand("support.zip");
				AdminDetails.SendUnlockFileCommand("support.zip");
					GetLastSystemLogFile();
			}
		}

		private void DownloadSupportInfoComplete(Stream stream, object contextObj)
		{
			// Delete and unlock are sent before the stream is checked, so the appliance's
			// support.zip is released whether or not the download worked.
			AdminDetails.SendDeleteFileCommand("support.zip");
			AdminDetails.SendUnlockFileCommand("support.zip");
			busyControl.StopBlocking();
			if(stream != null)
			{
				FileDlgProperties fileDlgProps = new FileDlgProperties();
				fileDlgProps.CheckFileExists = false;
				// The Support folder under the user's base folder is created if it is missing, so
				// the dialog can open there.
				fileDlgProps.InitialDirectory = Util.GetBaseUserFolder() + "Support\\";
				Directory.CreateDirectory(fileDlgProps.InitialDirectory);
				fileDlgProps.Filter = "Support Information Files(*.zip)|*.ZIP";
				fileDlgProps.DefaultExt = "*.zip";
				fileDlgProps.Title = "Save Support Information";

				// The "u" format puts colons in the time, which Windows file names do not allow,
				// and a slash would read as a folder separator; both become underscores, so
				// 13:45:10 turns into 13_45_10.
				string	fileName = App.CurAppliance.Host + "_Support_" + System.DateTime.Now.ToString("u") + ".zip";
				fileName = fileName.Replace(':', '_');
				fileName = fileName.Replace('/', '_');
				fileDlgProps.FileName = fileName;

				string saveFileName;
				saveFileName = Util.ShowSaveFileDialog(fileDlgProps);

				try
				{
					// IOException and access-denied errors are caught here.
					Util.SaveFileToDisk(saveFileName, stream);
				}
				catch(Exception ioExc) when (ioExc is IOException || ioExc is UnauthorizedAccessException)
				{
					// Only I/O and access-denied errors are shown to the user; any other exception
					// propagates out of the callback.
					App.ShowMessageBox(ioExc.Message,
						"Save support information failed",
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Exclamation,
						System.Windows.MessageBoxResult.OK);
				}
			}
			else
			{
				// A null stream means the download did not return any data.
				App.ShowMessageBox("Retrieve support information failed",
					"Error",
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Exclamation,
					System.Windows.MessageBoxResult.OK);
			}
		}
		#endregion Support Info

		#region Get System Log
		private void GetLastSystemLogFile()
		{
			// Lists the appliance's logs folder. The names it returns are relative to that folder,
			// which is why logs\ is added before the download.
			ListFilesCommand lfc = new ListFilesCommand("logs", true, "");
			App.CurAppliance.Comm.SendCommandAsync(lfc, null, this.LogFilesListed, Dispatcher);
		}

		private void LogFilesListed(CommandResponse resp, object contextObj)
		{
			FileDetails lastLogFile = null;
			// A response that is not a ListFilesResponse, such as a failure, gives no candidate
			// and only ends the blocking.
			ListFilesResponse lfResp = resp as ListFilesResponse;
			if(lfResp != null)
			{
				foreach(FileDetails details in lfResp.Files)
				{
					// Keeps the match with the latest LastModified among names that contain
					// systemlog in any letter case. For example, SystemLog.1 at 09:00 and
					// systemlog at 10:00 give systemlog. Because the comparison is strict, the
					// first one listed wins on equal times.
					if(details.FileName.ToLower(CultureInfo.InvariantCulture).Contains("systemlog"))
					{
						if (lastLogFile == null)
							lastLogFile = details;
						else if (details.LastModified > lastLogFile.LastModified)
							lastLogFile = details;
					}
				}
			}

			// With no match, nothing is saved and no message is shown; the overlay is just
			// removed.
			if (lastLogFile != null)
			{
				DownloadFileHandler downloadHandler = new DownloadFileHandler(App.CurAppliance.Comm, true);
				// This changes the FileName of the listed entry itself, which is then used as the
				// download path.
				lastLogFile.FileName = "logs\\" + lastLogFile.FileName;
				downloadHandler.DownloadFileAsync(lastLogFile, this.DownloadSystemLogComplete, Dispatcher, null);
			}
			else
			{
				busyControl.StopBlocking();
			}
		}

		private void DownloadSystemLogComplete(Stream stream, object contextObj)
		{
			busyControl.StopBlocking();
			if (stream != null)
			{
				FileDlgProperties fileDlgProps = new FileDlgProperties();
				fileDlgProps.CheckFileExists = false;
				fileDlgProps.InitialDirectory = Util.GetBaseUserFolder() + "Support\\";
				Directory.CreateDirectory(fileDlgProps.InitialDirectory);
				fileDlgProps.Filter = "Log Files(*.log)|*.LOG";
				fileDlgProps.DefaultExt = "*.log";
				fileDlgProps.Title = "Save Support Information";

				// Same colon and slash cleanup as the support archive name, with a _SystemLog_ tag
				// and a .log extension.
				string fileName = App.CurAppliance.Host + "_SystemLog_" + System.DateTime.Now.ToString("u") + ".log";
				fileName = fileName.Replace(':', '_');
				fileName = fileName.Replace('/', '_');
				fileDlgProps.FileName = fileName;

				string saveFileName;
				saveFileName = Util.ShowSaveFileDialog(fileDlgProps);

				try
				{
					Util.SaveFileToDisk(saveFileName, stream);
				}
				catch (Exception ioExc) when (ioExc is IOException || ioExc is UnauthorizedAccessException)
				{
					App.ShowMessageBox(ioExc.Message,
						"Save system log failed",
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Exclamation,
						System.Windows.MessageBoxResult.OK);
				}
			}
			else
			{
				App.ShowMessageBox("Retrieve system log failed",
					"Error",
					System.Windows.MessageBoxButton.OK,
					System.Windows.MessageBoxImage.Exclamation,
					System.Windows.MessageBoxResult.OK);
			}
		}
#endregion Get System Log

		private void OnRestart(object sender, RoutedEventArgs e)
		{
			// A single confirmation, defaulting to No, guards the restart.
			if (App.ShowMessageBox("Are you sure you want to restart the appliance?",
					"Warning",
					MessageBoxButton.YesNo,
					MessageBoxImage.Question,
					MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				// Halt is queued first and shutdown last. RestartComplete depends on this order:
				// it reads Responses[0] as the halt result and the last entry as the shutdown
				// result.
				CompositeCommand comCommand = new CompositeCommand();
				SetModeCommand modeCommand = new SetModeCommand(EditModel.Config.Mode.Halted);
				comCommand.AddCommand(modeCommand);
				ShutdownCommand shutdownCommand = new ShutdownCommand(true);
				comCommand.AddCommand(shutdownCommand);
				// When Comm is null the command is built but never sent, and no message appears.
				if (App.CurAppliance.Comm != null)
				{
					busyControl.StartBlocking("Restarting appliance...");
					Client.SendCommandAsync(comCommand, null, RestartComplete, Dispatcher);
				}
			}
		}
		private void RestartComplete(CommandResponse resp, object contextObj)
		{
			// A null resp is a failure, as in CreateSupportInfoFinished.
			if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
			{
				App.CurAppliance.Disconnect();
			}
			else
			{
				busyControl.StopBlocking();
				// Any response that is not composite, null included, is reported as an appliance
				// exception.
				CompositeCommandResponse comResp = resp as CompositeCommandResponse;
				if (comResp != null)
				{
					// If the halt succeeded, the failure came from the shutdown, which is the last
					// response.
					if (comResp.Responses[0].Status != CommandResponse.CommandStatus.Success)
					{
						App.ShowMessageBox("Failed to stop appliance. Failure response = " + comResp.Responses[0].Status.ToString(),
							"Error",
							MessageBoxButton.OK,
							MessageBoxImage.Hand,
							MessageBoxResult.OK);
					}
					else
					{
						App.ShowMessageBox("Appliance restart failed." + " Failure response = " + comResp.Responses[comResp.Responses.Count - 1].Status.ToString(),
							"Error",
							MessageBoxButton.OK,
							MessageBoxImage.Hand,
							MessageBoxResult.OK);
					}
				}
				else
				{
					App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.",
							"Error",
							MessageBoxButton.OK,
							MessageBoxImage.Hand,
							MessageBoxResult.OK);
				}
			}
		}

		private void OnSendSupportFile(object sender, RoutedEventArgs e)
		{
				// Only an answer other than No continues, and the default button is No.
				if (App.ShowMessageBox("You should not send a support file to the appliance unless you have " +
					"first contacted Contoso Support.\n\n" +
					"Sending a support file to the appliance requires the appliance to be restarted.\n" +
					"This may take several minutes.\n\n" +
					"Do you want to send a support file to the appliance?",
						"Warning",
						MessageBoxButton.YesNo,
						MessageBoxImage.Question,
						MessageBoxResult.No) == MessageBoxResult.No)
					return;

			FileDlgProperties fileDlgProps = new FileDlgProperties();
			fileDlgProps.CheckFileExists = false;
			fileDlgProps.InitialDirectory = Util.GetBaseUserFolder() + "Support\\";
			Directory.CreateDirectory(fileDlgProps.InitialDirectory);
			fileDlgProps.Filter = "Support Files(*.sellelin)|*.sellelin";
			fileDlgProps.DefaultExt = "*.sellelin";
			fileDlgProps.Title = "Select Support File";

			string path = Util.ShowOpenFileDialog(fileDlgProps);

			// Nothing happens unless the dialog returns a non-empty path.
			if (!string.IsNullOrEmpty(path))
			{
				// UpdateProgress drives this progress bar during the upload;
				// UploadSupportSettingsFinished hides it.
				busyControl.ShowProgressBar();
				busyControl.StartBlocking("Sending support file to the appliance...");

				PrepareToSendSupportSettings(path);
			}
		}

		/// <summary>
		/// Sequence: lock support.sellelin, delete any same-named file already on the appliance,
		/// log activity (appliance version 1.0.15 and later), then switch to Modify mode. The local
		/// path travels as context to the callback.
		/// </summary>
		private void PrepareToSendSupportSettings(string supportSettingsPath)
		{
			// Only the name part is used on the appliance, so folder\fix.sellelin becomes
			// fix.sellelin, while the lock name stays support.sellelin.
			string supportSettingsFileName = Tools. StringUtility.GetFileNameFromPath(supportSettingsPath);

			CompositeCommand comCommand = new CompositeCommand();
			comCommand.AddCommand(AdminDetails.GetLockFileCommand("support.sellelin"));
			comCommand.AddCommand(new DeleteFileCommand(supportSettingsFileName));
			if (!App.CurAppliance.VersionLessThan(1, 0, 15))
			{
				comCommand.AddCommand(new LogMessageCommand(LogType.AUDIT,
				         "Sending support file to the appliance."));
			}
			comCommand.AddCommand(new SetModeCommand(EditModel.Config.Mode.Halted));
			// The full local path travels as context, so the callback can upload it and get the
			// appliance name back from it.
			App.CurAppliance.Comm.SendCommandAsync(comCommand, supportSettingsPath, PrepareToSendSupportSettingsFinished, Dispatcher);
		}

		private void PrepareToSendSupportSettingsFinished(CommandResponse resp, object contextObj)
		{
			string supportSettingsPath = contextObj as string;
			string supportSettingsFileName = Tools.StringUtility.GetFileNameFromPath(supportSettingsPath);

			if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
			{
				UploadFileHandler uploadHandler = new UploadFileHandler(App.CurAppliance.Comm);
				// Progress events feed the bar shown in OnSendSupportFile.
				uploadHandler.FileUploadProgress += new EventHandler<UpdateProgressEventArgs>(UpdateProgress);
				try
				{
					// The appliance file name, not the local path, is passed as context and
					// reaches UploadSupportSettingsFinished.
					uploadHandler.UploadFileAsync(supportSettingsPath, this.UploadSupportSettingsFinished, Dispatcher, supportSettingsFileName);
				}
				catch (Exception exc)
				{
					// Only exceptions thrown while the upload is starting land here. The uploaded
					// name and the lock are both released.
					busyControl.StopBlocking();
					App.ShowMessageBox("Error sending support file to the appliance.\n" + exc.Message,
						"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
					AdminDetails.SendDeleteFileCommand(supportSettingsFileName);
					AdminDetails.SendUnlockFileCommand("support.sellelin");
				}
			}
			else
			{
				busyControl.StopBlocking();
				CompositeCommandResponse comResp = resp as CompositeCommandResponse;
				if (comResp != null)
				{
					// Responses[0] is the lock. If it failed, the lock belongs to someone else, so
					// this branch sends no unlock.
					if (comResp.Responses[0].Status == CommandResponse.CommandStatus.LockFailed)
					{
						App.ShowMessageBox("Appliance update is locked by another user.",
							"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
					}
					else
					{
						// Any other failure means this client holds the lock, so it must be
						// released.
						AdminDetails.SendUnlockFileCommand("support.sellelin");
						App.ShowMessageBox("Appliance update failed in preparation." + " Failure response = " + comResp.Responses[comResp.Responses.Count - 1].Status.ToString(),
							"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
					}
				}
				else
				{
					AdminDetails.SendUnlockFileCommand("support.sellelin");
					App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.",
						"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				}
			}
		}

		/// <summary>
		/// Method executed when the specified file has finished being uploaded
		/// </summary>
		private void UploadSupportSettingsFinished(object contextObj)
		{
			// The upload is done, so the progress bar gives way to a message-only overlay for the
			// long execution step.
			busyControl.HideProgressBar();
			busyControl.UpdateBlockingMessage("Executing support file on the appliance...this may take several minutes...");
			string supportSettingsFileName = contextObj as string;
			CompositeCommand comCommand = new CompositeCommand();
			SetModeCommand modeCommand = new SetModeCommand(EditModel.Config.Mode.Halted);
			comCommand.AddCommand(modeCommand);
			ExecuteSupportBundleCommand execCommand = new ExecuteSupportBundleCommand(supportSettingsFileName);
			comCommand.AddCommand(execCommand);
			// A positive estimate for the named bundle sets the reconnect wait. Zero or a negative
			// value falls back to ExecuteSupportBundleCommand.DefaultExecuteTime.
			TimeSpan estTime = CommandBundle.GetEstimatedTime(supportSettingsFileName);
			if (estTime > TimeSpan.Zero)
			{
				App.MainWindow.ReconnectPending("Executing support file...", estTime, ExecuteSupportBundleCommand.ReconnectTime);
			}
			else
			{
				App.MainWindow.ReconnectPending("Executing support file...", ExecuteSupportBundleCommand.DefaultExecuteTime, ExecuteSupportBundleCommand.ReconnectTime);
			}			
			
			// contextObj still holds the appliance file name, so the completion handler can delete
			// it.
			App.CurAppliance.Comm.SendCommandAsync(comCommand, contextObj, this.ExecuteSupportSettingsFinished, this.Dispatcher);
		}

		private void ExecuteSupportSettingsFinished(CommandResponse resp, object contextObj)
		{
			// The uploaded file's delete and the lock's release are sent first, on every outcome.
			AdminDetails.SendDeleteFileCommand(contextObj as string);
			AdminDetails.SendUnlockFileCommand("support.sellelin");

			if (resp != null && resp.Status == CommandResponse.CommandStatus.Success)
			{
				App.ShowMessageBox("Appliance support file was successfully executed.",
							"Information", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
				App.CurAppliance.Disconnect();
			}
			else
			{
				busyControl.StopBlocking();
				CompositeCommandResponse comResp = resp as CompositeCommandResponse;
				if (comResp != null)
				{
					// Responses[0] is the halt and the last entry is the bundle execution.
					// VersionMismatch and SFQNotEmpty get their own messages, and any other status
					// is shown as it is.
					if (comResp.Responses[0].Status != CommandResponse.CommandStatus.Success)
					{
						App.ShowMessageBox("Failed to stop appliance. Failure response = " + comResp.Responses[0].Status.ToString(),
							"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
					}
					else if (comResp.Responses[comResp.Responses.Count - 1].Status == CommandResponse.CommandStatus.VersionMismatch)
					{
						App.ShowMessageBox("The support file is not compatible with the current version of the appliance.",
						"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
					}
					else if (comResp.Responses[comResp.Responses.Count - 1].Status == CommandResponse.CommandStatus.SFQNotEmpty)
					{
						App.ShowMessageBox("Sending the support file failed because messages are in process for one or more endpoints.\n" +
						"Clear messages on all endpoints and try to send the support file again.",
						"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
					}
				else
				{
					App.ShowMessageBox("Send support file failed." + " Failure response = " + comResp.Responses[comResp.Responses.Count - 1].Status.ToString(),
						"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
				}
			}
			else
			{
				App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.",
						"Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
			}
		}
		}
		private void UpdateProgress(object sender, UpdateProgressEventArgs args)
		{
			// Forwards each upload progress value to the bar, on whatever scale UploadFileHandler
			// reports.
			busyControl.SetProgressBarValue(args.ProgressValue);
		}
	}
}
