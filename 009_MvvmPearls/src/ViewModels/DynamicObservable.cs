using System;
using System.Collections.Generic;
using System.Dynamic;
using System.ComponentModel;
using System.Diagnostics;
using SELLELIN.Tools;
using System.Reflection;


namespace MvvmPearls.ViewModels
{
    /// <summary>
    /// Represents a dynamic object that automatically notifies INotifyPropertyChanged.
    /// </summary>
    [Serializable]
    public class DynamicObservable : DynamicObject, IExpandedPropertyNotification, INotifyPropertyChanged
    {
        #region Constructor

        #region DynamicObservable()

        /// <summary>
        /// Constructor.
        /// </summary>
        public DynamicObservable()
        {
            // Notifications are on from construction; set IsNotifying to false to suppress every
            // RaisePropertyChanged.
            IsNotifying = true;
        }

        #endregion // DynamicObservable()

        #endregion // Constructor

        #region IExpandedPropertyNotification

        #region events

        #region PropertyChanged (event)
        /// <summary>
        /// Subscribers are left out of serialization. After deserialization the field is null and
        /// the add accessor starts a new list.
        /// </summary>
        [field: NonSerialized]
        private PropertyChangedEventHandler m_PropertyChanged;
        /// <summary>
        /// Fires when any of the properties change values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // A lock-free add: it combines against a snapshot and swaps only if the field still
            // holds that snapshot, retrying otherwise. Delegates are immutable, so a concurrent
            // add or remove is never lost.
            add
            {
                PropertyChangedEventHandler handler = m_PropertyChanged;
                PropertyChangedEventHandler expected;
                do
                {
                    expected = handler;
                    PropertyChangedEventHandler replacement =
                        (PropertyChangedEventHandler)Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref m_PropertyChanged, replacement, expected);
                }
                while (handler != expected);
            }
            // Same compare-and-swap loop as add. Removing a handler that is not subscribed leaves
            // the list unchanged.
            remove
            {
                PropertyChangedEventHandler handler = m_PropertyChanged;
                PropertyChangedEventHandler expected;
                do
                {
                    expected = handler;
                    PropertyChangedEventHandler replacement =
                        (PropertyChangedEventHandler)Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref m_PropertyChanged, replacement, expected);
                }
                while (handler != expected);
            }
        }
        #endregion // PropertyChanged

        #endregion // events

        #region proprties

        #region IsNotifying (property)
        /// <summary>
        /// Gets or sets whether or not the source object
        /// is notifying observers of changed in the values
        /// of this view model.
        /// </summary>
        public bool IsNotifying { get; set; }
        #endregion // IsNotifying

        #endregion // properties

        #region methods

        #region Refresh(...)
        /// <summary>
        /// Indicates that all or the specified set of properties has changed.
        /// </summary>
        /// <param name="refreshAllProperties">indicates all bindable properties should
        /// be raised as changed.</param>
        public void Refresh(bool refreshAllProperties = false)
        {
            // With one argument, a call such as Refresh(true) binds to this overload, since it
            // needs no defaulted parameter. The true therefore means refreshAllProperties, and the
            // raise is deferred.
            Refresh(false, refreshAllProperties);
        }
        /// <summary>
        /// Indicates that all or the specified set of properties has changed.
        /// </summary>
        /// <param name="immediately">Indicates if any change should happen
        /// immediately or to schedule the change on the dispatcher.</param>
        /// <param name="refreshAllProperties">indicates all bindable properties should
        /// be raised as changed.</param>
        public void Refresh(bool immediately, bool refreshAllProperties = false)
        {
            // A null property name tells WPF bindings that every property changed.
            RaisePropertyChanged(new PropertyChangedEventArgs(null), immediately);

            if (refreshAllProperties)
            {
                // Static members are included here, and so are inherited ones such as IsNotifying,
                // so each gets its own notification.
                var properties = GetType().GetProperties(
                    BindingFlags.Public | BindingFlags.FlattenHierarchy |
                    BindingFlags.Static | BindingFlags.Instance);
                properties.ForEach(prop =>
                    RaisePropertyChanged(new PropertyChangedEventArgs(prop.Name), immediately));
            }
        }
        #endregion

        #region RaisePropertyChanged(...)
        /// <summary>
        /// Raises only the PropertyChanged event with the specified PropertyName.
        /// </summary>
        public virtual void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName, false);
        }

        /// <summary>
        /// Raises only the PropertyChanged event with the specified PropertyName.
        /// </summary>
        public virtual void RaisePropertyChanged(string propertyName, bool immediately)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName), immediately);
        }
        /// <summary>
        /// Raises only the PropertyChanged event with the specified PropertyName.
        /// </summary>
        public virtual void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            RaisePropertyChanged(args, false);
        }

        /// <summary>
        /// Raises only the PropertyChanged event with the specified PropertyName.
        /// </summary>
        public virtual void RaisePropertyChanged(PropertyChangedEventArgs args, bool immediately)
        {
            // IsNotifying is checked when the raise is requested, not when a deferred raise
            // finally runs.
            if (!IsNotifying) { return; }

            if (immediately)
            {
                RaisePropertyChangedCore(args);
            }
            else
            {
                // The deferred path hands the raise to Threading.Execute.OnUIThread.
                Threading.Execute.OnUIThread(() => RaisePropertyChangedCore(args));
            }
        }

        /// <summary>
        /// Copying the field to a local keeps a concurrent unsubscribe from nulling it between the
        /// check and the call.
        /// </summary>
        private void RaisePropertyChangedCore(PropertyChangedEventArgs args)
        {
            var propertyChanged = m_PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, args);
            }
        }
        #endregion // RaisePropertyChanged(...)

        #region VerifyPropertyName(string propertyName)

        /// <summary>
        /// Warns the developer if this object does not have a public property with
        /// the specified name. This method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (string.IsNullOrEmpty(propertyName))
                return;

            // Null or empty names are skipped above because they mean "all properties." Since the
            // Conditional attribute removes calls to this method outside DEBUG builds, the check
            // costs nothing in release.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new ArgumentException(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might
        /// override this property only for changing the default behavior.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #endregion // VerifyPropertyName(string propertyName)

        #endregion // methods

        #endregion // IExpandedPropertyNotification
    }
}
