/*
 * Keeps two lists of certificates in memory for the certificate manager screen, one for user
 * certificates and one for store certificates, and carries out import and removal against the
 * appliance. A single instance is built on first use from AppContainer.Config. An import opens a
 * file dialog, then checks for a duplicate name and an allowed extension, asks for a password for
 * .pfx files, blocks the UI, uploads the file and sends a create command. Each completion callback
 * unblocks the UI; after a successful user import the certificate is fetched back and inserted
 * into the list in sorted position. Store certificate changes are sent as a composite command that
 * first halts the appliance, and each UICert routes its remove command back to this view model.
 */
using log4net;
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.ConfigTool.Dialogs;
using SELLELIN.valreNo.ConfigTool.Layout;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using SELLELIN.valreNo.EditModel.HWModel;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.InterfaceControls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SELLELIN.valreNo.ConfigTool.Content
{
    public class CertManagerVM : ViewModelBase
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; ClearInstance sets it to null so the next
        /// GetInstance builds it again from the current config.
        /// </summary>
        private static CertManagerVM Instance;
        /// <summary>
        /// Can be null; the create paths then block and unblock AppContainer.configWindow instead
        /// of this view's busy control.
        /// </summary>
        public CertManagerContent certManagerView;
        private ObsConfigObjCollection<UICert> uiUserCerts;
        private UICert userSelectedCert;
        private ObsConfigObjCollection<UICert> uiStoreCerts;
        private UICert storeSelectedCert;

        /// <summary>
        /// Creates the instance and runs Initialize only on the first call, so the lists are filled
        /// before any caller gets the object.
        /// </summary>
        public static CertManagerVM GetInstance()
        {
            if (Instance == null)
            {
                Instance = new CertManagerVM();
                Instance.Initialize();
            }

            return Instance;
        }

        /// <summary>
        /// Unlike GetInstance, this never creates an instance; it only reports whether one exists.
        /// </summary>
        public static bool IsActive()
        {
            return (Instance != null);
        }

        public void UpdateCertTypes()
        {
            if (certManagerView != null)
                certManagerView.UpdateCertTypes();
        }

        public static void ClearInstance()
        {
            Instance = null;
        }

        public CertManagerVM()
        {
        }

        /// <summary>
        /// Wraps every user and store certificate from the config in a UICert that keeps this
        /// object as its parent, so a wrapper's RemoveCmd calls back into Remove here. AddCert,
        /// RemoveCert and GetCertList use these lists and need this method to have run first.
        /// </summary>
        public void Initialize()
        {
            Config config = AppContainer.Config;

            //Populate UserCerts, StoreCerts
            uiUserCerts = new ObsConfigObjCollection<UICert>();
            foreach (var cert in config.GetCerts(Cert.CertType.User))
                uiUserCerts.Add(new UICert(this, cert));

            uiStoreCerts = new ObsConfigObjCollection<UICert>();
            foreach (var cert in config.GetCerts(Cert.CertType.Store))
                uiStoreCerts.Add(new UICert(this, cert));

            InitCommands();
        }

        /// <summary>
        /// Inserts the new wrapper before the first entry whose name compares greater than or equal
        /// to it, using a numeric-aware string compare. For example, with three entries where the
        /// compare gives a positive result at index 0 and a non-positive one at index 1, the
        /// wrapper goes in at index 1.
        /// </summary>
        public void AddCert(Cert cert)
        {
            //Insert alphabetically and numerically
            ObsConfigObjCollection<UICert> certs = (cert.Type == Cert.CertType.Store) ? uiStoreCerts : uiUserCerts;

            int i = 0;
            bool inserted = false;
            // The loop ends as soon as one insert happens, so the certificate is added once. An
            // equal name still inserts (the test is <= 0), so this method does not reject
            // duplicates.
            while (!inserted && (i < certs.Count))
            {
                if (StringUtility.CompareNumericStrings(cert.Name, certs[i].Name, true) <= 0)
                {
                    inserted = true;
                    certs.Insert(i, new UICert(this, cert));
                }

                i++;
            }

            // Covers an empty list and a name that sorts after every entry: the wrapper is
            // appended.
            if (!inserted)
                certs.Add(new UICert(this, cert));
        }

        /// <summary>
        /// Removes by name through the collection's string overload; a type other than User or
        /// Store changes nothing.
        /// </summary>
        public void RemoveCert(Cert.CertType type, string certName)
        {
            switch (type)
            {
                case Cert.CertType.User:
                    uiUserCerts.Remove(certName);
                    break;
                case Cert.CertType.Store:
                    uiStoreCerts.Remove(certName);
                    break;
            }
        }

        #region Commands

        /// <summary>
        /// The command parameter is ignored; each command only starts the matching import.
        /// </summary>
        private void InitCommands()
        {
            ImportUserCertCmd = new RelayCommand(param => this.ImportUserCert());
            ImportStoreCertCmd = new RelayCommand(param => this.ImportStoreCert());
        }

        #endregion

        #region Properties

        public ObsConfigObjCollection<UICert> UIUserCerts
        {
            get { return uiUserCerts; }
            set { uiUserCerts = value; }

        }

        public UICert UserSelectedCert
        {
            get { return userSelectedCert; }
            set
            {
                userSelectedCert = value;

                OnPropertyChanged("UserSelectedCert");
            }

        }

        public ObsConfigObjCollection<UICert> UIStoreCerts
        {
            get { return uiStoreCerts; }
            set { uiStoreCerts = value; }

        }

        public UICert StoreSelectedCert
        {
            get { return storeSelectedCert; }
            set
            {
                storeSelectedCert = value;

                OnPropertyChanged("StoreSelectedCert");
            }

        }

        /// <summary>
        /// Returns names in current list order. A null or empty extFilter returns every name;
        /// otherwise the extension must match case-insensitively and include the dot, since
        /// Path.GetExtension returns it with the dot (".PEM" matches "root.pem").
        /// </summary>
        public List<string> GetCertList(Cert.CertType type, string extFilter)
        {
            List<string> CertList = new List<string>();
            ObsConfigObjCollection<UICert> certs = (type == Cert.CertType.Store) ? UIStoreCerts : UIUserCerts;

            foreach (var cert in certs)
            {
                if ((string.IsNullOrEmpty(extFilter)) || (Path.GetExtension(cert.Name).ToLower() == extFilter.ToLower()))
                    CertList.Add(cert.Name);
            }

            return CertList;
        }

        #endregion

        #region User Certs

        public ICommand ImportUserCertCmd { get; private set; }

        /// <summary>
        /// Called when Import Cert button is clicked for "User" certs.
        /// Creates a user cert.
        /// </summary>
        public void ImportUserCert()
        {
            // An empty filter offers all four accepted extensions in the dialog and in
            // CreateCert's check.
            ImportCert(Cert.CertType.User, "");
        }

        /// <summary>
        /// Imports a certificate, opens browse dialog first, (will be used for Store, too) 
        /// </summary>
        public void ImportCert(Cert.CertType type, string extFilter, Action<string> importCertCallback = null)
        {
            // With a filter such as ".cer", the dialog offers only that extension and the title
            // reads "Select .cer certificate file to import". importCertCallback is passed through
            // unchanged and, for a user certificate, is later called with the new certificate's
            // name.
            FileDlgProperties prop = new FileDlgProperties();
            if (string.IsNullOrEmpty(extFilter))
            {
                prop.Title = "Select certificate file to import";
                prop.Filter = "Certificate files (*.pfx, *.cer, *.crt, *.pem)|*.pfx;*.cer;*.crt;*.pem|" + "PFX Certificate Files (*.pfx)|*.pfx" + "|CER Certificate Files (*.cer)|*.cer" + "|CRT Certificate Files (*.crt)|*.crt" + "|PEM Certificate Files (*.pem)|*.pem";
                prop.DefaultExt = "*.pfx";
            }
            else
            {
                prop.Title = "Select " + extFilter + " certificate file to import";
                prop.Filter = extFilter + " certificate files (*" + extFilter + ")|*" + extFilter + "|" + extFilter + " certificate Files (*" + extFilter + ")|*" + extFilter;
                prop.DefaultExt = "*" + extFilter;
            }
            // The dialog does not require the chosen file to exist; an unreadable path is reported
            // only through SendCert's exception handling.
            prop.CheckFileExists = false;
            prop.InitialDirectory = (SELLELIN.valreNo.InterfaceControls.Util.GetBaseUserFolder() + "Files\\");

            // A null or empty result means the dialog returned no file, and nothing further
            // happens.
            string n = SELLELIN.valreNo.InterfaceControls.Util.ShowOpenFileDialog(prop);
            if (!string.IsNullOrEmpty(n))
                CreateCert(type, n, extFilter, importCertCallback);
        }

        #endregion

        #region Store Certs

        public ICommand ImportStoreCertCmd { get; private set; }

        /// <summary>
        /// Called when Import Store Cert button is clicked.
        /// </summary>
        public void ImportStoreCert()
        {
            //Confim selection
            if (AppContainer.ShowMessageBox("Importing a certificate to the Store requires that the appliance be halted and restarted.\nWould you like to import the certificate and halt and restart the appliance?", "Warning",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // Reached only after the user accepts the halt-and-restart warning; No is the default
            // button.
            ImportCert(Cert.CertType.Store, "");
        }

        #endregion

        #region Create

        /// <summary>
        /// Checks to make sure that the cert file is of the correct type and was not imported already,
        /// uploads the cert to the appliance and sends the command that creates it
        /// </summary>
        /// <param name="type">Cert type</param>
        /// <param name="filepath">Filepath of new Cert</param>
        private void CreateCert(Cert.CertType type, string filepath, string extFilter, Action<string> importCertCallback)
        {
            // The extension is lowercased so that ".PFX" passes the same checks as ".pfx".
            string ext = Path.GetExtension(filepath).ToLower();
            string name = Path.GetFileName(filepath);

            //Make sure not a duplicate
            ObsConfigObjCollection<UICert> certs = (type == Cert.CertType.Store) ? UIStoreCerts : UIUserCerts;
            // The duplicate test compares only the file name against the local list for this type,
            // and runs before the extension check.
            if (certs.Contains(name))
            {
                AppContainer.ShowMessageBox("The selected certificate file is already present in the tManager Appliance.", "Error");
                return;
            }

            //Check that this is a valid cert type
            if (string.IsNullOrEmpty(extFilter))
            {
                // Without a filter, only .pfx, .cer, .crt and .pem are accepted; with a filter,
                // only that one extension is accepted.
                if (ext != ".pfx" && ext != ".cer" && ext != ".crt" && ext != ".pem")
                {
                    AppContainer.ShowMessageBox("Invalid certificate file extension", "Error");
                    return;
                }
            }
            else if (extFilter.ToLower() != ext)
            {
                AppContainer.ShowMessageBox("Invalid certificate file extension", "Error");
                return;
            }

            // Stays empty except for .pfx files. Cancelling the password dialog aborts before
            // anything is uploaded or blocked.
            string password = "";
            if (ext == ".pfx")
            {
                //Get pfx password from user
                PasswordDialog passDialog = new PasswordDialog();
                if (AppContainer.ShowDialog(passDialog, "Enter pfx certificate password") != true)
                    return;

                password = passDialog.Password;
            }

            // Built before the connectivity check; if the appliance is offline, the object is
            // discarded and nothing is sent.
            Cert cert = new Cert(type, name, password);

            // create the certificate on the tManager
            if (AppContainer.commClient == null)
            {
                AppContainer.ShowMessageBox("Appliance is offline", "Error");
                return;
            }

            //If we are not in the CertManager, we must block here
            if (certManagerView != null)
                certManagerView.busy.StartBlocking("Importing certificate...");
            else
                AppContainer.configWindow.StartBlocking("Importing certificate...");

            //Send cert over
            if (!SendCert(filepath)) //Returns false if send failed
            {
                // The upload failed and SendCert has already shown the error, so no command
                // follows and the block is released here. On success, the block stays until a
                // completion callback releases it.
                if (certManagerView != null)
                    certManagerView.busy.StopBlocking();
                else
                    AppContainer.configWindow.StopBlocking();
            }
            else
            {
                //Create CreateCertCommand or CreateStoreCert (must halt) to add new cert
                if (cert.Type == Cert.CertType.User)
                {
                    // The user path goes through the edit command handler with the current config
                    // version. importCertCallback travels as the context object and is read back
                    // in CreateCertCompleteCallback.
                    CreateCertCommand cmd = new CreateCertCommand(AppContainer.Config.ConfigVersion, cert);
                    AppContainer.editCommandHandler.ExecuteCommand(cmd, CreateCertCompleteCallback, AppContainer.configWindow.Dispatcher, importCertCallback);
                }
                else //Store cert
                {
                    //Must reboot to import store cert
                    CompositeCommand cmd = new CompositeCommand();
                    // The halt is queued first and the create second;
                    // CreateStoreCertCompleteCallback relies on this order when it reads the
                    // second response.
                    cmd.AddCommand(new SetModeCommand(Config.Mode.Halted));
                    cmd.AddCommand(new CreateStoreCertCommand(cert));
                    // No context is passed, so importCertCallback is never called for store
                    // certificates. The store list is also not changed here or in the store
                    // callback.
                    AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, CreateStoreCertCompleteCallback, AppContainer.configWindow.Dispatcher);
                }
            }
        }

        /// <summary>
        /// Sends cert to the work folder of the data directory on tManager
        /// </summary>
        /// <param name="certPath">Filepath of the cert</param>
        /// <returns>false if the send failed</returns>
        private bool SendCert(string certPath)
        {
            string name = StringUtility.GetFileNameFromPath(certPath);
            // The file goes into this fixed folder on the appliance under its own file name.
            string SendLocation = "/mnt/tmanagerdata/datadir/work";
            UploadFileHandler uploadHandler = new UploadFileHandler(AppContainer.commClient, SendLocation);
            try
            {
                // Any exception from the upload is caught and shown to the user; false tells
                // CreateCert to unblock.
                uploadHandler.UploadFile(certPath);
                return true;
            }
            catch (Exception ex)
            {
                SELLELIN.valreNo.InterfaceControls.Util.ShowMessageBox("Error sending " + name + " to the appliance.\n" + ex.Message, "Error");
                return false;
            }
        }

        /// <summary>
        /// Called after user-cert has been stored in cert list
        /// </summary>
        private void CreateCertCompleteCallback(SELLELIN.valreNo.EditModel.Comm.CommandResponse response, SELLELIN.valreNo.EditModel.Comm.Command cmd, object contextObj)
        {
            // Unblocking comes first, so the UI is released whatever the response status.
            if (certManagerView != null)
                certManagerView.busy.StopBlocking();
            else
                AppContainer.configWindow.StopBlocking();


            if (response.Status == CommandResponse.CommandStatus.Success)
            {
                // On success, the caller is told the new name and the certificate's details are
                // then fetched. The list changes only later, in GetCertCompleteCallback.
                CreateCertCommand createCertCmd = cmd as CreateCertCommand;

                //Inform caller of new cert name
                Action<string> importCertCallback = contextObj as Action<string>;
                if (importCertCallback != null && createCertCmd != null)
                    importCertCallback(createCertCmd.Cert.Name);

                // Type and name come from the executed CreateCertCommand.
                GetCertCommand getCertCmd = new GetCertCommand(createCertCmd.Cert.Type, createCertCmd.Cert.Name);
                AppContainer.CurAppliance.Comm.SendCommandAsync(getCertCmd, null, GetCertCompleteCallback, AppContainer.configWindow.Dispatcher);
                // Returning here skips the two error messages below.
                return;
            }
            else if (response.Status == CommandResponse.CommandStatus.ObjectAlreadyExists)
                AppContainer.ShowMessageBox("Certificate import failed. Certificate with this filename already exists.", "Error");
            else
                AppContainer.ShowMessageBox("Error importing certificate. " + response.FailureReason, "Error");
        }

        /// <summary>
        /// Called after store-cert imported
        /// </summary>
        private void CreateStoreCertCompleteCallback(CommandResponse response, object context)
        {
            if (certManagerView != null)
                certManagerView.busy.StopBlocking();
            else
                AppContainer.configWindow.StopBlocking();

            if (response.Status != CommandResponse.CommandStatus.Success)
            {
                if (response.Status == CommandResponse.CommandStatus.ObjectNotFound)
                    AppContainer.ShowMessageBox("Certificate import failed. Certificate with this filename already exists.", "Error");
                else
                {
                    string reason = "Error importing certificate.";
                    CompositeCommandResponse compResponse = response as CompositeCommandResponse;
                    // Index 0 of a composite response belongs to the SetModeCommand and index 1 to
                    // the store certificate command. So with two responses, the second one's
                    // FailureReason is appended to the message.
                    if ((compResponse != null) && (compResponse.Responses.Count > 1))
                        reason += " " + compResponse.Responses[1].FailureReason;
                    AppContainer.ShowMessageBox(reason, "Error");
                }
            }
        }

        private void GetCertCompleteCallback(SELLELIN.valreNo.EditModel.Comm.CommandResponse response, object contextObj)
        {
            // Only the GotCert status carries a certificate; it is inserted through AddCert, so it
            // lands in sorted position with the details the appliance reported.
            if (response.Status == CommandResponse.CommandStatus.GotCert)
            {

                GetCertResponse getCertRes = response as GetCertResponse;
                AddCert(getCertRes.Cert);

            }
            else
            {
                AppContainer.ShowMessageBox("Could not get imported certificate from appliance", "Error");
            }
        }

        #endregion

        #region Remove

        /// <summary>
        /// Checks that the appliance is online, asks for confirmation (and a second one for store
        /// certificates), then blocks the view and sends the delete. The matching delete callback
        /// releases the block.
        /// </summary>
        public void Remove(Cert cert)
        {
            if (AppContainer.commClient == null)
            {
                AppContainer.ShowMessageBox("Appliance is offline", "Error");
                return;
            }


            // make sure the user wants to remove this
            if (AppContainer.ShowMessageBox("Do you want to remove the " + cert.Name + " certificate?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            // confirm store certificate deletion
            if (cert.Type == Cert.CertType.Store &&
                AppContainer.ShowMessageBox("Deleting a certificate to the Store requires that the appliance be halted and restarted.\nWould you like to delete the certificate and halt and restart the appliance?", "Warning",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // Unlike the create path, this uses certManagerView directly; the delete callbacks
            // call StopBlocking on the same control.
            certManagerView.busy.StartBlocking("Removing certificate...");
            switch (cert.Type)
            {
                case Cert.CertType.User:
                    {
                        // User deletes carry the current config version, as user creates do.
                        SELLELIN.valreNo.EditModel.Comm.Command cmd = new DeleteCertCommand(AppContainer.Config.ConfigVersion, cert.Name);
                        AppContainer.editCommandHandler.ExecuteCommand(cmd, DeleteCertCompleteCallback, AppContainer.configWindow.Dispatcher, null);
                    }
                    break;
                case Cert.CertType.Store:
                    {
                        //Must reboot to delete store cert
                        SELLELIN.valreNo.EditModel.Comm.CompositeCommand cmd = new SELLELIN.valreNo.EditModel.Comm.CompositeCommand();
                        // As with import, the halt comes before the store change inside one
                        // composite command.
                        cmd.AddCommand(new SetModeCommand(Config.Mode.Halted));
                        cmd.AddCommand(new DeleteStoreCertCommand(cert));
                        AppContainer.CurAppliance.Comm.SendCommandAsync(cmd, null, DeleteStoreCertCompleteCallback, AppContainer.configWindow.Dispatcher);
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when response to DeleteCertCommand is received.
        /// </summary>
        private void DeleteCertCompleteCallback(SELLELIN.valreNo.EditModel.Comm.CommandResponse response, SELLELIN.valreNo.EditModel.Comm.Command cmd, object contextObj)
        {
            // Only failures are reported here; the entry is taken out of the lists only by
            // RemoveCert.
            certManagerView.busy.StopBlocking();
            if (response.Status != CommandResponse.CommandStatus.Success)
            {
                if (response.Status == CommandResponse.CommandStatus.ObjectNotFound)
                    AppContainer.ShowMessageBox("Certificate removal failed. Certificate was not found.", "Error");
                else
                {
                    string reason = "Error removing certificate.";
                    CompositeCommandResponse compResponse = response as CompositeCommandResponse;
                    // The same index rule as for store import is applied: the second response's
                    // reason is appended when the response is composite with at least two entries.
                    if ((compResponse != null) && (compResponse.Responses.Count > 1))
                        reason += " " + compResponse.Responses[1].FailureReason;
                    AppContainer.ShowMessageBox(reason, "Error");
                }
            }
        }

        /// <summary>
        /// Called when response to DeleteStoreCertCommand is received.
        /// </summary>
        private void DeleteStoreCertCompleteCallback(CommandResponse resp, object context)
        {
            certManagerView.busy.StopBlocking();
            if (resp.Status != CommandResponse.CommandStatus.Success)
            {
                if (resp.Status == CommandResponse.CommandStatus.ObjectNotFound)
                    AppContainer.ShowMessageBox("Certificate removal failed. Certificate was not found.", "Error");
                else
                {
                    // No failure reason is shown for other store delete errors.
                    AppContainer.ShowMessageBox("Unknown error removing certificate", "Error");
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// A copy of a Cert that remembers the view model it belongs to, so that list rows can bind a
    /// remove command directly.
    /// </summary>
    public class UICert : Cert
    {
        private CertManagerVM parent;

        /// <summary>
        /// The base constructor takes the type, name and password; the display details are copied
        /// field by field, and then the remove command is created.
        /// </summary>
        public UICert(CertManagerVM parent, Cert cert)
            : base(cert.Type, cert.Name, cert.Password)
        {
            this.parent = parent;

            this.Subject = cert.Subject;
            this.ValidFrom = cert.ValidFrom;
            this.ValidUntil = cert.ValidUntil;
            this.Issuer = cert.Issuer;
            this.SerialNumber = cert.SerialNumber;
            this.Thumbprint = cert.Thumbprint;
            InitCommands();
        }

        private void InitCommands()
        {
            RemoveCmd = new RelayCommand(param => this.Remove());
        }

        public ICommand RemoveCmd { get; private set; }

        /// <summary>
        /// Hands this wrapper to the parent's Remove, which runs the confirmations and sends the
        /// delete.
        /// </summary>
        public void Remove()
        {
            parent.Remove(this);
        }

    }
}
