/*
 * Edits one SMTP profile of an appliance configuration. Init builds two command operations and
 * groups them: one creates, edits or deletes the profile under a profile lock, and the other sends
 * a validation command. Port is held as text so it can be validated as an integer, and it is
 * copied into the model only in Validate and Save. The New flag decides between create and edit
 * and whether the model is protected. An unsaved new profile is dropped through the remove
 * callback instead of a delete command.
 */
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary.Utilities;
using SELLELIN.AppliancePluginLibrary.Validators;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using MvvmPearls.Metadata;
using SELLELIN.Tools.Tasking;
using SELLELIN.valreNo.CommBase;
using MvvmPearls.Utilities;
using MvvmPearls.ViewModels;
using MvvmPearls.ViewModels.Behaviors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Threading.Tasks;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Profiles
{
    public class SMTPProfileViewModel : ViewModel<SMTPProfile>,
                                        INew,
                                        IContainsMatchingModel<SMTPProfile>
    {
        #region Constructors
        /// <summary>
        /// The operations are created in Init, so Init must run before any command of this view
        /// model is used.
        /// </summary>
        public SMTPProfileViewModel()
        {
            CommonInit();
        }

        public SMTPProfileViewModel(IAppliance appliance, bool newProfile = true, Action<SMTPProfileViewModel> remove = null)
        {
            CommonInit();
            Init(appliance, newProfile, remove);
        }

        private void CommonInit()
        {
            ClosableBehavior = new DefaultClosableBehavior();
            UseDirty = true;
            // These names are registered as insignificant so that their notifications are kept out
            // of dirty tracking.
            RegisterInsignificantProperty("NewProfile");
            RegisterInsignificantProperty("ExistingProfile");
        }

        public void Init(IAppliance appliance, bool newProfile = true, Action<SMTPProfileViewModel> remove = null)
        {
            // ProtectModel starts true, and the New setter only acts when the value changes. For
            // an existing profile, New is already false, so ProtectModel stays true. With
            // newProfile true, ProtectModel flips to false and Model becomes an empty SMTPProfile.
            ProtectModel = true;
            New = newProfile;
            m_remove = remove;
            m_appliance = appliance;

            // Only an HTTP-client connection gets HandleValidateResponse as its response handler;
            // other connections run the validate operation without one.
            if (m_appliance.Comm.IsHTTPClient())
            {
                m_smtpValidateOp = new CommandOperation(this, m_appliance.Comm, GetValidateCommand, HandleValidateResponse);
            }
            else
            {
                m_smtpValidateOp = new CommandOperation(this, m_appliance.Comm, GetValidateCommand);
            }

            m_smtpValidateOp.OperationDescription = new CommandOperationDescription()
            {
                CancelledMessage = "SMTP validation was cancelled. ",
                ErrorMessage = "SMTP profile failed validation. ",
                SuccessMessage = "SMTP profile validated successfully. "
            };

            // The edit operation takes the lock source, factories for the create, edit and delete
            // commands, and HandleResponse, which turns the reply into a status.
            m_smtpEditOp = new EditCommandOperation(this, m_appliance.Comm, GetLocks,
                                                        GetCreateCommand,
                                                        GetEditCommand,
                                                        GetDeleteCommand, HandleResponse);

            m_smtpEditOp.OperationDescription = new CommandOperationDescription()
            {
                CancelledMessage = "Profile changes have been cancelled",
                ErrorMessage = "Failed to save SMTP profile. ",
                SuccessMessage = "SMTP profile saved. "
            };

            // Both operations are exposed together through SMTPProfileOperations, keyed 1 for edit
            // and 2 for validate.
            m_smtpProfileOperations = new AggregateOperation();
            m_smtpProfileOperations.AddOperation(1, m_smtpEditOp);
            m_smtpProfileOperations.AddOperation(2, m_smtpValidateOp);

        }

        /// <summary>
        /// A lock on the saved name is requested only for an existing profile; a new profile yields
        /// null.
        /// </summary>
        private IEnumerable<Lock> GetLocks()
        {
            if (ExistingProfile)
            {
                return new Lock[]
                {
                    new Lock(CommBaseLockType.SMTP_PROFILE, SavedModel.Name)
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The test command wraps the current, possibly unsaved, Model with a fixed subject and
        /// message prefix.
        /// </summary>
        private Command GetValidateCommand()
        {
            SMTPSettings smtp = new SMTPSettings(){ Profile = Model };
            smtp.SMTPSubject = "SMTP Settings Validation";
            smtp.SMTPMessagePrefix = "This is a test message to verify that your SMTP settings are set up correctly.";

            return new ValidateConnectionSettingsCommand(smtp);
        }

        private EditCommand GetCreateCommand()
        {
            return new CreateSMTPProfileCommand(m_appliance.Config, Model);
        }

        private EditCommand GetEditCommand()
        {
            // Edit passes the saved model alongside the edited one, and delete passes only the
            // saved model.
            return new EditSMTPProfileCommand(m_appliance.Config, SavedModel, Model);
        }

        private EditCommand GetDeleteCommand()
        {
            return new DeleteSMTPProfileCommand(m_appliance.Config, SavedModel);
        }

        /// <summary>
        /// Clearing IsDirty on success also turns off Save, whose preview is IsDirty, until the
        /// next change.
        /// </summary>
        private StatusResult HandleResponse(CommandResponse response)
        {
            if (response.WasSuccessful())
            {
                IsDirty = false;
                return new StatusResult(StatusResult.Type.Success, "SMTP profile saved successfully");
            }
            else
            {
                return new StatusResult(StatusResult.Type.Error, "Failed to save SMTP profile. " + response.FailureReason);
            }
        }

        /// <summary>
        /// Profiles match on name alone.
        /// </summary>
        public bool ContainsMatchingModel(SMTPProfile model)
        {
            return Model.Name == model.Name;
        }

        #endregion

        #region Observables

        private static PropertyChangedEventArgs _newArgs = ObservableHelper.CreateArgs<FTPProfileViewModel>(x => x.New);
        private bool m_new;
        /// <summary>
        /// Switching to true discards the current model for a blank SMTPProfile. ExistingProfile is
        /// notified too because it is derived from New.
        /// </summary>
        public bool New
        {
            get { return m_new; }
            set
            {
                if (m_new != value)
                {
                    if (value)
                    {
                        Model = new SMTPProfile();
                    }
                    m_new = value;
                    ProtectModel = !New;
                    RaisePropertyChanged(_newArgs);
                    RaisePropertyChanged(_existingArgs);
                }
            }
        }

        private static PropertyChangedEventArgs _existingArgs = ObservableHelper.CreateArgs<FTPProfileViewModel>(x => x.ExistingProfile);
        /// <summary>
        /// Always the inverse of New.
        /// </summary>
        public bool ExistingProfile
        {
            get { return !New; }
        }

        private static PropertyChangedEventArgs _portArgs = ObservableHelper.CreateArgs<SMTPProfileViewModel>(x => x.Port);
        private string m_port;
        /// <summary>
        /// The port text is checked as an integer from 1 to 99999. int.Parse copies it into
        /// Model.SMTPPort only in Validate and Save.
        /// </summary>
        public string Port
        {
            get { return m_port; }
            set
            {
                if (m_port != value)
                {
                    m_port = value;
                    RaisePropertyChanged(_portArgs);
                }
            }
        }

        private AggregateOperation m_smtpProfileOperations;
        public IOperation SMTPProfileOperations
        {
            get { return m_smtpProfileOperations; }
        }

        private CommandOperation m_smtpValidateOp;
        public IOperation SMTPValidateOperation
        {
            get { return m_smtpValidateOp; }
        }

        private EditCommandOperation m_smtpEditOp;
        public IOperation SMTPEditOperation
        {
            get { return m_smtpEditOp; }
        }

        private IAppliance m_appliance;
        private Action<SMTPProfileViewModel> m_remove;

        #endregion

        /// <summary>
        /// Each load refreshes the Port text from Model.SMTPPort. The validation rules are built
        /// only while ValidationBehavior is still null. IsDirty is cleared so that loading does not
        /// count as an edit.
        /// </summary>
        protected override void OnLoadModel()
        {
            base.OnLoadModel();
            Port = Model.SMTPPort.ToString();

            if (Model != null && ValidationBehavior == null)
            {
                var validationBehavior = new OnChangeValidationBehavior<SMTPProfileViewModel>(this);

                validationBehavior.AddRule("Name", x => x.Model.Name, new SELLELINNameValidator());
                validationBehavior.ValidateAsHost("SMTPHost", x => x.Model.SMTPHost);
                // The rule targets the Port text, not the model, so text such as "0" or "100000"
                // fails before int.Parse runs.
                validationBehavior.ValidateAsInt(x => x.Port, 1, 99999);
                validationBehavior.ValidateAsEmail("SMTPFromAddr", x => x.Model.SMTPFromAddr, true, "From address is not valid.");
                validationBehavior.ValidateAsEmailList("SMTPToAddr", x => x.Model.SMTPToAddr, true, "To address is not valid");
                validationBehavior.ValidateAsEmailList("SMTPCCAddr", x => x.Model.SMTPCCAddr, false, "CC addresses are not valid");

                ValidationBehavior = validationBehavior;
            }
            IsDirty = false;
        }

        /// <summary>
        /// An existing profile that the configuration reports as in use is not deleted; its users
        /// are listed instead. After a Yes confirmation, an existing profile is deleted through the
        /// edit operation, while a never-saved one is only handed to the remove callback.
        /// </summary>
        [Command]
        public void Delete()
        {
            if (ExistingProfile)
            {
                var usages = new List<string>();
                if (m_appliance.Config.SMTPProfileInUse(SavedModel.Name, usages))
                {
                    MessageBoxResult result = ServicesContainer.MessageBox.Show("This profile can't be deleted because it is being used by the following objects: " + Environment.NewLine + Util.CreateUsedByText(usages),
                                                                                "Profile in use", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }

            MessageBoxResult msgResult = ServicesContainer.MessageBox.Show("Are you sure you want to delete this profile?", "Delete profile", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if(msgResult != MessageBoxResult.Yes)
            {
                return;
            }

            if (ExistingProfile)
            {
                m_smtpEditOp.Delete();
            }
            else
            {
                if (m_remove != null)
                {
                    m_remove(this);
                }
            }
        }

        /// <summary>
        /// Nothing is sent unless every rule passes. The port text is parsed into the model first,
        /// so the test uses the current port.
        /// </summary>
        [Command]
        public void Validate()
        {
            if (!ValidationBehavior.IsValid)
            {
                ServicesContainer.MessageBox.Show(ValidationBehavior.Error, "Failed to validate", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            Model.SMTPPort = int.Parse(Port);

            m_smtpValidateOp.Start();
        }

        private StatusResult HandleValidateResponse(CommandResponse response)
        {
            if (response.WasSuccessful())
            {
                ServicesContainer.MessageBox.Show("Check system log for SMTP validation results", "Notification", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return new StatusResult(StatusResult.Type.Success, "SMTP validation was attempted.");
            }
            else
            {
                return new StatusResult(StatusResult.Type.Error, "SMTP validation command failed. " + response.FailureReason);
            }
        }


        /// <summary>
        /// Renaming an existing profile is refused while its old name is in use. UpdatingModel is
        /// set before the port is written, and the continuation resets it.
        /// </summary>
        [Command(Preview = "IsDirty")]
        public void Save()
        {
            if (!ValidationBehavior.IsValid)
            {
                ServicesContainer.MessageBox.Show(ValidationBehavior.Error, "Failed to validate", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if(!New && SavedModel.Name != Model.Name)
            {
                var usages = new List<string>();
                if (m_appliance.Config.SMTPProfileInUse(SavedModel.Name, usages))
                {
                    MessageBoxResult result = ServicesContainer.MessageBox.Show("This profile can't be renamed because it is being used by the following objects: " + Environment.NewLine + Util.CreateUsedByText(usages),
                                                                               "Profile in use", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }


            UpdatingModel = true;

            Model.SMTPPort = int.Parse(Port);

            Task<StatusResult> operationTask;
            if (New)
            {
                operationTask = m_smtpEditOp.Create();
            }
            else
            {
                operationTask = m_smtpEditOp.Edit();
            }

            // With OnlyOnRanToCompletion, this body runs only when the task completes normally. It
            // runs on the synchronization context captured when Save was called and closes the
            // view only on a successful result.
            operationTask.ContinueWith(task => 
            {
                if(task.Result.Successful)
                {
                    ClosableBehavior.Close();
                }

                UpdatingModel = false;
            },
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The view closes first, then Revert restores the saved model.
        /// </summary>
        [Command]
        public void Cancel()
        {
            ClosableBehavior.Close();
            Revert();
        }

        /// <summary>
        /// Only a stored profile with unsaved changes has a saved version to return to.
        /// </summary>
        public bool CanRevert
        {
            get { return ExistingProfile && IsDirty; }
        }

        [Command(Preview = "CanRevert")]
        public void Revert()
        {
            RevertModel();
        }

        /// <summary>
        /// Finds or opens the profile manager overlay bound to the appliance configuration, makes
        /// it resizable, then closes this editor.
        /// </summary>
        [Command]
        public void Manage()
        {
            var viewModel = new SMTPProfileManagerViewModel(m_appliance)
            {
                Model = m_appliance.Config
            };

            var details = new OverlayDetails(new SMTPProfileManagerView(), Overlay.AbsoluteCenter as IFlexibleLayoutTranslator) { ViewModel = viewModel };
            var overlay = ServicesContainer.ScreenOverlays.FindOrOpenFlexibleContent<SMTPProfileManagerViewModel>(details);
            overlay.AllowResize = true;
            ClosableBehavior.Close();
        }
    }
}
