using System.Windows;
using System.Windows.Controls;

namespace MvvmPearls.Testability
{
    /// <summary>
    /// Validates all bindings in a Control Template and its triggers.
    /// </summary>
    public class ControlTemplateValidator : DependencyObjectValidator
    {
        /// <summary>
        /// Kept as the concrete element type so its Type and ControlTemplate can be reached.
        /// </summary>
        private readonly ControlTemplateElement _element;

        /// <summary>
        /// Initializes a new instance of the ControlTemplateValidator class.
        /// </summary>
        /// <param name="settings">A set of settings that controls how the elements are enumerated</param>
        /// <param name="element">Containing information so the ControlTemplate can be enumerated</param>
        public ControlTemplateValidator(ElementEnumeratorSettings settings, ControlTemplateElement element)
            : base(settings, element)
        {
            _element = element;
        }

        /// <summary>
        /// Validates all element on a specified Control Template and its corresponding trigger conditions.
        /// </summary>  
        /// <returns>All invalid data bindings</returns>
        public override ValidationResult ValidateBindings()
        {
            // The base validates the template's elements first. Trigger results are appended to
            // the same result.
            ValidationResult result = base.ValidateBindings();

            // Validate trigger bindings
            if (_element.Type != null)
            {
                // Triggers are validated only when the element has a Type, because the trigger
                // validator is given that type.
                TriggerValidator triggersValidator = new TriggerValidator(_element.Type, _element, _element.ControlTemplate.Triggers);
                result.Add(triggersValidator.ValidateBindings());
            }

            return result;
        }
    }
}
