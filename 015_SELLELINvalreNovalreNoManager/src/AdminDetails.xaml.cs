using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Threading;
using System.Security.Cryptography;


using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.EditModel.Security;

using SELLELIN.valreNo.InterfaceControls;
using SELLELIN.Controls.ViewPaneLibrary;
using SELLELIN.Tools;
using SELLELIN.Controls;

using Util = SELLELIN.valreNo.InterfaceControls.Util;

namespace SELLELIN.valreNo.valreNoManager {
    public partial class AdminDetails : UserControl {
        /// <summary>
        /// Name of the license request file on the appliance. The license chain uses it as the lock
        /// name, as the file that is deleted and recreated, as the download target and as the
        /// default save name.
        /// </summary>
        private const string licenseFile = "license.lrq";
        /// <summary>
        /// Name of the full backup file on the appliance. BackupAppliance locks, deletes and
        /// recreates it, and the download callback deletes and unlocks it again.
        /// </summary>
        private const string backupFile = "appliance.bak";
        /// <summary>
        /// Name of the support package on the appliance. The support-info chain uses it as the lock
        /// name, the delete target and the context object.
        /// </summary>
        public const string supportInfoFile = "support.zip";
        public const string supportSettingsFileLock = "support.sellelin";
        /// <summary>
        /// Appliance currently shown by the panel; it is set only through the Appliance property.
        /// </summary>
        private Appliance m_appliance = null;
        /// <summary>
        /// Chooses the kind of backup OnBackup makes: true gives the full .bak chain through
        /// BackupAppliance, false gives the .xml configuration chain through EnumCommand. The two
        /// radio-button handlers toggle it, and it starts as true.
        /// </summary>
        private bool m_completeBackup = true;

        /// <summary>
        /// Context object carried through the full restore chain (DoRestoreImpl,
        /// PrepareToRestoreApplianceFinished, UploadApplianceBackupFinished). The local path is
        /// needed for the upload, and the license choice is copied onto RestoreBackupCommand at the
        /// end.
        /// </summary>
        private class RestoreApplianceInfo {
            public string RestorePath;
            public bool PreserveLicense;

            public RestoreApplianceInfo(string restorePath, bool preserveLicense) {
                this.RestorePath = restorePath;
                this.PreserveLicense = preserveLicense;
            }
        }

        /// <summary>
        /// Builds the tabs and child controls defined in XAML; appliance data is filled in later,
        /// when the Appliance property is set.
        /// </summary>
        public AdminDetails() {
            InitializeComponent();
        }

        // event handler functions ///////////////////////////////////////////////////////

        // This method does all control initialization which cannot occur from within a constructor.
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // The logs control gets its one-time setup here, and InitAppliance runs later from the
            // Appliance setter for each appliance. WPF can raise Loaded again if the control is
            // re-added to the visual tree, so this may run more than once.
            this.configureLogsAdmin.Init();

            // Give focus to the first field
            this.generalAdmin.ApplianceName.Focus();
        }

