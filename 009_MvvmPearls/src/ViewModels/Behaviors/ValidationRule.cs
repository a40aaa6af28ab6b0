using System;
using System.ComponentModel;

namespace MvvmPearls.ViewModels.Behaviors
{
    /// <summary>
    /// One check of a value: Update runs the validation function on the value and keeps whether it
    /// passed and, when it did not, its message. A rule that has not yet run counts as valid.
    /// </summary>
    public class ValidationRule<T>
    {
        readonly ValidationFunction<T> m_function;

        public ValidationRule(ValidationFunction<T> function)
        {
            m_function = function;
            Valid = true;
        }

        public bool Valid { get; private set; }

        public string Error { get; private set; }

        public void Update(T value)
        {
            string msg;
            Valid = m_function(value, out msg);
            Error = Valid ? null : msg;
        }
    }

    /// <summary>
    /// A rule on one property of an owner: it checks the property again each time the owner reports
    /// that property (or every property) changed.
    /// </summary>
    public class ValidationRule<TOwner, TProperty> : ValidationRule<TProperty>
    {
        readonly TOwner m_owner;
        readonly string m_propertyName;
        readonly Func<TOwner, TProperty> m_getProperty;

        public ValidationRule(TOwner owner, string propertyName, Func<TOwner, TProperty> getProperty, ValidationFunction<TProperty> function)
            : base(function)
        {
            m_owner = owner;
            m_propertyName = propertyName;
            m_getProperty = getProperty;

            var notifier = owner as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += OnOwnerPropertyChanged;
        }

        void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == m_propertyName)
                Update();
        }

        public void Update()
        {
            Update(m_getProperty(m_owner));
        }
    }

    /// <summary>
    /// A rule on the owner as a whole: it checks the owner again whenever the owner reports a
    /// property change.
    /// </summary>
    public class ObjectValidationRule<TOwner> : ValidationRule<TOwner>
    {
        readonly TOwner m_owner;

        public ObjectValidationRule(TOwner owner, ValidationFunction<TOwner> function)
            : base(function)
        {
            m_owner = owner;

            var notifier = owner as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += (sender, e) => Update(m_owner);
        }
    }
}
