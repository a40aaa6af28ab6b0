/*
 * Base for view models, adding optional behavior slots, change notification and IDataErrorInfo on
 * top of CommandSink. Each behavior is null until a derived class assigns it through the protected
 * setter. Each Has property simply tests for null, so callers check it before use. Error and the
 * indexer forward to ValidationBehavior when present and return null otherwise. Dispose detaches
 * sync subscriptions before running the OnDispose hook.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using SELLELIN.Tools.Commanding;
using System.Runtime.CompilerServices;

namespace SELLELIN.Tools.ViewModels
{
    public class ViewModelBase : CommandSink, INotifyPropertyChanged, IDisposable, System.ComponentModel.IDataErrorInfo
    {
        public bool HasEditBehavior
        {
            get { return this.EditBehavior != null; }
        }

        public IEditBehavior EditBehavior { get; protected set; }

        public bool HasClosableBehavior
        {
            get { return this.ClosableBehavior != null; }
        }

        public IClosableBehavior ClosableBehavior { get; protected set; }

        public bool HasDisplayBehavior
        {
            get { return this.DisplayBehavior != null; }
        }

        public IDisplayBehavior DisplayBehavior { get; protected set; }

        public bool HasNotifyBehavior
        {
            get { return this.NotifyBehavior != null; }
        }

        public INotifyBehavior NotifyBehavior { get; protected set; }

        public bool HasQueryBehavior
        {
            get
            {
                return this.QueryBehavior != null;
            }
        }

        public IQueryBehavior QueryBehavior
        {
            get;
            protected set;
        }

        public bool HasSyncBehavior
        {
            get { return this.SyncBehavior != null; }
        }

        public ISyncBehavior SyncBehavior { get; protected set; }

        public bool HasValidationBehavior
        {
            get { return this.ValidationBehavior != null; }
        }

        public IValidationBehavior ValidationBehavior { get; protected set; }

        public bool HasSelectableBehavior
        {
            get
            {
                return this.SelectableBehavior != null;
            }
        }

        public ISelectableBehavior SelectableBehavior
        {
            get;
            protected set;
        }

        private string m_displayName;

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set
            {
                // Equal values are skipped, so no change notification fires.
                if ( m_displayName != value )
                {
                    m_displayName = value;
                    OnPropertyChanged( nameof(this.DisplayName) );
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This is public so behaviors can raise notifications on the parent, as SyncBehavior does.
        /// When it is called from a property setter with no argument, the caller's member name is
        /// used.
        /// </summary>
        public void OnPropertyChanged( [CallerMemberName]string property = null )
        {
            if ( PropertyChanged != null )
                PropertyChanged( this, new PropertyChangedEventArgs( property ) );
        }

        /// <summary>
        /// Calls are dropped when DEBUG is not defined, so the check costs nothing in other builds;
        /// it throws ArgumentException for a name TypeDescriptor cannot find on this instance.
        /// </summary>
        [Conditional( "DEBUG" )]
        public void VerifyProperty( string property )
        {
            if ( System.ComponentModel.TypeDescriptor.GetProperties( this )[property] == null )
                throw new ArgumentException( "Property \"" + property + "\" does not exist in type " + GetType( ).Name + "!" );
        }

        public void Dispose( )
        {
            // Sync subscriptions are removed first, so watched objects stop calling back into this
            // view model before derived cleanup runs.
            if ( this.HasSyncBehavior )
                this.SyncBehavior.UnregisterSyncObjects( );
            this.OnDispose( );
        }

        protected virtual void OnDispose( )
        {
        }

        public string Error
        {
            // Without a validation behavior, the object reports no errors.
            get { return (!HasValidationBehavior ? null : ValidationBehavior.Error); }
        }

        public string this[string columnName]
        {
            get { return (!HasValidationBehavior ? null : ValidationBehavior[columnName]); }
        }

        public override string ToString( )
        {
            // Returns DisplayName, which is null until it is set.
            return DisplayName;
        }
    }
}
