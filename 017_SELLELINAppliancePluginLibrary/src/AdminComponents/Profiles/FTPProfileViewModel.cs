using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmPearls.ViewModels.Behaviors;
using SELLELIN.Tools.DataStructures;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.ViewModels;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Appliance;
using System.Collections.Generic;
using SELLELIN.AppliancePluginLibrary.Validators;
using SELLELIN.Validations;
using System.Linq.Expressions;
using SELLELIN.Tools.Tasking;
using SELLELIN.AppliancePluginLibrary.Overlays;
using MvvmPearls.Metadata;
using MvvmPearls.Commands;
using SELLELIN.AppliancePluginLibrary.Utilities;
using MvvmPearls.Utilities;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles {
  /// <summary>
  ///   View model for editing an FTP profile.
  /// </summary>
  public class FTPProfileViewModel : ViewModel<FTPProfile>, INew,
    IContainsMatchingModel<FTPProfile> {
    #region Members
    private AggregateOperation m_ftpProfileOperations;    // Operation for controlling all profile operations.
    private CommandOperation m_ftpValidateOp;             // Operation to call the Connection Setting Validate command.
    private EditCommandOperation m_ftpEditOp;             // Operation to call the Create, Edit, and Delete Verb commands.

    // Property Changed Event Args
    private static System.ComponentModel.PropertyChangedEventArgs _newArgs = ObservableHelper.CreateArgs<FTPProfileViewModel>(x => x.New);
    private static System.ComponentModel.PropertyChangedEventArgs _existingArgs = ObservableHelper.CreateArgs<FTPProfileViewModel>(x => x.ExistingProfile);
    private static System.ComponentModel.PropertyChangedEventArgs _portArgs = ObservableHelper.CreateArgs<FTPProfileViewModel>(x => x.Port);

    /// <summary> Whether this view model is being used to create a new profile. </summary>
    private bool m_new;

    /// <summary> Port to be converted to a number.  Messy, but kind of elegant. </summary>
    private string m_port;

    /// <summary> Reference to the currently active appliance. </summary>
    private IAppliance m_appliance;

    /// <summary>
    /// When someone deletes a new profile, we must communicate back to the
    /// view model to have this instance removed.  I'm using an action here
    /// so that I can efficient do this.  An interface would have been
    /// too cumbersome.
    /// </summary>
    private Action<FTPProfileViewModel> m_remove;
    #endregion

    #region Public Methods
    /// <summary>
    ///   Initialize the parameterless constructor.
    /// </summary>
    public FTPProfileViewModel() {
      CommonInit();
    }

    /// <summary>
    /// Initialize the profile.
    /// </summary>
    /// <param name="appliance">Appliance associated with this profile.</param>
    /// <param name="newProfile">Whether we're adding a new profile.</param>
    public FTPProfileViewModel(IAppliance appliance, bool newProfile = true,
      Action<FTPProfileViewModel> remove = null) {
      CommonInit();
      Init(appliance, newProfile, remove);
    }

    /// <summary>
    /// Shared by both constructors, so a view model built without arguments still gets closing,
    /// dirty tracking and the ignored properties before Init is called.
    /// </summary>
    private void CommonInit() {
      ClosableBehavior = new DefaultClosableBehavior();
      UseDirty = true;
      // NewProfile and ExistingProfile flip when the mode changes and must not mark the profile as
      // edited.
      RegisterInsignificantProperty("NewProfile");
      RegisterInsignificantProperty("ExistingProfile");
    }

    /// <summary>
    /// Attach a new profile to this view model for editing or creation.
    /// </summary>
    /// <param name="appliance">Appliance associated with this profile.</param>
    /// <param name="newProfile">Whether this is a new profile.</param>
    public void Init(IAppliance appliance, bool newProfile = true, Action<FTPProfileViewModel> remove = null) {
      // Protect the model first; setting New below re-derives this flag only when the value
      // actually changes.
      ProtectModel = true;
      m_remove = remove;
      // Setting New to true replaces the model with an empty profile, so any model given before
      // Init is discarded.
      New = newProfile;
      m_appliance = appliance;
      
      // Validate available for FTP and NET.  Both are not available for
      // APMFM, but could easily changed to be supported.
      if (m_appliance.Comm.IsHTTPClient()) {
        // HTTP connections get a response handler and refuse a second validation while one is
        // running; other connections only send the command.
        m_ftpValidateOp = new CommandOperation(
          this, m_appliance.Comm, GetValidateCommand, HandleValidateResponse, null,
          DuplicateProcessMode.DuplicateFails);
      } else {
        m_ftpValidateOp = new CommandOperation(
          this, m_appliance.Comm, GetValidateCommand);
      }
      m_ftpValidateOp.OperationDescription = new CommandOperationDescription() {
        CancelledMessage = "FTP validation was cancelled. ",
        ErrorMessage = "FTP profile failed validation. ",
        SuccessMessage = "FTP profile validated successfully. ",
      };
      m_ftpEditOp = new EditCommandOperation(
        this, m_appliance.Comm, GetLocks, GetCreateCommand, GetEditCommand, 
        GetDeleteCommand, HandleResponse);
      m_ftpEditOp.OperationDescription = new CommandOperationDescription() {
        CancelledMessage = "Profile changes have been cancelled",
        ErrorMessage = "Failed to save FTP profile. ",
        SuccessMessage = "FTP profile saved. ",
      };
      // Edit is registered under key 1 and validate under key 2; both are exposed together through
      // FTPProfileOperations.
      m_ftpProfileOperations = new AggregateOperation();
      m_ftpProfileOperations.AddOperation(1, m_ftpEditOp);
      m_ftpProfileOperations.AddOperation(2, m_ftpValidateOp);
    }

    /// <summary>
    /// Return the lock type associated with the current model.
    /// </summary>
    /// <returns>Lock to use during profile edit.</returns>
    private IEnumerable<Lock> GetLocks() {
      // Only an existing profile is locked, by its saved name; a new profile has nothing on the
      // appliance to lock yet.
      if (ExistingProfile) {
        return new[] { new Lock(
          CommBaseLockType.FTP_PROFILE,  SavedModel.Name) };
      } else {
        return null;
      }
    }

    /// <summary>
    /// Return the command to use for validating profile settings.
    /// </summary>
    /// <returns>Validate command.</returns>
    private Command GetValidateCommand() {
      FTPSettings settings = new FTPSettings {
        Profile = Model
      };
      var cmd = new ValidateConnectionSettingsCommand(settings);
      return cmd;
    }

    /// <summary>
    /// Command to use to create a new profile.
    /// </summary>
    /// <returns>Command to execute.</returns>
    private EditCommand GetCreateCommand() {
      var createCmd = new CreateFTPProfileCommand(m_appliance.Config, Model);
      return createCmd;
    }

    /// <summary>
    /// Command to use to modify an existing profile.
    /// </summary>
    /// <returns>Command to execute.</returns>
    private EditCommand GetEditCommand() {
      // Passes both the saved and the edited profile so a renamed profile can still be found by
      // its old name.
      var editCmd = new EditFTPProfileCommand(m_appliance.Config, SavedModel, Model);
      return editCmd;
    }

    /// <summary>
    /// Command to use to delete an existing profile.
    /// </summary>
    /// <returns>Command to execute.</returns>
    private EditCommand GetDeleteCommand() {
      var deleteCmd = new DeleteFTPProfileCommand(m_appliance.Config, SavedModel);
      return deleteCmd;
    }

    /// <summary>
    /// Parse out the response from the create, edit, or delete.
    /// </summary>
    /// <param name="response">Response from appliance.</param>
    /// <returns>StatusResult containing success.</returns>
    private StatusResult HandleResponse(CommandResponse response) {
      // Clearing the dirty flag only on success leaves failed edits marked as unsaved.
      if (response.WasSuccessful()) {
        IsDirty = false;
        return new StatusResult(StatusResult.Type.Success, 
          "FTP profile saved successfully");
      } else {
        return new StatusResult(StatusResult.Type.Error, 
        "Failed to save FTP profile. " + response.FailureReason);
      }      
    }

    /// <summary>
    /// Return the operation set of all available profile operations.
    /// </summary>
    public IOperation FTPProfileOperations {
      get { return m_ftpProfileOperations; }
    }

    /// <summary>
    /// Returns the validate operation for manual processing.  This is
    /// primarily provided for unit testing at this time.
    /// </summary>
    public IOperation FTPValidateOperation {
      get { return m_ftpValidateOp; }
    }

    /// <summary>
    /// Return the edit operation for manual processing.  This is primarily
    /// provided for unit testing at this time.
    /// </summary>
    public IOperation FTPEditOperation {
      get { return m_ftpEditOp; }
    }

    /// <summary>
    /// Called to determine if this view model is being used to
    /// modify profile associated with another object.
    /// </summary>
    /// <param name="model">Model to determine whether a match exists.</param>
    /// <returns>True if a match exists.</returns>
    public bool ContainsMatchingModel(FTPProfile model) {
      // Matches by name only, so two different profiles with the same name count as a match.
      return Model.Name == model.Name;
    }

    #endregion

    #region Properties
    ///<summary>Gets or sets the New</summary>
    ///<value>Whether we're creating a new profile.</value>
    public bool New {
      get { return m_new; }
      set {
        if (m_new != value) {
          if (value) {
            // Turning New on replaces the model with a blank profile, so unsaved edits are lost;
            // turning it off keeps the current model.
            Model = new FTPProfile();
          }
          m_new = value;
          // New profiles are left unprotected; existing ones are protected.
          ProtectModel = !New;
          RaisePropertyChanged(_newArgs);
          // ExistingProfile is derived from New, so it has to be raised here as well.
          RaisePropertyChanged(_existingArgs);
        }
      }
    }

    /// <summary>Gets the ExistingProfile</summary>
    /// <value> A value indicating whether we're editing an existing profile.</value>
    public bool ExistingProfile {
      get {
        return !New;
      }
    }

    ///<summary>Gets or sets the Port</summary>
    ///<value>String representation of the port.</value>
    public string Port {
      get { return m_port; }
      set {
        if (m_port != value) {
          m_port = value;
          RaisePropertyChanged(_portArgs);
        }
      }
    }
    #endregion

    #region Commands
    protected override void OnLoadModel() {
      base.OnLoadModel();
      // Port is edited as a string and only written back to the model as a number when validating
      // or saving.
      Port = Model.Port.ToString();

      // Once the operations have been assigned, we can create the validation.
      if (Model != null && ValidationBehavior == null) {
        var v = new OnChangeValidationBehavior<FTPProfileViewModel>(this);

        // Name is required and must be alpha numeric beginning with a letter.
        v.AddRule("Name", (vm) => vm.Model.Name, new SELLELINNameValidator());

        // Host and port is required for local and secure.
        v.ValidateAsHost("Host", (vm) => { return vm.Model.Host; });
        // Port must parse as an integer from 1 to 99999; the int.Parse calls in Validate and Save
        // rely on this check passing first.
        v.ValidateAsInt(x => x.Port, 1, 99999);

        ValidationBehavior = v;
      }

      // Loading a model or copying the port into the string field must not count as a user edit.
      IsDirty = false;
    }

    /// <summary>
    /// Initiate profile profile delete operation.
    /// </summary>
    [Command]
    public void Delete() {
      // Deleting a saved profile is refused while other objects still use it; a new profile cannot
      // be in use yet.
      if (ExistingProfile) {
        // If we're using the profile somewhere else, the delete should fail.
        List<string> usedBy = new List<string>();
        if (m_appliance.Config.FTPProfileInUse(SavedModel.Name, usedBy)) {
          ServicesContainer.MessageBox.Show(
            "This profile can't be deleted because it is being used by the "
            + "following objects: " + Environment.NewLine + Util.CreateUsedByText(usedBy),
            "Profile in use",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Asterisk,
            System.Windows.MessageBoxResult.OK);
          return;
        }
      }
      var result = ServicesContainer.MessageBox.Show(
        "Are you sure you want to delete this profile?",
        "Delete profile",
        System.Windows.MessageBoxButton.YesNo,
        System.Windows.MessageBoxImage.Question,
        System.Windows.MessageBoxResult.No);

      if (result != System.Windows.MessageBoxResult.Yes) {
        return;
      }

      // A saved profile is deleted on the appliance; a new one is only removed from the owning
      // list through the callback.
      if (ExistingProfile) {
        m_ftpEditOp.Delete();
      } else {
        if (m_remove != null) {
          m_remove(this);
        }
      }
    }

    /// <summary>
    /// Initiate a validation of the current profile.
    /// </summary>
    [Command]
    public void Validate() {
      if (!ValidationBehavior.IsValid) {
        ServicesContainer.MessageBox.Show(ValidationBehavior.Error, 
          "Failed to validate",
          System.Windows.MessageBoxButton.OK,
          System.Windows.MessageBoxImage.Asterisk,
          System.Windows.MessageBoxResult.OK);
        return;
      }
      // Copies the already validated port into the model so validation checks what is shown on
      // screen.
      Model.Port = int.Parse(Port);
      m_ftpValidateOp.Start();
    }

    /// <summary>
    /// Save the profile changes.
    /// </summary>
    [Command(Preview = "IsDirty")]
    public void Save() {
      if (!ValidationBehavior.IsValid) {
        ServicesContainer.MessageBox.Show(ValidationBehavior.Error, 
          "Failed to validate",
          System.Windows.MessageBoxButton.OK,
          System.Windows.MessageBoxImage.Asterisk,
          System.Windows.MessageBoxResult.OK);
        return;
      }

      // Renaming is blocked while other objects reference the old name; a save that keeps the name
      // is not checked.
      if ( !New &&  SavedModel.Name != Model.Name) {
        // If we renamed the profile, we must check as we're using the profile somewhere else.
        List<string> usedBy = new List<string>();
        if (m_appliance.Config.FTPProfileInUse(SavedModel.Name, usedBy)) {
          ServicesContainer.MessageBox.Show(
            "This profile can't be renamed because it is being used by the following objects: " 
            + Environment.NewLine + Util.CreateUsedByText(usedBy),
            "Profile in use",
            System.Windows.MessageBoxButton.OK,
             System.Windows.MessageBoxImage.Asterisk,
              System.Windows.MessageBoxResult.OK);
          return;
        }
      }

      // Stays set until the create or edit task finishes so the model is not treated as a user
      // change while it is being sent.
      UpdatingModel = true;
      Model.Port = int.Parse(Port);

      var task = New ? m_ftpEditOp.Create() : m_ftpEditOp.Edit();
      // Runs on the UI thread only when the task completes normally; if it faults or is cancelled,
      // UpdatingModel stays true.
      task.ContinueWith((t) => {
        if (t.Result.Successful) {
          ClosableBehavior.Close();
        }
        UpdatingModel = false;
      }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion,
        TaskScheduler.FromCurrentSynchronizationContext());
     }

    /// <summary>
    /// Close this overly without saving.
    /// </summary>
    [Command]
    public void Cancel() {
      ClosableBehavior.Close();
      // Closes first and then drops the unsaved edits.
      Revert();
    }

    /// <summary>
    /// Return whether we can executed the revert command.
    /// </summary>
    public bool CanRevert {
      get {
        // A new profile has no saved state to go back to, so Revert is enabled only for an edited
        // existing profile.
        return ExistingProfile && IsDirty;
      }
    }

    /// <summary>
    /// Revert all changes.
    /// </summary>
    [Command(Preview = "CanRevert")]
    public void Revert() {
      RevertModel();
    }

    /// <summary>
    /// Close the edit screen and open the management screen.
    /// </summary>
    [Command]
    public void Manage() {
      var mgr = new FTPProfileManagerViewModel(m_appliance);
      mgr.Model = m_appliance.Config;

      var details = new OverlayDetails(new FTPProfileManagerView(), Overlay.AbsoluteCenter);
      details.ViewModel = mgr;

      // Opens the manager overlay, or reuses one that is already open, before this editor closes.
      IOverlay overlay = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<FTPProfileManagerViewModel>(details);
      overlay.AllowResize = true;

      // Close the overlay we were in.
      ClosableBehavior.Close();
    }

		#endregion

    #region Callbacks
    /// <summary>
    /// Parse out the response from the validate.
    /// </summary>
    /// <param name="response">Response from appliance.</param>
    /// <returns>StatusResult containing success.</returns>
    private StatusResult HandleValidateResponse(CommandResponse response) {
      if (response.WasSuccessful()) {
        // The validate reply only means the attempt was accepted; the actual results go to the
        // system log.
        ServicesContainer.MessageBox.Show(
          "Check system log for FTP validation results", 
          "Notification",
          System.Windows.MessageBoxButton.OK,
          System.Windows.MessageBoxImage.Asterisk,
          System.Windows.MessageBoxResult.OK);
        return new StatusResult(StatusResult.Type.Success,
          "FTP validation was attempted.");
      } else {
        return new StatusResult(StatusResult.Type.Error,
          "FTP validation command failed. " + response.FailureReason);
      }
    }
		#endregion
	}
}
