using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using MvvmPearls.Utilities;

namespace MvvmPearls.ViewModels.Behaviors
{
    /// <summary>
    /// Tracks unsaved changes on an owner view model, guards saving by lock, validity and dirty
    /// state, and can revert to a copy kept by CopyModel.
    /// </summary>
    public class DefaultEditBehavior<ViewModelType, ModelType> : ObservableObject, IEditBehavior<ViewModelType, ModelType>
                                                                  where ViewModelType : ViewModel<ModelType>
                                                                  where ModelType : ICopyForEdit<ModelType>
    {
        #region Validation

        static PropertyChangedEventArgs _validationArgs = ObservableHelper.CreateArgs<DefaultEditBehavior<ViewModelType, ModelType>>(x => x.Validation);
        IValidationBehavior<ViewModelType> m_validation;
        /// <summary>
        /// Provides validation to this behavior.
        /// </summary>
        public IValidationBehavior<ViewModelType> Validation
        {
            get { return m_validation; }
            set
            {
                if (m_validation != value)
                {
                    m_validation = value;
                    RaisePropertyChanged(_validationArgs);
                }
            }
        }

        #endregion

        #region Edit State

        static PropertyChangedEventArgs _isLockedArgs = ObservableHelper.CreateArgs<DefaultEditBehavior<ViewModelType, ModelType>>(x => x.IsLocked);
        bool m_isLocked = false;
        /// <summary>
        /// Gets whether or not this behaviors model is currently locked.
        /// When locked the behavior should not allow any changes to the model.
        /// </summary>
        public bool IsLocked
        {
            get { return m_isLocked; }
            private set
            {
                if (m_isLocked != value)
                {
                    m_isLocked = value;
                    RaisePropertyChanged(_isLockedArgs);
                }
            }
        }

        static PropertyChangedEventArgs _isDirtyArgs = ObservableHelper.CreateArgs<DefaultEditBehavior<ViewModelType, ModelType>>(x => x.IsDirty);
        bool m_isDirty;
        /// <summary>
        /// Gets whether or not this behavior has unsaved changes.
        /// </summary>
        public bool IsDirty
        {
            get { return m_isDirty; }
            set
            {
                if (m_isDirty != value)
                {
                    m_isDirty = value;
                    RaisePropertyChanged(_isDirtyArgs);
                }
            }
        }

        static PropertyChangedEventArgs _savingChangesArgs = ObservableHelper.CreateArgs<DefaultEditBehavior<ViewModelType, ModelType>>(x => x.SavingChanges);
        bool m_savingChanges;
        /// <summary>
        /// Gets whether or not this behavior is currently saving changes.
        /// Commands should not be allow save or commit changes while changes are currently being saved.
        /// </summary>
        public bool SavingChanges
        {
            get { return m_savingChanges; }
            set
            {
                if (m_savingChanges != value)
                {
                    m_savingChanges = value;
                    RaisePropertyChanged(_savingChangesArgs);
                }
            }
        }

        #endregion

        #region Edit Actions

        public DefaultEditBehavior(ViewModelType owner)
        {
            m_owner = owner;
            // Subscribes strongly, so the owner keeps this behavior alive for as long as the owner
            // lives.
            m_owner.PropertyChanged += Owner_PropertyChanged;
        }

        void Owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A significant list, once registered, takes precedence and the insignificant list is
            // ignored; with neither list, any property change marks the behavior dirty.
            if (m_significantProperties != null)
            {
                if (m_significantProperties.Contains(e.PropertyName))
                    IsDirty = true;
            }
            else if (m_insignificantProperties != null)
            {
                if (!m_insignificantProperties.Contains(e.PropertyName))
                    IsDirty = true;
            }
            else
            {
                IsDirty = true;
            }
        }

        Func<Task<StatusResult>> m_save = null;
        /// <summary>
        /// Action to take to commit the changes.
        /// </summary>
        public Func<Task<StatusResult>> SaveChanges { set { m_save = value; } }

        Action m_revert = null;
        /// <summary>
        /// Action to take to revert changes.
        /// </summary>
        public Action RevertChanges { set { m_revert = value; } }

        /// <summary>
        /// Saves any changes made in the view model to the data context.
        /// </summary>
        public Task<StatusResult> Save()
        {
            // The checks run in order lock, validity, dirty; a locked object reports the lock
            // error even when it is also invalid or unchanged.
            if (IsLocked)
                return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.Error, "This object is locked. No changes can be made."));
            if (Validation != null && !Validation.IsValid)
                return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.Error, "The object is currently invalid. Properties must be corrected before changes can be saved."));
            if (!IsDirty)
                return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.OK, "No changes were made"));

            var commit = m_save;
            if (commit != null)
            {
                // SavingChanges stays true until the save task finishes, whatever its result.
                SavingChanges = true;
                var saving = commit();
                return saving.ContinueWith(task =>
                {
                    SavingChanges = false;
                    // A failed save leaves the behavior dirty and keeps the previously saved copy.
                    if (task.Result.Successful)
                    {
                        IsDirty = false;
                        // Only has an effect after CopyModel; without it m_savedModel is still the
                        // default value.
                        m_owner.Model.CopyTo(m_savedModel);
                    }
                    return task.Result;//commit isn't truely complete until this else.
                });
            }
            // With no save action set, saving just clears the dirty flag and records the current
            // model.
            IsDirty = false;
            m_owner.Model.CopyTo(m_savedModel);
            return TaskUtility.GenerateTaskWithValue(new StatusResult(StatusResult.Type.OK, "Changes have been saved."));
        }

        /// <summary>
        /// Reverts the changes of this behavior to their original state.
        /// This will remove any changed properties in the View, and re-enable the ability to edit properties of the view.
        /// </summary>
        public void Revert()
        {
            // Reverting does nothing unless there are unsaved changes.
            if (!IsLocked && IsDirty)
            {
                // Without CopyModel there is no saved copy, so only the revert action runs.
                if (m_managingModel)
                    m_owner.Model.CopyFrom(m_savedModel);
                var revert = m_revert;
                if (revert != null)
                    revert();
                if (m_managingModel || revert != null)
                    IsDirty = false;
            }
        }

        bool m_managingModel = false;
        ViewModelType m_owner;
        ModelType m_savedModel;
        /// <summary>
        /// Copies the current model into a saved state.
        /// The model can then be reverted or discarded.
        /// </summary>
        public void CopyModel()
        {
            // After this the owner edits a copy, and the original is kept for revert and for
            // GetOriginalModel.
            m_managingModel = true;
            m_savedModel = m_owner.Model;
            m_owner.Model = m_savedModel.CopyForEdit();
        }

        #endregion

        #region Property Filtering
        //This objects notion of significant
        List<string> m_significantProperties = null;
        List<string> m_insignificantProperties = null;

        public void RegisterSignificantProperty(string property)
        {
            if (m_significantProperties == null)
                m_significantProperties = new List<string>();
            m_significantProperties.Add(property);
        }

        public void RegisterInsignificantProperty(string property)
        {
            if (m_insignificantProperties == null)
                m_insignificantProperties = new List<string>();
            m_insignificantProperties.Add(property);
        }

        #endregion

        /// <summary>
        /// Returns the saved original once CopyModel has run, otherwise the owner's current model.
        /// </summary>
        public ModelType GetOriginalModel()
        {
            if (m_managingModel)
                return m_savedModel;
            return m_owner.Model;
        }
    }
}
