using System.Windows;
using System.Windows.Data;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// Checks the bindings of triggers (data trigger conditions and setter values) against a
    /// bound type.
    /// </summary>
    public class TriggerValidator
    {
        private readonly BoundType _type;
        private readonly IElement _element;
        private readonly TriggerCollection _triggers;

        public TriggerValidator(BoundType type, IElement element, TriggerCollection triggers)
        {
            _type = type;
            _element = element;
            _triggers = triggers;
        }

        public ValidationResult ValidateBindings()
        {
            var result = new ValidationResult();
            if (_type == null || _triggers == null)
                return result;

            foreach (TriggerBase trigger in _triggers)
            {
                if (trigger is DataTrigger)
                {
                    var dataTrigger = (DataTrigger)trigger;
                    Add(result, dataTrigger.Binding, null);
                    AddSetters(result, dataTrigger.Setters);
                }
                else if (trigger is MultiDataTrigger)
                {
                    var multi = (MultiDataTrigger)trigger;
                    foreach (Condition condition in multi.Conditions)
                        Add(result, condition.Binding, null);
                    AddSetters(result, multi.Setters);
                }
                else if (trigger is Trigger)
                {
                    AddSetters(result, ((Trigger)trigger).Setters);
                }
                else if (trigger is MultiTrigger)
                {
                    AddSetters(result, ((MultiTrigger)trigger).Setters);
                }
            }
            return result;
        }

        private void AddSetters(ValidationResult result, SetterBaseCollection setters)
        {
            foreach (SetterBase setterBase in setters)
            {
                var setter = setterBase as Setter;
                if (setter != null)
                    Add(result, setter.Value as BindingBase, setter.Property);
            }
        }

        private void Add(ValidationResult result, BindingBase bindingBase, DependencyProperty property)
        {
            foreach (Binding binding in ExtensionMethods.GetActualBindings(bindingBase))
                result.Add(_type.ValidateAgainst(_element, property, binding));
        }
    }
}
