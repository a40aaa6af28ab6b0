using System.Windows;
using System.Windows.Data;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// Checks the bindings set on one element against its bound type.
    /// </summary>
    public class DependencyObjectValidator
    {
        private readonly ElementEnumeratorSettings _settings;
        private readonly DependencyObjectElement _element;

        public DependencyObjectValidator(ElementEnumeratorSettings settings, DependencyObjectElement element)
        {
            _settings = settings;
            _element = element;
        }

        public virtual ValidationResult ValidateBindings()
        {
            var result = new ValidationResult();
            if (_element.Type == null)
                return result;

            LocalValueEnumerator values = _element.Element.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                DependencyProperty property = values.Current.Property;
                BindingBase bindingBase = BindingOperations.GetBindingBase(_element.Element, property);
                foreach (Binding binding in ExtensionMethods.GetActualBindings(bindingBase))
                    result.Add(_element.Type.ValidateAgainst(_element, property, binding));
            }
            return result;
        }
    }
}
