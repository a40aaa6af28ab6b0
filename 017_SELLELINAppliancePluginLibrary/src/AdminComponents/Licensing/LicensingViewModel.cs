using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Exceptions;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using UITools.Utilities;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Controls;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Commands;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using MvvmPearls.Threading;
using MvvmPearls.Metadata;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing
{
	public partial class LicensingViewModel : ViewModel<LicenseInfo>
	{
        /// <summary>
        /// The same name is used for the remote request file, its delete, download and lock, and as
        /// the default save name.
        /// </summary>
        private const string LICENSE_FILE = "license.lrq";

		#region Public members

		/// <summary>
		/// A tuple of an option and value.
		/// </summary>
		public class LicenseOption
		{
			/// <summary>
			/// Description of the option.
			/// </summary>
			public string Option { get; private set; }
			/// <summary>
			/// The value for the option.
			/// </summary>
			public string Value { get; private set; }
			public LicenseOption(string option, string value)
			{
				Option = option;
				Value = value;
			}
		}

		#endregion

		#region Observable properties

		#region LicenseExpired

		private bool m_licenseExpired;
		public bool LicenseExpired
		{
			get { return m_licenseExpired; }
			private set
			{
				if (m_licenseExpired != value)
				{
					m_licenseExpired = value;
					RaisePropertyChanged( _licenseExpiredArgs );
				}
			}
		}
		static private PropertyChangedEventArgs _licenseExpiredArgs = ObservableHelper.CreateArgs<LicensingViewModel>( x => x.LicenseExpired );

		#endregion

		#region LicenseExpirationText

		private string m_expirationText;
		public string LicenseExpirationText
		{
			get { return m_expirationText; }
			private set
			{
				if (m_expirationText != value)
				{
					m_expirationText = value;
					RaisePropertyChanged( _expirationTextArgs );
				}
			}
		}
		static private PropertyChangedEventArgs _expirationTextArgs = ObservableHelper.CreateArgs<LicensingViewModel>( x => x.LicenseExpirationText );

		#endregion

		#endregion

		#region Construction

		public LicensingViewModel( IAppliance appliance )
		{
			m_licenseOptions = new ObservableCollection<LicenseOption>();
			this.m_appliance = appliance;
			// Each change of the appliance's current time re-evaluates the expiration text, so a
			// license that passes its expiry while the panel is open flips to "Expired" without a
			// reload.
			m_obs = new PropertyObserver<ApplianceStatus>( appliance.Status );
			m_obs.RegisterHandler(
				status => status.CurrentTime,
				status => { UpdateLicenseExpirationText(); }
			);

			var getLicenseRequestProgress = new OperationWithProgress<StatusResult, IProgressPercentage>(
				new Func<IProgress<FileProgress>, CancellationToken, StatusResult>( this.DoGetLicenseRequest ),
				DuplicateProcessMode.Ignore )
				{
					Factory = ServicesContainer.WorkerTasks,
					Owner = this,
					AllowCancellation = true
				};

			m_getLicenseRequestOp = new OperationWithStatus( getLicenseRequestProgress )
				{ Description = "Getting a license request file from the appliance..." };

			var installLicenseProgress = new OperationWithProgress<string, StatusResult, IProgressPercentage>(
				new Func<string, IProgress<FileProgress>, CancellationToken, StatusResult>( this.DoInstallLicense ),
				DuplicateProcessMode.Ignore )
				{
					Factory = ServicesContainer.WorkerTasks,
					Owner = this,
					AllowCancellation = true
				};

			m_installLicenseOp = new OperationWithStatus<string>( installLicenseProgress )
				{ Description = "Installing a new license to the appliance..." };

			m_allLicenseOps = new AggregateOperation();
			// The keys order the two operations inside the aggregate that the view binds to as
			// LicenseOperations.
			m_allLicenseOps.AddOperation( 1, m_installLicenseOp );
			m_allLicenseOps.AddOperation( 2, m_getLicenseRequestOp );
		}

		#endregion

		#region Dispose

		protected override void OnDispose()
		{
			base.OnDispose();
			// Dropping the observer reference ends the tie to the appliance status handler
			// registered in the constructor.
			m_obs = null;
		}

		#endregion

		#region Updating UI data

		/// <summary>
		/// Updates the tooltip for the warning icon to reflect the expiration status 
		/// of our current license.
		/// </summary>
		public void UpdateLicenseExpirationText()
		{
			// An invalid license is reported as expired before the expiry date is read, so the
			// date of an invalid license never affects the text.
			if (!Model.IsValid)
			{
				LicenseExpired = true;
				LicenseExpirationText = "Expired";
				return;
			}

			DateTime expirationTime = Model.ExpirationTime;
			DateTime unlimitedTime = DateTime.MaxValue;

			// an unlimited license expires at the maximum time, compared down to the second
			if (expirationTime.Month == unlimitedTime.Month
				&& expirationTime.Day == unlimitedTime.Day
				&& expirationTime.Year == unlimitedTime.Year
				&& expirationTime.Hour == unlimitedTime.Hour
				&& expirationTime.Minute == unlimitedTime.Minute
				&& expirationTime.Second == unlimitedTime.Second)
			{
				LicenseExpired = false;
				LicenseExpirationText = "Unlimited";
				return;
			}

			// Reached only for a valid license whose expiry is not the maximum date; the expiry is
			// compared against the appliance clock, not the local clock, so a skewed PC clock does
			// not change the result.
			if (Model.ExpirationTime < m_appliance.Status.CurrentTime)
			{
				LicenseExpired = true;
				LicenseExpirationText = "Expired";
			}
			else
			{
				LicenseExpired = false;
				LicenseExpirationText = Model.ExpirationTime.ToShortDateString();
			}
		}

		#endregion

		#region LicenseOptions

		/// <summary>
		/// Gets an array of license option name-value pairs.
		/// </summary>
		public IEnumerable<LicenseOption> LicenseOptions
		{
			get { return m_licenseOptions; }
		}

		#endregion

		#region Operations

		#region Command: GetLicenseRequest

		[Command]
		public void GetLicenseRequest()
		{
			m_getLicenseRequestOp.Start();
			m_getLicenseRequestOp.Display( ServicesContainer.ModalOverlays );
		}

		#endregion

		#region Command: InstallLicense

		[Command]
		public void InstallLicense()
		{
			string licenseDirectory = Path.Combine( m_appliance.ApplianceDocumentPath, "License" );
			if (!Directory.Exists( licenseDirectory ))
			{
				Directory.CreateDirectory( licenseDirectory );
			}

			FileDialogUtility.FileDialogProperties properties = new FileDialogUtility.FileDialogProperties()
			{
				AddExtension = true,
				CheckFileExists = true,
				InitialDirectory = licenseDirectory,
				Filter = "License Files(*.lic)|*.LIC",
				DefaultExt = "*.lic",
				Title = "Select license update file"
			};

			string fileName = FileDialogUtility.ShowOpenFileDialog( properties );

			if (!string.IsNullOrEmpty( fileName ))
			{
				m_installLicenseOp.Start( fileName );
				m_installLicenseOp.Display( ServicesContainer.ModalOverlays );
			}
		}

		#endregion

		#region Operation properties

		public IOperation InstallLicenseOperation
		{
			get { return m_installLicenseOp; }
		}

		public IOperation LicenseRequestOperation
		{
			get { return m_getLicenseRequestOp; }
		}

		public IOperation LicenseOperations
		{
			get { return m_allLicenseOps; }
		}

		#endregion // Operation properties

		#region Operations: protected functions

		private StatusResult DoGetLicenseRequest( IProgress<FileProgress> progress, CancellationToken cancellation )
		{
			// construct a composite command
			CompositeCommand command = new CompositeCommand();

			// An HTTP connection skips the delete step, so on that path the composite holds only
			// the create command and its first response is the create response.
			if ( !m_appliance.Comm.IsHTTPClient() )
			{
				// first command is to DELETE the license file (it might exist already)
				command.AddCommand( new DeleteFileCommand( LICENSE_FILE ) );
			}

			// second command creates the license request bundle file
			command.AddCommand( new CreateLicenseBundleCommand( LICENSE_FILE ) );

			// execute the command
			DataResult<CommandResponse> cmdDataResult = m_appliance.Comm.SendAndWait( command, cancellation );

			// A cancellation that arrives during the send discards any result, even a successful
			// one.
			cancellation.ThrowIfCancellationRequested();

			if (cmdDataResult.Successful)
			{
				CompositeCommandResponse compositeCommandResponse = cmdDataResult.Data as CompositeCommandResponse;
				if ( (compositeCommandResponse != null) && compositeCommandResponse.WasSuccessful() )
				{
					// if more than just a simple success, let us examine the overall status of the composite command
					// (Note that not all of the responses are positive. It's okay for the first response to the 'delete'
					// operation to indicate that the file was deleted or didn't exist already -- either is okay, here.)
					if (compositeCommandResponse.Responses.All( r => r.WasSuccessful() ))
					{
						// ('Delete' and ) 'Create' responses successful. Now we need to download the file.

						// CreateLicenseResponse doesn't contain the file. Just the access token.
						// Difference between CXP command (SFTP) and HTTP command (Web Services) is that
						// the createLicenseResponse may contain a license bundle already.
						if (compositeCommandResponse.Responses.Count > 0
							&& compositeCommandResponse.Responses[0] is DownloadFileResponse)
						{
							var downloadFileResponse = compositeCommandResponse.Responses[0] as DownloadFileResponse;
							return SaveLicensingRequest(new MemoryStream(downloadFileResponse.Data));
						}
						else
						{
							// get the file
							DownloadFileHandler fileXferHandler = new DownloadFileHandler( m_appliance.Comm, DownloadType.Other );
							// The length is passed as zero; the download handler receives only the
							// name and this placeholder length.
							FileDetails file = new FileDetails( LICENSE_FILE, DateTime.Now, 0/*length*/ );

							Stream licenseFile = fileXferHandler.DownloadFile( file, cancellation, progress );

							cancellation.ThrowIfCancellationRequested();

							// delete the file
							SendDeleteFileCommand();

							// save the file to disk
							return SaveLicensingRequest( licenseFile );
						}
					}
					else if (compositeCommandResponse.Responses[0].Status == CommandResponse.CommandStatus.LockFailed)
					{
						return new StatusResult( StatusResult.Type.Error, "License request is locked by another user." );
					}
					else
					{
						string msg = "License request failed.";
						msg += " Failure response = ";

						return new StatusResult( StatusResult.Type.Error, msg );
					}
				}
				else
				{
					return new StatusResult( StatusResult.Type.Error, "Failed to get license request. " );
				}
			}
			else
			{
				return cmdDataResult;
			}
		}

		/// <summary>
		/// Helper method that asks the user where to save the license request file and saves it there.
		/// This happens when the application retrieves a license request from the appliance.
		/// </summary>
		private StatusResult SaveLicensingRequest( Stream licenseFile )
		{
			string licenseDirectory = Path.Combine( m_appliance.ApplianceDocumentPath, "License" );
			if (!Directory.Exists( licenseDirectory ))
			{
				Directory.CreateDirectory( licenseDirectory );
			}

			FileDialogUtility.FileDialogProperties properties = new FileDialogUtility.FileDialogProperties()
			{
				AddExtension = true,
				CheckFileExists = false,
				InitialDirectory = licenseDirectory,
				Filter = "License Request Files(*.lrq)|*.LRQ",
				DefaultExt = "*.lrq",
				Title = "Save license request",
				FileName = LICENSE_FILE
			};

            string filename = null;
            // This runs on a worker task, so the save dialog is marshalled to the UI thread; the
            // call waits for the dialog before the filename is read.
            Execute.OnUIThread(() => filename = FileDialogUtility.ShowSaveFileDialog(properties));

			// A cancelled save dialog yields an empty name and still returns success, so
			// dismissing the dialog is not reported as an error.
			if (!string.IsNullOrWhiteSpace( filename ))
			{
				try
				{
					// Only I/O failures become an error result; other exceptions from the save
					// propagate to the operation.
					FileDialogUtility.SaveFileToDisk( filename, licenseFile );
				}
				catch (IOException ex)
				{
					return new StatusResult( StatusResult.Type.Error, "Failed to save license request. " + ex.Message );
				}
			}

			return StatusResult.Success;
		}

		/// <summary>
		/// Loads a license file and sends an install license command to the atm. Returns
		/// a status result indicating whether or not the operation was successful.
		/// </summary>
		public StatusResult DoInstallLicense( string fileName, IProgress<FileProgress> progress, CancellationToken cancellation )
		{
			// get the file name and open it up.
			using (FileStream file = new FileStream( fileName, FileMode.Open, FileAccess.Read ))
			{
				// read the file into our byte array.
				byte[] licenseFile = new byte[file.Length];
				// A single read is relied on to fill the whole buffer, and the cast limits the
				// file to int range.
				file.Read( licenseFile, 0, (int)file.Length );
				// Closing inside the using block is redundant with disposal but harmless; the
				// bytes are already in memory.
				file.Close();

				// get the path for the key file
				string keyPath = ServicesContainer.Main.PlatformDataFolder;
				keyPath += "\\bin";
				// import the public key from the key file
				string keyFile = keyPath + "\\module.dat";
				string sellelinKeyFile = keyPath + "\\sellelin.dat";
				// Both public keys are loaded from the platform bin folder and passed to the
				// verification, so a license signed with either key format is checked against
				// them.
				var publicKey = CryptoUtility.LoadKey( keyFile );
				var publicKey2 = CryptoUtility.LoadKey( sellelinKeyFile );

				// create a license info for internal use, verify license
				var licenseInfo = LicenseInfo.Load( licenseFile, publicKey, publicKey2 );
				// A null result means the license failed to parse or verify; nothing has been sent
				// to the appliance at this point.
				if (licenseInfo == null)
				{
					// Error case: License has a bad key. Show a message
					return new StatusResult( StatusResult.Type.Error, "License file has bad format or key." );
				}

				// prompt the user with License Agreements for each feature with an agreement text.
				try
				{
					// Agreements are shown before any command is sent, so declining one leaves the
					// appliance untouched and is reported as a warning, not an error.
					m_appliance.Licensing.HandleLicenseAgreements( licenseInfo );
				}
				catch (LicenseAgreementsCancelledException e)
				{
					return new StatusResult( StatusResult.Type.Warning, e.Message );
				}

				// create a command for installing the license (to send to the ATM)
				AdminInstallLicenseCommand installCmd = new AdminInstallLicenseCommand( licenseFile,
					false/*the appliance isn't allowed to restart, yet*/,
					false/*don't force the update of any features*/ );

				// The first attempt does not allow a restart; the recursive helper enables it only
				// after the appliance reports it could not stop on its own.
				return InstallLicenseRecursive( installCmd );
			}
		}

		/// <summary>
		/// Recursion depth is at most two: the only recursive call first sets AllowRestart, and a
		/// second RestartRequired with it set returns an error.
		/// </summary>
		private StatusResult InstallLicenseRecursive( InstallLicenseCommand installCmd )
		{
			DataResult<CommandResponse> result = m_appliance.Comm.ExecuteAndWait( installCmd,
				true,				// request restart
				cmd => ServicesContainer.MessageBox.Query( "The appliance must be stopped before the license can be updated. Are you sure you want to stop the appliance?", // status messages
														   "Stop appliance",
														   true ),					// default is "Yes" (Stop the appliance)
				cmd => m_appliance.Comm.RequestRestart( "Updating license...",
					"Installing this license requires that the appliance be restarted.\n" +
					"Would you like to install the license and restart the appliance?",
					"Restart required" ),
				null );							// nothing to do when aborting


			if (result.Successful)
			{
				switch (result.Data.Status)
				{
				case CommandResponse.CommandStatus.Success:
					// Only a plain success re-checks the license state; the grace-period success
					// returns without that check.
					UpdateLicense( installCmd );
					return new StatusResult( StatusResult.Type.Information, "License was successfully updated." );
				case CommandResponse.CommandStatus.LicenseGracePeriodStarted:
					return new StatusResult( StatusResult.Type.Information, "License was successfully installed under a grace period.\nYou must get a new license for this appliance." );
				default:
				// this is handled below
					break;
				}
			}
			else
			{
				if (result.Cancelled)
				{
					return new StatusResult( StatusResult.Type.Warning, "License update cancelled" );
				}
				else if ((result.Data != null))
				{
					switch (result.Data.Status)
					{
					case CommandResponse.CommandStatus.LicenseHWMismatch:
						// send an error to the screen
						return new StatusResult( StatusResult.Type.Error, "License does not match FLASH. You must get a new license for this appliance." );
					case CommandResponse.CommandStatus.WrongLicenseVersion:
						return new StatusResult( StatusResult.Type.Error, "Update license failed. Wrong license version.\nThe version on this license file must be one greater than the version on the license request." );
					case CommandResponse.CommandStatus.RestartRequired:
						// appliance could not be stopped automatically. attempt to install the license zip again, this time allowing the appliance to restart
						if ( !installCmd.AllowRestart )
						{
							// recursive behavior
							installCmd.AllowRestart = true;
							return InstallLicenseRecursive( installCmd );
						}
						else
						{
							// if the ATM reports that it can't restart when we've asked it to, there is nothing we can do
							return new StatusResult( StatusResult.Type.Error, "Appliance failed to restart even though permission was given to restart!" );
						}
					default:
					// this is handled below
						break;
					}
				}
			}

			return new StatusResult( StatusResult.Type.Error, "Update license failed!" );
		}

		private void UpdateLicense( InstallLicenseCommand installCmd )
		{
			// Check license. (The application now has that responsibility).
			GetLicenseInfoCommand licenseCommand = new GetLicenseInfoCommand();
			CommandResponse resp = m_appliance.Comm.SendCommandAndWait( licenseCommand );
			LicenseInfoResponse licenseInfoResp = resp as LicenseInfoResponse;

			// RestartRequired from the license query means the new license is not yet active because the
			// appliance was not restarted.
			if ( (licenseInfoResp != null) && (licenseInfoResp.Status == CommandResponse.CommandStatus.RestartRequired) )
			{
				// did not update, we do not have permission from the user to restart the appliance
				// inform and restart
				Execute.OnUIThread( () =>
				{
					if ( ServicesContainer.MessageBox.Query( "The appliance has not been restarted. Would you like to restart now?", // status messages
															 "Restart",
															 true ) )					// default is "Yes" (Stop the appliance)
					{
						// Sent as the system screen's restart, without asking a second time.
						new CommandOperation( this, m_appliance.Comm, () => new AdminRestartApplianceCommand() )
						{
							Description = "Restarting the appliance...",
							OperationDescription = new CommandOperationDescription() { DisplayRestart = false, RestartReason = "Restarting appliance..." }
						}.Start();
						ServicesContainer.MessageBox.Show( "The appliance is restarting. Please close and reopen the license window."
														 , "Restart required"
														 , System.Windows.MessageBoxButton.OK
														 , System.Windows.MessageBoxImage.Information
														 , System.Windows.MessageBoxResult.OK );
					}
				} );
			}
		}

		/// <summary>
		/// The lock and unlock commands name the same request file, so a lock taken with this
		/// command is released by SendUnlockFileCommand.
		/// </summary>
		public static LockCommand GetLockFileCommand()
		{
			LockCommand lockCmd = new LockCommand();
			List<Lock> listOfLocks = new List<Lock>();
			listOfLocks.Add( new Lock( CommBaseLockType.FILE, LICENSE_FILE ) );
			lockCmd.Locks = listOfLocks;
			return lockCmd;
		}

		public void SendUnlockFileCommand()
		{
			UnlockCommand unLockCmd = new UnlockCommand();
			List<Lock> listOfLocks = new List<Lock>();
			listOfLocks.Add( new Lock( CommBaseLockType.FILE, LICENSE_FILE ) );
			unLockCmd.Locks = listOfLocks;
			m_appliance.Comm.Send( unLockCmd );
		}

		public void SendDeleteFileCommand()
		{
			DeleteFileCommand delFileCmd = new DeleteFileCommand( LICENSE_FILE );
			m_appliance.Comm.Send( delFileCmd );
		}

		#endregion

		#endregion

		#region Private members

		IAppliance m_appliance;
		ObservableCollection<LicenseOption> m_licenseOptions;

		// observable properties that we monitor

		PropertyObserver<ApplianceStatus> m_obs;

		// operations
		private OperationWithStatus<string> m_installLicenseOp;
		private OperationWithStatus m_getLicenseRequestOp;
		AggregateOperation m_allLicenseOps;

		#endregion
	}
}
