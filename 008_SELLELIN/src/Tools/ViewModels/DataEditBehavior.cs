/*
 * Tracks the edit lifecycle of one view model: whether it is being edited, whether a significant
 * property has changed, and whether an apply is under way. The constructor subscribes to the
 * parent's PropertyChanged, so a change to any registered property name sets Dirty. Edit,
 * ApplyChanges and CancelChanges back the three commands. They move the state through BeginEdit,
 * EndEdit and CancelEdit, each of which an optional Func<bool> hook can veto, and they raise
 * events so the owner can do the actual work. An apply that passes validation sets IsInProgress
 * and raises ExecuteApply; within this class only EndEdit clears IsInProgress again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace SELLELIN.Tools.ViewModels
{
    public class DataEditBehavior : IEditBehavior
    {
        /// <summary>
        /// Constructs the edit behavior for significant properties.
        /// </summary>
        /// <param name="vmBase"></param>
        public DataEditBehavior(ViewModelBase vmBase)
        {
            if (vmBase == null)
            {
                throw new ArgumentNullException("vmBase");
            }

            Parent = vmBase;
            Parent.PropertyChanged += ViewModelBase_PropertyChanged;

            // Apply is enabled only while Dirty and CanApply are both true. The CanApply setter
            // calls Invalidate so the command re-queries this predicate.
            m_applyCmd = new RelayCommand(
                (param) => ApplyChanges(),
                (param) => Dirty && CanApply);
            CancelCmd = new RelayCommand((param) => CancelChanges());
            EditCmd = new RelayCommand((param) => Edit());
        }

        public event Action<object, bool> DirtyChanged;
        public event Action<object, bool> EditingChanged;
        public event Action<object, bool> InProgressChanged;
        public event Action<object> ObjectEdited;
        public event Action<object> ExecuteEdit;
        public event Action<object> ExecuteApply;
        public event Action<object> ExecuteCancel;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool m_editing;
        private bool m_dirty;
        private bool m_isInProgress;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Only names registered through RegisterSignificantProperty count. This handler does not
        /// check IsEditing, so a registered change made while not editing still sets Dirty.
        /// </summary>
        private void ViewModelBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_properties.Contains(e.PropertyName))
            {
                Dirty = true;
            }
        }

        /// <summary>
        /// A HashSet, so registering a name twice is a no-op and unregistering an unknown name does
        /// nothing.
        /// </summary>
        private HashSet<string> m_properties = new HashSet<string>();
        /// <summary>
        /// Registers a significant property. Changing the value of a signifiant
        /// property marks the item as dirty
        /// </summary>
        /// <param name="propertyName"></param>
        public void RegisterSignificantProperty(string propertyName)
        {
            m_properties.Add(propertyName);
        }

        public void UnregisterSignificantProperty(string name)
        {
            m_properties.Remove(name);
        }

        #region Properties

        public ViewModelBase Parent { get; private set; }

        public bool IsEditing
        {
            get { return m_editing; }
            // Only BeginEdit, CancelEdit and EndEdit change this. IsNotEditing is derived from it,
            // so both names are raised to keep bindings to either in step.
            private set
            {
                if (m_editing != value)
                {
                    m_editing = value;

                    if (EditingChanged != null)
                    {
                        EditingChanged(this, m_editing);
                    }

                    OnPropertyChanged("IsEditing");
                    OnPropertyChanged("IsNotEditing");
                }
            }
        }

        public bool IsNotEditing
        {
            get{ return !m_editing;}
        }

        public bool Dirty
        {
            get { return m_dirty; }
            set
            {
                // The events and notification fire only on a real change, so setting the same
                // value twice raises nothing.
                if (m_dirty != value)
                {
                    m_dirty = value;

                    if (DirtyChanged != null)
                    {
                        DirtyChanged(this, m_dirty);
                    }

                    OnPropertyChanged("Dirty");
                }
            }
        }

        public bool IsInProgress
        {
            get { return m_isInProgress; }
            set
            {
                if (m_isInProgress != value)
                {
                    m_isInProgress = value;
                    if (InProgressChanged != null)
                    {
                        InProgressChanged(this, m_isInProgress);
                    }

                    OnPropertyChanged("IsInProgress");
                    OnPropertyChanged("IsNotInProgress");
                }
            }
        }

        /// <summary>
        /// The setter inverts the value: setting IsNotInProgress to true sets IsInProgress to false
        /// and raises both notifications.
        /// </summary>
        public bool IsNotInProgress { get { return !IsInProgress; } set{ IsInProgress = !value;}}

        private bool m_canApply = true;
        public bool CanApply
        {
            get { return m_canApply; }
            set
            {
                if (m_canApply != value)
                {
                    m_canApply = value;
                    m_applyCmd.Invalidate();
                    OnPropertyChanged("CanApply");
                }
            }
        }
        #endregion

        #region Commands
        private RelayCommand m_applyCmd = null;
        public ICommand ApplyCmd { get{ return m_applyCmd;}}

        public ICommand CancelCmd { get; private set; }

        public ICommand EditCmd { get; private set; }
        #endregion

        #region Methods

        public void ApplyChanges()
        {
            // If nothing is dirty, the edit simply ends through EndEdit without raising
            // ExecuteApply. If it is dirty and Parent.Error is non-empty, a notification is shown
            // when available and the method returns, leaving IsEditing and Dirty true. Otherwise
            // IsInProgress becomes true before ExecuteApply is raised.
            if (Dirty)
            {
                if (!string.IsNullOrEmpty(Parent.Error))
                {
                    if (Parent.HasNotifyBehavior)
                    {
                        Parent.NotifyBehavior.OnNotify(false, "Edit Failed", Parent.Error);
                    }
                    return;
                }
                IsInProgress = true;
                if (ExecuteApply != null)
                {
                    ExecuteApply(this);
                }
            }
            else
            {
                EndEdit();
            }
        }

        public void CancelChanges()
        {
            // ExecuteCancel is raised even when OnCancelEdit vetoes the cancel, so handlers should
            // check IsEditing.
            CancelEdit();
            if (ExecuteCancel != null)
            {
                ExecuteCancel(this);
            }
        }

        public void Edit()
        {
            // ExecuteEdit is raised even when OnBeginEdit refused, so IsEditing may still be false
            // when handlers run.
            BeginEdit();
            if( ExecuteEdit != null)
            {
                ExecuteEdit(this);
            }
        }

        /// <summary>
        /// Invokes the OnBeginEdit to determine if editting can start. If it
        /// returns true then editting begins
        /// </summary>
        public void BeginEdit()
        {
            // A null hook means the action is always allowed. The same rule holds in CancelEdit
            // and EndEdit.
            if (OnBeginEdit == null || OnBeginEdit())
            {
                IsEditing = true;
            }
        }
        public Func<bool> OnBeginEdit { get; set; }

        /// <summary>
        /// Invokes the OnCancelEdit to determine if canceling editting is
        /// allowed. If it returns true then editting is canceled and Dirty is
        /// set to false.
        /// </summary>
        public void CancelEdit()
        {
            if (OnCancelEdit == null || OnCancelEdit())
            {
                IsEditing = false;
                // Cancelling clears Dirty but not IsInProgress; only EndEdit resets that flag.
                Dirty = false;
            }
        }
        public Func<bool> OnCancelEdit { get; set; }

        /// <summary>
        /// Invokes the OnEndEdit to determine if editting can end. If it returns
        /// true, editting is ended. It this is a succesfull end edit then
        /// Dirty is set to false, IsInProgress is set to false, and the
        /// ObjectEdited event is invoked.
        /// </summary>
        public void EndEdit()
        {
            if (OnEndEdit == null || OnEndEdit())
            {
                IsEditing = false;
                Dirty = false;
                IsInProgress = false;

                // The state is cleared first, so ObjectEdited handlers see IsEditing, Dirty and
                // IsInProgress all false.
                if (ObjectEdited != null)
                {
                    ObjectEdited(this);
                }
            }
        }
        public Func<bool> OnEndEdit { get; set; }

        #endregion
    }
}
