/*
 * Tracks the edit lifecycle of a parent view model through editing, dirty and in-progress flags,
 * each raising its own event and PropertyChanged when it changes. Dirty is set when the parent
 * raises PropertyChanged for a name registered as significant. The Edit, Apply and Cancel commands
 * call Edit, ApplyChanges and CancelChanges, which run the IEditableObject methods and raise
 * ExecuteEdit, ExecuteApply or ExecuteCancel for the owner to act on. The optional OnBeginEdit,
 * OnCancelEdit and OnEndEdit functions can block a state change by returning false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace SELLELIN.Tools.ViewModels
{
    public interface IEditBehavior : IViewModelBehavior, INotifyPropertyChanged, IEditableObject
    {
        event Action<object, bool> DirtyChanged;

        event Action<object, bool> EditingChanged;

        event Action<object, bool> InProgressChanged;

        event Action<object> ObjectEdited;

        event Action<object> ExecuteEdit;
        event Action<object> ExecuteApply;
        event Action<object> ExecuteCancel;

        ICommand ApplyCmd { get; }
        ICommand CancelCmd { get; }
        ICommand EditCmd { get; }

        bool CanApply { get; set; }

        bool IsEditing { get; }

        bool IsNotEditing { get; }

        bool Dirty { get; set; }

        bool IsInProgress { get; set; }

        bool IsNotInProgress { get; set; }

        void ApplyChanges( );

        void CancelChanges( );

        void Edit( );
    }

    public class DataEditBehavior : IEditBehavior
    {
        public event Action<object, bool> DirtyChanged;

        public event Action<object, bool> EditingChanged;

        public event Action<object, bool> InProgressChanged;

        public event Action<object> ObjectEdited;

        public event Action<object> ExecuteEdit;

        public event Action<object> ExecuteApply;

        public event Action<object> ExecuteCancel;


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged( [CallerMemberName]string property = null )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( property ) );
        }

        /// <summary>
        /// Names of parent properties whose changes mark the data dirty; as a set, registering a
        /// name twice has no extra effect and removing an unknown one is harmless.
        /// </summary>
        private HashSet<string> m_properties = new HashSet<string>( );
        private bool m_editing;
        private bool m_dirty;
        private bool m_isInProgress;
        private bool m_canApply = true;

        private RelayCommand m_applyCmd;

        public DataEditBehavior( ViewModelBase vmBase )
        {
            Parent = vmBase ?? throw new ArgumentNullException( nameof( vmBase ) );
            Parent.PropertyChanged += ViewModelBase_PropertyChanged;

            m_applyCmd = new RelayCommand( param =>
            {
                ApplyChanges( );
            }, param =>
            {
                // Apply is available only when something changed and CanApply allows it;
                // CanApply's setter invalidates this command so bound controls re-query it.
                return Dirty && CanApply;
            } );
            CancelCmd = new RelayCommand( param =>
            {
                CancelChanges( );
            } );
            EditCmd = new RelayCommand( param =>
            {
                Edit( );
            } );
        }

        private void ViewModelBase_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Any change to a registered property sets Dirty, whether or not an edit has begun;
            // other property names are ignored.
            if ( m_properties.Contains( e.PropertyName ) )
                Dirty = true;
        }

        public void RegisterSignificantProperty( string propertyName )
        {
            m_properties.Add( propertyName );
        }

        public void UnregisterSignificantProperty( string name )
        {
            m_properties.Remove( name );
        }

        public ViewModelBase Parent
        {
            get;
            private set;
        }

        public bool IsEditing
        {
            get
            {
                return m_editing;
            }
            private set
            {
                if ( m_editing != value )
                {
                    m_editing = value;
                    // Listeners get EditingChanged first, then PropertyChanged for IsEditing and
                    // for the derived IsNotEditing.
                    this.EditingChanged?.Invoke( this, m_editing );
                    this.OnPropertyChanged( );
                    this.OnPropertyChanged( nameof( IsNotEditing ) );
                }
            }
        }

        public bool IsNotEditing
        {
            get
            {
                return !m_editing;
            }
        }

        public bool Dirty
        {
            get
            {
                return m_dirty;
            }
            set
            {
                if ( m_dirty != value )
                {
                    m_dirty = value;
                    this.DirtyChanged?.Invoke( this, m_dirty );
                    this.OnPropertyChanged( );
                }
            }
        }

        public bool IsInProgress
        {
            get
            {
                return m_isInProgress;
            }
            set
            {
                if ( m_isInProgress != value )
                {
                    m_isInProgress = value;
                    this.InProgressChanged?.Invoke( this, m_isInProgress );
                    this.OnPropertyChanged( );
                    this.OnPropertyChanged( nameof( IsNotInProgress ) );
                }
            }
        }

        public bool IsNotInProgress
        {
            get
            {
                return !this.IsInProgress;
            }
            set
            {
                // Writing IsNotInProgress just sets IsInProgress to the opposite, so both paths
                // raise the same notifications.
                this.IsInProgress = !value;
            }
        }

        public bool CanApply
        {
            get
            {
                return m_canApply;
            }
            set
            {
                if ( m_canApply != value )
                {
                    m_canApply = value;
                    m_applyCmd.Invalidate( );
                    this.OnPropertyChanged( );
                }
            }
        }

        public ICommand ApplyCmd
        {
            get
            {
                return m_applyCmd;
            }
        }

        public ICommand CancelCmd
        {
            get;
            private set;
        }

        public ICommand EditCmd
        {
            get;
            private set;
        }

        public void ApplyChanges( )
        {
            // With changes pending, the parent's Error is checked first: a non-empty message stops
            // the apply and, if the parent has a notify behavior, is reported as an "Edit Failed"
            // notification. Otherwise IsInProgress turns on and ExecuteApply hands the work to its
            // subscriber, and this method does not end the edit on that path. With nothing
            // changed, the edit ends at once.
            if ( Dirty )
            {
                if ( !string.IsNullOrEmpty( Parent.Error ) )
                {
                    if ( Parent.HasNotifyBehavior )
                        Parent.NotifyBehavior.OnNotify( false, "Edit Failed", Parent.Error );
                    return;
                }

                this.IsInProgress = true;
                ExecuteApply?.Invoke( this );
            }
            else
                EndEdit( );
        }

        public void CancelChanges( )
        {
            // CancelEdit runs first, and ExecuteCancel is raised even if OnCancelEdit refused and
            // the edit stayed open.
            CancelEdit( );
            ExecuteCancel?.Invoke( this );
        }

        public void Edit( )
        {
            // The same order applies here: ExecuteEdit is raised even when OnBeginEdit returns
            // false.
            BeginEdit( );
            ExecuteEdit?.Invoke( this );
        }

        public void BeginEdit( )
        {
            // A null OnBeginEdit means nothing can block the edit from starting.
            if ( OnBeginEdit == null || OnBeginEdit( ) )
                this.IsEditing = true;
        }

        public Func<bool> OnBeginEdit
        {
            get;
            set;
        }

        public void CancelEdit( )
        {
            if ( OnCancelEdit == null || OnCancelEdit( ) )
            {
                this.IsEditing = false;

                this.Dirty = false;
            }
        }

        public Func<bool> OnCancelEdit
        {
            get;
            set;
        }

        /// <summary>
        /// Clears editing, dirty and in-progress together and raises ObjectEdited, unless OnEndEdit
        /// returns false, in which case every flag stays as it was.
        /// </summary>
        public void EndEdit( )
        {
            if ( OnEndEdit == null || OnEndEdit( ) )
            {
                this.IsEditing = false;

                this.Dirty = false;

                this.IsInProgress = false;

                ObjectEdited?.Invoke( this );
            }
        }

        public Func<bool> OnEndEdit
        {
            get;
            set;
        }
    }
}