        // properties ////////////////////////////////////////////////////////////////////
        public Appliance Appliance {
            get {
                return m_appliance;
            }
            set {
                // Assigning the same instance does nothing. To refresh the same appliance, set
                // null first and then assign it again, as RestoreConfigFinished does.
                if (value != m_appliance) {
                    if (value != null) {
                        m_appliance = value;

                        // The username comes from App.CurAppliance, but the permission table comes
                        // from the assigned appliance. For a non-admin, the early return leaves
                        // m_appliance set but skips all of the tab initialization below, so only
                        // the network tab and the tabs outside this list stay usable.
                        if (!(m_appliance.UserPermissions.CheckPermission(App.CurAppliance.Username, Permission.ADMIN.Name))) {
                            // hide them all
                            GeneralTab.Visibility = Visibility.Collapsed;
                            SystemTab.Visibility = Visibility.Collapsed;
                            TimeManagementTab.Visibility = Visibility.Collapsed;
                            LicenseManagementTab.Visibility = Visibility.Collapsed;
                            ConfigureLogsTab.Visibility = Visibility.Collapsed;
                            UsersTab.Visibility = Visibility.Collapsed;
                            UpdateTab.Visibility = Visibility.Collapsed;
                            PowerModeTab.Visibility = Visibility.Collapsed;

                            // default the selection to the first admin tab
                            TabControl.SelectedItem = NetworkTab;
                            return;
                        } else {
                            // Admins see every admin tab, but the power mode tab also depends on
                            // the SystemLimits flag, and the users tab is checked again further
                            // down.
                            GeneralTab.Visibility = Visibility.Visible;
                            SystemTab.Visibility = Visibility.Visible;
                            TimeManagementTab.Visibility = Visibility.Visible;
                            LicenseManagementTab.Visibility = Visibility.Visible;
                            ConfigureLogsTab.Visibility = Visibility.Visible;
                            UsersTab.Visibility = Visibility.Visible;
                            UpdateTab.Visibility = Visibility.Visible;
                            if (SystemLimits.Instance.ShowPowerMode) {
                                PowerModeTab.Visibility = Visibility.Visible;
                            } else {
                                PowerModeTab.Visibility = Visibility.Collapsed;
                            }
                        }

                        // general
                        this.configureLogsAdmin.InitAppliance();
                        // Fills the General tab from the device details. The ApplianceName field
                        // filled here is the one UserControl_Loaded focuses.
                        this.generalAdmin.ApplianceName.Text = m_appliance.ComputerName;
                        this.generalAdmin.ApplianceType.Text = m_appliance.DeviceDetails.Name;
                        this.generalAdmin.Init();
                        // value and m_appliance are the same object at this point. The version
                        // text starts with a space so it sits apart from its label.
                        this.generalAdmin.BFVersion.Text = " " + value.VersionStr1;
                        // Shows the serial number in decimal and in hex, so a serial of 255
                        // displays as "255 (or 0xFF)".
                        this.generalAdmin.ApplianceSerialNumber.Text = m_appliance.DeviceDetails.SerialNum.ToString() + string.Format(" (or 0x{0:X})", m_appliance.DeviceDetails.SerialNum);

                        // license
                        this.optionsList.ItemsSource = m_appliance.licenseOptions;

                        // The expiration label binds one way to App.CurAppliance rather than
                        // m_appliance. It updates whenever that object raises a change
                        // notification for LicenseExpirationText.
                        var binding = new Binding("LicenseExpirationText");
                        binding.Source = App.CurAppliance;
                        binding.Mode = BindingMode.OneWay;
                        this.expirationText.SetBinding(Label.ContentProperty, binding);

                        // power mode
                        SetPowerMode();

                        // time management
                        this.timeManagementSetTimeAdmin.Init();
                        // The three time-management controls initialize themselves after the
                        // appliance is assigned; their order here has no data passed between them.
                        this.timeManagementSetTimeZoneAdmin.Init();
                        this.timeManagementTimeSyncAdmin.Init();

                        // users
                        this.userCtrl.Appliance = m_appliance;
                        // Runs after the admin branch above, so even an admin loses the users tab
                        // when the appliance has no security database.
                        if (m_appliance.SecurityDatabase != null) {
                            this.UsersTab.Visibility = Visibility.Visible;
                        } else {
                            this.UsersTab.Visibility = Visibility.Collapsed;
                        }

                        // set default selected tab
                        TabControl.SelectedIndex = 0;
                    } else {
                        // Clearing the appliance resets only the field and the DataContext; tab
                        // visibility and the values already shown in the child controls stay as
                        // they were.
                        m_appliance = null;
                        this.DataContext = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks all three radio buttons, then checks the one that matches
        /// App.CurAppliance.PowerMode. Any other value leaves all three unchecked, and
        /// OnSetPowerMode then reads that state as NoBackup.
        /// </summary>
        private void SetPowerMode() {
            this.PowerModeBattery.IsChecked = false;
            this.PowerModeNoBackup.IsChecked = false;
            this.PowerModeUPS.IsChecked = false;

            switch (App.CurAppliance.PowerMode) {
                case PowerMode.NoBackup:
                    this.PowerModeNoBackup.IsChecked = true;
                    break;
                case PowerMode.Battery:
                    this.PowerModeBattery.IsChecked = true;
                    break;
                case PowerMode.UPS:
                    this.PowerModeUPS.IsChecked = true;
                    break;
            }
        }

        // license //////////////////////////////////////////////////////////
        private void OnReadLicense(object sender, RoutedEventArgs e) {
            // The order of the three commands matters. Taking the lock first makes a concurrent
            // request show up as LockFailed in the first response, and deleting the old file makes
            // the create step write a fresh request.
            var comp = new CompositeCommand();
            comp.AddCommand(GetLockFileCommand(licenseFile));
            comp.AddCommand(new DeleteFileCommand(licenseFile));
            var createLicenseCmd = new CreateLicenseBundleCommand(licenseFile);
            comp.AddCommand(createLicenseCmd);

            // With no communication channel nothing is sent and no blocking overlay appears. The
            // file name goes along as context and becomes licenseRequestPath in the callback.
            if (App.CurAppliance.Comm != null) {
                App.MainWindow.StartBlocking("Getting license request from appliance...");
                App.CurAppliance.Comm.SendCommandAsync(comp, licenseFile, CreateLicenseFinished, Dispatcher);
            }
        }

        /// <summary>
        /// On success, downloads the request file the appliance just created. On failure,
        /// LockFailed in the first response means another client holds the lock, so no unlock is
        /// sent. Any other failure releases this client's lock and reports the status of the last
        /// response, which is the create step.
        /// </summary>
        private void CreateLicenseFinished(CommandResponse resp, object contextObj) {
            string licenseRequestPath = contextObj as string;

            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success) {
                var downloadHandler = new DownloadFileHandler(App.CurAppliance.Comm);
                // The size is passed as 0, and no progress handler is attached, so this download
                // runs without a progress bar, unlike the backup and support downloads.
                var fileDetails = new FileDetails(licenseRequestPath, DateTime.Now, 0);
                downloadHandler.DownloadFileAsync(fileDetails, DownloadLicenseFileComplete, Dispatcher, null);
            } else {
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    // see if it was busy
                    if (respList.Responses[0].Status == CommandResponse.CommandStatus.LockFailed) {
                        App.ShowMessageBox("License request is locked by another user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        // The lock was taken by this client, so it is released before the error is
                        // shown.
                        SendUnlockFileCommand(licenseRequestPath);
                        App.ShowMessageBox("License request failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    // A null or non-composite response lands here; the unlock is still sent in
                    // case the lock was taken.
                    SendUnlockFileCommand(licenseRequestPath);
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Builds a LockCommand that holds a single file lock on the given name.
        /// SendUnlockFileCommand releases it when called with the same name.
        /// </summary>
        static public LockCommand GetLockFileCommand(string filename) {
            LockCommand lockFileCmd = new LockCommand();
            var lockList = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
            lockList.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(SELLELIN.valreNo.EditModel.EditCommands.LockType.File, filename));
            lockFileCmd.Locks = lockList;
            return lockFileCmd;
        }

        /// <summary>
        /// Fire-and-forget: with no context, callback or dispatcher, the unlock result is never
        /// seen. It expects App.CurAppliance.Comm to be non-null.
        /// </summary>
        static public void SendUnlockFileCommand(string filename) {
            var cmd = new UnlockCommand();
            var lockList = new List<SELLELIN.valreNo.EditModel.EditCommands.Lock>();
            lockList.Add(new SELLELIN.valreNo.EditModel.EditCommands.Lock(SELLELIN.valreNo.EditModel.EditCommands.LockType.File, filename));
            cmd.Locks = lockList;

            App.CurAppliance.Comm.SendCommandAsync(cmd, null, null, null);
        }

        /// <summary>
        /// Fire-and-forget delete of a file on the appliance; any error in the response goes
        /// unreported.
        /// </summary>
        static public void SendDeleteFileCommand(string filename) {
            var cmd = new DeleteFileCommand(filename);
            App.CurAppliance.Comm.SendCommandAsync(cmd, null, null, null);
        }

        /// <summary>
        /// Removes the appliance copy and releases the lock before the save dialog opens, so the
        /// lock is not held while the user picks a path. The delete is queued before the unlock, so
        /// the file is removed while it is still locked.
        /// </summary>
        private void DownloadLicenseFileComplete(Stream licStream, object contextObj) {
            App.MainWindow.StopBlocking();

            SendDeleteFileCommand(licenseFile);
            SendUnlockFileCommand(licenseFile);

            FileDlgProperties fileDlgProp = new FileDlgProperties();
            fileDlgProp.CheckFileExists = false;                      // it doesn't need to exist
            // Proposes a License folder under the user's base folder. CreateDirectory does nothing
            // if the folder already exists.
            fileDlgProp.InitialDirectory = Util.GetBaseUserFolder() + @"License\";
            System.IO.Directory.CreateDirectory(fileDlgProp.InitialDirectory);
            fileDlgProp.Filter = "License Request Files(*.lrq)|*.LRQ";
            fileDlgProp.DefaultExt = "*.lrq";
            fileDlgProp.Title = "Save License Request";
            fileDlgProp.FileName = licenseFile;
            string saveLicPath = Util.ShowSaveFileDialog(fileDlgProp);

            // Only I/O and access-denied errors are caught; they appear as a warning with the
            // system message.
            try {
                Util.SaveFileToDisk(saveLicPath, licStream);
            }
            catch (Exception ioexcep) when (ioexcep is IOException || ioexcep is UnauthorizedAccessException) {
                App.ShowMessageBox(ioexcep.Message, "Get license request failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Lets the user pick a .lic file and reads all of it into memory. It then parses and
        /// checks the file with two RSA keys loaded from .dat files beside the executable, and
        /// hands the raw bytes to LicenseAgreementManager, which calls LicenseAgreementCompleted
        /// when the user is done.
        /// </summary>
        private void OnUpdateLicense(object sender, RoutedEventArgs e) {
            FileDlgProperties fileDlgProp = new FileDlgProperties();
            fileDlgProp.CheckFileExists = false;                      // it doesn't need to exist
            fileDlgProp.InitialDirectory = Util.GetBaseUserFolder() + @"License\";
            System.IO.Directory.CreateDirectory(fileDlgProp.InitialDirectory);
            fileDlgProp.Filter = "License Files(*.lic)|*.LIC";
            fileDlgProp.DefaultExt = "*.lic";
            fileDlgProp.Title = "Select License Update File";
            string fileName = Util.ShowOpenFileDialog(fileDlgProp);

            // A null or empty path means the dialog was cancelled, and nothing else happens.
            if (!string.IsNullOrEmpty(fileName))    // not cancelled
            {
                // open the file and read the license
                FileStream licFile;

                // Any error opening the file ends the flow with a generic message; the exception
                // text is not shown.
                try {
                    licFile = new FileStream(fileName, FileMode.Open);
                }
                catch {
                    App.ShowMessageBox("Error opening license file", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Reads the whole file in one call into a buffer sized to the file length; these
                // bytes, not the parsed LicenseInfo, are what is sent to the appliance.
                byte[] licBuf = new byte[licFile.Length];
                licFile.Read(licBuf, 0, (int)(licFile.Length));
                licFile.Close();

                // Both key files are found relative to the application's base directory, not the
                // working directory.
                string moduleKeyFile = AppDomain.CurrentDomain.BaseDirectory + "module.dat";
                string SELLELINKeyFile = AppDomain.CurrentDomain.BaseDirectory + "sellelin.dat";
                RSACryptoServiceProvider moduleKey = SELLELIN.valreNo.EditModel.Util.LoadKey(moduleKeyFile);
                RSACryptoServiceProvider sellelinKey = SELLELIN.valreNo.EditModel.Util.LoadKey(SELLELINKeyFile);
                string failMsg = "The license file was NOT updated on the appliance due to bad format or key.";

                // A load that throws and a load that returns null both end with the same failure
                // message.
                LicenseInfo tempLicenseInfo = null;
                try {
                    tempLicenseInfo = LicenseInfo.Load(fileName, moduleKey, sellelinKey);
                } catch(Exception ) {
                    App.MainWindow.StopBlocking();
                    App.ShowMessageBox(failMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (tempLicenseInfo == null) {
                    App.MainWindow.StopBlocking();
                    App.ShowMessageBox(failMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // licBuf is the context object, so LicenseAgreementCompleted receives the
                // unchanged file bytes as a byte array.
                LicenseAgreementManager licAgreementMgr = new LicenseAgreementManager(App.MainWindow, App.CurAppliance.Config, App.CurAppliance.EditHandler, App.CurAppliance.Comm, tempLicenseInfo, App.MainWindow.OpenDialog, LicenseAgreementCompleted, licBuf);
                licAgreementMgr.HandleLicenseAgreements();
            }
        }

        /// <summary>
        /// If the user accepted the agreements, installs the license through EditHandler rather
        /// than Comm. Its callback also receives the command object, which UpdateLicenseFinished
        /// needs so it can retry. If the user declined, the blocking overlay is cleared.
        /// </summary>
        private void LicenseAgreementCompleted(bool agreementsAcknowledged, object contextObj) {
            if (agreementsAcknowledged) {
                App.MainWindow.StartBlocking("Updating license on appliance...");
                // The command is first sent without permission to restart; UpdateLicenseFinished
                // may resend this same object with AllowRestart set to true.
                var installLicenseCmd = new valreNo.valreNoManager.ManagerCommands.ManagerInstallLicenseCommand(contextObj as byte[], false, false);
                App.CurAppliance.EditHandler.ExecuteCommand(installLicenseCmd, UpdateLicenseFinished, Dispatcher, null);
            } else {
                App.MainWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Maps the install status to a message, and shows nothing when the response is null. For
        /// RestartRequired, a Yes sets AllowRestart on the same command, arms the reconnect wait
        /// and sends it again with this method as the callback, so the second result is handled
        /// here too.
        /// </summary>
        private void UpdateLicenseFinished(CommandResponse resp, Command cmd, object contextObj) {
            App.MainWindow.StopBlocking();
            if (resp != null) {
                switch (resp.Status) {
                    case CommandResponse.CommandStatus.Success:
                        App.MainWindow.SetJavaIconVisibility();
                        App.ShowMessageBox("License was successfully updated.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    case CommandResponse.CommandStatus.LicenseGracePeriodStarted:
                        App.ShowMessageBox("License was successfully installed under a grace period.\nYou must get a new license for this appliance.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    case CommandResponse.CommandStatus.RestartRequired:
                        if (App.ShowMessageBox("Installing this license requires that the appliance be restarted.\nWould you like to install the license and restart the appliance?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                            var uc = cmd as valreNo.valreNoManager.ManagerCommands.ManagerInstallLicenseCommand;
                            if (uc != null) {
                                uc.AllowRestart = true;
                                // The reconnect wait is armed before the command is resent, so
                                // MainWindow already expects the connection to drop when the
                                // appliance restarts.
                                App.MainWindow.ReconnectPending("Installing license...", InstallLicenseCommand.ExecuteTime, InstallLicenseCommand.ReconnectTime);
                                App.CurAppliance.EditHandler.ExecuteCommand(uc, UpdateLicenseFinished, Dispatcher, null);
                            }
                        }
                        break;
                    case CommandResponse.CommandStatus.LicenseHWMismatch:
                        App.ShowMessageBox("License does not match FLASH. You must get a new license for this appliance.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case CommandResponse.CommandStatus.WrongLicenseVersion:
                        // This branch uses a warning icon even though the dialog title is "Error",
                        // and so do the BadMode and default branches.
                        App.ShowMessageBox("Update license failed. Wrong license version.\nThe version on this license file must be one greater than the version on the license request.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    case CommandResponse.CommandStatus.BadMode:
                        App.ShowMessageBox("Update license failed.\nThe appliance must be stopped before the license can be updated.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    default:
                        App.ShowMessageBox("Update license failed!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                }
            }
        }

        // power mode ////////////////////////////////////////////////////////
        private void OnSetPowerMode(object sender, RoutedEventArgs e) {
            // The default button is No, and any answer other than Yes leaves the power mode
            // unchanged.
            if (App.ShowMessageBox("Changing the power mode requires that the appliance be restarted.\nWould you like to change the power mode and restart the appliance?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                return;
            }

            PowerMode powerMode;
            // Reads the radio buttons in a fixed order: UPS first, then Battery, and NoBackup when
            // neither is checked.
            if (this.PowerModeUPS.IsChecked == true) {
                powerMode = PowerMode.UPS;
            }
            else if (this.PowerModeBattery.IsChecked == true) {
                powerMode = PowerMode.Battery;
            }
            else {
                powerMode = PowerMode.NoBackup;
            }

            CompositeCommand comp = new CompositeCommand();

            // The halt goes first; SetPowerModeComplete reports a failure of that first response
            // as a failure to stop the appliance.
            SetModeCommand changeModeCmd = new SetModeCommand(Config.Mode.Halted);
            comp.AddCommand(changeModeCmd);

            SetPowerModeCommand changePowerModeCmd = new SetPowerModeCommand(powerMode);
            comp.AddCommand(changePowerModeCmd);

            if (App.CurAppliance.Comm != null) {
                // The reconnect wait is armed before the overlay and before the send, using the
                // timings exposed by SetPowerModeCommand.
                App.MainWindow.ReconnectPending("Changing power mode...", SetPowerModeCommand.ExecuteTime, SetPowerModeCommand.ReconnectTime);
                App.MainWindow.StartBlocking("Changing the power mode on the appliance...");
                App.CurAppliance.Comm.SendCommandAsync(comp, null, SetPowerModeComplete, Dispatcher);
            }
        }

        /// <summary>
        /// On success it only shows a confirmation. On failure it reports the halt status if the
        /// first response failed, otherwise the status of the last response (the power mode
        /// change); a non-composite response gets the generic exception message.
        /// </summary>
        private void SetPowerModeComplete(CommandResponse resp, object contextObj) {
            App.MainWindow.StopBlocking();

            if (resp.Status == CommandResponse.CommandStatus.Success) {
                App.ShowMessageBox("The appliance power mode was successfully updated.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            } else {
                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    if (respList.Responses[0].Status != CommandResponse.CommandStatus.Success) {
                        // failed to stop the appliance
                        App.ShowMessageBox("Failed to stop appliance. Failure response = " + respList.Responses[0].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        App.ShowMessageBox("Set power mode failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // system ///////////////////////////////////////////////////////////

        private void OnRestart(object sender, RoutedEventArgs e) {
            // Sends a single ShutdownCommand with true, and arms the reconnect wait with
            // ShutdownCommand timings so the connection loss during the restart is expected.
            if (App.ShowMessageBox("Are you sure you want to restart the appliance?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                CompositeCommand comp = new CompositeCommand();
                ShutdownCommand shutdownCmd = new ShutdownCommand(true);
                comp.AddCommand(shutdownCmd);

                if (App.CurAppliance.Comm != null) {
                    App.MainWindow.StartBlocking("Restarting appliance...");
                    App.MainWindow.ReconnectPending("Restarting appliance...", ShutdownCommand.ExecuteTime, ShutdownCommand.ReconnectTime);
                    App.CurAppliance.Comm.SendCommandAsync(comp, null, RestartComplete, Dispatcher);
                }
            }
        }

        /// <summary>
        /// On success it disconnects and does not call StopBlocking. On failure it clears the
        /// overlay and reports the status of the last response.
        /// </summary>
        private void RestartComplete(CommandResponse resp, object contextObj) {
            if (resp.Status == CommandResponse.CommandStatus.Success) {
                App.CurAppliance.Disconnect();
            } else {
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    App.ShowMessageBox("Appliance restart failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnShutdown(object sender, RoutedEventArgs e) {
            // Same flow as OnRestart, but with ShutdownCommand(false); no reconnect wait is armed
            // here.
            if (App.ShowMessageBox("Are you sure you want to shutdown the appliance?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                CompositeCommand comp = new CompositeCommand();
                ShutdownCommand shutdownCmd = new ShutdownCommand(false);
                comp.AddCommand(shutdownCmd);

                if (App.CurAppliance.Comm != null) {
                    App.MainWindow.StartBlocking("Shutting down the appliance...");
                    App.CurAppliance.Comm.SendCommandAsync(comp, null, ShutdownComplete, Dispatcher);
                }
            }
        }

        /// <summary>
        /// Mirrors RestartComplete: success disconnects, and failure clears the overlay and reports
        /// the last response.
        /// </summary>
        private void ShutdownComplete(CommandResponse resp, object contextObj) {
            if (resp.Status == CommandResponse.CommandStatus.Success) {
                App.CurAppliance.Disconnect();
            } else {
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    App.ShowMessageBox("Shutdown appliance failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ViewLimits(object sender, RoutedEventArgs e) {
            // Opens a new SystemLimitsPane in a MainWindow dialog titled "System Limits" each time
            // the button is pressed.
            App.MainWindow.OpenDialog("System Limits", new SystemLimitsPane(), false);
        }

        // backup                                          //
        private void OnSelectCompleteBackup(object sender, RoutedEventArgs e) {
            // Radio-button handler; the choice takes effect the next time OnBackup runs.
            m_completeBackup = true;
        }

        private void OnSelectConfigOnlyBackup(object sender, RoutedEventArgs e) {
            // Radio-button handler that selects the configuration-only .xml backup.
            m_completeBackup = false;
        }

        private void OnBackup(object sender, RoutedEventArgs e) {
            // A full backup passes false so that no update follows the backup; OnUpdate passes
            // true instead.
            if (m_completeBackup) {
                BackupAppliance(false);
                return;
            }

            // The configuration-only path asks the appliance to write out its current
            // configuration; EnumConfigFinished then downloads the file the appliance reports.
            var enumCmd = new EnumCommand(EnumCommand.Type.CurrentConfig, null, null);    // retrieve config file
            if (App.CurAppliance.Comm != null) {
                // Check for certs
                var serverCerts = App.CurAppliance.Config.GetCerts(Cert.CertType.User);

                var trustCerts = App.CurAppliance.Config.GetCerts(Cert.CertType.Store);

                // The certificate warning only informs; the backup continues whether or not server
                // or trust-store certificates are present.
                if (serverCerts.Count > 0 || trustCerts.Count > 0) {
                    App.ShowMessageBox("The configuration contains references to certificates. Remember to backup the certificates as well as the transaction configuration", "Warning");
                }

                App.MainWindow.ShowBusyProgressBar();
                App.MainWindow.StartBlocking("Retrieving the backup configuration file...");

                // No context is needed, because the appliance reports the file to download in its
                // FileCreatedResponse.
                App.CurAppliance.Comm.SendCommandAsync(enumCmd, null, EnumConfigFinished, Dispatcher);
            }
        }

        /// <summary>
        /// Continues only if the response is a FileCreatedResponse whose status is FileCreated, and
        /// downloads the reported file with progress updates. Any other response just removes the
        /// overlay without a message.
        /// </summary>
        private void EnumConfigFinished(CommandResponse resp, object contextObj) {
            var fileCreated = resp as FileCreatedResponse;
            if (fileCreated != null && resp.Status == CommandResponse.CommandStatus.FileCreated) {
                var dh = new DownloadFileHandler(App.CurAppliance.Comm);
                dh.FileDownloadProgress += new EventHandler<UpdateProgressEventArgs>(UpdateProgress);
                dh.DownloadFileAsync(fileCreated.FileDetails, DownloadConfigFileComplete, Dispatcher, null);
            } else {
                App.MainWindow.StopBlocking();
            }
        }

        /// <summary>
        /// Suggests a name such as "&lt;ComputerName&gt;_Config_yyyy-MM-dd HH_mm_ssZ.xml". The "u"
        /// format writes the time with colons, and the two Replace calls turn colons and slashes in
        /// the whole name into underscores so the name is valid on Windows.
        /// </summary>
        private void DownloadConfigFileComplete(Stream stream, object contextObj) {
            App.MainWindow.StopBlocking();

            FileDlgProperties fileDlgProp = new FileDlgProperties();
            fileDlgProp.CheckFileExists = false;                      // it doesn't need to exist
            fileDlgProp.InitialDirectory = Util.GetBaseUserFolder() + @"Backup\";
            System.IO.Directory.CreateDirectory(fileDlgProp.InitialDirectory);
            fileDlgProp.Filter = "Configuration Backup Files(*.xml)|*.XML";
            fileDlgProp.DefaultExt = "*.xml";
            fileDlgProp.Title = "Configuration File Retrieved, Save Configuration Backup";
            string bkupFileName = App.CurAppliance.ComputerName + "_Config_" + DateTime.Now.ToString("u") + ".xml";
            bkupFileName = bkupFileName.Replace(':', '_');
            bkupFileName = bkupFileName.Replace('/', '_');
            fileDlgProp.FileName = bkupFileName;
            string backupConfigPath = Util.ShowSaveFileDialog(fileDlgProp);

            try {
                // A null path means the save dialog was cancelled; the downloaded stream is then
                // not written.
                if (backupConfigPath != null) {
                    Util.SaveFileToDisk(backupConfigPath, stream);
                }
            }
            catch (Exception ioexcep) when (ioexcep is IOException || ioexcep is UnauthorizedAccessException) {
                App.ShowMessageBox(ioexcep.Message, "Backup Appliance Save Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Locks, deletes and recreates the backup file on the appliance in the same order as the
        /// license request. bDoUpdate rides along as context to DownloadBackupFileComplete, which
        /// offers to continue into DoUpdate when it is true.
        /// </summary>
        private void BackupAppliance(bool bDoUpdate) {
            var comp = new CompositeCommand();
            comp.AddCommand(GetLockFileCommand(backupFile));
            comp.AddCommand(new DeleteFileCommand(backupFile));
            var backupCmd = new CreateBackupCommand(backupFile);
            comp.AddCommand(backupCmd);

            if (App.CurAppliance.Comm != null) {
                App.MainWindow.StartBlocking("Creating the appliance backup file...");
                App.CurAppliance.Comm.SendCommandAsync(comp, bDoUpdate, CreateBackupFinished, Dispatcher);
            }
        }

        /// <summary>
        /// On success, asks for the file size first. A positive size turns on the progress bar and
        /// its handler; a size of 0 (file not listed) downloads without progress. Failures are
        /// handled as in CreateLicenseFinished: no unlock on LockFailed, otherwise unlock and
        /// report.
        /// </summary>
        private void CreateBackupFinished(CommandResponse resp, object contextObj) {
            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success) {
                App.MainWindow.UpdateBlockingMessage("Retrieving the appliance backup file...");

                var dh = new DownloadFileHandler(App.CurAppliance.Comm);
                // GetFileLength sends a synchronous command, so this callback waits for the file
                // listing before the download starts.
                long size = GetFileLength(backupFile);
                var fileDetails = new FileDetails(backupFile, DateTime.Now, size);
                if (size > 0) {
                    App.MainWindow.ShowBusyProgressBar();
                    dh.FileDownloadProgress += new EventHandler<UpdateProgressEventArgs>(UpdateProgress);
                }

                dh.DownloadFileAsync(fileDetails, DownloadBackupFileComplete, Dispatcher, contextObj);
            } else {
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    // see if it was busy
                    if (respList.Responses[0].Status == CommandResponse.CommandStatus.LockFailed) {
                        App.ShowMessageBox("Appliance backup is locked by another user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        SendUnlockFileCommand(backupFile);
                        App.ShowMessageBox("Appliance backup failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    SendUnlockFileCommand(backupFile);
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Lists the appliance's current directory synchronously and returns the size of the entry
        /// whose name matches, ignoring case through ToLower. It returns 0 when the response is not
        /// a ListFilesResponse or when no entry matches.
        /// </summary>
        private long GetFileLength(string filename) {
            CommandResponse resp = App.CurAppliance.Comm.SendCommand(new ListFilesCommand(".", false, ""));
            var lfResp = resp as ListFilesResponse;
            if (lfResp != null) {
                foreach (FileDetails file in lfResp.Files) {
                    if (file.FileName.ToLower() == filename.ToLower()) {
                        return file.FileSize;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Deletes and unlocks the appliance copy before prompting, then suggests
        /// "&lt;ComputerName&gt;_Appliance_&lt;time&gt;.bak" with the same character replacements
        /// as the configuration backup. contextObj is the bDoUpdate flag that BackupAppliance
        /// boxed.
        /// </summary>
        private void DownloadBackupFileComplete(Stream stream, object contextObj) {
            App.MainWindow.StopBlocking();

            SendDeleteFileCommand(backupFile);
            SendUnlockFileCommand(backupFile);

            FileDlgProperties fileDlgProp = new FileDlgProperties();
            fileDlgProp.CheckFileExists = false;                      // it doesn't need to exist
            fileDlgProp.InitialDirectory = Util.GetBaseUserFolder() + @"Backup\";
            System.IO.Directory.CreateDirectory(fileDlgProp.InitialDirectory);
            fileDlgProp.Filter = "Appliance Backup Files(*.bak)|*.BAK";
            fileDlgProp.DefaultExt = "*.bak";
            fileDlgProp.Title = "Appliance Backup File Retrieved, Save Appliance Backup";
            string bkupFileName = App.CurAppliance.ComputerName + "_Appliance_" + DateTime.Now.ToString("u") + ".bak";
            // does not like characters : and /
            bkupFileName = bkupFileName.Replace(':', '_');
            bkupFileName = bkupFileName.Replace('/', '_');
            fileDlgProp.FileName = bkupFileName;

            string bkupApplPath = Util.ShowSaveFileDialog(fileDlgProp);

            // A cancelled save skips both writing the file and the update prompt.
            if (bkupApplPath != null) {
                try {
                    Util.SaveFileToDisk(bkupApplPath, stream);
                    // The update question appears only after SaveFileToDisk returns; if the save
                    // throws, the catch below runs and the update is not offered.
                    if (((bool)contextObj) && (App.ShowMessageBox("The appliance backup is complete. Do you wish to update your appliance now?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)) {
                        DoUpdate();
                    }
                }
                catch (Exception ioexcep) when (ioexcep is IOException || ioexcep is UnauthorizedAccessException) {
                    App.ShowMessageBox(ioexcep.Message, "Backup Appliance Save Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void OnRestore(object sender, RoutedEventArgs e) {
            // Set before the file dialog opens; it is cleared again only in the restore chains
            // further on.
            App.MainWindow.PreserveUIContext = true;

            FileDlgProperties fileDlgProp = new FileDlgProperties();
            fileDlgProp.CheckFileExists = false;                      // it doesn't need to exist
            fileDlgProp.InitialDirectory = Util.GetBaseUserFolder() + @"Backup\";
            System.IO.Directory.CreateDirectory(fileDlgProp.InitialDirectory);
            fileDlgProp.Title = "Select Restore File (Config = xml, Appliance = bak)";
            fileDlgProp.Filter = "All Backup Files(*.bak, *.xml)|*.bak;*.xml|Appliance Backup Files(*.bak)|*.BAK|Configuration Backup Files(*.xml)|*.XML";
            string restorePath = Util.ShowOpenFileDialog(fileDlgProp);
            if (!string.IsNullOrEmpty(restorePath)) {
                // The type is taken from the text after the last dot, in lower case, so
                // "backup.BAK" selects a full restore and a name with no dot is rejected.
                int indx = restorePath.LastIndexOf('.');
                if (indx == (-1)) {
                    App.ShowMessageBox("The file selected contains no file extension.\nRestore files must be of type '*.bak' for restore of complete appliance\nor '*.xml' for restore of transaction configuration.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string fileExt = restorePath.Substring(indx + 1).ToLower();
                switch (fileExt) {
                    case "xml":
                        PrepareToRestoreConfig(restorePath);
                        break;
                    case "bak":
                        PrepareToRestoreAppliance(restorePath);
                        break;
                    default:
                        App.ShowMessageBox("The file selected does not contain a valid file extension.\nRestore files must be of type '*.bak' for restore of complete appliance\nor '*.xml' for restore of transaction configuration.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }
            }
        }

        /// <summary>
        /// Two confirmations: a message box, then a yellow WarningDlg about the halted state after
        /// the restart. The restore path is stored on the dialog, and RestoreWarningResponse picks
        /// it up when the pane closes.
        /// </summary>
        private void PrepareToRestoreAppliance(string restorePath) {
            if (App.ShowMessageBox("Are you sure you want to restore the appliance?\nAll of the current appliance configuration and settings will be completely replaced with the new configuration and settings.\nThe appliance will be restarted.", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                WarningDlg dlg = new WarningDlg(App.MainWindow, App.CurAppliance.Config, App.CurAppliance.EditHandler);
                dlg.SetBackgroundColor(Brushes.Yellow);
                dlg.SetWarningText("After this restart, the module will be HALTED.", "To place the module into RUN mode, you must login to the module and place it into RUN.", "");
                dlg.SetWarningStyleToYesNo();
                dlg.SetTextFont(1, 12);
                dlg.SetTextFont(2, 12);
                dlg.contextObj = restorePath;

                ViewPane viewPane = App.MainWindow.OpenDialog("Warning", dlg, false);
                viewPane.Closed += new RoutedEventHandler(RestoreWarningResponse);
            }
        }

        /// <summary>
        /// Runs when the warning pane closes, however it was closed, and proceeds only if the
        /// dialog's accept flag is set. Keeping the license is offered only when the appliance
        /// version is 1.0.20 or later and its current license is valid; that question defaults to
        /// Yes.
        /// </summary>
        private void RestoreWarningResponse(object sender, RoutedEventArgs e) {
            var viewPane = sender as ViewPane;
            var dlg = viewPane.Content as WarningDlg;
            if (dlg != null && dlg.accept)
            {
                bool preserveLicense = false;
                if (App.CurAppliance.VersionLessThan(1, 0, 20) == false)
                {
                    if ((App.CurAppliance.licenseInfo.IsValid) && (App.ShowMessageBox("Would you like to preserve the current valid license on the appliance?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes))
                        preserveLicense = true;
                }
                DoRestoreImpl(dlg.contextObj as string, preserveLicense);
            }
        }

        /// <summary>
        /// Deletes any file of the same name on the appliance; only the file name is sent, not the
        /// local path. It then records the restore in MainWindow's flags and starts the upload
        /// chain. Unlike backup, no lock is taken here.
        /// </summary>
        public void DoRestoreImpl(string restorePath, bool preserveLicense) {
            string filename = StringUtility.GetFileNameFromPath(restorePath);

            // delete the file first
            CompositeCommand comp = new CompositeCommand();
            var deleteFileCmd = new DeleteFileCommand(filename);
            comp.AddCommand(deleteFileCmd);

            if (App.CurAppliance.Comm != null) {
                // These four MainWindow fields stay set during the delete and upload; they are
                // cleared on each failure path below and in UploadApplianceBackupFinished.
                App.MainWindow.PreserveUIContext = true;
                App.MainWindow.RestoringAppliance = true;
                App.MainWindow.RestoreApplianceFile = restorePath;
                App.MainWindow.RestorePreserveLicense = preserveLicense;

                var restoreApplianceInfo = new RestoreApplianceInfo(restorePath, preserveLicense);

                App.MainWindow.ShowBusyProgressBar();
                App.MainWindow.StartBlocking("Sending appliance backup file to the appliance...");
                App.CurAppliance.Comm.SendCommandAsync(comp, restoreApplianceInfo, PrepareToRestoreApplianceFinished, Dispatcher);
            }
        }

        /// <summary>
        /// On success, uploads the local file with progress, passing RestoreApplianceInfo on. A
        /// synchronous throw from UploadFileAsync clears the restore flags and shows the exception
        /// text. On failure the flags are cleared too; the composite holds only the delete, so its
        /// first and last responses are the same one.
        /// </summary>
        private void PrepareToRestoreApplianceFinished(CommandResponse resp, object contextObj) {
            var restoreApplianceInfo = contextObj as RestoreApplianceInfo;
            string filePath = restoreApplianceInfo.RestorePath;
            string filename = StringUtility.GetFileNameFromPath(filePath);
            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success) {
                UploadFileHandler uh = new UploadFileHandler(App.CurAppliance.Comm);
                uh.FileUploadProgress += new EventHandler<UpdateProgressEventArgs>(UpdateProgress);

                try {
                    uh.UploadFileAsync(filePath, UploadApplianceBackupFinished, Dispatcher, restoreApplianceInfo);
                }
                catch (Exception excep) {
                    App.MainWindow.PreserveUIContext = false;
                    App.MainWindow.RestoringAppliance = false;
                    App.MainWindow.RestoreApplianceFile = "";
                    App.MainWindow.RestorePreserveLicense = false;
                    App.MainWindow.StopBlocking();
                    App.ShowMessageBox("Error sending appliance backup file to the appliance.\n" + excep.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            } else {
                App.MainWindow.PreserveUIContext = false;
                App.MainWindow.RestoringAppliance = false;
                App.MainWindow.RestoreApplianceFile = "";
                App.MainWindow.RestorePreserveLicense = false;
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    // see if it was busy
                    if (respList.Responses[0].Status == CommandResponse.CommandStatus.LockFailed) {
                        App.ShowMessageBox("Restore appliance is locked by another user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        // The file is unlocked by name even though this chain took no lock.
                        SendUnlockFileCommand(filename);
                        App.ShowMessageBox("Restore appliance failed in preparation." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Clears the restore flags as soon as the upload finishes, before the restore is sent. It
        /// then builds halt plus RestoreBackupCommand, sending the user's credentials and both
        /// final flags as false. The file name, not the path, is passed on so later steps can
        /// delete the uploaded copy.
        /// </summary>
        private void UploadApplianceBackupFinished(object contextObj) {
            App.MainWindow.HideBusyProgressBar();
            App.MainWindow.UpdateBlockingMessage("Restoring the appliance...");

            App.MainWindow.PreserveUIContext = false;
            App.MainWindow.RestoringAppliance = false;
            App.MainWindow.RestoreApplianceFile = "";
            App.MainWindow.RestorePreserveLicense = false;

            var restoreInfo = contextObj as RestoreApplianceInfo;

            string filename = StringUtility.GetFileNameFromPath(restoreInfo.RestorePath);

            CompositeCommand comp = new CompositeCommand();
            SetModeCommand changeModeCmd = new SetModeCommand(Config.Mode.Halted);
            comp.AddCommand(changeModeCmd);

            var restoreBackupCmd = new RestoreBackupCommand(filename, App.CurAppliance.Username, App.CurAppliance.Password, false, false);
            restoreBackupCmd.PreserveLicense = restoreInfo.PreserveLicense;
            comp.AddCommand(restoreBackupCmd);

            // The reconnect wait is armed only when the command reports that it restarts right
            // away.
            if (restoreBackupCmd.RestartNow) {
                App.MainWindow.ReconnectPending("Restoring backup...", RestoreBackupCommand.ExecuteTime, RestoreBackupCommand.ReconnectTime);
            }

            App.CurAppliance.Comm.SendCommandAsync(comp, filename, RestoreApplianceFinished, Dispatcher);
        }

        /// <summary>
        /// Success stops online updates, disconnects, and then queues deletion of the uploaded
        /// file. Failure shows the halt status if the first step failed. A LicenseHWMismatch on the
        /// second step offers a retry with a grace-period license; any other failure reports the
        /// last status. Every branch that does not retry deletes the file and cancels the pending
        /// reconnect.
        /// </summary>
        private void RestoreApplianceFinished(CommandResponse resp, object contextObj) {
            string file = contextObj as string;
            if (resp.Status == CommandResponse.CommandStatus.Success) {
                App.CurAppliance.OnlineHandler.StopAllUpdates();
                App.CurAppliance.Disconnect();
                SendDeleteFileCommand(file);
            } else {
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    if (respList.Responses[0].Status != CommandResponse.CommandStatus.Success) {
                        // failed to stop the appliance
                        App.ShowMessageBox("Failed to stop appliance. Failure response = " + respList.Responses[0].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                        SendDeleteFileCommand(file);
                        App.MainWindow.CancelPendingReconnect();
                    } else if (respList.Responses.Count > 1 && respList.Responses[1].Status == CommandResponse.CommandStatus.LicenseHWMismatch) {

                        //offer to use grace period license
                        if (App.ShowMessageBox("Backup license does not match FLASH. You must get a new license for this appliance.\nWould you like to license this appliance with a grace period?\nIf you don't license the appliance with a grace period you cannot restore the appliance backup.", "Information", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes) {
                            // The retry repeats halt plus restore, this time with the last
                            // constructor flag set to true, and sends it with the same callback
                            // and context. A second failure therefore goes through these branches
                            // again.
                            CompositeCommand comp = new CompositeCommand();
                            SetModeCommand changeModeCmd = new SetModeCommand(Config.Mode.Halted);
                            comp.AddCommand(changeModeCmd);
                            var restoreCmd = new RestoreBackupCommand(file, App.CurAppliance.Username, App.CurAppliance.Password, false, true);
                            comp.AddCommand(restoreCmd);
                            if (restoreCmd.RestartNow) {
                                App.MainWindow.ReconnectPending("Restore backup...", RestoreBackupCommand.ExecuteTime, RestoreBackupCommand.ReconnectTime);
                            }
                            App.ShowMessageBox("Restore backup process will begin in about 30-seconds...", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            App.CurAppliance.Comm.SendCommandAsync(comp, contextObj, RestoreApplianceFinished, Dispatcher);
                        } else {
                            SendDeleteFileCommand(file);
                            App.MainWindow.CancelPendingReconnect();
                        }
                    } else {
                        App.ShowMessageBox("Restore appliance failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        SendDeleteFileCommand(file);
                        App.MainWindow.CancelPendingReconnect();
                    }
                } else {
                    // abnormally fail case
                    SendDeleteFileCommand(file);
                    App.MainWindow.CancelPendingReconnect();
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void PrepareToRestoreConfig(string restorePath) {
            // verify valid xml file before deleting configuration
            string message;
            // Checks the XML locally, so a malformed file is rejected before anything on the
            // appliance is deleted or halted; the checker's own message is shown.
            if (!SELLELIN.valreNo.EditModel.Util.VerifyXMLFile(restorePath, out message)) {
                App.ShowMessageBox(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (App.ShowMessageBox("Are you sure you want to restore the transaction configuration?\nThe appliance will be halted, all store and forward queues will be cleared and the current configuration will be completely replaced with the new configuration.", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                DoRestoreConfig(restorePath);
            }
        }

        /// <summary>
        /// Same shape as DoRestoreImpl, but it uses the configuration flags on MainWindow and
        /// passes the full local path as context.
        /// </summary>
        public void DoRestoreConfig(string restorePath) {
            string filename = StringUtility.GetFileNameFromPath(restorePath);

            // delete the file first
            var comp = new CompositeCommand();
            var deleteFileCmd = new DeleteFileCommand(filename);
            comp.AddCommand(deleteFileCmd);

            if (App.CurAppliance.Comm != null) {
                App.MainWindow.PreserveUIContext = true;
                App.MainWindow.RestoringConfig = true;
                App.MainWindow.RestoreConfigFile = restorePath;
                App.MainWindow.ShowBusyProgressBar();
                App.MainWindow.StartBlocking("Sending configuration backup file to the appliance...");
                App.CurAppliance.Comm.SendCommandAsync(comp, restorePath, PrepareToRestoreConfigFinished, Dispatcher);
            }
        }

        /// <summary>
        /// On success, uploads the file and passes only the file name on, which is what
        /// ReconfigureCommand and the later delete need. Failure paths clear the configuration
        /// flags and report as in the appliance restore, except that no unlock is sent.
        /// </summary>
        private void PrepareToRestoreConfigFinished(CommandResponse resp, object contextObj) {
            string filePath = contextObj as string;
            string filename = StringUtility.GetFileNameFromPath(filePath);

            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success) {
                UploadFileHandler uh = new UploadFileHandler(App.CurAppliance.Comm);
                uh.FileUploadProgress += new EventHandler<UpdateProgressEventArgs>(UpdateProgress);

                try {
                    uh.UploadFileAsync(filePath, UploadConfigBackupFinished, Dispatcher, filename);
                }
                catch (Exception excep) {
                    App.MainWindow.PreserveUIContext = false;
                    App.MainWindow.RestoringConfig = false;
                    App.MainWindow.RestoreConfigFile = "";
                    App.MainWindow.StopBlocking();
                    App.ShowMessageBox("Error sending configuration backup file to the appliance.\n" + excep.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            } else {
                App.MainWindow.StopBlocking();

                App.MainWindow.PreserveUIContext = false;
                App.MainWindow.RestoringConfig = false;
                App.MainWindow.RestoreConfigFile = "";

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    // see if it was busy
                    if (respList.Responses[0].Status == CommandResponse.CommandStatus.LockFailed) {
                        App.ShowMessageBox("Restore config is locked by another user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        App.ShowMessageBox("Restore config failed in preparation." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Builds halt, then runs ClearSFQCmdsVisitor, which was given the same composite, over the
        /// current configuration before appending ReconfigureCommand. Anything the visitor adds
        /// therefore sits between the halt and the reconfigure. The configuration flags stay set
        /// until RestoreConfigFinished.
        /// </summary>
        private void UploadConfigBackupFinished(object contextObj) {
            App.MainWindow.HideBusyProgressBar();
            App.MainWindow.UpdateBlockingMessage("Restoring the configuration...");

            string filename = contextObj as string;

            CompositeCommand comp = new CompositeCommand();
            SetModeCommand changeModeCmd = new SetModeCommand(Config.Mode.Halted);
            comp.AddCommand(changeModeCmd);
            var clearSfqCmdsVisitor = new ClearSFQCmdsVisitor(comp);
            App.CurAppliance.Config.accept(clearSfqCmdsVisitor);

            var reconfigureCmd = new ReconfigureCommand(filename);
            comp.AddCommand(reconfigureCmd);

            App.CurAppliance.Comm.SendCommandAsync(comp, contextObj, RestoreConfigFinished, Dispatcher);
        }

        /// <summary>
        /// Static callback: in every case it clears the flags, queues deletion of the uploaded file
        /// and removes the overlay. On success it unloads the configuration, reloads it from the
        /// appliance and refreshes the details view, and disconnects if loading throws. Failure
        /// messages show FailureReason rather than Status.
        /// </summary>
        private static void RestoreConfigFinished(CommandResponse resp, object contextObj) {
            string contextStr = contextObj as string;

            App.MainWindow.PreserveUIContext = false;
            App.MainWindow.RestoringConfig = false;
            App.MainWindow.RestoreConfigFile = "";

            SendDeleteFileCommand(contextStr);

            App.MainWindow.StopBlocking();
            if (resp.Status == CommandResponse.CommandStatus.Success) {
                App.CurAppliance.OnlineHandler.StopAllUpdates();
                App.CurAppliance.UnloadConfig();
                try {
                    App.CurAppliance.LoadOnlineConfig(App.MainWindow.Dispatcher);
                    // Assigning null first is needed because the Appliance setter ignores an
                    // assignment of the same instance.
                    App.MainWindow.ApplianceDetails.Appliance = null;
                    App.MainWindow.ApplianceDetails.Appliance = App.CurAppliance;
                    App.ShowMessageBox("The transaction configuration was successfully restored.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception excep) {
                    App.ShowMessageBox("Error loading configuration. " + excep.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                    App.CurAppliance.Disconnect();
                }
            } else {
                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    if (respList.Responses[0].Status != CommandResponse.CommandStatus.Success) {
                        // failed to stop the appliance
                        App.ShowMessageBox("Failed to stop appliance. Failure response = " + respList.Responses[0].FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else if (respList.Responses[respList.Responses.Count - 1].Status != CommandResponse.CommandStatus.Success) {
                        App.ShowMessageBox("Restore configuration failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].FailureReason, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnReset(object sender, RoutedEventArgs e) {
            // Defaults to No; only Yes starts the factory reset.
            if (App.ShowMessageBox("Are you sure you want to reset the appliance settings to factory default?\nResetting the appliance to factory default settings requires the appliance to be restarted.", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                RestoreAppliance();
            }
        }

        /// <summary>
        /// Halts the appliance, then sends RestoreSystemCommand in the same composite, so
        /// RestoreSystemFinished can tell a failed halt (first response) from a failed reset (last
        /// response).
        /// </summary>
        private void RestoreAppliance() {
            if (App.CurAppliance.Comm != null) {
                App.MainWindow.StartBlocking("Resetting appliance settings to factory default...");

                CompositeCommand comp = new CompositeCommand();
                SetModeCommand changeModeCmd = new SetModeCommand(Config.Mode.Halted);
                comp.AddCommand(changeModeCmd);
                RestoreSystemCommand restoreSysCmd = new RestoreSystemCommand();
                comp.AddCommand(restoreSysCmd);

                App.CurAppliance.Comm.SendCommandAsync(comp, Dispatcher, RestoreSystemFinished, Dispatcher);
            }
        }

        /// <summary>
        /// Success only shows a message; unlike restart and restore, no disconnect or reconnect
        /// happens here.
        /// </summary>
        private void RestoreSystemFinished(CommandResponse resp, object contextObj) {
            App.MainWindow.StopBlocking();
            if (resp.Status == CommandResponse.CommandStatus.Success) {
                App.ShowMessageBox("Appliance reset successful.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            } else {
                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    if (respList.Responses[0].Status != CommandResponse.CommandStatus.Success) {
                        // failed to stop the appliance
                        App.ShowMessageBox("Failed to stop appliance. Failure response = " + respList.Responses[0].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        App.ShowMessageBox("Appliance reset failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void OnRetrieveSupportInfo(object sender, RoutedEventArgs e) {
            // Locks, deletes and packages the logs, in the same order as the license and backup
            // chains, so that a concurrent request is reported as LockFailed.
            var comp = new CompositeCommand();
            comp.AddCommand(GetLockFileCommand(supportInfoFile));
            comp.AddCommand(new DeleteFileCommand(supportInfoFile));
            var createSupportInfoCmd = new PackageLogsCommand(supportInfoFile);
            comp.AddCommand(createSupportInfoCmd);

            if (App.CurAppliance.Comm != null) {
                App.MainWindow.StartBlocking("Creating the support info file...");
                App.CurAppliance.Comm.SendCommandAsync(comp, supportInfoFile, CreateSupportInfoFinished, Dispatcher);
            }
        }

        /// <summary>
        /// The success path matches CreateBackupFinished: look up the size, show progress only if
        /// it is positive, then download. On failure, LockFailed skips the unlock; any other
        /// failure unlocks and reports the status of the last response.
        /// </summary>
        private void CreateSupportInfoFinished(CommandResponse resp, object contextObj) {
            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success) {
                App.MainWindow.UpdateBlockingMessage("Retrieving the support info file...");

                string supportInfoPath = contextObj as string;
                var downloadHandler = new DownloadFileHandler(App.CurAppliance.Comm);
                long size = GetFileLength(supportInfoPath);
                var fileDetails = new FileDetails(supportInfoPath, DateTime.Now, size);
                if (size > 0) {
                    App.MainWindow.ShowBusyProgressBar();
                    downloadHandler.FileDownloadProgress += new EventHandler<UpdateProgressEventArgs>(UpdateProgress);
                }
                downloadHandler.DownloadFileAsync(fileDetails, DownloadSupportInfoComplete, Dispatcher, null);
            } else {
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    // see if it was busy
                    if (respList.Responses[0].Status == CommandResponse.CommandStatus.LockFailed) {
                        App.ShowMessageBox("Retrieve support info is locked by another user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        SendUnlockFileCommand(supportInfoFile);
                        App.ShowMessageBox("Retrieve support info failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    SendUnlockFileCommand(supportInfoFile);
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Deletes and unlocks the package before checking the stream, so the appliance copy is
        /// removed even when the download produced nothing. A null stream gets an error message
        /// instead of the save dialog.
        /// </summary>
        private void DownloadSupportInfoComplete(Stream stream, object contextObj) {
            SendDeleteFileCommand(supportInfoFile);
            SendUnlockFileCommand(supportInfoFile);
            App.MainWindow.StopBlocking();

            if (stream != null) {
                FileDlgProperties fileDlgProp = new FileDlgProperties();
                fileDlgProp.CheckFileExists = false;                      // it doesn't need to exist
                fileDlgProp.InitialDirectory = Util.GetBaseUserFolder() + @"Support\";
                System.IO.Directory.CreateDirectory(fileDlgProp.InitialDirectory);
                fileDlgProp.Filter = "Support Information Files(*.zip)|*.ZIP";
                fileDlgProp.DefaultExt = "*.zip";
                fileDlgProp.Title = "Save Support Information";
                // Suggests "<ComputerName>_Support_<time>.zip", with colons and slashes turned
                // into underscores as in the backup names.
                string supportFileName = App.CurAppliance.ComputerName + "_Support_" + DateTime.Now.ToString("u") + ".zip";
                supportFileName = supportFileName.Replace(':', '_');
                supportFileName = supportFileName.Replace('/', '_');
                fileDlgProp.FileName = supportFileName;
                string supportInfoSavePath = Util.ShowSaveFileDialog(fileDlgProp);

                try {
                    Util.SaveFileToDisk(supportInfoSavePath, stream);
                }
                catch (Exception ioexcep) when (ioexcep is IOException || ioexcep is UnauthorizedAccessException) {
                    App.ShowMessageBox(ioexcep.Message, "Save support information failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            } else {
                App.ShowMessageBox("Retrieve support information failed", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // update //////////////////////////////////////////////////////////
        private void OnUpdate(object sender, RoutedEventArgs e) {
            // Yes runs the full backup with the update flag set, so DoUpdate runs only after the
            // backup has been saved. No goes straight to DoUpdate, and the dialog offers no option
            // that cancels both.
            if (App.ShowMessageBox("You should do a complete backup of your appliance before doing an update.\nWould you like to backup your appliance now?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                BackupAppliance(true);
            }
            else {
                DoUpdate();
            }
        }

        /// <summary>
        /// Lets the user pick an update bundle and checks its product code against the connected
        /// device. It then asks for confirmation: a red WarningDlg when the bundle requires the
        /// queues to be cleared, a plain Yes/No otherwise. Both routes end in DoUpdateImpl.
        /// </summary>
        private void DoUpdate() {
            FileDlgProperties fileDlgProp = new FileDlgProperties();
            fileDlgProp.CheckFileExists = false;                      // it doesn't need to exist
            fileDlgProp.InitialDirectory = Util.GetBaseUserFolder() + @"Support\";
            System.IO.Directory.CreateDirectory(fileDlgProp.InitialDirectory);
            fileDlgProp.Filter = "Update Files(*.sellelin)|*.sellelin";
            fileDlgProp.DefaultExt = "*.sellelin";
            fileDlgProp.Title = "Select Update File";
            string filepath = Util.ShowOpenFileDialog(fileDlgProp);

            if (!string.IsNullOrEmpty(filepath)) {
                string tempStr = "";
                uint productCode = CommandBundle.GetProductCode(filepath, ref tempStr);
                // The compatibility check runs only when the bundle gives a non-zero code and a
                // non-empty string; a bundle that returns 0 is not checked here.
                if (productCode != 0 && (!string.IsNullOrEmpty(tempStr)))
                {
                    if (App.CurAppliance.DeviceDetails.ProductCode != productCode)
                    {
                        Util.ShowMessageBox("The update bundle you have selected is not compatible with the appliance to which you are connected.\nPlease obtain a compatible update bundle, then try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                if (CommandBundle.MustClearSFQs(filepath)) {
                    WarningDlg dlg = new WarningDlg(App.MainWindow, App.CurAppliance.Config, App.CurAppliance.EditHandler);
                    dlg.SetBackgroundColor(Brushes.Red);
                    dlg.SetWarningText("Updating the appliance requires all store and forward queues to be cleared", "The appliance will also be restarted. This may take up to 5 minutes.", "Do you want to update the appliance?");
                    dlg.SetWarningStyleToYesNo();
                    dlg.SetTextFont(1, 12);
                    dlg.SetTextFont(2, 12);
                    dlg.SetTextFont(3, 12);
                    // The bundle path is stored on the dialog, and UpdateResponse reads it back
                    // when the pane closes.
                    dlg.contextObj = filepath;

                    ViewPane viewPane = App.MainWindow.OpenDialog("Warning", dlg, false);
                    viewPane.Closed += new RoutedEventHandler(UpdateResponse);
                } else {
                    if (App.ShowMessageBox("Updating the appliance settings requires the appliance to be restarted.\nDo you want to update and restart the appliance?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                        DoUpdateImpl(filepath);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the warning pane closes and continues only if the dialog reports accept.
        /// </summary>
        private void UpdateResponse(object sender, RoutedEventArgs e) {
            var viewPane = sender as ViewPane;
            var dlg = viewPane.Content as WarningDlg;
            if (dlg != null && dlg.accept) {
                DoUpdateImpl(dlg.contextObj as string);
            }
        }

        /// <summary>
        /// Marks the update on MainWindow, shows the progress bar and overlay, then starts the
        /// delete-and-halt step. The flags are cleared when the upload ends or fails.
        /// </summary>
        public void DoUpdateImpl(string supportSettingsFile) {
            App.MainWindow.PreserveUIContext = true;
            App.MainWindow.UpdatingAppliance = true;
            App.MainWindow.UpdateApplianceFile = supportSettingsFile;

            App.MainWindow.ShowBusyProgressBar();
            App.MainWindow.StartBlocking("Sending update file to the appliance...");

            PrepareToSendSupportSettings(supportSettingsFile);
        }

        private void PrepareToSendSupportSettings(string supportSettingsPath) {
            // The delete always comes first in this composite, so the LockFailed check in the
            // callback looks at the delete.
            var filename = StringUtility.GetFileNameFromPath(supportSettingsPath);

            var comp = new CompositeCommand();
            comp.AddCommand(new DeleteFileCommand(filename));
            // The log entry is added only for appliance version 1.0.15 or later, so the halt is
            // the second or third response depending on the version.
            if (App.CurAppliance.VersionLessThan(1, 0, 15) == false)
            {
                comp.AddCommand(new LogMessageCommand(LogType.SYSTEM, "Begin appliance update."));
            }
            var changeModeCmd = new SetModeCommand(Config.Mode.Halted);
            comp.AddCommand(changeModeCmd);

            App.CurAppliance.Comm.SendCommandAsync(comp, supportSettingsPath, PrepareToSendSupportSettingsFinished, Dispatcher);
        }

        /// <summary>
        /// On success, uploads the bundle and passes the full local path on. A synchronous upload
        /// error clears the flags, reports the error and deletes the file on the appliance by name.
        /// Other failures clear the flags and report the status of the last response.
        /// </summary>
        private void PrepareToSendSupportSettingsFinished(CommandResponse resp, object contextObj) {
            string filePath = contextObj as string;
            var filename = StringUtility.GetFileNameFromPath(filePath);

            if (resp != null && resp.Status == CommandResponse.CommandStatus.Success) {
                UploadFileHandler uh = new UploadFileHandler(App.CurAppliance.Comm);
                uh.FileUploadProgress += new EventHandler<UpdateProgressEventArgs>(UpdateProgress);

                try {
                    uh.UploadFileAsync(filePath, UploadSupportSettingsFinished, Dispatcher, filePath);
                }
                catch (Exception excep) {
                    App.MainWindow.PreserveUIContext = false;
                    App.MainWindow.UpdatingAppliance = false;
                    App.MainWindow.UpdateApplianceFile = "";
                    App.MainWindow.StopBlocking();
                    App.ShowMessageBox("Error sending update file to the appliance.\n" + excep.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    SendDeleteFileCommand(filename);
                }
            } else {
                App.MainWindow.PreserveUIContext = false;
                App.MainWindow.UpdatingAppliance = false;
                App.MainWindow.UpdateApplianceFile = "";
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    // see if it was busy
                    if (respList.Responses[0].Status == CommandResponse.CommandStatus.LockFailed) {
                        App.ShowMessageBox("Appliance update is locked by another user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        App.ShowMessageBox("Appliance update failed in preparation." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Clears the update flags once the upload ends, then sends halt, a queue clear (only for
        /// 1.0.27 or later and only if the bundle requires it), the bundle execution and a log
        /// entry, in that order. The bundle runs by file name, while the log text holds the full
        /// local path.
        /// </summary>
        private void UploadSupportSettingsFinished(object contextObj) {
            App.MainWindow.HideBusyProgressBar();
            App.MainWindow.UpdateBlockingMessage("Updating appliance...this may take up to 5 minutes...");

            App.MainWindow.PreserveUIContext = false;
            App.MainWindow.UpdatingAppliance = false;
            App.MainWindow.UpdateApplianceFile = "";

            string filePath = contextObj as string;

            var comp = new CompositeCommand();
            var changeModeCmd = new SetModeCommand(Config.Mode.Halted);
            comp.AddCommand(changeModeCmd);

            if ((App.CurAppliance.VersionLessThan(1, 0, 27) == false)
                && (CommandBundle.MustClearSFQs(filePath))) {
                ClearSFQCommand clrSFQsCmd = new ClearSFQCommand();
                comp.AddCommand(clrSFQsCmd);
            }

            var executeCmdBundleCmd = new ExecuteSupportBundleCommand(StringUtility.GetFileNameFromPath(filePath));
            comp.AddCommand(executeCmdBundleCmd);

            var updateLogCmd = new LogMessageCommand(LogType.SYSTEM, "Updated appliance using file: " + filePath);
            comp.AddCommand(updateLogCmd);

            TimeSpan estimatedTime = CommandBundle.GetEstimatedTime(filePath);
            // The reconnect wait uses the bundle's own time estimate when it is positive, and
            // ExecuteSupportBundleCommand's default otherwise.
            if (estimatedTime > TimeSpan.Zero) {
                App.MainWindow.ReconnectPending("Updating appliance...", estimatedTime, ExecuteSupportBundleCommand.ReconnectTime);
            }
            else {
                App.MainWindow.ReconnectPending("Updating appliance...", ExecuteSupportBundleCommand.DefaultExecuteTime, ExecuteSupportBundleCommand.ReconnectTime);
            }

            App.CurAppliance.Comm.SendCommandAsync(comp, contextObj, ExecuteSupportSettingsFinished, Dispatcher);
        }

        /// <summary>
        /// Queues a delete before looking at the result. On success it confirms and disconnects
        /// without calling StopBlocking. On failure it reports a failed halt (first response) or
        /// maps known statuses of the last response to specific messages.
        /// </summary>
        private void ExecuteSupportSettingsFinished(CommandResponse resp, object contextObj) {
            string filePath = contextObj as string;

            SendDeleteFileCommand(filePath);
            if (resp.Status == CommandResponse.CommandStatus.Success) {
                App.ShowMessageBox("Appliance update was successful.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                App.CurAppliance.Disconnect();
            } else {
                App.MainWindow.StopBlocking();

                // command failed
                var respList = resp as CompositeCommandResponse;
                if (respList != null) {
                    if (respList.Responses[0].Status != CommandResponse.CommandStatus.Success) {
                        // failed to stop the appliance
                        App.ShowMessageBox("Failed to stop appliance. Failure response = " + respList.Responses[0].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else if (respList.Responses[respList.Responses.Count - 1].Status == CommandResponse.CommandStatus.VersionMismatch) {
                        App.ShowMessageBox("This update is not compatible with the current version of the appliance.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else if (respList.Responses[respList.Responses.Count - 1].Status == CommandResponse.CommandStatus.SFQNotEmpty) {
                        App.ShowMessageBox("The appliance update failed because messages are in process for one or more endpoints.\nClear messages on all endpoints and try the update again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else if (respList.Responses[respList.Responses.Count - 1].Status == CommandResponse.CommandStatus.FileExtractionFailed) {
                        App.ShowMessageBox("The content of the update file could not be extracted.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else if (respList.Responses[respList.Responses.Count - 1].Status == CommandResponse.CommandStatus.IncompatibleUpdateBundle) {
                        App.ShowMessageBox("Appliance discovered that the content of the update file is not compatible with the appliance type.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    } else {
                        App.ShowMessageBox("Appliance update settings failed." + " Failure response = " + respList.Responses[respList.Responses.Count - 1].Status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                } else {
                    App.ShowMessageBox("The appliance has thrown an exception. See the system log for more details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        // misc ////////////////////////////////////////////////////////////

        private void UpdateProgress(object sender, UpdateProgressEventArgs args) {
            // One handler serves every upload and download in this panel and forwards the value
            // straight to MainWindow's progress bar.
            App.MainWindow.SetBusyProgressBarValue(args.ProgressValue);
        }

        /// <summary>
        /// Responds to Context Help when the (F1) key is pressed
        /// </summary>
        public void ContextHelp_Executed(object sender, ExecutedRoutedEventArgs e) {
            // With no tab selected, or a header that is not a TabItem, no help opens and nothing
            // is logged.
            TabItem item = TabControl.SelectedItem as TabItem;
            if (item == null) {
                return;
            }

            string msg = "Help Page: eATM tManager Overview, accessed from overview page";
            // The header text must match one of these strings exactly. Any other header opens the
            // overview page and logs the default message.
            switch (item.Header.ToString()) {
                case "General":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.General_Administration);         //-- General Administration Help Page
                    msg = "Help Page: General Administration, accessed from General Administration page";
                    break;
                case "Network":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.Network_Administration);         //-- Network Administration Help Page
                    msg = "Help Page: Network Administration, accessed from Network Administration page";
                    break;
                case "System":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.System_Administration);         //-- System Administration Help Page
                    msg = "Help Page: System Administration, accessed from System Administration page";
                    break;
                case "Time Management":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.Time_Management);         //-- Time Management Help Page
                    msg = "Help Page: Time Management, accessed from Time Management page";
                    break;
                case "License Management":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.License_Management);         //-- License Management Help Page
                    msg = "Help Page: License Management, accessed from License Management page";
                    break;
                case "Configure Logs":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.Log_Configuration);         //-- Configure Log Help Page
                    msg = "Help Page: Log Configuration, accessed from Log Configuration page";
                    break;
                case "Update":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.Update_Administration);         //-- Update Administration Help Page
                    msg = "Help Page: Update Administration, accessed from Update Administration page";
                    break;
                case "Users":
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.User_Administration);         //-- User Administration Help Page
                    msg = "Help Page: User Administration, accessed from User Administration Page";
                    break;
                default:
                    HelpInterface.Help.ShowContextHelp(App.MainWindow, HelpInterface.ContextIDs.ATM_Overview);          //-- Default to overview help page
                    break;
            }

            // The log command is tied to the current configuration version and runs through
            // EditHandler with no callback, so any failure goes unreported.
            var cmd = new SELLELIN.valreNo.EditModel.EditCommands.LogMessageEditCommand(App.CurAppliance.Config.ConfigVersion, LogType.SYSTEM, msg);
            App.CurAppliance.EditHandler.ExecuteCommand(cmd, null, Dispatcher, null);
        }

        public void UpdateNetworkSettings(NetworkSettings newNetworkSettings) {
            // Passes new settings through to the network tab control without changing anything on
            // this panel.
            networkCtrl.UpdateSettings(newNetworkSettings);
        }

        private void NetworkTab_GotFocus(object sender, RoutedEventArgs e) {
            // GotFocus bubbles in WPF, so this re-initializes the network control each time the
            // tab or any control inside it gets focus.
            networkCtrl.Init();
        }
    }
}
