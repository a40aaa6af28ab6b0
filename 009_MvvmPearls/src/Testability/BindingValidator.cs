using System;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// Provides functions for validating the bindings in a WPF tree given
    /// an element (e.g. Window, UserControl) to validate from and an
    /// optional DataContext to validate against.
    /// </summary>
    public class BindingValidator
    {
        #region Fields (2) 

        private readonly IBoundElement _element;
        private readonly ElementEnumerator _enumerator;

        #endregion Fields 

        #region Constructors (1) 

        public BindingValidator(IBoundElement element)
        {
            _element = element;
            // The enumerator is built once, so changes made through Settings apply to every later
            // Validate call.
            _enumerator = new ElementEnumerator(element);
        }

        #endregion Constructors 

        #region Properties (1) 

        public ElementEnumeratorSettings Settings
        {
            get { return _enumerator.Settings; }
        }

        #endregion Properties 

        #region Methods (2) 
        /// <summary>
        /// Adds the hint to the element's type, so it persists for later validations; returns this
        /// for chaining.
        /// </summary>
        public BindingValidator WithHint(string propertyPath, Type hint)
        {
            _element.Type.AddHint(propertyPath, hint);
            return this;
        }

        public virtual ValidationResult Validate()
        {
            // A fresh visitor per call keeps results from separate validations apart.
            ValidationVisitor visitor = new ValidationVisitor();
            _enumerator.Enumerate(visitor);
            return visitor.Result;
        }

        #endregion Methods 
    }
}
