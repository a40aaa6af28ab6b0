/*
 * Base for view models that raises property-change notifications, disposes itself and answers
 * data-error queries, with optional behavior objects plugged in by subclasses through protected
 * setters. Each Has property reports whether its behavior is set, and the members below check it
 * before delegating, so a missing behavior means no sync cleanup and no validation errors.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SELLELIN.Tools.ViewModels
{
    public class ViewModelBase : Commanding.CommandSink, INotifyPropertyChanged, IDisposable, IDataErrorInfo
    {
        private string m_displayName;

        /// <summary>
        /// Each behavior stays null unless a subclass assigns it, so callers should test the
        /// matching Has property before use.
        /// </summary>
        public bool HasEditBehavior { get { return EditBehavior != null; } }
        public IEditBehavior EditBehavior { get; protected set; }

        public bool HasClosableBehavior { get { return ClosableBehavior != null; } }
        public IClosableBehavior ClosableBehavior { get; protected set; }

        public bool HasDisplayBehavior { get { return DisplayBehavior != null; } }
        public IDisplayBehavior DisplayBehavior { get; protected set; }

        public bool HasNotifyBehavior { get { return NotifyBehavior != null; } }
        public INotifyBehavior NotifyBehavior { get; protected set; }

        public bool HasQueryBehavior { get { return QueryBehavior != null; } }
        public IQueryBehavior QueryBehavior { get; protected set; }

        public bool HasSyncBehavior { get { return SyncBehavior != null; } }
        public ISyncBehavior SyncBehavior { get; protected set; }

        public bool HasValidationBehavior { get { return ValidationBehavior != null; } }
        public IValidationBehavior ValidationBehavior { get; protected set; }

        public bool HasSelectableBehavior { get { return SelectableBehavior != null; } }
        public ISelectableBehavior SelectableBehavior { get; protected set; }

        #region Base View Model Properties

        public string DisplayName
        {
            get { return m_displayName; }
            set
            {
                // Assigning the same value raises no PropertyChanged event.
                if (m_displayName != value)
                {
                    m_displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string property)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are left out of builds
        /// without the DEBUG symbol, so the name check runs only in debug builds.
        /// </summary>
        [Conditional("DEBUG")]
        public void VerifyProperty(string property)
        {
            //Ensure property exists
            if (TypeDescriptor.GetProperties(this)[property] == null)
                throw new ArgumentException(string.Format("Property \"{0}\" does not exist in type {1}!", property, GetType().Name));
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Sync objects are unregistered first, then the subclass cleanup hook runs.
            if (HasSyncBehavior)
                SyncBehavior.UnregisterSyncObjects();
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error
        {
            // A null result here means no error for the whole object.
            get { return HasValidationBehavior ? ValidationBehavior.Error : null; }
        }

        public string this[string columnName]
        {
            // Per-property error text comes from the validation behavior; without it every column
            // reports null, meaning valid.
            get { return HasValidationBehavior ? ValidationBehavior[columnName] : null; }
        }

        #endregion

        public override string ToString()
        {
            // Returns null when no display name has been set.
            return DisplayName;
        }
    }
}
